/*
 * Renders the viewport's reference grid and axis lines, maps color indices to RGB, and loads ASCII
 * STL vertices into an element mesh. The G-code menu handler reads the current tool pose from the
 * TPos text boxes and asks whether that position becomes the workpiece origin. It then passes the
 * file, the offsets and the current orientation to RunCnc3AxisGCodeWithIKAsync. The segment
 * generator breaks each G0/G1/G2/G3 move into small Cartesian points. The IK wrapper turns a point
 * into joint angles only when the safety zone and joint limits allow it, and the idle wait polls
 * the IMC controller.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Globalization;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
        /// <summary>
        /// Draws a flat grid in the Z=0 plane plus three 500-unit axis lines from the origin: red
        /// along X, green along Y and blue along Z.
        /// </summary>
        private void DrawGrid()
        {
            // With size 1000 and step 100 the loop emits 21 lines parallel to Y and 21 parallel to
            // X, each spanning -1000..1000.
            int size = 1000;
            int step = 100;


            GL.Begin(PrimitiveType.Lines);
            GL.Color3(Color.White);

            for (int i = -size; i <= size; i += step)
            {
                // Each pass adds two segments: one at X=i running along Y, and one at Y=i running
                // along X.
                GL.Vertex3(i, -size, 0);
                GL.Vertex3(i, size, 0);
                GL.Vertex3(-size, i, 0);
                GL.Vertex3(size, i, 0);
            }
            GL.End();

            // The width is set outside any Begin/End pair because OpenGL rejects width changes
            // inside one. It is reset to 1 afterwards so later drawing is not thickened.
            GL.LineWidth(3.0f);
            GL.Begin(PrimitiveType.Lines);
            GL.Color3(Color.Red);
            GL.Vertex3(0, 0, 0); GL.Vertex3(500, 0, 0);
            GL.Color3(Color.Green);
            GL.Vertex3(0, 0, 0); GL.Vertex3(0, 500, 0);
            GL.Color3(Color.Blue);
            GL.Vertex3(0, 0, 0); GL.Vertex3(0, 0, 500);
            GL.End();
            GL.LineWidth(1.0f);
        }

        /// <summary>
        /// Returns one of 16 fixed RGB triples. The first eight use only 0 and 1 components; the
        /// last eight mix in 0.5.
        /// </summary>
        private void GetRGBColor(int colorIndex, out float r, out float g, out float b)
        {
            float[,] colorLookupTable = new float[,]
            {
            {0.0f, 0.0f, 0.0f}, {0.0f, 0.0f, 1.0f}, {0.0f, 1.0f, 0.0f}, {0.0f, 1.0f, 1.0f},
            {1.0f, 0.0f, 0.0f}, {1.0f, 0.0f, 1.0f}, {1.0f, 1.0f, 0.0f}, {1.0f, 1.0f, 1.0f},
            {0.5f, 0.5f, 0.5f}, {0.5f, 0.5f, 1.0f}, {0.5f, 1.0f, 0.5f}, {0.5f, 1.0f, 1.0f},
            {1.0f, 0.5f, 0.5f}, {1.0f, 0.5f, 1.0f}, {1.0f, 1.0f, 0.5f}, {1.0f, 1.0f, 1.0f}
            };
            // Negative and out-of-range indices wrap into 0..15. For example, -17 becomes 17 % 16
            // = 1, giving r=0, g=0, b=1.
            int index = Math.Abs(colorIndex) % 16;
            r = colorLookupTable[index, 0];
            g = colorLookupTable[index, 1];
            b = colorLookupTable[index, 2];
        }

        /// <summary>
        /// Reads an ASCII STL by scanning only lines that begin with "vertex" and grouping each
        /// three parsed vertices into one triangle. Facet, normal and loop lines are ignored, and a
        /// missing file leaves the element's existing mesh untouched.
        /// </summary>
        private void LoadSTL(Element3D element, string filePath)
        {
            if (!File.Exists(filePath)) return;

            string[] lines = File.ReadAllLines(filePath);
            List<Triangle3> triangles = new List<Triangle3>();
            Triangle3 currentTriangle = new Triangle3(true);
            int vertexCount = 0;
            // Invariant culture keeps "." as the decimal separator whatever the machine's regional
            // settings are.
            CultureInfo culture = CultureInfo.InvariantCulture;
            foreach (string line in lines)
            {
                // Tabs become spaces so the split below separates the keyword and the coordinates
                // whether the file uses tabs or spaces.
                string trimmed = line.Trim().Replace('\t', ' ');
                if (trimmed.StartsWith("vertex"))
                {
                    string[] parts = trimmed.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length >= 4)
                    {
                        // A vertex line whose coordinates fail to parse is skipped and does not
                        // advance the counter, so the next good vertex fills the same slot.
                        if (double.TryParse(parts[1], System.Globalization.NumberStyles.Any, culture, out double x) &&
                            double.TryParse(parts[2], System.Globalization.NumberStyles.Any, culture, out double y) &&
                            double.TryParse(parts[3], System.Globalization.NumberStyles.Any, culture, out double z))
                        {
                            currentTriangle.S[vertexCount] = new Point3(x, y, z);
                            vertexCount++;

                            // After the third vertex the triangle is stored and a fresh one is
                            // started. One or two leftover vertices at the end of the file never
                            // form a triangle and are dropped.
                            if (vertexCount == 3)
                            {
                                triangles.Add(currentTriangle);
                                currentTriangle = new Triangle3(true);
                                vertexCount = 0;
                            }
                        }
                    }
                }
            }
            // The mesh is replaced even when no triangle was found, in which case it becomes an
            // empty array.
            element.Mesh = triangles.ToArray();
        }

        private void oPENToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenRobotParameterEditor();
        }

        private void eXITToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void toolStripTextBox1_Click(object sender, EventArgs e)
        {

        }

        private void sDFILEFluidNCToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private async void rUNGCodeMenu_Click(object sender, EventArgs e)
        {
            // The folder beside the executable is created on first use, so the dialog always opens
            // in an existing directory.
            string cncFolder = Path.Combine(Application.StartupPath, "GCODECNC3AXIS");
            if (!Directory.Exists(cncFolder))
            {
                Directory.CreateDirectory(cncFolder);
            }

            using (OpenFileDialog ofd = new OpenFileDialog())
            {
                ofd.Title = "เลือกไฟล์ G-Code CNC 3 แกน (X, Y, Z -> IK Robot)";
                ofd.InitialDirectory = cncFolder;
                ofd.Filter = "CNC G-Code (*.nc;*.tap;*.txt;*.cnc)|*.nc;*.tap;*.txt;*.cnc|All Files (*.*)|*.*";

                if (ofd.ShowDialog(this) == DialogResult.OK)
                {
                    // อ่านค่า TPos1, TPos2, TPos3, TPos4, TPos5, TPos6 ปัจจุบัน
                    GetCurrentToolPose(out double curTx, out double curTy, out double curTz, out double curTc, out double curTb, out double curTa);

                    // Yes makes the current TPos1..TPos3 position the workpiece zero that is added
                    // to the file coordinates. No uses the file coordinates directly, and Cancel
                    // stops before anything runs.
                    DialogResult useOffset = CustomMessageBox.Show(this,
                        "ต้องการใช้ตำแหน่ง TOOLS Position ปัจจุบัน เป็นจุดศูนย์ชิ้นงาน (X0, Y0, Z0) หรือไม่?\n\n" +
                        $"• กด [Yes] = ใช้ตำแหน่งปัจจุบัน (X:{curTx:F2}, Y:{curTy:F2}, Z:{curTz:F2}) บวกเป็น Offset ชิ้นงาน\n" +
                        "• กด [No] = ใช้ค่า X, Y, Z จากไฟล์ G-Code เป็นค่า Tpos1, Tpos2, Tpos3 โดยตรง\n" +
                        "• กด [Cancel] = ยกเลิก",
                        "ตั้งค่าพิกัดชิ้นงาน CNC 3-Axis (Workpiece Origin)",
                        MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Question);

                    if (useOffset == DialogResult.Cancel)
                    {
                        return;
                    }

                    // Only X, Y and Z get an offset. In both the Yes and No cases the orientation
                    // passed on comes from the current TPos4..TPos6 values.
                    double offsetX = useOffset == DialogResult.Yes ? curTx : 0.0;
                    double offsetY = useOffset == DialogResult.Yes ? curTy : 0.0;
                    double offsetZ = useOffset == DialogResult.Yes ? curTz : 0.0;

                    // curTa, curTb and curTc are passed in that order; curTa was read from TPos6
                    // and curTc from TPos4.
                    await RunCnc3AxisGCodeWithIKAsync(ofd.FileName, offsetX, offsetY, offsetZ, curTa, curTb, curTc);
                }
            }
        }

        /// <summary>
        /// Parses the six tool-pose text boxes with invariant culture, filling tc, tb and ta from
        /// TPos4, TPos5 and TPos6. A box that is empty or not a number yields 0, because TryParse
        /// sets its out value to zero on failure.
        /// </summary>
        private void GetCurrentToolPose(
            out double tx,
            out double ty,
            out double tz,
            out double tc,
            out double tb,
            out double ta)
        {
            CultureInfo inv = CultureInfo.InvariantCulture;
            double.TryParse(TPos1.Text.Trim(), NumberStyles.Any, inv, out tx);
            double.TryParse(TPos2.Text.Trim(), NumberStyles.Any, inv, out ty);
            double.TryParse(TPos3.Text.Trim(), NumberStyles.Any, inv, out tz);
            double.TryParse(TPos4.Text.Trim(), NumberStyles.Any, inv, out tc);
            double.TryParse(TPos5.Text.Trim(), NumberStyles.Any, inv, out tb);
            double.TryParse(TPos6.Text.Trim(), NumberStyles.Any, inv, out ta);
        }

        /// <summary>
        /// เรียกตรรกะ Inverse Kinematics ของ Robot 6 หรือ 4 แกน (ฟังก์ชัน CalculateRobotIK)
        /// พร้อมจำกัดขีดจำกัดการเคลื่อนที่ของแต่ละข้อต่อ (Joint Limits) และ Safety Zone อย่างเคร่งครัด
        /// </summary>
        private bool InvokeProjectCalculateIK(
            double x,
            double y,
            double z,
            double a,
            double b,
            double c,
            double[] currentJoints,
            out double[] resultJoints)
        {
            // resultJoints is always assigned. It starts as a copy of the first six current joints
            // when at least six are given, otherwise all zeros, and keeps that content on every
            // false return.
            resultJoints = new double[6];
            if (currentJoints != null && currentJoints.Length >= 6)
            {
                Array.Copy(currentJoints, resultJoints, 6);
            }

            // The required kinematics object depends on IsScaraRobot; if the matching one is
            // absent the call fails.
            if (IsScaraRobot && kinematicsScara == null ||
                !IsScaraRobot && kinematics == null)
            {
                return false;
            }

            // The Cartesian target is checked against the safety zone before IK, so an out-of-zone
            // point never reaches the solver.
            if (!CheckSafetyZone(x, y, z, out _))
            {
                return false;
            }

            try
            {
                // Any exception from the solver is caught below and turned into a false result.
                bool solved = CalculateRobotIK(x, y, z, a, b, c, currentJoints, out double[] newJoints, false);
                if (!solved || newJoints == null || newJoints.Length < 6)
                {
                    return false;
                }

                // Only the first NB_axe joints, up to six, are checked; with no machine or a
                // non-positive count, all six are. For example, a 4-axis machine checks joints
                // 0..3 but still copies all six solver values.
                int axisCount = Machine != null && Machine.NB_axe > 0 ? Math.Min(6, Machine.NB_axe) : 6;
                for (int i = 0; i < axisCount; i++)
                {
                    double angle = newJoints[i];
                    if (double.IsNaN(angle) || double.IsInfinity(angle)) return false;

                    // Joint i takes its limits from Element[i + 1]. A pair of 0 and 0 means no
                    // limit is configured, and the range check is skipped.
                    if (Machine != null && Machine.Element != null && Machine.Element.Length > i + 1 && Machine.Element[i + 1] != null)
                    {
                        double limitMin = Machine.Element[i + 1].MiniAxe;
                        double limitMax = Machine.Element[i + 1].MaxiAxe;
                        if (limitMin != 0 || limitMax != 0)
                        {
                            // With limits -170..170, an angle of 171 rejects the whole solution
                            // rather than clamping it.
                            if (angle < limitMin || angle > limitMax)
                            {
                                return false;
                            }
                        }
                    }
                }

                // The solver values are copied only after every checked joint passed, so a
                // rejected solution never reaches resultJoints.
                Array.Copy(newJoints, resultJoints, 6);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// แบ่งท่อนพิกัดเส้นตรงและโค้ง I, J, R เพื่อควบคุมการเคลื่อนที่หัวจับชิ้นงาน CNC 3 แกน
        /// </summary>
        private List<CncPoint3D> GenerateCncSegmentPoints(
            int gMode,
            int arcPlane,
            CncPoint3D startPt,
            CncPoint3D endPt,
            bool hasI, double valI,
            bool hasJ, double valJ,
            bool hasK, double valK,
            bool hasR, double valR,
            double linearStepMm,
            double arcStepMm)
        {
            // Returns the points to visit after startPt, not including startPt. G0 gives endPt
            // alone, and G2/G3 with usable center or R data give an arc or helix in the
            // G17/G18/G19 plane. Every other case, including G1 and unresolvable arcs, falls
            // through to straight-line subdivision ending at endPt.
            List<CncPoint3D> segment = new List<CncPoint3D>();

            if (gMode == 0)
            {
                segment.Add(endPt);
                return segment;
            }

            // Each plane accepts only its own two center words: G17 uses I/J, G18 uses K/I and G19
            // uses J/K. An arcPlane outside 17..19 has no center words, but an R arc is still
            // drawn with the XY mapping.
            bool hasCenterAxisVal = (arcPlane == 17 && (hasI || hasJ)) ||
                                    (arcPlane == 18 && (hasK || hasI)) ||
                                    (arcPlane == 19 && (hasJ || hasK));
            bool hasArcParams = (gMode == 2 || gMode == 3) && (hasCenterAxisVal || hasR);

            if (hasArcParams)
            {
                bool isCW = (gMode == 2);

                double p1_start, p2_start, p3_start;
                double p1_end, p2_end, p3_end;
                double centerOffP1 = 0.0;
                double centerOffP2 = 0.0;

                // Coordinates are remapped so p1/p2 are the in-plane axes and p3 is normal to the
                // plane. G18 maps p1=Z, p2=X, p3=Y, and G19 maps p1=Y, p2=Z, p3=X.
                if (arcPlane == 18)
                {
                    p1_start = startPt.Z; p2_start = startPt.X; p3_start = startPt.Y;
                    p1_end = endPt.Z; p2_end = endPt.X; p3_end = endPt.Y;
                    centerOffP1 = hasK ? valK : 0.0;
                    centerOffP2 = hasI ? valI : 0.0;
                }
                else if (arcPlane == 19)
                {
                    p1_start = startPt.Y; p2_start = startPt.Z; p3_start = startPt.X;
                    p1_end = endPt.Y; p2_end = endPt.Z; p3_end = endPt.X;
                    centerOffP1 = hasJ ? valJ : 0.0;
                    centerOffP2 = hasK ? valK : 0.0;
                }
                else
                {
                    p1_start = startPt.X; p2_start = startPt.Y; p3_start = startPt.Z;
                    p1_end = endPt.X; p2_end = endPt.Y; p3_end = endPt.Z;
                    centerOffP1 = hasI ? valI : 0.0;
                    centerOffP2 = hasJ ? valJ : 0.0;
                }

                double centerP1 = p1_start;
                double centerP2 = p2_start;
                bool centerCalculated = false;

                // I, J and K are offsets from the start point, so the center is the start plus the
                // offset. When center words are present, R is ignored.
                if (hasCenterAxisVal)
                {
                    centerP1 = p1_start + centerOffP1;
                    centerP2 = p2_start + centerOffP2;
                    centerCalculated = true;
                }
                else if (hasR && Math.Abs(valR) > 0.000001)
                {
                    // For the R form, the center lies on the chord's perpendicular bisector at
                    // distance h from the midpoint. For example, a G2 from (0,0) to (10,0) with
                    // R=10 has chord 10 and h=sqrt(100-25)=8.66. The perpendicular is (0,1) and
                    // dirMult is -1, so the center is (5,-8.66).
                    double dp1 = p1_end - p1_start;
                    double dp2 = p2_end - p2_start;
                    double chordLen = Math.Sqrt(dp1 * dp1 + dp2 * dp2);

                    if (chordLen > 0.000001)
                    {
                        double absR = Math.Abs(valR);
                        // A radius shorter than half the chord cannot reach both ends, so it is
                        // raised to half the chord. This puts the center on the midpoint, giving a
                        // half circle.
                        if (absR < chordLen * 0.5) absR = chordLen * 0.5;

                        double h = Math.Sqrt(Math.Max(0.0, absR * absR - (chordLen * chordLen * 0.25)));
                        double midP1 = (p1_start + p1_end) * 0.5;
                        double midP2 = (p2_start + p2_end) * 0.5;

                        double normPerpP1 = -dp2 / chordLen;
                        double normPerpP2 = dp1 / chordLen;

                        // Clockwise motion flips the center to the other side of the chord, and a
                        // negative R flips it back, selecting the arc longer than 180 degrees.
                        double dirMult = (isCW ? -1.0 : 1.0) * (valR < 0 ? -1.0 : 1.0);
                        centerP1 = midP1 + (dirMult * h * normPerpP1);
                        centerP2 = midP2 + (dirMult * h * normPerpP2);
                        centerCalculated = true;
                    }
                }

                if (centerCalculated)
                {
                    double radiusStart = Math.Sqrt(Math.Pow(p1_start - centerP1, 2) + Math.Pow(p2_start - centerP2, 2));
                    double radiusEnd = Math.Sqrt(Math.Pow(p1_end - centerP1, 2) + Math.Pow(p2_end - centerP2, 2));

                    // A zero start radius has no defined start angle, so the move drops to the
                    // straight-line code.
                    if (radiusStart > 0.000001)
                    {
                        double startAngle = Math.Atan2(p2_start - centerP2, p1_start - centerP1);
                        double endAngle = Math.Atan2(p2_end - centerP2, p1_end - centerP1);

                        double deltaAngle = endAngle - startAngle;
                        double chordDistanceTotal = Math.Sqrt(Math.Pow(p1_end - p1_start, 2) + Math.Pow(p2_end - p2_start, 2));

                        // Equal start and end points mean a full circle, swept through 2π in the
                        // commanded direction.
                        if (chordDistanceTotal < 0.0001)
                        {
                            deltaAngle = isCW ? -2.0 * Math.PI : 2.0 * Math.PI;
                        }
                        else
                        {
                            // Atan2 differences lie in -2π..2π; these adjustments force a negative
                            // sweep for G2 and a positive one for G3. For example, a G2 with a raw
                            // delta of +π/2 becomes -3π/2.
                            if (isCW)
                            {
                                if (deltaAngle >= -0.000001) deltaAngle -= 2.0 * Math.PI;
                            }
                            else
                            {
                                if (deltaAngle <= 0.000001) deltaAngle += 2.0 * Math.PI;
                            }
                        }

                        // Take radius 10 over a quarter turn with no p3 change, which gives 15.71
                        // mm of path. With arcStepMm 1 that needs 16 steps by distance, but the
                        // 5-degree cap needs 18, so 18 points are produced.
                        double avgRadius = (radiusStart + radiusEnd) * 0.5;
                        double arcLength = avgRadius * Math.Abs(deltaAngle);
                        double linearLength = Math.Abs(p3_end - p3_start);
                        double totalArcExtent = Math.Sqrt(arcLength * arcLength + linearLength * linearLength);

                        // Steps below 0.2 mm are clamped to 0.2, which bounds the point count.
                        double safeArcStep = Math.Max(0.2, arcStepMm);
                        int stepsByDistance = (int)Math.Ceiling(totalArcExtent / safeArcStep);
                        int stepsByAngle = (int)Math.Ceiling(Math.Abs(deltaAngle) / (5.0 * (Math.PI / 180.0)));
                        int numSteps = Math.Max(1, Math.Max(stepsByDistance, stepsByAngle));

                        for (int step = 1; step <= numSteps; step++)
                        {
                            double fraction = (double)step / numSteps;
                            // The last point is endPt itself, so trig rounding never leaves the
                            // arc short of the commanded end.
                            if (step == numSteps)
                            {
                                segment.Add(endPt);
                                break;
                            }

                            double curAngle = startAngle + (deltaAngle * fraction);
                            // Radius is blended from start to end, so slightly mismatched center
                            // data give a small spiral that lands exactly on the end point instead
                            // of jumping there.
                            double curRadius = radiusStart + (radiusEnd - radiusStart) * fraction;
                            double curP1 = centerP1 + (curRadius * Math.Cos(curAngle));
                            double curP2 = centerP2 + (curRadius * Math.Sin(curAngle));
                            double curP3 = p3_start + (p3_end - p3_start) * fraction;

                            // Points are mapped back to X/Y/Z using the inverse of the plane
                            // remapping above.
                            if (arcPlane == 18)
                                segment.Add(new CncPoint3D(curP2, curP3, curP1));
                            else if (arcPlane == 19)
                                segment.Add(new CncPoint3D(curP3, curP1, curP2));
                            else
                                segment.Add(new CncPoint3D(curP1, curP2, curP3));
                        }
                        return segment;
                    }
                }
            }

            // เส้นตรง G1 หรือ Fallback
            double dx = endPt.X - startPt.X;
            // A move no longer than one step (after the 0.2 mm clamp) returns endPt alone.
            double dy = endPt.Y - startPt.Y;
            double dz = endPt.Z - startPt.Z;
            double totalDist = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            double safeLinearStep = Math.Max(0.2, linearStepMm);

            if (totalDist <= safeLinearStep)
            {
                segment.Add(endPt);
                return segment;
            }

            // For example, 10 mm with a 0.5 mm step gives 20 points: the first 19 evenly spaced
            // and the twentieth exactly endPt.
            int nSteps = Math.Max(1, (int)Math.Ceiling(totalDist / safeLinearStep));
            for (int s = 1; s <= nSteps; s++)
            {
                if (s == nSteps)
                {
                    segment.Add(endPt);
                }
                else
                {
                    double fraction = (double)s / nSteps;
                    segment.Add(new CncPoint3D(
                        startPt.X + (dx * fraction),
                        startPt.Y + (dy * fraction),
                        startPt.Z + (dz * fraction)));
                }
            }
            return segment;
        }

        /// <summary>
        /// รอให้แขนหุ่นยนต์ขยับตามเป้าหมายแต่ละจุด G-Code ให้ครบสมบูรณ์ และคิว Buffered Motion ว่าง
        /// </summary>
        private async Task WaitForImcMotionIdleAsync(int maxWaitMs = 60000)
        {
            // With no connected IMC controller the method returns at once, so runs without
            // hardware do not wait.
            if (_imcCtrl == null || !_imcCtrl.IsConnected) return;

            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            // The loop stops when the file run ends, the form is disposed, maxWaitMs elapses, a
            // position read fails, or motion stops with an empty queue. The caller is not told
            // which of these happened.
            while (_isFileRunning && !this.IsDisposed && sw.ElapsedMilliseconds < maxWaitMs)
            {
                if (!_imcCtrl.ReadPositionsDeg(out _, out bool isMoving))
                {
                    break;
                }

                // หยุดรอสแตนด์บายเมื่อไม่ได้ขยับ และคิว IMC Controller ล้างเกลี้ยง
                if (!isMoving && _imcCtrl.QueuedMotionCount == 0)
                {
                    break;
                }

                // Polls about every 15 ms; awaiting the delay keeps the UI thread responsive
                // between reads.
                await Task.Delay(15);
            }
        }
    }
}
