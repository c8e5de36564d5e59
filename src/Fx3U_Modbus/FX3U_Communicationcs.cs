/*
 * Offers a small dialog for reading or writing any single D register through the static
 * Modbus_Driver. It uses a connection that FX3U_Connection.IsFx3uConnected reports as open. Both
 * buttons first pass through CanUseLink, which checks the link and parses the register number;
 * WriteRegister then also parses the value. Results and errors go to one status label: green on
 * success, yellow for bad input and red for an exception from the driver.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ROBOTARM6DOF;

namespace Fx3U_Modbus
{
    /// <summary>
    /// Reads and writes one D register of the FX3U over the link opened by FX3U_Connection
    /// (Modbus_Driver). Built in code in the same dark style. A missing link and a failed read or
    /// write are reported in the status line.
    /// </summary>
    public class FX3U_Communicationcs : Form
    {
        private static readonly Color Green = Color.FromArgb(46, 204, 113), Red = Color.FromArgb(231, 76, 60), Blue = Color.FromArgb(52, 152, 219), Yellow = Color.FromArgb(241, 196, 15);

        private TextBox _uiRegister;
        private TextBox _uiValue;
        private TextBox _uiReadValue;
        private Label _uiLblStatus;

        public FX3U_Communicationcs()
        {
            this.Text = "FX3U Register Read / Write";
            this.Size = new Size(420, 316);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            this.BackColor = Color.FromArgb(30, 37, 43);
            this.ForeColor = Color.White;
            this.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);

            GroupBox grp = new GroupBox() {
                Text = " PLC FX3U Register (Modbus RTU) ",
                Location = new Point(16, 14),
                Size = new Size(372, 246),
                ForeColor = Blue,
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Segoe UI", 10.0f, FontStyle.Bold)
            };

            // Each box sits 3 px above its label's y, so 31 pairs with the label at 34.
            _uiRegister = CreateBox(new Point(130, 31), Color.Cyan, false, "0");
            _uiRegister.Name = "txtRegister";
            _uiValue = CreateBox(new Point(130, 69), Color.Cyan, false, "0");
            _uiValue.Name = "txtValue";
            // Read-only, so it only shows the last value that was read successfully.
            _uiReadValue = CreateBox(new Point(130, 107), Yellow, true, "");
            _uiReadValue.Name = "txtReadValue";

            Button btnRead = FX3U_Connection.CreateStyledButton("Read", new Point(130, 148), new Size(95, 36), Blue);
            btnRead.Click += (s, e) => ReadRegister();
            Button btnWrite = FX3U_Connection.CreateStyledButton("Write", new Point(235, 148), new Size(95, 36), Color.FromArgb(230, 126, 34));
            btnWrite.Click += (s, e) => WriteRegister();

            _uiLblStatus = new Label() { Name = "lblStatus", Location = new Point(22, 194), Size = new Size(330, 42), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.0f, FontStyle.Bold) };

            grp.Controls.AddRange(new Control[] {
                CreateLabel("Register D :", 34), _uiRegister,
                CreateLabel("Write Value :", 72), _uiValue,
                CreateLabel("Read Value :", 110), _uiReadValue,
                btnRead, btnWrite, _uiLblStatus });
            this.Controls.Add(grp);
        }

        private Label CreateLabel(string text, int y)
        {
            return new Label() { Text = text, Location = new Point(22, y), Size = new Size(105, 24), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
        }

        private TextBox CreateBox(Point location, Color color, bool readOnly, string text)
        {
            return new TextBox() { Location = location, Size = new Size(200, 28), ReadOnly = readOnly, BackColor = Color.FromArgb(15, 20, 25), ForeColor = color, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Consolas", 12.0f, FontStyle.Bold), TextAlign = HorizontalAlignment.Right, Text = text };
        }

        private void ShowStatus(string text, Color color)
        {
            _uiLblStatus.Text = text;
            _uiLblStatus.ForeColor = color;
        }

        /// <summary>
        /// Checks the link and the register number; reports what is wrong and returns false.
        /// </summary>
        private bool CanUseLink(out ushort register)
        {
            // The out parameter must be set before the early return.
            register = 0;
            if (!FX3U_Connection.IsFx3uConnected())
            {
                ShowStatus("ยังไม่ได้เชื่อมต่อ PLC FX3U (เปิด FX3U Connection ก่อน)", Yellow);
                return false;
            }
            // The register number must be a whole number from 0 to 65535; "D10" or "-1" fail here.
            if (!ushort.TryParse(_uiRegister.Text.Trim(), out register))
            {
                ShowStatus("กรุณากรอกหมายเลข D (0 - 65535)", Yellow);
                return false;
            }
            return true;
        }

        private void ReadRegister()
        {
            if (!CanUseLink(out ushort register)) return;
            try
            {
                // A failed read leaves the previous value in the box and shows only the error.
                _uiReadValue.Text = Modbus_Driver.readRegister(register).ToString();
                ShowStatus($"อ่าน D{register} สำเร็จ", Green);
            }
            catch (Exception ex)
            {
                ShowStatus($"อ่าน D{register} ไม่สำเร็จ: " + ex.Message, Red);
            }
        }

        private void WriteRegister()
        {
            if (!CanUseLink(out ushort register)) return;
            // The value is checked only after the link and register pass, so the status shows the
            // first problem found.
            if (!ushort.TryParse(_uiValue.Text.Trim(), out ushort value))
            {
                ShowStatus("กรุณากรอกค่าเป็นตัวเลขจำนวนเต็ม (0 - 65535)", Yellow);
                return;
            }
            try
            {
                Modbus_Driver.writeRegister(register, value);
                ShowStatus($"เขียน D{register} = {value} สำเร็จ", Green);
            }
            catch (Exception ex)
            {
                ShowStatus($"เขียน D{register} ไม่สำเร็จ: " + ex.Message, Red);
            }
        }
    }
}
