/*
 * Runs a robot program file line by line, either as an animated on-screen simulation or by sending
 * each move to a connected motion controller. ExecuteNcFileFromWSPAsync resolves the file inside
 * the CodeRobot folder and picks the runner from checkCont. Both runners share
 * TryParseUniversalRobotGCodeLine, which turns one line into a six-slot target built from the
 * current joints. The runners also share the fields _isFileRunning, which StopWspExecution clears
 * to abort, plus the WSP wait flags and the _roboDk* Cartesian state, which each run resets before
 * its first line. The two click handlers switch the UI between tool and joint mode, and
 * EnsureCleanDatFile normalises the header of a parameter file.
 */
using System;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
        /// <summary>
        /// Both run loops and the dwell wait poll _isFileRunning, so clearing it makes a running
        /// file return at its next line, frame or poll. A run ended this way never reaches the
        /// normal-completion branch, so NotifyWspSpindleZero is not called.
        /// </summary>
        public void StopWspExecution()
        {
            _isFileRunning = false;
            // Both WSP flags are cleared here as well, and ExecuteNcFileFromWSPAsync sets them
            // again before its next run.
            _wspWaitingForSpindleZero = false;
            _wspHasSeenNonZeroSpindle = false;
        }

        /// <summary>
        /// Resolves the name against the CodeRobot folder and rejects any path that lands outside
        /// it or does not exist. It then runs the file in simulation or on the controller.
        /// Exceptions that escape either runner arrive here, clear the WSP flags and are shown as
        /// an alert instead of being rethrown.
        /// </summary>
        public async Task ExecuteNcFileFromWSPAsync(string ncFileName)
        {
            try
            {
                // A null name becomes empty, which resolves to the CodeRobot folder itself, and
                // File.Exists then rejects it.
                string cleanFileName = (ncFileName ?? string.Empty).Trim();
                string codeRobotFolder = Path.GetFullPath(Path.Combine(Application.StartupPath, "CodeRobot"));
                string fullLocalPath = Path.GetFullPath(Path.Combine(codeRobotFolder, cleanFileName));
                // The prefix ends in exactly one separator. A sibling folder such as "CodeRobot2"
                // therefore fails the StartsWith test, as does a name like "..\x.nc" that
                // GetFullPath has already resolved upward.
                string codeRobotPrefix = codeRobotFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

                if (!fullLocalPath.StartsWith(codeRobotPrefix, StringComparison.OrdinalIgnoreCase) || !File.Exists(fullLocalPath))
                {
                    // Nothing will run, so no spindle-zero notification may be left pending.
                    _wspWaitingForSpindleZero = false;
                    ShowAlert("ไม่พบไฟล์ G-Code ในโฟลเดอร์ CodeRobot:\n" + fullLocalPath, "File Not Found", MessageBoxIcon.Warning);
                    return;
                }

                // A missing or unchecked checkCont selects the simulation path.
                bool isControlOn = (checkCont != null && checkCont.Checked);
                // The runner's finally block reads this flag after a normal completion to decide
                // whether to call NotifyWspSpindleZero.
                _wspWaitingForSpindleZero = true;
                _wspHasSeenNonZeroSpindle = false;

                if (!isControlOn)
                {
                    await RunSimulationFromFileAsync(fullLocalPath);
                }
                else
                {
                    this.Text = "PLUGIN.ROBOT [" + ActiveModeLabel + " WSP Running: " + cleanFileName + "]";
                    // RunImcFromFileAsync returns at once when no connected controller exists, and
                    // in that case nothing is moved.
                    await RunImcFromFileAsync(fullLocalPath);
                }
            }
            catch (Exception ex)
            {
                // Both runners use try/finally without catch, so errors such as File.ReadAllLines
                // failing surface here after the runner's cleanup has run.
                _wspWaitingForSpindleZero = false;
                _wspHasSeenNonZeroSpindle = false;
                ShowAlert("เกิดข้อผิดพลาดในการสั่งรันไฟล์ WSP: " + ex.Message, "WSP Run Error", MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Waits in slices of at most 50 ms and returns early once _isFileRunning is cleared or the
        /// form is disposed, so a stop is noticed within about one slice. Example: P2 becomes 2000
        /// ms, or 40 slices. P130 becomes 130 ms, as 50, 50 and 30. The OUT handling passes 0.25,
        /// which becomes 250 ms. Elapsed counts requested slices, so timer lag can make the real
        /// wait longer.
        /// </summary>
        private async Task DelayWithStopCheckAsync(double pValue)
        {
            if (pValue <= 0) return;

            // ตีความค่า P อัตโนมัติ:
            // ถ้า P <= 30 ถือว่าเป็น "วินาที" เช่น G4 P1 = 1 วินาที
            // ถ้า P > 30 ถือว่าเป็น "มิลลิวินาที" เช่น G4 P2000 = 2 วินาที
            int totalMs = (pValue <= 30.0) ? (int)Math.Round(pValue * 1000.0) : (int)Math.Round(pValue);

            int elapsed = 0;
            while (_isFileRunning && !this.IsDisposed && elapsed < totalMs)
            {
                // The last slice is shortened so elapsed ends exactly at totalMs.
                int step = Math.Min(50, totalMs - elapsed);
                await Task.Delay(step);
                elapsed += step;
            }
        }

        // =====================================================================
        // เช็คว่าไฟล์ ROBOTDK แบบคาร์ทีเซียน ตอนมันเป็น
        // =====================================================================
        private bool IsRoboDkCartesianFile(string[] lines)
        {
            // A null or empty file is treated as joint-style.
            if (lines == null || lines.Length == 0) return false;
            // A single match anywhere in the file, including inside comments, switches every X/Y/Z
            // line of the run into the Cartesian path. "Q1" also matches inside words like "Q10".
            return lines.Any(l => l.IndexOf("G101", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                 l.IndexOf("G07", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                 l.IndexOf("Q1", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Parses one program line into a six-slot target. It returns true only when a motion
        /// target was produced. targetJoints starts as a copy of currentJoints, so any slot the
        /// line does not name keeps its current value. currentGMode (0 rapid, 1 feed) and
        /// currentFeedRate are passed by ref and stay modal across lines. An OUT line returns false
        /// with hasOutCmd set. currentJoints must hold at least six values.
        /// </summary>
        private bool TryParseUniversalRobotGCodeLine(string rawLine, bool isRoboDkCartesian,
                                                     ref int currentGMode, ref double currentFeedRate,
                                                     double[] currentJoints,
                                                     out double[] targetJoints, out bool hasOutCmd,
                                                     out int outBitIndex, out bool outBitState,
                                                     out string outSpindleCode)
        {
            targetJoints = new double[6];
            Array.Copy(currentJoints, targetJoints, 6);

            hasOutCmd = false;
            outBitIndex = 0;
            outBitState = false;
            // "0" is the spindle code for every line that is not an OUT command.
            outSpindleCode = "0";

            if (string.IsNullOrWhiteSpace(rawLine)) return false;

            string line = rawLine.Trim();
            // Whole-line comments, "%" markers and VELOCITY lines are dropped before F parsing, so
            // a VELOCITY line never changes the feed.
            if (line.StartsWith(";") || line.StartsWith("//") || line.StartsWith("(") || line.StartsWith("%") || line.StartsWith("VELOCITY", StringComparison.OrdinalIgnoreCase))
                return false;

            // Trailing comments are cut in the order ";", "//", "(". For "G1 X5 ; end (a)", only
            // "G1 X5" remains.
            int semicolonIdx = line.IndexOf(';');
            if (semicolonIdx >= 0) line = line.Substring(0, semicolonIdx).Trim();
            int doubleSlashIdx = line.IndexOf("//", StringComparison.Ordinal);
            if (doubleSlashIdx >= 0) line = line.Substring(0, doubleSlashIdx).Trim();
            int bracketIdx = line.IndexOf('(');
            if (bracketIdx >= 0) line = line.Substring(0, bracketIdx).Trim();

            // Drops a leading block number, for example "N10 G1 X5" becomes "G1 X5".
            line = Regex.Replace(line, @"^N\d+\s*", "", RegexOptions.IgnoreCase).Trim();
            if (string.IsNullOrEmpty(line)) return false;

            // Program-number lines such as "O1000" carry no motion.
            if (Regex.IsMatch(line, @"^O\d+", RegexOptions.IgnoreCase))
            {
                return false;
            }

            // Example: OUT[3]=TRUE gives bit 3, state true and spindle code "31". OUT[12]=0 gives
            // "120". The early return means axis words on the same line are ignored.
            Match mOut = Regex.Match(line, @"OUT\s*\[\s*(\d+)\s*\]\s*=\s*(TRUE|FALSE|1|0)", RegexOptions.IgnoreCase);
            if (mOut.Success)
            {
                // If the digits overflow an int, TryParse leaves the bit index at 0.
                int.TryParse(mOut.Groups[1].Value, out outBitIndex);
                string valStr = mOut.Groups[2].Value.ToUpperInvariant();
                outBitState = (valStr == "TRUE" || valStr == "1");
                outSpindleCode = outBitIndex.ToString() + (outBitState ? "1" : "0");
                hasOutCmd = true;
                return false;
            }

            var culture = CultureInfo.InvariantCulture;

            // The lookbehind stops F from matching inside a word. A zero, negative or unparsable
            // value leaves the previous feed in place.
            Match mF = Regex.Match(line, @"(?<![A-Za-z])F\s*=?\s*([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
            if (mF.Success)
            {
                double fVal;
                if (double.TryParse(mF.Groups[1].Value, NumberStyles.Any, culture, out fVal) && fVal > 0)
                {
                    // On lines containing PH, a feed of 300 or less is multiplied by five, so F100
                    // becomes 500, while F400 stays 400.
                    if (line.IndexOf("PH", StringComparison.OrdinalIgnoreCase) >= 0 && fVal <= 300)
                    {
                        currentFeedRate = fVal * 5.0;
                    }
                    else
                    {
                        currentFeedRate = fVal;
                    }
                }
            }

            // JOINTS lines set rapid mode. LINEAR lines, and any other line containing PH, set
            // feed mode. The six named values are written straight into slots 0..5 in the order X,
            // Y, Z, PH, RH, RZ, with no kinematics applied.
            if (line.StartsWith("JOINTS", StringComparison.OrdinalIgnoreCase) ||
                line.StartsWith("LINEAR", StringComparison.OrdinalIgnoreCase) ||
                line.IndexOf("PH", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                currentGMode = line.StartsWith("JOINTS", StringComparison.OrdinalIgnoreCase) ? 0 : 1;
                string[] cartAxes = { "X", "Y", "Z", "PH", "RH", "RZ" };
                bool anyCart = false;
                for (int i = 0; i < 6; i++)
                {
                    // The leading \b keeps the Z in "RZ" and the H-style names from matching
                    // inside a longer name, because a word character sits right before them.
                    Match axisMatch = Regex.Match(line, @"\b" + cartAxes[i] + @"\s*=?\s*([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (axisMatch.Success)
                    {
                        double dVal;
                        if (double.TryParse(axisMatch.Groups[1].Value, NumberStyles.Any, culture, out dVal))
                        {
                            targetJoints[i] = dVal;
                            anyCart = true;
                        }
                    }
                }

                // SCARA arms use only slots 0..3, so slots 4 and 5 are held at zero on every path
                // that returns a target.
                if (anyCart && IsScaraRobot)
                {
                    targetJoints[4] = 0.0;
                    targetJoints[5] = 0.0;
                }
                // A LINEAR line with only an F word still updates mode and feed but reports no
                // move.
                return anyCart;
            }

            // Q1..Q6 set joints 1..6 directly. Example: "Q1=10 Q3=-20" changes slots 0 and 2 only.
            if (line.IndexOf("Q1", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                currentGMode = 0; // บังคับเป็น G0 ความเร็วสูงสุด เพราะไฟล์ UR เป็นการเคลื่อนที่แบบ JOINT
                bool anyJoint = false;

                for (int i = 0; i < 6; i++)
                {
                    Match qMatch = Regex.Match(line, @"\bQ" + (i + 1).ToString() + @"\s*=?\s*([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (qMatch.Success)
                    {
                        double dVal;
                        if (double.TryParse(qMatch.Groups[1].Value, NumberStyles.Any, culture, out dVal))
                        {
                            targetJoints[i] = dVal;
                            anyJoint = true;
                        }
                    }
                }

                if (anyJoint)
                {
                    if (IsScaraRobot)
                    {
                        targetJoints[4] = 0.0;
                        targetJoints[5] = 0.0;
                    }

                    // Records J2+J3+J5 of this pose as the pitch sum that later Cartesian lines
                    // keep. It also resets the Z reference, so the next Cartesian Z is measured
                    // from 220 again.
                    _roboDkPitchSumJ235 = targetJoints[1] + targetJoints[2] + targetJoints[4];
                    _roboDkLastCartesianZ = double.NaN;
                }
                return anyJoint;
            }

            // Accepts G0, G1 and G7 with leading zeros. G00 selects rapid, while G1, G01 and G07
            // select feed. The (?!\d) makes G10 and G101 no match, and other G numbers leave the
            // mode unchanged.
            Match mG = Regex.Match(line, @"\bG0*([017])(?!\d)", RegexOptions.IgnoreCase);
            if (mG.Success)
            {
                int gVal;
                if (int.TryParse(mG.Groups[1].Value, out gVal))
                {
                    currentGMode = (gVal == 0) ? 0 : 1;
                }
            }

            // X, Y, Z, A, B and C map to slots 0..5. The lookbehind keeps a letter inside a word
            // from being read as an axis.
            string[] axesArr = { "X", "Y", "Z", "A", "B", "C" };
            double[] parsed = new double[6];
            bool[] hasVal = new bool[6];
            bool any = false;

            for (int i = 0; i < 6; i++)
            {
                Match axisMatch = Regex.Match(line, @"(?<![A-Za-z])" + axesArr[i] + @"\s*=?\s*([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                if (axisMatch.Success)
                {
                    double dVal;
                    if (double.TryParse(axisMatch.Groups[1].Value, NumberStyles.Any, culture, out dVal))
                    {
                        parsed[i] = dVal;
                        hasVal[i] = true;
                        any = true;
                    }
                }
            }

            // A line with no axis words, such as "G1 F200", only updates the modal state.
            if (!any) return false;

            // Only the Z word is used in this branch, and X, Y, A, B and C values on the line are
            // ignored. The current pose comes from FK of currentJoints. Z is turned into a
            // relative change, and IK is solved at the same X, Y and orientation with only the
            // height changed.
            if (isRoboDkCartesian)
            {
                double fkX, fkY, fkZ_fresh, fkRX, fkRY, fkRZ;
                if (CalculateRobotFK(currentJoints, out fkX, out fkY, out fkZ_fresh, out fkRX, out fkRY, out fkRZ))
                {
                    // หาคำสั่งแกน Z แบบสัมพัทธ์ แม้ว่าไฟล์จะเป็น Absolute Z=220 ก็ตาม
                    double targetZ_abs = hasVal[2] ? parsed[2] : (double.IsNaN(_roboDkLastCartesianZ) ? 220.0 : _roboDkLastCartesianZ);
                    // With no earlier Z, Z=250 moves by 30 and a following Z=240 moves by -10. A
                    // line without Z keeps the file's last Z (220 before any), so it moves by 0.
                    double deltaZ = double.IsNaN(_roboDkLastCartesianZ) ? (targetZ_abs - 220.0) : (targetZ_abs - _roboDkLastCartesianZ);
                    // The reference advances before IK runs, so a line whose IK fails still
                    // becomes the base for the next line's change.
                    _roboDkLastCartesianZ = targetZ_abs;
                    // Example: FK gives Z 300 and the first line says Z=250, so the change is 30
                    // and IK targets Z 330.
                    double ikTargetZ = fkZ_fresh + deltaZ;

                    double[] ikAngles;
                    // An IK failure, or a NaN in joint 2, makes the method return false and the
                    // line causes no motion.
                    if (CalculateRobotIK(fkX, fkY, ikTargetZ, fkRX, fkRY, fkRZ, currentJoints, out ikAngles, false))
                    {
                        if (ikAngles != null && ikAngles.Length >= 6 && !double.IsNaN(ikAngles[1]))
                        {
                            if (IsScaraRobot)
                            {
                                targetJoints[0] = ikAngles[0];
                                targetJoints[1] = ikAngles[1];
                                targetJoints[2] = ikAngles[2];
                                targetJoints[3] = ikAngles[3];
                                targetJoints[4] = 0.0;
                                targetJoints[5] = 0.0;
                            }
                            else
                            {
                                // เซฟแกน J1 และ J4 ไว้ตามเดิม เพื่อกันอาการมุมแม็กบิดตัว (Wrist Flip)
                                targetJoints[0] = currentJoints[0];
                                // J5 is set so that J2+J3+J5 keeps the recorded sum. Example: sum
                                // 90 and IK gives J2=30, J3=40, so J5=20. The sum starts at 90
                                // each run and is replaced by each Q line.
                                targetJoints[1] = ikAngles[1];
                                targetJoints[2] = ikAngles[2];
                                targetJoints[3] = currentJoints[3];
                                targetJoints[4] = _roboDkPitchSumJ235 - (targetJoints[1] + targetJoints[2]);
                                targetJoints[5] = currentJoints[5];
                            }
                            return true;
                        }
                    }
                }
                return false;
            }
            else
            {
                // In joint-style files, X..C are joint values. Any slot the line omits keeps its
                // current value.
                for (int i = 0; i < 6; i++)
                {
                    if (hasVal[i])
                        targetJoints[i] = parsed[i];
                }

                if (IsScaraRobot)
                {
                    targetJoints[4] = 0.0;
                    targetJoints[5] = 0.0;
                }
                return true;
            }
        }

        /// <summary>
        /// Pushes one frame of joints to the display. The joint text boxes are only written while
        /// control mode is off. The singularity marker is raised only on non-SCARA arms whose
        /// kinematics applied a wrist lock last.
        /// </summary>
        private void UpdateSimulationFrameUI(double[] joints)
        {
            UpdatePCFromWPos(joints);
            if (checkCont == null || !checkCont.Checked)
            {
                // A machine with fewer than six axes updates only that many boxes. A missing
                // machine, or a zero axis count, falls back to six.
                int activeAxes = (Machine != null && Machine.NB_axe > 0) ? Math.Min(6, Machine.NB_axe) : 6;
                for (int a = 1; a <= activeAxes; a++)
                {
                    SetJointUIText(a, joints[a - 1]);
                }
            }

            UpdateSingularityVisualIndicator(joints, !IsScaraRobot && kinematics != null && kinematics.LastWristLockApplied);
            UpdateAbsolutePositionUI(true);
        }

        /// <summary>
        /// Simulates a file without hardware. Each line is first checked for M2/M30, G4 dwell and
        /// spindle words, then parsed for motion. Moves are interpolated in joint space, and the
        /// duration comes from the Euclidean joint distance at the feed in units per minute.
        /// Example: a rapid move uses 5000/min, which is 83.3/s, so a distance of 50 takes 600 ms.
        /// A feed of 100 gives 1.67/s, so the same distance takes 30 s.
        /// </summary>
        private async Task RunSimulationFromFileAsync(string filePath)
        {
            _isFileRunning = true;
            CultureInfo ci = CultureInfo.InvariantCulture;
            bool completedNormally = false;
            int activeAxes = (Machine != null && Machine.NB_axe > 0) ? Math.Min(6, Machine.NB_axe) : 6;

            // ล้างเส้น Toolpath เลเซอร์เดิมทิ้งก่อนเริ่มรันไฟล์ WSP ใหม่
            ClearToolpath3D();

            try
            {
                // The whole file is read up front. Its Cartesian flag is fixed for the run before
                // any line is parsed.
                string[] lines = File.ReadAllLines(filePath);
                bool isRoboDkCartesian = IsRoboDkCartesianFile(lines);

                _roboDkPitchSumJ235 = 90.0;
                _roboDkLastCartesianZ = double.NaN;

                double[] currentJoints = new double[6];
                // The run starts from _targetJoints, with SCARA slots 4 and 5 forced to zero.
                for (int i = 0; i < 6; i++) currentJoints[i] = (IsScaraRobot && i >= 4) ? 0.0 : _targetJoints[i];

                // The first toolpath point is recorded as a rapid point, so it is not drawn as a
                // cut.
                RecordToolpathFromJoints3D(currentJoints, true);

                int currentGMode = 1;
                double currentFeedRate = GetCurrentFeedRate();

                SetSpindleText("0");
                _wspHasSeenNonZeroSpindle = true;
                Stopwatch sw = new Stopwatch();

                foreach (string rawLine in lines)
                {
                    if (!_isFileRunning || this.IsDisposed) return;

                    string trimmed = rawLine.Trim();

                    // This pre-scan strips "(" before ";", and only M, G4 and S words left outside
                    // comments are acted on. The full raw line is still handed to the parser
                    // below.
                    if (!trimmed.StartsWith(";") && !trimmed.StartsWith("//") && !trimmed.StartsWith("("))
                    {
                        string noComment = trimmed;
                        int cIdx = noComment.IndexOf('(');
                        if (cIdx >= 0) noComment = noComment.Substring(0, cIdx).Trim();
                        int sIdx = noComment.IndexOf(';');
                        if (sIdx >= 0) noComment = noComment.Substring(0, sIdx).Trim();

                        // M2 or M30, including forms like M02 and M030, ends the file. Later lines
                        // are never read, and the run still counts as a normal completion.
                        if (Regex.IsMatch(noComment, @"\bM0*(2|30)(?!\d)", RegexOptions.IgnoreCase))
                        {
                            break;
                        }

                        // A G4 line with a P value only dwells, and any other words on it are
                        // skipped. A G4 without P falls through to the parser.
                        Match g4Match = Regex.Match(noComment, @"\bG0*4(?!\d)\s*P([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        double dwellVal;
                        if (g4Match.Success && double.TryParse(g4Match.Groups[1].Value, NumberStyles.Any, ci, out dwellVal))
                        {
                            await DelayWithStopCheckAsync(dwellVal);
                            continue;
                        }

                        // An S word wins over M5 on the same line. In simulation it only changes
                        // the displayed spindle value, and the line can still move the arm below.
                        Match sMatch = Regex.Match(noComment, @"(?<![A-Za-z])S(\d+(?:\.\d+)?)", RegexOptions.IgnoreCase);
                        if (sMatch.Success)
                        {
                            SetSpindleText(sMatch.Groups[1].Value);
                        }
                        else if (Regex.IsMatch(noComment, @"\bM0*5(?!\d)", RegexOptions.IgnoreCase))
                        {
                            SetSpindleText("0");
                        }
                    }

                    double[] targetJoints;
                    bool hasOutCmd;
                    int outBit;
                    bool outState;
                    string outSpindleCode;

                    bool hasMove = TryParseUniversalRobotGCodeLine(rawLine, isRoboDkCartesian, ref currentGMode, ref currentFeedRate,
                                                                   currentJoints, out targetJoints, out hasOutCmd, out outBit, out outState, out outSpindleCode);

                    // An OUT line shows its code, for example "31", and pauses 250 ms. It never
                    // moves the arm.
                    if (hasOutCmd)
                    {
                        SetSpindleText(outSpindleCode);
                        await DelayWithStopCheckAsync(0.25);
                        continue;
                    }

                    if (!hasMove) continue;

                    // Only active axes count. On a four-axis machine, changes in slots 4 and 5 add
                    // nothing to the distance or duration.
                    double sumSq = 0;
                    for (int a = 0; a < activeAxes; a++)
                    {
                        double diff = Math.Abs(targetJoints[a] - currentJoints[a]);
                        sumSq += diff * diff;
                    }
                    double distanceND = Math.Sqrt(sumSq);

                    // A near-zero move is skipped, and currentJoints keeps its old values.
                    if (distanceND < 0.0001) continue;

                    bool isRapidMove = (currentGMode == 0);
                    // Feed moves are floored at 50/min, so a very low F cannot stretch a move
                    // without bound.
                    double activeFeedPerMin = isRapidMove ? 5000.0 : Math.Max(50.0, currentFeedRate);
                    double speedPerSec = activeFeedPerMin / 60.0;
                    double durationMs = (distanceND / speedPerSec) * 1000.0;

                    // Short moves jump in one frame. Example: a rapid move of distance 1 takes 12
                    // ms, so the target is shown directly.
                    if (durationMs <= 20.0)
                    {
                        Array.Copy(targetJoints, currentJoints, 6);

                        RecordToolpathFromJoints3D(currentJoints, isRapidMove);

                        UpdateSimulationFrameUI(currentJoints);
                        await Task.Delay(12);
                    }
                    else
                    {
                        double[] startJoints = new double[6];
                        Array.Copy(currentJoints, startJoints, 6);
                        sw.Restart();

                        // Each frame lasts about 15 ms. ApplySCurve reshapes the linear time
                        // fraction, and slots beyond activeAxes stay at their start values until
                        // the final copy.
                        while (sw.Elapsed.TotalMilliseconds < durationMs)
                        {
                            if (!_isFileRunning || this.IsDisposed) return;

                            double rawT = sw.Elapsed.TotalMilliseconds / durationMs;
                            double t = ApplySCurve(rawT, durationMs);

                            for (int a = 0; a < activeAxes; a++)
                            {
                                currentJoints[a] = startJoints[a] + (targetJoints[a] - startJoints[a]) * t;
                            }

                            if (IsScaraRobot)
                            {
                                currentJoints[4] = 0.0;
                                currentJoints[5] = 0.0;
                            }

                            RecordToolpathFromJoints3D(currentJoints, isRapidMove);

                            UpdateSimulationFrameUI(currentJoints);
                            await Task.Delay(15);
                        }

                        // The loop ends before t reaches exactly 1, so the last frame snaps all
                        // six slots to the target.
                        Array.Copy(targetJoints, currentJoints, 6);
                        RecordToolpathFromJoints3D(currentJoints, isRapidMove);
                        UpdateSimulationFrameUI(currentJoints);
                    }
                }

                // A return from inside the loop skips this line, so a stopped run never counts as
                // completed.
                completedNormally = _isFileRunning;
            }
            finally
            {
                _isFileRunning = false;
                // Kinematics are re-synced to _targetJoints, not to the last simulated frame.
                SyncKinematicsLastJoints(_targetJoints);

                if (completedNormally)
                {
                    // The flag is read before it is cleared, so at most one notification follows
                    // each run.
                    bool shouldNotifyWsp = _wspWaitingForSpindleZero;
                    _wspWaitingForSpindleZero = false;
                    _wspHasSeenNonZeroSpindle = false;
                    SetSpindleText("0");

                    if (CmdPhone != null)
                    {
                        // This can run after an await off the UI thread, so the text box is
                        // updated through BeginInvoke when needed.
                        if (CmdPhone.InvokeRequired)
                            CmdPhone.BeginInvoke(new Action(() => CmdPhone.Text = "0"));
                        else
                            CmdPhone.Text = "0";
                    }

                    if (shouldNotifyWsp)
                    {
                        NotifyWspSpindleZero();
                    }
                }
            }
        }

        /// <summary>
        /// Runs a file on the connected controller. Without a connected controller it returns at
        /// once and leaves the flags as they were. In buffered mode, moves are queued and the code
        /// waits for idle motion before any dwell, spindle or output change, so those happen after
        /// the preceding moves. In unbuffered mode each move is sent on its own and position is
        /// polled until the arm arrives.
        /// </summary>
        private async Task RunImcFromFileAsync(string filePath)
        {
            if (_imcCtrl == null || !_imcCtrl.IsConnected) return;

            _isFileRunning = true;
            CultureInfo ci = CultureInfo.InvariantCulture;
            bool completedNormally = false;
            int activeAxes = (Machine != null && Machine.NB_axe > 0) ? Math.Min(6, Machine.NB_axe) : 6;
            bool isDxlBuffered = _imcCtrl.IsDynamixelMode;

            // ล้างเส้น Toolpath เลเซอร์เดิมทิ้งก่อนเริ่มรันไฟล์ WSP ใหม่
            ClearToolpath3D();

            try
            {
                SetSpindleText("0");
                _wspHasSeenNonZeroSpindle = true;

                int currentGMode = 1;
                double currentFeedRate = GetCurrentFeedRate();
                double[] currentJoints = new double[6];
                for (int i = 0; i < 6; i++) currentJoints[i] = (IsScaraRobot && i >= 4) ? 0.0 : _targetJoints[i];

                RecordToolpathFromJoints3D(currentJoints, true);

                string[] lines = File.ReadAllLines(filePath);
                bool isRoboDkCartesian = IsRoboDkCartesianFile(lines);

                _roboDkPitchSumJ235 = 90.0;
                _roboDkLastCartesianZ = double.NaN;

                foreach (string rawLine in lines)
                {
                    if (!_isFileRunning || this.IsDisposed) return;

                    string trimmed = rawLine.Trim();

                    if (!trimmed.StartsWith(";") && !trimmed.StartsWith("//") && !trimmed.StartsWith("("))
                    {
                        string noComment = trimmed;
                        int cIdx = noComment.IndexOf('(');
                        if (cIdx >= 0) noComment = noComment.Substring(0, cIdx).Trim();
                        int sIdx = noComment.IndexOf(';');
                        if (sIdx >= 0) noComment = noComment.Substring(0, sIdx).Trim();

                        if (Regex.IsMatch(noComment, @"\bM0*(2|30)(?!\d)", RegexOptions.IgnoreCase))
                        {
                            break;
                        }

                        Match g4Match = Regex.Match(noComment, @"\bG0*4(?!\d)\s*P([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                        double dwellVal;
                        if (g4Match.Success && double.TryParse(g4Match.Groups[1].Value, NumberStyles.Any, ci, out dwellVal))
                        {
                            // The queue is drained first, so the dwell happens at the arm's
                            // position rather than while earlier queued moves still play.
                            if (isDxlBuffered) await WaitForImcMotionIdleAsync(60000);
                            await DelayWithStopCheckAsync(dwellVal);
                            continue;
                        }

                        Match sMatch = Regex.Match(noComment, @"(?<![A-Za-z])S(\d+(?:\.\d+)?)", RegexOptions.IgnoreCase);
                        if (sMatch.Success)
                        {
                            if (isDxlBuffered) await WaitForImcMotionIdleAsync(60000);
                            double sVal;
                            if (double.TryParse(sMatch.Groups[1].Value, NumberStyles.Any, ci, out sVal))
                            {
                                // An S value above zero switches the output on with that value. S0
                                // switches it off.
                                _imcCtrl.SetSpindleOutput(sVal > 0, sVal);
                            }
                            SetSpindleText(sMatch.Groups[1].Value);
                        }
                        else if (Regex.IsMatch(noComment, @"\bM0*5(?!\d)", RegexOptions.IgnoreCase))
                        {
                            if (isDxlBuffered) await WaitForImcMotionIdleAsync(60000);
                            _imcCtrl.SetSpindleOutput(false, 0);
                            SetSpindleText("0");
                        }
                    }

                    double[] targetJoints;
                    bool hasOutCmd;
                    int outBit;
                    bool outState;
                    string outSpindleCode;

                    bool hasAxisMove = TryParseUniversalRobotGCodeLine(rawLine, isRoboDkCartesian, ref currentGMode, ref currentFeedRate,
                                                                       currentJoints, out targetJoints, out hasOutCmd, out outBit, out outState, out outSpindleCode);

                    if (hasOutCmd)
                    {
                        if (isDxlBuffered) await WaitForImcMotionIdleAsync(60000);

                        if (!_isFileRunning || this.IsDisposed) return;
                        // OUT numbers start at 1, while controller bits start at 0 and are clamped
                        // to 0..15. OUT[1] goes to bit 0, OUT[0] also to 0, and OUT[20] to 15.
                        short bitIdx = (short)Math.Max(0, Math.Min(15, outBit - 1));
                        _imcCtrl.SetGoutBit(0, bitIdx, outState);

                        double codeVal;
                        if (double.TryParse(outSpindleCode, NumberStyles.Any, ci, out codeVal))
                        {
                            // The spindle output is turned on with the numeric code for both
                            // states. OUT[3]=FALSE sends 30, and OUT[3]=TRUE sends 31.
                            _imcCtrl.SetSpindleOutput(true, codeVal);
                        }
                        SetSpindleText(outSpindleCode);
                        await DelayWithStopCheckAsync(0.25);
                        continue;
                    }

                    if (!hasAxisMove) continue;

                    if (IsScaraRobot)
                    {
                        targetJoints[4] = 0.0;
                        targetJoints[5] = 0.0;
                    }

                    // currentJoints takes the commanded target, not a measured position. The next
                    // line's unnamed slots and its Cartesian FK start from it.
                    Array.Copy(targetJoints, currentJoints, 6);
                    bool isRapidMove = (currentGMode == 0);

                    if (isDxlBuffered)
                    {
                        // This waits in 10 ms polls while the queue is full, so the queue is never
                        // overfilled. It stops waiting as soon as the run is stopped.
                        while (_isFileRunning && !this.IsDisposed && _imcCtrl.IsMotionQueueFull)
                        {
                            await Task.Delay(10);
                        }
                        if (!_isFileRunning || this.IsDisposed) return;

                        // Each buffered move adds one toolpath point at its commanded target. The
                        // loop does not wait for the move itself.
                        _imcCtrl.EnqueueLinear6Axis(targetJoints, currentFeedRate, isRapidMove);
                        RecordToolpathFromJoints3D(currentJoints, isRapidMove);

                        continue;
                    }

                    _imcCtrl.MoveLinear6Axis(targetJoints, currentFeedRate, isRapidMove);
                    RecordToolpathFromJoints3D(currentJoints, isRapidMove);
                    // A short pause before polling gives the controller time to report motion for
                    // the new move.
                    await Task.Delay(20);

                    // At most 600 polls about 25 ms apart, roughly 15 s or more. After that, or
                    // after a failed read, the next line runs even if the arm has not arrived.
                    // Arrival means every active axis is within 0.35 of its target with no motion
                    // reported.
                    int maxWaitLoops = 600;
                    while (_isFileRunning && !this.IsDisposed && maxWaitLoops-- > 0)
                    {
                        double[] actualDeg;
                        bool isMoving;
                        if (_imcCtrl.ReadPositionsDeg(out actualDeg, out isMoving))
                        {
                            bool allReached = true;
                            for (int a = 0; a < activeAxes; a++)
                            {
                                if (Math.Abs(actualDeg[a] - targetJoints[a]) > 0.35)
                                {
                                    allReached = false;
                                    break;
                                }
                            }
                            if (allReached && !isMoving) break;
                        }
                        else
                        {
                            break;
                        }
                        await Task.Delay(25);
                    }
                }

                // In buffered mode the queue is drained before the run counts as complete, so the
                // notification waits for the last move.
                if (_isFileRunning && isDxlBuffered)
                {
                    await WaitForImcMotionIdleAsync(60000);
                }

                completedNormally = _isFileRunning;
            }
            finally
            {
                _isFileRunning = false;
                try
                {
                    if (_imcCtrl != null && _imcCtrl.IsConnected)
                    {
                        // After a stop or an error the queue is cleared, so queued moves are
                        // dropped. The spindle output is switched off in every case, and
                        // exceptions here are swallowed so the remaining cleanup still runs.
                        if (!completedNormally) _imcCtrl.ClearMotionQueue();
                        _imcCtrl.SetSpindleOutput(false, 0);
                    }
                }
                catch { }

                SyncKinematicsLastJoints(_targetJoints);

                if (completedNormally)
                {
                    bool shouldNotifyWsp = _wspWaitingForSpindleZero;
                    _wspWaitingForSpindleZero = false;
                    _wspHasSeenNonZeroSpindle = false;
                    SetSpindleText("0");

                    if (CmdPhone != null)
                    {
                        if (CmdPhone.InvokeRequired)
                            CmdPhone.BeginInvoke(new Action(() => CmdPhone.Text = "0"));
                        else
                            CmdPhone.Text = "0";
                    }

                    if (shouldNotifyWsp)
                    {
                        NotifyWspSpindleZero();
                    }
                }
            }
        }

        /// <summary>
        /// Switches the UI to tool mode. It copies each TPos1..TPos6 box that parses as a number
        /// into Tpos, jogTargetPos and _tposBackup. A missing or unparsable box leaves that slot's
        /// old values.
        /// </summary>
        private void Tool_Mode_Click(object sender, EventArgs e)
        {
            if (Tool_Mode != null) Tool_Mode.Checked = true;
            if (Joint_Mode != null) Joint_Mode.Checked = false;

            if (ToolON != null) ToolON.Visible = true;
            if (ToolOFF != null) ToolOFF.Visible = false;

            if (JointOFF != null) JointOFF.Visible = true;
            if (JointON != null) JointON.Visible = false;

            CultureInfo culture = CultureInfo.InvariantCulture;
            for (int i = 0; i < 6; i++)
            {
                Control[] found = this.Controls.Find("TPos" + (i + 1), true);
                if (found.Length > 0 && found[0] is TextBox tb && double.TryParse(tb.Text, NumberStyles.Any, culture, out double val))
                {
                    Tpos[i] = val;
                    jogTargetPos[i] = val;
                    _tposBackup[i] = val;
                }
            }
        }

        /// <summary>
        /// Switches the UI to joint mode. It loads axis values from Machine.Element, which starts
        /// at index 1, into Apos, _targetJoints, _aposBackup and the APos boxes shown with two
        /// decimals. It then re-syncs kinematics so later moves start from these values.
        /// </summary>
        private void Joint_Mode_Click(object sender, EventArgs e)
        {
            if (Joint_Mode != null) Joint_Mode.Checked = true;
            if (Tool_Mode != null) Tool_Mode.Checked = false;

            if (JointOFF != null) JointOFF.Visible = false;
            if (JointON != null) JointON.Visible = true;

            if (ToolON != null) ToolON.Visible = false;
            if (ToolOFF != null) ToolOFF.Visible = true;

            CultureInfo culture = CultureInfo.InvariantCulture;

            int activeAxes = (Machine != null && Machine.NB_axe > 0) ? Math.Min(6, Machine.NB_axe) : 6;
            for (int j = 0; j < activeAxes; j++)
            {
                // Axes whose element is missing or out of range keep their previous values.
                if (Machine != null && Machine.Element != null && Machine.Element.Length > (j + 1) && Machine.Element[j + 1] != null)
                {
                    double val = Machine.Element[j + 1].Valeur_axe;
                    Apos[j] = val;
                    _targetJoints[j] = val;
                    _aposBackup[j] = val;

                    Control[] found = this.Controls.Find("APos" + (j + 1), true);
                    if (found.Length > 0 && found[0] is TextBox tb)
                    {
                        tb.Text = val.ToString("F2", culture);
                    }
                }
            }

            if (IsScaraRobot)
            {
                _targetJoints[4] = 0.0;
                _targetJoints[5] = 0.0;
                Apos[4] = 0.0;
                Apos[5] = 0.0;
            }

            SyncKinematicsLastJoints(_targetJoints);

            UpdateAbsolutePositionUI(true);
        }

        private void EnsureCleanDatFile(string iniPath)
        {
            try
            {
                if (!File.Exists(iniPath)) return;

                string text = File.ReadAllText(iniPath, Encoding.UTF8);

                text = text.TrimStart('\uFEFF', '\u200B', ' ', '\t', '\r', '\n');

                if (!text.StartsWith(";"))
                {
                    text = "; Robot Parameter Configuration File" + Environment.NewLine + text;
                }

                // The file is rewritten even when nothing changed.
                File.WriteAllText(iniPath, text, new UTF8Encoding(false));
            }
            catch
            {
            }
        }
    }
}
