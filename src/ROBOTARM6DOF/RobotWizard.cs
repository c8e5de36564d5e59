// SKELETON: compile-only placeholder.
using System;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    public class TeldanorWizardForm : Form
    {
    }

    public static class RobotWizardManager
    {
        public static void ShowWizard(Form owner, DataGridView grid, Action<TeldanorWizardForm> onApplied, bool placeholder) { }
    }
}
