// SKELETON: compile-only placeholder.
using System.Windows.Forms;

namespace Fx3U_Modbus
{
    public class FX2N_Connection : Form
    {
    }
}
