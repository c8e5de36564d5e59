/*
 * Keeps an editable list of contour points in a DataTable bound straight to a grid, with Ln
 * renumbered to match each row's position. Rows come from the CMD box and six pose boxes (Add,
 * Insert, Edit), from the main form's TPos boxes (Record) or from AutoAddLineFromPhone.
 * Double-clicking a row copies it back into the boxes. The table starts with an int Ln column, but
 * once a file is opened every column comes from CSVEditor.ReadFile as string. Files go through the
 * CSVEditor instance, by default in a ContourFILE folder beside the executable.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using ROBOTARM6DOF;

namespace CSVEditor
{
    /// <summary>
    /// Contour record editor: builds the contour CSV (Ln,CMD,X,Y,Z,A,B,C) that GEN GCODE reads,
    /// from the main form's tool pose, from typed values or from the phone. Columns A, B, C hold
    /// the orientation in the main form's TPos4, TPos5, TPos6 order, which is tool C, B, A;
    /// FormGenGCode swaps them back when it converts a row.
    /// </summary>
    public class FormRecord : Form
    {
        private Form6AXIS _mainForm;
        /// <summary>
        /// Owns the table the grid shows; LoadFile replaces that table, and ShowTable must then
        /// rebind the grid to it.
        /// </summary>
        private CSVEditorFunctions.CSVEditor CSV = new CSVEditorFunctions.CSVEditor();
        // Null until New, Open or Save As names a file; Save then asks for one.
        private string _currentFile;

        private DataGridView dgvRecord;
        private ComboBox CMD;
        /// <summary>
        /// Index i matches PoseColumns[i] and table column i + 2, since Ln and CMD come first.
        /// </summary>
        private TextBox[] _poseBoxes = new TextBox[6];
        private ToolStripStatusLabel TSSLFileStatus;

        private static readonly string[] PoseColumns = { "X", "Y", "Z", "A", "B", "C" };
        private static readonly Color Green = Color.FromArgb(46, 204, 113);
        private static readonly Color Yellow = Color.FromArgb(241, 196, 15);
        private static readonly Color Red = Color.FromArgb(231, 76, 60);
        private static readonly Color Blue = Color.FromArgb(52, 152, 219);
        private static readonly Color Grey = Color.FromArgb(236, 240, 241);

        public FormRecord(Form6AXIS mainForm)
        {
            _mainForm = mainForm;
            InitializeUI();
            // Must run after InitializeUI, because ShowTable assigns to dgvRecord.
            InitializeEmptyTable();
        }

        private void InitializeUI()
        {
            Text = "Contour Record";
            ClientSize = new Size(568, 661);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            BackColor = Color.FromArgb(30, 37, 43);
            ForeColor = Color.White;
            Font = new Font("Segoe UI", 9.5f, FontStyle.Regular);

            Controls.Add(CreateStyledButton("New File", new Point(4, 8), new Size(80, 28), Grey, BtnNewFile_Click));
            Controls.Add(CreateStyledButton("Open File", new Point(88, 8), new Size(80, 28), Grey, BtnOpen_Click));
            Controls.Add(CreateStyledButton("Save", new Point(172, 8), new Size(80, 28), Grey, BtnSave_Click));
            Controls.Add(CreateStyledButton("Save As", new Point(256, 8), new Size(80, 28), Grey, BtnSaveAs_Click));

            dgvRecord = new DataGridView
            {
                Name = "dgvRecord",
                Location = new Point(4, 42),
                Size = new Size(560, 430),
                EnableHeadersVisualStyles = false,
                BackgroundColor = Color.FromArgb(30, 37, 43),
                GridColor = Color.FromArgb(60, 70, 80),
                BorderStyle = BorderStyle.None,
                ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single
            };
            dgvRecord.DefaultCellStyle.BackColor = Color.FromArgb(20, 25, 30);
            dgvRecord.DefaultCellStyle.ForeColor = Color.White;
            dgvRecord.DefaultCellStyle.SelectionBackColor = Blue;
            dgvRecord.DefaultCellStyle.SelectionForeColor = Color.White;
            dgvRecord.ColumnHeadersDefaultCellStyle.BackColor = Color.FromArgb(45, 53, 63);
            dgvRecord.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            dgvRecord.ColumnHeadersDefaultCellStyle.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
            dgvRecord.CellDoubleClick += dgvRecord_CellDoubleClick;
            dgvRecord.DataBindingComplete += FormatColumns;
            Controls.Add(dgvRecord);

            GroupBox grpInput = new GroupBox
            {
                Text = " Record Point ",
                Location = new Point(4, 478),
                Size = new Size(560, 150),
                ForeColor = Blue,
                BackColor = Color.FromArgb(35, 42, 50),
                Font = new Font("Segoe UI", 10.0f, FontStyle.Bold)
            };
            Font inputFont = new Font("Consolas", 10.5f, FontStyle.Regular);
            grpInput.Controls.Add(new Label { Text = "CMD", Location = new Point(10, 24), Size = new Size(90, 20), ForeColor = Color.LightGray });
            // The list holds the commands FormGenGCode understands; M.., G4.., Delay.. and F..
            // rows need their value typed after the code, e.g. "G4 P500" or "F1000".
            CMD = new ComboBox { Name = "CMD", Location = new Point(10, 46), Size = new Size(90, 26), Font = inputFont, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.LightGray, Text = "G0" };
            CMD.Items.AddRange(new object[] { "G0", "Joint", "G1", "Linear", "Circle", "Curve", "END", "M3", "M5", "G4 P1000", "Delay 1000", "F1000" });
            grpInput.Controls.Add(CMD);
            for (int i = 0; i < 6; i++)
            {
                // Boxes are 74 px apart; the sixth (i = 5) starts at 476 and ends at 546, inside
                // the 560 px group.
                int left = 106 + i * 74;
                grpInput.Controls.Add(new Label { Text = PoseColumns[i], Location = new Point(left, 24), Size = new Size(70, 20), ForeColor = Color.LightGray, TextAlign = ContentAlignment.MiddleCenter });
                _poseBoxes[i] = new TextBox { Name = PoseColumns[i], Location = new Point(left, 46), Size = new Size(70, 26), Font = inputFont, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.LightGray, BorderStyle = BorderStyle.FixedSingle, Text = "0" };
                grpInput.Controls.Add(_poseBoxes[i]);
            }
            grpInput.Controls.Add(CreateStyledButton("RECORD", new Point(10, 92), new Size(120, 40), Blue, OnRecordClicked));
            grpInput.Controls.Add(CreateStyledButton("ADD", new Point(140, 92), new Size(96, 40), Green, OnAddLineClicked));
            grpInput.Controls.Add(CreateStyledButton("EDIT", new Point(244, 92), new Size(96, 40), Yellow, OnEditLineClicked));
            grpInput.Controls.Add(CreateStyledButton("INSERT", new Point(348, 92), new Size(96, 40), Green, OnInsertLineClicked));
            grpInput.Controls.Add(CreateStyledButton("DELE", new Point(452, 92), new Size(96, 40), Red, OnDelLineClicked));
            Controls.Add(grpInput);

            TSSLFileStatus = new ToolStripStatusLabel("No File Loaded");
            StatusStrip statusStrip1 = new StatusStrip { BackColor = Color.FromArgb(20, 25, 30), ForeColor = Color.LightGray };
            statusStrip1.Items.Add(TSSLFileStatus);
            Controls.Add(statusStrip1);
        }

        /// <summary>
        /// The button name drops spaces, so "New File" becomes btnNewFile. On hover the border
        /// colour fills the background and the text turns white.
        /// </summary>
        private Button CreateStyledButton(string text, Point location, Size size, Color accentColor, EventHandler onClick)
        {
            Button btn = new Button
            {
                Name = "btn" + text.Replace(" ", ""),
                Text = text,
                Location = location,
                Size = size,
                FlatStyle = FlatStyle.Flat,
                BackColor = Color.FromArgb(40, 48, 58),
                ForeColor = accentColor,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand
            };
            btn.FlatAppearance.BorderSize = 2;
            btn.FlatAppearance.BorderColor = accentColor;
            btn.FlatAppearance.MouseOverBackColor = accentColor;
            btn.MouseEnter += (s, e) => btn.ForeColor = Color.White;
            btn.MouseLeave += (s, e) => btn.ForeColor = accentColor;
            btn.Click += onClick;
            return btn;
        }

        #region Table
        private void InitializeEmptyTable()
        {
            CSV.CSVDT = new DataTable();
            // Only this empty table has Ln as int; a table read from a file has Ln as string,
            // which still accepts the int line numbers written later.
            CSV.CSVDT.Columns.Add("Ln", typeof(int));
            CSV.CSVDT.Columns.Add("CMD", typeof(string));
            foreach (string col in PoseColumns) CSV.CSVDT.Columns.Add(col, typeof(string));
            ShowTable();
        }

        private void ShowTable()
        {
            // Binding raises DataBindingComplete, which calls FormatColumns; this happens again
            // after every LoadFile.
            dgvRecord.DataSource = CSV.CSVDT;
            // As in FormWPS: no placeholder row and no sorting, so grid row indexes stay equal to
            // table row indexes.
            dgvRecord.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvRecord.AllowUserToAddRows = false;
            dgvRecord.RowHeadersVisible = false;
        }

        /// <summary>
        /// The grid makes its columns only once it is bound, which for the table set in the
        /// constructor is when the form is shown.
        /// </summary>
        private void FormatColumns(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewColumn col in dgvRecord.Columns)
            {
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
                col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                // Ln gets 40 px, CMD 90 and each pose column 70, so 40 + 90 + 6 × 70 = 550 fits
                // the 560 px grid.
                col.Width = col.Index == 0 ? 40 : col.Index == 1 ? 90 : 70;
            }
        }

        private void RefreshLineNumbers()
        {
            // Renumbers from 1 after an insert or delete. Deleting row 2 of 4, for example, turns
            // the old rows 3 and 4 into 2 and 3.
            for (int i = 0; i < CSV.CSVDT.Rows.Count; i++)
            {
                CSV.CSVDT.Rows[i][0] = i + 1;
            }
            dgvRecord.Refresh();
        }

        /// <summary>
        /// Fills a row from the CMD box and the six pose boxes. False, with a warning, when a pose
        /// box is not a number, since GEN GCODE parses every pose cell with the invariant culture.
        /// </summary>
        private bool FillRowFromInputs(DataRow row)
        {
            for (int i = 0; i < 6; i++)
            {
                // All six boxes are checked before anything is written, so a failed check leaves
                // the row untouched. The invariant culture rejects "12,5" but takes "12.5" and
                // "1e3".
                if (!double.TryParse(_poseBoxes[i].Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                {
                    MessageBox.Show(PoseColumns[i] + " must be a number (e.g. 12.5).", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return false;
                }
            }
            // The command text is not checked; whatever is typed is stored.
            row[1] = CMD.Text.Trim();
            for (int i = 0; i < 6; i++) row[i + 2] = _poseBoxes[i].Text.Trim();
            return true;
        }

        private void AppendRow(DataRow row)
        {
            // Ln is set before the row is added, so a table with 3 rows gives the new row Ln 4.
            row[0] = CSV.CSVDT.Rows.Count + 1;
            CSV.CSVDT.Rows.Add(row);
            // Scrolls so the newly added last row is visible.
            if (dgvRecord.RowCount > 0) dgvRecord.FirstDisplayedScrollingRowIndex = dgvRecord.RowCount - 1;
        }

        /// <summary>
        /// Copies the main form's TPos1..6 into the pose boxes as they are shown (TPos4..6 hold C,
        /// B, A) and appends a row with the chosen command.
        /// </summary>
        private void OnRecordClicked(object sender, EventArgs e)
        {
            for (int i = 0; i < 6; i++)
            {
                // Controls.Find searches nested controls by name; if a TPos box is not found, that
                // pose box keeps its current text.
                Control[] found = _mainForm.Controls.Find("TPos" + (i + 1), true);
                if (found.Length > 0) _poseBoxes[i].Text = found[0].Text.Trim();
            }
            // Going through Add means a non-numeric TPos value rejects the whole record.
            OnAddLineClicked(sender, e);
        }

        private void OnAddLineClicked(object sender, EventArgs e)
        {
            DataRow row = CSV.CSVDT.NewRow();
            if (FillRowFromInputs(row)) AppendRow(row);
        }

        private void OnEditLineClicked(object sender, EventArgs e)
        {
            if (dgvRecord.SelectedRows.Count == 0)
            {
                MessageBox.Show("Please select a full row to edit.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // The selected row is changed in place, so its Ln stays the same.
            FillRowFromInputs(CSV.CSVDT.Rows[dgvRecord.SelectedRows[0].Index]);
        }

        private void OnInsertLineClicked(object sender, EventArgs e)
        {
            if (dgvRecord.SelectedRows.Count == 0)
            {
                MessageBox.Show("Please select a position to insert.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            DataRow row = CSV.CSVDT.NewRow();
            if (!FillRowFromInputs(row)) return;
            // The new row goes before the selected one.
            CSV.CSVDT.Rows.InsertAt(row, dgvRecord.SelectedRows[0].Index);
            RefreshLineNumbers();
        }

        private void OnDelLineClicked(object sender, EventArgs e)
        {
            if (dgvRecord.SelectedRows.Count == 0)
            {
                MessageBox.Show("Please select a line to delete.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // RemoveAt takes the row out of the table, so it is not left behind as a Deleted row.
            CSV.CSVDT.Rows.RemoveAt(dgvRecord.SelectedRows[0].Index);
            RefreshLineNumbers();
        }

        private void dgvRecord_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicking a column header gives RowIndex -1, which is ignored here.
            if (e.RowIndex < 0 || e.RowIndex >= CSV.CSVDT.Rows.Count) return;
            DataRow row = CSV.CSVDT.Rows[e.RowIndex];
            // A DBNull cell, such as a field missing from a short CSV line, shows as an empty box.
            CMD.Text = row[1].ToString().Trim();
            for (int i = 0; i < 6; i++) _poseBoxes[i].Text = row[i + 2].ToString().Trim();
        }

        /// <summary>
        /// Called by the main form after it has moved the robot to a phone pose. R, P, W are the
        /// tool's A, B, C, so they go to the columns in TPos order: W to A, P to B, R to C.
        /// </summary>
        public void AutoAddLineFromPhone(string cmd, string x, string y, string z, string r, string p, string w)
        {
            // Unlike FillRowFromInputs, the phone values are stored without a numeric check.
            DataRow row = CSV.CSVDT.NewRow();
            row[1] = cmd.Trim();
            row[2] = x.Trim();
            row[3] = y.Trim();
            row[4] = z.Trim();
            row[5] = w.Trim();
            row[6] = p.Trim();
            row[7] = r.Trim();
            AppendRow(row);
            // AppendRow has already run, so Rows.Count is the new row's Ln.
            TSSLFileStatus.Text = "Phone: " + cmd.Trim() + " added as Ln " + CSV.CSVDT.Rows.Count;
        }
        #endregion

        #region Files
        private static string ContourFolder()
        {
            string folderPath = Path.Combine(Application.StartupPath, "ContourFILE");
            // Created on demand so that the dialogs' InitialDirectory always exists.
            if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
            return folderPath;
        }

        private void LoadFile(string path)
        {
            CSV.ReadFile(path);
            _currentFile = path;
            ShowTable();
            TSSLFileStatus.Text = "Current File - " + path;
        }

        private void BtnNewFile_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog { Title = "Create New CSV File", Filter = "CSV files (*.csv)|*.csv", InitialDirectory = ContourFolder(), FileName = "NewRecord.csv", DefaultExt = "csv" })
            {
                if (sfd.ShowDialog() != DialogResult.OK) return;
                try
                {
                    // The header-only file is read back so that the table takes its columns from
                    // the file, as FormGenGCode does.
                    File.WriteAllText(sfd.FileName, "Ln,CMD,X,Y,Z,A,B,C" + Environment.NewLine);
                    LoadFile(sfd.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("ไม่สามารถสร้างไฟล์ได้:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void BtnOpen_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog ofd = new OpenFileDialog { Title = "Select a CSV File", Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*", InitialDirectory = ContourFolder() })
            {
                // A cancelled dialog leaves the current table and file unchanged.
                if (ofd.ShowDialog() == DialogResult.OK) LoadFile(ofd.FileName);
            }
        }

        private void BtnSave_Click(object sender, EventArgs e)
        {
            // Rows recorded before any file was named go through Save As.
            if (_currentFile == null)
            {
                BtnSaveAs_Click(sender, e);
                return;
            }
            // Writes without quotation marks, so each cell is written exactly as its text.
            CSV.WriteFile(_currentFile, false);
            TSSLFileStatus.Text = "Saved - " + _currentFile;
        }

        private void BtnSaveAs_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog sfd = new SaveFileDialog { Title = "Select a Save Location", Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*", InitialDirectory = ContourFolder(), FileName = "NewRecord.csv", DefaultExt = "csv" })
            {
                if (sfd.ShowDialog() != DialogResult.OK) return;
                CSV.WriteFile(sfd.FileName, false);
                // Set only after the write returns, so Save keeps using the old file if WriteFile
                // throws.
                _currentFile = sfd.FileName;
                TSSLFileStatus.Text = "Current File - " + _currentFile;
            }
        }
        #endregion
    }
}
