/*
 * Converts 3-axis CNC G-code into robot joint-space G-code and runs robot G-code files, either in
 * simulation or on the connected controller, depending on the checkCont check box. It also opens
 * helper windows and switches the form between Simulation Mode and Control ON. While Control ON is
 * active, it polls the controller for joint angles every 80 ms. The conversion keeps CNC modal
 * state (motion mode, arc plane, G90/G91, feed) from line to line. It splits each move into
 * waypoints with GenerateCncSegmentPoints, solves IK for each waypoint at a fixed A/B/C
 * orientation, and writes the joint angles as numbered blocks. Mode switching and polling share
 * the _isSyncingPosition, _isInSyncStep and _wasMoving flags, and the start of the poll loop
 * depends on checkCont already being checked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using Fx3U_Modbus;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
        /// <summary>
        /// Reads the whole input and walks it once, writing the output as it goes. Motion lines
        /// become waypoint lists, and each reachable waypoint becomes one block holding six joint
        /// angles. The X..C words in the output are ikJoints[0..5], not Cartesian coordinates.
        /// Unreachable waypoints are counted and dropped. When conversion ends, a summary dialog
        /// shows the block count and the skipped count.
        /// </summary>
        private async Task ConvertCnc3AxisToRobotFileAsync(string inputFilePath, string outputFilePath,
            double offsetX, double offsetY, double offsetZ, double fixedA, double fixedB, double fixedC)
        {
            // A missing input file returns at once, with no message and no output file.
            if (!File.Exists(inputFilePath)) return;

            // Invariant culture makes every number read and written use '.' as the decimal point,
            // whatever the PC locale is.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            string inputFileName = Path.GetFileName(inputFilePath);

            // เก็บหัวข้อหน้าต่างเดิมไว้เพื่อแสดงสถานะการคำนวณแบบ Real-time บน Taskbar หรือ Title Bar
            string oldTitle = this.Text;

            // สำรองสถานะมุมหุ่นยนต์เดิมไว้ เพื่อไม่ให้หุ่นยนต์หัก/ช็อกสะบัดผิดจังหวะขณะตรวจสอบองศา
            double[] backupJoints = new double[6];
            // If _targetJoints is null or has fewer than six entries, the backup stays at 0 on
            // every joint, and the first IK seed is then all zeros.
            if (_targetJoints != null && _targetJoints.Length >= 6)
            {
                Array.Copy(_targetJoints, backupJoints, 6);
            }
            // currentJoints is the running IK seed and changes after every solved point. It is a
            // separate array so that backupJoints stays untouched for the restore after the file
            // is written.
            double[] currentJoints = new double[6];
            Array.Copy(backupJoints, currentJoints, 6);

            try
            {
                this.Cursor = Cursors.WaitCursor;
                
                // โหลดไฟล์ G-Code CNC ทั้งหมด
                string[] lines = File.ReadAllLines(inputFilePath);
                // totalLines is the divisor for the progress percentage. An empty file skips the
                // loop and writes only the header and the footer.
                int totalLines = lines.Length;

                // ดึงตำแหน่งหัวเครื่องมือ CNC เริ่มต้น
                double curToolX, curToolY, curToolZ, curToolC, curToolB, curToolA;
                // The orientation outputs curToolC, curToolB and curToolA are not used. Every
                // waypoint uses fixedA/B/C instead.
                GetCurrentToolPose(out curToolX, out curToolY, out curToolZ, out curToolC, out curToolB, out curToolA);

                // These values are modal like on a CNC controller: a G0–G3 word, plane or G90/G91
                // stays in force on later lines until another one replaces it.
                int currentGMode = 0; // โหมดเริ่มต้นคือ G0
                int currentArcPlane = 17; // ระนาบอ้างอิงเริ่มต้นคือ G17 (XY Plane)
                bool isRelativeMode = false; // ตรวจสอบโหมด Absolute (G90) หรือ Incremental (G91)
                // The feed starts from the form's current feed and is replaced only by a positive
                // F word.
                double currentFeedRate = GetCurrentFeedRate(); // อัตราการป้อนงานเริ่มต้น
                // Output block numbers go up by 10 per written block. D4 pads to four digits, so
                // N0010, N0020, …; numbers past 9999 simply get wider.
                int lineOutNumber = 10; // เริ่มเลขบรรทัดของไฟล์ใหม่ที่ N0010
                int convertedMoveCount = 0;
                int skippedUnreachableCount = 0;

                // false overwrites any existing output file instead of appending to it.
                using (StreamWriter sw = new StreamWriter(outputFilePath, false, Encoding.UTF8))
                {
                    // เขียน G-Code พื้นฐานสำหรับหุ่นยนต์
                    sw.WriteLine("%");
                    // Header lines are wrapped in parentheses, so a reader that treats '(' as a
                    // comment skips them.
                    sw.WriteLine("O1000 (CONVERTED FROM CNC 3-AXIS: " + inputFileName + ")");
                    sw.WriteLine("(OFFSET X:" + offsetX.ToString("F2", ci) + " Y:" + offsetY.ToString("F2", ci) + " Z:" + offsetZ.ToString("F2", ci) + " A:" + fixedA.ToString("F2", ci) + " B:" + fixedB.ToString("F2", ci) + " C:" + fixedC.ToString("F2", ci) + ")");
                    sw.WriteLine("(LINEAR STEP:" + CncLinearStepMm.ToString("F2", ci) + "mm | ARC G2/G3 STEP:" + CncArcStepMm.ToString("F2", ci) + "mm)");
                    sw.WriteLine("G90 G21 G94"); // ตั้งค่าอ้างอิงหุ่นยนต์เป็น Absolute, หน่วยมิลลิเมตร

                    for (int idx = 0; idx < totalLines; idx++)
                    {
                        // อัปเดตแถบสถานะทุก 200 บรรทัด เพื่อไม่ให้การสลับ Thread พิมพ์บนหน้าจอแสดงผลช้า
                        if (idx % 200 == 0)
                        {
                            int percent = totalLines > 0 ? (idx * 100 / totalLines) : 0;
                            this.Text = string.Format("PLUGIN.ROBOT [Converting CNC to Robot: {0}% ({1}/{2})]", percent, idx, totalLines);
                            // Awaiting here lets the UI message loop run, so the new title is
                            // painted and the window stays responsive. The continuation comes back
                            // to the UI thread, so setting this.Text and the cursor stays on that
                            // thread.
                            await Task.Delay(1); // ปล่อย thread ให้ประมวลผล UI ครั้งละ 1 ms
                        }

                        // Whole lines that start with %, (, O or ; are dropped before any parsing.
                        // These checks are case-sensitive.
                        string line = lines[idx].Trim();
                        if (string.IsNullOrEmpty(line) || line.StartsWith("%") || line.StartsWith("(") || line.StartsWith("O") || line.StartsWith(";"))
                            continue;

                        // ตัดคอมเมนต์ใน NC / Siemens ( ... ) และคอมเมนต์หลัง ;
                        int commentIdx = line.IndexOf('(');
                        // Everything from the first '(' or ';' is cut off. For example "G1 X10
                        // (cut) Y5" becomes "G1 X10", so words after an inline comment are lost.
                        if (commentIdx >= 0) line = line.Substring(0, commentIdx).Trim();
                        int semiIdx = line.IndexOf(';');
                        if (semiIdx >= 0) line = line.Substring(0, semiIdx).Trim();

                        // ตัดเลข N ของ G-Code CNC เดิมออก
                        line = Regex.Replace(line, @"^N\d+\s*", "", RegexOptions.IgnoreCase).Trim();
                        // A line that held only an N number is now empty and is skipped.
                        if (string.IsNullOrEmpty(line)) continue;

                        // 1. ตรวจจับ M30 / M2 สิ้นสุดโปรแกรม
                        if (Regex.IsMatch(line, @"\bM0*(2|30)(?!\d)", RegexOptions.IgnoreCase))
                        {
                            // M2, M30 and zero-padded forms such as M02 stop the conversion. The
                            // rest of the file is ignored, but the footer below is still written.
                            break;
                        }

                        // 2. ตรวจสอบโหมด G90 / G91 และระนาบพิกัดวงกลม: G17 / G18 / G19 ใน CNC
                        if (Regex.IsMatch(line, @"\bG90(?!\d)", RegexOptions.IgnoreCase)) isRelativeMode = false;
                        // Both checks run on every line, so a line carrying G90 and G91 ends in
                        // incremental mode.
                        if (Regex.IsMatch(line, @"\bG91(?!\d)", RegexOptions.IgnoreCase)) isRelativeMode = true;
                        // As with G90/G91, the last matching check wins: G19 beats G18, which
                        // beats G17, when several appear on one line.
                        if (Regex.IsMatch(line, @"\bG17(?!\d)", RegexOptions.IgnoreCase)) currentArcPlane = 17;
                        if (Regex.IsMatch(line, @"\bG18(?!\d)", RegexOptions.IgnoreCase)) currentArcPlane = 18;
                        if (Regex.IsMatch(line, @"\bG19(?!\d)", RegexOptions.IgnoreCase)) currentArcPlane = 19;

                        // 3. หน่วงเวลา G4 Pxx
                        Match dwellMatch = Regex.Match(line, @"\bG0*4(?!\d)\s*P([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        double dwellSec;
                        // Only G4 (or G04) followed directly by P with a positive value counts.
                        // For example "G4 P0.5" writes "G4 P0.500". The continue means no other
                        // word on that line is processed.
                        if (dwellMatch.Success && double.TryParse(dwellMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out dwellSec) && dwellSec > 0)
                        {
                            sw.WriteLine(string.Format(ci, "N{0:D4} G4 P{1:F3}", lineOutNumber, dwellSec));
                            lineOutNumber += 10;
                            continue;
                        }

                        // 4. ประมวลผลบรรทัดพิกัดเคลื่อนที่ G0, G1, G2, G3
                        MatchCollection gMatches = Regex.Matches(line, @"\bG0*([0123])(?!\d)", RegexOptions.IgnoreCase);
                        // Every G0–G3 word on the line, including G00/G01, sets the mode, and the
                        // last one wins. The (?!\d) guard stops G4, G10 or G17 from matching.
                        foreach (Match gm in gMatches)
                        {
                            int gVal;
                            if (int.TryParse(gm.Groups[1].Value, out gVal))
                            {
                                currentGMode = gVal;
                            }
                        }

                        // ดึงค่า Feed Rate (F)
                        bool hasNewFeed = false;
                        Match fMatch = Regex.Match(line, @"F([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        double parsedF;
                        // A zero, negative or unparsable F leaves the previous feed in force.
                        if (fMatch.Success && double.TryParse(fMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out parsedF) && parsedF > 0)
                        {
                            currentFeedRate = parsedF;
                            hasNewFeed = true;
                        }

                        // ดึงค่า Spindle Speed (S) และ สัญญาณสั่งเดิน/หยุดสปินเดิล M03 / M05
                        Match sMatch = Regex.Match(line, @"(?<![A-Za-z])S(\d+(?:\.\d+)?)", RegexOptions.IgnoreCase);
                        // The lookbehind only accepts an S that is not preceded by a letter.
                        bool hasM3 = Regex.IsMatch(line, @"\bM0*3(?!\d)", RegexOptions.IgnoreCase);
                        bool hasM5 = Regex.IsMatch(line, @"\bM0*5(?!\d)", RegexOptions.IgnoreCase);

                        // M3, or an S word without M5, writes a spindle-on block. M3 without S
                        // uses 1000. For example "S12000 M3" writes "M3 S12000". A line with both
                        // M3 and M5 writes both, M3 first.
                        if (hasM3 || (sMatch.Success && !hasM5))
                        {
                            string sVal = sMatch.Success ? sMatch.Groups[1].Value : "1000"; // ค่าความเร็วรอบมาตรฐาน 1000 RPM
                            sw.WriteLine(string.Format("N{0:D4} M3 S{1}", lineOutNumber, sVal));
                            lineOutNumber += 10;
                        }
                        if (hasM5)
                        {
                            sw.WriteLine(string.Format("N{0:D4} M5", lineOutNumber));
                            lineOutNumber += 10;
                        }

                        // ดึงพิกัดเป้าหมาย X, Y, Z
                        bool hasAxisMove = false;
                        // Axes not named on the line keep the current tool position, so "G1 X50"
                        // moves only X.
                        double targetX = curToolX;
                        double targetY = curToolY;
                        double targetZ = curToolZ;

                        Match xMatch = Regex.Match(line, @"X([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        double px;
                        if (xMatch.Success && double.TryParse(xMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out px))
                        {
                            // Absolute moves add the offset, and incremental moves add to the
                            // current position without the offset. With offsetX 300, "G90 X10"
                            // gives 310, and a following "G91 X10" gives 320.
                            targetX = isRelativeMode ? (curToolX + px) : (offsetX + px);
                            hasAxisMove = true;
                        }

                        Match yMatch = Regex.Match(line, @"Y([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        double py;
                        if (yMatch.Success && double.TryParse(yMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out py))
                        {
                            targetY = isRelativeMode ? (curToolY + py) : (offsetY + py);
                            hasAxisMove = true;
                        }

                        Match zMatch = Regex.Match(line, @"Z([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        double pz;
                        if (zMatch.Success && double.TryParse(zMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out pz))
                        {
                            targetZ = isRelativeMode ? (curToolZ + pz) : (offsetZ + pz);
                            hasAxisMove = true;
                        }

                        // ดึงค่า Arc Center / Radius I, J, K, R
                        bool hasI = false, hasJ = false, hasK = false, hasR = false;
                        // I, J, K and R are read independently of each other and of the motion
                        // mode. They only matter when the modal mode is 2 or 3.
                        double valI = 0, valJ = 0, valK = 0, valR = 0;

                        Match iMatch = Regex.Match(line, @"I([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        if (iMatch.Success && double.TryParse(iMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out valI)) hasI = true;

                        Match jMatch = Regex.Match(line, @"J([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        if (jMatch.Success && double.TryParse(jMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out valJ)) hasJ = true;

                        Match kMatch = Regex.Match(line, @"K([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        if (kMatch.Success && double.TryParse(kMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out valK)) hasK = true;

                        Match rMatch = Regex.Match(line, @"R([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        if (rMatch.Success && double.TryParse(rMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out valR)) hasR = true;

                        // A G2/G3 line that carries only X/Y/Z still reaches the generator through
                        // hasAxisMove, but with every arc flag false.
                        bool hasArcCommand = ((currentGMode == 2 || currentGMode == 3) && (hasI || hasJ || hasK || hasR));

                        // Lines with no axis or arc word write at most a standalone feed block.
                        // For example "F800" gives "F800.0".
                        if (!hasAxisMove && !hasArcCommand)
                        {
                            if (hasNewFeed)
                            {
                                sw.WriteLine(string.Format(ci, "N{0:D4} F{1:F1}", lineOutNumber, currentFeedRate));
                                lineOutNumber += 10;
                            }
                            continue;
                        }

                        // 5. คำนวณหุ่นยนต์รายพิกัด (Per-Point IK Sequential Conversion)
                        // ถ้าเป็นบรรทัดเส้นตรง G0/G1 จะแบ่งย่อยทุกๆ 2.0 mm
                        // ถ้าเป็นโค้ง G2/G3 จะแบ่งย่อยทุกๆ 1.0 mm ตามความยาวส่วนโค้ง
                        CncPoint3D startPt = new CncPoint3D(curToolX, curToolY, curToolZ);
                        CncPoint3D endPt = new CncPoint3D(targetX, targetY, targetZ);

                        // The returned points run from the current tool position toward endPt. The
                        // step lengths CncLinearStepMm and CncArcStepMm are the same values
                        // printed in the header.
                        List<CncPoint3D> waypoints = GenerateCncSegmentPoints(
                            currentGMode, currentArcPlane, startPt, endPt,
                            hasI, valI, hasJ, valJ, hasK, valK, hasR, valR,
                            CncLinearStepMm, CncArcStepMm);

                        // ประมวลผลและพิมพ์ลงไฟล์หุ่นยนต์ทีละจุดพิกัดอย่างต่อเนื่อง (Sequential)
                        foreach (CncPoint3D wp in waypoints)
                        {
                            double[] ikJoints;
                            // Each waypoint uses the caller's fixed orientation, and the seed is
                            // the last solved joint set, so consecutive solutions stay close to
                            // each other.
                            bool ikSuccess = InvokeProjectCalculateIK(wp.X, wp.Y, wp.Z, fixedA, fixedB, fixedC, currentJoints, out ikJoints);

                            // On failure the seed is left unchanged, so the next point is solved
                            // from the last reachable pose.
                            if (!ikSuccess || ikJoints == null)
                            {
                                skippedUnreachableCount++;
                                continue;
                            }

                            // อัปเดต Sequential Joint Seed เพื่อให้จุดถัดไปคำนวณลื่นไม่หักหรือสะบัด (Shortest Rotation Path)
                            Array.Copy(ikJoints, currentJoints, 6);

                            string robotGCodeLine;
                            // G0 blocks carry no feed. Every other mode, including G2/G3, is
                            // written as G1 with the current feed, because arcs have already been
                            // broken into points. ikJoints must hold at least six values.
                            if (currentGMode == 0)
                            {
                                robotGCodeLine = string.Format(ci, "N{0:D4} G0 X{1:F3} Y{2:F3} Z{3:F3} A{4:F3} B{5:F3} C{6:F3}",
                                    lineOutNumber, ikJoints[0], ikJoints[1], ikJoints[2], ikJoints[3], ikJoints[4], ikJoints[5]);
                            }
                            else
                            {
                                robotGCodeLine = string.Format(ci, "N{0:D4} G1 X{1:F3} Y{2:F3} Z{3:F3} A{4:F3} B{5:F3} C{6:F3} F{7:F1}",
                                    lineOutNumber, ikJoints[0], ikJoints[1], ikJoints[2], ikJoints[3], ikJoints[4], ikJoints[5], currentFeedRate);
                            }

                            sw.WriteLine(robotGCodeLine);
                            lineOutNumber += 10;
                            convertedMoveCount++;
                        }

                        // อัปเดตพิกัดหัวเครื่องมือ CNC ปัจจุบัน
                        curToolX = endPt.X;
                        // The CNC position moves to the programmed end point even if some or all
                        // waypoints were skipped, so later incremental moves stay on the
                        // programmed path.
                        curToolY = endPt.Y;
                        curToolZ = endPt.Z;
                    }

                    // 6. สิ้นสุดโปรแกรม หยุดสปินเดิล
                    sw.WriteLine(string.Format("N{0:D4} M5", lineOutNumber));
                    // The footer is written whether the loop ended on M2/M30 or at end of file, so
                    // the output always ends with M5, M30 and %.
                    lineOutNumber += 10;
                    sw.WriteLine(string.Format("N{0:D4} M30", lineOutNumber));
                    sw.WriteLine("%");
                }


                // คืนสภาวะองศาแขนหุ่นยนต์ท่าทางเดิม รีเฟรชภาพ 3D และแถบองศามุมแขนกลาง
                if (_targetJoints != null && _targetJoints.Length >= 6)
                {
                    // Puts back the joint targets saved before conversion. It then pushes them
                    // through the kinematics seed, the 3D model and the position fields so the
                    // display matches that pose.
                    Array.Copy(backupJoints, _targetJoints, 6);
                    SyncKinematicsLastJoints(_targetJoints);
                    UpdatePCFromWPos(_targetJoints);
                    UpdateAbsolutePositionUI(true);
                }

                this.Cursor = Cursors.Default;
                this.Text = oldTitle;

                // The skipped-point line and the warning icon only appear when at least one
                // waypoint was dropped.
                string warnText = skippedUnreachableCount > 0 ? 
                    string.Format("\n• จุดที่ข้าม (เกินระยะเอื้อม/ติด Safety Zone/ติด Limit): {0:N0} จุด", skippedUnreachableCount) : "";
                    
                // {0:N0} adds thousands separators in the current UI culture, for example 12,345.
                CustomMessageBox.Show(this, "แปลงไฟล์ G-Code CNC เป็น Code Robot สำเร็จเรียบร้อย!\n\n" +
                    "• ไฟล์ต้นฉบับ: " + inputFileName + "\n" +
                    "• บันทึกไว้ที่: " + outputFilePath + "\n" +
                    string.Format("• จำนวนบล็อกเคลื่อนที่ทั้งหมด (รวมจุดย่อยเส้นตรง/โค้ง G2-G3): {0:N0} บล็อก{1}\n\n", convertedMoveCount, warnText) +
                    "สามารถสั่งรันไฟล์นี้ได้ทันทีจากเมนู FILE -> Code .NC Robot ครับ", "Convert Complete", MessageBoxButtons.OK, skippedUnreachableCount > 0 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // Errors from reading, writing or IK end up here. The output file keeps whatever
                // was written before the failure, because the using block closes the writer.
                this.Cursor = Cursors.Default;
                this.Text = oldTitle;
                CustomMessageBox.Show(this, "เกิดข้อผิดพลาดในการแปลงไฟล์:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Creates the CodeRobot folder under the startup path so the dialog can open there. A
        /// license is only required when Control ON is checked, so simulation runs without one.
        /// </summary>
        private async void MenuRUNGCODE_Click(object sender, EventArgs e)
        {
            string codeRobotFolder = Path.Combine(Application.StartupPath, "CodeRobot");
            if (!Directory.Exists(codeRobotFolder))
            {
                Directory.CreateDirectory(codeRobotFolder);
            }

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "Select Robot / RoboDK G-Code File to Run";
                ofd.InitialDirectory = codeRobotFolder;
                ofd.Filter = "Robot & RoboDK NC Files (*.nc;*.cnc;*.txt;*.tap;*.gcode;*.pgf;*.pim)|*.nc;*.cnc;*.txt;*.tap;*.gcode;*.pgf;*.pim|All Files (*.*)|*.*";

                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    string selectedFileName = Path.GetFileName(ofd.FileName);
                    string fullFilePath = ofd.FileName;

                    // เมื่อเปิด Control ON (สั่งเดินเครื่องจริง) ต้องมีไลเซนส์ก่อน
                    if (checkCont != null && checkCont.Checked)
                    {
                        if (!LicenseManager.IsLicensed())
                        {
                            ShowLicenseActivationDialog();
                            return;
                        }
                    }

                    // Awaited inside an async void handler, so the UI stays live while the file
                    // runs.
                    await RunGCodeFileDirectAsync(fullFilePath, selectedFileName);
                }
            }
        }

        /// <summary>
        /// Runs a file in simulation when checkCont is unchecked or missing, and on the controller
        /// otherwise. The title shows the file name while it runs and a status afterwards.
        /// </summary>
        private async Task RunGCodeFileDirectAsync(string fullFilePath, string fileNameOnly)
        {
            if (!File.Exists(fullFilePath))
            {
                ShowAlert("ไม่พบไฟล์ G-Code:\n" + fullFilePath, "File Not Found", MessageBoxIcon.Warning);
                return;
            }

            // คืนค่าสถานะการรันจำลองให้เป็นไม่ทำงาน ก่อนสั่งเริ่มต้นรันตัวใหม่
            _isFileRunning = false;
            // The flag is cleared first, and the 50 ms wait lets other work on the UI thread run
            // before the new run begins.
            await Task.Delay(50);

            // === ตรวจสอบสถานะ Control ON/OFF (checkCont) ===
            bool isControlOn = (checkCont != null && checkCont.Checked);

            if (!isControlOn)
            {
                // 1. ถ้าสถานะ Control = OFF ➔ รันเฉพาะ Simulation Mode
                this.Text = "PLUGIN.ROBOT [Simulating G-Code: " + fileNameOnly + "]";
                await RunSimulationFromFileAsync(fullFilePath);
                // The form can be closed during the await, so the title is only set if it still
                // exists.
                if (!this.IsDisposed)
                {
                    this.Text = "PLUGIN.ROBOT Ver.2026.12.10 [Status: Simulation Mode]";
                }
            }
            else
            {
                // 2. ถ้าสถานะ Control = ON ➔ รันผ่านคอนโทรลเลอร์จริง
                this.Text = "PLUGIN.ROBOT [" + ActiveModeLabel + " Running: " + fileNameOnly + "]";
                await RunImcFromFileAsync(fullFilePath);
                if (!this.IsDisposed)
                {
                    this.Text = "PLUGIN.ROBOT [Status: " + ActiveModeLabel + " Connected]";
                }
            }
        }

        /// <summary>
        /// Opens the recording window non-modal, owned by this form. Size and position are set
        /// after Show, so they override wherever the window first appeared.
        /// </summary>
        private void contourFILEToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CSVEditor.FormRecord newForm = new CSVEditor.FormRecord(this);
            newForm.WindowState = FormWindowState.Normal;
            newForm.Show(this);
            newForm.Height = 700;
            newForm.Left = 700;
            newForm.Top = 64;
            newForm.Width = 584;
        }

        /// <summary>
        /// Same pattern as the recording window, with a larger window placed near the top-left.
        /// </summary>
        private void gENGCODEToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CSVEditor.FormGenGCode newForm = new CSVEditor.FormGenGCode(this);
            newForm.WindowState = FormWindowState.Normal;
            newForm.Show(this);
            newForm.Height = 768;
            newForm.Left = 80;
            newForm.Top = 0;
            newForm.Width = 1121;
        }

        /// <summary>
        /// Same size and placement as the recording window.
        /// </summary>
        private void waitStateProgramToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CSVEditor.FormWPS Wform = new CSVEditor.FormWPS(this);
            Wform.WindowState = FormWindowState.Normal;
            Wform.Show(this);
            Wform.Height = 700;
            Wform.Left = 700;
            Wform.Top = 64;
            Wform.Width = 584;
        }

        private void iOMONITORMenu_Click(object sender, EventArgs e)
        {
            OpenAndStartFormIMC();
        }

        /// <summary>
        /// Setup needs a license; without one the activation dialog is shown instead.
        /// </summary>
        private void cONFIGToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!LicenseManager.IsLicensed())
            {
                ShowLicenseActivationDialog();
                return;
            }
            FormSetup newForm = new FormSetup();
            newForm.WindowState = FormWindowState.Normal;
            newForm.Show(this);
            newForm.Height = 700;
            newForm.Left = 700;
            newForm.Top = 64;
            newForm.Width = 584;
        }
        /// <summary>
        /// Any exception while creating or showing the window is swallowed, so a failure leaves no
        /// message. This window has no owner.
        /// </summary>
        private void FX3U_Connection_Click(object sender, EventArgs e)
        {
            try
            {
                Fx3U_Modbus.FX3U_Connection newForm = new Fx3U_Modbus.FX3U_Connection();
                newForm.Show();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same silent-failure pattern as FX3U_Connection_Click, also with no owner window.
        /// </summary>
        private void FX3U_RW_Click(object sender, EventArgs e)
        {
            try
            {
                Fx3U_Modbus.FX3U_Communicationcs newForm = new Fx3U_Modbus.FX3U_Communicationcs();
                newForm.Show();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same silent-failure pattern, but shown with this form as owner.
        /// </summary>
        private void FX2N_Connection_Click(object sender, EventArgs e)
        {
            try
            {
                FX2N_Connection newForm = new FX2N_Connection();
                newForm.Show(this);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the form to Simulation Mode. Stopping the sync loop only clears its flag, so the
        /// loop exits at its next check. The controller is disconnected only if it is connected.
        /// Every UI control is null-checked before use.
        /// </summary>
        private void simToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StopPositionSyncLoop();
            if (_imcCtrl != null && _imcCtrl.IsConnected)
            {
                _imcCtrl.Disconnect();
            }

            if (checkCont != null) checkCont.Checked = false;
            if (Cont_ON != null) Cont_ON.Visible = false;
            if (Cont_OFF != null) Cont_OFF.Visible = true;
            if (groupGotoPoint != null) groupGotoPoint.Visible = true;
            if (txtCONTROL != null) txtCONTROL.Text = ActiveModeLabel + " Control";

            this.Text = "PLUGIN.ROBOT Ver.2026.12.10 [Status: Simulation Mode]";
        }

        /// <summary>
        /// Enables Control ON: checks the license, reloads settings, connects if needed, then
        /// starts position polling, forces a PC-to-board sync and starts the mobile server. A
        /// running sync loop blocks a second start.
        /// </summary>
        private async void controlONToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!LicenseManager.IsLicensed())
            {
                ShowLicenseActivationDialog();
                return;
            }

            if (_isSyncingPosition) return;
            _appSettings = SettingsManager.Load();

            // With no controller object, the labels fall back to EtherCAT, and the connect step
            // below fails.
            bool isDxl = (_imcCtrl != null && _imcCtrl.IsDynamixelMode);
            string modeName = isDxl ? "DYNAMIXEL" : "EtherCAT";

            // checkCont must be checked before StartPositionSyncLoop runs, because that loop
            // returns at once while it is unchecked.
            if (checkCont != null) checkCont.Checked = true;
            if (Cont_ON != null) Cont_ON.Visible = true;
            if (Cont_OFF != null) Cont_OFF.Visible = false;
            if (groupGotoPoint != null) groupGotoPoint.Visible = true;
            this.Text = "PLUGIN.ROBOT Ver.2026.12.10 [Status: Connecting " + modeName + "...]";
            if (txtCONTROL != null) txtCONTROL.Text = modeName + " Control";

            if (_imcCtrl == null || !_imcCtrl.IsConnected)
            {
                // Only tries to connect when not already connected. On failure the simulation
                // handler undoes the UI changes made above.
                bool ok = (_imcCtrl != null && _imcCtrl.Connect(-1, -1));
                if (!ok)
                {
                    simToolStripMenuItem_Click(null, null);
                    string errDetail = isDxl
                        ? "ไม่พบการเชื่อมต่อเซอร์โว DYNAMIXEL (ตรวจสอบพอร์ต USB-Serial COM, ไฟเลี้ยง 12V/5V และ Baud Rate 1,000,000 bps)\n" +
                          "ระบบสลับกลับเป็น Simulation Mode อัตโนมัติ"
                        : "ไม่พบการเชื่อมต่อไดรฟ์มอเตอร์ EtherCAT (ตรวจสอบสาย LAN และไดรเวอร์ WinPcap/Npcap)\n" +
                          "ระบบสลับกลับเป็น Simulation Mode อัตโนมัติ";
                    ShowAlert(errDetail, modeName + " Disconnected", MessageBoxIcon.Warning);
                    return;
                }
            }

            this.Text = "PLUGIN.ROBOT Ver.2026.12.10 [Status: " + modeName + " Connected]";
            // StartPositionSyncLoop is async void: it returns at its first await, so the sync and
            // server start follow without waiting for the loop to end.
            StartPositionSyncLoop();
            await ForceSyncPCToBoard(true);
            StartMobileServer();
        }
        #region Control
        /// <summary>
        /// Checks G_CMD1 (G0), then G_CMD3 (G92), then G_CMD2 (G1). If none is checked, it looks up
        /// radio buttons named radioG0 and radioG92 anywhere in the form, and returns G1 when
        /// nothing matches.
        /// </summary>
        private string GetSelectedGCodeMode()
        {
            if (G_CMD1 != null && G_CMD1.Checked) return "G0";
            else if (G_CMD3 != null && G_CMD3.Checked) return "G92";
            else if (G_CMD2 != null && G_CMD2.Checked) return "G1";
            else
            {
                Control[] g0Ctrls = this.Controls.Find("radioG0", true);
                if (g0Ctrls.Length > 0 && (g0Ctrls[0] as RadioButton)?.Checked == true) return "G0";
                Control[] g92Ctrls = this.Controls.Find("radioG92", true);
                if (g92Ctrls.Length > 0 && (g92Ctrls[0] as RadioButton)?.Checked == true) return "G92";
                return "G1";
            }
        }

        /// <summary>
        /// Does all its work synchronously and returns an already finished task on every path. It
        /// reads joint angles and decides whether the arm is moving, then queues the UI update with
        /// BeginInvoke.
        /// </summary>
        private Task SyncControllerPosition()
        {
            // A null checkCont does not stop the sync; only an explicitly unchecked box does.
            if (checkCont != null && !checkCont.Checked)
                return Task.CompletedTask;

            if (_isInSyncStep)
                return Task.CompletedTask;

            // Set before the try so the finally clears it on every early return below.
            _isInSyncStep = true;

            try
            {
                if (_imcCtrl == null || !_imcCtrl.IsConnected)
                    return Task.CompletedTask;

                double[] physicalDeg;
                bool statusRunning;
                if (!_imcCtrl.ReadPositionsDeg(out physicalDeg, out statusRunning))
                    return Task.CompletedTask;

                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
                // The axis count is capped at 6, and 6 is used when no machine model is loaded.
                // All six values are displayed, but only the first axisCount take part in change
                // detection.
                int axisCount = (Machine != null && Machine.NB_axe > 0) ? Math.Min(6, Machine.NB_axe) : 6;
                string[] posToDisplay = new string[6];
                bool positionChanged = false;

                for (int i = 0; i < 6; i++)
                {
                    // SCARA robots show joints 5 and 6 as 0. physicalDeg must hold at least six
                    // values.
                    double disp = (IsScaraRobot && i >= 4) ? 0 : physicalDeg[i];
                    posToDisplay[i] = disp.ToString("0.000", ci);

                    // The stored value only moves when the change exceeds 0.005°. From 10.000, a
                    // reading of 10.004 is ignored and 10.006 counts, so slow drift is caught once
                    // it adds up.
                    if (i < axisCount && Math.Abs(disp - _lastImcPos[i]) > 0.005)
                    {
                        positionChanged = true;
                        _lastImcPos[i] = disp;
                    }
                }

                // The arm counts as running if the controller says so or any checked axis moved
                // this tick.
                bool rawRun = (statusRunning || positionChanged);
                _motionState = rawRun ? "Run (" + ActiveModeLabel + ")" : "Idle (" + ActiveModeLabel + ")";
                string spindleData = _imcCtrl.CurrentSpindleRPM.ToString("0", ci);

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    // The UI work is queued, so _isInSyncStep is cleared before it actually runs
                    // on the UI thread.
                    this.BeginInvoke((Action)(() =>
                    {
                        if (Wpos1 != null) Wpos1.Text = posToDisplay[0];
                        if (Wpos2 != null) Wpos2.Text = posToDisplay[1];
                        if (Wpos3 != null) Wpos3.Text = posToDisplay[2];
                        if (Wpos4 != null) Wpos4.Text = posToDisplay[3];
                        if (Wpos5 != null) Wpos5.Text = posToDisplay[4];
                        if (Wpos6 != null) Wpos6.Text = posToDisplay[5];

                        if (!_isFileRunning) // ไม่อัปเดตแสดงผล Spindle RPM หากกำลังรัน Simulation G-Code
                        {
                            Control[] spindleCtrls = this.Controls.Find("Spindle", true);
                            TextBox txtSp = (spindleCtrls.Length > 0) ? spindleCtrls[0] as TextBox : null;
                            // The Spindle box is found by name on every tick and is left alone
                            // while focused, so user typing is not overwritten.
                            if (txtSp != null && !txtSp.Focused)
                            {
                                txtSp.Text = spindleData;
                            }
                        }

                        bool currentlyRunning = _motionState.StartsWith("Run");
                        // Re-parses the formatted strings, so the model gets values rounded to
                        // three decimals, with the SCARA zeros applied.
                        double[] jointsDegArr = new double[6];
                        for (int i = 0; i < 6; i++)
                        {
                            double.TryParse(posToDisplay[i], System.Globalization.NumberStyles.Any, ci, out jointsDegArr[i]);
                        }

                        // Also runs on the first idle tick after motion (_wasMoving), so the final
                        // resting pose is drawn. The toolpath is only recorded while moving
                        // outside a file run.
                        if (currentlyRunning || _wasMoving)
                        {
                            UpdatePCFromWPos(jointsDegArr);
                            UpdateSingularityVisualIndicator(jointsDegArr, false);

                            if (currentlyRunning && !_isFileRunning)
                            {
                                RecordToolpathFromJoints3D(jointsDegArr, false);
                            }
                        }
                        _wasMoving = currentlyRunning;
                    }));
                }
            }
            finally
            {
                _isInSyncStep = false;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs on the UI thread as an async void loop, about every 80 ms plus the step time. It
        /// ends when StopPositionSyncLoop clears the flag or checkCont is unchecked. The guard
        /// blocks a second loop.
        /// </summary>
        public async void StartPositionSyncLoop()
        {
            if (_isSyncingPosition || (checkCont != null && !checkCont.Checked)) return;
            _isSyncingPosition = true;

            while (_isSyncingPosition)
            {
                if (checkCont != null && !checkCont.Checked)
                {
                    _isSyncingPosition = false;
                    break;
                }

                await SyncControllerPosition();
                await Task.Delay(80);
            }
        }

        public void StopPositionSyncLoop()
        {
            // Only clears the flag; the loop notices after its current delay.
            _isSyncingPosition = false;
        }

        /// <summary>
        /// Element[i] for i = 1..NB_axe maps to currentWPos[i - 1], so currentWPos must hold at
        /// least NB_axe values. Elements beyond the array, or null ones, are skipped. It sets each
        /// axis value, fills the matching APos and trackBar controls, and repaints.
        /// </summary>
        private void UpdatePCFromWPos(double[] currentWPos)
        {
            if (Machine == null || Machine.Element == null)
                return;

            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

            for (int i = 1; i <= Machine.NB_axe; i++)
            {
                if (Machine.Element.Length <= i)
                    continue;

                Element3D elem = Machine.Element[i];
                if (elem == null)
                    continue;

                elem.Valeur_axe = currentWPos[i - 1];

                // While jogging or during a manual go-to-point, _targetJoints and Apos are not
                // overwritten, so the target being driven toward is kept.
                if ((jogTimer == null || !jogTimer.Enabled) && !_isManualGoPoint)
                {
                    _targetJoints[i - 1] = currentWPos[i - 1];
                    Apos[i - 1] = currentWPos[i - 1];
                }

                Control[] apCtrls = this.Controls.Find("APos" + i.ToString(), true);
                if (apCtrls.Length > 0 && apCtrls[0] is TextBox)
                {
                    TextBox tbApos = (TextBox)apCtrls[0];
                    if (!tbApos.Focused)
                        tbApos.Text = elem.Valeur_axe.ToString("F2", ci);
                }

                Control[] tbCtrls = this.Controls.Find("trackBar" + i.ToString(), true);
                if (tbCtrls.Length > 0 && tbCtrls[0] is TrackBar)
                {
                    TrackBar tb = (TrackBar)tbCtrls[0];
                    // The track bar holds hundredths of a degree: 12.345° gives 1234, because the
                    // cast truncates toward zero. An out-of-range value leaves the bar unchanged.
                    int newVal = (int)(elem.Valeur_axe * 100.0);
                    if (newVal >= tb.Minimum && newVal <= tb.Maximum)
                        tb.Value = newVal;
                }
            }

            // Invalidate asks the GL control to repaint with the new axis values.
            if (glControl1 != null)
                glControl1.Invalidate();

            // Skipped during jogging, matching the target protection above.
            if (jogTimer == null || !jogTimer.Enabled)
            {
                UpdateAbsolutePositionUI(false);
            }
        }
        #endregion
    }
}
