using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    /// <summary>
    /// The light look of the robot configuration editor and the DYNAMIXEL torque dialog. Colours a
    /// caller already set on a flat button are kept.
    /// </summary>
    public static class Appearance
    {
        public static void ApplyAppearance(Control control)
        {
            if (control is Form form)
            {
                form.BackColor = Color.White;
                form.ForeColor = Color.FromArgb(31, 41, 55);
                form.Font = new Font("Segoe UI", 9f);
            }
            else if (control is Button button)
            {
                button.Cursor = Cursors.Hand;
                if (button.FlatStyle != FlatStyle.Flat)
                {
                    button.FlatStyle = FlatStyle.Flat;
                    button.BackColor = Color.FromArgb(229, 231, 235);
                }
            }
            else if (control is ComboBox combo)
            {
                combo.FlatStyle = FlatStyle.Flat;
            }
        }
    }

    public partial class Form6AXIS
    {
        private static void ApplyAppearance(Control control)
        {
            Appearance.ApplyAppearance(control);
        }

        /// <summary>
        /// A data file of the program: it sits beside the exe, like ParameterRobot.dat everywhere
        /// else.
        /// </summary>
        private static string AppDataFile(string fileName)
        {
            return Path.Combine(Application.StartupPath, fileName);
        }
    }

    /// <summary>
    /// The About window of the robot configuration editor: the program's name and version.
    /// </summary>
    public class AboutTIP : Form
    {
        public AboutTIP()
        {
            Text = "About PLUGIN.ROBOT";
            BackColor = Color.White;
            Controls.Add(new Label
            {
                Text = "PLUGIN.ROBOT Ver.2026.12.10",
                Font = new Font("Segoe UI", 14f, FontStyle.Bold),
                AutoSize = true,
                Location = new Point(20, 20)
            });
            Button btnOk = new Button { Text = "OK", Location = new Point(20, 70), Width = 100 };
            btnOk.Click += (s, e) => Close();
            Controls.Add(btnOk);
        }
    }
}
