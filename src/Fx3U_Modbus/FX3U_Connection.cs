/*
 * Runs a dialog that opens the shared static Modbus_Driver link to an FX3U PLC over RS485 and
 * reads and writes holding registers 0 to 3, shown as D0 to D3. The constructor builds every
 * control in code, fills the port list, copies the live driver settings into the inputs and then
 * sets which controls are enabled. Whether a link is up is decided in one place, IsFx3uConnected,
 * which combines the Form6AXIS.FX3U_RS485 status string with the driver's port and master.
 * UpdateConnectionUI runs after each connect or disconnect. Each read goes through ReadD0ToD3, and
 * each write goes through WriteRegisterSafe followed by a read-back. A 300 ms timer polls while
 * Auto Read is checked.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using ROBOTARM6DOF;

namespace Fx3U_Modbus
{
    /// <summary>
    /// Dialog for configuring and monitoring FX3U PLC RS485 communication.
    /// Builds explicitly styled controls in code and polls with a timer.
    /// Integrated with writable D0-D3 fields to test & verify PLC registers.
    /// </summary>
    public class FX3U_Connection : Form
    {
        // --- Explicit Form Controls & Buttons ---
        private ComboBox _uiPort;
        private ComboBox _uiBaudrate;
        private TextBox _uiSlaveId;
        private Button _uiRefreshPort;
        private Button _uiConnect;
        private Button _uiDisconnect;
        private CheckBox _uiChkStatus;
        private Label _uiLblStatus;

        // D0-D3 Read (Labels) & Write (TextBoxes)
        private TextBox[] _uiReadD = new TextBox[4];
        private TextBox[] _uiWriteD = new TextBox[4];
        private Button[] _uiBtnWriteSingle = new Button[4];

        private CheckBox _uiChkAutoRead;
        private Button _uiBtnReadAll;
        private Button _uiBtnWriteAll;
        private Button _uiBtnClearAll;
        private System.Windows.Forms.Timer _monitorTimer;
        /// <summary>
        /// Re-entry guard for ReadD0ToD3. It is set during a read so that a second read, such as a
        /// timer tick, returns at once instead of overlapping on the serial port.
        /// </summary>
        private bool _isReading = false;

        // --- Designer Fields (used by InitializeComponent) ---
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cboPorts;
        private System.Windows.Forms.ComboBox cboBaudRate;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtSlaveID;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Button btnDisconnect;
        private System.Windows.Forms.CheckBox FX3U_Connect;
        private System.ComponentModel.IContainer components = null;
        // ----------------------------------------

        public FX3U_Connection()
        {
            // The order matters. InitializeUI must create the controls before the other calls use
            // them, and the ports must be listed before SyncCurrentSettingsToUI tries to select
            // the driver's port among them.
            InitializeUI();
            LoadAvailablePorts();
            SyncCurrentSettingsToUI();
            UpdateConnectionUI();
        }

        private void InitializeUI()
        {
            // Base form size matching professional design coordinates
            this.Text = "FX3U RS485 Connection & Monitor (D0 - D3)";
            this.Size = new Size(540, 555);
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = true;
            this.BackColor = Color.FromArgb(30, 37, 43);
            this.ForeColor = Color.White;
            this.Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);

            // Group Box 1: Port & Communication Settings
            GroupBox grpPort = new GroupBox() {
                Text = " PLC FX3U RS485 Settings (Modbus RTU 8-N-1) ",
                Location = new Point(16, 14),
                Size = new System.Drawing.Size(492, 214),
                ForeColor = Color.FromArgb(52, 152, 219),
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Segoe UI", 10.0f, FontStyle.Bold)
            };

            // Label: COM Port
            Label lblPort = new Label() { Text = "COM Port :", Location = new Point(22, 34), Size = new System.Drawing.Size(95, 24), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            // DropDownList lets the user pick only listed items, so SelectedItem is either null or
            // one of the port-name strings added by LoadAvailablePorts.
            _uiPort = new ComboBox() { Location = new Point(125, 31), Size = new System.Drawing.Size(165, 28), DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Cyan, FlatStyle = FlatStyle.Flat, Font = new Font("Consolas", 11.0f, FontStyle.Bold) };
            _uiRefreshPort = CreateStyledButton("Refresh", new Point(300, 30), new System.Drawing.Size(85, 28), Color.FromArgb(52, 152, 219));
            _uiRefreshPort.Click += (s, e) => LoadAvailablePorts();

            // Label: Baudrate
            Label lblBaudrate = new Label() { Text = "Baudrate :", Location = new Point(22, 72), Size = new System.Drawing.Size(95, 24), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            _uiBaudrate = new ComboBox() { Location = new Point(125, 69), Size = new System.Drawing.Size(165, 28), DropDownStyle = ComboBoxStyle.DropDownList, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Cyan, FlatStyle = FlatStyle.Flat, Font = new Font("Consolas", 11.0f, FontStyle.Bold) };
            // The items are strings. SyncCurrentSettingsToUI matches them against
            // BaudRate.ToString(), and UiConnect_Click converts the chosen one back with
            // Convert.ToInt32.
            _uiBaudrate.Items.AddRange(new object[] { "9600", "19200", "38400", "57600", "115200" });
            _uiBaudrate.SelectedItem = "38400";
            Label lblData = new Label() { Text = "8 Data, None, 1 Stop", Location = new Point(300, 73), AutoSize = true, ForeColor = Color.FromArgb(189, 195, 199), Font = new Font("Segoe UI", 9.0f, FontStyle.Regular) };

            // Label: Slave ID
            Label lblSlaveId = new Label() { Text = "Slave ID :", Location = new Point(22, 110), Size = new System.Drawing.Size(95, 24), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            // The default station number is 1. It is checked against 1 to 247 only when Connect is
            // pressed.
            _uiSlaveId = new TextBox() { Location = new Point(125, 107), Size = new System.Drawing.Size(165, 28), BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Cyan, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Consolas", 11.5f, FontStyle.Bold), TextAlign = HorizontalAlignment.Center, Text = "1" };
            Label lblIdRange = new Label() { Text = "Station No. (1 - 247)", Location = new Point(300, 111), AutoSize = true, ForeColor = Color.FromArgb(189, 195, 199), Font = new Font("Segoe UI", 9.0f, FontStyle.Regular) };

            // Status and Connect/Disconnect buttons
            _uiChkStatus = new CheckBox() { Text = "FX3U Connect", Location = new Point(22, 152), AutoSize = true, AutoCheck = false, ForeColor = Color.White, Font = new Font("Segoe UI", 10.0f, FontStyle.Bold) };
            _uiLblStatus = new Label() { Text = "Disconnected", Location = new Point(22, 179), Size = new System.Drawing.Size(140, 22), ForeColor = Color.FromArgb(231, 76, 60), Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };

            _uiConnect = CreateStyledButton("Connect", new Point(185, 152), new System.Drawing.Size(135, 40), Color.FromArgb(46, 204, 113));
            _uiConnect.Click += UiConnect_Click;

            _uiDisconnect = CreateStyledButton("Disconnect", new Point(332, 152), new System.Drawing.Size(135, 40), Color.FromArgb(231, 76, 60));
            _uiDisconnect.Click += UiDisconnect_Click;

            grpPort.Controls.Add(lblPort);
            grpPort.Controls.Add(_uiPort);
            grpPort.Controls.Add(_uiRefreshPort);
            grpPort.Controls.Add(lblBaudrate);
            grpPort.Controls.Add(_uiBaudrate);
            grpPort.Controls.Add(lblData);
            grpPort.Controls.Add(lblSlaveId);
            grpPort.Controls.Add(_uiSlaveId);
            grpPort.Controls.Add(lblIdRange);
            grpPort.Controls.Add(_uiChkStatus);
            grpPort.Controls.Add(_uiLblStatus);
            grpPort.Controls.Add(_uiConnect);
            grpPort.Controls.Add(_uiDisconnect);

            // Group Box 2: Test Write & Monitor D0 - D3
            GroupBox grpMonitor = new GroupBox() {
                Text = " Test Read / Write Register (D0 - D3) ",
                Location = new Point(16, 240),
                Size = new System.Drawing.Size(492, 258),
                ForeColor = Color.FromArgb(241, 196, 15),
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Segoe UI", 10.0f, FontStyle.Bold)
            };

            // Header labels inside monitor group
            Label lblHdrReg = new Label() { Text = "Register", Location = new Point(20, 28), Size = new System.Drawing.Size(115, 22), ForeColor = Color.LightGray, Font = new Font("Segoe UI", 9.0f, FontStyle.Bold) };
            Label lblHdrRead = new Label() { Text = "Read Value", Location = new Point(140, 28), Size = new System.Drawing.Size(105, 22), ForeColor = Color.FromArgb(241, 196, 15), Font = new Font("Segoe UI", 9.0f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };
            Label lblHdrWrite = new Label() { Text = "Write Value", Location = new Point(260, 28), Size = new System.Drawing.Size(105, 22), ForeColor = Color.Cyan, Font = new Font("Segoe UI", 9.0f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleCenter };

            grpMonitor.Controls.Add(lblHdrReg);
            grpMonitor.Controls.Add(lblHdrRead);
            grpMonitor.Controls.Add(lblHdrWrite);

            string[] defaultLabels = new string[] { "D0 (WSP In)", "D1", "D2 (Spindle)", "D3" };
            for (int i = 0; i < 4; i++)
            {
                // Each handler needs its own copy of the index. The for variable i is shared
                // across iterations, so a lambda capturing i would see 4 after the loop and index
                // past the arrays.
                int regIdx = i;
                // The rows sit 36 px apart: D0 at 56, D1 at 92, D2 at 128 and D3 at 164. The last
                // row ends at 192, above the bottom button row at 206 to 212.
                int yPos = 56 + (i * 36);

                // Register Name Label
                Label lblRegName = new Label() { Text = defaultLabels[i], Location = new Point(20, yPos + 3), Size = new System.Drawing.Size(115, 24), ForeColor = Color.White, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };

                // Read Value Box (ReadOnly)
                _uiReadD[i] = new TextBox() { Location = new Point(140, yPos), Size = new System.Drawing.Size(105, 28), ReadOnly = true, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.FromArgb(241, 196, 15), BorderStyle = BorderStyle.FixedSingle, Font = new Font("Consolas", 12.0f, FontStyle.Bold), TextAlign = HorizontalAlignment.Right, Text = "0" };

                // Write Value TextBox (User Editable)
                _uiWriteD[i] = new TextBox() { Location = new Point(260, yPos), Size = new System.Drawing.Size(105, 28), BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Cyan, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Consolas", 12.0f, FontStyle.Bold), TextAlign = HorizontalAlignment.Right, Text = "0" };

                // Write Single Register Button
                _uiBtnWriteSingle[i] = CreateStyledButton($"Write D{i}", new Point(378, yPos), new System.Drawing.Size(92, 28), Color.FromArgb(230, 126, 34));
                _uiBtnWriteSingle[i].Click += (s, e) => WriteSingleRegister(regIdx);

                grpMonitor.Controls.Add(lblRegName);
                grpMonitor.Controls.Add(_uiReadD[i]);
                grpMonitor.Controls.Add(_uiWriteD[i]);
                grpMonitor.Controls.Add(_uiBtnWriteSingle[i]);
            }

            // Bottom control buttons row
            _uiChkAutoRead = new CheckBox() { Text = "Auto Read (300ms)", Location = new Point(20, 212), AutoSize = true, ForeColor = Color.White, Font = new Font("Segoe UI", 9.5f, FontStyle.Bold) };
            _uiChkAutoRead.CheckedChanged += UiChkAutoRead_CheckedChanged;

            _uiBtnReadAll = CreateStyledButton("Read D0-D3", new Point(178, 206), new System.Drawing.Size(96, 34), Color.FromArgb(52, 152, 219));
            // A manual read passes false, so a missing connection or a failed read is reported in
            // a message box.
            _uiBtnReadAll.Click += (s, e) => ReadD0ToD3(false);

            _uiBtnWriteAll = CreateStyledButton("Write All", new Point(282, 206), new System.Drawing.Size(92, 34), Color.FromArgb(46, 204, 113));
            _uiBtnWriteAll.Click += UiBtnWriteAll_Click;

            _uiBtnClearAll = CreateStyledButton("Zero All", new Point(382, 206), new System.Drawing.Size(88, 34), Color.FromArgb(231, 76, 60));
            _uiBtnClearAll.Click += UiBtnClearAll_Click;

            grpMonitor.Controls.Add(_uiChkAutoRead);
            grpMonitor.Controls.Add(_uiBtnReadAll);
            grpMonitor.Controls.Add(_uiBtnWriteAll);
            grpMonitor.Controls.Add(_uiBtnClearAll);

            this.Controls.Add(grpPort);
            this.Controls.Add(grpMonitor);

            // A WinForms timer raises Tick on the UI thread, so ReadD0ToD3 can update the text
            // boxes directly. It is started and stopped only by the Auto Read box and by
            // connection changes.
            _monitorTimer = new System.Windows.Forms.Timer();
            _monitorTimer.Interval = 300; // 300ms polling to avoid overloading the serial port
            // Polled reads are silent so that a PLC that stops answering does not raise a message
            // box every 300 ms.
            _monitorTimer.Tick += (s, e) => ReadD0ToD3(true);

            // The timer is stopped, disposed and set to null when the dialog closes. Later
            // handlers check _monitorTimer for null and do nothing.
            FormClosing += (s, e) => {
                if (_monitorTimer != null) {
                    _monitorTimer.Stop();
                    _monitorTimer.Dispose();
                    _monitorTimer = null;
                }
            };
        }

        /// <summary>
        /// This helper is shared as an internal static so that other dialogs can build matching
        /// buttons. The accent colour is used for the text, the border and the hover fill.
        /// </summary>
        internal static Button CreateStyledButton(string text, Point location, System.Drawing.Size size, Color accentColor)
        {
            Button btn = new Button() {
                Text = text,
                Location = location,
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(45, 53, 63),
                ForeColor = accentColor,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            btn.FlatAppearance.BorderSize = 1;
            btn.FlatAppearance.BorderColor = accentColor;
            btn.FlatAppearance.MouseOverBackColor = accentColor;
            btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(30, 37, 43);

            // On hover the fill turns to the accent colour, so the text switches to white to stay
            // readable and goes back to the accent colour on leave.
            btn.MouseEnter += (s, e) => btn.ForeColor = Color.White;
            btn.MouseLeave += (s, e) => btn.ForeColor = accentColor;

            return btn;
        }

        /// <summary>
        /// The status string alone is not enough. The port must also exist and be open, and a
        /// master must be present. Every read and write path checks this first.
        /// </summary>
        internal static bool IsFx3uConnected()
        {
            return string.Equals(Form6AXIS.FX3U_RS485, "Connected", StringComparison.OrdinalIgnoreCase)
                && Modbus_Driver._serialPort != null
                && Modbus_Driver._serialPort.IsOpen
                && Modbus_Driver.master != null;
        }

        /// <summary>
        /// This public wrapper lets outside code refresh this dialog's port list.
        /// </summary>
        public void showPorts()
        {
            LoadAvailablePorts();
        }

        private void LoadAvailablePorts()
        {
            LoadAvailablePorts(_uiPort);
        }

        /// <summary>
        /// Fills a port list with this machine's serial ports (FX2N_Connection uses it too).
        /// </summary>
        internal static void LoadAvailablePorts(ComboBox portList)
        {
            // The selection is saved first because Items.Clear drops it. A port that is still
            // present, such as COM3 after a refresh, stays selected.
            string currentSelected = portList.SelectedItem as string;
            portList.Items.Clear();

            string[] ports = SerialPort.GetPortNames();
            // Ordinal sorting compares characters, not numbers, so COM1, COM10 and COM2 come out
            // in that order.
            Array.Sort(ports, StringComparer.OrdinalIgnoreCase);
            foreach (string port in ports)
            {
                portList.Items.Add(port);
            }

            // The previous port is restored if it still exists, or else the first port is
            // selected. With no ports the list stays empty and SelectedItem is null, which makes
            // UiConnect_Click stop with a warning.
            if (!string.IsNullOrEmpty(currentSelected) && portList.Items.Contains(currentSelected))
            {
                portList.SelectedItem = currentSelected;
            }
            else if (portList.Items.Count > 0)
            {
                portList.SelectedIndex = 0;
            }
        }

        private void SyncCurrentSettingsToUI()
        {
            // The inputs are overwritten only when a link is already open. Otherwise the defaults
            // of 38400 baud and slave 1 stay.
            if (IsFx3uConnected())
            {
                string portName = Modbus_Driver._serialPort.PortName;
                if (!string.IsNullOrEmpty(portName) && _uiPort.Items.Contains(portName))
                {
                    _uiPort.SelectedItem = portName;
                }

                // If the live rate is not in the list, for example 4800, the baud box keeps its
                // current item.
                string baudRate = Modbus_Driver._serialPort.BaudRate.ToString();
                if (_uiBaudrate.Items.Contains(baudRate))
                {
                    _uiBaudrate.SelectedItem = baudRate;
                }

                _uiSlaveId.Text = Modbus_Driver.slaveID.ToString();
            }
        }

        /// <summary>
        /// Settings inputs are enabled exactly when disconnected, and the read/write controls
        /// exactly when connected, so the port can't be changed under an open link.
        /// </summary>
        private void UpdateConnectionUI()
        {
            bool isConnected = IsFx3uConnected();

            _uiChkStatus.Checked = isConnected;
            _uiLblStatus.Text = isConnected ? "Connected" : "Disconnected";
            _uiLblStatus.ForeColor = isConnected ? Color.FromArgb(46, 204, 113) : Color.FromArgb(231, 76, 60);

            _uiPort.Enabled = !isConnected;
            _uiBaudrate.Enabled = !isConnected;
            _uiSlaveId.Enabled = !isConnected;
            _uiRefreshPort.Enabled = !isConnected;
            _uiConnect.Enabled = !isConnected;
            _uiDisconnect.Enabled = isConnected;

            _uiBtnReadAll.Enabled = isConnected;
            _uiBtnWriteAll.Enabled = isConnected;
            _uiBtnClearAll.Enabled = isConnected;
            _uiChkAutoRead.Enabled = isConnected;

            for (int i = 0; i < 4; i++)
            {
                _uiBtnWriteSingle[i].Enabled = isConnected;
            }

            // Polling stops whenever the link is down. Unchecking Auto Read also raises
            // CheckedChanged, and with no link that handler stops the timer as well.
            if (!isConnected)
            {
                _uiChkAutoRead.Checked = false;
                if (_monitorTimer != null) _monitorTimer.Stop();
            }
        }

        private void UiConnect_Click(object sender, EventArgs e)
        {
            // Stops before calling the driver if no port is listed or selected.
            if (_uiPort.SelectedItem == null || _uiBaudrate.SelectedItem == null)
            {
                MessageBox.Show(this, "กรุณาเลือก COM Port และ Baudrate ก่อนเชื่อมต่อ", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // byte.TryParse rejects text, negative numbers and values above 255, and the range
            // check then limits the ID to 1 to 247. For example, "300" fails to parse and "0"
            // parses but fails id < 1.
            if (!byte.TryParse(_uiSlaveId.Text.Trim(), out byte id) || id < 1 || id > 247)
            {
                MessageBox.Show(this, "กรุณากรอก Slave ID ระหว่าง 1 - 247", "Invalid Slave ID", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            string port = _uiPort.SelectedItem.ToString();
            // This cannot fail on format because the baud items are fixed numeric strings.
            int baud = Convert.ToInt32(_uiBaudrate.SelectedItem.ToString());

            // The driver opens the port and master itself and reports only success or failure.
            if (Modbus_Driver.connect(port, baud, id))
            {
                try
                {
                    if (Modbus_Driver._serialPort != null)
                    {
                        // The 500 ms timeouts limit how long the UI thread blocks when the PLC
                        // does not answer, since every read and write here runs on it.
                        Modbus_Driver._serialPort.ReadTimeout = 500;
                        Modbus_Driver._serialPort.WriteTimeout = 500;
                    }
                    if (Modbus_Driver.master != null && Modbus_Driver.master.Transport != null)
                    {
                        Modbus_Driver.master.Transport.ReadTimeout = 500;
                        Modbus_Driver.master.Transport.WriteTimeout = 500;
                        // With one retry, a failing request is attempted at most twice before its
                        // exception reaches the caller.
                        Modbus_Driver.master.Transport.Retries = 1; // Reduce retries from 3 to 1 to prevent delay when PLC is offline
                    }
                }
                catch { /* Ignore if properties not accessible on current library version */ }

                // The flag must be set before UpdateConnectionUI and ReadD0ToD3, because
                // IsFx3uConnected reads it and would otherwise report the link as down.
                Form6AXIS.FX3U_RS485 = "Connected";
                UpdateConnectionUI();
                // This first read fills the boxes with the PLC's current values. It is silent, so
                // a non-answering PLC adds no error box to the success message.
                ReadD0ToD3(true);
                MessageBox.Show(this, $"เชื่อมต่อ PLC FX3U (RS485) ที่ {port} ({baud}, Slave ID: {id}) สำเร็จ", "Connected", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // The status is reset so that a stale "Connected" value cannot combine with a
                // failed open.
                Form6AXIS.FX3U_RS485 = "Disconnected";
                UpdateConnectionUI();
                MessageBox.Show(this, "ไม่สามารถเปิดพอร์ต " + port + " ได้ กรุณาตรวจสอบสาย RS485 หรือพอร์ตที่ถูกใช้งานอยู่", "Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UiDisconnect_Click(object sender, EventArgs e)
        {
            // Polling stops before the driver is torn down, so no tick can use a closed port.
            _uiChkAutoRead.Checked = false;
            if (_monitorTimer != null) _monitorTimer.Stop();

            // The driver is released before the status string changes, and UpdateConnectionUI then
            // disables the register controls.
            Modbus_Driver.disconnect();
            Form6AXIS.FX3U_RS485 = "Disconnected";
            UpdateConnectionUI();
        }

        private void UiChkAutoRead_CheckedChanged(object sender, EventArgs e)
        {
            // After the dialog closes the timer is null, so a late CheckedChanged does nothing.
            if (_monitorTimer == null) return;
            if (_uiChkAutoRead.Checked && IsFx3uConnected())
            {
                _monitorTimer.Start();
            }
            else
            {
                _monitorTimer.Stop();
            }
        }

        private void ReadD0ToD3(bool silent = false)
        {
            // If a read is already running, this call returns. One example is a tick that arrives
            // while a failure message box is open, because that box keeps dispatching timer
            // messages.
            if (_isReading) return;
            if (!IsFx3uConnected())
            {
                if (!silent) MessageBox.Show(this, "ยังไม่ได้เชื่อมต่อ PLC FX3U", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            _isReading = true;
            try
            {
                try
                {
                    // Reads four holding registers starting at address 0 from the configured
                    // slave. If fewer than four values come back, the read boxes keep their
                    // previous text.
                    ushort[] values = Modbus_Driver.master.ReadHoldingRegisters(Modbus_Driver.slaveID, 0, 4);
                    if (values != null && values.Length >= 4)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            // Values are shown unsigned, from 0 to 65535.
                            _uiReadD[i].Text = values[i].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // In silent mode a timeout or protocol error is swallowed, and the boxes keep
                    // their last values.
                    if (!silent)
                    {
                        MessageBox.Show(this, "ไม่ได้รับข้อมูลตอบกลับจาก PLC FX3U (ตรวจสอบสาย RS485 / Baudrate / Slave ID)\n" + ex.Message, "Read Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            finally
            {
                // The guard is released in finally, so an exception during a read can't leave
                // reads blocked for good.
                _isReading = false;
            }
        }

        // Helper safely writes a register and ignores "Unexpected data in response" parsing warnings.
        private void WriteRegisterSafe(ushort regAddr, ushort val)
        {
            // An exception is treated as success only if its message contains "Unexpected data in
            // response". Any other failure is rethrown with throw; so the stack trace is kept and
            // the caller can report it.
            try
            {
                Modbus_Driver.master.WriteSingleRegister(Modbus_Driver.slaveID, regAddr, val);
            }
            catch (Exception ex)
            {
                if (ex.Message != null && ex.Message.IndexOf("Unexpected data in response", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Command sent and PLC executed it, but response echo parsed unexpectedly. Safe to ignore.
                    return;
                }
                throw;
            }
        }

        // Writes directly to one specific FX3U holding register (D0, D1, D2, or D3)
        private void WriteSingleRegister(int regIndex)
        {
            // Returns without a message if the link is down. The button is normally disabled in
            // that state anyway.
            if (!IsFx3uConnected()) return;

            // Only this register's box is checked. ushort.TryParse accepts 0 to 65535 and rejects
            // "-1", "70000" and blank text.
            if (!ushort.TryParse(_uiWriteD[regIndex].Text.Trim(), out ushort val))
            {
                MessageBox.Show(this, $"กรุณากรอกตัวเลขจำนวนเต็ม (0 - 65535) ในช่อง D{regIndex}", "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            try
            {
                // The row index is used directly as the register address, so D0 is written to
                // address 0.
                WriteRegisterSafe((ushort)regIndex, val);
                // The 20 ms pause blocks the UI thread and leaves a gap between the write and the
                // read-back.
                System.Threading.Thread.Sleep(20);
                // The silent read-back shows what the PLC now holds, which confirms the write.
                ReadD0ToD3(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, $"เขียนค่าลง D{regIndex} ไม่สำเร็จ\n" + ex.Message, "Write Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UiBtnWriteAll_Click(object sender, EventArgs e)
        {
            if (!IsFx3uConnected()) return;

            // All four boxes are checked before anything is sent, so a bad value in D2 stops the
            // command before D0 is written.
            ushort[] vals = new ushort[4];
            for (int i = 0; i < 4; i++)
            {
                if (!ushort.TryParse(_uiWriteD[i].Text.Trim(), out vals[i]))
                {
                    MessageBox.Show(this, $"กรุณากรอกตัวเลขจำนวนเต็ม (0 - 65535) ในช่อง D{i}", "Invalid Value", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }

            try
            {
                for (int i = 0; i < 4; i++)
                {
                    // The registers are written one at a time in address order with a 20 ms gap.
                    // If one write throws, the earlier ones stay written, the rest are skipped,
                    // and so is the read-back.
                    WriteRegisterSafe((ushort)i, vals[i]);
                    System.Threading.Thread.Sleep(20);
                }
                ReadD0ToD3(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "เขียนค่าชุด D0 - D3 ไม่สำเร็จ\n" + ex.Message, "Write Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void UiBtnClearAll_Click(object sender, EventArgs e)
        {
            if (!IsFx3uConnected()) return;

            try
            {
                for (int i = 0; i < 4; i++)
                {
                    // A write box is set to "0" only after its register was written, so after a
                    // failure the later boxes keep their old text.
                    WriteRegisterSafe((ushort)i, 0);
                    _uiWriteD[i].Text = "0";
                    System.Threading.Thread.Sleep(20);
                }
                ReadD0ToD3(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "รีเซ็ตค่า D0 - D3 ไม่สำเร็จ\n" + ex.Message, "Write Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// These empty handlers exist only so that InitializeComponent's event wiring compiles.
        /// </summary>
        private void FX3U_Connection_Load(object sender, EventArgs e)
        {
            // Referenced by InitializeComponent.
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // Referenced by InitializeComponent.
        }

        private void btnDisconnect_Click(object sender, EventArgs e)
        {
            // Referenced by InitializeComponent.
        }

        private void cboPorts_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Referenced by InitializeComponent.
        }

        private void cboBaudRate_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Referenced by InitializeComponent.
        }

        /// <summary>
        /// components belongs only to the designer controls. The poll timer is disposed in the
        /// FormClosing handler instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // base.Dispose still runs when components is null, so the form's child controls are
            // released in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout of label1 to label3, cboPorts, cboBaudRate, txtSlaveID, the
        /// two buttons and the FX3U_Connect box, and wires them to the empty handlers above. It
        /// uses its own baud list, which includes rates that the _uiBaudrate list does not offer.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.cboPorts = new System.Windows.Forms.ComboBox();
            this.cboBaudRate = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtSlaveID = new System.Windows.Forms.TextBox();
            this.btnConnect = new System.Windows.Forms.Button();
            this.btnDisconnect = new System.Windows.Forms.Button();
            this.FX3U_Connect = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(145, 74);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 24);
            this.label1.TabIndex = 0;
            this.label1.Text = "Port";
            // 
            // cboPorts
            // 
            this.cboPorts.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboPorts.FormattingEnabled = true;
            this.cboPorts.ItemHeight = 24;
            this.cboPorts.Location = new System.Drawing.Point(314, 71);
            this.cboPorts.Margin = new System.Windows.Forms.Padding(4);
            this.cboPorts.Name = "cboPorts";
            this.cboPorts.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboPorts.Size = new System.Drawing.Size(126, 32);
            this.cboPorts.TabIndex = 1;
            this.cboPorts.SelectedIndexChanged += new System.EventHandler(this.cboPorts_SelectedIndexChanged);
            // 
            // cboBaudRate
            // 
            this.cboBaudRate.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cboBaudRate.FormattingEnabled = true;
            this.cboBaudRate.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "14400",
            "19200",
            "38400",
            "57600",
            "115200",
            "128000"});
            this.cboBaudRate.Location = new System.Drawing.Point(314, 128);
            this.cboBaudRate.Margin = new System.Windows.Forms.Padding(4);
            this.cboBaudRate.Name = "cboBaudRate";
            this.cboBaudRate.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.cboBaudRate.Size = new System.Drawing.Size(126, 32);
            this.cboBaudRate.TabIndex = 3;
            this.cboBaudRate.SelectedIndexChanged += new System.EventHandler(this.cboBaudRate_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(145, 131);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 24);
            this.label2.TabIndex = 2;
            this.label2.Text = "Baudrate";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(145, 188);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 24);
            this.label3.TabIndex = 4;
            this.label3.Text = "Slave ID";
            // 
            // txtSlaveID
            // 
            this.txtSlaveID.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSlaveID.Location = new System.Drawing.Point(314, 185);
            this.txtSlaveID.Margin = new System.Windows.Forms.Padding(4);
            this.txtSlaveID.Name = "txtSlaveID";
            this.txtSlaveID.Size = new System.Drawing.Size(126, 29);
            this.txtSlaveID.TabIndex = 5;
            this.txtSlaveID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnConnect
            // 
            this.btnConnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConnect.Location = new System.Drawing.Point(314, 239);
            this.btnConnect.Margin = new System.Windows.Forms.Padding(4);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(126, 38);
            this.btnConnect.TabIndex = 6;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDisconnect.Location = new System.Drawing.Point(314, 297);
            this.btnDisconnect.Margin = new System.Windows.Forms.Padding(4);
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(126, 38);
            this.btnDisconnect.TabIndex = 7;
            this.btnDisconnect.Text = "Disconnect";
            this.btnDisconnect.UseVisualStyleBackColor = true;
            this.btnDisconnect.Click += new System.EventHandler(this.btnDisconnect_Click);
            // 
            // FX3U_Connect
            // 
            this.FX3U_Connect.AutoSize = true;
            this.FX3U_Connect.Location = new System.Drawing.Point(149, 245);
            this.FX3U_Connect.Name = "FX3U_Connect";
            this.FX3U_Connect.Size = new System.Drawing.Size(154, 28);
            this.FX3U_Connect.TabIndex = 8;
            this.FX3U_Connect.Text = "FX3U Connect";
            this.FX3U_Connect.UseVisualStyleBackColor = true;
            // 
            // FX3U_Connection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 361);
            this.Controls.Add(this.FX3U_Connect);
            this.Controls.Add(this.btnDisconnect);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.txtSlaveID);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cboBaudRate);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cboPorts);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 400);
            this.Name = "FX3U_Connection";
            this.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FX3U Connection";
            this.Load += new System.EventHandler(this.FX3U_Connection_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
