/*
 * Builds a dialog that opens or closes the FX2N serial link and reads or writes registers D0 to D3
 * through FX2N_RS232_Driver. Connection state lives in two places, the driver's open port and the
 * static Form6AXIS.FX2N_RS232 string, and IsFx2nConnected requires both. The Connect and
 * Disconnect handlers set the string after calling the driver and then call UpdateConnectionUI.
 * That method enables either the port settings or the register buttons, never both. A write is
 * followed by a silent read of all four registers, so the read column shows the PLC's values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ROBOTARM6DOF;

namespace Fx3U_Modbus
{
    /// <summary>
    /// Dialog for connecting the FX2N PLC over its RS-232 programming port (FX2N_RS232_Driver)
    /// and testing D0-D3. The FX2N counterpart of FX3U_Connection, built in code the same way.
    /// It keeps Form6AXIS.FX2N_RS232 at "Connected" or "Disconnected".
    /// </summary>
    public class FX2N_Connection : Form
    {
        private ComboBox _uiPort;
        private ComboBox _uiBaudrate;
        private Button _uiRefreshPort;
        private Button _uiConnect;
        private Button _uiDisconnect;
        private CheckBox _uiChkStatus;
        private Label _uiLblStatus;

        /// <summary>
        /// In these three arrays, index i belongs to register Di.
        /// </summary>
        private TextBox[] _uiReadD = new TextBox[4];
        private TextBox[] _uiWriteD = new TextBox[4];
        private Button[] _uiBtnWriteSingle = new Button[4];
        private Button _uiBtnReadAll;

        public FX2N_Connection()
        {
            // Ports are listed before the live link's port can be selected; UpdateConnectionUI
            // runs last so that the enabled states match the link.
            InitializeUI();
            // The shared helper on FX3U_Connection fills the port list, so both dialogs list ports
            // the same way.
            FX3U_Connection.LoadAvailablePorts(_uiPort);
            SyncCurrentSettingsToUI();
            UpdateConnectionUI();
        }

        private void InitializeUI()
        {
            this.Text = "FX2N RS232 Connection & Monitor (D0 - D3)";
            this.Size = new Size(540, 520);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            this.BackColor = Color.FromArgb(30, 37, 43);
            this.ForeColor = Color.White;
            this.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);

            GroupBox grpPort = new GroupBox() {
                Text = " PLC FX2N RS232 Settings (Programming Port 7-E-1) ",
                Location = new Point(16, 14),
                Size = new Size(492, 176),
                ForeColor = Color.FromArgb(52, 152, 219),
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Segoe UI", 10.0f, FontStyle.Bold)
            };

            Label lblPort = new Label() { Text = "COM Port :", Location = new Point(22, 34), Size = new Size(95, 24), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            _uiPort = new ComboBox() { Location = new Point(125, 31), Size = new Size(165, 28), DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Cyan, FlatStyle = FlatStyle.Flat, Font = new Font("Consolas", 11.0f, FontStyle.Bold) };
            _uiRefreshPort = FX3U_Connection.CreateStyledButton("Refresh", new Point(300, 30), new Size(85, 28), Color.FromArgb(52, 152, 219));
            // Refresh is disabled while connected, so the list only changes when no port is in
            // use.
            _uiRefreshPort.Click += (s, e) => FX3U_Connection.LoadAvailablePorts(_uiPort);

            Label lblBaudrate = new Label() { Text = "Baudrate :", Location = new Point(22, 72), Size = new Size(95, 24), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            _uiBaudrate = new ComboBox() { Location = new Point(125, 69), Size = new Size(165, 28), DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Cyan, FlatStyle = FlatStyle.Flat, Font = new Font("Consolas", 11.0f, FontStyle.Bold) };
            _uiBaudrate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            // 9600 is preselected, so Connect has a baud rate even if the user never opens this
            // list.
            _uiBaudrate.SelectedItem = "9600";
            Label lblData = new Label() { Text = "7 Data, Even, 1 Stop", Location = new Point(300, 73), AutoSize = true, ForeColor = Color.FromArgb(189, 195, 199), Font = new Font("Segoe UI", 9.0f, FontStyle.Regular) };

            // AutoCheck is off, so a user click cannot tick the box; only UpdateConnectionUI sets
            // it.
            _uiChkStatus = new CheckBox() { Text = "FX2N Connect", Location = new Point(22, 114), AutoSize = true, AutoCheck = false, ForeColor = Color.White, Font = new Font("Segoe UI", 10.0f, FontStyle.Bold) };
            _uiLblStatus = new Label() { Text = "Disconnected", Location = new Point(22, 141), Size = new Size(140, 22), ForeColor = Color.FromArgb(231, 76, 60), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };

            _uiConnect = FX3U_Connection.CreateStyledButton("Connect", new Point(185, 114), new Size(135, 40), Color.FromArgb(46, 204, 113));
            _uiConnect.Click += UiConnect_Click;
            _uiDisconnect = FX3U_Connection.CreateStyledButton("Disconnect", new Point(332, 114), new Size(135, 40), Color.FromArgb(231, 76, 60));
            _uiDisconnect.Click += UiDisconnect_Click;

            grpPort.Controls.AddRange(new Control[] { lblPort, _uiPort, _uiRefreshPort, lblBaudrate, _uiBaudrate, lblData, _uiChkStatus, _uiLblStatus, _uiConnect, _uiDisconnect });

            GroupBox grpMonitor = new GroupBox() {
                Text = " Test Read / Write Register (D0 - D3) ",
                Location = new Point(16, 202),
                Size = new Size(492, 258),
                ForeColor = Color.FromArgb(241, 196, 15),
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Segoe UI", 10.0f, FontStyle.Bold)
            };

            Label lblHdrReg = new Label() { Text = "Register", Location = new Point(20, 28), Size = new Size(115, 22), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.0f, FontStyle.Bold) };
            Label lblHdrRead = new Label() { Text = "Read Value", Location = new Point(140, 28), Size = new Size(105, 22), ForeColor = Color.FromArgb(241, 196, 15), Font = new Font("Segoe UI", 9.0f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
            Label lblHdrWrite = new Label() { Text = "Write Value", Location = new Point(260, 28), Size = new Size(105, 22), ForeColor = Color.Cyan, Font = new Font("Segoe UI", 9.0f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
            grpMonitor.Controls.AddRange(new Control[] { lblHdrReg, lblHdrRead, lblHdrWrite });

            string[] defaultLabels = new string[] { "D0 (WSP In)", "D1", "D2 (Spindle)", "D3" };
            for (int i = 0; i < 4; i++)
            {
                // Copy of the loop counter for the click lambda.
                int regIdx = i;
                // Rows are 36 px apart, so D0 sits at 56 and D3 at 164.
                int yPos = 56 + (i * 36);

                Label lblRegName = new Label() { Text = defaultLabels[i], Location = new Point(20, yPos + 3), Size = new Size(115, 24), ForeColor = Color.White, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
                _uiReadD[i] = new TextBox() { Location = new Point(140, yPos), Size = new Size(105, 28), ReadOnly = true, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.FromArgb(241, 196, 15), BorderStyle = BorderStyle.FixedSingle, Font = new Font("Consolas", 12.0f, FontStyle.Bold), TextAlign = HorizontalAlignment.Right, Text = "0" };
                _uiWriteD[i] = new TextBox() { Location = new Point(260, yPos), Size = new Size(105, 28), BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Cyan, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Consolas", 12.0f, FontStyle.Bold), TextAlign = HorizontalAlignment.Right, Text = "0" };
                _uiBtnWriteSingle[i] = FX3U_Connection.CreateStyledButton($"Write D{i}", new Point(378, yPos), new Size(92, 28), Color.FromArgb(230, 126, 34));
                _uiBtnWriteSingle[i].Click += (s, e) => WriteSingleRegister(regIdx);

                grpMonitor.Controls.AddRange(new Control[] { lblRegName, _uiReadD[i], _uiWriteD[i], _uiBtnWriteSingle[i] });
            }

            // Placed at 206, below the D3 row, which ends at 192.
            _uiBtnReadAll = FX3U_Connection.CreateStyledButton("Read D0-D3", new Point(178, 206), new Size(110, 34), Color.FromArgb(52, 152, 219));
            _uiBtnReadAll.Click += (s, e) => ReadD0ToD3(false);
            grpMonitor.Controls.Add(_uiBtnReadAll);

            this.Controls.Add(grpPort);
            this.Controls.Add(grpMonitor);
        }

        /// <summary>
        /// The status string and an open port must both hold.
        /// </summary>
        private bool IsFx2nConnected()
        {
            // The status string is compared without regard to case, so "connected" also counts.
            return string.Equals(Form6AXIS.FX2N_RS232, "Connected", StringComparison.OrdinalIgnoreCase)
                && FX2N_RS232_Driver.IsConnected;
        }

        /// <summary>
        /// When the dialog opens on a live link, it shows that link's port and baud rate.
        /// </summary>
        private void SyncCurrentSettingsToUI()
        {
            if (IsFx2nConnected())
            {
                string portName = FX2N_RS232_Driver.Port.PortName;
                // If the live port or baud rate is not in the list, the combo box keeps the entry
                // LoadAvailablePorts or InitializeUI chose.
                if (_uiPort.Items.Contains(portName)) _uiPort.SelectedItem = portName;

                string baudRate = FX2N_RS232_Driver.Port.BaudRate.ToString();
                if (_uiBaudrate.Items.Contains(baudRate)) _uiBaudrate.SelectedItem = baudRate;
            }
        }

        private void UpdateConnectionUI()
        {
            bool isConnected = IsFx2nConnected();

            _uiChkStatus.Checked = isConnected;
            _uiLblStatus.Text = isConnected ? "Connected" : "Disconnected";
            _uiLblStatus.ForeColor = isConnected ? Color.FromArgb(46, 204, 113) : Color.FromArgb(231, 76, 60);

            // While connected, the port settings are locked and only Disconnect and the register
            // buttons work; when disconnected it is the reverse.
            _uiPort.Enabled = !isConnected;
            _uiBaudrate.Enabled = !isConnected;
            _uiRefreshPort.Enabled = !isConnected;
            _uiConnect.Enabled = !isConnected;
            _uiDisconnect.Enabled = isConnected;
            _uiBtnReadAll.Enabled = isConnected;
            for (int i = 0; i < 4; i++)
            {
                _uiBtnWriteSingle[i].Enabled = isConnected;
            }
        }

        private void UiConnect_Click(object sender, EventArgs e)
        {
            // Both lists are DropDownList, so SelectedItem is null only when nothing is chosen,
            // for example when no COM port was found.
            if (_uiPort.SelectedItem == null || _uiBaudrate.SelectedItem == null)
            {
                MessageBox.Show(this, "กรุณาเลือก COM Port และ Baudrate ก่อนเชื่อมต่อ", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            string port = _uiPort.SelectedItem.ToString();
            // The baud list holds only fixed numeric strings, so this conversion cannot fail.
            int baud = Convert.ToInt32(_uiBaudrate.SelectedItem.ToString());

            if (FX2N_RS232_Driver.Connect(port, baud))
            {
                // The status is set before UpdateConnectionUI and the first read, because both go
                // through IsFx2nConnected. The read is silent; the status label shows the result.
                Form6AXIS.FX2N_RS232 = "Connected";
                UpdateConnectionUI();
                ReadD0ToD3(true);
            }
            else
            {
                // The status is cleared as well, in case it still read "Connected" while the
                // driver had closed.
                Form6AXIS.FX2N_RS232 = "Disconnected";
                UpdateConnectionUI();
                MessageBox.Show(this, "ไม่สามารถเปิดพอร์ต " + port + " ได้ กรุณาตรวจสอบสาย RS232 หรือพอร์ตที่ถูกใช้งานอยู่", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UiDisconnect_Click(object sender, EventArgs e)
        {
            // The driver is closed before the status changes, so IsFx2nConnected reports false
            // either way.
            FX2N_RS232_Driver.Disconnect();
            Form6AXIS.FX2N_RS232 = "Disconnected";
            UpdateConnectionUI();
        }

        private void ReadD0ToD3(bool silent)
        {
            if (!IsFx2nConnected()) return;

            // Reads 4 registers starting at D0; null means the PLC gave no usable reply.
            ushort[] values = FX2N_RS232_Driver.ReadBlock(0, 4);
            if (values == null)
            {
                if (!silent) MessageBox.Show(this, "ไม่ได้รับข้อมูลตอบกลับจาก PLC FX2N (ตรวจสอบสาย RS232 / Baudrate)", "Read Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            for (int i = 0; i < 4; i++)
            {
                // Boxes are filled only after a successful read, so a failed read leaves the last
                // values shown.
                _uiReadD[i].Text = values[i].ToString();
            }
        }

        private void WriteSingleRegister(int regIndex)
        {
            if (!IsFx2nConnected()) return;

            // Only whole numbers from 0 to 65535 pass, so "-1", "70000" and "12.5" are rejected.
            if (!ushort.TryParse(_uiWriteD[regIndex].Text.Trim(), out ushort val))
            {
                MessageBox.Show(this, $"กรุณากรอกตัวเลขจำนวนเต็ม (0 - 65535) ในช่อง D{regIndex}", "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            try
            {
                // The row index is the register address, so button i always writes Di.
                FX2N_RS232_Driver.WriteRegister((ushort)regIndex, val);
                // A silent read-back shows what the PLC now holds without a second message box.
                ReadD0ToD3(true);
            }
            catch (Exception ex)
            {
                // Exceptions from the driver's write end up here; the read-back is skipped.
                MessageBox.Show(this, $"เขียนค่าลง D{regIndex} ไม่สำเร็จ\n" + ex.Message, "Write Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
