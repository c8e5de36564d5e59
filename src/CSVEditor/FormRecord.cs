// SKELETON: compile-only placeholder.
using System.Windows.Forms;

namespace CSVEditor
{
    public class FormRecord : Form
    {
        public FormRecord(ROBOTARM6DOF.Form6AXIS mainForm) { }
        public void AutoAddLineFromPhone(string cmd, string x, string y, string z, string r, string p, string w) { }
    }
}
