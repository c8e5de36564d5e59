/*
 * Plays a three-axis CNC G-code file on the six-axis arm by turning each X/Y/Z tool target into
 * joint angles through inverse kinematics, with the tool orientation held fixed; it also converts
 * such a file to a robot program from a menu. The async player reads the file line by line and
 * keeps modal state (motion mode, arc plane, absolute or relative, feed). It expands each move
 * into waypoints with GenerateCncSegmentPoints. It then either animates them in simulation with
 * S-curve timing, streams them to a queued Dynamixel-mode controller, or sends them one at a time
 * and polls until each is reached. The _isFileRunning flag is the stop signal that every loop
 * polls; the finally block clears it, turns the spindle off and resyncs kinematics. The menu
 * handler collects file names and an optional work offset from the current tool pose, then hands
 * them to ConvertCnc3AxisToRobotFileAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using OpenTK.Graphics.OpenGL;
using ROBOTARM6DOF;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
		#region === CNC 3-AXIS G-CODE PLAYING (WITH TPOS + IK) ===
        /// <summary>
        /// fixedA, fixedB and fixedC go unchanged into every IK call, so only position varies. The
        /// offsets apply to absolute coordinates only, because relative moves add to the current
        /// pose. A missing file returns before any state is touched.
        /// </summary>
        private async System.Threading.Tasks.Task RunCnc3AxisGCodeWithIKAsync(string filePath, double offsetX, double offsetY, double offsetZ, double fixedA, double fixedB, double fixedC)
        {
            if (!File.Exists(filePath)) return;

            // Setting the flag false and waiting 50 ms lets any earlier run, whose loops poll
            // _isFileRunning every 12 to 15 ms, see the stop and exit before this run sets it
            // true again.
            _isFileRunning = false;
            await System.Threading.Tasks.Task.Delay(50);
            _isFileRunning = true;
            // Invariant culture makes "1.5" parse as one and a half even when the system locale
            // uses a comma as the decimal separator.
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
            string fileNameOnly = Path.GetFileName(filePath);
            // Read once, so toggling the checkbox during a run does not switch between the
            // simulation and controller paths.
            bool isControlOn = (checkCont != null && checkCont.Checked);
            int unreachableCount = 0;
            // Sets how many joints the position check compares, capped at six. NB_axe 8 gives 6
            // and NB_axe 5 gives 5; a null Machine or a non-positive count gives 6.
            int activeAxes = (Machine != null && Machine.NB_axe > 0) ? Math.Min(6, Machine.NB_axe) : 6;
            // The finally block reads this to decide whether leftover queued controller motion
            // must be cleared.
            bool completedNormally = false;

            ClearToolpath3D();

            try
            {
                string[] lines = File.ReadAllLines(filePath);

                double[] currentJoints = new double[6];
                // currentJoints starts as a copy of _targetJoints and seeds each IK solve. Every
                // successful solve overwrites it, so the next solve starts near the last pose.
                for (int i = 0; i < 6; i++) currentJoints[i] = _targetJoints[i];

                double curToolX, curToolY, curToolZ, curToolC, curToolB, curToolA;
                GetCurrentToolPose(out curToolX, out curToolY, out curToolZ, out curToolC, out curToolB, out curToolA);
                // Records the starting tool position as the first toolpath point before any line
                // is parsed.
                RecordToolpathPoint3D(curToolX, curToolY, curToolZ, true);

                // Modal defaults are G0 motion, G17 (XY) arc plane and absolute coordinates; each
                // lasts across lines until a later line changes it.
                int currentGMode = 0;
                int currentArcPlane = 17;
                bool isRelativeMode = false;
                // Feed comes from the UI until an F word replaces it.
                double currentFeedRate = GetCurrentFeedRate();

                // A single stopwatch is restarted for each simulated segment.
                System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

                foreach (string rawLine in lines)
                {
                    // Checked once per line, so a stop request or a closed form ends parsing.
                    if (!_isFileRunning || this.IsDisposed) break;

                    string line = rawLine.Trim();
                    // Skips whole-line comments, % tape markers and O program-number lines. The O
                    // test is case-sensitive.
                    if (string.IsNullOrEmpty(line) || line.StartsWith("%") || line.StartsWith("(") || line.StartsWith("O") || line.StartsWith(";")) continue;

                    int commentIdx = line.IndexOf('(');
                    // Cuts trailing comments, parenthesis first and then semicolon: "G1 X10 (cut)
                    // ; note" becomes "G1 X10".
                    if (commentIdx >= 0) line = line.Substring(0, commentIdx).Trim();
                    int semiIdx = line.IndexOf(';');
                    if (semiIdx >= 0) line = line.Substring(0, semiIdx).Trim();

                    // Drops a leading block number, so "N120 G1 X5" becomes "G1 X5". A line
                    // holding only "N120" becomes empty and is skipped.
                    line = Regex.Replace(line, @"^N\d+\s*", "", RegexOptions.IgnoreCase).Trim();
                    if (string.IsNullOrEmpty(line)) continue;

                    // Matches M2, M02, M30 and M030 but not M20 or M300, because the lookahead
                    // rejects a following digit. Breaking here still runs the post-loop drain, and
                    // the run counts as completed.
                    if (Regex.IsMatch(line, @"\bM0*(2|30)(?!\d)", RegexOptions.IgnoreCase))
                    {
                        SetSpindleText("0");
                        break;
                    }

                    // Each modal word is tested on its own. If one line holds both G90 and G91,
                    // G91 wins because it is checked later; the same applies to G17, G18 and G19.
                    if (Regex.IsMatch(line, @"\bG90(?!\d)", RegexOptions.IgnoreCase)) isRelativeMode = false;
                    if (Regex.IsMatch(line, @"\bG91(?!\d)", RegexOptions.IgnoreCase)) isRelativeMode = true;
                    if (Regex.IsMatch(line, @"\bG17(?!\d)", RegexOptions.IgnoreCase)) currentArcPlane = 17;
                    if (Regex.IsMatch(line, @"\bG18(?!\d)", RegexOptions.IgnoreCase)) currentArcPlane = 18;
                    if (Regex.IsMatch(line, @"\bG19(?!\d)", RegexOptions.IgnoreCase)) currentArcPlane = 19;

                    // A dwell needs a P value above zero, and that number goes to
                    // DelayWithStopCheckAsync unchanged. The continue means any other word on a
                    // dwell line is ignored.
                    Match dwellMatch = Regex.Match(line, @"\bG0*4(?!\d)\s*P([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (dwellMatch.Success && double.TryParse(dwellMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out double dwellVal) && dwellVal > 0)
                    {
                        // In Dynamixel mode, queued motion is drained first, so the pause happens
                        // after the robot has actually arrived.
                        if (isControlOn && _imcCtrl != null && _imcCtrl.IsDynamixelMode) await WaitForImcMotionIdleAsync(60000);
                        await DelayWithStopCheckAsync(dwellVal);
                        continue;
                    }

                    // Accepts G0 to G3 with leading zeros (G01) but not G10 or G17. If several
                    // appear on one line, the last sets the mode.
                    MatchCollection gMatches = Regex.Matches(line, @"\bG0*([0123])(?!\d)", RegexOptions.IgnoreCase);
                    foreach (Match gm in gMatches)
                    {
                        if (int.TryParse(gm.Groups[1].Value, out int gVal)) currentGMode = gVal;
                    }

                    Match fMatch = Regex.Match(line, @"F([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    // F0 or a negative F is ignored, and the previous feed stays in force.
                    if (fMatch.Success && double.TryParse(fMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out double parsedF) && parsedF > 0)
                    {
                        currentFeedRate = parsedF;
                    }

                    // Requires that no letter sits directly before S, so the S inside another word
                    // is not read as spindle speed.
                    Match sMatch = Regex.Match(line, @"(?<![A-Za-z])S(\d+(?:\.\d+)?)", RegexOptions.IgnoreCase);
                    bool hasM3 = Regex.IsMatch(line, @"\bM0*3(?!\d)", RegexOptions.IgnoreCase);
                    bool hasM5 = Regex.IsMatch(line, @"\bM0*5(?!\d)", RegexOptions.IgnoreCase);

                    // M5 takes precedence, so a line carrying both M5 and S or M3 turns the
                    // spindle off.
                    if (hasM5)
                    {
                        if (isControlOn && _imcCtrl != null && _imcCtrl.IsConnected)
                        {
                            if (_imcCtrl.IsDynamixelMode) await WaitForImcMotionIdleAsync(60000);
                            _imcCtrl.SetSpindleOutput(false, 0);
                        }
                        SetSpindleText("0");
                    }
                    else if (sMatch.Success || hasM3)
                    {
                        // M3 without an S word uses "1000" as the speed text. On the controller,
                        // S0 switches the output off because on/off comes from sVal > 0.
                        string sValStr = sMatch.Success ? sMatch.Groups[1].Value : "1000";
                        // In Dynamixel mode the spindle change waits until queued motion finishes,
                        // so it does not switch while earlier cuts are still running.
                        if (isControlOn && _imcCtrl != null && _imcCtrl.IsConnected && double.TryParse(sValStr, System.Globalization.NumberStyles.Any, ci, out double sVal))
                        {
                            if (_imcCtrl.IsDynamixelMode) await WaitForImcMotionIdleAsync(60000);
                            _imcCtrl.SetSpindleOutput(sVal > 0, sVal);
                        }
                        SetSpindleText(sValStr);
                    }

                    bool hasAxisMove = false;
                    // Targets start at the current pose, so an axis missing from the line keeps
                    // its position.
                    double targetX = curToolX, targetY = curToolY, targetZ = curToolZ;

                    Match xMatch = Regex.Match(line, @"X([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (xMatch.Success && double.TryParse(xMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out double px))
                    {
                        // Absolute X10 with offsetX 200 gives 210; relative X10 from 205 gives
                        // 215.
                        targetX = isRelativeMode ? curToolX + px : offsetX + px;
                        hasAxisMove = true;
                    }

                    Match yMatch = Regex.Match(line, @"Y([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (yMatch.Success && double.TryParse(yMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out double py))
                    {
                        targetY = isRelativeMode ? curToolY + py : offsetY + py;
                        hasAxisMove = true;
                    }

                    Match zMatch = Regex.Match(line, @"Z([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (zMatch.Success && double.TryParse(zMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out double pz))
                    {
                        targetZ = isRelativeMode ? curToolZ + pz : offsetZ + pz;
                        hasAxisMove = true;
                    }

                    // I, J, K and R are parsed on every line but only make an arc command under G2
                    // or G3.
                    bool hasI = false, hasJ = false, hasK = false, hasR = false;
                    double valI = 0, valJ = 0, valK = 0, valR = 0;

                    Match iMatch = Regex.Match(line, @"I([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (iMatch.Success && double.TryParse(iMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out valI)) hasI = true;

                    Match jMatch = Regex.Match(line, @"J([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (jMatch.Success && double.TryParse(jMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out valJ)) hasJ = true;

                    Match kMatch = Regex.Match(line, @"K([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (kMatch.Success && double.TryParse(kMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out valK)) hasK = true;

                    Match rMatch = Regex.Match(line, @"R([-+]?(?:\d+\.?\d*|\.\d+))", RegexOptions.IgnoreCase);
                    if (rMatch.Success && double.TryParse(rMatch.Groups[1].Value, System.Globalization.NumberStyles.Any, ci, out valR)) hasR = true;

                    bool hasArcCommand = (currentGMode == 2 || currentGMode == 3) && (hasI || hasJ || hasK || hasR);

                    // A line with no axis or arc word, such as "F500" or "M3 S1000", only updates
                    // modal state and the spindle.
                    if (!hasAxisMove && !hasArcCommand)
                    {
                        continue;
                    }

                    CncPoint3D startPt = new CncPoint3D(curToolX, curToolY, curToolZ);
                    CncPoint3D endPt = new CncPoint3D(targetX, targetY, targetZ);

                    // The step sizes set how finely lines and arcs are cut into waypoints. The
                    // simulation puts startPt in front of this list, so the list is taken to begin
                    // after the start point.
                    List<CncPoint3D> waypoints = GenerateCncSegmentPoints(currentGMode, currentArcPlane, startPt, endPt, hasI, valI, hasJ, valJ, hasK, valK, hasR, valR, CncLinearStepMm, CncArcStepMm);

                    // An empty list leaves the current pose unchanged.
                    if (waypoints.Count == 0)
                    {
                        continue;
                    }

                    // G0 selects the fixed simulation rapid speed and is passed along to mark
                    // recorded points and controller moves.
                    bool isRapidMove = (currentGMode == 0);

                    if (!isControlOn)
                    {
                        this.Text = $"PLUGIN.ROBOT [CNC 3-Axis IK Sim: {fileNameOnly} | {line}]";

                        List<CncPoint3D> pathPts = new List<CncPoint3D>(waypoints.Count + 1);
                        pathPts.Add(startPt);
                        pathPts.AddRange(waypoints);

                        // cumDist holds the running path length. Points (0,0,0), (3,4,0) and
                        // (3,4,12) give 0, 5 and 17.
                        double[] cumDist = new double[pathPts.Count];
                        cumDist[0] = 0.0;
                        for (int k = 1; k < pathPts.Count; k++)
                        {
                            double segD = Math.Sqrt(Math.Pow(pathPts[k].X - pathPts[k - 1].X, 2) + Math.Pow(pathPts[k].Y - pathPts[k - 1].Y, 2) + Math.Pow(pathPts[k].Z - pathPts[k - 1].Z, 2));
                            cumDist[k] = cumDist[k - 1] + segD;
                        }

                        double totalDist = cumDist[pathPts.Count - 1];
                        // Rapids use a fixed 5000 mm/min, and feeds are floored at 10 mm/min so
                        // the duration stays finite.
                        double activeFeedPerMin = isRapidMove ? 5000.0 : Math.Max(10.0, currentFeedRate);
                        // 50 mm at F600 is 10 mm/s, which gives 5000 ms. A 1 mm rapid gives 1 /
                        // (5000 / 60) s = 12 ms.
                        double totalDurationMs = (totalDist / (activeFeedPerMin / 60.0)) * 1000.0;

                        // Moves of 20 ms or less jump straight to the end with one IK solve. The
                        // pose still advances to the end even if that solve fails.
                        if (totalDurationMs <= 20.0)
                        {
                            double[] endJoints;
                            if (InvokeProjectCalculateIK(endPt.X, endPt.Y, endPt.Z, fixedA, fixedB, fixedC, currentJoints, out endJoints))
                            {
                                Array.Copy(endJoints, currentJoints, 6);
                                RecordToolpathPoint3D(endPt.X, endPt.Y, endPt.Z, isRapidMove);
                                UpdateSimulationFrameUI(currentJoints);
                            }
                            else unreachableCount++;
                            await System.Threading.Tasks.Task.Delay(12);
                            curToolX = endPt.X; curToolY = endPt.Y; curToolZ = endPt.Z;
                            continue;
                        }

                        sw.Restart();
                        int segIdx = 1;

                        while (sw.Elapsed.TotalMilliseconds < totalDurationMs)
                        {
                            if (!_isFileRunning || this.IsDisposed) break;

                            // rawRatio runs from 0 to 1 over the segment's time. ApplySCurve
                            // reshapes it, and the result scaled by totalDist is how far along the
                            // path the tool should be.
                            double rawRatio = sw.Elapsed.TotalMilliseconds / totalDurationMs;
                            double smoothedRatio = ApplySCurve(rawRatio, totalDurationMs);
                            double targetDist = smoothedRatio * totalDist;

                            while (segIdx < pathPts.Count - 1 && cumDist[segIdx] < targetDist) segIdx++;

                            double segLen = cumDist[segIdx] - cumDist[segIdx - 1];
                            // A zero-length segment maps straight to its end point, and clamping
                            // keeps the interpolation inside the segment.
                            double localT = segLen > 1e-6 ? (targetDist - cumDist[segIdx - 1]) / segLen : 1.0;
                            localT = Math.Max(0.0, Math.Min(1.0, localT));

                            double ix = pathPts[segIdx - 1].X + (pathPts[segIdx].X - pathPts[segIdx - 1].X) * localT;
                            double iy = pathPts[segIdx - 1].Y + (pathPts[segIdx].Y - pathPts[segIdx - 1].Y) * localT;
                            double iz = pathPts[segIdx - 1].Z + (pathPts[segIdx].Z - pathPts[segIdx - 1].Z) * localT;

                            double[] stepJoints;
                            // A failed IK on an intermediate frame is skipped without being
                            // counted; only end-point failures add to unreachableCount.
                            if (InvokeProjectCalculateIK(ix, iy, iz, fixedA, fixedB, fixedC, currentJoints, out stepJoints))
                            {
                                Array.Copy(stepJoints, currentJoints, 6);
                                RecordToolpathPoint3D(ix, iy, iz, isRapidMove);
                                UpdateSimulationFrameUI(currentJoints);
                            }
                            await System.Threading.Tasks.Task.Delay(15);
                        }

                        // Snaps to the exact end point, since the timed loop can exit short of it.
                        // This is skipped when the run was stopped.
                        if (_isFileRunning && !this.IsDisposed)
                        {
                            double[] finalJoints;
                            if (InvokeProjectCalculateIK(endPt.X, endPt.Y, endPt.Z, fixedA, fixedB, fixedC, currentJoints, out finalJoints))
                            {
                                Array.Copy(finalJoints, currentJoints, 6);
                                RecordToolpathPoint3D(endPt.X, endPt.Y, endPt.Z, isRapidMove);
                                UpdateSimulationFrameUI(currentJoints);
                            } else unreachableCount++;
                        }

                        // Advances to the end point even after a stop or failed IK; the next line
                        // then exits at the stop check.
                        curToolX = endPt.X; curToolY = endPt.Y; curToolZ = endPt.Z;
                    }
                    else if (_imcCtrl != null && _imcCtrl.IsConnected)
                    {
                        this.Text = $"PLUGIN.ROBOT [{ActiveModeLabel} CNC-IK Running: {fileNameOnly} | {line}]";

                        // Dynamixel mode enqueues every waypoint without waiting for motion,
                        // throttling only while the controller reports a full queue.
                        if (_imcCtrl.IsDynamixelMode)
                        {
                            foreach (CncPoint3D wp in waypoints)
                            {
                                if (!_isFileRunning || this.IsDisposed) break;

                                double[] ikJoints;
                                if (!InvokeProjectCalculateIK(wp.X, wp.Y, wp.Z, fixedA, fixedB, fixedC, currentJoints, out ikJoints))
                                {
                                    // A skipped waypoint does not advance curTool, so a later
                                    // relative move is measured from the last reached point.
                                    unreachableCount++;
                                    continue;
                                }

                                while (_isFileRunning && !this.IsDisposed && _imcCtrl.IsMotionQueueFull)
                                    await System.Threading.Tasks.Task.Delay(10);

                                // Rechecked because a stop can arrive while waiting for queue
                                // space.
                                if (!_isFileRunning || this.IsDisposed) break;

                                Array.Copy(ikJoints, currentJoints, 6);
                                RecordToolpathPoint3D(wp.X, wp.Y, wp.Z, isRapidMove);
                                _imcCtrl.EnqueueLinear6Axis(ikJoints, currentFeedRate, isRapidMove);
                                curToolX = wp.X;
                                curToolY = wp.Y;
                                curToolZ = wp.Z;
                            }
                        }
                        else
                        {
                            // Direct mode sends one move per waypoint and blocks until the arm
                            // arrives or polling gives up.
                            foreach (CncPoint3D wp in waypoints)
                            {
                                if (!_isFileRunning || this.IsDisposed) break;

                                double[] ikJoints;
                                if (!InvokeProjectCalculateIK(wp.X, wp.Y, wp.Z, fixedA, fixedB, fixedC, currentJoints, out ikJoints))
                                {
                                    unreachableCount++;
                                    continue;
                                }

                                Array.Copy(ikJoints, currentJoints, 6);
                                RecordToolpathPoint3D(wp.X, wp.Y, wp.Z, isRapidMove);

                                _imcCtrl.MoveLinear6Axis(ikJoints, currentFeedRate, isRapidMove);
                                await System.Threading.Tasks.Task.Delay(15);

                                // At most 200 polls of at least 15 ms each, about three seconds,
                                // before moving on regardless. A failed position read also ends
                                // the wait.
                                int maxWait = 200;
                                while (_isFileRunning && !this.IsDisposed && maxWait-- > 0)
                                {
                                    double[] actualDeg;
                                    bool isMoving;
                                    if (!_imcCtrl.ReadPositionsDeg(out actualDeg, out isMoving)) break;

                                    bool reached = true;
                                    for (int a = 0; a < activeAxes; a++)
                                    {
                                        // An axis counts as arrived within 0.35 degrees. All
                                        // active axes must arrive and motion must have stopped.
                                        if (Math.Abs(actualDeg[a] - ikJoints[a]) > 0.35)
                                        {
                                            reached = false;
                                            break;
                                        }
                                    }
                                    if (reached && !isMoving) break;
                                    await System.Threading.Tasks.Task.Delay(15);
                                }

                                curToolX = wp.X;
                                curToolY = wp.Y;
                                curToolZ = wp.Z;
                            }
                        }
                    }
                }

                // After the last line, queued Dynamixel motion is allowed to finish before the run
                // counts as complete.
                if (_isFileRunning && isControlOn && _imcCtrl != null && _imcCtrl.IsConnected && _imcCtrl.IsDynamixelMode)
                {
                    await WaitForImcMotionIdleAsync(60000);
                }

                // False if a stop cleared the flag during the run or drain. An exception skips
                // this line and leaves it false.
                completedNormally = _isFileRunning;
            }
            finally
            {
                // Runs on exceptions too, which then propagate after cleanup; the spindle text is
                // always reset.
                _isFileRunning = false;
                SetSpindleText("0");

                if (isControlOn && _imcCtrl != null && _imcCtrl.IsConnected)
                {
                    try
                    {
                        // Clears queued motion only for a stopped or failed run.
                        if (!completedNormally) _imcCtrl.ClearMotionQueue();
                        _imcCtrl.SetSpindleOutput(false, 0);
                    }
                    catch { }
                }

                // Passes _targetJoints rather than the local currentJoints copy.
                SyncKinematicsLastJoints(_targetJoints);

                if (!this.IsDisposed)
                {
                    this.Text = (isControlOn ? $"PLUGIN.ROBOT [Status: {ActiveModeLabel} Connected]" : "PLUGIN.ROBOT Ver.2026.12.10 [Status: Simulation Mode]");
                }
            }

            // Shown only when at least one point was skipped, with the count thousands-separated;
            // an exception bypasses it.
            if (unreachableCount > 0 && !this.IsDisposed)
            {
                ShowAlert($"รันไฟล์เสร็จสิ้น แต่มีการข้ามพิกัดที่เกินระยะเอื้อม ติด Safety Zone หรือติด Limit จำนวน {unreachableCount:N0} จุด", "IK / Safety Warning", MessageBoxIcon.Exclamation);
            }
        }
        #endregion

        #region === CNC 3-AXIS TO ROBOT CODE CONVERSION (TPOS1, TPOS2, TPOS3 / IK SOLVER) ===

        /// <summary>
        /// Creates the G-code and output folders under the application directory if missing, so
        /// both dialogs open there.
        /// </summary>
        private async void ConvertToCodeRobotMenu_Click(object sender, EventArgs e)
        {
            string cncFolder = Path.Combine(Application.StartupPath, "GCODECNC3AXIS");
            if (!Directory.Exists(cncFolder)) Directory.CreateDirectory(cncFolder);

            string codeRobotFolder = Path.Combine(Application.StartupPath, "CodeRobot");
            if (!Directory.Exists(codeRobotFolder)) Directory.CreateDirectory(codeRobotFolder);

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "เลือกไฟล์ G-Code CNC 3 แกน ที่ต้องการแปลงเป็น Code Robot";
                ofd.InitialDirectory = cncFolder;
                ofd.Filter = "CNC G-Code (*.nc;*.tap;*.txt;*.cnc)|*.nc;*.tap;*.txt;*.cnc|All Files (*.*)|*.*";

                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    double curTx, curTy, curTz, curTc, curTb, curTa;
                    // The pose is read once, before the dialog. The figures shown and any offset
                    // used come from that moment.
                    GetCurrentToolPose(out curTx, out curTy, out curTz, out curTc, out curTb, out curTa);

                    DialogResult useOffset = CustomMessageBox.Show(this,
                        $"ต้องการใช้ตำแหน่ง TOOLS Position ปัจจุบัน เป็นจุดศูนย์ชิ้นงาน (X0, Y0, Z0) สำหรับการแปลงไฟล์หรือไม่?\n\n" +
                        $"• กด [Yes] = ใช้ตำแหน่งปัจจุบัน (X:{curTx:F2}, Y:{curTy:F2}, Z:{curTz:F2}) บวกเป็น Offset ชิ้นงาน\n" +
                        $"• กด [No] = ใช้ค่า X, Y, Z จากไฟล์ G-Code เป็นค่า Tpos1, Tpos2, Tpos3 โดยตรง\n" +
                        $"• กด [Cancel] = ยกเลิก",
                        "ตั้งค่าพิกัดชิ้นงาน CNC 3-Axis (Convert to Code Robot)", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    if (useOffset == DialogResult.Cancel) return;

                    // Yes shifts the program origin to the current tool position; No leaves file
                    // coordinates unshifted with zero offset.
                    double offsetX = (useOffset == DialogResult.Yes) ? curTx : 0.0;
                    double offsetY = (useOffset == DialogResult.Yes) ? curTy : 0.0;
                    double offsetZ = (useOffset == DialogResult.Yes) ? curTz : 0.0;

                    using (SaveFileDialog sfd = new SaveFileDialog())
                    {
                        sfd.Title = "บันทึกไฟล์ G-Code สำหรับโรบอท (โฟลเดอร์ CodeRobot)";
                        sfd.InitialDirectory = codeRobotFolder;
                        sfd.Filter = "Robot NC File (*.nc)|*.nc|All Files (*.*)|*.*";
                        // Suggests the input file's name as the output name.
                        sfd.FileName = Path.GetFileName(ofd.FileName);

                        if (sfd.ShowDialog(this) == DialogResult.OK)
                        {
                            // The pose came back in C, B, A order and is passed here as A, B, C to
                            // match the conversion's parameters.
                            await ConvertCnc3AxisToRobotFileAsync(ofd.FileName, sfd.FileName, offsetX, offsetY, offsetZ, curTa, curTb, curTc);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
