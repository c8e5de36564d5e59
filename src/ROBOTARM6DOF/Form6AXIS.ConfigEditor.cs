/*
 * Builds two modal dialogs that edit the ParameterRobot.dat parameter file. The robot editor loads
 * safety limits, robot type, linear-axis position, name and seven link rows into controls. It
 * refreshes a one-line kinematics summary whenever the type, position or a cell changes. On Apply
 * it rebuilds the entire file in a StringBuilder, carrying over the keys it does not edit, then
 * writes it and reloads settings. Its torque button opens the second dialog, which edits six
 * joints of servo limits, gains and home offsets and writes them key by key. Both save paths stop
 * first at a license check.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Runtime;
using System.Windows.Forms.VisualStyles;
using System.Text.Json;
using System.Data;
using System.Linq;
using System.Security.Cryptography;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
        /// <summary>
        /// Static, so every Form6AXIS instance shares these two connection-status strings; both
        /// start as "Disconnected".
        /// </summary>
        public static string FX3U_RS485 = "Disconnected";
        public static string FX2N_RS232 = "Disconnected";

        /// <summary>
        /// Plain XYZ value triple; being a struct it is copied on assignment, so changing a copy
        /// leaves the original untouched.
        /// </summary>
        private struct CncPoint3D
        {
            public double X;
            public double Y;
            public double Z;

            public CncPoint3D(double x, double y, double z)
            {
                X = x;
                Y = y;
                Z = z;
            }
        }

        /// <summary>
        /// One straight segment from start (X1, Y1, Z1) to end (X2, Y2, Z2), plus the IsRapid flag;
        /// a default instance is a zero-length segment at the origin with IsRapid false.
        /// </summary>
        private struct ToolpathSegment3D
        {
            public double X1;
            public double Y1;
            public double Z1;
            public double X2;
            public double Y2;
            public double Z2;
            public bool IsRapid;
        }

        /// <summary>
        /// Shows the robot configuration dialog modally and returns only after it has closed and
        /// been disposed. Every control starts from ParameterRobot.dat as it stands when the dialog
        /// opens. Nothing is written until Apply, and Cancel or closing the window discards all
        /// edits.
        /// </summary>
        private void OpenRobotConfigEditor()
        {
            Form editorForm = new Form();
            editorForm.Text = RobotLanguage.GetString("ROBOT_CONFIGURATION");
            editorForm.Size = new Size(840, 570);
            editorForm.StartPosition = FormStartPosition.CenterParent;
            editorForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            editorForm.MaximizeBox = false;
            editorForm.MinimizeBox = false;
            editorForm.BackColor = System.Drawing.Color.White;

            // Invariant culture keeps a point as the decimal separator in both the text shown and
            // the text saved, whatever the Windows regional settings are.
            CultureInfo ci = CultureInfo.InvariantCulture;
            string iniPath = AppDataFile("ParameterRobot.dat");

            // Missing keys fall back to 0 mm, 120 mm and 3 degrees, the same three values Apply
            // uses for text that does not parse.
            double safetyZ = IniHelper.GetDoubleFromIni("SafetyZone", "Z_Min", iniPath, 0d);
            double safetyR = IniHelper.GetDoubleFromIni("SafetyZone", "R_Min", iniPath, 120d);
            double singJ5 = IniHelper.GetDoubleFromIni("SafetyZone", "SingularityJ5Deg", iniPath, 3d);

            // The int cast truncates the stored double, so "2.9" reads as 2. Only Type 2 selects
            // the six-axis entry below; any other value, 0 and 3 included, shows SCARA and is
            // saved back as 1.
            int robotType = (int)IniHelper.GetDoubleFromIni("Robot", "Type", iniPath, 1d);
            int linPos = (int)IniHelper.GetDoubleFromIni("Robot", "PositionLineaire", iniPath, 3d); // 1 = Lin3, 3 = Lin
            string robotName = IniHelper.GetFromIni("Robot", "Nom", iniPath, "Robot 5 axes");

            CheckBox chkSafetyEnable = new CheckBox();
            chkSafetyEnable.Text = RobotLanguage.GetString("SAFETY_ZONE_AND_SINGULARITY_GUARD");
            chkSafetyEnable.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            chkSafetyEnable.Location = new Point(15, 12);
            chkSafetyEnable.Size = new Size(400, 20);
            // Checked only for exactly 1; 2 or a missing key leaves the guard off, and Apply only
            // ever writes 1 or 0.
            chkSafetyEnable.Checked = IniHelper.GetDoubleFromIni("SafetyZone", "Enable", iniPath, 0d) == 1d;
            editorForm.Controls.Add(chkSafetyEnable);

            Label lblZMin = new Label();
            lblZMin.Text = RobotLanguage.GetString("SAFETY_Z_MIN_BASE_MM_LABEL");
            lblZMin.Location = new Point(15, 42);
            lblZMin.AutoSize = true;
            lblZMin.ForeColor = System.Drawing.Color.FromArgb(75, 85, 99);
            editorForm.Controls.Add(lblZMin);

            TextBox txtZMin = new TextBox();
            txtZMin.Text = safetyZ.ToString("0.##", ci);
            txtZMin.Location = new Point(15, 65);
            txtZMin.Width = 200;
            // Lets through digits, control keys such as Backspace and Ctrl+V, '.', ',' and '-';
            // the minus is accepted only in this box. Pasted text and misplaced signs are not
            // filtered, so the parse in Apply still decides the saved value.
            txtZMin.KeyPress += delegate(object s, KeyPressEventArgs e)
            {
                if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.' && e.KeyChar != ',' && e.KeyChar != '-')) e.Handled = true;
            };
            editorForm.Controls.Add(txtZMin);

            Label lblRMin = new Label();
            lblRMin.Text = RobotLanguage.GetString("SAFETY_R_MIN_REACH_MM_LABEL");
            lblRMin.Location = new Point(15, 97);
            lblRMin.AutoSize = true;
            lblRMin.ForeColor = System.Drawing.Color.FromArgb(75, 85, 99);
            editorForm.Controls.Add(lblRMin);

            TextBox txtRMin = new TextBox();
            txtRMin.Text = safetyR.ToString("0.##", ci);
            txtRMin.Location = new Point(15, 120);
            txtRMin.Width = 200;
            // Same filter without '-', so a negative reach can only arrive by paste, and Apply
            // then clamps it to 0; the J5 box below follows the same rule.
            txtRMin.KeyPress += delegate(object s, KeyPressEventArgs e)
            {
                if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.' && e.KeyChar != ',')) e.Handled = true;
            };
            editorForm.Controls.Add(txtRMin);

            Label lblJ5Sing = new Label();
            lblJ5Sing.Text = RobotLanguage.GetString("SINGULARITY_J5_RADIUS_DEG_LABEL");
            lblJ5Sing.Location = new Point(15, 152);
            lblJ5Sing.AutoSize = true;
            lblJ5Sing.ForeColor = System.Drawing.Color.FromArgb(75, 85, 99);
            editorForm.Controls.Add(lblJ5Sing);

            TextBox txtJ5Sing = new TextBox();
            txtJ5Sing.Text = singJ5.ToString("0.##", ci);
            txtJ5Sing.Location = new Point(15, 175);
            txtJ5Sing.Width = 200;
            txtJ5Sing.KeyPress += delegate(object s, KeyPressEventArgs e)
            {
                if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.' && e.KeyChar != ',')) e.Handled = true;
            };
            editorForm.Controls.Add(txtJ5Sing);

            Label lblRobotType = new Label();
            lblRobotType.Text = RobotLanguage.GetString("ROBOT_ARCHITECTURE_LABEL");
            lblRobotType.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            lblRobotType.Location = new Point(15, 210);
            lblRobotType.AutoSize = true;
            editorForm.Controls.Add(lblRobotType);

            ComboBox cboRobotType = new ComboBox();
            cboRobotType.Location = new Point(15, 233);
            cboRobotType.Width = 330;
            cboRobotType.DropDownStyle = ComboBoxStyle.DropDownList;
            cboRobotType.Items.Add(RobotLanguage.GetString("SCARA"));
            cboRobotType.Items.Add(RobotLanguage.GetString("SIX_AXIS_ROBOT_ARM"));
            // Item order fixes the mapping: index 0 is SCARA and saves Type=1, index 1 is the
            // six-axis arm and saves Type=2. Setting SelectedIndex here raises no preview or
            // enable handler, because those are attached further down.
            cboRobotType.SelectedIndex = (robotType == 2) ? 1 : 0;
            Appearance.ApplyAppearance(cboRobotType);
            editorForm.Controls.Add(cboRobotType);

            Label lblLinPos = new Label();
            lblLinPos.Text = RobotLanguage.GetString("LINEAR_AXIS_POSITION_LABEL");
            lblLinPos.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            lblLinPos.Location = new Point(15, 265);
            lblLinPos.AutoSize = true;
            editorForm.Controls.Add(lblLinPos);

            ComboBox cboLinPos = new ComboBox();
            cboLinPos.Location = new Point(15, 288);
            cboLinPos.Width = 330;
            cboLinPos.DropDownStyle = ComboBoxStyle.DropDownList;
            cboLinPos.Items.Add(RobotLanguage.GetString("ALIGNED_FRONT_AXIS_OPTION"));
            cboLinPos.Items.Add(RobotLanguage.GetString("STACKED_COLUMN_AXIS_OPTION"));
            // Index 1 is PosLin 1 and index 0 PosLin 3, as Apply writes them.
            cboLinPos.SelectedIndex = (linPos == 1) ? 1 : 0;
            Appearance.ApplyAppearance(cboLinPos);
            editorForm.Controls.Add(cboLinPos);

            // ═══════════════════════ ROBOT IDENTITY ═══════════════════════
            Label lblRobotName = new Label();
            lblRobotName.Text = RobotLanguage.GetString("ROBOT_MODEL_NAME_LABEL");
            lblRobotName.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            lblRobotName.Location = new Point(15, 320);
            lblRobotName.AutoSize = true;
            editorForm.Controls.Add(lblRobotName);

            TextBox txtRobotName = new TextBox();
            // Apply trims surrounding spaces before saving the name; an empty box saves an empty
            // Nom.
            txtRobotName.Text = robotName;
            txtRobotName.Location = new Point(15, 343);
            txtRobotName.Width = 330;
            txtRobotName.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            editorForm.Controls.Add(txtRobotName);

            // ═══════════════════════ SMART MOTION PLANNING ═══════════════════════
            Label lblMotionPlanning = new Label();
            lblMotionPlanning.Text = RobotLanguage.GetString("SMART_MOTION_PLANNING_LABEL");
            lblMotionPlanning.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            lblMotionPlanning.ForeColor = System.Drawing.Color.FromArgb(67, 56, 202); // Indigo accent
            lblMotionPlanning.Location = new Point(15, 378);
            lblMotionPlanning.AutoSize = true;
            editorForm.Controls.Add(lblMotionPlanning);

            CheckBox chkAutoSingularity = new CheckBox();
            chkAutoSingularity.Text = RobotLanguage.GetString("ENABLE_AUTO_SINGULARITY_AVOIDANCE");
            chkAutoSingularity.Location = new Point(15, 403);
            chkAutoSingularity.Size = new Size(325, 22);
            // These two boxes default to checked when their key is missing, unlike the safety
            // guard above, which defaults to off.
            chkAutoSingularity.Checked = IniHelper.GetDoubleFromIni("SafetyZone", "AutoAvoidSingularity", iniPath, 1d) == 1d;
            Appearance.ApplyAppearance(chkAutoSingularity);
            editorForm.Controls.Add(chkAutoSingularity);

            CheckBox chkSCurve = new CheckBox();
            chkSCurve.Text = RobotLanguage.GetString("ENABLE_S_CURVE_ACCELERATION");
            chkSCurve.Location = new Point(15, 428);
            chkSCurve.Size = new Size(325, 22);
            chkSCurve.Checked = IniHelper.GetDoubleFromIni("SafetyZone", "SCurve", iniPath, 1d) == 1d;
            Appearance.ApplyAppearance(chkSCurve);
            editorForm.Controls.Add(chkSCurve);

            Button btnDynamixelTorque = new Button();
            btnDynamixelTorque.Text = RobotLanguage.GetString("SET_DYNAMIXEL_TORQUE_MOTOR_K");
            btnDynamixelTorque.Location = new Point(15, 468);
            btnDynamixelTorque.Width = 330;
            btnDynamixelTorque.FlatStyle = FlatStyle.Flat;
            btnDynamixelTorque.BackColor = System.Drawing.Color.FromArgb(14, 165, 233);
            btnDynamixelTorque.ForeColor = System.Drawing.Color.White;
            btnDynamixelTorque.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            btnDynamixelTorque.FlatAppearance.BorderSize = 0;
            // The torque dialog writes its own keys straight to the file while this dialog stays
            // open. Apply reads those keys again at click time, so values saved there survive a
            // later Apply.
            btnDynamixelTorque.Click += delegate(object s, EventArgs ev) {
                OpenDynamixelTorqueConfigDialog(editorForm);
            };
            Appearance.ApplyAppearance(btnDynamixelTorque);
            editorForm.Controls.Add(btnDynamixelTorque);

            Label lblMotorTable = new Label();
            lblMotorTable.Text = RobotLanguage.GetString("COMPACT_MOTOR_CONFIGURATION_LABEL");
            lblMotorTable.Location = new Point(380, 12);
            lblMotorTable.AutoSize = true;
            lblMotorTable.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            lblMotorTable.ForeColor = System.Drawing.Color.FromArgb(75, 85, 99);
            editorForm.Controls.Add(lblMotorTable);

            // Seven link rows in fixed order. The preview and Apply address rows by index: row 0
            // is the base, and rows 1 to 6 carry the per-joint PPR, gear and direction that Apply
            // writes.
            DataGridView dgv = new DataGridView();
            dgv.Location = new Point(380, 38);
            dgv.Size = new Size(425, 325);
            dgv.AllowUserToResizeRows = false;
            dgv.RowHeadersVisible = false;
            dgv.BackgroundColor = System.Drawing.Color.White;
            dgv.GridColor = System.Drawing.Color.FromArgb(229, 231, 235);
            dgv.BorderStyle = BorderStyle.FixedSingle;
            dgv.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(243, 244, 246);
            dgv.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            dgv.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(55, 65, 81);
            dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv.DefaultCellStyle.Font = new Font("Segoe UI", 9.25f);
            dgv.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv.DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(31, 41, 55);
            dgv.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.FromArgb(224, 242, 254);
            dgv.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.FromArgb(7, 89, 133);
            dgv.EnableHeadersVisualStyles = false;
            // Each column name is also the INI key read for every row on load and written on
            // Apply, so renaming a column changes the file format.
            dgv.Columns.Add("Nom", RobotLanguage.GetString("LINK_NAME_COLUMN_TITLE"));
            dgv.Columns.Add("Fichier", RobotLanguage.GetString("PART_MODEL_FILE_COLUMN_TITLE"));
            dgv.Columns.Add("Mini_axe", RobotLanguage.GetString("MIN_LIMIT_COLUMN_TITLE"));
            dgv.Columns.Add("Maxi_axe", RobotLanguage.GetString("MAX_LIMIT_COLUMN_TITLE"));
            dgv.Columns.Add("Origine_X", "O_X");
            dgv.Columns.Add("Origine_Y", "O_Y");
            dgv.Columns.Add("Origine_Z", "O_Z");
            dgv.Columns.Add("Vecteur_X", "V_X");
            dgv.Columns.Add("Vecteur_Y", "V_Y");
            dgv.Columns.Add("Vecteur_Z", "V_Z");
            dgv.Columns.Add("Type_axe", RobotLanguage.GetString("AXIS_TYPE_COLUMN_TITLE"));
            dgv.Columns.Add("Couleur", RobotLanguage.GetString("COLOR_COLUMN_TITLE"));
            dgv.Columns.Add("PPR", RobotLanguage.GetString("ENCODER_CPR_COLUMN_TITLE"));
            dgv.Columns.Add("GearRatio", RobotLanguage.GetString("GEAR_REDUCTION_COLUMN_TITLE"));
            dgv.Columns.Add("InvertDir", RobotLanguage.GetString("DIRECTION_COLUMN_TITLE"));
            // Columns are styled by index: 0 to 6 hold name, file, limits and origin, and 7 to 11
            // hold the axis vector, type and color. Inserting a column before index 12 would shift
            // which columns end up read-only. Only PPR, GearRatio and InvertDir stay editable; all
            // geometry comes from the file.
            for (int i = 0; i <= 6; i++)
            {
                dgv.Columns[i].Width = 68;
                dgv.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgv.Columns[i].ReadOnly = true;
            }
            // Must follow the loop, which sets each of the first seven columns to 68.
            dgv.Columns["Nom"].Width = 86;

            for (int i = 7; i <= 11; i++)
            {
                dgv.Columns[i].Width = 62;
                dgv.Columns[i].SortMode = DataGridViewColumnSortMode.NotSortable;
                dgv.Columns[i].ReadOnly = true;
            }

            dgv.Columns["Type_axe"].Width = 62;
            dgv.Columns["Type_axe"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            dgv.Columns["Couleur"].Width = 62;
            dgv.Columns["Couleur"].ReadOnly = true;

            // These three columns are editable in the grid. Apply writes them into each joint's
            // Element section and into the card section, never into the servo section, which only
            // the torque dialog changes.
            dgv.Columns["PPR"].Width = 48;
            dgv.Columns["PPR"].ReadOnly = false;
            dgv.Columns["PPR"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(254, 249, 195);
            dgv.Columns["PPR"].ToolTipText = RobotLanguage.GetString("MOTOR_ENCODER_PPR_COLUMN_TOOLTIP");

            dgv.Columns["GearRatio"].Width = 48;
            dgv.Columns["GearRatio"].ReadOnly = false;
            dgv.Columns["GearRatio"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(254, 249, 195);
            dgv.Columns["GearRatio"].ToolTipText = RobotLanguage.GetString("MOTOR_TO_JOINT_GEAR_REDUCTION_TOOLTIP");

            dgv.Columns["InvertDir"].Width = 54;
            dgv.Columns["InvertDir"].ReadOnly = false;
            dgv.Columns["InvertDir"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(254, 249, 195);
            dgv.Columns["InvertDir"].ToolTipText = RobotLanguage.GetString("INVERT_MOTOR_DIRECTION_TOOLTIP");

            // Reads one grid cell as a number for the preview. A row index beyond the grid, a null
            // cell or text that does not parse all give 0, so a half-filled table still yields a
            // summary instead of an exception. NumberStyles.Any with invariant culture accepts
            // forms such as " 5.0 " or "1e2".
            double GetDgvDoubleVal(int rowIdx, string colName)
            {
                double parsed;
                if (rowIdx >= dgv.Rows.Count || !double.TryParse(dgv.Rows[rowIdx].Cells[colName].Value?.ToString(), NumberStyles.Any, ci, out parsed))
                    return 0.0;
                return parsed;
            }

            Label lblKinematicsPreview = new Label();
            // Recomputes the summary line from the current grid and combos. Any exception is
            // swallowed, leaving the previous text in place. It runs on every type, position or
            // cell change, so it should touch nothing but the label.
            Action updatePreview = delegate()
            {
                try
                {
                    if (cboRobotType.SelectedIndex == 0)
                    {
                        // SCARA
                        int selectedPosLin = (cboLinPos.SelectedIndex == 1) ? 1 : 3;
                        double p0X = GetDgvDoubleVal(0, "Origine_X");
                        double p1X = GetDgvDoubleVal(1, "Origine_X");
                        double p2X = GetDgvDoubleVal(2, "Origine_X");
                        double p3X = GetDgvDoubleVal(3, "Origine_X");
                        double p4X = GetDgvDoubleVal(4, "Origine_X");

                        // The linear-axis position shifts which rows hold the links: with PosLin 1
                        // three rows feed the base offset, with PosLin 3 only two. Example with
                        // Origine_X of rows 0 to 4 as 10, 20, 30, 200, 150: PosLin 1 gives BaseX
                        // 60, L1 200, L2 150, while PosLin 3 gives BaseX 30, L1 30, L2 200.
                        double physicalBaseOffsetX = (selectedPosLin == 1) ? (p0X + p1X + p2X) : (p0X + p1X);
                        double physicalL1X = (selectedPosLin == 1) ? p3X : p2X;
                        double physicalL2X = (selectedPosLin == 1) ? p4X : p3X;
                        // Z_Base sums the Z origins of rows 0 to 4 whatever the PosLin value.
                        double sumZ = GetDgvDoubleVal(0, "Origine_Z") + GetDgvDoubleVal(1, "Origine_Z") + GetDgvDoubleVal(2, "Origine_Z") +
                                      GetDgvDoubleVal(3, "Origine_Z") + GetDgvDoubleVal(4, "Origine_Z");

                        lblKinematicsPreview.Text = string.Format(ci,
                            "SCARA (PosLin={0}) -> BaseX: {1:F2} mm | L1: {2:F2} mm | L2: {3:F2} mm | Z_Base: {4:F2} mm",
                            selectedPosLin, physicalBaseOffsetX, physicalL1X, physicalL2X, sumZ);
                    }
                    else
                    {
                        // 6-DOF
                        double d1 = GetDgvDoubleVal(1, "Origine_Z") + GetDgvDoubleVal(2, "Origine_Z");
                        // Together with D1 just above, which adds the Z origins of rows 1 and 2,
                        // these read row 2's X as A1 and row 3's Z as A2.
                        double a1 = GetDgvDoubleVal(2, "Origine_X");
                        double a2 = GetDgvDoubleVal(3, "Origine_Z");
                        // D4 and AngleComp come from the combined X of rows 4 and 5 and the Z of
                        // row 4. With X 30 and Z 40, D4 = 50 mm and AngleComp = atan2(40, 30) ≈
                        // 53.13 deg. With the built-in rows, X 29 + 34.6 = 63.6 and Z 0 give D4
                        // 63.6 mm and 0 deg.
                        double p4x = GetDgvDoubleVal(4, "Origine_X") + GetDgvDoubleVal(5, "Origine_X");
                        double p4z = GetDgvDoubleVal(4, "Origine_Z");
                        double d4 = Math.Sqrt(p4x * p4x + p4z * p4z);
                        double angleComp = Math.Atan2(p4z, p4x) * 180.0 / Math.PI;

                        // L_Tool is the straight-line length of row 6's origin offset; (132.7, 0,
                        // 0) gives 132.7 mm.
                        double t6x = GetDgvDoubleVal(6, "Origine_X");
                        double t6y = GetDgvDoubleVal(6, "Origine_Y");
                        double t6z = GetDgvDoubleVal(6, "Origine_Z");
                        double ltool = Math.Sqrt(t6x * t6x + t6y * t6y + t6z * t6z);

                        lblKinematicsPreview.Text = string.Format(ci,
                            "6-DOF -> D1: {0:F2} mm | A1: {1:F2} mm | A2: {2:F2} mm | D4: {3:F2} mm | AngleComp: {4:F2} deg | L_Tool: {5:F2} mm",
                            d1, a1, a2, d4, angleComp, ltool);
                    }
                }
                catch { }
            };

            // Only the SCARA branch uses the linear-axis position, so that choice is greyed out
            // for the six-axis arm; Apply still saves whatever index it holds.
            cboRobotType.SelectedIndexChanged += delegate(object s, EventArgs ev)
            {
                cboLinPos.Enabled = (cboRobotType.SelectedIndex == 0);
            };
            // The handler above does not fire for the index set earlier, so the initial enabled
            // state is applied by hand.
            cboLinPos.Enabled = (cboRobotType.SelectedIndex == 0);
            cboRobotType.SelectedIndexChanged += delegate(object s, EventArgs ev) { updatePreview(); };
            cboLinPos.SelectedIndexChanged += delegate(object s, EventArgs ev) { updatePreview(); };
            // Cell edits refresh the summary; the explicit call after loading covers the initial
            // state.
            dgv.CellValueChanged += delegate(object s, DataGridViewCellEventArgs ev) { updatePreview(); };

            Label lblImcParams = new Label();
            lblImcParams.Text = RobotLanguage.GetString("IMC3XX2E_HARDWARE_NETCARD_CONFIGURATION_LABEL");
            lblImcParams.Location = new Point(380, 372);
            lblImcParams.AutoSize = true;
            lblImcParams.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            lblImcParams.ForeColor = System.Drawing.Color.FromArgb(75, 85, 99);
            editorForm.Controls.Add(lblImcParams);

            Label lblPreview = new Label();
            lblPreview.Text = RobotLanguage.GetString("MATRIX_KINEMATICS_PREVIEW_LABEL");
            lblPreview.Location = new Point(15, 500);
            lblPreview.AutoSize = true;
            lblPreview.Font = new Font("Segoe UI", 9.75f, FontStyle.Bold);
            lblPreview.ForeColor = System.Drawing.Color.FromArgb(55, 65, 81);
            editorForm.Controls.Add(lblPreview);

            // Starts with the 'unavailable' text. The first updatePreview call replaces it once
            // rows exist, unless that call throws, in which case the text stays.
            lblKinematicsPreview.Location = new Point(15, 526);
            lblKinematicsPreview.Size = new Size(335, 25);
            lblKinematicsPreview.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            lblKinematicsPreview.ForeColor = System.Drawing.Color.FromArgb(15, 76, 129);
            lblKinematicsPreview.Text = RobotLanguage.GetString("KINEMATICS_PREVIEW_UNAVAILABLE");
            editorForm.Controls.Add(lblKinematicsPreview);

            // These fixed rows are the defaults. Every cell whose key the parameter file holds in
            // its Element section is replaced below, so Apply writes the saved model back, plus any
            // edits.
            dgv.Rows.Add(RobotLanguage.GetString("DEFAULT_BASE_LINK_NAME"), "BASE.stl", "-160", "160", "0.00", "0.00", "0.00", "0", "0", "1", "1", "0", "0.0", "50.0", "0");
            // Cells are strings in column order: name, file, min, max, origin XYZ, vector XYZ,
            // type, color, PPR, gear, invert. This J1 row would save PulsePerDeg 121392 × 5.63 /
            // 360 = 1898.436.
            dgv.Rows.Add(RobotLanguage.GetString("DEFAULT_J1_NAME"), "J1.stl", "-100", "100", "0.00", "0.00", "0.00", "0", "0", "1", "0", "1", "121392", "5.63", "1");
            dgv.Rows.Add(RobotLanguage.GetString("DEFAULT_J2_NAME"), "J2.STL", "-118", "118", "5.00", "0.00", "0.00", "0", "0", "1", "1", "3", "151740", "5.625", "0");
            dgv.Rows.Add(RobotLanguage.GetString("DEFAULT_J3_NAME"), "J3.STL", "-225", "45", "-5.00", "140.00", "0.00", "0", "0", "1", "1", "4", "151740", "5.625", "0");
            dgv.Rows.Add(RobotLanguage.GetString("DEFAULT_J4_NAME"), "J4.STL", "-180", "180", "29.00", "0.00", "0.00", "1", "0", "0", "1", "5", "103600", "8.0", "1");
            dgv.Rows.Add(RobotLanguage.GetString("DEFAULT_J5_NAME"), "J5.STL", "-240", "230", "34.60", "0.00", "0.00", "0", "0", "1", "1", "6", "103600", "8.0", "0");
            dgv.Rows.Add(RobotLanguage.GetString("DEFAULT_EE_NAME"), "GRIPPER.STL", "-160", "160", "132.70", "0.00", "0.00", "1", "0", "0", "0", "7", "0", "1.0", "0");
            // File values land in cells as raw strings with no parsing, so bad text shows in the
            // grid and is only filtered where a reader parses it. The loop stops at row 6, so
            // Element7 or later is never read.
            for (int i = 0; i <= 6; i++)
                foreach (DataGridViewColumn col in dgv.Columns)
                    dgv.Rows[i].Cells[col.Name].Value = IniHelper.GetFromIni("Element" + i, col.Name, iniPath, dgv.Rows[i].Cells[col.Name].Value?.ToString());

            editorForm.Controls.Add(dgv);

            // The index and name feed the two labels below. Apply rereads all three keys from the
            // file and writes them back unchanged, since this dialog has no control that edits
            // them.
            string imcNetCardIndex = IniHelper.GetFromIni("IMC3xx2E", "NetCardIndex", iniPath, "0");
            string imcNetCardName = IniHelper.GetFromIni("IMC3xx2E", "NetCardName", iniPath, "");
            string imcBoardId = IniHelper.GetFromIni("IMC3xx2E", "BoardId", iniPath, "0");

            Label lblNetCardIndex = new Label();
            lblNetCardIndex.Text = "Open card list to select (NetCardIndex = " + imcNetCardIndex + ")";
            lblNetCardIndex.Location = new Point(380, 395); lblNetCardIndex.AutoSize = true;
            editorForm.Controls.Add(lblNetCardIndex);
            Label lblNetCardName = new Label();
            // A blank or whitespace-only name shows a fixed fallback text instead of the name.
            lblNetCardName.Text = "อาดาปเตอร์แสดงผล: " + (string.IsNullOrWhiteSpace(imcNetCardName) ? "ค้นหาการ์ด IMC อัตโนมัติ" : imcNetCardName);
            lblNetCardName.Location = new Point(380, 417); lblNetCardName.AutoSize = true;
            editorForm.Controls.Add(lblNetCardName);
            Label lblBoardIdShow = new Label();
            lblBoardIdShow.Text = RobotLanguage.GetString("CARD_ID_COMPUTED_FROM_LIST_CONTROL5_LABEL");
            lblBoardIdShow.Location = new Point(380, 440); lblBoardIdShow.AutoSize = true;
            editorForm.Controls.Add(lblBoardIdShow);

            Button btnApply = new Button();
            Appearance.ApplyAppearance(btnApply);
            btnApply.Location = new Point(420, 472);
            btnApply.Width = 120;

            Button btnCancel = new Button();
            Appearance.ApplyAppearance(btnCancel);
            btnCancel.Location = new Point(690, 472);
            btnCancel.Width = 120;
            btnCancel.Click += delegate(object s, EventArgs ev) { editorForm.Close(); };

            Button btnAbout = new Button();
            Appearance.ApplyAppearance(btnAbout);
            btnAbout.Location = new Point(15, 472);
            btnAbout.Width = 160;
            // Opens the about window without blocking, owned by the main form rather than by this
            // dialog. It is then moved to the screen's top-left at 668 × 768; size and position
            // are set after Show.
            btnAbout.Click += delegate(object s, EventArgs ev)
            {
                AboutTIP form1 = new AboutTIP();
                form1.WindowState = FormWindowState.Normal;
                form1.Show(this);
                form1.Height = 768;
                form1.Left = 0;
                form1.Top = 0;
                form1.Width = 668;
            };
            editorForm.Controls.Add(btnAbout);
            editorForm.Controls.Add(btnApply);
            editorForm.Controls.Add(btnCancel);

            // Fills the summary once for the loaded values, whether or not any handler ran during
            // loading.
            updatePreview();
            Appearance.ApplyAppearance(editorForm);

            // Without a license nothing is saved and the dialog stays open. Otherwise the file is
            // regenerated from scratch: only the sections and keys emitted below survive, so any
            // other key or section in ParameterRobot.dat is dropped. Keys this dialog does not
            // edit are kept by reading them first.
            btnApply.Click += delegate(object s, EventArgs ev)
            {
                if (!LicenseManager.IsLicensed())
                {
                    ShowLicenseActivationDialog();
                    return;
                }
                try
                {
                    // Commits a cell still in edit mode, so a value typed without leaving the cell
                    // is saved too.
                    dgv.EndEdit();

                    // Text that does not parse falls back to 0 mm for Z, 120 mm for R and 3 deg
                    // for J5. R and J5 are clamped at 0, so "-5" is saved as 0. A decimal comma,
                    // which the key filters let through, reads as a decimal point.
                    double inputZMin; double safeZMin = double.TryParse(txtZMin.Text.Replace(',', '.'), NumberStyles.Any, ci, out inputZMin) ? inputZMin : 0.0;
                    double inputRMin; double safeRMin = double.TryParse(txtRMin.Text.Replace(',', '.'), NumberStyles.Any, ci, out inputRMin) ? Math.Max(0, inputRMin) : 120.0;
                    double inputJ5; double safeJ5 = double.TryParse(txtJ5Sing.Text.Replace(',', '.'), NumberStyles.Any, ci, out inputJ5) ? Math.Max(0, inputJ5) : 3.0;

                    // File.WriteAllText below replaces the whole file, so every key this dialog
                    // does not edit is read back now and re-emitted. A key missing from the file
                    // comes back as its default here and is then written out explicitly.
                    string controlType = IniHelper.GetFromIni("Robot", "ControlType", iniPath, "IMC3xx2E");
                    string netCardIndex = IniHelper.GetFromIni("IMC3xx2E", "NetCardIndex", iniPath, "0");
                    string netCardName = IniHelper.GetFromIni("IMC3xx2E", "NetCardName", iniPath, "");
                    string boardId = IniHelper.GetFromIni("IMC3xx2E", "BoardId", iniPath, "0");
                    string dxlPort = IniHelper.GetFromIni("DYNAMIXEL", "ComPort", iniPath, "");
                    string dxlBaud = IniHelper.GetFromIni("DYNAMIXEL", "BaudRate", iniPath, "1000000");

                    // Fallbacks indexed by joint minus 1, used only when the matching servo key is
                    // absent from the file.
                    string[] defHasCur   = new string[] { "0", "0", "0", "1", "1", "1" };
                    string[] defCurLim   = new string[] { "0", "0", "0", "1750", "1750", "1750" };
                    string[] defPGain    = new string[] { "800", "800", "800", "1200", "1000", "1000" };
                    string[] defDGain    = new string[] { "50", "50", "50", "100", "100", "100" };

                    string[] strH   = new string[6];
                    string[] strPPR = new string[6];
                    string[] strGR  = new string[6];
                    string[] strPPD = new string[6];
                    string[] strInv = new string[6];
                    string[] strHom = new string[6];
                    string[] strPWM = new string[6];
                    string[] strCur = new string[6];
                    string[] strPP  = new string[6];
                    string[] strPI  = new string[6];
                    string[] strPD  = new string[6];
                    string[] strPA  = new string[6];
                    string[] strPV  = new string[6];

                    // Joint numbers run 1 to 6 in the key names and 0 to 5 in the arrays.
                    for (int i = 1; i <= 6; i++)
                    {
                        int idx = i - 1;
                        strH[idx]   = IniHelper.GetFromIni("DYNAMIXEL", "HasCurrentLimit_" + i, iniPath, defHasCur[idx]);
                        strPPR[idx] = IniHelper.GetFromIni("DYNAMIXEL", "PPR_" + i, iniPath, "4096");
                        strGR[idx]  = IniHelper.GetFromIni("DYNAMIXEL", "GearRatio_" + i, iniPath, "1");
                        strPPD[idx] = IniHelper.GetFromIni("DYNAMIXEL", "PulsePerDeg_" + i, iniPath, "11.377778");
                        strInv[idx] = IniHelper.GetFromIni("DYNAMIXEL", "InvertDir_" + i, iniPath, "0");
                        strHom[idx] = IniHelper.GetFromIni("DYNAMIXEL", "HomeOffset_" + i, iniPath, "2048");
                        strPWM[idx] = IniHelper.GetFromIni("DYNAMIXEL", "PWMLimit_" + i, iniPath, "885");
                        strCur[idx] = IniHelper.GetFromIni("DYNAMIXEL", "CurrentLimit_" + i, iniPath, defCurLim[idx]);
                        strPP[idx]  = IniHelper.GetFromIni("DYNAMIXEL", "PosPGain_" + i, iniPath, defPGain[idx]);
                        strPI[idx]  = IniHelper.GetFromIni("DYNAMIXEL", "PosIGain_" + i, iniPath, "0");
                        strPD[idx]  = IniHelper.GetFromIni("DYNAMIXEL", "PosDGain_" + i, iniPath, defDGain[idx]);
                        strPA[idx]  = IniHelper.GetFromIni("DYNAMIXEL", "ProfileAccel_" + i, iniPath, "0");
                        strPV[idx]  = IniHelper.GetFromIni("DYNAMIXEL", "ProfileVel_" + i, iniPath, "0");
                    }

                    // SCARA saves Type 1 with 4 axes and the six-axis arm saves Type 2 with 6;
                    // Element and NB_axe both get that count.
                    int rType = cboRobotType.SelectedIndex == 0 ? 1 : 2;
                    int lPos  = cboLinPos.SelectedIndex == 1 ? 1 : 3;
                    int elemCount = rType == 1 ? 4 : 6;

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("; Robot Parameter Configuration File");
                    sb.AppendLine("[Robot]");
                    sb.AppendLine("Nom=" + txtRobotName.Text.Trim());
                    sb.AppendLine("Type=" + rType);
                    sb.AppendLine("PositionLineaire=" + lPos);
                    sb.AppendLine("Element=" + elemCount);
                    sb.AppendLine("NB_axe=" + elemCount);
                    sb.AppendLine("ControlType=" + controlType);
                    sb.AppendLine("");
                    sb.AppendLine("[SafetyZone]");
                    sb.AppendLine("Enable=" + (chkSafetyEnable.Checked ? "1" : "0"));
                    sb.AppendLine("Z_Min=" + safeZMin.ToString("0.##", ci));
                    sb.AppendLine("R_Min=" + safeRMin.ToString("0.##", ci));
                    sb.AppendLine("SingularityJ5Deg=" + safeJ5.ToString("0.##", ci));
                    sb.AppendLine("AutoAvoidSingularity=" + (chkAutoSingularity.Checked ? "1" : "0"));
                    sb.AppendLine("SCurve=" + (chkSCurve.Checked ? "1" : "0"));
                    sb.AppendLine("");

                    // The bound is inclusive, so SCARA writes Element0 to Element4 and the
                    // six-axis arm Element0 to Element6, base included. For SCARA, rows 5 and 6
                    // are not saved and their sections leave the file.
                    for (int i = 0; i <= elemCount; i++)
                    {
                        DataGridViewRow r = dgv.Rows[i];
                        // A blank, zero, negative or unparsable PPR falls back to 36000 for a
                        // joint, and a gear ratio falls back to 1. PulsePerDeg = PPR × gear / 360,
                        // e.g. 151740 × 5.625 / 360 = 2370.9375. InvertDir is 1 for any nonzero
                        // integer and 0 otherwise, so "-1" saves 1 while "1.0" fails the integer
                        // parse and saves 0.
                        double jPpr = double.TryParse(r.Cells["PPR"].Value?.ToString(), NumberStyles.Any, ci, out double p) && p > 0 ? p : (i == 0 ? 0.0 : 36000.0);
                        double jGear = double.TryParse(r.Cells["GearRatio"].Value?.ToString(), NumberStyles.Any, ci, out double g) && g > 0 ? g : 1.0;
                        double jPulsePerDeg = (jPpr * jGear) / 360.0;
                        int jInvert = (int.TryParse(r.Cells["InvertDir"].Value?.ToString(), out int inv) && inv != 0) ? 1 : 0;

                        sb.AppendLine($"[Element{i}]");
                        // Only a null cell takes the default after ??; an empty string is not null
                        // and is written as an empty value. Couleur falls back to the row index.
                        sb.AppendLine($"Nom={r.Cells["Nom"].Value ?? ""}");
                        sb.AppendLine($"Fichier={r.Cells["Fichier"].Value ?? ""}");
                        sb.AppendLine($"Type_axe={r.Cells["Type_axe"].Value ?? "1"}");
                        sb.AppendLine($"Couleur={r.Cells["Couleur"].Value ?? i.ToString()}");
                        sb.AppendLine($"Mini_axe={r.Cells["Mini_axe"].Value ?? "-180"}");
                        sb.AppendLine($"Maxi_axe={r.Cells["Maxi_axe"].Value ?? "180"}");
                        sb.AppendLine($"Origine_X={r.Cells["Origine_X"].Value ?? "0"}");
                        sb.AppendLine($"Origine_Y={r.Cells["Origine_Y"].Value ?? "0"}");
                        sb.AppendLine($"Origine_Z={r.Cells["Origine_Z"].Value ?? "0"}");
                        sb.AppendLine($"Vecteur_X={r.Cells["Vecteur_X"].Value ?? "0"}");
                        sb.AppendLine($"Vecteur_Y={r.Cells["Vecteur_Y"].Value ?? "0"}");
                        sb.AppendLine($"Vecteur_Z={r.Cells["Vecteur_Z"].Value ?? "0"}");

                        // The base row gets no drive keys; only joints 1 and up carry PPR, gear,
                        // PulsePerDeg and InvertDir.
                        if (i >= 1)
                        {
                            sb.AppendLine("PPR=" + jPpr.ToString("0.####", ci));
                            sb.AppendLine("GearRatio=" + jGear.ToString("0.####", ci));
                            sb.AppendLine("PulsePerDeg=" + jPulsePerDeg.ToString("0.######", ci));
                            sb.AppendLine("InvertDir=" + jInvert);
                        }
                        sb.AppendLine("");
                    }

                    // The card section always lists six joints from grid rows 1 to 6, even for
                    // SCARA, whose Element sections stop at 4. It uses the same fallbacks as the
                    // loop above.
                    sb.AppendLine("[IMC3xx2E]");
                    sb.AppendLine("NetCardIndex=" + netCardIndex);
                    sb.AppendLine("NetCardName=" + netCardName);
                    sb.AppendLine("BoardId=" + boardId);

                    for (int i = 1; i <= 6; i++)
                    {
                        DataGridViewRow r = dgv.Rows[i];
                        double jPpr = double.TryParse(r.Cells["PPR"].Value?.ToString(), NumberStyles.Any, ci, out double p) && p > 0 ? p : 36000.0;
                        double jGear = double.TryParse(r.Cells["GearRatio"].Value?.ToString(), NumberStyles.Any, ci, out double g) && g > 0 ? g : 1.0;
                        double jPulsePerDeg = (jPpr * jGear) / 360.0;
                        int jInvert = (int.TryParse(r.Cells["InvertDir"].Value?.ToString(), out int inv) && inv != 0) ? 1 : 0;

                        sb.AppendLine("PPR_" + i + "=" + jPpr.ToString("0.####", ci));
                        sb.AppendLine("GearRatio_" + i + "=" + jGear.ToString("0.####", ci));
                        sb.AppendLine("PulsePerDeg_" + i + "=" + jPulsePerDeg.ToString("0.######", ci));
                        sb.AppendLine("InvertDir_" + i + "=" + jInvert);
                    }

                    sb.AppendLine("");
                    // The servo section is written back exactly as read; the grid's PPR, gear and
                    // direction edits do not reach it.
                    sb.AppendLine("[DYNAMIXEL]");
                    sb.AppendLine("ComPort=" + dxlPort);
                    sb.AppendLine("BaudRate=" + dxlBaud);
                    for (int i = 0; i < 6; i++)
                    {
                        int jid = i + 1;
                        sb.AppendLine("HasCurrentLimit_" + jid + "=" + strH[i]);
                        sb.AppendLine("PPR_" + jid + "=" + strPPR[i]);
                        sb.AppendLine("GearRatio_" + jid + "=" + strGR[i]);
                        sb.AppendLine("PulsePerDeg_" + jid + "=" + strPPD[i]);
                        sb.AppendLine("InvertDir_" + jid + "=" + strInv[i]);
                        sb.AppendLine("HomeOffset_" + jid + "=" + strHom[i]);
                        sb.AppendLine("PWMLimit_" + jid + "=" + strPWM[i]);
                        sb.AppendLine("CurrentLimit_" + jid + "=" + strCur[i]);
                        sb.AppendLine("PosPGain_" + jid + "=" + strPP[i]);
                        sb.AppendLine("PosIGain_" + jid + "=" + strPI[i]);
                        sb.AppendLine("PosDGain_" + jid + "=" + strPD[i]);
                        sb.AppendLine("ProfileAccel_" + jid + "=" + strPA[i]);
                        sb.AppendLine("ProfileVel_" + jid + "=" + strPV[i]);
                    }

                    // Writes UTF-8 without a byte-order mark, so the file begins directly with the
                    // comment line. Once this succeeds the old file is gone. An exception from the
                    // reloads after it still reaches the catch and leaves the dialog open over an
                    // already-saved file.
                    File.WriteAllText(iniPath, sb.ToString(), new UTF8Encoding(false));

                    // The reloads read the file just written, so they must follow WriteAllText.
                    ReloadRobotConfiguration();
                    ReloadImcConfigFromDat();
                    SaveLastPosition();

                    CustomMessageBox.Show(editorForm,
                        "บันทึกไฟล์ ParameterRobot.dat เรียบร้อยแล้ว!\nระบบอัปเดตชนิดหุ่นยนต์ Safety Zone, Singularity, S-Curve และพารามิเตอร์มอเตอร์ทันที",
                        "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    editorForm.Close();
                }
                catch (Exception ex)
                {
                    // Any failure, from building the text through the reloads, is shown in a
                    // message box and the dialog stays open for another try.
                    CustomMessageBox.Show(editorForm, "เกิดข้อผิดพลาดในการบันทึกไฟล์:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            // ShowDialog blocks until the dialog closes; a form shown this way is not disposed on
            // close, hence the explicit Dispose.
            editorForm.ShowDialog(this);
            editorForm.Dispose();
        }

        /// <summary>
        /// Shows a modal six-row grid of servo settings over the given parent, filled from the
        /// servo section of ParameterRobot.dat. Nothing reaches the file until Save. The defaults
        /// button only refills the grid, and Cancel discards edits.
        /// </summary>
        private void OpenDynamixelTorqueConfigDialog(Form parent)
        {
            Form dxlForm = new Form();
            dxlForm.Text = RobotLanguage.GetString("DYNAMIXEL_TORQUE_KP_KI_KD_CONFIGURATION");
            dxlForm.Size = new Size(695, 325);
            dxlForm.StartPosition = FormStartPosition.CenterParent;
            dxlForm.FormBorderStyle = FormBorderStyle.FixedDialog;
            dxlForm.MaximizeBox = false;
            dxlForm.MinimizeBox = false;

            Label lbl = new Label();
            lbl.Text = RobotLanguage.GetString("SET_DYNAMIXEL_TORQUE_LIMIT_KP_KI_KD_FOR_EACH_JOINT_DESCRIPTION");
            lbl.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            lbl.Location = new Point(15, 12);
            lbl.AutoSize = true;
            dxlForm.Controls.Add(lbl);

            DataGridView dgvDxl = new DataGridView();
            dgvDxl.Location = new Point(15, 40);
            dgvDxl.Size = new Size(655, 180);
            dgvDxl.AllowUserToResizeRows = false;
            // Adding and deleting rows is off, so Save can rely on exactly six rows, indexed 0 to
            // 5 for joints 1 to 6.
            dgvDxl.AllowUserToAddRows = false;
            dgvDxl.AllowUserToDeleteRows = false;
            dgvDxl.RowHeadersVisible = false;
            dgvDxl.BackgroundColor = System.Drawing.Color.White;
            dgvDxl.GridColor = System.Drawing.Color.FromArgb(229, 231, 235);
            dgvDxl.BorderStyle = BorderStyle.FixedSingle;
            dgvDxl.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(243, 244, 246);
            dgvDxl.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            dgvDxl.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(55, 65, 81);
            dgvDxl.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgvDxl.DefaultCellStyle.Font = new Font("Segoe UI", 9.25f);
            dgvDxl.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgvDxl.EnableHeadersVisualStyles = false;

            dgvDxl.Columns.Add("JointID", RobotLanguage.GetString("JOINT_COLUMN_TITLE"));
            dgvDxl.Columns.Add(new DataGridViewCheckBoxColumn { Name = "HasCurrentLimit", HeaderText = RobotLanguage.GetString("HAS_CURRENT_LIMIT_COLUMN_TITLE") });
            dgvDxl.Columns.Add("PPR", RobotLanguage.GetString("ENCODER_CPR_COLUMN_TITLE"));
            dgvDxl.Columns.Add("GearRatio", RobotLanguage.GetString("GEAR_RATIO_COLUMN_TITLE"));
            dgvDxl.Columns.Add("InvertDir", RobotLanguage.GetString("INVERT_DIR_COLUMN_TITLE"));
            dgvDxl.Columns.Add("HomeOffset", RobotLanguage.GetString("HOME_OFFSET_COLUMN_TITLE"));
            dgvDxl.Columns.Add("PWMLimit", RobotLanguage.GetString("PWM_LIMIT_COLUMN_TITLE"));
            dgvDxl.Columns.Add("CurrentLimit", RobotLanguage.GetString("CURRENT_LIMIT_COLUMN_TITLE"));
            dgvDxl.Columns.Add("PosPGain", "KP");
            dgvDxl.Columns.Add("PosIGain", "KI");
            dgvDxl.Columns.Add("PosDGain", "KD");
            dgvDxl.Columns.Add("ProfileAccel", RobotLanguage.GetString("ACCELERATION_COLUMN_TITLE"));
            dgvDxl.Columns.Add("ProfileVel", RobotLanguage.GetString("VELOCITY_COLUMN_TITLE"));

            // Every column starts at 48 px and unsortable; the per-column widths below override
            // that, so they must follow this loop.
            foreach (DataGridViewColumn col in dgvDxl.Columns)
            {
                col.Width = 48;
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            dgvDxl.Columns["JointID"].Width = 52;
            // Column 0 is the joint label and the only read-only column.
            dgvDxl.Columns[0].ReadOnly = true;
            dgvDxl.Columns[0].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(238, 242, 247);
            dgvDxl.Columns[0].DefaultCellStyle.Font = new Font("Segoe UI", 9.25f, FontStyle.Bold);
            dgvDxl.Columns[0].DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(31, 41, 55);

            dgvDxl.Columns["HasCurrentLimit"].Width = 70;
            dgvDxl.Columns["PPR"].Width = 60;
            dgvDxl.Columns["GearRatio"].Width = 62;
            dgvDxl.Columns["InvertDir"].Width = 62;
            dgvDxl.Columns["HomeOffset"].Width = 62;
            dgvDxl.Columns["PWMLimit"].Width = 60;
            dgvDxl.Columns["CurrentLimit"].Width = 64;
            dgvDxl.Columns["PosPGain"].Width = 48;
            dgvDxl.Columns["PosIGain"].Width = 48;
            dgvDxl.Columns["PosDGain"].Width = 48;
            dgvDxl.Columns["ProfileAccel"].Width = 58;
            dgvDxl.Columns["ProfileVel"].Width = 50;
            dgvDxl.Columns["PPR"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(254, 249, 195);
            dgvDxl.Columns["PPR"].ToolTipText = RobotLanguage.GetString("DYNAMIXEL_ENCODER_PPR_COLUMN_TOOLTIP");
            dgvDxl.Columns["GearRatio"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(254, 249, 195);
            dgvDxl.Columns["GearRatio"].ToolTipText = RobotLanguage.GetString("DYNAMIXEL_MOTOR_TO_JOINT_GEAR_REDUCTION_TOOLTIP");
            dgvDxl.Columns["InvertDir"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(254, 249, 195);
            dgvDxl.Columns["InvertDir"].ToolTipText = RobotLanguage.GetString("DYNAMIXEL_INVERT_MOTOR_DIRECTION_TOOLTIP");
            dgvDxl.Columns["HomeOffset"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(224, 242, 254);
            dgvDxl.Columns["HomeOffset"].DefaultCellStyle.ForeColor = System.Drawing.Color.FromArgb(7, 89, 133);
            dgvDxl.Columns["HomeOffset"].DefaultCellStyle.Font = new Font("Segoe UI", 9.25f, FontStyle.Bold);
            dgvDxl.Columns["HomeOffset"].ToolTipText = RobotLanguage.GetString("DYNAMIXEL_HOME_OFFSET_COLUMN_TOOLTIP");
            dgvDxl.Columns["PWMLimit"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(254, 249, 195);
            dgvDxl.Columns["CurrentLimit"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(254, 243, 199);
            dgvDxl.Columns["ProfileAccel"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(237, 233, 254);
            dgvDxl.Columns["ProfileVel"].DefaultCellStyle.BackColor = System.Drawing.Color.FromArgb(237, 233, 254);

            // ค่าโรงงาน (Defaults)
            bool[] defHasCur    = new bool[] { false, false, false, true, true, true };
            int[]  defCurLim    = new int[]  { 0, 0, 0, 1750, 1750, 1750 };
            int[]  defP         = new int[]  { 800, 800, 800, 1200, 1000, 1000 };
            int[]  defI         = new int[]  { 0, 0, 0, 0, 0, 0 };
            int[]  defD         = new int[]  { 0, 0, 0, 100, 100, 100 };

            string iniPath = AppDataFile("ParameterRobot.dat");
            CultureInfo ci = CultureInfo.InvariantCulture;

            // Rebuilds all six rows from scratch. With true, every value is a fixed default and
            // the file is ignored; with false, each key is read from the file with that default if
            // absent. Integer columns truncate the stored number, so "2047.9" shows 2047, and the
            // current-limit flag counts as set for any nonzero value.
            Action<bool> populateRows = delegate(bool useArduinoDefaults)
            {
                dgvDxl.Rows.Clear();
                for (int i = 0; i < 6; i++)
                {
                    int jid = i + 1;
                    bool hCur = useArduinoDefaults ? defHasCur[i] : (IniHelper.GetDoubleFromIni("DYNAMIXEL", "HasCurrentLimit_" + jid, iniPath, defHasCur[i] ? 1 : 0) != 0);
                    double pprVal = useArduinoDefaults ? 4096.0 : IniHelper.GetDoubleFromIni("DYNAMIXEL", "PPR_" + jid, iniPath, 4096.0);
                    double grVal = useArduinoDefaults ? 1.0 : IniHelper.GetDoubleFromIni("DYNAMIXEL", "GearRatio_" + jid, iniPath, 1.0);
                    int invVal = useArduinoDefaults ? 0 : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "InvertDir_" + jid, iniPath, 0);
                    int homeVal = useArduinoDefaults ? 2048 : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "HomeOffset_" + jid, iniPath, 2048);
                    int pwmVal = useArduinoDefaults ? 885 : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "PWMLimit_" + jid, iniPath, 885);
                    int curVal = useArduinoDefaults ? defCurLim[i] : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "CurrentLimit_" + jid, iniPath, defCurLim[i]);
                    int pVal = useArduinoDefaults ? defP[i] : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "PosPGain_" + jid, iniPath, defP[i]);
                    int iVal = useArduinoDefaults ? defI[i] : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "PosIGain_" + jid, iniPath, defI[i]);
                    int dVal = useArduinoDefaults ? defD[i] : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "PosDGain_" + jid, iniPath, defD[i]);
                    int accVal = useArduinoDefaults ? 0 : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "ProfileAccel_" + jid, iniPath, 0);
                    int velVal = useArduinoDefaults ? 0 : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "ProfileVel_" + jid, iniPath, 0);

                    // Cells are filled as strings in column order, except the check-box column,
                    // which gets a bool; Save relies on that bool type.
                    dgvDxl.Rows.Add("ID " + jid,
                        hCur,
                        pprVal.ToString("0.##", ci),
                        grVal.ToString("0.####", ci),
                        invVal.ToString(ci),
                        homeVal.ToString(ci),
                        pwmVal.ToString(ci),
                        curVal.ToString(ci),
                        pVal.ToString(ci),
                        iVal.ToString(ci),
                        dVal.ToString(ci),
                        accVal.ToString(ci),
                        velVal.ToString(ci));
                }
            };

            // Opening shows the saved values, not the defaults.
            populateRows.Invoke(false);
            dxlForm.Controls.Add(dgvDxl);

            Button btnArduinoDefaults = new Button();
            btnArduinoDefaults.Text = RobotLanguage.GetString("ARDUINO_DEFAULTS_BUTTON");
            btnArduinoDefaults.Location = new Point(15, 240);
            btnArduinoDefaults.Width = 180;
            btnArduinoDefaults.Height = 35;
            btnArduinoDefaults.FlatStyle = FlatStyle.Flat;
            btnArduinoDefaults.BackColor = System.Drawing.Color.FromArgb(249, 115, 22); // Tailwind Orange-500
            btnArduinoDefaults.ForeColor = System.Drawing.Color.White;
            btnArduinoDefaults.Font = new Font("Segoe UI", 9.25f, FontStyle.Bold);
            btnArduinoDefaults.FlatAppearance.BorderSize = 0;
            // Refills the grid only; the file changes only if Save follows.
            btnArduinoDefaults.Click += delegate(object s, EventArgs ev) { populateRows.Invoke(true); };
            ApplyAppearance(btnArduinoDefaults);
            dxlForm.Controls.Add(btnArduinoDefaults);

            Button btnSave = new Button();
            btnSave.Text = RobotLanguage.GetString("SAVE_CONFIGURATION_BUTTON");
            btnSave.Location = new Point(335, 240);
            btnSave.Width = 160;
            btnSave.Height = 35;
            btnSave.FlatStyle = FlatStyle.Flat;
            btnSave.BackColor = System.Drawing.Color.FromArgb(15, 118, 110);
            btnSave.ForeColor = System.Drawing.Color.White;
            btnSave.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            btnSave.FlatAppearance.BorderSize = 0;
            // Stops at the license check without saving. Otherwise each of the six rows is parsed,
            // clamped and written key by key through WriteToIni, not as a whole-file rewrite like
            // the robot editor's Apply. If an exception stops the loop partway, the joints already
            // processed stay written.
            btnSave.Click += delegate(object s, EventArgs ev)
            {
                if (!LicenseManager.IsLicensed())
                {
                    ShowLicenseActivationDialog();
                    return;
                }
                try
                {
                    // Commits a cell still being edited, such as a just-toggled check box, before
                    // the rows are read.
                    dgvDxl.EndEdit();
                    for (int i = 0; i < 6; i++)
                    {
                        int jid = i + 1;
                        DataGridViewRow r = dgvDxl.Rows[i];
                        // Anything but a bool in the check-box cell counts as unchecked.
                        bool hCurVal = r.Cells["HasCurrentLimit"].Value is bool b ? b : false;
                        int hCur = hCurVal ? 1 : 0;

                        double pprParsed;
                        // Blank, zero, negative or unparsable PPR becomes 4096 and gear becomes 1,
                        // so the defaults give PulsePerDeg 4096 × 1 / 360 = 11.377778 after
                        // rounding to six decimals.
                        double ppr = double.TryParse(r.Cells["PPR"].Value?.ToString(), NumberStyles.Any, ci, out pprParsed) && pprParsed > 0 ? pprParsed : 4096.0;
                        double grParsed;
                        double gear = double.TryParse(r.Cells["GearRatio"].Value?.ToString(), NumberStyles.Any, ci, out grParsed) && grParsed > 0 ? grParsed : 1.0;
                        double ppdVal = (ppr * gear) / 360.0;
                        // Any nonzero integer saves 1; "1.0" fails the integer parse and saves 0.
                        int invDir = (int.TryParse(r.Cells["InvertDir"].Value?.ToString(), out int inv) && inv != 0) ? 1 : 0;
                        // PWM is clamped to 0 to 885: "1000" saves as 885 and "-3" as 0. The home
                        // offset is saved as it stands, since set zero on a multi-turn axis or near
                        // a range edge stores one below 0 or above 4095. Text that does not parse
                        // gives 2048 and 885.
                        int homeOff = int.TryParse(r.Cells["HomeOffset"].Value?.ToString(), out int hmo) ? hmo : 2048;
                        int pwmLim = int.TryParse(r.Cells["PWMLimit"].Value?.ToString(), out int pwm) ? Math.Max(0, Math.Min(885, pwm)) : 885;
                        // With the flag off the limit is saved as 0, whatever the cell holds. With
                        // it on, "2000" saves 1750, "-5" saves 0 and unparsable text saves the
                        // joint's default.
                        int curLim = hCurVal ? (int.TryParse(r.Cells["CurrentLimit"].Value?.ToString(), out int curL) ? Math.Max(0, Math.Min(1750, curL)) : defCurLim[i]) : 0;
                        // Gains clamp to 0 to 16383 and profile values to 0 to 32767. Unparsable
                        // text takes the joint's default gain, or 0 for the profile values.
                        int pG = int.TryParse(r.Cells["PosPGain"].Value?.ToString(), out int pg) ? Math.Max(0, Math.Min(16383, pg)) : defP[i];
                        int iG = int.TryParse(r.Cells["PosIGain"].Value?.ToString(), out int ig) ? Math.Max(0, Math.Min(16383, ig)) : defI[i];
                        int dG = int.TryParse(r.Cells["PosDGain"].Value?.ToString(), out int dg) ? Math.Max(0, Math.Min(16383, dg)) : defD[i];
                        int accVal = int.TryParse(r.Cells["ProfileAccel"].Value?.ToString(), out int pacc) ? Math.Max(0, Math.Min(32767, pacc)) : 0;
                        int velVal = int.TryParse(r.Cells["ProfileVel"].Value?.ToString(), out int pv) ? Math.Max(0, Math.Min(32767, pv)) : 0;

                        // PulsePerDeg is never edited directly: it is recomputed from the saved
                        // PPR and gear, so the three keys stay consistent.
                        IniHelper.WriteToIni("DYNAMIXEL", "HasCurrentLimit_" + jid, hCur.ToString(), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "PPR_" + jid, ppr.ToString("0.####", ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "GearRatio_" + jid, gear.ToString("0.####", ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "PulsePerDeg_" + jid, ppdVal.ToString("0.######", ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "InvertDir_" + jid, invDir.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "HomeOffset_" + jid, homeOff.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "PWMLimit_" + jid, pwmLim.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "CurrentLimit_" + jid, curLim.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "PosPGain_" + jid, pG.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "PosIGain_" + jid, iG.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "PosDGain_" + jid, dG.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "ProfileAccel_" + jid, accVal.ToString(ci), iniPath);
                        IniHelper.WriteToIni("DYNAMIXEL", "ProfileVel_" + jid, velVal.ToString(ci), iniPath);
                    }

                    // Runs once, after all six joints are written.
                    ReloadImcConfigFromDat();

                    CustomMessageBox.Show(dxlForm,
                        "บันทึกค่าแรงบิด / PID / Home / Profile ของ DYNAMIXEL ลง ParameterRobot.dat เรียบร้อยแล้ว!\n" +
                        "(หากเชื่อมต่อมอเตอร์อยู่ ให้กดสลับ Sim -> Control ON เพื่อให้ระบบส่งค่าลงบอร์ดมอเตอร์ใหม่)",
                        "DYNAMIXEL Config Saved", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    dxlForm.Close();
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show(dxlForm, "เกิดข้อผิดพลาดในการบันทึกค่า DYNAMIXEL:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            ApplyAppearance(btnSave);
            dxlForm.Controls.Add(btnSave);

            Button btnCancel = new Button();
            btnCancel.Text = RobotLanguage.GetString("CANCEL_BUTTON");
            btnCancel.Location = new Point(510, 240);
            btnCancel.Width = 160;
            btnCancel.Height = 35;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.BackColor = System.Drawing.Color.FromArgb(75, 85, 99);
            btnCancel.ForeColor = System.Drawing.Color.White;
            btnCancel.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.Click += delegate(object s, EventArgs ev) { dxlForm.Close(); };
            ApplyAppearance(btnCancel);
            dxlForm.Controls.Add(btnCancel);

            Appearance.ApplyAppearance(dxlForm);
            // Modal over the parent passed in, which is the robot editor when opened from its
            // button. Disposed explicitly after closing, since ShowDialog leaves the form
            // undisposed.
            dxlForm.ShowDialog(parent);
            dxlForm.Dispose();
        }
    }
}
