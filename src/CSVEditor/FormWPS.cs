/*
 * Runs a table of command-to-program rows against an external controller and lets the user edit
 * that table as a CSV file. The table lives in CSV.CSVDT with columns Ln, CMDinput, GO_Ln and
 * NC_FILE. It is bound to dgvRecord and edited through the three input boxes and the ADD, EDIT,
 * Insert and DELE buttons. Once START is pressed, a 150 ms timer reads a PLC register through the
 * main form, ProcessExternalCommand finds the first row whose CMDinput matches, and ExecuteWspRow
 * starts that row's NC file on the main form. The busy flag set there stays up until
 * OnSpindleZeroReceived runs, which either follows the row's GO_Ln to another row or frees the
 * poll for the next command.
 */
using System;
using System.Drawing;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Linq;
using CSVEditor.CSVEditorFunctions;
using ROBOTARM6DOF;

namespace CSVEditor
{
    public partial class FormWPS : Form
    {
        /// <summary>
        /// Main form that owns the PLC link and runs NC files; most execution calls below go
        /// through it.
        /// </summary>
        private Form6AXIS _mainForm;
        /// <summary>
        /// Holds the CSVDT table that the grid shows and that ReadFile and WriteFile load and save.
        /// </summary>
        private CSVEditorFunctions.CSVEditor CSV = new CSVEditorFunctions.CSVEditor();
        private System.Windows.Forms.Timer _fx3uPollTimer;
        
        // ตัวแปรสถานะการทำงาน
        private bool _isWspActive = false;      
        /// <summary>
        /// True from the moment a row starts until OnSpindleZeroReceived or a stop clears it; while
        /// set, the poll ignores new commands, so only one row runs at a time.
        /// </summary>
        private bool _isBusyRunningFile = false; 
        /// <summary>
        /// Table index of the row now running, -1 when none; OnSpindleZeroReceived reads this row's
        /// GO_Ln to decide what runs next.
        /// </summary>
        private int _currentRunningRowIndex = -1;
        /// <summary>
        /// Last command value that started a row. A register that keeps holding the same value
        /// triggers only once; the value must drop to blank or "0", which clears this, before the
        /// same command fires again.
        /// </summary>
        private string _lastConsumedFx3uCmd = string.Empty;
        /// <summary>
        /// Set when the running row was reached through a GO_Ln jump rather than an external
        /// command; cleared whenever the chain ends.
        /// </summary>
        private bool _isJumpingFromGoLn = false; 

        /// <summary>
        /// Both the internal flag set by START and the checkRUN box must be on; clearing either one
        /// halts polling and command handling.
        /// </summary>
        public bool IsWspRunning => _isWspActive && checkRUN.Checked;
        public bool IsBusyRunningFile => _isBusyRunningFile;

        /// <summary>
        /// InitializeComponent must run first so the controls exist; a blank four-column table is
        /// then bound, the theme applied, and polling started last.
        /// </summary>
        public FormWPS(Form6AXIS mainForm)
        {
            InitializeComponent();
            _mainForm = mainForm;
            
            // The edit buttons get their click handlers here, as the designer attaches none to
            // them.
            this.OnAddLine.Click += OnAddLineClicked;
            this.OnEditLine.Click += OnEditLineClicked;
            this.OnInsertLine.Click += OnInsertLineClicked;
            this.OnDelLine.Click += OnDelLineClicked;
            this.Select_File.Click += Select_FileClicked;
            // The designer already subscribes this handler; removing it before adding it back
            // leaves exactly one subscription, so a double click copies the row once.
            this.dgvRecord.CellDoubleClick -= this.dgvRecord_CellDoubleClick;
            this.dgvRecord.CellDoubleClick += new DataGridViewCellEventHandler(this.dgvRecord_CellDoubleClick);
            
            InitializeEmptyTable();
            ApplyModernDarkTheme();
            InitFx3uWspPolling();
        }

        #region Context & UI Helpers
        /// <summary>
        /// Each input box is looked up by name and then by position; order 0, 1, 2 matches the
        /// left-to-right layout of CMDinput, GO_Ln and NC_FILE at Left 6, 96 and 190.
        /// </summary>
        private TextBox TxtCmdInput => GetInputBox(0, "CMDinput", "CMD1");
        private TextBox TxtGoLn => GetInputBox(1, "GO_Ln", "CMD2");
        private TextBox TxtNcFile => GetInputBox(2, "NC_FILE", "SD_FILE");

        /// <summary>
        /// Tries every name with a recursive Find, then falls back to the TextBoxes inside
        /// groupRadioButton sorted by Left. If both fail it returns a new detached TextBox, so
        /// reads give an empty string and writes go nowhere instead of throwing.
        /// </summary>
        private TextBox GetInputBox(int orderIndex, params string[] possibleNames)
        {
            foreach (var name in possibleNames)
            {
                var ctrls = this.Controls.Find(name, true);
                if (ctrls.Length > 0 && ctrls[0] is TextBox tb) return tb;
            }

            if (groupRadioButton != null)
            {
                var txtBoxes = groupRadioButton.Controls.OfType<TextBox>().OrderBy(t => t.Left).ToList();
                if (orderIndex >= 0 && orderIndex < txtBoxes.Count)
                    return txtBoxes[orderIndex];
            }
            return new TextBox();
        }

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so the tick handler can touch the grid and
        /// the shared flags without locking.
        /// </summary>
        private void InitFx3uWspPolling()
        {
            _fx3uPollTimer = new System.Windows.Forms.Timer();
            _fx3uPollTimer.Interval = 150; 
            _fx3uPollTimer.Tick += Fx3uPollTimer_Tick;
            _fx3uPollTimer.Start();
        }

        private void Fx3uPollTimer_Tick(object sender, EventArgs e)
        {
            if (_mainForm == null) return;
            
            // 🚨 เช็กก่อนว่ายังเสียบสายระบบอยู่หรือเปล่า ถ้าหลุดให้เงียบการทำงานทันที (หน่วงเวลาจากการตัดสาย)
            if (!Form6AXIS.IsPlcConnected()) return;
            // Skipped while a row is running, so a command that arrives mid-program is not queued;
            // it is only read on a later tick after the busy flag clears.
            if (!IsWspRunning || _isBusyRunningFile) return;

            // Register 0 is read as text, and this text is what the CMDinput cells are compared
            // with.
            string fx3uCmd = _mainForm.ReadPlcRegisterToCmdPhone(0);
            // A blank or "0" reading means no command, and clearing the last consumed value
            // re-arms it. Example: readings S1, S1, 0, S1 start the S1 row twice, on the first and
            // fourth ticks.
            if (string.IsNullOrWhiteSpace(fx3uCmd) || fx3uCmd == "0")
            {
                _lastConsumedFx3uCmd = string.Empty;
                return;
            }

            ProcessExternalCommand(fx3uCmd);
        }

        /// <summary>
        /// Sets the form's colours and font, then walks every child control to style it.
        /// </summary>
        private void ApplyModernDarkTheme()
        {
            this.BackColor = Color.FromArgb(30, 37, 43);
            this.ForeColor = Color.White;
            this.Font = new System.Drawing.Font("Segoe UI", 9.5F, System.Drawing.FontStyle.Regular);

            ThemeControls(this);
        }

        /// <summary>
        /// Recurses into containers before checking the container's own type, so controls nested in
        /// group boxes are styled too. Buttons get a colour from their upper-cased text: DELE red,
        /// ADD or INSERT green, EDIT yellow, GOTO blue, anything else grey with a smaller font.
        /// </summary>
        private void ThemeControls(Control parent)
        {
            foreach (Control ctrl in parent.Controls)
            {
                if (ctrl.HasChildren)
                {
                    ThemeControls(ctrl);
                }

                if (ctrl is TextBox || ctrl is ListBox || ctrl is ComboBox || ctrl is RichTextBox)
                {
                    ctrl.BackColor = Color.FromArgb(15, 20, 25);
                    ctrl.ForeColor = Color.LightGray;
                    ctrl.Font = new System.Drawing.Font("Consolas", 10.5F, System.Drawing.FontStyle.Regular);
                    if (ctrl is TextBox tb) tb.BorderStyle = BorderStyle.FixedSingle;
                }
                else if (ctrl is DataGridView dgv)
                {
                    dgv.EnableHeadersVisualStyles = false;
                    dgv.BackgroundColor = Color.FromArgb(30, 37, 43);
                    dgv.GridColor = Color.FromArgb(60, 70, 80);
                    dgv.DefaultCellStyle.BackColor = Color.FromArgb(20, 25, 30);
                    dgv.DefaultCellStyle.ForeColor = Color.White;
                    dgv.DefaultCellStyle.SelectionBackColor = Color.FromArgb(52, 152, 219);
                    dgv.DefaultCellStyle.SelectionForeColor = Color.White;
                    dgv.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(45, 53, 63);
                    dgv.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
                    dgv.ColumnHeadersDefaultCellStyle.Font = new System.Drawing.Font("Segoe UI", 9.5F, System.Drawing.FontStyle.Bold);
                    dgv.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
                    dgv.RowHeadersDefaultCellStyle.BackColor = Color.FromArgb(45, 53, 63);
                    dgv.RowHeadersDefaultCellStyle.ForeColor = Color.White;
                    dgv.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
                    dgv.BorderStyle = BorderStyle.None;
                }
                else if (ctrl is Button btn)
                {
                    // The start and stop buttons keep the image backgrounds and flat style set in
                    // the designer.
                    if (btn == btnSTRAT || btn == STOP_RUN)
                    {
                        continue;
                    }

                    // Upper-casing turns "Insert" into "INSERT" so the case-sensitive checks below
                    // match; btnText is captured for the hover handlers.
                    btn.Text = btn.Text.ToUpper();
                    string btnText = btn.Text;
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.BackColor = Color.FromArgb(40, 48, 58);
                    btn.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Bold);
                    btn.Cursor = Cursors.Hand;
                    btn.FlatAppearance.BorderSize = 2;

                    if (btnText.Contains("DELE"))
                    {
                        btn.FlatAppearance.BorderColor = Color.FromArgb(231, 76, 60);
                        btn.ForeColor = Color.FromArgb(231, 76, 60);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(231, 76, 60);
                        btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(192, 57, 43);
                    }
                    else if (btnText.Contains("ADD") || btnText.Contains("INSERT"))
                    {
                        btn.FlatAppearance.BorderColor = Color.FromArgb(46, 204, 113);
                        btn.ForeColor = Color.FromArgb(46, 204, 113);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(46, 204, 113);
                        btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(39, 174, 96);
                    }
                    else if (btnText.Contains("EDIT"))
                    {
                        btn.FlatAppearance.BorderColor = Color.FromArgb(241, 196, 15);
                        btn.ForeColor = Color.FromArgb(241, 196, 15);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(241, 196, 15);
                        btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(243, 156, 18);
                    }
                    else if (btnText.Contains("GOTO"))
                    {
                        btn.FlatAppearance.BorderColor = Color.FromArgb(52, 152, 219);
                        btn.ForeColor = Color.FromArgb(52, 152, 219);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(52, 152, 219);
                        btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 128, 185);
                    }
                    else
                    {
                        btn.Font = new System.Drawing.Font("Segoe UI", 9.5F, System.Drawing.FontStyle.Bold);
                        btn.FlatAppearance.BorderColor = Color.FromArgb(149, 165, 166);
                        btn.ForeColor = Color.FromArgb(236, 240, 241);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(149, 165, 166);
                        btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(127, 140, 141);
                    }

                    // Hover turns the text white; leaving repeats the same text rules to restore
                    // the colour chosen above.
                    btn.MouseEnter += (s, e) => { btn.ForeColor = Color.White; };
                    btn.MouseLeave += (s, e) => {
                        if (btnText.Contains("DELE")) btn.ForeColor = Color.FromArgb(231, 76, 60);
                        else if (btnText.Contains("ADD") || btnText.Contains("INSERT")) btn.ForeColor = Color.FromArgb(46, 204, 113);
                        else if (btnText.Contains("EDIT")) btn.ForeColor = Color.FromArgb(241, 196, 15);
                        else if (btnText.Contains("GOTO")) btn.ForeColor = Color.FromArgb(52, 152, 219);
                        else btn.ForeColor = Color.FromArgb(236, 240, 241);
                    };
                }
                else if (ctrl is Label lbl)
                {
                    lbl.ForeColor = Color.LightGray;
                }
                else if (ctrl is StatusStrip ss)
                {
                    ss.BackColor = Color.FromArgb(20, 25, 30);
                    ss.ForeColor = Color.LightGray;
                }
            }
        }
        #endregion

        #region Data Grid & File Management
        /// <summary>
        /// Builds a table only when none with columns exists, so a table already held by CSV is
        /// kept.
        /// </summary>
        private void InitializeEmptyTable()
        {
            if (CSV.CSVDT == null || CSV.CSVDT.Columns.Count == 0)
            {
                CSV.CSVDT = new DataTable();
                CSV.CSVDT.Columns.Add("Ln", typeof(int));
                CSV.CSVDT.Columns.Add("CMDinput", typeof(string));
                CSV.CSVDT.Columns.Add("GO_Ln", typeof(string));
                CSV.CSVDT.Columns.Add("NC_FILE", typeof(string));
                dgvRecord.DataSource = CSV.CSVDT;
                FormatDataGridView();
            }
        }

        /// <summary>
        /// Rewrites Ln as 1..n in table order after an insert or delete. GO_Ln values are not
        /// renumbered, so a jump to Ln 5 afterwards points at whatever row now carries Ln 5.
        /// </summary>
        private void RefreshLineNumbers()
        {
            if (CSV.CSVDT == null) return;
            for (int i = 0; i < CSV.CSVDT.Rows.Count; i++)
            {
                CSV.CSVDT.Rows[i][0] = i + 1;
            }
            dgvRecord.Refresh();
        }

        private void OnAddLineClicked(object sender, EventArgs e)
        {
            if (CSV.CSVDT == null) return;
            // Appending needs no renumbering because the new row is last: with 4 rows it gets Ln
            // 5.
            int nextLn = CSV.CSVDT.Rows.Count + 1;
            DataRow row = CSV.CSVDT.NewRow();
            row[0] = nextLn;
            row[1] = TxtCmdInput.Text.Trim();
            row[2] = TxtGoLn.Text.Trim();
            row[3] = TxtNcFile.Text.Trim();
            CSV.CSVDT.Rows.Add(row);
            // Scrolls so the new last row is visible.
            if (dgvRecord.RowCount > 0) dgvRecord.FirstDisplayedScrollingRowIndex = dgvRecord.RowCount - 1;
        }

        private void OnEditLineClicked(object sender, EventArgs e)
        {
            if (dgvRecord.SelectedRows.Count > 0)
            {
                // The grid row index is used directly as the table index; this holds because
                // FormatDataGridView makes every column unsortable, so the grid keeps table order.
                int idx = dgvRecord.SelectedRows[0].Index;
                DataRow row = CSV.CSVDT.Rows[idx];
                row[1] = TxtCmdInput.Text.Trim();
                row[2] = TxtGoLn.Text.Trim();
                row[3] = TxtNcFile.Text.Trim();
            }
            else
            {
                MessageBox.Show("Please select a full row to edit.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void OnInsertLineClicked(object sender, EventArgs e)
        {
            if (dgvRecord.SelectedRows.Count > 0)
            {
                // Inserts above the selected row with Ln left empty; RefreshLineNumbers fills it
                // and shifts the rows below. Example: inserting at row 2 of 3 gives the new row Ln
                // 2 and moves old Ln 2 and 3 to 3 and 4.
                int idx = dgvRecord.SelectedRows[0].Index;
                DataRow row = CSV.CSVDT.NewRow();
                row[1] = TxtCmdInput.Text.Trim();
                row[2] = TxtGoLn.Text.Trim();
                row[3] = TxtNcFile.Text.Trim();
                CSV.CSVDT.Rows.InsertAt(row, idx);
                RefreshLineNumbers();
            }
            else
            {
                MessageBox.Show("Please select a position to insert.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void OnDelLineClicked(object sender, EventArgs e)
        {
            if (dgvRecord.SelectedRows.Count > 0)
            {
                int idx = dgvRecord.SelectedRows[0].Index;
                // Deleting renumbers the rest: removing Ln 2 of 4 leaves Ln 1, 2 and 3.
                CSV.CSVDT.Rows.RemoveAt(idx);
                RefreshLineNumbers();
            }
            else
            {
                MessageBox.Show("Please select a line to delete.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void Select_FileClicked(object sender, EventArgs e)
        {
            // Creates the CodeRobot folder beside the executable if it is missing, so the dialog
            // can open there.
            string codeRobotDir = Path.Combine(Application.StartupPath, "CodeRobot");
            if (!Directory.Exists(codeRobotDir)) Directory.CreateDirectory(codeRobotDir);

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "Select Robot Program File";
                ofd.InitialDirectory = codeRobotDir;
                ofd.Filter = "NC Files (*.nc;*.txt)|*.nc;*.txt|All files (*.*)|*.*";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    // Only the file name, without its folder, goes into NC_FILE; this is the name
                    // handed to the main form when the row runs.
                    TxtNcFile.Text = Path.GetFileName(ofd.FileName);
                }
            }
        }

        private void dgvRecord_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks give RowIndex -1 and are ignored; the count check keeps the index
            // inside the table.
            if (e.RowIndex >= 0 && CSV.CSVDT != null && e.RowIndex < CSV.CSVDT.Rows.Count)
            {
                try
                {
                    DataRow selectedRow = CSV.CSVDT.Rows[e.RowIndex];
                    // Copies the row into the three input boxes so EDIT or Insert can reuse it; an
                    // empty cell gives an empty box.
                    TxtCmdInput.Text = selectedRow[1]?.ToString().Trim();
                    TxtGoLn.Text = selectedRow[2]?.ToString().Trim();
                    TxtNcFile.Text = selectedRow[3]?.ToString().Trim();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("ไม่สามารถส่งข้อมูลได้: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void BtnNewFile_Click(object sender, EventArgs e)
        {
            // New files start in the WSPCSV folder, created beside the executable if missing.
            string csvFolder = Path.Combine(Application.StartupPath, "WSPCSV");
            if (!Directory.Exists(csvFolder)) Directory.CreateDirectory(csvFolder);

            using (SaveFileDialog sfd = new SaveFileDialog
            {
                Title = "Create New CSV File",
                Filter = "CSV files (*.csv)|*.csv",
                InitialDirectory = csvFolder,
                FileName = "NewWSP.csv",
                DefaultExt = "csv"
            })
            {
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    string newFilePath = sfd.FileName;
                    try
                    {
                        // The file gets only the header line and is then loaded back through
                        // ReadFile, so the table comes from the same reader used for opened files.
                        string header = "Ln,CMDinput,GO_Ln,NC_FILE" + Environment.NewLine;
                        File.WriteAllText(newFilePath, header);
                        TSSLFileStatus.Text = "Loading...";
                        CSV.ReadFile(newFilePath);
                        // Rebinding regenerates the grid columns, so FormatDataGridView has to run
                        // afterwards to restore headers, widths and the unsortable mode.
                        dgvRecord.DataSource = CSV.CSVDT;
                        TSSLFileStatus.Text = "Current File - " + newFilePath;
                        statusStrip1.Text = TSSLFileStatus.Text;
                        if (FILE_NAME != null) FILE_NAME.Text = newFilePath;
                        // Save and Save As are enabled only once a file has been created or
                        // opened.
                        btnSave.Enabled = true;
                        btnSaveAs.Enabled = true;
                        FormatDataGridView();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("ไม่สามารถสร้างไฟล์ได้:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void BtnOpen_Click(object sender, EventArgs e)
        {
            string csvFolder = Path.Combine(Application.StartupPath, "WSPCSV");
            if (!Directory.Exists(csvFolder)) Directory.CreateDirectory(csvFolder);

            using (OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Select a CSV File",
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                InitialDirectory = csvFolder
            })
            {
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    TSSLFileStatus.Text = "Loading...";
                    // The grid is rebound to CSV.CSVDT after ReadFile and then formatted, as for a
                    // new file.
                    CSV.ReadFile(openFileDialog.FileName);
                    dgvRecord.DataSource = CSV.CSVDT;
                    TSSLFileStatus.Text = "Current File - " + openFileDialog.FileName;
                    statusStrip1.Text = TSSLFileStatus.Text;
                    if (FILE_NAME != null) FILE_NAME.Text = openFileDialog.FileName;
                    btnSave.Enabled = true;
                    btnSaveAs.Enabled = true;
                    FormatDataGridView();
                }
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // Uses the WriteFile overload without a path; the quotation flag comes from
            // chkAddQuotationMarks, which the designer hides inside the hidden groupBox1.
            CSV.WriteFile(chkAddQuotationMarks.Checked);
        }

        private void BtnSaveAs_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title = "Select a Save Location",
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*"
            })
            {
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    TSSLFileStatus.Text = "Saving...";
                    // Writes to the chosen path; the status label shows it, but FILE_NAME keeps
                    // the earlier path.
                    CSV.WriteFile(saveFileDialog.FileName, chkAddQuotationMarks.Checked);
                    TSSLFileStatus.Text = "Current File - " + saveFileDialog.FileName;
                }
            }
        }

        private void FormatDataGridView()
        {
            // A table with fewer than four columns is left unformatted, since the index-based
            // settings below need columns 0 to 3.
            if (dgvRecord.Columns.Count < 4) return;
            // Full-row selection is what EDIT, Insert and DELE rely on, as they read SelectedRows;
            // turning off user-added rows keeps grid and table row counts equal.
            dgvRecord.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvRecord.AllowUserToAddRows = false;
            dgvRecord.RowHeadersVisible = false;

            dgvRecord.Columns[0].HeaderText = "Ln";
            dgvRecord.Columns[1].HeaderText = "CMDinput";
            dgvRecord.Columns[2].HeaderText = "GO_Ln";
            dgvRecord.Columns[3].HeaderText = "NC_FILE";

            foreach (DataGridViewColumn col in dgvRecord.Columns)
            {
                // Unsortable columns keep grid row indexes equal to table indexes, which the row
                // buttons and the execution code assume.
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
                col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                col.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            }

            dgvRecord.Columns[0].Width = 40;
            dgvRecord.Columns[1].Width = 100;
            dgvRecord.Columns[2].Width = 100;
            // The NC_FILE column takes the remaining width and is left-aligned so long names stay
            // readable.
            dgvRecord.Columns[3].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            dgvRecord.Columns[3].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
        }
        #endregion

        #region Execution Controller

        /// <summary>
        /// Needs a license and a non-empty table. It resets all run state, has the main form check
        /// its phone box, swaps the edit panel for the run panel and ticks checkRUN, which together
        /// make IsWspRunning true.
        /// </summary>
        private void btnSTRAT_Click(object sender, EventArgs e)
        {
            if (!ROBOTARM6DOF.LicenseManager.IsLicensed())
            {
                _mainForm.ShowLicenseActivationDialog();  
                return; 
            }
            
            if (CSV.CSVDT == null || CSV.CSVDT.Rows.Count == 0)
            {
                MessageBox.Show("กรุณาโหลดหรือเพิ่มรายการในตารางก่อนกด START WSP", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            _isWspActive = true;
            _isBusyRunningFile = false;
            _currentRunningRowIndex = -1;
            _lastConsumedFx3uCmd = string.Empty; 
            _mainForm.CheckPhone_Checked_true();
            
            groupRadioButton.Visible = false;
            pictureRUN.Visible = true;
            picRUNNING.Visible = true;
            btnSTRAT.Visible = false;
            checkRUN.Checked = true;
            TSSLFileStatus.Text = "WSP Status: WAITING FOR EXTERNAL COMMAND...";

            if (_mainForm != null)
            {
                // A command already present when START is pressed is acted on at once instead of
                // waiting for the next timer tick.
                string phoneCmd = _mainForm.GetCurrentPhoneCommandText();
                if (!string.IsNullOrWhiteSpace(phoneCmd) && phoneCmd != "0")
                {
                    ProcessExternalCommand(phoneCmd);
                }
            }
        }

        private void STOP_RUN_Click(object sender, EventArgs e)
        {
            // The main form's emergency stop runs first, then this form's run state is reset, then
            // the main form is told to stop WSP execution.
            _mainForm.Emergency_STOP(); 
            StopWspProgram();

            if (_mainForm != null)
            {
                _mainForm.StopWspExecution();
            }
        }

        /// <summary>
        /// Public so the main form can end a run as well. Clearing every run flag means a pending
        /// OnSpindleZeroReceived returns after its delay and no GO_Ln jump follows.
        /// </summary>
        public void StopWspProgram()
        {
            _isWspActive = false;
            _isBusyRunningFile = false;
            _currentRunningRowIndex = -1;
            _lastConsumedFx3uCmd = string.Empty;
            
            // 🚨 ให้คืนค่าความเป็นอิสระให้กับตัว Checkbox โดยปลดล็อก
            _mainForm.CheckPhone_Checked_false();
            
            pictureRUN.Visible = false;
            groupRadioButton.Visible = true;
            picRUNNING.Visible = false;
            btnSTRAT.Visible = true;
            checkRUN.Checked = false;
            TSSLFileStatus.Text = "WSP Status: STOPPED";
        }

        /// <summary>
        /// Entry point for both the poll timer and START.
        /// </summary>
        public void ProcessExternalCommand(string externalCmd)
        {
            if (!IsWspRunning) return; 

            string cleanInput = (externalCmd ?? string.Empty).Trim();

            // Blank or "0" means no command; it re-arms the last value only when no row is
            // running.
            if (string.IsNullOrEmpty(cleanInput) || cleanInput == "0")
            {
                if (!_isBusyRunningFile) _lastConsumedFx3uCmd = string.Empty;
                return;
            }

            if (_isBusyRunningFile) return;

            if (CSV.CSVDT == null || CSV.CSVDT.Rows.Count == 0) return;
            // The value that started the previous row is ignored until a blank or "0" clears it.
            if (string.Equals(cleanInput, _lastConsumedFx3uCmd, StringComparison.OrdinalIgnoreCase)) return;

            // Matching trims and ignores case, and the first matching row wins: input "s1" starts
            // the first row whose CMDinput is "S1". Input with no match is dropped without
            // changing any state.
            for (int i = 0; i < CSV.CSVDT.Rows.Count; i++)
            {
                string cmdInInput = CSV.CSVDT.Rows[i][1]?.ToString().Trim() ?? string.Empty;
                if (string.Equals(cmdInInput, cleanInput, StringComparison.OrdinalIgnoreCase))
                {
                    _lastConsumedFx3uCmd = cleanInput; 
                    ExecuteWspRow(i, false);
                    return;
                }
            }
        }

        /// <summary>
        /// async void, so callers do not wait and get control back at the first await. Busy is
        /// cleared here only when the row has no NC file; otherwise it stays set after the file
        /// finishes, until OnSpindleZeroReceived or a stop clears it.
        /// </summary>
        private async void ExecuteWspRow(int rowIndex, bool isGoLnJump = false)
        {
            if (!IsWspRunning || CSV.CSVDT == null) return;
            if (rowIndex < 0 || rowIndex >= CSV.CSVDT.Rows.Count) return;

            _isBusyRunningFile = true;
            _isJumpingFromGoLn = isGoLnJump; 

            _currentRunningRowIndex = rowIndex;
            dgvRecord.ClearSelection();
            // The bounds check guards against the grid holding fewer rows than the table.
            if (rowIndex < dgvRecord.Rows.Count)
            {
                dgvRecord.Rows[rowIndex].Selected = true;
                dgvRecord.FirstDisplayedScrollingRowIndex = rowIndex;
            }

            DataRow row = CSV.CSVDT.Rows[rowIndex];
            string lnStr = row[0]?.ToString().Trim() ?? (rowIndex + 1).ToString();
            string ncFileName = row[3]?.ToString().Trim() ?? string.Empty;

            // A row without NC_FILE shows a warning and frees the poll; _lastConsumedFx3uCmd is
            // left as it is, so the same held command does not retry the row.
            if (string.IsNullOrEmpty(ncFileName)) 
            {
                MessageBox.Show("บรรทัดที่ " + lnStr + " ไม่มีชื่อไฟล์ NC_FILE", "WSP Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _isBusyRunningFile = false;
                _isJumpingFromGoLn = false;
                return;
            }

            TSSLFileStatus.Text = isGoLnJump 
                ? $"WSP Jump GO_Ln -> Ln {lnStr}: {ncFileName}" 
                : $"WSP Running Ln {lnStr}: {ncFileName}";
            
            if (_mainForm != null)
            {
                // Writes 2 through WriteSpindleToPlcRegister before the file starts; the end of
                // the run is handled later through OnSpindleZeroReceived.
                _mainForm.WriteSpindleToPlcRegister(2);
                await _mainForm.ExecuteNcFileFromWSPAsync(ncFileName);
            }
        }

        /// <summary>
        /// Re-entry guard for OnSpindleZeroReceived, which can be called again while it is waiting.
        /// </summary>
        private bool _isHandlingSpindleZero = false;

        /// <summary>
        /// Handles the end of a running row. After a 250 ms wait it re-checks that a run is still
        /// active, then reads the finished row's GO_Ln: empty, "0" or "S0" ends the chain,
        /// otherwise its digits name the next Ln. Example: Ln 1 has GO_Ln "S3", so after Ln 1
        /// finishes the row with Ln 3 runs as a jump; if Ln 3's GO_Ln is "0" the form goes back to
        /// waiting.
        /// </summary>
        public async void OnSpindleZeroReceived()
        {
            if (_isHandlingSpindleZero || !IsWspRunning || !_isBusyRunningFile) return;
            _isHandlingSpindleZero = true;

            try
            {
                await Task.Delay(250);
                // A stop may have run during the delay, and then there is nothing to continue.
                if (!IsWspRunning || !_isBusyRunningFile) return;

                // The table can be edited while a program runs, so the stored index is checked
                // against the current row count. A row that is gone ends the chain and frees the
                // poll for the next command.
                if (CSV.CSVDT == null || _currentRunningRowIndex < 0 || _currentRunningRowIndex >= CSV.CSVDT.Rows.Count)
                {
                    _isBusyRunningFile = false;
                    _isJumpingFromGoLn = false;
                    _currentRunningRowIndex = -1;
                    return;
                }

                DataRow finishedRow = CSV.CSVDT.Rows[_currentRunningRowIndex];
                string goLnText = finishedRow[2]?.ToString().Trim() ?? "0";

                // The chain ends normally here: busy clears but the consumed command is kept, so a
                // held command does not restart the program; only a lost PLC link re-arms it.
                if (string.IsNullOrEmpty(goLnText) || goLnText.Equals("0", StringComparison.OrdinalIgnoreCase) || goLnText.Equals("S0", StringComparison.OrdinalIgnoreCase))
                {
                    _isBusyRunningFile = false;
                    _isJumpingFromGoLn = false;
                    _currentRunningRowIndex = -1;
                    
                    // 🚨 เฝ้าระวัง: ถ้าระบบหลุดจริง ต้องเคลียร์ค่าทิ้ง ห้ามปล่อยคั่งคั่งค้าง
                    if (!Form6AXIS.IsPlcConnected()) _lastConsumedFx3uCmd = string.Empty;
                    
                    TSSLFileStatus.Text = "WSP Status: WAITING FOR EXTERNAL COMMAND...";
                    return;
                }

                // Every non-digit is dropped: "S12" gives 12 and "L1-2" also gives 12, while text
                // with no digits fails the parse and ends the chain.
                string digitsOnly = new string(goLnText.Where(char.IsDigit).ToArray());
                if (int.TryParse(digitsOnly, out int targetLineNumber))
                {
                    // Values such as "S00" parse to 0 and end the chain, re-arming the command.
                    if (targetLineNumber <= 0)
                    {
                        _isBusyRunningFile = false;
                        _isJumpingFromGoLn = false;
                        _lastConsumedFx3uCmd = string.Empty;
                        return;
                    }

                    int targetRowIndex = -1;
                    // Looks first for a row whose Ln cell equals the target, so the jump follows
                    // the stored numbers.
                    for (int i = 0; i < CSV.CSVDT.Rows.Count; i++)
                    {
                        if (int.TryParse(CSV.CSVDT.Rows[i][0]?.ToString(), out int rowLn) && rowLn == targetLineNumber)
                        {
                            targetRowIndex = i;
                            break;
                        }
                    }

                    // If no Ln matches, the target is read as a 1-based position: target 3 in a
                    // table of 5 rows picks index 2.
                    if (targetRowIndex == -1 && targetLineNumber <= CSV.CSVDT.Rows.Count)
                    {
                        targetRowIndex = targetLineNumber - 1;
                    }

                    if (targetRowIndex >= 0 && targetRowIndex < CSV.CSVDT.Rows.Count)
                    {
                        // Runs the next row as a jump; busy stays set throughout, so the poll
                        // cannot start another command between the two rows.
                        ExecuteWspRow(targetRowIndex, true);
                    }
                    else
                    {
                        // A target beyond both the Ln values and the row count shows a warning and
                        // frees the poll with the command re-armed.
                        MessageBox.Show($"ไม่พบหมายเลขบรรทัด GO_Ln = {targetLineNumber}", "WSP Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        _isBusyRunningFile = false;
                        _isJumpingFromGoLn = false;
                        _lastConsumedFx3uCmd = string.Empty;
                    }
                }
                else
                {
                    // A GO_Ln with no digits also frees the poll and re-arms the command.
                    _isBusyRunningFile = false;
                    _isJumpingFromGoLn = false;
                    _lastConsumedFx3uCmd = string.Empty;
                }
            }
            finally
            {
                // Cleared once this call is done, including after it starts the next row, so the
                // signal that ends that row is handled too.
                _isHandlingSpindleZero = false;
            }
        }
        #endregion
    }
}
