// SKELETON: compile-only placeholder.
using System.Windows.Forms;

namespace Fx3U_Modbus
{
    public class FX3U_Communicationcs : Form
    {
    }
}
