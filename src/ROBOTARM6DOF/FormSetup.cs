/*
 * Builds the setup window that switches the robot between two motion back ends, EtherCAT drives
 * reached through a chosen network card and DYNAMIXEL servos reached through a serial COM port,
 * and saves the choice into ParameterRobot.dat. The constructor adds the code-built groups on top
 * of the designer layout. FormSetup_Load then fills the mode combo, NIC list, COM list and baud
 * rate, and calls ApplySelectedModeUI once to show the group for the current mode and load that
 * mode's six PPR, gear and invert rows from the INI section "IMC3xx2E" or "DYNAMIXEL".
 * btnSave_Click writes the rows back to the active section and to the per-joint
 * "Element1".."Element6" sections, saves the settings object, asks an open Form6AXIS to reload,
 * and closes the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Text.Json;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    public partial class FormSetup : Form
    {
        /// <summary>
        /// Filled by SettingsManager.Load in FormSetup_Load and written back by btnSave_Click, so
        /// the save handler relies on Load having already run.
        /// </summary>
        private AppSettings _currentSettings;

        // --- EtherCAT (IMC3xx2E) Group ---
        private GroupBox _grpImcLan;
        /// <summary>
        /// Each entry in this combo is formatted as "[i] name" in the same order as
        /// _detectedNicNames, so the selected index is also the index into that list and the value
        /// passed to ConnectSpecificNic.
        /// </summary>
        private ComboBox _cbImcNic;
        private Button _btnRefreshNic;
        private Button _btnRestartNpf;
        private Button _btnTestImc;
        private Button _btnOpenDiag;
        private Label _lblImcStatus;

        // --- Dynamixel USB COM Port Group ---
        private GroupBox _grpDxlPort;
        /// <summary>
        /// Holds port names from DynamixelController.GetAvailableComPorts, or a single placeholder
        /// item when none are found; the test and save handlers spot the placeholder by its leading
        /// text.
        /// </summary>
        private ComboBox _cbDxlComPort;
        private ComboBox _cbDxlBaudRate;
        private Button _btnRefreshCom;
        private Button _btnTestDxl;
        private Button _btnDxlSetHome;
        private Label _lblDxlStatus;

        // --- PPR & Gear Group ---
        private GroupBox _grpImcPpr;
        /// <summary>
        /// These five arrays are parallel, one slot per joint 0..5, and each slot maps to INI key
        /// suffix i+1 (PPR_1..PPR_6 and so on).
        /// </summary>
        private readonly TextBox[] _txtPpr = new TextBox[6];
        private readonly TextBox[] _txtGear = new TextBox[6];
        private readonly Label[] _lblPulsePerDeg = new Label[6];
        private readonly CheckBox[] _chkInvertDir = new CheckBox[6];
        private readonly Label[] _lblAxisTitle = new Label[6];

        /// <summary>
        /// Set true during FormSetup_Load so that setting cbActiveBoard.SelectedIndex there does
        /// not fire ApplySelectedModeUI before the lists and baud rate are ready.
        /// </summary>
        private bool _isLoadingUi = false;

        /// <summary>
        /// Raw NIC names from the last RefreshNetCardList. It stays empty when no card is found,
        /// even though the combo then shows one placeholder item, so handlers check Count rather
        /// than the combo item count.
        /// </summary>
        private System.Collections.Generic.List<string> _detectedNicNames = new System.Collections.Generic.List<string>();

        /// <summary>
        /// The INI file sits next to the executable; every read and write in this form goes through
        /// this path.
        /// </summary>
        private string RobotDatPath
        {
            get { return Path.Combine(Application.StartupPath, "ParameterRobot.dat"); }
        }

        /// <summary>
        /// Index 1 is the DYNAMIXEL entry added in FormSetup_Load, and index 0 (or nothing
        /// selected) means EtherCAT. This index order must match the Items.Add order there.
        /// </summary>
        private bool IsDynamixelModeSelected
        {
            get { return cbActiveBoard != null && cbActiveBoard.SelectedIndex == 1; }
        }

        public FormSetup()
        {
            InitializeComponent();
            // The code-built controls are added after InitializeComponent because they change
            // cbActiveBoard and txtFluidComPort, which the designer creates.
            BuildDualModeSetupUI();
        }

        /// <summary>
        /// Styles the form and builds three groups: the EtherCAT NIC group, the DYNAMIXEL port
        /// group at the same location (hidden at first), and the six-row PPR/gear grid that both
        /// modes share. Only one of the first two is visible at a time, and ApplySelectedModeUI
        /// switches between them.
        /// </summary>
        private void BuildDualModeSetupUI()
        {
            // โหมดมืด+นิ่ม (Dark Professional Tahoma 9.5)
            this.BackColor = Color.FromArgb(30, 37, 43);
            this.ForeColor = Color.White;
            this.Font = new Font("Tahoma", 9.5F, FontStyle.Regular);
            this.Text = "Robot Motion Setup (Switchable: EtherCAT / DYNAMIXEL Protocol 2.0)";

            // ปิดการใช้งานฟิลด์ FluidNC
            if (txtFluidComPort != null) txtFluidComPort.Enabled = false;

            // ----------------------------------------------------
            // 1. สร้างหมวดหมู่การ์ด LAN EtherCAT (IMC3xx2E)
            // ----------------------------------------------------
            _grpImcLan = new GroupBox
            {
                Text = "1. ตั้งค่าการ์ด LAN สำหรับมอเตอร์ EtherCAT (อ่านไฟล์ .XML อัตโนมัติ)",
                ForeColor = Color.Yellow,
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Tahoma", 9.75F, FontStyle.Bold),
                Location = new Point(20, 205),
                Size = new Size(530, 190),
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };

            Label lblSelectNic = new Label
            {
                Text = "เลือกการ์ด LAN ที่ต่อสายเข้าช่อง EtherCAT IN (CN6A / CN5):",
                ForeColor = Color.White,
                Font = new Font("Tahoma", 9F, FontStyle.Regular),
                Location = new Point(15, 24),
                AutoSize = true
            };

            _cbImcNic = new ComboBox
            {
                Location = new Point(15, 46),
                Size = new Size(500, 26),
                DropDownWidth = 560,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Cyan,
                Font = new Font("Tahoma", 9.5F, FontStyle.Bold)
            };

            _btnRefreshNic = new Button
            {
                Text = "ค้นหาการ์ด LAN",
                Location = new Point(15, 78),
                Size = new Size(110, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(45, 53, 63),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 8.75F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnRefreshNic.FlatAppearance.BorderColor = Color.FromArgb(52, 152, 219);
            // A lambda is used here because RefreshNetCardList takes no event arguments; it
            // rebuilds the list and re-picks a selection by the same rules used at load.
            _btnRefreshNic.Click += (s, e) => RefreshNetCardList();

            _btnRestartNpf = new Button
            {
                Text = "รีสตาร์ท NPF",
                Location = new Point(131, 78),
                Size = new Size(110, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(211, 84, 0),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 8.75F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnRestartNpf.FlatAppearance.BorderColor = Color.Orange;
            _btnRestartNpf.Click += BtnRestartNpf_Click;

            _btnTestImc = new Button
            {
                Text = "สแกน / ทดสอบ",
                Location = new Point(247, 78),
                Size = new Size(130, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(39, 174, 96),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 8.75F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnTestImc.FlatAppearance.BorderColor = Color.FromArgb(46, 204, 113);
            _btnTestImc.Click += BtnTestImc_Click;

            _btnOpenDiag = new Button
            {
                Text = "📋 เปิดรายงาน",
                Location = new Point(383, 78),
                Size = new Size(132, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(142, 68, 173),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 8.75F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnOpenDiag.FlatAppearance.BorderColor = Color.FromArgb(187, 143, 206);
            _btnOpenDiag.Click += BtnOpenDiag_Click;

            _lblImcStatus = new Label
            {
                Text = "สถานะ: รอการสแกนมอเตอร์ EtherCAT...",
                ForeColor = Color.LightGray,
                Font = new Font("Tahoma", 8.75F, FontStyle.Regular),
                Location = new Point(15, 116),
                Size = new Size(500, 66)
            };

            _grpImcLan.Controls.Add(lblSelectNic);
            _grpImcLan.Controls.Add(_cbImcNic);
            _grpImcLan.Controls.Add(_btnRefreshNic);
            _grpImcLan.Controls.Add(_btnRestartNpf);
            _grpImcLan.Controls.Add(_btnTestImc);
            _grpImcLan.Controls.Add(_btnOpenDiag);
            _grpImcLan.Controls.Add(_lblImcStatus);

            // ----------------------------------------------------
            // 1b. สร้างหมวดหมู่พอร์ต USB-Serial DYNAMIXEL
            // ----------------------------------------------------
            _grpDxlPort = new GroupBox
            {
                Text = "1. ตั้งค่าพอร์ตสื่อสาร DYNAMIXEL Protocol 2.0 (J1-J3: XL430, J4-J6: XL330)",
                ForeColor = Color.Cyan,
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Tahoma", 9.75F, FontStyle.Bold),
                Location = new Point(20, 205),
                Size = new Size(530, 190),
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
                Visible = false
            };

            Label lblComPort = new Label
            {
                Text = "พอร์ต USB-Serial (COM Port):",
                ForeColor = Color.White,
                Font = new Font("Tahoma", 9F, FontStyle.Regular),
                Location = new Point(15, 24),
                AutoSize = true
            };

            _cbDxlComPort = new ComboBox
            {
                Location = new Point(15, 46),
                Size = new Size(235, 26),
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Cyan,
                Font = new Font("Tahoma", 9.75F, FontStyle.Bold)
            };

            Label lblBaud = new Label
            {
                Text = "ความเร็วสื่อสาร (Baud Rate):",
                ForeColor = Color.White,
                Font = new Font("Tahoma", 9F, FontStyle.Regular),
                Location = new Point(265, 24),
                AutoSize = true
            };

            _cbDxlBaudRate = new ComboBox
            {
                Location = new Point(265, 46),
                Size = new Size(250, 26),
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 9.75F, FontStyle.Bold)
            };
            // Each item starts with the numeric baud followed by a space; SelectBaudRateInCombo
            // matches on that prefix and GetSelectedBaudRate parses the text before the first
            // space, so any new entry must keep this format.
            _cbDxlBaudRate.Items.AddRange(new object[] { "1000000 (1M bps - มาตรฐาน)", "57600 (57.6K bps)", "115200 (115.2K bps)", "2000000 (2M bps)", "3000000 (3M bps)", "4000000 (4M bps)" });
            // Index 0, the 1000000 entry, is the default and also the fallback when a saved baud
            // matches no item.
            _cbDxlBaudRate.SelectedIndex = 0;

            _btnRefreshCom = new Button
            {
                Text = "ค้นหาพอร์ต COM",
                Location = new Point(15, 78),
                Size = new Size(135, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(45, 53, 63),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 8.75F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnRefreshCom.FlatAppearance.BorderColor = Color.FromArgb(52, 152, 219);
            _btnRefreshCom.Click += (s, e) => RefreshComPortList();

            _btnTestDxl = new Button
            {
                Text = "สแกนและทดสอบ ID 1-6",
                Location = new Point(160, 78),
                Size = new Size(195, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(39, 174, 96),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 8.75F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnTestDxl.FlatAppearance.BorderColor = Color.FromArgb(46, 204, 113);
            _btnTestDxl.Click += BtnTestDxl_Click;

            _btnDxlSetHome = new Button
            {
                Text = "รีเซ็ตจุดศูนย์ = 2048",
                Location = new Point(365, 78),
                Size = new Size(150, 32),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(211, 84, 0),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 8.75F, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            _btnDxlSetHome.FlatAppearance.BorderColor = Color.Orange;
            _btnDxlSetHome.Click += BtnDxlResetHome2048_Click;

            _lblDxlStatus = new Label
            {
                Text = "สถานะ: พร้อมสแกน DYNAMIXEL (ID 1-3: XL430, ID 4-6: XL330 @ 1,000,000 bps)",
                ForeColor = Color.LightGray,
                Font = new Font("Tahoma", 8.75F, FontStyle.Regular),
                Location = new Point(15, 116),
                Size = new Size(500, 66)
            };

            _grpDxlPort.Controls.Add(lblComPort);
            _grpDxlPort.Controls.Add(_cbDxlComPort);
            _grpDxlPort.Controls.Add(lblBaud);
            _grpDxlPort.Controls.Add(_cbDxlBaudRate);
            _grpDxlPort.Controls.Add(_btnRefreshCom);
            _grpDxlPort.Controls.Add(_btnTestDxl);
            _grpDxlPort.Controls.Add(_btnDxlSetHome);
            _grpDxlPort.Controls.Add(_lblDxlStatus);

            // ----------------------------------------------------
            // 2. สร้างหมวดหมู่ความละเอียด PPR (Pulse/รอบ) และอัตราทดเกียร์
            // ----------------------------------------------------
            _grpImcPpr = new GroupBox
            {
                Text = "2. ตั้งค่าความละเอียด PPR และอัตราทดเกียร์ [ParameterRobot.dat]",
                ForeColor = Color.Yellow,
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Tahoma", 9.75F, FontStyle.Bold),
                Location = new Point(20, 402),
                Size = new Size(530, 245),
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };

            Label lblJ = new Label { Text = "แกน (Joint)", ForeColor = Color.LightGray, Font = new Font("Tahoma", 8.75F, FontStyle.Bold), Location = new Point(12, 24), AutoSize = true };
            Label lblP = new Label { Text = "PPR (Pulse/รอบ)", ForeColor = Color.Cyan, Font = new Font("Tahoma", 8.75F, FontStyle.Bold), Location = new Point(118, 24), AutoSize = true };
            Label lblG = new Label { Text = "อัตราทด (Gear)", ForeColor = Color.Yellow, Font = new Font("Tahoma", 8.75F, FontStyle.Bold), Location = new Point(222, 24), AutoSize = true };
            Label lblT = new Label { Text = "ค่าที่ใช้จริง (Pulse/1°)", ForeColor = Color.FromArgb(46, 204, 113), Font = new Font("Tahoma", 8.75F, FontStyle.Bold), Location = new Point(305, 24), AutoSize = true };
            Label lblDir = new Label { Text = "กลับทิศทาง", ForeColor = Color.FromArgb(255, 128, 128), Font = new Font("Tahoma", 8.75F, FontStyle.Bold), Location = new Point(432, 24), AutoSize = true };

            _grpImcPpr.Controls.Add(lblJ);
            _grpImcPpr.Controls.Add(lblP);
            _grpImcPpr.Controls.Add(lblG);
            _grpImcPpr.Controls.Add(lblT);
            _grpImcPpr.Controls.Add(lblDir);

            // These labels are only initial text; ApplySelectedModeUI replaces them with the names
            // for the selected mode.
            string[] jointNames = { "JOINT-1 (X)", "JOINT-2 (Y)", "JOINT-3 (Z)", "JOINT-4 (A)", "JOINT-5 (B)", "JOINT-6 (C)" };
            for (int i = 0; i < 6; i++)
            {
                // A per-iteration copy is needed because a for-loop variable is shared by all the
                // lambdas below; capturing i directly would make every handler see 6, which
                // UpdatePulsePerDegPreview rejects, so no preview would update.
                int rowIndex = i;
                // Rows are 31 px apart starting at 48, e.g. joint 6 (i = 5) sits at y = 48 + 155 =
                // 203, inside the 245 px tall group.
                int yOffset = 48 + i * 31;

                Label lblTitle = new Label { Text = jointNames[i], ForeColor = Color.White, Font = new Font("Tahoma", 9F, FontStyle.Bold), Location = new Point(10, yOffset + 4), Size = new Size(106, 22) };
                // The default "100000" with gear "1" gives 100000 × 1 / 360 = 277.78 pulses per
                // degree, which is why the preview label starts at "= 277.78 /°".
                TextBox txtPpr = new TextBox { Location = new Point(118, yOffset), Size = new Size(94, 25), BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Cyan, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Tahoma", 10F, FontStyle.Bold), TextAlign = HorizontalAlignment.Right, Text = "100000" };
                TextBox txtGear = new TextBox { Location = new Point(222, yOffset), Size = new Size(72, 25), BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.Yellow, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Tahoma", 10F, FontStyle.Bold), TextAlign = HorizontalAlignment.Right, Text = "1" };
                Label lblPpd = new Label { Text = "= 277.78 /°", ForeColor = Color.FromArgb(46, 204, 113), Font = new Font("Tahoma", 9F, FontStyle.Bold), Location = new Point(304, yOffset + 4), Size = new Size(122, 22) };
                CheckBox chkInv = new CheckBox { Text = "Invert", ForeColor = Color.FromArgb(255, 160, 160), Font = new Font("Tahoma", 9F, FontStyle.Bold), Location = new Point(432, yOffset + 2), AutoSize = true, Cursor = Cursors.Hand };

                // Typing in either box recomputes only this row's preview; nothing is written to
                // the INI until Save.
                txtPpr.TextChanged += (s, e) => UpdatePulsePerDegPreview(rowIndex);
                txtGear.TextChanged += (s, e) => UpdatePulsePerDegPreview(rowIndex);

                _lblAxisTitle[i] = lblTitle; _txtPpr[i] = txtPpr; _txtGear[i] = txtGear; _lblPulsePerDeg[i] = lblPpd; _chkInvertDir[i] = chkInv;

                _grpImcPpr.Controls.Add(lblTitle);
                _grpImcPpr.Controls.Add(txtPpr);
                _grpImcPpr.Controls.Add(txtGear);
                _grpImcPpr.Controls.Add(lblPpd);
                _grpImcPpr.Controls.Add(chkInv);
            }

            // เพิ่ม Controls หลักลงใน Form
            this.Controls.Add(_grpImcLan);
            this.Controls.Add(_grpDxlPort);
            this.Controls.Add(_grpImcPpr);

            // Brings the code-built groups above the designer controls in z-order so they are
            // drawn on top where they overlap.
            _grpImcLan.BringToFront();
            _grpDxlPort.BringToFront();
            _grpImcPpr.BringToFront();

            if (cbActiveBoard != null)
            {
                cbActiveBoard.Font = new Font("Tahoma", 10F, FontStyle.Bold);
                // Hooked after the designer setup, so the designer's own item setup does not
                // trigger a mode switch.
                cbActiveBoard.SelectedIndexChanged += CbActiveBoard_SelectedIndexChanged;
            }
        }

        private void CbActiveBoard_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips the mode switch while FormSetup_Load sets the index, since Load calls
            // ApplySelectedModeUI itself at the end.
            if (_isLoadingUi) return;
            ApplySelectedModeUI();
        }

        /// <summary>
        /// Shows the group for the selected mode and reloads all six rows from that mode's INI
        /// section, which discards any unsaved edits in the grid. Each row's preview label is
        /// refreshed after its boxes are filled.
        /// </summary>
        private void ApplySelectedModeUI()
        {
            bool isDxl = IsDynamixelModeSelected;

            // Both groups share one screen location, so exactly one of them is visible.
            _grpImcLan.Visible = !isDxl;
            _grpDxlPort.Visible = isDxl;

            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;

            if (isDxl)
            {
                _grpImcPpr.Text = "2. ตั้งค่า DYNAMIXEL PPR = 4096 และอัตราทดเกียร์ 1:1 [หมวด DYNAMIXEL]";
                
                string[] dxJoints = { "J1 (XL430 ID1)", "J2 (XL430 ID2)", "J3 (XL430 ID3)", "J4 (XL330 ID4)", "J5 (XL330 ID5)", "J6 (XL330 ID6)" };
                for (int i = 0; i < 6; i++)
                {
                    _lblAxisTitle[i].Text = dxJoints[i];
                    // Missing DYNAMIXEL keys default to PPR 4096, gear 1 and no inversion.
                    double ppr = IniHelper.GetDoubleFromIni("DYNAMIXEL", "PPR_" + (i + 1), RobotDatPath, 4096);
                    double gear = IniHelper.GetDoubleFromIni("DYNAMIXEL", "GearRatio_" + (i + 1), RobotDatPath, 1.0);
                    double invert = IniHelper.GetDoubleFromIni("DYNAMIXEL", "InvertDir_" + (i + 1), RobotDatPath, 0);

                    // A zero or negative value read from the file is replaced by the mode default,
                    // so the grid never shows a non-positive PPR or gear.
                    if (ppr <= 0) ppr = 4096;
                    if (gear <= 0) gear = 1.0;

                    _txtPpr[i].Text = ppr.ToString("0.##", inv);
                    _txtGear[i].Text = gear.ToString("0.####", inv);
                    // The invert flag is stored as a number and rounded, so 0.6 reads as checked
                    // and 0.4 as unchecked.
                    _chkInvertDir[i].Checked = (Math.Round(invert) != 0);
                    // Setting Text has already fired TextChanged, but the call is repeated so the
                    // preview is correct even when the text did not change.
                    UpdatePulsePerDegPreview(i);
                }
            }
            else
            {
                _grpImcPpr.Text = "2. ตั้งค่า EtherCAT PPR และอัตราทดเกียร์ [หมวด IMC3xx2E]";
                
                string[] imcJoints = { "JOINT-1 (X)", "JOINT-2 (Y)", "JOINT-3 (Z)", "JOINT-4 (A)", "JOINT-5 (B)", "JOINT-6 (C)" };
                for (int i = 0; i < 6; i++)
                {
                    _lblAxisTitle[i].Text = imcJoints[i];
                    // Missing EtherCAT keys default to PPR 10000 and gear 36, e.g. 10000 × 36 /
                    // 360 = 1000 pulses per degree; a stored gear of zero or less is replaced by
                    // 1, not 36.
                    double ppr = IniHelper.GetDoubleFromIni("IMC3xx2E", "PPR_" + (i + 1), RobotDatPath, 10000);
                    double gear = IniHelper.GetDoubleFromIni("IMC3xx2E", "GearRatio_" + (i + 1), RobotDatPath, 36.0);
                    double invert = IniHelper.GetDoubleFromIni("IMC3xx2E", "InvertDir_" + (i + 1), RobotDatPath, 0);

                    if (ppr <= 0) ppr = 10000;
                    if (gear <= 0) gear = 1.0;

                    _txtPpr[i].Text = ppr.ToString("0.##", inv);
                    _txtGear[i].Text = gear.ToString("0.####", inv);
                    _chkInvertDir[i].Checked = (Math.Round(invert) != 0);
                    UpdatePulsePerDegPreview(i);
                }
            }
        }

        private void FormSetup_Load(object sender, EventArgs e)
        {
            // The finally block below clears this flag even if loading throws, so later combo
            // changes still switch modes.
            _isLoadingUi = true;
            try
            {
                // Loads the settings object that Save later updates and writes back.
                _currentSettings = SettingsManager.Load();

                // ตั้งค่าการเลือก Active Board
                if (this.cbActiveBoard != null)
                {
                    // Replaces the designer's two items so that index 0 is EtherCAT and index 1 is
                    // DYNAMIXEL, the order IsDynamixelModeSelected depends on.
                    this.cbActiveBoard.Items.Clear();
                    this.cbActiveBoard.Items.Add("EtherCAT (Auto .XML)");
                    this.cbActiveBoard.Items.Add("DYNAMIXEL (XL430 / XL330)");

                    // The INI ControlType wins when present; otherwise the settings object's
                    // ActiveBoard is used as the default.
                    string currentType = IniHelper.GetFromIni("Robot", "ControlType", RobotDatPath, _currentSettings.ActiveBoard);
                    // Either source naming DYNAMIXEL, in any letter case, selects DYNAMIXEL; any
                    // other value, including "IMC3xx2E" written by Save, selects EtherCAT.
                    if (string.Equals(currentType, "DYNAMIXEL", StringComparison.OrdinalIgnoreCase) || 
                        string.Equals(_currentSettings.ActiveBoard, "DYNAMIXEL", StringComparison.OrdinalIgnoreCase))
                    {
                        this.cbActiveBoard.SelectedIndex = 1;
                    }
                    else
                    {
                        this.cbActiveBoard.SelectedIndex = 0;
                    }
                }

                // The feed box is hidden, but it is still filled here and read back in Save, so
                // the stored feed rate is kept.
                if (this.txtMach3Feed != null) this.txtMach3Feed.Text = _currentSettings.Mach3_Params.DefaultFeedRate.ToString();

                // โหลดรายการ NIC และ COM Port
                RefreshNetCardList();
                // Both lists are filled whatever the mode, so switching modes later does not need
                // a rescan.
                RefreshComPortList();

                // โหลด BaudRate ล่าสุดของ Dynamixel
                int baud = (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "BaudRate", RobotDatPath, 1000000);
                SelectBaudRateInCombo(baud);

                // Runs once, after the lists and baud are set, to show the right group and load
                // the grid for the chosen mode.
                ApplySelectedModeUI();
            }
            finally
            {
                _isLoadingUi = false;
            }
        }

        // =======================================================================
        // ระบบ DYNAMIXEL USB COM PORT & BAUD RATE MANAGEMENT
        // =======================================================================
        private void SelectBaudRateInCombo(int baud)
        {
            // Picks the first item whose text starts with the baud digits, e.g. 115200 matches
            // "115200 (115.2K bps)". If nothing matches, it falls back to index 0 (1000000).
            string target = baud.ToString();
            for (int i = 0; i < _cbDxlBaudRate.Items.Count; i++)
            {
                string item = _cbDxlBaudRate.Items[i].ToString();
                if (item.StartsWith(target))
                {
                    _cbDxlBaudRate.SelectedIndex = i;
                    return;
                }
            }
            _cbDxlBaudRate.SelectedIndex = 0;
        }

        private int GetSelectedBaudRate()
        {
            string text = _cbDxlBaudRate.SelectedItem?.ToString() ?? "1000000";
            // Takes the text before the first space, e.g. "57600 (57.6K bps)" gives "57600"; text
            // that does not parse, or a value of zero or less, returns 1000000.
            string[] split = text.Split(new char[] { ' ' });
            if (int.TryParse(split[0], out int val) && val > 0)
                return val;
            return 1000000;
        }

        private void RefreshComPortList()
        {
            // Clearing first means a rescan never leaves stale ports behind.
            _cbDxlComPort.Items.Clear();
            List<string> ports = DynamixelController.GetAvailableComPorts();
            // An empty saved port matches no real port name, so the first port is selected.
            string savedPort = IniHelper.GetFromIni("DYNAMIXEL", "ComPort", RobotDatPath, "").Trim();

            if (ports.Count == 0)
            {
                _cbDxlComPort.Items.Add("ไม่พบ COM Port");
                _cbDxlComPort.SelectedIndex = 0;
            }
            else
            {
                // Starts at 0 so the first port is chosen when the saved port is not present; if
                // several names match, the last one wins.
                int foundIdx = 0;
                for (int i = 0; i < ports.Count; i++)
                {
                    _cbDxlComPort.Items.Add(ports[i]);
                    if (string.Equals(ports[i], savedPort, StringComparison.OrdinalIgnoreCase))
                    {
                        foundIdx = i;
                    }
                }
                _cbDxlComPort.SelectedIndex = foundIdx;
            }
        }

        private void BtnTestDxl_Click(object sender, EventArgs e)
        {
            string comPort = _cbDxlComPort.SelectedItem?.ToString() ?? "";
            // Stops before connecting when nothing is selected or the placeholder item is shown,
            // which starts with the same text as checked here.
            if (string.IsNullOrEmpty(comPort) || comPort.StartsWith("ไม่พบ"))
            {
                CustomMessageBox.Show(this, "ไม่พบพอร์ต COM กรุณาเสียบสาย USB2DYNAMIXEL / U2D2 แล้วกด 'ค้นหาพอร์ต COM'", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            int baud = GetSelectedBaudRate();
            _lblDxlStatus.ForeColor = Color.Yellow;
            _lblDxlStatus.Text = $"กำลังสแกนเซอร์โว DYNAMIXEL ID 1–6 บนพอร์ต {comPort} (@ {baud} bps)...";
            // Lets the status label repaint before ConnectSpecificPort blocks the UI thread.
            Application.DoEvents();

            DynamixelController tester = new DynamixelController();
            // A throwaway controller is used only for this test and is not shared with the main
            // form.
            bool ok = tester.ConnectSpecificPort(comPort, baud, out string msg);

            if (ok)
            {
                // Holds the connection for 600 ms before disconnecting; the test only reports what
                // ConnectSpecificPort returned and does not move the joints.
                System.Threading.Thread.Sleep(600);
                tester.Disconnect();

                _lblDxlStatus.ForeColor = Color.FromArgb(46, 204, 113);
                // The message can span several lines, so line breaks are flattened for the label
                // while the message box shows the full text.
                _lblDxlStatus.Text = "✅ " + msg.Replace(Environment.NewLine, " ");
                CustomMessageBox.Show(this, msg, "DYNAMIXEL Scan & Torque ON Verified", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                _lblDxlStatus.ForeColor = Color.FromArgb(231, 76, 60);
                _lblDxlStatus.Text = "❌ " + msg;
                CustomMessageBox.Show(this, msg, "DYNAMIXEL Scan Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void BtnDxlResetHome2048_Click(object sender, EventArgs e)
        {
            // Writes "2048" to HomeOffset_1..HomeOffset_6 in the DYNAMIXEL section, whatever the
            // selected mode. Nothing is sent to the servos here.
            for (int j = 1; j <= 6; j++)
            {
                IniHelper.WriteToIni("DYNAMIXEL", "HomeOffset_" + j, "2048", RobotDatPath);
            }
            CustomMessageBox.Show(this, "รีเซ็ตจุดศูนย์ (Home Offset) ของ DYNAMIXEL ทั้ง 6 แกนกลับเป็นพัลส์ที่ 2048 (180°) เรียบร้อยแล้ว!", "Reset Home Offset", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // =======================================================================
        // ระบบเปิด Diagnostic Window และทดสอบ IMC ควบคุม PC แบบปลอดภัย
        // =======================================================================
        private void BtnOpenDiag_Click(object sender, EventArgs e)
        {
            // Prefers the diagnostic window of the running main form's controller, so it reports
            // on the live connection.
            foreach (Form f in Application.OpenForms)
            {
                if (f is Form6AXIS main)
                {
                    if (main.ImcController != null)
                    {
                        main.ImcController.OpenDiagnosticWindow();
                        return;
                    }
                }
            }
            // Falls back to a new, unconnected controller when no main form with a controller is
            // open.
            IMCController tempCtrl = new IMCController();
            tempCtrl.OpenDiagnosticWindow();
        }

        private void UpdatePulsePerDegPreview(int index)
        {
            // Guards against bad indexes, e.g. a handler that captured the loop variable and sees
            // 6.
            if (index < 0 || index >= 6) return;
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;

            // Text that does not parse, or is zero or less, falls back to the mode's default PPR
            // and to gear 1, the same rules btnSave_Click uses, so the preview matches what will
            // be saved.
            double defaultPpr = IsDynamixelModeSelected ? 4096.0 : 100000.0;
            double ppr = defaultPpr;
            if (double.TryParse(_txtPpr[index].Text, System.Globalization.NumberStyles.Any, inv, out double parsedPpr) && parsedPpr > 0)
            {
                ppr = parsedPpr;
            }

            double gear = 1.0;
            if (double.TryParse(_txtGear[index].Text, System.Globalization.NumberStyles.Any, inv, out double parsedGear) && parsedGear > 0)
            {
                gear = parsedGear;
            }

            // Pulses per output degree = PPR × gear / 360, e.g. 4096 × 1 / 360 = 11.38 for a
            // DYNAMIXEL joint.
            double ppd = (ppr * gear) / 360.0;
            _lblPulsePerDeg[index].Text = string.Format(inv, "= {0:F2} /°", ppd);
        }

        private void BtnRestartNpf_Click(object sender, EventArgs e)
        {
            try
            {
                _lblImcStatus.ForeColor = Color.Yellow;
                _lblImcStatus.Text = "กำลังรีสตาร์ทไดรเวอร์ WinPcap / Npcap... กรุณากด Yes หากมีหน้าต่างถามสิทธิ์ Admin";
                Application.DoEvents();

                // UseShellExecute must be true for the "runas" verb to raise the elevation prompt.
                // With "&", cmd runs all four commands in order even if one fails, so both npf and
                // npcap are tried.
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Arguments = "/c net stop npf & net start npf & net stop npcap & net start npcap",
                    Verb = "runas",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                // If the user declines elevation, Process.Start throws and the catch below shows
                // the error in the status label.
                Process proc = Process.Start(psi);
                // Waits at most 6 seconds, so a stuck service command cannot freeze the form for
                // long.
                if (proc != null) proc.WaitForExit(6000);

                System.Threading.Thread.Sleep(500);
                // Re-enumerates the cards after a short pause, since restarting the capture driver
                // can change which adapters are listed.
                RefreshNetCardList();
            }
            catch (Exception ex)
            {
                _lblImcStatus.ForeColor = Color.FromArgb(231, 76, 60);
                _lblImcStatus.Text = "ไม่สามารถรีสตาร์ท NPF ได้: " + ex.Message;
            }
        }

        /// <summary>
        /// Rebuilds the NIC combo and picks a default in this order: the last card whose name
        /// contains the saved name, then the first card marked as plugged in that is neither Wi-Fi
        /// nor virtual, then the saved index if still in range, then index 0.
        /// </summary>
        private void RefreshNetCardList()
        {
            _cbImcNic.Items.Clear();
            // Replaces the list, so any index read before this call may now point at a different
            // card.
            _detectedNicNames = IMCController.GetAvailableNetCards();
            string savedName = IniHelper.GetFromIni("IMC3xx2E", "NetCardName", RobotDatPath, "").Trim();
            // -1 means no index was saved, so the saved-index step is skipped.
            int savedIdx = (int)IniHelper.GetDoubleFromIni("IMC3xx2E", "NetCardIndex", RobotDatPath, -1);

            if (_detectedNicNames.Count == 0)
            {
                _cbImcNic.Items.Add("ไม่พบการ์ด LAN (กรุณาติดตั้ง WinPcap หรือ Npcap)");
                _cbImcNic.SelectedIndex = 0;
            }
            else
            {
                int autoFoundIdx = -1;
                int pluggedInFoundIdx = -1;
                for (int i = 0; i < _detectedNicNames.Count; i++)
                {
                    string nic = _detectedNicNames[i];
                    _cbImcNic.Items.Add(string.Format("[{0}] {1}", i, nic));

                    // Uses a case-insensitive substring match, so a saved name still matches when
                    // the listed name has extra text around it; an empty saved name never matches.
                    if (!string.IsNullOrEmpty(savedName) && nic.IndexOf(savedName, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        autoFoundIdx = i;
                    }

                    // Only the first card that has the plugged-in marker and does not contain
                    // "WI-FI" or "VIRTUAL" (upper-cased) is kept.
                    if (pluggedInFoundIdx == -1 && nic.Contains("เสียบสาย LAN แล้ว") && 
                        !nic.ToUpperInvariant().Contains("WI-FI") && 
                        !nic.ToUpperInvariant().Contains("VIRTUAL"))
                    {
                        pluggedInFoundIdx = i;
                    }
                }

                // The plugged-in guess is used only when the saved name found nothing, so an
                // explicit earlier choice wins.
                if (autoFoundIdx == -1 && pluggedInFoundIdx != -1)
                {
                    autoFoundIdx = pluggedInFoundIdx;
                }

                // The saved index is used only if it is still inside the current list, e.g. a
                // saved index of 3 is ignored when only 2 cards are found.
                if (autoFoundIdx == -1 && savedIdx >= 0 && savedIdx < _detectedNicNames.Count)
                {
                    autoFoundIdx = savedIdx;
                }

                if (autoFoundIdx == -1)
                {
                    autoFoundIdx = 0;
                }

                _cbImcNic.SelectedIndex = autoFoundIdx;
                _lblImcStatus.ForeColor = Color.FromArgb(46, 204, 113);
                // autoFoundIdx is now always a valid index into a non-empty list, so this lookup
                // cannot go out of range.
                _lblImcStatus.Text = string.Format("พบการ์ดเครือข่าย {0} รายการ\nเลือก: [{1}] {2}", _detectedNicNames.Count, autoFoundIdx, _detectedNicNames[autoFoundIdx]);
            }
        }

        private void BtnTestImc_Click(object sender, EventArgs e)
        {
            // With no detected cards, the combo holds only the placeholder at index 0, so Count is
            // checked rather than the selection.
            if (_detectedNicNames.Count == 0 || _cbImcNic.SelectedIndex < 0)
            {
                CustomMessageBox.Show(this, "ไม่พบการ์ด LAN ให้ทดสอบ กรุณากดปุ่ม 'ค้นหาการ์ด LAN'", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int index = _cbImcNic.SelectedIndex;
            _lblImcStatus.ForeColor = Color.Yellow;
            _lblImcStatus.Text = string.Format("กำลังสแกนไดรฟ์ EtherCAT และทดลองสั่ง Servo ON ผ่าน [{0}]...", index);
            Application.DoEvents();

            IMCController tester = new IMCController();
            // The combo index is passed directly as the NIC index, which is valid because combo
            // items and _detectedNicNames share the same order.
            bool success = tester.ConnectSpecificNic(index, 0, out string msg);
            if (success)
            {
                // Keeps the connection for 800 ms before disconnecting, then reports the
                // controller's message.
                System.Threading.Thread.Sleep(800);
                tester.Disconnect();
                _lblImcStatus.ForeColor = Color.FromArgb(46, 204, 113);
                _lblImcStatus.Text = "✅ " + msg;
                
                CustomMessageBox.Show(this, msg, "EtherCAT Connected & Servo ON Verified", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                _lblImcStatus.ForeColor = Color.FromArgb(231, 76, 60);
                _lblImcStatus.Text = "❌ " + msg;
                CustomMessageBox.Show(this, msg, "EtherCAT Scan Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Saves the mode, its port or NIC, the six joint rows, and the settings object, then tells
        /// an open main form to reload and closes. Values are written to the file one key at a
        /// time, so an exception partway leaves the earlier keys already written.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            System.Globalization.CultureInfo inv = System.Globalization.CultureInfo.InvariantCulture;

            // The mode at save time decides which INI section gets the grid values, so rows loaded
            // under one mode and saved after switching go to the new mode's section.
            bool isDyn = IsDynamixelModeSelected;
            string activeTag = isDyn ? "DYNAMIXEL" : "IMC3xx2E";

            _currentSettings.ActiveBoard = activeTag;
            // Load treats only "DYNAMIXEL" as special, so writing "IMC3xx2E" here brings EtherCAT
            // back up at the next load.
            IniHelper.WriteToIni("Robot", "ControlType", activeTag, RobotDatPath);

            // A feed value that does not parse leaves the old DefaultFeedRate unchanged.
            if (this.txtMach3Feed != null && int.TryParse(this.txtMach3Feed.Text, out var fr))
                _currentSettings.Mach3_Params.DefaultFeedRate = fr;

            // บันทึกพอร์ต และ ความเร็ว Dynamixel
            if (isDyn)
            {
                string comPort = _cbDxlComPort.SelectedItem?.ToString() ?? "";
                // The placeholder item is not saved as a port, so an earlier saved port survives a
                // scan that found nothing.
                if (!comPort.StartsWith("ไม่พบ"))
                {
                    IniHelper.WriteToIni("DYNAMIXEL", "ComPort", comPort, RobotDatPath);
                }
                // The baud is written even when no port was saved, using the parsed number rather
                // than the display text.
                IniHelper.WriteToIni("DYNAMIXEL", "BaudRate", GetSelectedBaudRate().ToString(), RobotDatPath);
            }
            else
            {
                // Skips the NIC keys when no card was found, keeping the previously saved card.
                if (_detectedNicNames.Count > 0 && _cbImcNic.SelectedIndex >= 0 && _cbImcNic.SelectedIndex < _detectedNicNames.Count)
                {
                    int selectedIdx = _cbImcNic.SelectedIndex;
                    string selectedNicName = _detectedNicNames[selectedIdx];
                    IniHelper.WriteToIni("IMC3xx2E", "NetCardIndex", selectedIdx.ToString(), RobotDatPath);
                    IniHelper.WriteToIni("IMC3xx2E", "NetCardName", selectedNicName, RobotDatPath);
                    // The board id is always written as "0" along with the card.
                    IniHelper.WriteToIni("IMC3xx2E", "BoardId", "0", RobotDatPath);
                }
            }

            // These are the same defaults UpdatePulsePerDegPreview uses, so a blank or invalid PPR
            // box saves the value the preview showed.
            string saveSection = isDyn ? "DYNAMIXEL" : "IMC3xx2E";
            double defaultPpr = isDyn ? 4096 : 100000;

            for (int i = 0; i < 6; i++)
            {
                string genericSec = "Element" + (i + 1);

                double ppr, gear;

                // Parsing uses the invariant culture, so "1.5" is read the same way on any system
                // locale; text that does not parse, or is zero or less, saves the default instead.
                if (double.TryParse(_txtPpr[i].Text, System.Globalization.NumberStyles.Any, inv, out double parsedPpr) && parsedPpr > 0) { ppr = parsedPpr; } else { ppr = defaultPpr; }
                if (double.TryParse(_txtGear[i].Text, System.Globalization.NumberStyles.Any, inv, out double parsedGear) && parsedGear > 0) { gear = parsedGear; } else { gear = 1.0; }

                double pulsePerDeg = (ppr * gear) / 360.0;
                // Example: PPR 10000 and gear 36 give 1000 pulses per degree, written as "1000";
                // 4096 × 1 / 360 is written as "11.377778".
                int invertVal = _chkInvertDir[i].Checked ? 1 : 0;

                // บันทึกลง Section ของโหมดปัจจุบัน
                IniHelper.WriteToIni(saveSection, "PPR_" + (i + 1), ppr.ToString("0.####", inv), RobotDatPath);
                // PPR and gear are written with up to four decimals, while the load side shows PPR
                // with two, so a value such as 4096.125 is saved in full but shown rounded.
                IniHelper.WriteToIni(saveSection, "GearRatio_" + (i + 1), gear.ToString("0.####", inv), RobotDatPath);
                IniHelper.WriteToIni(saveSection, "PulsePerDeg_" + (i + 1), pulsePerDeg.ToString("0.######", inv), RobotDatPath);
                IniHelper.WriteToIni(saveSection, "InvertDir_" + (i + 1), invertVal.ToString(), RobotDatPath);

                // คัดลอกเพื่ออำนวยความสะดวก
                IniHelper.WriteToIni(genericSec, "PPR", ppr.ToString("0.####", inv), RobotDatPath);
                // The ElementN sections hold the values from whichever mode was saved last, since
                // both modes write to the same keys.
                IniHelper.WriteToIni(genericSec, "GearRatio", gear.ToString("0.####", inv), RobotDatPath);
                IniHelper.WriteToIni(genericSec, "PulsePerDeg", pulsePerDeg.ToString("0.######", inv), RobotDatPath);
                IniHelper.WriteToIni(genericSec, "InvertDir", invertVal.ToString(), RobotDatPath);
            }

            // Saved after the INI writes so that ActiveBoard and the feed rate match ControlType.
            SettingsManager.Save(_currentSettings);

            // Only the first open Form6AXIS is told to reload, so it picks up the new ControlType
            // and joint values without a restart.
            foreach (Form f in Application.OpenForms)
            {
                if (f is Form6AXIS main)
                {
                    main.ReloadImcConfigFromDat();
                    break;
                }
            }

            CustomMessageBox.Show(this, "บันทึกการตั้งค่าโหมด " + activeTag + " ลงใน ParameterRobot.dat เรียบร้อยแล้ว", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Closes only after a successful save; if any step above throws, the form stays open.
            this.Close();
        }
    }
}
