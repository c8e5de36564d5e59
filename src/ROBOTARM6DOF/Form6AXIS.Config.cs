/*
 * Builds two modal dialogs on the main form: an editor for the robot parameter file and a license
 * activation window. The editor reads ParameterRobot.dat through IniHelper into a header panel and
 * a seven-row grid. It keeps a kinematics summary label current as the robot type or origin cells
 * change. On Save it writes every row and header value back to the same file, then copies the
 * header choices into the form's fields such as _robotType and _safetyZMin. The two static helpers
 * at the end turn grid cell values into numbers in the invariant culture, giving 0 for anything
 * that does not parse.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
        /// <summary>
        /// Both file calls run before any control is built, so controls that take their first value
        /// from fields such as _robotType, _safetyZoneEnabled or _singularityJ5Deg see whatever
        /// state those calls leave. The lambdas below capture the local controls and iniPath, and
        /// ShowDialog keeps them alive until the user closes the editor.
        /// </summary>
        public void OpenRobotParameterEditor()
        {
            // The path is joined with a backslash to the executable's folder. The same string is
            // captured by Save and the preview, so values are written back to the file they were
            // read from.
            string iniPath = Application.StartupPath + "\\ParameterRobot.dat";
            EnsureCleanDatFile(iniPath);
            LoadSafetyConfig(iniPath);
            // Every number shown or written uses the invariant culture, so the file keeps '.' as
            // the decimal separator whatever the Windows locale is.
            CultureInfo ci = CultureInfo.InvariantCulture;

            // A fixed-size dialog with no maximize or minimize box. It is later shown with this
            // form as owner.
            Form customEditorForm = new Form()
            {
                Text = "Custom Robot Parameter Editor (ParameterRobot.dat)",
                Size = new Size(1150, 560),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(30, 37, 43),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 9.5f, FontStyle.Regular),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false
            };

            // Docked to the top at 112 pixels high, holding all header controls. The grid fills
            // whatever height is left between this panel and the bottom button panel.
            Panel topPnl = new Panel()
            {
                Dock = DockStyle.Top,
                Height = 112,
                Padding = new Padding(10),
                BackColor = Color.FromArgb(20, 25, 30)
            };

            Label lblName = new Label()
            {
                Text = "Robot Name:",
                Location = new Point(12, 14),
                AutoSize = true,
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 10f, FontStyle.Bold)
            };
            // Falls back to "CustomRobot6DOF" when the Robot section has no Nom key.
            TextBox txtRobotName = new TextBox()
            {
                Location = new Point(110, 11),
                Width = 180,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Cyan,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Tahoma", 11f, FontStyle.Bold),
                Text = IniHelper.GetFromIni("Robot", "Nom", iniPath, "CustomRobot6DOF")
            };

            Label lblType = new Label()
            {
                Text = "Type:",
                Location = new Point(305, 14),
                AutoSize = true,
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };
            ComboBox cboRobotType = new ComboBox()
            {
                Location = new Point(352, 11),
                Width = 185,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Cyan,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };
            // The item order fixes the mapping used on load and on Save: index 0 is type 1 and
            // index 1 is type 2.
            cboRobotType.Items.Add("1 - SCARA (4-Axis)");
            cboRobotType.Items.Add("2 - Articulated (6-DOF)");
            // Any _robotType other than 1 selects index 1, so a stored 0 or 3 shows as Articulated
            // and is saved back as 2.
            cboRobotType.SelectedIndex = _robotType == 1 ? 0 : 1;

            Label lblLinPos = new Label()
            {
                Text = "SCARA Z-Axis:",
                Location = new Point(552, 14),
                AutoSize = true,
                ForeColor = Color.LightGray
            };
            // Starts enabled only for SCARA. The robot type handler toggles it afterwards, but the
            // selection is still saved when it is disabled.
            ComboBox cboLinPos = new ComboBox()
            {
                Location = new Point(655, 11),
                Width = 195,
                DropDownStyle = ComboBoxStyle.DropDownList,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold),
                Enabled = (_robotType == 1)
            };
            // The items are in reverse numeric order: index 0 stands for 3 and index 1 for 1. Load
            // and Save both rely on that order.
            cboLinPos.Items.Add("3 - Axis 3 Linear (Cobra)");
            cboLinPos.Items.Add("1 - Axis 1 Linear (LAL)");
            // _positionLineaire 1 selects index 1. Any other value selects index 0, which Save
            // then writes as 3.
            cboLinPos.SelectedIndex = _positionLineaire == 1 ? 1 : 0;

            // The placeholder text stays only if the first updatePreview call returns early.
            // Otherwise it is replaced at once.
            Label lblKinematicsPreview = new Label()
            {
                Location = new Point(12, 44),
                AutoSize = true,
                ForeColor = Color.FromArgb(46, 204, 113),
                Font = new Font("Tahoma", 10f, FontStyle.Bold),
                Text = "Kinematics Summary: -"
            };

            CheckBox chkSafetyEnable = new CheckBox()
            {
                Text = "Safety Zone",
                Location = new Point(12, 76),
                AutoSize = true,
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold),
                Checked = _safetyZoneEnabled
            };

            Label lblZMinSafety = new Label()
            {
                Text = "Z_Min:",
                Location = new Point(125, 78),
                AutoSize = true,
                ForeColor = Color.LightGray
            };
            // "0.##" keeps up to two decimals and drops trailing zeros, so 450 shows as "450" and
            // 12.5 as "12.5".
            TextBox txtZMin = new TextBox()
            {
                Location = new Point(176, 74),
                Width = 58,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Cyan,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Consolas", 10f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center,
                Text = _safetyZMin.ToString("0.##", ci)
            };

            Label lblRMinSafety = new Label()
            {
                Text = "R_Min:",
                Location = new Point(244, 78),
                AutoSize = true,
                ForeColor = Color.LightGray
            };
            TextBox txtRMin = new TextBox()
            {
                Location = new Point(295, 74),
                Width = 58,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Cyan,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Consolas", 10f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center,
                Text = _safetyBaseRadiusMin.ToString("0.##", ci)
            };

            Label lblJ5Sing = new Label()
            {
                Text = "J5 Sing(deg):",
                Location = new Point(364, 78),
                AutoSize = true,
                ForeColor = Color.LightGray
            };
            TextBox txtJ5Sing = new TextBox()
            {
                Location = new Point(458, 74),
                Width = 50,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Yellow,
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Consolas", 10f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center,
                Text = _singularityJ5Deg.ToString("0.##", ci)
            };

            var chkAutoSingularity = new CheckBox()
            {
                Text = "Auto Avoid Singularity",
                Location = new Point(522, 76),
                AutoSize = true,
                ForeColor = Color.FromArgb(46, 204, 113),
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold),
                Checked = _autoAvoidSingularity
            };

            var chkSCurve = new CheckBox()
            {
                Text = "S-Curve Smooth Sim",
                Location = new Point(718, 76),
                AutoSize = true,
                ForeColor = Color.Cyan,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold),
                Checked = _useSCurveSmoothing
            };

            topPnl.Controls.Add(lblName);
            topPnl.Controls.Add(txtRobotName);
            topPnl.Controls.Add(lblType);
            topPnl.Controls.Add(cboRobotType);
            topPnl.Controls.Add(lblLinPos);
            topPnl.Controls.Add(cboLinPos);
            topPnl.Controls.Add(lblKinematicsPreview);
            topPnl.Controls.Add(chkSafetyEnable);
            topPnl.Controls.Add(lblZMinSafety);
            topPnl.Controls.Add(txtZMin);
            topPnl.Controls.Add(lblRMinSafety);
            topPnl.Controls.Add(txtRMin);
            topPnl.Controls.Add(lblJ5Sing);
            topPnl.Controls.Add(txtJ5Sing);
            topPnl.Controls.Add(chkAutoSingularity);
            topPnl.Controls.Add(chkSCurve);
            // The label grows to three lines once an Articulated summary is set, which reaches
            // down past the safety row at y = 74. Sending it to the back keeps the check boxes and
            // text boxes it overlaps drawn on top and clickable.
            lblKinematicsPreview.SendToBack();

            // Users cannot add or delete rows, so the grid always holds exactly the seven rows
            // built below. updatePreview and Save both depend on that.
            DataGridView dgv = new DataGridView()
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

            dgv.DefaultCellStyle.BackColor = Color.FromArgb(20, 25, 30);
            dgv.DefaultCellStyle.ForeColor = Color.White;
            dgv.DefaultCellStyle.SelectionBackColor = Color.FromArgb(52, 152, 219);
            dgv.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

            dgv.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(45, 53, 63);
            dgv.ColumnHeadersDefaultCellStyle.ForeColor = Color.Yellow;
            dgv.ColumnHeadersDefaultCellStyle.Font = new Font("Tahoma", 8.5f, FontStyle.Bold);
            dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dgv.ColumnHeadersHeight = 36;
            dgv.RowTemplate.Height = 28;

            // The column names double as the INI key names that Save writes. headersText must stay
            // parallel to cols, with 16 entries each, and any new column also needs a value in the
            // Rows.Add call and a write in Save.
            string[] cols = { "Section", "Nom", "Fichier", "Type_axe", "Couleur", "Mini_axe", "Maxi_axe", "Origine_X", "Origine_Y", "Origine_Z", "Vecteur_X", "Vecteur_Y", "Vecteur_Z", "PPR", "GearRatio", "InvertDir" };
            string[] headersText = { "Element", "Name", "Robot_def", "Axis Type\n(0=Fix,1=Rot,2=Lin)", "Color\n(0-15)", "Min Limit\n(deg/mm)", "Max Limit\n(deg/mm)", "Origin X\n(mm)", "Origin Y\n(mm)", "Origin Z\n(mm)", "Vec X", "Vec Y", "Vec Z", "PPR\n(Pulse/Rev)", "Gear\nRatio", "Invert Dir\n(0/1)" };

            for (int i = 0; i < cols.Length; i++)
            {
                dgv.Columns.Add(cols[i], headersText[i]);
            }

            // Section holds the INI section name each row is saved under, so it is read-only to
            // keep rows tied to their sections.
            dgv.Columns["Section"].ReadOnly = true;
            dgv.Columns["Section"].DefaultCellStyle.ForeColor = Color.Yellow;
            dgv.Columns["Fichier"].FillWeight = 150;

            dgv.Columns["PPR"].DefaultCellStyle.ForeColor = Color.Cyan;
            dgv.Columns["GearRatio"].DefaultCellStyle.ForeColor = Color.Yellow;
            dgv.Columns["InvertDir"].DefaultCellStyle.ForeColor = Color.FromArgb(255, 160, 160);

            // Row index equals element number, Element0 to Element6. Element0 defaults to PPR 0
            // and axis type 0, while the others default to PPR 36000 and axis type 1. The color
            // defaults to the element number.
            for (int i = 0; i <= 6; i++)
            {
                string sectionKey = "Element" + i;
                double pprVal = IniHelper.GetDoubleFromIni(sectionKey, "PPR", iniPath, (i == 0) ? 0 : 36000);
                double gearVal = IniHelper.GetDoubleFromIni(sectionKey, "GearRatio", iniPath, 1.0);
                double invertVal = IniHelper.GetDoubleFromIni(sectionKey, "InvertDir", iniPath, 0.0);

                // The values follow the order of cols and are stored as formatted strings. The
                // integer columns use "0", which rounds, so a stored Type_axe of 1.6 appears as
                // "2". GearRatio keeps four decimals, the other numbers two.
                dgv.Rows.Add(
                    sectionKey,
                    IniHelper.GetFromIni(sectionKey, "Nom", iniPath, "Element" + i),
                    IniHelper.GetFromIni(sectionKey, "Fichier", iniPath, "Element-MT" + i + ".stl"),
                    IniHelper.GetDoubleFromIni(sectionKey, "Type_axe", iniPath, (i == 0) ? 0 : 1).ToString("0", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Couleur", iniPath, i).ToString("0", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Mini_axe", iniPath, -180.0).ToString("0.##", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Maxi_axe", iniPath, 180.0).ToString("0.##", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Origine_X", iniPath, 0.0).ToString("0.##", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Origine_Y", iniPath, 0.0).ToString("0.##", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Origine_Z", iniPath, 0.0).ToString("0.##", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Vecteur_X", iniPath, 0.0).ToString("0.##", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Vecteur_Y", iniPath, 0.0).ToString("0.##", ci),
                    IniHelper.GetDoubleFromIni(sectionKey, "Vecteur_Z", iniPath, 0.0).ToString("0.##", ci),
                    pprVal.ToString("0.##", ci),
                    gearVal.ToString("0.####", ci),
                    invertVal.ToString("0", ci)
                );
            }

            // The summary is rebuilt from fixed cells. d1 is Element1 Origine_Y. ty is Element1
            // Origine_X plus Element4 Origine_Y plus Element6 Origine_Y. a2 is Element3 Origine_Z,
            // r3 is Element5 Origine_Z, and r5 is Element0 Maxi_axe. For example, with Element1
            // Origine_X = 10, Element4 Origine_Y = -5 and Element6 Origine_Y = 0, ty shows as 5.
            Action updatePreview = () =>
            {
                // Any exception is swallowed, so a bad cell never interrupts editing. In that case
                // the label simply keeps its previous text.
                try
                {
                    // The type is taken from the combo box, not from _robotType, so the preview
                    // follows the unsaved selection.
                    int type = cboRobotType.SelectedIndex == 0 ? 1 : 2;
                    string summary = "";
                    if (type == 1)
                    {
                        summary = "SCARA (4-Axis)";
                    }
                    else
                    {
                        if (dgv.Rows.Count < 7) return;
                        // ci_DoubleSafe turns empty or non-numeric cells into 0, so such cells
                        // show as 0 in the summary rather than failing.
                        double ax0 = ci_DoubleSafe(dgv.Rows[0].Cells["Maxi_axe"].Value);
                        double ax1_axis = ci_DoubleSafe(dgv.Rows[1].Cells["Vecteur_X"].Value);
                        double ax1_ty = ci_DoubleSafe(dgv.Rows[1].Cells["Origine_X"].Value);
                        double ax1_tz = ci_DoubleSafe(dgv.Rows[1].Cells["Origine_Y"].Value);
                        double ax2_reach = ci_DoubleSafe(dgv.Rows[3].Cells["Origine_Z"].Value);
                        double ax3_ty = ci_DoubleSafe(dgv.Rows[4].Cells["Origine_Y"].Value);
                        double ax4_reach = ci_DoubleSafe(dgv.Rows[5].Cells["Origine_Z"].Value);
                        double ax5_ty = ci_DoubleSafe(dgv.Rows[6].Cells["Origine_Y"].Value);

                        double d1 = ax1_tz;
                        double y_offset = ax1_ty + ax3_ty + ax5_ty;
                        double a2 = ax2_reach;
                        double r3 = ax4_reach;
                        double r5 = ax0;

                        // The J5 value shown comes from the file, not from txtJ5Sing, so an edit
                        // in that box appears here only after it is saved. If the stored text does
                        // not parse, TryParse sets the out value to 0, and 0 is what is shown.
                        double singularity_j5 = 12.5;
                        string singStr = IniHelper.GetFromIni("SafetyZone", "SingularityJ5Deg", iniPath, "12.5");
                        double.TryParse(singStr, NumberStyles.Any, ci, out singularity_j5);

                        // The "\n" breaks split the auto-sized label into three lines. The
                        // invariant culture keeps '.' as the decimal point in the summary.
                        summary = string.Format(ci,
                            "Offsets: d1={0:0.##}, ty={1:0.##}\n" +
                            "Links: a2={2:0.##}, r3={3:0.##}, r5={4:0.##}\n" +
                            "Singular at J5 = 0° or ±{5:0.##}°",
                            d1, y_offset, a2, r3, r5, singularity_j5);
                    }
                    lblKinematicsPreview.Text = summary;
                }
                catch { }
            };

            // SCARA is index 0, so the linear-axis choice is enabled only for it.
            cboRobotType.SelectedIndexChanged += (s, ev) =>
            {
                cboLinPos.Enabled = (cboRobotType.SelectedIndex == 0);
                updatePreview();
            };
            cboLinPos.SelectedIndexChanged += (s, ev) => updatePreview();
            // Called once after the handlers are attached, so the label is filled when the dialog
            // opens.
            updatePreview();

            // CellValueChanged fires once an edit is committed. Only the three origin columns
            // trigger a refresh, and RowIndex >= 0 skips header cells. A Maxi_axe edit, which
            // feeds r5, shows up only on the next refresh from any source.
            dgv.CellValueChanged += (s, ev) =>
            {
                if (ev.RowIndex >= 0 && (ev.ColumnIndex == dgv.Columns["Origine_Y"].Index || ev.ColumnIndex == dgv.Columns["Origine_X"].Index || ev.ColumnIndex == dgv.Columns["Origine_Z"].Index))
                {
                    updatePreview();
                }
            };

            // Docked to the bottom. The buttons inside sit at fixed x positions sized for the
            // 1150-pixel dialog width.
            Panel btnPnl = new Panel()
            {
                Dock = DockStyle.Bottom,
                Height = 54,
                Padding = new Padding(10),
                BackColor = Color.FromArgb(20, 25, 30)
            };

            Button btnWizard = new Button()
            {
                Text = "TIP",
                Size = new Size(130, 34),
                Location = new Point(12, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.Cyan,
                Font = new Font("Tahoma", 10f, FontStyle.Bold)
            };
            btnWizard.FlatAppearance.BorderColor = Color.FromArgb(46, 204, 113);
            btnWizard.Click += (s, ev) =>
            {
                // The wizard gets this grid itself and a callback that refreshes the summary, so
                // whatever the wizard puts into the rows is saved by the same Save button. The
                // editor form is passed as the wizard's owner.
                RobotWizardManager.ShowWizard(customEditorForm, dgv, (TeldanorWizardForm wizardRef) => updatePreview(), false);
            };

            Button btnTorque = new Button()
            {
                Text = "DYNAMIXEL Torque / PID",
                Size = new Size(215, 34),
                Location = new Point(154, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.Orange,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };
            btnTorque.FlatAppearance.BorderColor = Color.Orange;
            btnTorque.Click += (s, ev) =>
            {
                // The torque dialog's Save reloads the controller settings itself.
                OpenDynamixelTorqueConfigDialog(customEditorForm);
            };

            Button btnSave = new Button()
            {
                Text = "SAVE & APPLY",
                Size = new Size(160, 34),
                Location = new Point(795, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.FromArgb(46, 204, 113),
                Font = new Font("Tahoma", 10f, FontStyle.Bold)
            };
            btnSave.FlatAppearance.BorderColor = Color.FromArgb(46, 204, 113);
            // Each row is written under its Section name. Numeric cells are re-parsed rather than
            // written as typed, so text that does not parse is saved as 0. For example, "abc" in
            // PPR becomes "0". ci_IntSafe rounds to even, so a Type_axe of "1.5" is saved as 2.
            btnSave.Click += (s, ev) =>
            {
                foreach (DataGridViewRow row in dgv.Rows)
                {
                    string sec = row.Cells["Section"].Value.ToString();
                    IniHelper.SaveToIni(sec, "Nom", row.Cells["Nom"].Value.ToString(), iniPath);
                    IniHelper.SaveToIni(sec, "Fichier", row.Cells["Fichier"].Value.ToString(), iniPath);
                    IniHelper.SaveToIni(sec, "Type_axe", ci_IntSafe(row.Cells["Type_axe"].Value).ToString(), iniPath);
                    IniHelper.SaveToIni(sec, "Couleur", ci_IntSafe(row.Cells["Couleur"].Value).ToString(), iniPath);
                    IniHelper.SaveToIni(sec, "Mini_axe", ci_DoubleSafe(row.Cells["Mini_axe"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "Maxi_axe", ci_DoubleSafe(row.Cells["Maxi_axe"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "Origine_X", ci_DoubleSafe(row.Cells["Origine_X"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "Origine_Y", ci_DoubleSafe(row.Cells["Origine_Y"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "Origine_Z", ci_DoubleSafe(row.Cells["Origine_Z"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "Vecteur_X", ci_DoubleSafe(row.Cells["Vecteur_X"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "Vecteur_Y", ci_DoubleSafe(row.Cells["Vecteur_Y"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "Vecteur_Z", ci_DoubleSafe(row.Cells["Vecteur_Z"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "PPR", ci_DoubleSafe(row.Cells["PPR"].Value).ToString("0.##", ci), iniPath);
                    IniHelper.SaveToIni(sec, "GearRatio", ci_DoubleSafe(row.Cells["GearRatio"].Value).ToString("0.####", ci), iniPath);
                    IniHelper.SaveToIni(sec, "InvertDir", ci_IntSafe(row.Cells["InvertDir"].Value).ToString(), iniPath);
                }

                // The robot name is trimmed before it is stored. Type maps index 0 to 1 and index
                // 1 to 2. PositionLineaire is written even for an Articulated robot, as 1 for
                // index 1 and 3 otherwise.
                IniHelper.SaveToIni("Robot", "Nom", txtRobotName.Text.Trim(), iniPath);
                IniHelper.SaveToIni("Robot", "Type", (cboRobotType.SelectedIndex == 0 ? 1 : 2).ToString(), iniPath);
                IniHelper.SaveToIni("Robot", "PositionLineaire", (cboLinPos.SelectedIndex == 1 ? 1 : 3).ToString(), iniPath);

                // Each box falls back to its own default when it does not parse: 450, 620 and
                // 12.5. NumberStyles.Any also accepts group separators, so "1,000" is read as
                // 1000.
                double zMinVal, rMinVal, j5Val;
                if (!double.TryParse(txtZMin.Text.Trim(), NumberStyles.Any, ci, out zMinVal)) zMinVal = 450.0;
                if (!double.TryParse(txtRMin.Text.Trim(), NumberStyles.Any, ci, out rMinVal)) rMinVal = 620.0;
                if (!double.TryParse(txtJ5Sing.Text.Trim(), NumberStyles.Any, ci, out j5Val)) j5Val = 12.5;

                // The flags are written as 1 or 0, the numbers LoadSafetyConfig reads.
                IniHelper.SaveToIni("SafetyZone", "Enable", chkSafetyEnable.Checked ? "1" : "0", iniPath);
                IniHelper.SaveToIni("SafetyZone", "Z_Min", zMinVal.ToString("0.##", ci), iniPath);
                IniHelper.SaveToIni("SafetyZone", "R_Min", rMinVal.ToString("0.##", ci), iniPath);
                IniHelper.SaveToIni("SafetyZone", "SingularityJ5Deg", j5Val.ToString("0.##", ci), iniPath);
                IniHelper.SaveToIni("SafetyZone", "AutoAvoidSingularity", chkAutoSingularity.Checked ? "1" : "0", iniPath);
                IniHelper.SaveToIni("SafetyZone", "SCurve", chkSCurve.Checked ? "1" : "0", iniPath);

                // The fields are updated only after every write has been issued, so the open form
                // holds the saved values without reading the file again. The message tells the
                // user to reconnect the simulation for the new choices to be reloaded.
                _robotType = cboRobotType.SelectedIndex == 0 ? 1 : 2;
                _positionLineaire = cboLinPos.SelectedIndex == 1 ? 1 : 3;
                _safetyZoneEnabled = chkSafetyEnable.Checked;
                _safetyZMin = zMinVal;
                _safetyBaseRadiusMin = rMinVal;
                _singularityJ5Deg = j5Val;
                _autoAvoidSingularity = chkAutoSingularity.Checked;
                _useSCurveSmoothing = chkSCurve.Checked;

                CustomMessageBox.Show(
                    customEditorForm,
                    "Robot parameters saved successfully!\n\n" +
                    "Restart (Disconnect/Connect) the robot simulation to reload these choices.",
                    "Success",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                // Closing ends the ShowDialog call below, which then disposes the form.
                customEditorForm.Close();
            };

            Button btnClose = new Button()
            {
                Text = "CLOSE",
                Size = new Size(140, 34),
                Location = new Point(965, 10),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.FromArgb(231, 76, 60),
                Font = new Font("Tahoma", 10f, FontStyle.Bold)
            };
            btnClose.FlatAppearance.BorderColor = Color.FromArgb(231, 76, 60);
            // Closing without Save discards grid and header edits. The file and the form's fields
            // stay as they were.
            btnClose.Click += (s, ev) => { customEditorForm.Close(); };

            btnPnl.Controls.Add(btnWizard);
            btnPnl.Controls.Add(btnTorque);
            btnPnl.Controls.Add(btnSave);
            btnPnl.Controls.Add(btnClose);

            // Docking is laid out from the last added control back to the first. Adding the Fill
            // grid first means it is docked last and takes only the space the two panels leave.
            customEditorForm.Controls.Add(dgv);
            customEditorForm.Controls.Add(topPnl);
            customEditorForm.Controls.Add(btnPnl);

            // ShowDialog blocks until the editor closes. The handlers above capture these local
            // controls and the path for as long as the dialog is open, and the closed dialog is
            // disposed.
            customEditorForm.ShowDialog(this);
            customEditorForm.Dispose();
        }

        /// <summary>
        /// Returns at once when already licensed. Otherwise it shows the machine ID, a key box and
        /// three buttons, and each successful path closes the dialog.
        /// </summary>
        public void ShowLicenseActivationDialog()
        {
            if (LicenseManager.IsLicensed()) return;

            Form licForm = new Form()
            {
                Text = "Software Activation (Machine ID / USB Dongle)",
                Size = new Size(465, 275),
                StartPosition = FormStartPosition.CenterParent,
                BackColor = Color.FromArgb(30, 37, 43),
                ForeColor = Color.White,
                Font = new Font("Tahoma", 9.5f, FontStyle.Regular),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                MinimizeBox = false
            };

            // The Thai messages here and below are shown as written. Only the English titles are
            // used in captions.
            Label lblMsg1 = new Label()
            {
                Text = "กรุณาลงทะเบียนซอฟต์แวร์ หรือเสียบ USB Dongle เพื่อใช้งาน",
                Location = new Point(20, 18),
                AutoSize = true,
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 10f, FontStyle.Bold)
            };

            Label lblMsg2 = new Label()
            {
                Text = "Machine ID ของเครื่องนี้:",
                Location = new Point(20, 52),
                AutoSize = true,
                ForeColor = Color.LightGray
            };

            // Read-only, so the ID can be selected and copied but not edited. It is fetched once
            // when the dialog is built.
            TextBox txtMachineId = new TextBox()
            {
                Location = new Point(20, 75),
                Width = 405,
                ReadOnly = true,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.Cyan,
                Font = new Font("Consolas", 11f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center,
                Text = LicenseManager.GetMachineId()
            };

            Label lblMsg3 = new Label()
            {
                Text = "กรอก License Key ที่ได้รับ:",
                Location = new Point(20, 112),
                AutoSize = true,
                ForeColor = Color.LightGray
            };

            TextBox txtKeyInput = new TextBox()
            {
                Location = new Point(20, 135),
                Width = 405,
                BackColor = Color.FromArgb(15, 20, 25),
                ForeColor = Color.White,
                Font = new Font("Consolas", 11f, FontStyle.Bold),
                TextAlign = HorizontalAlignment.Center
            };

            Button btnCopyId = new Button()
            {
                Text = "Copy ID",
                Size = new Size(95, 38),
                Location = new Point(20, 178),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.Cyan,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };
            btnCopyId.FlatAppearance.BorderColor = Color.Cyan;
            btnCopyId.Click += (s, ev) =>
            {
                // Copies the displayed ID and confirms it with a message owned by the license
                // dialog.
                Clipboard.SetText(txtMachineId.Text);
                CustomMessageBox.Show(licForm, "คัดลอก Machine ID ไปยังคลิปบอร์ดแล้ว", "Copied", MessageBoxButtons.OK, MessageBoxIcon.Information);
            };

            Button btnUsbDongle = new Button()
            {
                Text = "USB Dongle",
                Size = new Size(140, 38),
                Location = new Point(125, 178),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.Yellow,
                Font = new Font("Tahoma", 9.5f, FontStyle.Bold)
            };
            btnUsbDongle.FlatAppearance.BorderColor = Color.Yellow;
            btnUsbDongle.Click += (s, ev) =>
            {
                // Licensing is checked again first, so a dongle plugged in after the dialog opened
                // is accepted without the registration prompt.
                if (LicenseManager.IsLicensed())
                {
                    CustomMessageBox.Show(licForm,
                        "ตรวจพบ USB Dongle ที่ถูกต้อง!\nปลดล็อกซอฟต์แวร์เรียบร้อยแล้วครับ",
                        "USB Dongle Verified",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    licForm.Close();
                }
                else
                {
                    // If the prompt returns false, the dialog stays open without any message, and
                    // the user can try another route.
                    if (LicenseManager.ShowUsbDongleRegistrationPrompt(licForm))
                    {
                        CustomMessageBox.Show(licForm,
                            "ลงทะเบียน USB Dongle สำเร็จเรียบร้อยแล้ว!",
                            "Success",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        licForm.Close();
                    }
                }
            };

            Button btnActivate = new Button()
            {
                Text = "ACTIVATE",
                Size = new Size(150, 38),
                Location = new Point(275, 178),
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = Color.FromArgb(46, 204, 113),
                Font = new Font("Tahoma", 10f, FontStyle.Bold)
            };
            btnActivate.FlatAppearance.BorderColor = Color.FromArgb(46, 204, 113);
            btnActivate.Click += (s, ev) =>
            {
                // The key is trimmed of surrounding spaces before validation. A failed key leaves
                // the dialog open so the user can try again.
                string k = txtKeyInput.Text.Trim();
                if (LicenseManager.ActivateLicense(k))
                {
                    CustomMessageBox.Show(licForm, "ลงทะเบียนซอฟต์แวร์สำเร็จเรียบร้อยแล้ว!\nขอบคุณที่สนับสนุนผลิตภัณฑ์ครับ", "Success", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    licForm.Close();
                }
                else
                {
                    CustomMessageBox.Show(licForm, "License Key ไม่ถูกต้อง หรือไม่พบ USB Dongle ที่ตรงกัน", "Activation Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            licForm.Controls.Add(lblMsg1);
            licForm.Controls.Add(lblMsg2);
            licForm.Controls.Add(txtMachineId);
            licForm.Controls.Add(lblMsg3);
            licForm.Controls.Add(txtKeyInput);
            licForm.Controls.Add(btnCopyId);
            licForm.Controls.Add(btnUsbDongle);
            licForm.Controls.Add(btnActivate);

            // Modal, with this form as owner. The method returns nothing whether activation
            // succeeded or the window was simply closed.
            licForm.ShowDialog(this);
        }

        /// <summary>
        /// A grid cell's value as a number in the invariant culture; empty or not a number gives 0.
        /// </summary>
        private static double ci_DoubleSafe(object value)
        {
            // A null value becomes an empty string, which fails to parse and leaves result at 0.
            // NumberStyles.Any treats ',' as a group separator in the invariant culture, so "1,5"
            // gives 15, not 1.5.
            double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out double result);
            return result;
        }

        /// <summary>
        /// Uses Math.Round's default round-half-to-even: 2.5 gives 2, 3.5 gives 4, and non-numeric
        /// text gives 0.
        /// </summary>
        private static int ci_IntSafe(object value)
        {
            return (int)Math.Round(ci_DoubleSafe(value));
        }

        /// <summary>
        /// The components container is disposed only on an explicit dispose, not from a finalizer.
        /// The base Form cleanup runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
