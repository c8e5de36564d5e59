/*
 * Loads rows of teaching commands from a CSV file into a grid, turns them into numbered G-code
 * text in a read-only-capable output box, and saves that text to an .nc file. The loaded table
 * lives in CSV.CSVDT, which the grid shows and btnGenerate_Click walks in row order while carrying
 * the current position from row to row. Linear, Circle and Curve rows are expanded into point
 * lists by ContourCalculator, and each list is optionally offset by GenerateWeavingGCode. Every
 * emitted point passes through ConvertToAPos, which asks the main form to convert it and otherwise
 * keeps the point unchanged.
 */
using System;
using System.Data;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using CSVEditor.CSVEditorFunctions;

namespace CSVEditor
{
    public class FormGenGCode : System.Windows.Forms.Form
    {
        /// <summary>
        /// Main form used for coordinate conversion in ConvertToAPos and for the license dialog
        /// when saving; ConvertToAPos tolerates it being null.
        /// </summary>
        private ROBOTARM6DOF.Form6AXIS _mainForm;
        /// <summary>
        /// Holds CSVDT, the single table the grid binds to and the generator reads; loading a file
        /// goes through ReadFile on this object.
        /// </summary>
        private CSVEditorFunctions.CSVEditor CSV = new CSVEditorFunctions.CSVEditor();

        public FormGenGCode(ROBOTARM6DOF.Form6AXIS mainForm)
        {
            // InitializeComponent must run before InitializeEmptyTable, because that method binds
            // and formats dgvRecord, which exists only after the designer code has created it.
            InitializeComponent();
            _mainForm = mainForm;
            InitializeEmptyTable();
        }

        /// <summary>
        /// Makes the output box read-only, turns off its keyboard shortcuts, collapses any
        /// selection back to zero length as soon as it appears, and takes focus away on mouse down.
        /// Null is ignored. Each call attaches the two handlers again.
        /// </summary>
        private void LockRichTextBoxCopy(System.Windows.Forms.RichTextBox rtb)
        {
            if (rtb == null) return;
            rtb.ReadOnly = true;
            rtb.ShortcutsEnabled = false;
            rtb.Cursor = System.Windows.Forms.Cursors.Default;
            
            rtb.SelectionChanged += (s, e) => { 
                if (rtb.SelectionLength > 0) rtb.SelectionLength = 0; 
            };
            rtb.MouseDown += (s, e) => { 
                this.ActiveControl = null; 
            };
        }

        private void InitializeEmptyTable()
        {
            // The schema is built only when there is no table or it has no columns, so an already
            // loaded table is never replaced here. Ln is an int column, while the command and all
            // six coordinates are kept as text.
            if (CSV.CSVDT == null || CSV.CSVDT.Columns.Count == 0)
            {
                CSV.CSVDT = new System.Data.DataTable();
                CSV.CSVDT.Columns.Add("Ln", typeof(int));
                CSV.CSVDT.Columns.Add("CMD", typeof(string));
                CSV.CSVDT.Columns.Add("X", typeof(string));
                CSV.CSVDT.Columns.Add("Y", typeof(string));
                CSV.CSVDT.Columns.Add("Z", typeof(string));
                CSV.CSVDT.Columns.Add("A", typeof(string));
                CSV.CSVDT.Columns.Add("B", typeof(string));
                CSV.CSVDT.Columns.Add("C", typeof(string));

                // Binding comes before FormatDataGridView, because formatting works on the grid
                // columns that the binding creates; with no columns it does nothing.
                dgvRecord.DataSource = CSV.CSVDT;
                FormatDataGridView();
            }
        }

        private void BtnNewFile_Click(object sender, EventArgs e)
        {
            // New files go into a ContourFILE folder under the application start-up folder, which
            // is created on first use.
            string folderPath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "ContourFILE");
            if (!System.IO.Directory.Exists(folderPath)) System.IO.Directory.CreateDirectory(folderPath);
            
            using (SaveFileDialog saveFileDialog1 = new SaveFileDialog
            {
                Title = "Create New CSV File",
                Filter = "CSV files (*.csv)|*.csv",
                InitialDirectory = folderPath,
                FileName = "NewRecord.csv",
                DefaultExt = "csv"
            })
            {
                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string newFilePath = saveFileDialog1.FileName;
                    try
                    {
                        // The header row matches the eight columns built in InitializeEmptyTable,
                        // so reading the file back gives a table with those columns and no data
                        // rows.
                        string headers = "Ln,CMD,X,Y,Z,A,B,C" + Environment.NewLine;
                        System.IO.File.WriteAllText(newFilePath, headers);
                        // The file is re-read rather than the table built in memory, so the grid
                        // shows exactly what ReadFile produces for the new file. Unlike loading,
                        // lblFilename is left unchanged here.
                        CSV.ReadFile(newFilePath);
                        dgvRecord.DataSource = CSV.CSVDT;
                        FormatDataGridView();
                    }
                    catch (Exception ex)
                    {
                        // Any exception from writing or reading the file is shown with its
                        // message, and the current table stays as it was.
                        CustomMessageBox.Show(this, "ไม่สามารถสร้างไฟล์ได้:\n" + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                }
            }
        }

        private void btnLoadCSV_Click(object sender, EventArgs e)
        {
            string folderPath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "ContourFILE");
            if (!System.IO.Directory.Exists(folderPath)) System.IO.Directory.CreateDirectory(folderPath);

            using (OpenFileDialog openFileDialog1 = new OpenFileDialog
            {
                Title = "Select a CSV File",
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                InitialDirectory = folderPath
            })
            {
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string csvFilePath = openFileDialog1.FileName;
                    // The grid is bound again after ReadFile so that it shows whatever table
                    // ReadFile left in CSVDT.
                    CSV.ReadFile(csvFilePath);
                    dgvRecord.DataSource = CSV.CSVDT;
                    
                    // ✨ แสดงชื่อไฟล์ที่กำลังใช้อยู่
                    lblFilename.Text = csvFilePath;
                    // lblFilename is a hidden text box in the designer, so it becomes visible only
                    // after the first file is loaded.
                    lblFilename.Visible = true;
                    FormatDataGridView();
                }
            }
        }

        /// <summary>
        /// Formatting is skipped when the grid has no columns yet.
        /// </summary>
        private void FormatDataGridView()
        {
            if (dgvRecord.Columns.Count > 0)
            {
                dgvRecord.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
                // This hides the blank new-row line at the bottom of the grid.
                dgvRecord.AllowUserToAddRows = false;
                dgvRecord.RowHeadersVisible = false;

                foreach (DataGridViewColumn col in dgvRecord.Columns)
                {
                    // Sorting is disabled so the order on screen stays the order in which
                    // btnGenerate_Click reads CSVDT.Rows. That order matters because Circle and
                    // Curve rows use the rows that follow them.
                    col.SortMode = DataGridViewColumnSortMode.NotSortable;
                    col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    col.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }

                // Widths are in pixels and are set only for columns that exist, so a file with
                // other headers is formatted without throwing.
                if (dgvRecord.Columns.Contains("Ln")) dgvRecord.Columns["Ln"].Width = 40;
                if (dgvRecord.Columns.Contains("CMD")) dgvRecord.Columns["CMD"].Width = 80;
                if (dgvRecord.Columns.Contains("X")) dgvRecord.Columns["X"].Width = 55;
                if (dgvRecord.Columns.Contains("Y")) dgvRecord.Columns["Y"].Width = 55;
                if (dgvRecord.Columns.Contains("Z")) dgvRecord.Columns["Z"].Width = 55;
                if (dgvRecord.Columns.Contains("A")) dgvRecord.Columns["A"].Width = 55;
                if (dgvRecord.Columns.Contains("B")) dgvRecord.Columns["B"].Width = 55;
                if (dgvRecord.Columns.Contains("C")) dgvRecord.Columns["C"].Width = 55;
            }
        }

        /// <summary>
        /// The orientation values are passed as C, B, A, the reverse of their field order, and the
        /// six returned values are mapped in order to the Point6D constructor. If there is no main
        /// form, or the result is null or shorter than six, a copy of the input is returned, so the
        /// G-code then carries the unconverted coordinates.
        /// </summary>
        private Point6D ConvertToAPos(Point6D tpos)
        {
            if (_mainForm != null)
            {
                double[] aPos = _mainForm.ConvertTPosToAPos_ForCAM(tpos.X, tpos.Y, tpos.Z, tpos.C, tpos.B, tpos.A);
                if (aPos != null && aPos.Length >= 6)
                {
                    return new Point6D(aPos[0], aPos[1], aPos[2], aPos[3], aPos[4], aPos[5]);
                }
            }
            return tpos.Clone();
        }

        /// <summary>
        /// Counts how many rows in a row, starting at startIndex, have a trimmed, case-insensitive
        /// CMD of Circle. It stops at the first other command. For example, rows Circle, Circle, G1
        /// starting at index 4 give 2, and a non-Circle row at startIndex gives 0.
        /// </summary>
        private int CountConsecutiveCircles(int startIndex)
        {
            int count = 0;
            for (int i = startIndex; i < CSV.CSVDT.Rows.Count; i++)
            {
                string cmd = CSV.CSVDT.Rows[i]["CMD"].ToString().Trim();
                if (cmd.Equals("Circle", StringComparison.OrdinalIgnoreCase)) count++;
                else break;
            }
            return count;
        }

        private void btnGenerate_Click(object sender, EventArgs e)
        {
            if (!ROBOTARM6DOF.LicenseManager.IsLicensed())
            {
                // Without a license, the output box is locked against selection and copying before
                // the new code is written into it.
                LockRichTextBoxCopy(richTextBox1);
            }

            // With no table or zero rows, only a warning is shown and the existing output is left
            // untouched.
            if (CSV.CSVDT == null || CSV.CSVDT.Rows.Count == 0)
            {
                CustomMessageBox.Show(this, "ไม่มีข้อมูลให้ประมวลผล กรุณาโหลดไฟล์ CSV", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // This value is fixed, so GenerateCircle always receives true from this method.
            bool fullCircle360 = true; 

            richTextBox1.Clear();
            StringBuilder gcodeOutput = new StringBuilder();
            // Input boxes are parsed with the invariant culture, so a period is always the decimal
            // separator whatever the system settings are.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;

            // The value is overwritten inside each Linear, Circle or Curve branch from that
            // shape's own text box, so nothing carries over between shapes.
            double resolution = 1.0; 
            // The start position is the all-zero point, so a Linear, Circle or Curve row before
            // any G0 or G1 row is generated from 0,0,0.
            Point6D currentPos = new Point6D(0,0,0,0,0,0);

            // 🔥 อ่านค่าจาก UI
            bool isWeaving = Enable_Weaving.Checked;
            // Text that does not parse falls back to amplitude 3.0, pitch 3.0 and dwell 0.0. A
            // fallback dwell of 0 means no G4 pauses are inserted while weaving.
            double ampVal = double.TryParse(Amplitude.Text, System.Globalization.NumberStyles.Any, culture, out double amp) ? amp : 3.0;
            double pitchVal = double.TryParse(Pitch.Text, System.Globalization.NumberStyles.Any, culture, out double pit) ? pit : 3.0;
            double dwellVal = double.TryParse(Dwell.Text, System.Globalization.NumberStyles.Any, culture, out double dwe) ? dwe : 0.0;

            // With neither the second nor the third radio button checked, the wave stays at 0.
            int waveType = 0; // 0: Zigzag, 1: Sine, 2: Spiral
            if (radioButton2.Checked) waveType = 1;
            if (radioButton3.Checked) waveType = 2;

            // --- Prepend code to set context before any commands ---
            gcodeOutput.AppendLine("%");
            // The % line and this program line carry no N number. Numbering starts with the first
            // command row.
            gcodeOutput.AppendLine("O1000 (GCODE Robot ARM 6DOF)");

            // Numbers start at 10 and rise by 10 for each emitted line, printed as four digits, so
            // the lines read N0010, N0020 and so on.
            int lineNum = 10;

            for (int i = 0; i < CSV.CSVDT.Rows.Count; i++)
            {
                DataRow row = CSV.CSVDT.Rows[i];
                string cmd = row["CMD"].ToString().Trim();

                // END writes M30 and stops the loop, so later rows are ignored. A file without END
                // gets no M30, only the closing %.
                if (cmd.Equals("END", StringComparison.OrdinalIgnoreCase))
                {
                    gcodeOutput.AppendLine($"N{lineNum:D4} M30 (End of Program)");
                    break;
                }
                // Commands that start with M, G4, Delay or F are copied verbatim. Their coordinate
                // columns are ignored and currentPos does not move.
                if (cmd.StartsWith("M", StringComparison.OrdinalIgnoreCase) || 
                    cmd.StartsWith("G4", StringComparison.OrdinalIgnoreCase) ||
                    cmd.StartsWith("Delay", StringComparison.OrdinalIgnoreCase) ||
                    cmd.StartsWith("F", StringComparison.OrdinalIgnoreCase))
                {
                    gcodeOutput.AppendLine($"N{lineNum:D4} {cmd}");
                    lineNum += 10;
                    continue;
                }

                // Every remaining row is read as a point, including rows whose command matches no
                // branch below; those rows emit nothing and leave currentPos unchanged.
                Point6D targetTPos = Point6D.FromRow(row);

                // G0 and Joint both emit a single G0 point. currentPos keeps the unconverted
                // target because the path generators work in those coordinates, not in the
                // converted ones.
                if (cmd.Equals("G0", StringComparison.OrdinalIgnoreCase) || cmd.Equals("Joint", StringComparison.OrdinalIgnoreCase))
                {
                    Point6D aPos = ConvertToAPos(targetTPos);
                    gcodeOutput.AppendLine($"N{lineNum:D4} {aPos.ToGCode("G0")}");
                    lineNum += 10;
                    currentPos = targetTPos;
                }
                else if (cmd.Equals("G1", StringComparison.OrdinalIgnoreCase))
                {
                    Point6D aPos = ConvertToAPos(targetTPos);
                    gcodeOutput.AppendLine($"N{lineNum:D4} {aPos.ToGCode("G1")}");
                    lineNum += 10;
                    currentPos = targetTPos;
                }
                else if (cmd.Equals("Linear", StringComparison.OrdinalIgnoreCase))
                {
                    // A Linear row uses LINResolution, falling back to 1.0 if the text does not
                    // parse. The designer fills the box with 3.0.
                    resolution = double.TryParse(LINResolution.Text, System.Globalization.NumberStyles.Any, culture, out double val) ? val : 1.0;
                    // The straight path runs from the position reached by the previous row to this
                    // row's point.
                    Point6D[] linearPath = ContourCalculator.GenerateLinear(currentPos, targetTPos, resolution);
                    
                    if (isWeaving)
                    {
                        GenerateWeavingGCode(gcodeOutput, ref lineNum, currentPos, targetTPos, linearPath, waveType, ampVal, pitchVal, dwellVal);
                    }
                    else
                    {
                        foreach (var p in linearPath)
                        {
                            Point6D aPos = ConvertToAPos(p);
                            gcodeOutput.AppendLine($"N{lineNum:D4} {aPos.ToGCode("G1")}");
                            lineNum += 10;
                        }
                    }
                    currentPos = targetTPos;
                }
                else if (cmd.Equals("Circle", StringComparison.OrdinalIgnoreCase))
                {
                    resolution = double.TryParse(CIRResolution.Text, System.Globalization.NumberStyles.Any, culture, out double val) ? val : 1.0;
                    
                    // With three or more Circle rows in a row, this row and the next two define
                    // the circle. For example, Circle rows at 5, 6 and 7 use those three points,
                    // and i becomes 7, so the loop resumes at 8. A fourth Circle row then begins a
                    // new run of one and takes the two-point form below.
                    int consecutiveCircles = CountConsecutiveCircles(i);
                    Point6D p1, p2, p3;
                    
                    if (consecutiveCircles >= 3 && i + 2 < CSV.CSVDT.Rows.Count)
                    {
                        p1 = targetTPos;
                        p2 = Point6D.FromRow(CSV.CSVDT.Rows[i + 1]);
                        p3 = Point6D.FromRow(CSV.CSVDT.Rows[i + 2]);
                        i += 2;

                        // The G1 move to p1 is written only when p1 is more than 0.001 away in 3D,
                        // so an arc that starts where the robot already is gets no zero-length
                        // move.
                        if (ContourCalculator.GetDistance3D(currentPos, p1) > 0.001)
                        {
                            Point6D aPos = ConvertToAPos(p1);
                            gcodeOutput.AppendLine($"N{lineNum:D4} {aPos.ToGCode("G1")}");
                            lineNum += 10;
                        }
                    }
                    else if (i + 1 < CSV.CSVDT.Rows.Count)
                    {
                        p1 = currentPos; p2 = targetTPos;
                        p3 = Point6D.FromRow(CSV.CSVDT.Rows[i + 1]);
                        i += 1;
                    }
                    else continue;

                    Point6D[] circlePath = ContourCalculator.GenerateCircle(p1, p2, p3, resolution, fullCircle360);
                    // fullCircle360 is never changed in this method, so the position carried forward
                    // is always p1, not p3.
                    Point6D finalPos = fullCircle360 ? p1 : p3;
                    
                    if (isWeaving)
                    {
                        // Weaving starts its tangent estimate from p1, the first defining point of
                        // the circle.
                        GenerateWeavingGCode(gcodeOutput, ref lineNum, p1, finalPos, circlePath, waveType, ampVal, pitchVal, dwellVal);
                    }
                    else
                    {
                        foreach (var p in circlePath)
                        {
                            Point6D aPos = ConvertToAPos(p);
                            gcodeOutput.AppendLine($"N{lineNum:D4} {aPos.ToGCode("G1")}");
                            lineNum += 10;
                        }
                    }
                    currentPos = finalPos;
                }
                else if (cmd.Equals("Curve", StringComparison.OrdinalIgnoreCase))
                {
                    // A Curve needs two more rows after it; otherwise the row is skipped silently
                    // and the loop continues with the next row.
                    if (i + 2 < CSV.CSVDT.Rows.Count)
                    {
                        resolution = double.TryParse(CURResolution.Text, System.Globalization.NumberStyles.Any, culture, out double val) ? val : 1.0;
                        Point6D p1 = targetTPos;
                        Point6D p2 = Point6D.FromRow(CSV.CSVDT.Rows[i + 1]);
                        Point6D p3 = Point6D.FromRow(CSV.CSVDT.Rows[i + 2]);

                        // The curve gets four points: the current position plus this row and the
                        // next two, and it ends at the third row's point.
                        Point6D[] curvePath = ContourCalculator.GenerateCurve(currentPos, p1, p2, p3, resolution);
                        
                        if (isWeaving)
                        {
                            GenerateWeavingGCode(gcodeOutput, ref lineNum, currentPos, p3, curvePath, waveType, ampVal, pitchVal, dwellVal);
                        }
                        else
                        {
                            foreach (var p in curvePath)
                            {
                                Point6D aPos = ConvertToAPos(p);
                                gcodeOutput.AppendLine($"N{lineNum:D4} {aPos.ToGCode("G1")}");
                                lineNum += 10;
                            }
                        }
                        currentPos = p3;
                        // The two rows used as p2 and p3 are skipped, so they are not processed
                        // again as commands.
                        i += 2;
                    }
                }
            }

            gcodeOutput.AppendLine("%");
            // The finished text replaces the whole content of the output box in one assignment.
            richTextBox1.Text = gcodeOutput.ToString();
            CustomMessageBox.Show(this, "ประมวลผล G-Code เสร็จสมบูรณ์", "Success", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        // =========================================================================
        // ✨ Dynamic 3D Weaving Coordinate Injector
        // =========================================================================
        private void GenerateWeavingGCode(StringBuilder gcodeOutput, ref int lineNum, Point6D startPos, Point6D endPos, Point6D[] basePath, int weaveType, double amplitude, double pitch, double dwellMs)
        {
            // Offsets each point of the path sideways by a wave whose phase depends on the
            // distance travelled along the path, then converts it and writes a G1 line. An empty
            // or null path writes nothing and leaves lineNum unchanged.
            if (basePath == null || basePath.Length == 0) return;

            // totalDist is the distance along basePath measured from its first point, so the first
            // point always has wave phase 0.
            double totalDist = 0;
            double prevWave = 0;

            for (int j = 0; j < basePath.Length; j++)
            {
                Point6D p0 = (j == 0) ? startPos : basePath[j - 1];
                Point6D p1 = basePath[j];
                
                // At j = 0 no distance is added, even though p0 is startPos.
                if (j > 0) totalDist += ContourCalculator.GetDistance3D(p0, p1);

                // 1. หาเวกเตอร์ทิศทางการเคลื่อนที่ (Tangent)
                Point6D pNext = (j < basePath.Length - 1) ? basePath[j + 1] : p1;
                // The tangent runs from the previous point to the next point, using startPos
                // before the first point and the point itself after the last. For example, with
                // startPos (0,0,0) and path (0,0,0),(1,0,0),(2,0,0), the middle point gets
                // (2,0,0), normalized to (1,0,0).
                Point6D pPrev = (j == 0) ? startPos : basePath[j - 1];
                
                double dx = pNext.X - pPrev.X;
                double dy = pNext.Y - pPrev.Y;
                double dz = pNext.Z - pPrev.Z;
                
                double tLen = Math.Sqrt(dx * dx + dy * dy + dz * dz);
                double tx = 1.0, ty = 0.0, tz = 0.0;
                // If the neighbours are closer together than 1e-6, the tangent falls back to the
                // +X direction.
                if (tLen >= 0.000001) { tx = dx / tLen; ty = dy / tLen; tz = dz / tLen; }

                // 2. สร้างเวกเตอร์ตั้งฉาก (Normal Vector) และ เวกเตอร์ฉาก (Binormal ข้ามทิศ)
                double nx, ny, nz;
                // The normal is the tangent turned a quarter turn in the XY plane, which is
                // horizontal and perpendicular to it. For a near-vertical tangent (|tz| of 0.99 or
                // more) that vector would be almost zero, so a vector in the YZ plane is used
                // instead. For tangent (1,0,0) the normal is (0,-1,0).
                if (Math.Abs(tz) < 0.99) { nx = ty; ny = -tx; nz = 0.0; }
                else { nx = 0.0; ny = -tz; nz = ty; }
                
                double nLen = Math.Sqrt(nx * nx + ny * ny + nz * nz);
                if (nLen > 0.000001) { nx /= nLen; ny /= nLen; nz /= nLen; }
                
                // The binormal is the cross product of tangent and normal, so it is perpendicular
                // to both. For tangent (1,0,0) and normal (0,-1,0) it is (0,0,-1).
                double bx = ty * nz - tz * ny;
                double by = tz * nx - tx * nz;
                double bz = tx * ny - ty * nx;

                Point6D modP1 = p1.Clone();
                double currentWave = 0;

                // 3. คำนวณฟังก์ชั่นการสั่น
                if (weaveType == 0) // Zigzag
                {
                    // Arcsine of sine, divided by pi/2, gives a triangle wave between -1 and 1
                    // with the same period. With pitch 3, distances 0.75, 1.5 and 2.25 give 1, 0
                    // and -1.
                    currentWave = Math.Asin(Math.Sin(totalDist * Math.PI * 2.0 / pitch)) / (Math.PI / 2.0);
                }
                else if (weaveType == 1) // Sine
                {
                    currentWave = Math.Sin(totalDist * Math.PI * 2.0 / pitch);
                }
                else if (weaveType == 2) // Spiral
                {
                    // Spiral puts sine on the normal and cosine on the binormal. Both are unit
                    // length and perpendicular, so the offset traces a circle of radius amplitude
                    // around the base point. At distance 0 the whole offset lies along the
                    // binormal.
                    currentWave = Math.Sin(totalDist * Math.PI * 2.0 / pitch);
                    double cosWave = Math.Cos(totalDist * Math.PI * 2.0 / pitch);
                    // เลื่อนตามแกน Binormal ด้วยคลื่น Cos เพื่อให้เกิดวงเกลียว
                    modP1.X += bx * (cosWave * amplitude);
                    modP1.Y += by * (cosWave * amplitude);
                    modP1.Z += bz * (cosWave * amplitude);
                }

                // 4. ยก/กดคลื่น ให้ไหลตามแกน Normal
                Point6D weavedTPos = modP1.Clone();
                weavedTPos.X += nx * (currentWave * amplitude);
                weavedTPos.Y += ny * (currentWave * amplitude);
                weavedTPos.Z += nz * (currentWave * amplitude);

                // แปลงพิกัด T-Pos ที่ได้ ให้กลายเป็น A-Pos ที่หุ่นยนต์ใช้ได้
                Point6D finalAPos = ConvertToAPos(weavedTPos);
                gcodeOutput.AppendLine($"N{lineNum:D4} {finalAPos.ToGCode("G1")}");
                lineNum += 10;

                // เขียน Dwell เบรค ณ จังหวะตีกลับสุด หากต้องการ 
                if (dwellMs > 0 && weaveType != 2)
                {
                    // A G4 pause is added when the sign of the change from the previous point
                    // differs from the sign of prevWave minus the wave 0.1 distance units before
                    // the current point, and the wave is beyond 0.95 in size, that is, close to a
                    // peak.
                    if ((Math.Sign(currentWave - prevWave) != Math.Sign(prevWave - GetPreviousWave(totalDist, pitch, weaveType))) && Math.Abs(currentWave) > 0.95)
                    {
                        // dwellMs is formatted with the invariant culture used for parsing, so 2.5
                        // prints as P2.5 whatever the system's decimal separator.
                        gcodeOutput.AppendLine(FormattableString.Invariant($"N{lineNum:D4} G4 P{dwellMs}"));
                        lineNum += 10;
                    }
                }
                // prevWave starts at 0, so the first point is compared against a zero wave.
                prevWave = currentWave;
            }
        }

        /// <summary>
        /// Computes the wave 0.1 distance units before currentDist. Type 0 gives the triangle wave
        /// and any other type gives the sine, matching the formulas in GenerateWeavingGCode.
        /// </summary>
        private double GetPreviousWave(double currentDist, double pitch, int type)
        {
            double d = currentDist - 0.1;
            if (type == 0) return Math.Asin(Math.Sin(d * Math.PI * 2.0 / pitch)) / (Math.PI / 2.0);
            else return Math.Sin(d * Math.PI * 2.0 / pitch);
        }

        // =========================================================================
        // ✨ Save G-Code
        // =========================================================================
        private void btnSaveGCode_Click(object sender, EventArgs e)
        {
            // Without a license, the activation dialog is shown instead and nothing is saved.
            if (!ROBOTARM6DOF.LicenseManager.IsLicensed())
            {
                _mainForm.ShowLicenseActivationDialog();
                return;
            }

            // An empty or whitespace-only output box means nothing has been generated yet, so only
            // a warning is shown.
            if (string.IsNullOrWhiteSpace(richTextBox1.Text))
            {
                CustomMessageBox.Show(this, "ไม่มีข้อมูล G-Code ให้บันทึก กรุณากด GENERATE G-CODE ก่อน", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return;
            }

            // G-code files go into a CodeRobot folder under the start-up folder, created on first
            // use.
            string folderPath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "CodeRobot");
            if (!System.IO.Directory.Exists(folderPath)) System.IO.Directory.CreateDirectory(folderPath);

            using (SaveFileDialog saveFileDialog1 = new SaveFileDialog
            {
                Title = "Save G-Code File",
                Filter = "NC files (*.nc)|*.nc|All files (*.*)|*.*",
                InitialDirectory = folderPath,
                FileName = "RobotPath.nc",
                DefaultExt = "nc"
            })
            {
                if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {
                        // The text is written exactly as it appears in the box, replacing any
                        // existing file. A write failure is reported and the box content is kept.
                        System.IO.File.WriteAllText(saveFileDialog1.FileName, richTextBox1.Text);
                        CustomMessageBox.Show(this, "บันทึกไฟล์ G-Code สำเร็จเรียบร้อย!\n" + saveFileDialog1.FileName, "Success", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(this, "เกิดข้อผิดพลาดในการบันทึกไฟล์:\n" + ex.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    }
                }
            }
        }

        #region Generated By Visual Studio Designer

        protected override void Dispose(bool disposing)
        {
            // Designer-created components are released only during an explicit dispose; the base
            // class handles the controls.
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.DataGridView dgvRecord;
        /// <summary>
        /// Created hidden by the designer code below.
        /// </summary>
        private System.Windows.Forms.CheckBox chkAddQuotationMarks;
        private System.Windows.Forms.Button btnLoadCSV;
        private System.Windows.Forms.Button btnGenerate;
        private System.Windows.Forms.Button btnSaveGCode;
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.Windows.Forms.TextBox lblFilename;
        /// <summary>
        /// The designer gives this box the text 3.0, while generation falls back to 1.0 when the
        /// text cannot be parsed.
        /// </summary>
        private System.Windows.Forms.TextBox LINResolution;
        private System.Windows.Forms.TextBox CIRResolution;
        private System.Windows.Forms.TextBox CURResolution;
        /// <summary>
        /// When checked, the Linear, Circle and Curve paths go through GenerateWeavingGCode instead
        /// of being written point by point.
        /// </summary>
        private System.Windows.Forms.CheckBox Enable_Weaving;
        /// <summary>
        /// The three radio buttons share the form as their container, so checking one clears the
        /// others. The first is checked at start, which selects wave type 0.
        /// </summary>
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox Dwell;
        private System.Windows.Forms.TextBox Pitch;
        private System.Windows.Forms.TextBox Amplitude;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Creates every control, loads the background images from the form's resources and sets
        /// the default texts of the numeric boxes. It wires only the Load, Generate and Save
        /// buttons to their Click handlers. Layout is suspended during setup and resumed once at
        /// the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormGenGCode));
            this.dgvRecord = new System.Windows.Forms.DataGridView();
            this.chkAddQuotationMarks = new System.Windows.Forms.CheckBox();
            this.btnLoadCSV = new System.Windows.Forms.Button();
            this.btnGenerate = new System.Windows.Forms.Button();
            this.btnSaveGCode = new System.Windows.Forms.Button();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.lblFilename = new System.Windows.Forms.TextBox();
            this.LINResolution = new System.Windows.Forms.TextBox();
            this.CIRResolution = new System.Windows.Forms.TextBox();
            this.CURResolution = new System.Windows.Forms.TextBox();
            this.Enable_Weaving = new System.Windows.Forms.CheckBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.Dwell = new System.Windows.Forms.TextBox();
            this.Pitch = new System.Windows.Forms.TextBox();
            this.Amplitude = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRecord)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            // 
            // dgvRecord
            // 
            this.dgvRecord.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvRecord.BackgroundColor = System.Drawing.Color.DimGray;
            this.dgvRecord.GridColor = System.Drawing.Color.FromArgb(255, 255, 128);
            this.dgvRecord.Location = new System.Drawing.Point(29, 180);
            this.dgvRecord.Margin = new System.Windows.Forms.Padding(2);
            this.dgvRecord.Name = "dgvRecord";
            this.dgvRecord.RowHeadersWidth = 51;
            this.dgvRecord.RowTemplate.Height = 24;
            this.dgvRecord.Size = new System.Drawing.Size(349, 504);
            this.dgvRecord.TabIndex = 0;
            // 
            // chkAddQuotationMarks
            // 
            this.chkAddQuotationMarks.AutoSize = true;
            this.chkAddQuotationMarks.Location = new System.Drawing.Point(20, 701);
            this.chkAddQuotationMarks.Margin = new System.Windows.Forms.Padding(2);
            this.chkAddQuotationMarks.Name = "chkAddQuotationMarks";
            this.chkAddQuotationMarks.Size = new System.Drawing.Size(126, 17);
            this.chkAddQuotationMarks.TabIndex = 5;
            this.chkAddQuotationMarks.Text = "Add Quotation Marks";
            this.chkAddQuotationMarks.UseVisualStyleBackColor = true;
            this.chkAddQuotationMarks.Visible = false;
            // 
            // btnLoadCSV
            // 
            this.btnLoadCSV.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnLoadCSV.BackgroundImage")));
            this.btnLoadCSV.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnLoadCSV.FlatStyle = FlatStyle.Flat;
            this.btnLoadCSV.Location = new System.Drawing.Point(29, 111);
            this.btnLoadCSV.Name = "btnLoadCSV";
            this.btnLoadCSV.Size = new System.Drawing.Size(349, 64);
            this.btnLoadCSV.TabIndex = 6;
            this.btnLoadCSV.UseVisualStyleBackColor = true;
            this.btnLoadCSV.Click += new System.EventHandler(this.btnLoadCSV_Click);
            // 
            // btnGenerate
            // 
            this.btnGenerate.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnGenerate.BackgroundImage")));
            this.btnGenerate.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnGenerate.FlatStyle = FlatStyle.Flat;
            this.btnGenerate.Location = new System.Drawing.Point(415, 597);
            this.btnGenerate.Name = "btnGenerate";
            this.btnGenerate.Size = new System.Drawing.Size(271, 96);
            this.btnGenerate.TabIndex = 7;
            this.btnGenerate.UseVisualStyleBackColor = true;
            this.btnGenerate.Click += new System.EventHandler(this.btnGenerate_Click);
            // 
            // btnSaveGCode
            // 
            this.btnSaveGCode.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnSaveGCode.BackgroundImage")));
            this.btnSaveGCode.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnSaveGCode.FlatStyle = FlatStyle.Flat;
            this.btnSaveGCode.Location = new System.Drawing.Point(915, 635);
            this.btnSaveGCode.Name = "btnSaveGCode";
            this.btnSaveGCode.Size = new System.Drawing.Size(162, 58);
            this.btnSaveGCode.TabIndex = 8;
            this.btnSaveGCode.UseVisualStyleBackColor = true;
            this.btnSaveGCode.Click += new System.EventHandler(this.btnSaveGCode_Click);
            // 
            // richTextBox1
            // 
            this.richTextBox1.BackColor = System.Drawing.SystemColors.InfoText;
            this.richTextBox1.BorderStyle = BorderStyle.FixedSingle;
            this.richTextBox1.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBox1.ForeColor = System.Drawing.Color.White;
            this.richTextBox1.Location = new System.Drawing.Point(716, 106);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(368, 516);
            this.richTextBox1.TabIndex = 9;
            this.richTextBox1.Text = "";
            this.richTextBox1.WordWrap = false;
            // 
            // lblFilename
            // 
            this.lblFilename.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFilename.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.lblFilename.BorderStyle = BorderStyle.None;
            this.lblFilename.CausesValidation = false;
            this.lblFilename.Font = new System.Drawing.Font("Courier New", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilename.ForeColor = System.Drawing.Color.White;
            this.lblFilename.Location = new System.Drawing.Point(19, 45);
            this.lblFilename.Multiline = true;
            this.lblFilename.Name = "lblFilename";
            this.lblFilename.RightToLeft = RightToLeft.Yes;
            this.lblFilename.Size = new System.Drawing.Size(371, 64);
            this.lblFilename.TabIndex = 14;
            this.lblFilename.TextAlign = HorizontalAlignment.Right;
            this.lblFilename.Visible = false;
            // 
            // LINResolution
            // 
            this.LINResolution.BackColor = System.Drawing.Color.Silver;
            this.LINResolution.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LINResolution.ForeColor = System.Drawing.Color.Black;
            this.LINResolution.Location = new System.Drawing.Point(562, 453);
            this.LINResolution.Multiline = true;
            this.LINResolution.Name = "LINResolution";
            this.LINResolution.Size = new System.Drawing.Size(109, 25);
            this.LINResolution.TabIndex = 15;
            this.LINResolution.Text = "3.0";
            this.LINResolution.TextAlign = HorizontalAlignment.Center;
            // 
            // CIRResolution
            // 
            this.CIRResolution.BackColor = System.Drawing.Color.Silver;
            this.CIRResolution.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CIRResolution.ForeColor = System.Drawing.Color.Black;
            this.CIRResolution.Location = new System.Drawing.Point(562, 498);
            this.CIRResolution.Multiline = true;
            this.CIRResolution.Name = "CIRResolution";
            this.CIRResolution.Size = new System.Drawing.Size(109, 25);
            this.CIRResolution.TabIndex = 16;
            this.CIRResolution.Text = "1.0";
            this.CIRResolution.TextAlign = HorizontalAlignment.Center;
            // 
            // CURResolution
            // 
            this.CURResolution.BackColor = System.Drawing.Color.Silver;
            this.CURResolution.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CURResolution.ForeColor = System.Drawing.Color.Black;
            this.CURResolution.Location = new System.Drawing.Point(562, 544);
            this.CURResolution.Multiline = true;
            this.CURResolution.Name = "CURResolution";
            this.CURResolution.Size = new System.Drawing.Size(109, 25);
            this.CURResolution.TabIndex = 17;
            this.CURResolution.Text = "1.0";
            this.CURResolution.TextAlign = HorizontalAlignment.Center;
            // 
            // Enable_Weaving
            // 
            this.Enable_Weaving.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.Enable_Weaving.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("Enable_Weaving.BackgroundImage")));
            this.Enable_Weaving.BackgroundImageLayout = ImageLayout.Stretch;
            this.Enable_Weaving.Location = new System.Drawing.Point(421, 115);
            this.Enable_Weaving.Name = "Enable_Weaving";
            this.Enable_Weaving.Size = new System.Drawing.Size(243, 29);
            this.Enable_Weaving.TabIndex = 18;
            this.Enable_Weaving.UseVisualStyleBackColor = false;
            // 
            // radioButton1
            // 
            this.radioButton1.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.radioButton1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("radioButton1.BackgroundImage")));
            this.radioButton1.BackgroundImageLayout = ImageLayout.Stretch;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(447, 159);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(192, 26);
            this.radioButton1.TabIndex = 19;
            this.radioButton1.TabStop = true;
            this.radioButton1.UseVisualStyleBackColor = false;
            // 
            // radioButton2
            // 
            this.radioButton2.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.radioButton2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("radioButton2.BackgroundImage")));
            this.radioButton2.BackgroundImageLayout = ImageLayout.Stretch;
            this.radioButton2.Location = new System.Drawing.Point(447, 191);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(192, 26);
            this.radioButton2.TabIndex = 20;
            this.radioButton2.UseVisualStyleBackColor = false;
            // 
            // radioButton3
            // 
            this.radioButton3.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.radioButton3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("radioButton3.BackgroundImage")));
            this.radioButton3.BackgroundImageLayout = ImageLayout.Stretch;
            this.radioButton3.Location = new System.Drawing.Point(447, 223);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new System.Drawing.Size(192, 26);
            this.radioButton3.TabIndex = 21;
            this.radioButton3.UseVisualStyleBackColor = false;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.panel1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel1.BackgroundImage")));
            this.panel1.BackgroundImageLayout = ImageLayout.Stretch;
            this.panel1.Controls.Add(this.Dwell);
            this.panel1.Controls.Add(this.Pitch);
            this.panel1.Controls.Add(this.Amplitude);
            this.panel1.Location = new System.Drawing.Point(416, 265);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(269, 156);
            this.panel1.TabIndex = 22;
            // 
            // Dwell
            // 
            this.Dwell.BackColor = System.Drawing.Color.Black;
            this.Dwell.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Dwell.ForeColor = System.Drawing.Color.White;
            this.Dwell.Location = new System.Drawing.Point(146, 109);
            this.Dwell.Multiline = true;
            this.Dwell.Name = "Dwell";
            this.Dwell.Size = new System.Drawing.Size(109, 25);
            this.Dwell.TabIndex = 18;
            this.Dwell.Text = "3.0";
            this.Dwell.TextAlign = HorizontalAlignment.Center;
            // 
            // Pitch
            // 
            this.Pitch.BackColor = System.Drawing.Color.Black;
            this.Pitch.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Pitch.ForeColor = System.Drawing.Color.White;
            this.Pitch.Location = new System.Drawing.Point(146, 68);
            this.Pitch.Multiline = true;
            this.Pitch.Name = "Pitch";
            this.Pitch.Size = new System.Drawing.Size(109, 25);
            this.Pitch.TabIndex = 17;
            this.Pitch.Text = "3.0";
            this.Pitch.TextAlign = HorizontalAlignment.Center;
            // 
            // Amplitude
            // 
            this.Amplitude.BackColor = System.Drawing.Color.Black;
            this.Amplitude.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Amplitude.ForeColor = System.Drawing.Color.White;
            this.Amplitude.Location = new System.Drawing.Point(146, 21);
            this.Amplitude.Multiline = true;
            this.Amplitude.Name = "Amplitude";
            this.Amplitude.Size = new System.Drawing.Size(109, 25);
            this.Amplitude.TabIndex = 16;
            this.Amplitude.Text = "3.0";
            this.Amplitude.TextAlign = HorizontalAlignment.Center;

            // 
            // Form Base Settings
            // 
            this.DoubleBuffered = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new System.Drawing.Size(1105, 730);
            this.Controls.Add(this.richTextBox1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.radioButton3);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.Enable_Weaving);
            this.Controls.Add(this.CURResolution);
            this.Controls.Add(this.CIRResolution);
            this.Controls.Add(this.LINResolution);
            this.Controls.Add(this.lblFilename);
            this.Controls.Add(this.btnSaveGCode);
            this.Controls.Add(this.btnGenerate);
            this.Controls.Add(this.btnLoadCSV);
            this.Controls.Add(this.chkAddQuotationMarks);
            this.Controls.Add(this.dgvRecord);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGenGCode";
            this.Text = "Teaching Data Converter";
            ((System.ComponentModel.ISupportInitialize)(this.dgvRecord)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
