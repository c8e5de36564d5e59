/*
 * Sets up and drives the robot-arm control form: it reads link geometry from an INI-format DAT
 * file and builds either a SCARA or a six-axis kinematics model, chosen by the configured robot
 * type. IK and FK calls go through wrappers that choose the active model and fail cleanly when
 * that model has not been built. Cartesian targets are checked against a floor height and a
 * minimum distance from the base axis, and J5 near zero is flagged as a wrist singularity. Tool
 * positions are kept in a capped, lock-guarded 3D toolpath list, and joint values are read from
 * and written to controls found by name. SetupRobotKinematics has to run before the IK/FK wrappers
 * can return true, and LoadSafetyConfig sets the limits that CheckSafetyZone and the singularity
 * test read.
 */
using System;
using System.IO;
using System.Drawing;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Management;
using Microsoft.Win32;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
        #region [ DLL IMPORTS & HELPER FIELDS ]

        /// <summary>
        /// When true, the six-value UI arrays hold orientation as C, B, A in slots 3 to 5 instead
        /// of A, B, C. ExtractABCFromUIArray and BuildUIArrayFromToolXYZABC both branch on this
        /// flag, so changing it changes reading and building together.
        /// </summary>
        private const bool IsUIOrderCBA = true;

        /// <summary>
        /// Win32 reader for INI-format files: it copies the value of Section/Key into RetVal, or
        /// the Default string when the key or file is absent. ReadDoubleFromDAT uses it to read
        /// robot geometry.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string Section, string Key, string Default, System.Text.StringBuilder RetVal, int Size, string FilePath);

        public Machine3D Machine;
        private System.Windows.Forms.Form form3D;
        private OpenTK.GLControl glControl1;
        private System.Windows.Forms.Timer jogTimer;

        // --- Real-time 3D Toolpath History Buffers & Context Menu ---
        private const int MaxToolpathSegments = 20000;
        /// <summary>
        /// Built by Init3DContextMenu; its items change the toolpath and safety-floor flags and the
        /// camera fields of the 3D view.
        /// </summary>
        private ContextMenuStrip _glContextMenu;
        private Point _rightMouseDownPos;
        #endregion

        #region [ 3D GRAPHICS HANDLERS (OpenTK) ]

        private Point lastMousePos = Point.Empty;

        #endregion

        #region [ DESIGNER CONTROLS ]

        private GroupBox groupBox1;
        private TrackBar trackBar6;
        private TrackBar trackBar5;
        private TrackBar trackBar4;
        private TrackBar trackBar3;
        private TrackBar trackBar2;
        private TrackBar trackBar1;
        private GroupBox groupBox2;
        private GroupBox groupGotoPoint;
        private TextBox APos5;
        private TextBox APos4;
        private TextBox APos3;
        private TextBox APos2;
        private TextBox APos1;
        private TextBox APos6;
        private Panel panel3D;
        private TextBox textBox1;
        private TextBox textBox5;
        private TextBox textBox4;
        private TextBox textBox3;
        private TextBox textBox2;
        private TextBox textBox6;
        private Button GOTO_POINT;
        private Button GOTO_Absolute;
        private TextBox AxeAbsolu_Y;
        private TextBox AxeAbsolu_X;
        private TextBox AxeAbsolu_Z;
        private Panel panel_JOG;
        private TextBox TPos6;
        private TextBox TPos1;
        private TextBox TPos2;
        private TextBox TPos3;
        private TextBox TPos4;
        private TextBox TPos5;
        private Button JOG_N1;
        private Button JOG_P1;
        private Label label1;
        private Button button9;
        private Button button10;
        private Button button7;
        private Button button8;
        private Button button5;
        private Button button6;
        private Button button3;
        private Button button4;
        private Button button1;
        private Button button2;
        private RadioButton radioButton1;
        private RadioButton radioButton7;
        private RadioButton radioButton6;
        private RadioButton radioButton5;
        private RadioButton radioButton4;
        private RadioButton radioButton3;
        private RadioButton radioButton2;
        private Label label2;
        private Button GOTO_ZERO;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fILEToolStripMenuItem;
        private ToolStripMenuItem eXITToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem sHOWToolStripMenuItem;
        private ToolStripMenuItem hIDEToolStripMenuItem;
        private TextBox Wpos6;
        private TextBox Wpos1;
        private TextBox Wpos2;
        private TextBox Wpos3;
        private TextBox Wpos4;
        private TextBox Wpos5;
        private TextBox FluidNC_Feed;
        private PictureBox pictureBox1;
        private PictureBox Cont_OFF;
        private CheckBox checkCont;
        private PictureBox Cont_ON;
        private ToolStripMenuItem toolStripMenuItem2;
        private ToolStripMenuItem simToolStripMenuItem;
        private ToolStripMenuItem controlONToolStripMenuItem;
        private Button btnSTOCK;
        private Button SET_ZERO;
        private GroupBox groupBox5;
        private RadioButton G_CMD3;
        private RadioButton G_CMD2;
        private RadioButton G_CMD1;
        private PictureBox pictureAbsolute;
        private Panel panel1;
        private PictureBox pictureBox2;
        private GroupBox groupradioButton;
        private Label label3;
        private GroupBox groupDataFluidNC;
        private TextBox Spindle;
        private Label label10;
        private TextBox CmdPhone;
        private Label FromPhone;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem contourFILEToolStripMenuItem;
        private ToolStripMenuItem gENGCODEToolStripMenuItem;
        private GroupBox groupJOGMODE;
        private RadioButton Tool_Mode;
        private PictureBox ToolON;
        private RadioButton Joint_Mode;
        private PictureBox JointOFF;
        private PictureBox ToolOFF;
        private PictureBox JointON;
        private Label txtCONTROL;
        private ToolStripMenuItem cONFIGToolStripMenuItem;
        private ToolStripMenuItem waitStateProgramToolStripMenuItem;
        private Label label11;
        private TextBox Wpos7;
        private TextBox APos7;
        private TextBox TPos7;
        private TextBox textBox7;
        private TrackBar trackBar7;
        private RadioButton radioWPos6;
        private RadioButton radioWPos5;
        private RadioButton radioWPos4;
        private RadioButton radioWPos3;
        private RadioButton radioWPos2;
        private RadioButton radioWPos1;
        private Button REFRESH;
        private Button JOGP;
        private Button JOGN;
        private CheckBox checkPhone;
        private ToolStripMenuItem toolStripMenuItem4;
        private ToolStripMenuItem oPENToolStripMenuItem;
        private ToolStripMenuItem MenuRUNGCODE;
        private ToolStripMenuItem NCCNC3AXIS_MenuItem;
        private ToolStripMenuItem rUNGCodeMenu;
        private ToolStripMenuItem ConvertToCodeRobotMenu;
        private ToolStripMenuItem iOMONITORMenu;
        private ToolStripMenuItem toolStripMenuItem5;
        private ToolStripMenuItem pLCFX3UToolStripMenuItem;
        private ToolStripMenuItem FX3U_Connection;
        private ToolStripMenuItem FX3U_RW;
        private ToolStripMenuItem FX2N_Connection;

        #endregion
    }

    partial class Form6AXIS
    {
        System.Net.Sockets.TcpListener _pcServer;
        AppSettings _appSettings;
        #region [ KINEMATICS & ROBOT CONFIGURATION ]

        private const double CncLinearStepMm = 2.0;
        private const double CncArcStepMm = 1.0;
        /// <summary>
        /// SetupRobotKinematics maps every type other than 1 to 2, so 1 always means SCARA and
        /// anything else means the six-axis model.
        /// </summary>
        private bool IsScaraRobot => _robotType == 1;

        // Shared IMC management services
        public IMCController ImcController => _imcCtrl;

        /// <summary>
        /// Returns true if FX3U or FX2N PLC is connected.
        /// </summary>
        public static bool IsPlcConnected()
        {
            // The status strings are compared case-insensitively with "Connected", so "connected"
            // also counts. Any other text, or null, gives false. Either link being connected is
            // enough for true.
            return string.Equals(FX3U_RS485, "Connected", StringComparison.OrdinalIgnoreCase)
                || string.Equals(FX2N_RS232, "Connected", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A null controller is reported as EtherCAT, the same as a controller that is not in
        /// Dynamixel mode.
        /// </summary>
        private string ActiveModeLabel => (_imcCtrl != null && _imcCtrl.IsDynamixelMode) ? "DYNAMIXEL" : "EtherCAT";

        /// <summary>
        /// The native read uses an empty default and a 255-character buffer. A missing file or key,
        /// an empty value or unparsable text all return defaultValue. Parsing uses the invariant
        /// culture with NumberStyles.Any, so "342.5" gives 342.5 whatever the PC locale, and
        /// "1,234" is read as 1234 because thousands separators are allowed.
        /// </summary>
        private double ReadDoubleFromDAT(string section, string key, double defaultValue, string filePath)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(255);
            GetPrivateProfileString(section, key, "", sb, 255, filePath);
            if (double.TryParse(sb.ToString(), System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double res))
            {
                return res;
            }
            return defaultValue;
        }

        #endregion

        #region [ SAFETY ZONES, SINGULARITY DETECTORS & S-CURVE ]

        /// <summary>
        /// If the file is missing, the method returns and the current limits stay as they are. The
        /// on/off keys are read as numbers, and any non-zero value turns the feature on. Default
        /// values: zone on, Z_Min 0 mm, R_Min 120 mm, singularity band 3 deg, auto-avoid on,
        /// S-curve on.
        /// </summary>
        private void LoadSafetyConfig(string iniPath)
        {
            if (!File.Exists(iniPath)) return;
            _safetyZoneEnabled = IniHelper.GetDoubleFromIni("SafetyZone", "Enable", iniPath, 1.0) != 0.0;
            _safetyZMin = IniHelper.GetDoubleFromIni("SafetyZone", "Z_Min", iniPath, 0.0);
            _safetyBaseRadiusMin = IniHelper.GetDoubleFromIni("SafetyZone", "R_Min", iniPath, 120.0);
            _singularityJ5Deg = IniHelper.GetDoubleFromIni("SafetyZone", "SingularityJ5Deg", iniPath, 3.0);
            _autoAvoidSingularity = IniHelper.GetDoubleFromIni("SafetyZone", "AutoAvoidSingularity", iniPath, 1.0) != 0.0;
            _useSCurveSmoothing = IniHelper.GetDoubleFromIni("SafetyZone", "SCurve", iniPath, 1.0) != 0.0;
        }

        /// <summary>
        /// Returns true with an empty reason when the zone is disabled or the point passes. The
        /// floor test runs before the radius test, so a point that breaks both reports only the Z
        /// message.
        /// </summary>
        private bool CheckSafetyZone(double x, double y, double z, out string reason)
        {
            reason = string.Empty;
            if (!_safetyZoneEnabled) return true;

            if (z < _safetyZMin)
            {
                reason = $"พิกัด Z ({z:F2} mm) ต่ำกว่าระดับพื้นโต๊ะปลอดภัย Z_Min ({_safetyZMin:F2} mm)";
                return false;
            }

            // This is the horizontal distance from the base's vertical axis; Z plays no part.
            // Example: x=60, y=80 gives 100 mm, which is below the default R_Min of 120 mm, so the
            // point is rejected. An R_Min of zero or less turns this test off.
            double cylRadius = Math.Sqrt(x * x + y * y);
            if (_safetyBaseRadiusMin > 0 && cylRadius < _safetyBaseRadiusMin)
            {
                reason = $"ระยะปลายหัวงานถึงแกนกลางฐาน ({cylRadius:F2} mm) ใกล้กว่าค่ารัศมีกันชน R_Min ({_safetyBaseRadiusMin:F2} mm)";
                return false;
            }
            return true;
        }

        /// <summary>
        /// A SCARA never reports this singularity. Index 4 is J5, and the test is strict: with a 3
        /// deg band, J5 = 2.5 or -2.9 returns true but J5 = 3.0 returns false. A band of zero or
        /// less, a null array or fewer than five joints returns false.
        /// </summary>
        private bool IsNearWristSingularity(double[] joints)
        {
            if (IsScaraRobot) return false;
            if (joints == null || joints.Length < 5 || _singularityJ5Deg <= 0) return false;
            return Math.Abs(joints[4]) < _singularityJ5Deg;
        }

        /// <summary>
        /// J5's position box turns orange-red inside the band and goes back to the normal yellow
        /// outside it.
        /// </summary>
        private void UpdateSingularityVisualIndicator(double[] joints, bool wristLockApplied = false)
        {
            bool isSing = IsNearWristSingularity(joints);
            Control[] ctrls = this.Controls.Find("APos5", true);
            if (ctrls.Length > 0 && ctrls[0] is TextBox t5)
            {
                t5.ForeColor = isSing ? Color.OrangeRed : Color.FromArgb(241, 196, 15);
            }
            // The title is rewritten only while no file is running, so program execution does not
            // keep rewriting it. Reading joints[4] is safe here because isSing can only be true
            // when the array has at least five entries.
            if (isSing && !this.IsDisposed && !_isFileRunning)
            {
                string label = wristLockApplied ? "AUTO WRIST-LOCK ACTIVE" : "WRIST SINGULARITY";
                this.Text = $"PLUGIN.ROBOT [{label}: J5 = {joints[4]:F2} deg]";
            }
        }

        #endregion

        #region [ KINEMATICS POLYMORPHIC WRAPPERS ]

        /// <summary>
        /// SCARA IK takes only x, y, z and c and ignores a and b. If the active model has not been
        /// built, the result is a zero six-element array and false, so callers always get a
        /// non-null array. updateInternalState is passed through to the model unchanged.
        /// </summary>
        private bool CalculateRobotIK(double x, double y, double z, double a, double b, double c, double[] prevJoints, out double[] calcAngles, bool updateInternalState = true)
        {
            if (IsScaraRobot)
            {
                if (kinematicsScara == null) { calcAngles = new double[6]; return false; }
                return kinematicsScara.CalculateIK(x, y, z, c, prevJoints, out calcAngles, updateInternalState);
            }
            else
            {
                if (kinematics == null) { calcAngles = new double[6]; return false; }
                return kinematics.CalculateIK(x, y, z, a, b, c, prevJoints, out calcAngles, updateInternalState);
            }
        }

        /// <summary>
        /// If the active model is null, all six outputs are zero and the result is false. Callers
        /// such as RecordToolpathFromJoints3D test the return value before using the pose.
        /// </summary>
        private bool CalculateRobotFK(double[] joints, out double tx, out double ty, out double tz, out double ta, out double tb, out double tc)
        {
            if (IsScaraRobot)
            {
                if (kinematicsScara == null) { tx = ty = tz = ta = tb = tc = 0; return false; }
                return kinematicsScara.CalculateFK(joints, out tx, out ty, out tz, out ta, out tb, out tc);
            }
            else
            {
                if (kinematics == null) { tx = ty = tz = ta = tb = tc = 0; return false; }
                return kinematics.CalculateFK(joints, out tx, out ty, out tz, out ta, out tb, out tc);
            }
        }

        /// <summary>
        /// Only the active model's stored joints are updated. A null model is skipped without
        /// error.
        /// </summary>
        private void SyncKinematicsLastJoints(double[] joints)
        {
            if (IsScaraRobot) kinematicsScara?.SetLastJoints(joints);
            else kinematics?.SetLastJoints(joints);
        }

        /// <summary>
        /// On a SCARA the first four joint radios get labels that depend on where the linear axis
        /// is (J1 when _positionLineaire is 1, otherwise J3). Radios 5 and 6 are disabled, and if
        /// one of them was selected, joint 1 is selected so the jog does not stay on a disabled
        /// axis.
        /// </summary>
        private void UpdateRobotTypeUILayout()
        {
            bool isScara = IsScaraRobot;
            RadioButton[] jointRb = new RadioButton[] { radioWPos1, radioWPos2, radioWPos3, radioWPos4, radioWPos5, radioWPos6 };
            for (int i = 0; i < jointRb.Length; i++)
            {
                RadioButton rb = jointRb[i];
                if (rb == null) continue;
                if (isScara)
                {
                    if (_positionLineaire == 1)
                    {
                        string[] names = { "Z-LIN (J1)", "JOINT-2", "JOINT-3", "WRIST-C (J4)", "JOINT-5 (-)", "JOINT-6 (-)" };
                        rb.Text = names[i];
                    }
                    else
                    {
                        string[] names = { "JOINT-1", "JOINT-2", "Z-LIN (J3)", "WRIST-C (J4)", "JOINT-5 (-)", "JOINT-6 (-)" };
                        rb.Text = names[i];
                    }
                    rb.Enabled = (i < 4);
                    if (i >= 4 && rb.Checked && radioWPos1 != null) radioWPos1.Checked = true;
                }
                else
                {
                    // On a six-axis robot the plain JOINT labels come back and every radio is
                    // enabled again. Axis 5 and 6 values that were zeroed while in SCARA mode are
                    // not put back here.
                    rb.Text = $"JOINT-{i + 1}";
                    rb.Enabled = true;
                }
            }

            // Axes 5 and 6 have no SCARA joint. Their position, work-position and trackbar
            // controls are disabled, and their text is forced to 0.00 so stale values do not stay
            // on screen.
            for (int i = 5; i <= 6; i++)
            {
                Control[] ctrls = this.Controls.Find("APos" + i, true);
                if (ctrls.Length > 0 && ctrls[0] is TextBox t) { t.Enabled = !isScara; if (isScara) t.Text = "0.00"; }
                Control[] wctrls = this.Controls.Find("Wpos" + i, true);
                if (wctrls.Length > 0 && wctrls[0] is TextBox w) { w.Enabled = !isScara; if (isScara) w.Text = "0.00"; }
                Control[] tbctrls = this.Controls.Find("trackBar" + i, true);
                if (tbctrls.Length > 0) tbctrls[0].Enabled = !isScara;
            }

            // The TPos boxes for axes 5 and 6 follow the same enable-and-zero rule.
            int[] fadedAxes = new int[] { 5, 6 };
            foreach (int axis in fadedAxes)
            {
                Control[] tctrls = this.Controls.Find("TPos" + axis, true);
                if (tctrls.Length > 0 && tctrls[0] is TextBox t) { t.Enabled = !isScara; if (isScara) t.Text = "0.00"; }
            }

            // Each button is enabled only on the six-axis model. Null checks let this run before
            // the designer has created the buttons.
            if (button8 != null) button8.Enabled = !isScara;
            if (button7 != null) button7.Enabled = !isScara;
            if (button10 != null) button10.Enabled = !isScara;
            if (button9 != null) button9.Enabled = !isScara;
        }

        /// <summary>
        /// Apply S-Curve (smooth-step polynomial) interpolation based on progress parameter t in [0.0, 1.0]
        /// </summary>
        private double ApplySCurve(double t, double durationMs)
        {
            // Progress is clamped to [0,1] first. If smoothing is off, or the move lasts 120 ms or
            // less, t is returned unchanged (linear). Otherwise the result is 6t^5 - 15t^4 +
            // 10t^3, which starts and ends with zero velocity and acceleration. Example: t = 0.25
            // gives about 0.1035, and t = 0.5 gives exactly 0.5.
            if (t <= 0) return 0.0;
            if (t >= 1.0) return 1.0;
            if (!_useSCurveSmoothing || durationMs <= 120) return t;
            double t2 = t * t;
            double t3 = t2 * t;
            return t3 * (t * (t * 6.0 - 15.0) + 10.0);
        }

        #endregion

        #region [ 3D TOOLPATH HISTORY & CONTEXT MENU ]

        /// <summary>
        /// Clearing the last-point flag makes the next recorded point start a new chain, so no
        /// segment links it to the position from before the clear. The redraw is requested outside
        /// the lock.
        /// </summary>
        private void ClearToolpath3D()
        {
            lock (_toolpathLock)
            {
                _toolpathSegments.Clear();
                _hasLastToolpathPoint = false;
            }
            if (glControl1 != null && !glControl1.IsDisposed)
            {
                glControl1.Invalidate();
            }
        }

        /// <summary>
        /// The first point after a clear only becomes the anchor and draws nothing. While display
        /// is off, nothing is recorded and the anchor stays the same, so after display is turned
        /// back on the first segment starts from the last point recorded before it was turned off.
        /// </summary>
        private void RecordToolpathPoint3D(double x, double y, double z, bool isRapid)
        {
            if (!_showToolpath3D) return;
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z)) return;

            lock (_toolpathLock)
            {
                if (!_hasLastToolpathPoint)
                {
                    _lastToolpathX = x; _lastToolpathY = y; _lastToolpathZ = z;
                    _hasLastToolpathPoint = true;
                    return;
                }

                double dx = x - _lastToolpathX;
                double dy = y - _lastToolpathY;
                double dz = z - _lastToolpathZ;
                // Ignore micro-movements smaller than 0.2 mm
                if ((dx * dx + dy * dy + dz * dz) < 0.04) return;

                // When the list is full, the oldest segment is dropped, so at most
                // MaxToolpathSegments are kept. RemoveAt(0) shifts the whole list once for each
                // new segment.
                if (_toolpathSegments.Count >= MaxToolpathSegments)
                {
                    _toolpathSegments.RemoveAt(0);
                }

                _toolpathSegments.Add(new ToolpathSegment3D
                {
                    X1 = _lastToolpathX,
                    Y1 = _lastToolpathY,
                    Z1 = _lastToolpathZ,
                    X2 = x,
                    Y2 = y,
                    Z2 = z,
                    IsRapid = isRapid
                });

                _lastToolpathX = x; _lastToolpathY = y; _lastToolpathZ = z;
            }
        }

        /// <summary>
        /// Joint values are turned into a tool position through the active model's FK. Fewer than
        /// four joints, or an FK failure, records nothing.
        /// </summary>
        private void RecordToolpathFromJoints3D(double[] joints, bool isRapid)
        {
            if (!_showToolpath3D || joints == null || joints.Length < 4) return;
            double tx, ty, tz, ta, tb, tc;
            if (CalculateRobotFK(joints, out tx, out ty, out tz, out ta, out tb, out tc))
            {
                RecordToolpathPoint3D(tx, ty, tz, isRapid);
            }
        }

        /// <summary>
        /// Each checkbox item takes its starting state from the current flag when the menu is
        /// built, and the flag is written back on each click. Every action requests a redraw.
        /// </summary>
        private void Init3DContextMenu()
        {
            _glContextMenu = new ContextMenuStrip();

            ToolStripMenuItem mnuTogglePath = new ToolStripMenuItem("Show Toolpath 3D (G0=Yellow / G1=Green)")
            {
                CheckOnClick = true,
                Checked = _showToolpath3D
            };
            mnuTogglePath.Click += (s, e) =>
            {
                _showToolpath3D = mnuTogglePath.Checked;
                if (glControl1 != null) glControl1.Invalidate();
            };

            ToolStripMenuItem mnuToggleFloor = new ToolStripMenuItem("Show Safety Floor (Z_Min / R_Min)")
            {
                CheckOnClick = true,
                Checked = _showSafetyFloor3D
            };
            mnuToggleFloor.Click += (s, e) =>
            {
                _showSafetyFloor3D = mnuToggleFloor.Checked;
                if (glControl1 != null) glControl1.Invalidate();
            };

            ToolStripMenuItem mnuClear = new ToolStripMenuItem("Clear Toolpath 3D");
            mnuClear.Click += (s, e) => ClearToolpath3D();

            ToolStripMenuItem mnuReset = new ToolStripMenuItem("Reset 3D Camera View");
            mnuReset.Click += (s, e) =>
            {
                // Puts back the default camera: zoom 1, rotations -60/0/-45 degrees, and the view
                // pulled back 3000 along Z.
                zoom = 1.0f;
                rotX = -60f; rotY = 0f; rotZ = -45f;
                panX = 0f; panY = 0f; panZ = -3000f;
                if (glControl1 != null) glControl1.Invalidate();
            };

            _glContextMenu.Items.Add(mnuTogglePath);
            _glContextMenu.Items.Add(mnuToggleFloor);
            _glContextMenu.Items.Add(new ToolStripSeparator());
            _glContextMenu.Items.Add(mnuClear);
            _glContextMenu.Items.Add(mnuReset);
        }

        #endregion

        #region [ ABC EXTRACTION & UI MATRICES ]

        /// <summary>
        /// Needs at least six entries. With the CBA order, {x, y, z, 10, 20, 30} gives c=10, b=20
        /// and a=30.
        /// </summary>
        private void ExtractABCFromUIArray(double[] uiArr, out double a, out double b, out double c)
        {
            if (IsUIOrderCBA)
            {
                c = uiArr[3];
                b = uiArr[4];
                a = uiArr[5];
            }
            else
            {
                a = uiArr[3];
                b = uiArr[4];
                c = uiArr[5];
            }
        }

        /// <summary>
        /// This is the inverse of ExtractABCFromUIArray for the same flag value, so building an
        /// array and then extracting from it returns the same a, b and c.
        /// </summary>
        private double[] BuildUIArrayFromToolXYZABC(double x, double y, double z, double a, double b, double c)
        {
            if (IsUIOrderCBA)
            {
                return new double[] { x, y, z, c, b, a };
            }
            else
            {
                return new double[] { x, y, z, a, b, c };
            }
        }

        /// <summary>
        /// Values are formatted as invariant F2, for example 12.345 becomes "12.35". A box that has
        /// focus is skipped so text the user is typing is not overwritten. Work-position boxes are
        /// updated only when checkCont is unchecked.
        /// </summary>
        private void SetJointUIText(int axisIndex, double val)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            string strVal = val.ToString("F2", culture);

            Control[] ctrls = this.Controls.Find("APos" + axisIndex, true);
            if (ctrls.Length > 0 && ctrls[0] is TextBox t && !t.Focused) t.Text = strVal;

            if (checkCont == null || !checkCont.Checked)
            {
                Control[] wctrls = this.Controls.Find("Wpos" + axisIndex, true);
                if (wctrls.Length > 0 && wctrls[0] is TextBox w && !w.Focused) w.Text = strVal;
            }

            Control[] tbctrls = this.Controls.Find("trackBar" + axisIndex, true);
            if (tbctrls.Length > 0 && tbctrls[0] is TrackBar tb)
            {
                // The trackbar scale is hundredths of a unit, and the cast truncates toward zero:
                // 12.345 becomes 1234. A value outside the bar's range leaves the bar where it is,
                // because setting Value out of range would throw.
                int tbVal = (int)(val * 100.0);
                if (tbVal >= tb.Minimum && tbVal <= tb.Maximum) tb.Value = tbVal;
            }
        }

        /// <summary>
        /// The APos box is read first. If it is missing or cannot be parsed, the Wpos box is tried,
        /// and if that also fails, fallback is returned.
        /// </summary>
        private double GetJointUIValue(int axisIndex, double fallback = 0.0)
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;

            Control[] ctrls = this.Controls.Find("APos" + axisIndex, true);
            if (ctrls.Length > 0 && ctrls[0] is TextBox t)
            {
                if (double.TryParse(t.Text, System.Globalization.NumberStyles.Any, culture, out double val)) return val;
            }

            Control[] wctrls = this.Controls.Find("Wpos" + axisIndex, true);
            if (wctrls.Length > 0 && wctrls[0] is TextBox w)
            {
                if (double.TryParse(w.Text, System.Globalization.NumberStyles.Any, culture, out double val)) return val;
            }

            return fallback;
        }

        /// <summary>
        /// An unparsable, zero or negative feed, or a missing control, gives the default of 1000.
        /// </summary>
        private double GetCurrentFeedRate()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            if (FluidNC_Feed != null && double.TryParse(FluidNC_Feed.Text, System.Globalization.NumberStyles.Any, culture, out double feed))
            {
                if (feed > 0.0) return feed;
            }
            return 1000.0;
        }

        /// <summary>
        /// The jog is stopped before any dialog appears, on whichever thread called. When called
        /// from another thread, BeginInvoke queues the dialog on the UI thread and the caller does
        /// not wait for it to close.
        /// </summary>
        private void ShowAlert(string message, string title, MessageBoxIcon icon = MessageBoxIcon.Warning)
        {
            StopJog();
            if (this.InvokeRequired)
            {
                this.BeginInvoke((Action)(() => CustomMessageBox.Show(this, message, title, MessageBoxButtons.OK, icon)));
            }
            else
            {
                CustomMessageBox.Show(this, message, title, MessageBoxButtons.OK, icon);
            }
        }

        #endregion

        #region [ KINEMATICS MODEL CONFIGURATION ]

        /// <summary>
        /// Only the model for the chosen type is assigned; the field for the other type is not
        /// touched. Robot type is normalised to 1 or 2 and linear-axis position to 1 or 3, so any
        /// other value in the file falls back to the six-axis model with the linear axis at J3.
        /// </summary>
        public void SetupRobotKinematics(string datFilePath)
        {
            _robotType = (int)IniHelper.GetDoubleFromIni("Robot", "Type", datFilePath, 2);
            if (_robotType != 1) _robotType = 2;

            _positionLineaire = (int)IniHelper.GetDoubleFromIni("Robot", "PositionLineaire", datFilePath, 3);
            if (_positionLineaire != 1) _positionLineaire = 3;

            if (_robotType == 1)
            {
                double x0 = ReadDoubleFromDAT("Element0", "Origine_X", 0, datFilePath);
                double y0 = ReadDoubleFromDAT("Element0", "Origine_Y", 0, datFilePath);
                double z0 = ReadDoubleFromDAT("Element0", "Origine_Z", 0, datFilePath);

                double x1 = ReadDoubleFromDAT("Element1", "Origine_X", 0, datFilePath);
                double y1 = ReadDoubleFromDAT("Element1", "Origine_Y", 0, datFilePath);
                double z1 = ReadDoubleFromDAT("Element1", "Origine_Z", 342, datFilePath);

                double x2 = ReadDoubleFromDAT("Element2", "Origine_X", 425, datFilePath);
                double y2 = ReadDoubleFromDAT("Element2", "Origine_Y", 0, datFilePath);
                double z2 = ReadDoubleFromDAT("Element2", "Origine_Z", 93, datFilePath);

                double x3 = ReadDoubleFromDAT("Element3", "Origine_X", 375, datFilePath);
                double y3 = ReadDoubleFromDAT("Element3", "Origine_Y", 0, datFilePath);
                double z3 = ReadDoubleFromDAT("Element3", "Origine_Z", -4.4, datFilePath);

                double x4 = ReadDoubleFromDAT("Element4", "Origine_X", 0, datFilePath);
                double y4 = ReadDoubleFromDAT("Element4", "Origine_Y", 0, datFilePath);
                double z4 = ReadDoubleFromDAT("Element4", "Origine_Z", -237, datFilePath);

                double shoulderOffset, elbowOffset, elbowAsym, wristOffset;

                // With the linear axis at J1, elements 0 to 2 add up to the shoulder offset, and
                // the planar lengths of elements 3 and 4 give the elbow and wrist links. Otherwise
                // everything shifts down one element.
                if (_positionLineaire == 1)
                {
                    shoulderOffset = x0 + x1 + x2;
                    elbowOffset = y0 + y1 + y2;
                    elbowAsym = Math.Sqrt(x3 * x3 + y3 * y3);
                    wristOffset = Math.Sqrt(x4 * x4 + y4 * y4);
                }
                else
                {
                    shoulderOffset = x0 + x1;
                    elbowOffset = y0 + y1;
                    elbowAsym = Math.Sqrt(x2 * x2 + y2 * y2);
                    wristOffset = Math.Sqrt(x3 * x3 + y3 * y3);
                }

                // All five Z origins add up to the vertical base. With the default values and
                // position 3: 0 + 342 + 93 - 4.4 - 237 = 193.6, while elbowAsym = 425 and
                // wristOffset = 375.
                double verticalBase = z0 + z1 + z2 + z3 + z4;
                kinematicsScara = new KinematicsSCARA();
                kinematicsScara.ConfigureFromRobot(_positionLineaire, shoulderOffset, elbowOffset, elbowAsym, wristOffset, verticalBase);
            }
            else
            {
                // Each link length is one origin component from the DAT file. The defaults are
                // used for any key that is missing or unreadable.
                double l0 = ReadDoubleFromDAT("Element1", "Origine_Z", 200, datFilePath);
                double l1 = ReadDoubleFromDAT("Element2", "Origine_X", 150, datFilePath);
                double l2 = ReadDoubleFromDAT("Element2", "Origine_Z", 250, datFilePath);
                double l3 = ReadDoubleFromDAT("Element3", "Origine_Z", 570, datFilePath);
                double l4 = ReadDoubleFromDAT("Element4", "Origine_X", 105, datFilePath);
                double l4z = ReadDoubleFromDAT("Element4", "Origine_Z", 130, datFilePath);
                double l5 = ReadDoubleFromDAT("Element5", "Origine_X", 535, datFilePath);
                double l6 = ReadDoubleFromDAT("Element6", "Origine_X", 450, datFilePath);
                double l6y = ReadDoubleFromDAT("Element6", "Origine_Y", 0, datFilePath);
                double l6z = ReadDoubleFromDAT("Element6", "Origine_Z", 0, datFilePath);

                // The base height joins elements 1 and 2 in Z, so with the default values L1 = 200
                // + 250 = 450.
                double ufL1 = l0 + l2;
                double ufL2 = l1;
                double ufL3 = l3;
                double ufL4_total = l4 + l5;
                double ufL4_offsetZ = l4z;
                // The two forearm segments are joined into one straight link plus a tilt angle.
                // Defaults: 105 + 535 = 640 along and 130 up give a length of about 653.1 and an
                // angle of about 11.48 degrees.
                double ufL4_length = Math.Sqrt(Math.Pow(ufL4_total, 2) + Math.Pow(ufL4_offsetZ, 2));
                double ufL4_angle = Math.Atan2(ufL4_offsetZ, ufL4_total) * (180.0 / Math.PI);
                // The tool length is the 3D length of element 6's origin, which is 450 with the
                // default values.
                double ufL5_toolLength = Math.Sqrt(Math.Pow(l6, 2) + Math.Pow(l6y, 2) + Math.Pow(l6z, 2));

                kinematics = new Kinematics6DOF(ufL1, ufL2, ufL3, ufL4_length, ufL4_angle, ufL5_toolLength);
            }
        }

        #endregion
    }
}
