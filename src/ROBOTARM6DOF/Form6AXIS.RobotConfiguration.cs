/*
 * Rebuilds the robot model from ParameterRobot.dat, a settings file read and written by section
 * and key through IniHelper in the startup folder, and offers a modal grid for editing per-motor
 * settings in that same file. ReloadRobotConfiguration applies kinematics and safety settings
 * first, then creates the element array, clamps each current joint target into its element's
 * limits, and loads each element's STL mesh. It then passes the limits and joints to the solver
 * that matches the robot type and refreshes the UI and 3D view. The dialog's save and reset
 * buttons write keys and then call LoadSafetyConfig and ReloadImcConfigFromDat, so the running
 * controller picks up the new file values. Machine, _targetJoints, Apos and _imcCtrl are shared
 * with the rest of the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
        /// <summary>
        /// Replaces Machine's element data from the file while keeping the current joint targets
        /// where the new limits allow. The file is read several times in a fixed order: kinematics
        /// setup, safety config, then the element sections.
        /// </summary>
        public void ReloadRobotConfiguration()
        {
            string path = Application.StartupPath + "\\ParameterRobot.dat";
            // With no file, the method returns before touching anything, so the previous model,
            // joint targets and UI stay as they were.
            if (!System.IO.File.Exists(path)) return;

            // Runs before any read, so every read below sees the file as EnsureCleanDatFile leaves
            // it.
            EnsureCleanDatFile(path);

            // 1. ปรับเปลี่ยนชนิดแขนหุ่นยนต์ และรายละเอียดแกนหมุนจาก DAT
            SetupRobotKinematics(path);

            // 2. โหลดค่าฮาร์ดแวร์ Speed Limits (ID1-3 XL430 250RPM / ID4-6 XL330 M288 52RPM), Current Limits, Accel/PID จาก DAT
            LoadSafetyConfig(path);

            // Dropped because the element array it was built from is about to be replaced.
            _cachedElementColors = null;

            // 2. โหลดโครงสร้างโมเดล STL และการเชื่อมต่อ Kinematics จาก DAT
            if (Machine == null) Machine = new Machine3D();
            // The second check covers a key that exists but is blank, which would otherwise leave
            // the machine with an empty name.
            Machine.Name = IniHelper.GetFromIni("Robot", "Nom", path, "CustomRobot6DOF");
            if (string.IsNullOrEmpty(Machine.Name)) Machine.Name = "CustomRobot6DOF";

            // Both defaults depend on IsScaraRobot, which is read here after SetupRobotKinematics
            // has run. The default is 4 for SCARA and 6 otherwise.
            int defaultNB = this.IsScaraRobot ? 4 : 6;
            int defaultElementCount = this.IsScaraRobot ? 4 : 6;
            // The cast truncates any fraction. A count below the default is raised to it; for
            // example, "Element=3" on a 6-axis arm becomes 6, so every default joint always has an
            // element.
            int totalElements = (int)IniHelper.GetDoubleFromIni("Robot", "Element", path, defaultElementCount);
            if (totalElements < defaultElementCount) totalElements = defaultElementCount;

            // An axis count of zero, a negative count, or one larger than the element count falls
            // back to the default. For example, NB_axe=8 with 6 elements gives 6.
            Machine.NB_axe = (int)IniHelper.GetDoubleFromIni("Robot", "NB_axe", path, defaultNB);
            if (Machine.NB_axe <= 0 || Machine.NB_axe > totalElements) Machine.NB_axe = defaultNB;

            // Elements run from 0 to totalElements inclusive, so the array needs one extra slot.
            // Element i drives joint i-1, and element 0 has no joint.
            Machine.Element = new Element3D[totalElements + 1];
            for (int i = 0; i <= totalElements; i++)
            {
                string section = "Element" + i.ToString();
                Machine.Element[i] = new Element3D();
                Machine.Element[i].Name = IniHelper.GetFromIni(section, "Nom", path, "Element" + i.ToString());
                // Element 0 defaults to axis type 0 and every other element to type 1 when its
                // section lacks the key.
                Machine.Element[i].Type_axe = (int)IniHelper.GetDoubleFromIni(section, "Type_axe", path, (i == 0) ? 0 : 1);
                Machine.Element[i].Fichier = IniHelper.GetFromIni(section, "Fichier", path, string.Format("Element-MT{0}.stl", i));
                // A missing limit defaults to -180 or +180.
                Machine.Element[i].MiniAxe = IniHelper.GetDoubleFromIni(section, "Mini_axe", path, -180.0);
                Machine.Element[i].MaxiAxe = IniHelper.GetDoubleFromIni(section, "Maxi_axe", path, 180.0);

                double x = IniHelper.GetDoubleFromIni(section, "Origine_X", path, 0.0);
                double y = IniHelper.GetDoubleFromIni(section, "Origine_Y", path, 0.0);
                double z = IniHelper.GetDoubleFromIni(section, "Origine_Z", path, 0.0);
                Machine.Element[i].Origine = new Point3(x, y, z);

                double vx = IniHelper.GetDoubleFromIni(section, "Vecteur_X", path, 0.0);
                double vy = IniHelper.GetDoubleFromIni(section, "Vecteur_Y", path, 0.0);
                double vz = IniHelper.GetDoubleFromIni(section, "Vecteur_Z", path, 0.0);
                Machine.Element[i].Vecteur = new Point3(vx, vy, vz);

                // Only elements 1..NB_axe take a value from the current targets; element 0 and any
                // extra elements start at 0.
                double axeVal = (i >= 1 && i <= Machine.NB_axe) ? _targetJoints[i - 1] : 0.0;
                // Clamping is skipped only when both limits are exactly zero. For example, with
                // limits -90..90, a target of 120 becomes 90, and with limits 0..0 the target
                // passes through unchanged.
                if (Machine.Element[i].MiniAxe != 0.0 || Machine.Element[i].MaxiAxe != 0.0)
                {
                    axeVal = Math.Max(Machine.Element[i].MiniAxe, Math.Min(Machine.Element[i].MaxiAxe, axeVal));
                }
                Machine.Element[i].Valeur_axe = axeVal;

                // The clamped value goes back into the target, the actual position and the joint
                // text box, so all three agree with the new limits before the solver is seeded
                // below.
                if (i >= 1 && i <= Machine.NB_axe)
                {
                    _targetJoints[i - 1] = axeVal;
                    Apos[i - 1] = axeVal;
                    SetJointUIText(i, axeVal);
                }

                // Each mesh file name comes from the element's section and is resolved under the
                // Robot_def folder beside the executable.
                string stlPath = Application.StartupPath + "\\Robot_def\\" + Machine.Element[i].Fichier;
                LoadSTL(Machine.Element[i], stlPath);
            }

            // The loop above only updates the first NB_axe joints, so on a SCARA arm indexes 4 and
            // 5 could still hold values from an earlier 6-axis setup. They are zeroed in both
            // targets and actual positions.
            if (IsScaraRobot)
            {
                _targetJoints[4] = 0.0; // J5 Pitch ถูกลบออก
                _targetJoints[5] = 0.0; // J6 Roll ถูกลบออก
                Apos[4] = 0.0;
                Apos[5] = 0.0;
            }

            // 3. ตั้งค่าขอบเขตขีดจำกัด (ArrayJoint) ให้ Kinematics
            double[] mins = new double[6];
            // Both arrays are always six long. Joints at or beyond NB_axe keep 0 for both limits,
            // and joint i takes its limits from element i+1.
            double[] maxs = new double[6];
            for (int i = 0; i < Machine.NB_axe; i++)
            {
                // Guards against an element array shorter than the axis count.
                if (Machine.Element.Length > i + 1 && Machine.Element[i + 1] != null)
                {
                    mins[i] = Machine.Element[i + 1].MiniAxe;
                    maxs[i] = Machine.Element[i + 1].MaxiAxe;
                }
            }

            // Only the solver that matches the robot type is updated. If that solver is null, no
            // limits are passed on, even if the other solver exists.
            if (IsScaraRobot && kinematicsScara != null)
            {
                kinematicsScara.SetJointLimits(mins, maxs);
                kinematicsScara.SetLastJoints(_targetJoints);
            }
            else if (kinematics != null)
            {
                kinematics.SetJointLimits(mins, maxs);
                // Singularity settings are passed only on the 6-axis path. The SCARA solver gets
                // limits and joints only.
                kinematics.SetSingularityConfig(_autoAvoidSingularity, _singularityJ5Deg);
                // The solver receives the targets already clamped above, so its last joints start
                // inside the new limits.
                kinematics.SetLastJoints(_targetJoints);
            }

            // These run after the model and solver are updated so that controls, layout and
            // position display reflect the new axis count and values.
            BindAxisControls();
            UpdateRobotTypeUILayout();
            UpdateAbsolutePositionUI(true);
            if (glControl1 != null)
            {
                // Forces a repaint so the newly loaded meshes and joint values appear without
                // waiting for another redraw.
                glControl1.Invalidate();
            }
        }

        // ──────────────────────────────────────────────────────────────
        // ★ โหลด PPR, Gear, อัตราทดความเร็ว, Pulse Zero Offset ล่าสุดจาก DAT มาใส่ในเมนู IMC
        // ──────────────────────────────────────────────────────────────
        public void ReloadImcConfigFromDat()
        {
            // Does nothing when no controller object exists, so the mode label is then left
            // unchanged.
            if (_imcCtrl != null)
            {
                // The controller rereads its saved pulse settings first, so the mode label below
                // reflects the reloaded state.
                _imcCtrl.LoadSavedPulseConfig();
                // ★ อัปเดตข้อความโหมดควบคุม (DYNAMIXEL / EtherCAT) บน HMI
                if (txtCONTROL != null)
                {
                    // Shows one of two fixed texts depending on the controller's mode flag.
                    txtCONTROL.Text = _imcCtrl.IsDynamixelMode ? "DYNAMIXEL Control" : "EtherCAT Control";
                }
            }
        }

        // ──────────────────────────────────────────────────────────────
        // ★ บานหน้าต่างแก้ไข DYNAMIXEL Motor Config (XL430/XL330 PWM Limits & PID)
        // ──────────────────────────────────────────────────────────────
        public void OpenDynamixelTorqueConfigDialog(IWin32Window owner = null)
        {
            // Uses the same file as ReloadRobotConfiguration and passes it through the same
            // cleanup before the grid reads from it.
            string iniPath = Application.StartupPath + "\\ParameterRobot.dat";
            EnsureCleanDatFile(iniPath);
            // Invariant culture makes decimals use a dot in both formatting and parsing, matching
            // literal values such as "4096.0" that the reset writes, whatever the machine's
            // locale.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

            // The dialog is built entirely in code with a fixed border and no minimize or
            // maximize, and is shown modally at the end.
            Form dxlForm = new Form
            {
                Text = "DYNAMIXEL Motor Config (Torque / Current / PID / Home / Profile)",
                Size = new Size(1060, 410),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(30, 37, 43),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 9.5f, FontStyle.Regular),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false
            };

            Panel headerPanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 64,
                Padding = new Padding(10),
                BackColor = Color.FromArgb(20, 25, 30)
            };

            // These two labels only show ranges and motor groups to the user. Nothing in the code
            // enforces those ranges when saving.
            Label infoLbl = new Label
            {
                Text = "ID 1..3 (XL430-W250 11.1V): ปิด XL330 (Current=0) | ID 4..6 (XL330-M288-T 5V): เปิด XL330 (Current สูงสุด 1750 mA)",
                Location = new Point(12, 10),
                AutoSize = true,
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };

            Label pidInfoLbl = new Label
            {
                Text = "PWM Limit: 0..885 (885=100%) | P Gain: 800..1200 | I Gain: 0..150 | D Gain: 50..150 | HomeOffset: 0..4095 (2048=กลาง) | Accel/Vel: 0=เต็มที่",
                Location = new Point(12, 34),
                AutoSize = true,
                ForeColor = Color.Cyan,
                Font = new Font("Tahoma", 9f, FontStyle.Regular)
            };

            // Both labels sit inside the header panel, which is docked to the top.
            headerPanel.Controls.Add(infoLbl);
            headerPanel.Controls.Add(pidInfoLbl);

            // Rows cannot be added or deleted by the user, so the grid always holds the six rows
            // built by populateRows. The save handler relies on that when it derives each motor ID
            // from the row index.
            DataGridView dgvDxl = new DataGridView
            {
                Dock = DockStyle.Fill,
                BackgroundColor = Color.FromArgb(30, 37, 43),
                GridColor = Color.FromArgb(60, 70, 80),
                EnableHeadersVisualStyles = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                BorderStyle = BorderStyle.None
            };

            dgvDxl.DefaultCellStyle.BackColor = Color.FromArgb(20, 25, 30);
            dgvDxl.DefaultCellStyle.ForeColor = Color.White;
            dgvDxl.DefaultCellStyle.SelectionBackColor = Color.FromArgb(52, 152, 219);
            dgvDxl.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            dgvDxl.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(45, 53, 63);
            dgvDxl.ColumnHeadersDefaultCellStyle.ForeColor = Color.Yellow;
            dgvDxl.ColumnHeadersDefaultCellStyle.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            dgvDxl.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgvDxl.ColumnHeadersHeight = 38;
            dgvDxl.RowTemplate.Height = 30;

            // The column order here must match the argument order in the Rows.Add call inside
            // populateRows. The column names are the keys the save handler reads cells by.
            dgvDxl.Columns.Add("MotorID", "ID");
            dgvDxl.Columns.Add(new DataGridViewCheckBoxColumn { Name = "HasCurrentLimit", HeaderText = "XL330\n(CurLim)" });
            dgvDxl.Columns.Add("PPR", "PPR\n(4096)");
            dgvDxl.Columns.Add("GearRatio", "Gear\nRatio");
            dgvDxl.Columns.Add("InvertDir", "InvertDir\n(0=Norm,1=Inv)");
            dgvDxl.Columns.Add("HomeOffset", "HomePulse\n(0..4095)");
            dgvDxl.Columns.Add("PWMLimit", "PWM Limit\n(0..885)");
            dgvDxl.Columns.Add("CurrentLimit", "Current(mA)\n(0..1750)");
            dgvDxl.Columns.Add("PosPGain", "P Gain\n(Addr 84)");
            dgvDxl.Columns.Add("PosIGain", "I Gain\n(Addr 82)");
            dgvDxl.Columns.Add("PosDGain", "D Gain\n(Addr 80)");
            dgvDxl.Columns.Add("ProfileAccel", "Accel\n(Addr 108)");
            dgvDxl.Columns.Add("ProfileVel", "Velocity\n(Addr 112)");

            // ★ ล็อคช่อง [MotorID] แบบ ReadOnly (ไม่ให้กดแก้ค่าหรือดึงคลุมดำ) และผู้ใช้แก้ได้เฉพาะช่องตัวเลขอื่นๆ
            dgvDxl.Columns["MotorID"].ReadOnly = true;
            // The remaining settings only size and color columns; they do not affect values.
            dgvDxl.Columns["MotorID"].FillWeight = 45f;
            dgvDxl.Columns["MotorID"].DefaultCellStyle.ForeColor = Color.Yellow;
            dgvDxl.Columns["HasCurrentLimit"].FillWeight = 65f;
            dgvDxl.Columns["PWMLimit"].DefaultCellStyle.ForeColor = Color.Orange;
            dgvDxl.Columns["CurrentLimit"].DefaultCellStyle.ForeColor = Color.Orange;
            dgvDxl.Columns["PosPGain"].DefaultCellStyle.ForeColor = Color.FromArgb(46, 204, 113);
            dgvDxl.Columns["PosIGain"].DefaultCellStyle.ForeColor = Color.FromArgb(46, 204, 113);
            dgvDxl.Columns["PosDGain"].DefaultCellStyle.ForeColor = Color.FromArgb(46, 204, 113);

            // Index 0..5 corresponds to IDs 1..6. These arrays are used as fallbacks when a key is
            // missing and are written back verbatim by the reset button.
            bool[] defHasCur = new bool[] { false, false, false, true, true, true };
            int[] defCur = new int[] { 0, 0, 0, 1750, 1750, 1750 };
            int[] defP = new int[] { 800, 800, 800, 1200, 1000, 1000 };
            int[] defI = new int[] { 0, 0, 0, 0, 0, 0 };
            int[] defD = new int[] { 50, 50, 50, 100, 100, 100 };

            // Clears the grid and rebuilds the six motor rows from the file. Keys missing from the
            // file fall back to the arrays above or to the controller's current per-motor arrays,
            // which are indexed by ID minus one.
            Action<bool> populateRows = (forceRefreshDefaults) =>
            {
                dgvDxl.Rows.Clear();
                for (int idx = 1; idx <= 6; idx++)
                {
                    // The checkbox is on only when the stored text is exactly "1". Any other text,
                    // such as "true" or "yes", reads as off.
                    bool hasCur = IniHelper.GetFromIni("DynamixelMotorConfig", "ID" + idx + "_XL330_HasCurLimit", iniPath, defHasCur[idx - 1] ? "1" : "0") == "1";
                    // Numeric settings are read as doubles and rounded to whole numbers for
                    // display. For example, a stored 999.6 shows as 1000.
                    int curVal = (int)Math.Round(IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_CurrentLimit", iniPath, defCur[idx - 1]));
                    int pVal = (int)Math.Round(IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_PosP_Gain", iniPath, defP[idx - 1]));
                    int iVal = (int)Math.Round(IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_PosI_Gain", iniPath, defI[idx - 1]));
                    int dVal = (int)Math.Round(IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_PosD_Gain", iniPath, defD[idx - 1]));

                    // PPR and gear ratio are shown with one decimal in invariant culture. For
                    // example, 4096 shows as "4096.0" and 2.25 rounds to "2.3".
                    string pprStr = string.Format(ci, "{0:F1}", IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_PPR", iniPath, _imcCtrl.PulseResolution[idx - 1]));
                    string gearStr = string.Format(ci, "{0:F1}", IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_GearRatio", iniPath, _imcCtrl.MotorGearRatio[idx - 1]));
                    string invStr = IniHelper.GetFromIni("DynamixelMotorConfig", "ID" + idx + "_InvertDir", iniPath, (_imcCtrl.MotorInvertDir[idx - 1] == 1) ? "1" : "0");
                    // When the key is missing, the home pulse shown is 2048 plus the controller's
                    // zero offset for that motor; an offset of 10 gives "2058". Invert direction
                    // and home offset are kept as raw strings, not parsed.
                    string homeStr = IniHelper.GetFromIni("DynamixelMotorConfig", "ID" + idx + "_HomeOffset", iniPath, string.Format(ci, "{0:0}", 2048 + _imcCtrl.PulseZeroOffset[idx - 1]));
                    int accelVal = (int)Math.Round(IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_ProfileAccel", iniPath, _imcCtrl.MotorProfileAccel[idx - 1]));
                    int velVal = (int)Math.Round(IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_ProfileVel", iniPath, _imcCtrl.MotorProfileVel[idx - 1]));

                    // The PWM key includes a group infix: IDs 1..3 use one, IDs 4..6 the other.
                    // The save handler and the reset button use the same split, so all three must
                    // stay in step.
                    int limitPWM = (int)Math.Round(IniHelper.GetDoubleFromIni("DynamixelMotorConfig", "ID" + idx + "_" + ((idx <= 3) ? "XL430" : "XL330") + "_PWMLimit", iniPath, 885));

                    // The first cell is a display label that varies by ID group. The save handler
                    // never reads it and takes the ID from the row position instead.
                    dgvDxl.Rows.Add(
                        (idx <= 3) ? string.Format("ID{0} (250RPM)", idx) : string.Format("ID{0} (52RPM)", idx),
                        hasCur,
                        pprStr,
                        gearStr,
                        invStr,
                        homeStr,
                        limitPWM,
                        curVal,
                        pVal,
                        iVal,
                        dVal,
                        accelVal,
                        velVal
                    );
                }
            };

            // Fills the grid from the file before the dialog is shown.
            populateRows(false);

            Panel footerPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 54,
                Padding = new Padding(10),
                BackColor = Color.FromArgb(20, 25, 30)
            };

            Button resetBtn = new Button
            {
                Text = "RESET ARDUINO PRESET",
                Size = new Size(210, 34),
                Location = new Point(12, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };
            resetBtn.FlatAppearance.BorderColor = Color.Yellow;
            // Writes the same fixed values for all six IDs to every key the grid edits. The
            // current, PID and current-limit flags come from the default arrays; the other
            // settings use literal values. Rows that were edited but not saved are overwritten.
            resetBtn.Click += (sender, e) =>
            {
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_XL330_HasCurLimit", defHasCur[0] ? "1" : "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_XL330_HasCurLimit", defHasCur[1] ? "1" : "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_XL330_HasCurLimit", defHasCur[2] ? "1" : "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_XL330_HasCurLimit", defHasCur[3] ? "1" : "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_XL330_HasCurLimit", defHasCur[4] ? "1" : "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_XL330_HasCurLimit", defHasCur[5] ? "1" : "0", iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_CurrentLimit", defCur[0].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_CurrentLimit", defCur[1].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_CurrentLimit", defCur[2].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_CurrentLimit", defCur[3].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_CurrentLimit", defCur[4].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_CurrentLimit", defCur[5].ToString(ci), iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_PosP_Gain", defP[0].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_PosP_Gain", defP[1].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_PosP_Gain", defP[2].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_PosP_Gain", defP[3].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_PosP_Gain", defP[4].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_PosP_Gain", defP[5].ToString(ci), iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_PosI_Gain", defI[0].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_PosI_Gain", defI[1].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_PosI_Gain", defI[2].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_PosI_Gain", defI[3].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_PosI_Gain", defI[4].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_PosI_Gain", defI[5].ToString(ci), iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_PosD_Gain", defD[0].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_PosD_Gain", defD[1].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_PosD_Gain", defD[2].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_PosD_Gain", defD[3].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_PosD_Gain", defD[4].ToString(ci), iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_PosD_Gain", defD[5].ToString(ci), iniPath);

                // For each ID, PPR, gear ratio, direction, home pulse, accel and velocity are
                // reset to constants, not to the controller's current arrays that populateRows
                // would otherwise fall back on.
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_PPR", "4096.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_PPR", "4096.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_PPR", "4096.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_PPR", "4096.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_PPR", "4096.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_PPR", "4096.0", iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_GearRatio", "1.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_GearRatio", "1.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_GearRatio", "1.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_GearRatio", "1.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_GearRatio", "1.0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_GearRatio", "1.0", iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_InvertDir", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_InvertDir", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_InvertDir", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_InvertDir", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_InvertDir", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_InvertDir", "0", iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_HomeOffset", "2048", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_HomeOffset", "2048", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_HomeOffset", "2048", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_HomeOffset", "2048", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_HomeOffset", "2048", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_HomeOffset", "2048", iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_ProfileAccel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_ProfileAccel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_ProfileAccel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_ProfileAccel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_ProfileAccel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_ProfileAccel", "0", iniPath);

                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_ProfileVel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_ProfileVel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_ProfileVel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_ProfileVel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_ProfileVel", "0", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_ProfileVel", "0", iniPath);

                // Uses the same ID-to-infix split as populateRows, so the reset values land on the
                // keys the grid reads back.
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID1_XL430_PWMLimit", "885", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID2_XL430_PWMLimit", "885", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID3_XL430_PWMLimit", "885", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID4_XL330_PWMLimit", "885", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID5_XL330_PWMLimit", "885", iniPath);
                IniHelper.WriteToIni("DynamixelMotorConfig", "ID6_XL330_PWMLimit", "885", iniPath);

                // The order matters: the file is written first, then reloaded into the safety
                // settings and the controller, and only then is the grid rebuilt, so it shows what
                // the file now holds.
                LoadSafetyConfig(iniPath);
                ReloadImcConfigFromDat();
                populateRows(true);
                MessageBox.Show("คืนค่าเริ่มต้น Speed & PID เรียบร้อยแล้ว!", "Arduino Preset", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            Button saveBtn = new Button
            {
                Text = "SAVE DYNAMIXEL CONFIG",
                Size = new Size(210, 34),
                Location = new Point(665, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.FromArgb(46, 204, 113),
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };
            saveBtn.FlatAppearance.BorderColor = Color.FromArgb(46, 204, 113);
            // Writes every row's cells back to the file and then reloads the running
            // configuration. Any parse failure stops the save at that row.
            saveBtn.Click += (sender, e) =>
            {
                try
                {
                    // The motor ID comes from row position (row 0 is ID1), which holds only
                    // because rows cannot be added, deleted or reordered.
                    foreach (DataGridViewRow row in dgvDxl.Rows)
                    {
                        int idx = row.Index + 1;
                        // Same ID-to-infix split as populateRows and the reset button, so the PWM
                        // value goes back to the key it was read from.
                        string prefix = (idx <= 3) ? "XL430" : "XL330";

                        // An unset checkbox cell counts as false instead of failing the cast.
                        bool hasCur = row.Cells["HasCurrentLimit"].Value != null && (bool)row.Cells["HasCurrentLimit"].Value;
                        // Each cell is parsed before its row is written. Text that does not parse
                        // throws, and the catch below reports it. Rows already written stay in the
                        // file, so a failure can leave a partial save.
                        int pVal = Convert.ToInt32(row.Cells["PosPGain"].Value);
                        int iVal = Convert.ToInt32(row.Cells["PosIGain"].Value);
                        int dVal = Convert.ToInt32(row.Cells["PosDGain"].Value);

                        // Decimal cells are parsed with invariant culture, matching how
                        // populateRows formatted them.
                        double ppr = Convert.ToDouble(row.Cells["PPR"].Value, ci);
                        double gear = Convert.ToDouble(row.Cells["GearRatio"].Value, ci);
                        int invDir = Convert.ToInt32(row.Cells["InvertDir"].Value);
                        double homePulse = Convert.ToDouble(row.Cells["HomeOffset"].Value, ci);
                        int pwmVal = Convert.ToInt32(row.Cells["PWMLimit"].Value);
                        int curVal = Convert.ToInt32(row.Cells["CurrentLimit"].Value);
                        int accelVal = Convert.ToInt32(row.Cells["ProfileAccel"].Value);
                        int velVal = Convert.ToInt32(row.Cells["ProfileVel"].Value);

                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_XL330_HasCurLimit", hasCur ? "1" : "0", iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_CurrentLimit", curVal.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_PosP_Gain", pVal.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_PosI_Gain", iVal.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_PosD_Gain", dVal.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_PPR", ppr.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_GearRatio", gear.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_InvertDir", invDir.ToString(ci), iniPath);
                        // The home pulse is written as a double in invariant form. For example,
                        // 2048 is written as "2048" and 2048.5 as "2048.5".
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_HomeOffset", homePulse.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_" + prefix + "_PWMLimit", pwmVal.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_ProfileAccel", accelVal.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DynamixelMotorConfig", "ID" + idx + "_ProfileVel", velVal.ToString(ci), iniPath);
                    }

                    // The reload runs only after every row has been written, so the safety
                    // settings and controller read the complete new set.
                    LoadSafetyConfig(iniPath);
                    ReloadImcConfigFromDat();
                    MessageBox.Show("บันทึก DYNAMIXEL Speed Limits ลง DAT และโหลดเข้าระบบสำเร็จแล้ว!", "Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    // Shows the exception text so the user can find which cell held non-numeric
                    // input. The dialog stays open for correction.
                    MessageBox.Show("บันทึกไม่สำเร็จ - กรุณาตรวจสอบชนิดตัวเลขในช่อง:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            };

            Button closeBtn = new Button
            {
                Text = "CLOSE",
                Size = new Size(140, 34),
                Location = new Point(885, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.FromArgb(231, 76, 60),
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };
            closeBtn.FlatAppearance.BorderColor = Color.FromArgb(231, 76, 60);
            // Closing ends ShowDialog below. Edits that were not saved are discarded.
            closeBtn.Click += (sender, e) => dxlForm.Close();

            footerPanel.Controls.Add(resetBtn);
            footerPanel.Controls.Add(saveBtn);
            footerPanel.Controls.Add(closeBtn);

            // WinForms docks controls in reverse order of addition, so the grid, added first, is
            // laid out last. It then fills the space left between the top header and the bottom
            // footer.
            dxlForm.Controls.Add(dgvDxl);
            dxlForm.Controls.Add(headerPanel);
            dxlForm.Controls.Add(footerPanel);

            // Blocks until the dialog closes. Without an explicit owner, this form is used as the
            // owner, which also lets CenterParent place the dialog over it.
            dxlForm.ShowDialog(owner ?? this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here
            // explicitly.
            dxlForm.Dispose();
        }
    }
}
