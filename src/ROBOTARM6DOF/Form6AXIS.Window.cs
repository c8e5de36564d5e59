/*
 * Runs the robot's main window and a separate 3D viewer window, saves and restores the last joint,
 * tool and camera state, applies a dark theme, and renders the scene with OpenGL. The constructor
 * themes the form, attaches handlers, and builds the GLControl inside its own form. Form6AXIS_Load
 * then reads the robot configuration, shows the viewer, restores LastPosition.ini, syncs the joint
 * targets and starts the mobile server. The camera fields (zoom, rotX/Y/Z, panX/Y/Z) are shared by
 * the mouse handlers, both draw passes and the ini save/load. The toolpath list is guarded by a
 * lock so that other code can append to it while Paint reads it.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows.Forms;
using System.Net.Sockets;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set only by glControl1_Load; Resize and Paint return early until then, so no GL call
        /// runs before the context is current.
        /// </summary>
        private bool loaded = false;
        private Kinematics6DOF kinematics = new Kinematics6DOF();
        private int _robotType = 2;
        private int _positionLineaire = 3;
        private KinematicsSCARA kinematicsScara = new KinematicsSCARA();
        /// <summary>
        /// These four arrays have seven slots, but this file only reads and writes indices 0 to 5,
        /// which map to joints or tool values 1 to 6.
        /// </summary>
        private double[] Tpos = new double[7];
        private double[] Apos = new double[7];
        private double[] _targetJoints = new double[7];
        private double[] jogTargetPos = new double[7];

        // ── ระบบสำรอง State สำหรับส่งตั้ง 0 ──
        private double[] _tposBackup = new double[7];
        private double[] _aposBackup = new double[7];
        private bool _isManualGoPoint = false;

        private int currentJogAxis = 0;
        private int currentJogDir = 0;
        private int Jdirection = 0;

        private readonly IMCController _imcCtrl = new IMCController();

        private bool _isSyncingPosition = false;
        private bool _isInSyncStep = false;
        private bool _isSendingPosition = false;

        private string _motionState = "Disconnected";
        private bool _wasMoving = false;
        private readonly double[] _lastImcPos = new double[6];
        private bool _isEmergencyActive = false;
        /// <summary>
        /// Per-element colour codes read lazily in DrawMachine; null, or a length different from
        /// Machine.Element, forces a reload from ParameterRobot.dat.
        /// </summary>
        private int[] _cachedElementColors = null;
        private bool _safetyZoneEnabled = true;
        /// <summary>
        /// Height of the translucent floor plane drawn by DrawSafetyFloor3D.
        /// </summary>
        private double _safetyZMin = 0.0;
        /// <summary>
        /// Radius of the orange base circle; a value of 1.0 or less skips the circle.
        /// </summary>
        private double _safetyBaseRadiusMin = 120.0;
        private double _singularityJ5Deg = 3.0;
        private bool _autoAvoidSingularity = true;
        private bool _useSCurveSmoothing = true;
        /// <summary>
        /// Guarded by _toolpathLock; DrawToolpath3D copies it under the lock before drawing.
        /// </summary>
        private readonly List<ToolpathSegment3D> _toolpathSegments = new List<ToolpathSegment3D>();
        private readonly object _toolpathLock = new object();
        private bool _showToolpath3D = true;
        private bool _showSafetyFloor3D = true;
        private bool _hasLastToolpathPoint = false;
        private double _lastToolpathX = 0;
        private double _lastToolpathY = 0;
        private double _lastToolpathZ = 0;
        /// <summary>
        /// Tells a right-click (opens the context menu) apart from a right-drag (pans); it is reset
        /// on each right press.
        /// </summary>
        private bool _rightMouseDragged = false; 

        /// <summary>
        /// Camera state is applied as translate, then rotate X, Y, Z, then scale, in both Paint and
        /// DrawMachine; these initial values match the fallbacks in LoadLastPosition.
        /// </summary>
        private float zoom = 1f;
        private float rotX = -60f; 
        private float rotY = 0f;
        private float rotZ = -45f;
        private float panX = 0f; 
        private float panY = 0f; 
        private float panZ = -3000f;
        private bool isLeftMouseDown = false;
        private bool isRightMouseDown = false;
        private bool _isServerRunning = false;
        private volatile bool _isFileRunning = false;
        private bool _wspWaitingForSpindleZero = false;
        private bool _wspHasSeenNonZeroSpindle = false;

        private double _roboDkPitchSumJ235 = 90.0;
        private double _roboDkLastCartesianZ = double.NaN;

        // ── 3DPrint UI state ──
        private int _activeImcJogUiAxis = 0;
        private string _activeImcJogLetter = "";
        private int _activeImcJogDir = 0;

        private System.ComponentModel.IContainer components = null;

        public Form6AXIS()
        {
            InitializeComponent();
            ApplyModernDarkTheme();

            _appSettings = SettingsManager.Load();

            if (txtCONTROL != null)
            {
                txtCONTROL.Text = ActiveModeLabel + " Control";
            }

            this.Height = 768; this.Width = 1280; this.Top = 0; this.Left = 0;

            // Detaching before attaching leaves exactly one subscription even if the designer
            // already wired the handler; removing a handler that is not attached does nothing.
            this.FormClosing -= Form6AXIS_FormClosing;
            this.FormClosing += Form6AXIS_FormClosing;

            if (SET_ZERO != null) {
                SET_ZERO.Click -= SET_ZERO_Click;
                SET_ZERO.Click += SET_ZERO_Click;
            }
            if (btnSTOCK != null) {
                btnSTOCK.Click -= Emergency_Click; // กันการผูก event ซ้ำซ้อน
                btnSTOCK.Click += Emergency_Click;
            }
            if (REFRESH != null) {
                REFRESH.Click -= REFRESH_Click; // กันการผูก event ซ้ำซ้อน
                REFRESH.Click += REFRESH_Click;
            }
            if (simToolStripMenuItem != null) { simToolStripMenuItem.Click -= simToolStripMenuItem_Click; simToolStripMenuItem.Click += simToolStripMenuItem_Click; }
            if (controlONToolStripMenuItem != null) { controlONToolStripMenuItem.Click -= controlONToolStripMenuItem_Click; controlONToolStripMenuItem.Click += controlONToolStripMenuItem_Click; }
            // Cont_ON reuses the sim menu handler and Cont_OFF reuses the control-on menu handler,
            // so the buttons and menu items share one code path.
            if (Cont_ON != null) { Cont_ON.Click -= simToolStripMenuItem_Click; Cont_ON.Click += simToolStripMenuItem_Click; }
            if (Cont_OFF != null) { Cont_OFF.Click -= controlONToolStripMenuItem_Click; Cont_OFF.Click += controlONToolStripMenuItem_Click; }

            // The GL control is built here rather than in the designer and lives in its own
            // top-level form, which is positioned over panel3D when shown.
            glControl1 = new GLControl();
            this.glControl1.Name = "glControl1";
            this.glControl1.Dock = DockStyle.Fill;

            form3D = new System.Windows.Forms.Form();
            form3D.Text = "3D CNC Viewer (Right-Click: Toolpath / Safety Floor)";
            form3D.TopMost = false;
            form3D.StartPosition = FormStartPosition.Manual;
            form3D.Controls.Add(this.glControl1);

            // A user close only hides the viewer so the GLControl and its context survive for the
            // next Show; closes for other reasons, such as the owner closing, go through.
            form3D.FormClosing += (s, ev) => {
                if (ev.CloseReason == CloseReason.UserClosing) {
                    ev.Cancel = true;
                    form3D.Hide();
                }
            };

            // Bounds are recomputed on every Show so the viewer still overlays panel3D after the
            // main window has moved or resized; Show(this) makes the main form its owner.
            if (sHOWToolStripMenuItem != null) sHOWToolStripMenuItem.Click += (s, e) => {
                // sync bounds every time show is called
                if (panel3D != null) {
                    form3D.Location = panel3D.PointToScreen(Point.Empty);
                    form3D.Size = panel3D.Size;
                }
                if (!form3D.Visible) form3D.Show(this);
                form3D.BringToFront();
            };
            if (hIDEToolStripMenuItem != null) hIDEToolStripMenuItem.Click += (s, e) => {
                form3D.Hide();
            };

            // glControl1_Load fires when the control's handle is created, which happens when
            // form3D is first shown.
            this.glControl1.Load += new EventHandler(this.glControl1_Load);
            this.glControl1.Paint += new PaintEventHandler(this.glControl1_Paint);
            this.glControl1.Resize += new EventHandler(this.glControl1_Resize);
            this.glControl1.MouseDown += new MouseEventHandler(this.glControl1_MouseDown);
            this.glControl1.MouseUp += new MouseEventHandler(this.glControl1_MouseUp);
            this.glControl1.MouseMove += new MouseEventHandler(this.glControl1_MouseMove);
            this.glControl1.MouseWheel += new MouseEventHandler(this.glControl1_MouseWheel);
            Init3DContextMenu();

            // 50 ms gives 20 jog ticks per second; the timer is only created here and is not
            // started.
            this.jogTimer = new System.Windows.Forms.Timer { Interval = 50 };
            this.jogTimer.Tick += new EventHandler(this.JogTimer_Tick);
        }

        /// <summary>
        /// Motion, file execution and the sync loop are stopped before the position is saved and
        /// the controller disconnected. The server stop has its own try so that its failure does
        /// not skip the save. Any other exception ends the sequence silently and the close still
        /// proceeds.
        /// </summary>
        private void Form6AXIS_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                StopJog();
                StopWspExecution();
                StopPositionSyncLoop();
                _isServerRunning = false;
                try { _pcServer?.Stop(); } catch { }
                SaveLastPosition();
                if (_imcCtrl != null && _imcCtrl.IsConnected)
                {
                    _imcCtrl.Disconnect();
                }
            }
            catch { }
        }

        private void LoadLastPosition()
        {
            // Without the file, the field defaults stay in place: joints at zero and the camera at
            // its initial view.
            string path = Application.StartupPath + "\\LastPosition.ini";
            if (!File.Exists(path)) return;

            CultureInfo inv = CultureInfo.InvariantCulture;

            // Keys Apos1 to Apos6 fill indices 0 to 5 of both Apos and _targetJoints, and missing
            // keys read as 0. Machine.Element is indexed by i itself, so element 0 is never driven
            // from a joint.
            for (int i = 1; i <= 6; i++)
            {
                double val = IniHelper.GetDoubleFromIni("LastPosition", "Apos" + i.ToString(), path, 0);
                Apos[i - 1] = val;
                _targetJoints[i - 1] = val;
                // ตรวจสอบ index ของ Machine.Element ทุกครั้งก่อนเข้าถึง
                if (Machine != null && Machine.Element != null && Machine.Element.Length > i && Machine.Element[i] != null)
                    Machine.Element[i].Valeur_axe = val;

                SetJointUIText(i, val);
            }

            for (int i = 1; i <= 6; i++)
            {
                double val = IniHelper.GetDoubleFromIni("LastPosition", "Tpos" + i.ToString(), path, 0);
                Tpos[i - 1] = val;
                jogTargetPos[i - 1] = val;

                // The TPos boxes are found by name anywhere in the control tree and written with
                // two decimals in invariant culture, for example 150.5 shows as "150.50".
                Control[] ttbArr = this.Controls.Find("TPos" + i.ToString(), true);
                if (ttbArr.Length > 0 && ttbArr[0] is TextBox ttb) ttb.Text = val.ToString("F2", inv);
            }

            // The camera fallbacks equal the field initializers, so a file without camera keys
            // gives the default view.
            zoom = (float)IniHelper.GetDoubleFromIni("LastPosition", "Zoom", path, 1.0);
            rotX = (float)IniHelper.GetDoubleFromIni("LastPosition", "RotX", path, -60.0);
            rotY = (float)IniHelper.GetDoubleFromIni("LastPosition", "RotY", path, 0.0);
            rotZ = (float)IniHelper.GetDoubleFromIni("LastPosition", "RotZ", path, -45.0);
            panX = (float)IniHelper.GetDoubleFromIni("LastPosition", "PanX", path, 0.0);
            panY = (float)IniHelper.GetDoubleFromIni("LastPosition", "PanY", path, 0.0);
            panZ = (float)IniHelper.GetDoubleFromIni("LastPosition", "PanZ", path, -3000.0);
        }

        private void SaveLastPosition()
        {
            string path = Application.StartupPath + "\\LastPosition.ini";
            CultureInfo inv = CultureInfo.InvariantCulture;

            for (int i = 1; i <= 6; i++)
            {
                // Stores the value as shown in the joint UI, derived from _targetJoints, not the
                // raw Apos array; F2 keeps two decimals, so 12.3456 is saved as "12.35".
                double shownVal = GetJointUIValue(i, _targetJoints[i - 1]);
                IniHelper.WriteToIni("LastPosition", "Apos" + i.ToString(), shownVal.ToString("F2", inv), path);
                Control[] ttbArr = this.Controls.Find("TPos" + i.ToString(), true);
                // Tool values are saved as the raw text box text, whatever the user last typed or
                // the code last formatted.
                if (ttbArr.Length > 0 && ttbArr[0] is TextBox ttb) IniHelper.WriteToIni("LastPosition", "Tpos" + i.ToString(), ttb.Text, path);
            }
            // Camera floats use invariant culture so the file reads back the same regardless of
            // the system decimal separator.
            IniHelper.WriteToIni("LastPosition", "Zoom", zoom.ToString(inv), path);
            IniHelper.WriteToIni("LastPosition", "RotX", rotX.ToString(inv), path);
            IniHelper.WriteToIni("LastPosition", "RotY", rotY.ToString(inv), path);
            IniHelper.WriteToIni("LastPosition", "RotZ", rotZ.ToString(inv), path);
            IniHelper.WriteToIni("LastPosition", "PanX", panX.ToString(inv), path);
            IniHelper.WriteToIni("LastPosition", "PanY", panY.ToString(inv), path);
            IniHelper.WriteToIni("LastPosition", "PanZ", panZ.ToString(inv), path);
        }

        private void ApplyModernDarkTheme()
        {
            this.BackColor = Color.FromArgb(30, 37, 43);
            this.ForeColor = Color.White;
            ThemeControls(this);
        }

        /// <summary>
        /// Walks the tree depth-first, styling children before their parent. panel3D and everything
        /// inside it are never recursed into or restyled, so the GL host keeps its own look.
        /// </summary>
        private void ThemeControls(Control parent)
        {
            foreach (Control ctrl in parent.Controls)
            {
                if (ctrl.HasChildren && ctrl.Name != "panel3D") ThemeControls(ctrl);

                if (ctrl is Panel p && p.Name != "panel3D")
                {
                    p.BackColor = Color.FromArgb(35, 42, 50);
                    p.BorderStyle = BorderStyle.None;
                }
                else if (ctrl is GroupBox gb)
                {
                    gb.ForeColor = Color.FromArgb(52, 152, 219);
                    gb.FlatStyle = FlatStyle.Flat;
                }
                else if (ctrl is TextBox tb)
                {
                    tb.BackColor = Color.FromArgb(15, 20, 25);
                    tb.BorderStyle = BorderStyle.FixedSingle;
                    tb.Font = new Font("Consolas", 16F, FontStyle.Bold);
                    tb.TextAlign = HorizontalAlignment.Right;
                    // StartsWith is case-sensitive, so Wpos* and APos* boxes are yellow while
                    // TPos* and all others are cyan.
                    if (tb.Name != null && (tb.Name.StartsWith("Wpos") || tb.Name.StartsWith("APos")))
                        tb.ForeColor = Color.FromArgb(241, 196, 15); 
                    else tb.ForeColor = Color.Cyan;
                }
                else if (ctrl is Button btn)
                {
                    // The upper-cased text is captured once, so the hover handlers below keep the
                    // colour class chosen now even if the button text changes later.
                    string btnText = btn.Text.ToUpper();
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.BackColor = Color.FromArgb(45, 53, 63);
                    btn.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
                    btn.Cursor = Cursors.Hand;
                    btn.FlatAppearance.BorderSize = 1;
                    btn.FlatAppearance.BorderColor = Color.FromArgb(80, 90, 100);

                    // Classes are checked in order: any text containing STOP gets red, then text
                    // with "-" or "+" gets the muted jog style, and everything else the default
                    // blue hover.
                    if (btnText.Contains("STOP"))
                    {
                        btn.FlatAppearance.BorderColor = Color.FromArgb(231, 76, 60);
                        btn.ForeColor = Color.FromArgb(231, 76, 60);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(231, 76, 60);
                        btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(192, 57, 43);
                    }
                    else if (btnText.Contains("-") || btnText.Contains("+"))
                    {
                        btn.BackColor = Color.FromArgb(35, 42, 50);
                        btn.ForeColor = Color.LightGray;
                        btn.FlatAppearance.BorderColor = Color.FromArgb(60, 70, 80);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(60, 70, 80);
                    }
                    else
                    {
                        btn.ForeColor = Color.White;
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(52, 152, 219);
                        btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(41, 128, 185);
                    }

                    // These handlers are added on each themed pass; the theme is applied once,
                    // from the constructor.
                    btn.MouseEnter += (s, e) => { btn.ForeColor = Color.White; };
                    // On leave, the foreground returns to the same colour class the button got
                    // above.
                    btn.MouseLeave += (s, e) => {
                        if (btnText.Contains("STOP")) btn.ForeColor = Color.FromArgb(231, 76, 60);
                        else if (btnText.Contains("-") || btnText.Contains("+")) btn.ForeColor = Color.LightGray;
                        else btn.ForeColor = Color.White;
                    };
                }
                else if (ctrl is MenuStrip ms)
                {
                    ms.BackColor = SystemColors.Control;
                    ms.ForeColor = Color.Black;
                }
                else if (ctrl is Label || ctrl is RadioButton || ctrl is CheckBox)
                {
                    ctrl.BackColor = Color.Transparent;
                    if (ctrl is Label lb)
                    {
                        // Contains is case-sensitive, so only labels with "Position" or "Control"
                        // in that exact case get the larger yellow heading style.
                        if (lb.Text.Contains("Position") || lb.Text.Contains("Control")) { lb.ForeColor = Color.FromArgb(241, 196, 15); lb.Font = new Font("Segoe UI", 12F, FontStyle.Bold); }
                        else { lb.ForeColor = Color.FromArgb(189, 195, 199); lb.Font = new Font("Segoe UI", 10F, FontStyle.Bold); }
                    }
                    else if (ctrl is CheckBox cb) { cb.ForeColor = Color.White; }
                    else if (ctrl is RadioButton rb) { rb.ForeColor = Color.White; }
                }
            }
        }

        private void Form6AXIS_Load(object sender, EventArgs e)
        {
            string settingsPath = Application.StartupPath + "\\ParameterRobot.dat";
            // Without the settings file, the whole load stops here: the viewer is not shown, the
            // last position is not restored and the server is not started.
            if (!File.Exists(settingsPath)) { ShowAlert("ไม่พบไฟล์การตั้งค่า:\n" + settingsPath, "แจ้งเตือน", MessageBoxIcon.Error); return; }

            // The .dat file is cleaned before ReloadRobotConfiguration reads it, so the robot
            // model and Machine come from the cleaned contents.
            EnsureCleanDatFile(settingsPath);
            ReloadRobotConfiguration();

            BindJogMouseEvents();

            if (panel3D != null) {
                form3D.Location = panel3D.PointToScreen(Point.Empty);
                form3D.Size = panel3D.Size;
            }
            // Showing the viewer creates the GL control handle, which runs glControl1_Load and
            // sets up the projection before the first paint.
            form3D.Show(this);
            // Runs the sim-mode handler directly, before the saved position is restored.
            simToolStripMenuItem_Click(null, null);
            // Restoring here overwrites Apos, the targets and the camera after the configuration
            // is loaded, so the saved pose wins over configuration values.
            LoadLastPosition();

            // Copies each element's axis value back into the targets; after LoadLastPosition these
            // usually match, but an element that is missing keeps the ini value.
            for (int i = 0; i < 6; i++) { if (Machine != null && Machine.Element != null && Machine.Element.Length > (i + 1) && Machine.Element[i + 1] != null) { _targetJoints[i] = Machine.Element[i + 1].Valeur_axe; } }
            // A SCARA model forces joints 5 and 6 (indices 4 and 5) to zero in both the targets
            // and Apos before the kinematics are synced.
            if (IsScaraRobot)
            {
                _targetJoints[4] = 0;
                _targetJoints[5] = 0;
                Apos[4] = 0;
                Apos[5] = 0;
            }
            SyncKinematicsLastJoints(_targetJoints);

            // ปรับเลย์เอาต์ปุ่ม Joint/Tool และ WPOS ให้สอดคล้องกับ 6DOF / SCARA หลังโหลดจริงแล้ว
            UpdateRobotTypeUILayout();

            // Replays the handler for whichever mode radio is checked, so the UI state matches the
            // control.
            if (Joint_Mode != null && Joint_Mode.Checked) Joint_Mode_Click(null, null);
            else Tool_Mode_Click(null, null); 

            UpdateAbsolutePositionUI(forceUpdate: true);
            this.glControl1.Invalidate();
            // The mobile server starts last, after the pose and UI are consistent.
            StartMobileServer();
        }

        private void glControl1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) isLeftMouseDown = true;
            if (e.Button == MouseButtons.Right)
            {
                isRightMouseDown = true;
                // The press point is kept so MouseMove can measure the drag distance from where
                // the button went down.
                _rightMouseDownPos = e.Location;
                _rightMouseDragged = false;
            }
            lastMousePos = e.Location;
        }

        private void glControl1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) isLeftMouseDown = false;
            if (e.Button == MouseButtons.Right)
            {
                isRightMouseDown = false;
                // ถ้าผู้ใช้ "ไม่" ได้ลากหน้าจอ (แค่คลิกเฉยๆ) ให้เปิดเมนูคลิกขวา
                if (!_rightMouseDragged && _glContextMenu != null)
                {
                    _glContextMenu.Show(glControl1, e.Location);
                }
            }
        }

        private void glControl1_MouseMove(object sender, MouseEventArgs e)
        {
            // Left-drag rotates half a degree per pixel: horizontal motion turns about Z and
            // vertical motion tilts about X, so 40 px to the right adds 20 degrees to rotZ.
            if (isLeftMouseDown) { rotZ += (e.X - lastMousePos.X) * 0.5f; rotX += (e.Y - lastMousePos.Y) * 0.5f; }
            if (isRightMouseDown)
            {
                // ตรวจจับว่าผู้ใช้ "กำลังลาก" หรือไม่ (เผื่อหยิบมือสั่น ให้ยึดระยะ > 4 พิกเซล)
                int dx = Math.Abs(e.X - _rightMouseDownPos.X);
                int dy = Math.Abs(e.Y - _rightMouseDownPos.Y);
                if (dx > 4 || dy > 4)
                {
                    _rightMouseDragged = true;
                }

                if (_rightMouseDragged)
                {
                    // Pans 2 units per pixel with Y negated because screen Y grows downward.
                    // Motion before the 4 px threshold is not applied, since lastMousePos keeps
                    // updating.
                    panX += (e.X - lastMousePos.X) * 2.0f;
                    panY -= (e.Y - lastMousePos.Y) * 2.0f;
                }
            }
            lastMousePos = e.Location;
            this.glControl1.Invalidate();
        }

        private void glControl1_MouseWheel(object sender, MouseEventArgs e)
        {
            // One wheel notch (Delta 120) changes zoom by 0.1; the 0.01 floor keeps the scale
            // positive, so zoom 0.05 minus one notch becomes 0.01, not -0.05.
            zoom += e.Delta / 120.0f * 0.1f;
            if (zoom < 0.01f) zoom = 0.01f;
            this.glControl1.Invalidate();
        }

        private void glControl1_Load(object sender, EventArgs e)
        {
            loaded = true;
            glControl1.MakeCurrent();
            // Depth testing is enabled once here and assumed by every later draw.
            GL.ClearColor(Color.DimGray); GL.Enable(EnableCap.DepthTest);
            // Calls Resize directly so the first projection is set without waiting for a real
            // resize.
            glControl1_Resize(sender, e);
        }

        private void glControl1_Resize(object sender, EventArgs e)
        {
            // A zero-width client area would give a zero aspect ratio, so it is skipped along with
            // calls before the context exists.
            if (!loaded || glControl1.ClientSize.Width == 0) return;
            glControl1.MakeCurrent();
            GL.Viewport(0, 0, glControl1.ClientSize.Width, glControl1.ClientSize.Height);
            GL.MatrixMode(MatrixMode.Projection); GL.LoadIdentity();
            float aspect_ratio = (float)glControl1.ClientSize.Width / glControl1.ClientSize.Height;
            // A 45 degree field of view with depth from 1 to 50000 keeps the default panZ of -3000
            // well inside the view range.
            Matrix4 perspective = Matrix4.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspect_ratio, 1f, 50000f);
            GL.LoadMatrix(ref perspective);
            glControl1.Invalidate();
        }

        private void glControl1_Paint(object sender, PaintEventArgs e)
        {
            if (!loaded) return;
            glControl1.MakeCurrent();
            GL.ClearColor(Color.DimGray); 
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            GL.MatrixMode(MatrixMode.Modelview); GL.LoadIdentity();
            GL.Translate(panX, panY, panZ); GL.Rotate(rotX, 1.0f, 0.0f, 0.0f); GL.Rotate(rotY, 0.0f, 1.0f, 0.0f); GL.Rotate(rotZ, 0.0f, 0.0f, 1.0f); GL.Scale(zoom, zoom, zoom); 

            // Draw order is grid, then floor, then toolpath, then robot; the floor leaves depth
            // writes off so it never hides what is drawn after it.
            DrawGrid();
            DrawSafetyFloor3D();
            DrawToolpath3D();
            DrawMachine();
            glControl1.SwapBuffers();
        }

        private void DrawSafetyFloor3D()
        {
            if (!_showSafetyFloor3D || !_safetyZoneEnabled) return;

            float z = (float)_safetyZMin;
            // The forbidden floor is a 2000 by 2000 square centred on the origin at the safety
            // height.
            float planeExtent = 1000f;

            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            // Depth writes are off while the translucent quad and outlines are drawn, and are
            // restored at the end of the method.
            GL.DepthMask(false);

            // พื้นที่ต้องห้าม
            GL.Begin(PrimitiveType.Quads);
            GL.Color4(0.9f, 0.2f, 0.2f, 0.14f);
            GL.Vertex3(-planeExtent, -planeExtent, z);
            GL.Vertex3( planeExtent, -planeExtent, z);
            GL.Vertex3( planeExtent,  planeExtent, z);
            GL.Vertex3(-planeExtent,  planeExtent, z);
            GL.End();

            // เส้นขอบพื้นที่ต้องห้าม
            GL.LineWidth(1.5f);
            GL.Begin(PrimitiveType.LineLoop);
            GL.Color4(1.0f, 0.35f, 0.35f, 0.7f);
            GL.Vertex3(-planeExtent, -planeExtent, z);
            GL.Vertex3( planeExtent, -planeExtent, z);
            GL.Vertex3( planeExtent,  planeExtent, z);
            GL.Vertex3(-planeExtent,  planeExtent, z);
            GL.End();

            // วงขอบเขตฐาน (คร่าวๆ)
            if (_safetyBaseRadiusMin > 1.0)
            {
                float r = (float)_safetyBaseRadiusMin;
                int segments = 48;
                GL.LineWidth(2f);
                GL.Begin(PrimitiveType.LineLoop);
                GL.Color4(1.0f, 0.55f, 0.1f, 0.9f);
                for (int i = 0; i < segments; i++)
                {
                    double a = 2.0 * Math.PI * i / segments;
                    GL.Vertex3((float)(r * Math.Cos(a)), (float)(r * Math.Sin(a)), z + 1f);
                }
                GL.End();
            }

            // Line width, depth mask and blending are reset so the toolpath and robot draw with
            // normal state.
            GL.LineWidth(1.0f);
            GL.DepthMask(true);
            GL.Disable(EnableCap.Blend);
        }

        private void DrawToolpath3D()
        {
            if (!_showToolpath3D) return;

            ToolpathSegment3D[] segments;
            // Copying under the lock keeps it held only briefly and never during GL calls; an
            // empty list returns before any GL state is touched.
            lock (_toolpathLock)
            {
                if (_toolpathSegments.Count == 0) return;
                segments = _toolpathSegments.ToArray();
            }

            GL.LineWidth(2.5f);
            GL.Begin(PrimitiveType.Lines);

            for (int i = 0; i < segments.Length; i++)
            {
                var seg = segments[i];

                // Rapid moves are yellow and feed moves green; each segment adds two vertices to a
                // single Lines batch.
                if (seg.IsRapid) GL.Color3(1.0f, 0.90f, 0.1f);
                else GL.Color3(0.15f, 1.0f, 0.30f);

                GL.Vertex3(seg.X1, seg.Y1, seg.Z1);
                GL.Vertex3(seg.X2, seg.Y2, seg.Z2);
            }

            GL.End();
            GL.LineWidth(1.0f);
        }

        private void DrawMachine()
        {
            if (Machine == null || Machine.Element == null) return;

            // Colours are read from ParameterRobot.dat per element index under key Couleur,
            // defaulting to 0, and are reread only when the element count changes.
            if (_cachedElementColors == null || _cachedElementColors.Length != Machine.Element.Length)
            {
                _cachedElementColors = new int[Machine.Element.Length];
                string settingsPath = Application.StartupPath + "\\ParameterRobot.dat";
                for (int k = 0; k < Machine.Element.Length; k++)
                {
                    _cachedElementColors[k] = (int)IniHelper.GetDoubleFromIni("Element" + k.ToString(), "Couleur", settingsPath, 0);
                }
            }

            // Robot mesh uses local axes. Reset ModelView first so rendering never accumulates
            // previous transforms.
            GL.LoadIdentity();
            GL.Translate(panX, panY, panZ);
            GL.Rotate(rotX, 1.0f, 0.0f, 0.0f);
            GL.Rotate(rotY, 0.0f, 1.0f, 0.0f);
            GL.Rotate(rotZ, 0.0f, 0.0f, 1.0f);
            GL.Scale(zoom, zoom, zoom);

            // There is no push or pop, so each element's transform stacks on all previous ones and
            // each element is placed in its predecessor's frame. This forms a serial chain from
            // the base outward, and a null element contributes no offset at all.
            for (int i = 0; i < Machine.Element.Length; i++)
            {
                Element3D elem = Machine.Element[i];
                if (elem == null) continue;

                GL.Translate(elem.Origine.X, elem.Origine.Y, elem.Origine.Z);

                // Type 1 rotates Valeur_axe degrees about Vecteur. Type 2 slides along Vecteur
                // scaled by Valeur_axe, so (0,0,1) with 100 moves 100 units up. Other types only
                // apply the origin offset.
                if (elem.Type_axe == 1) { GL.Rotate((float)elem.Valeur_axe, (float)elem.Vecteur.X, (float)elem.Vecteur.Y, (float)elem.Vecteur.Z); }
                else if (elem.Type_axe == 2) { GL.Translate((float)(elem.Vecteur.X * elem.Valeur_axe), (float)(elem.Vecteur.Y * elem.Valeur_axe), (float)(elem.Vecteur.Z * elem.Valeur_axe)); }

                // An element without mesh still passes its transform on to the elements after it.
                if (elem.Mesh != null && elem.Mesh.Length > 0)
                {
                    GetRGBColor(_cachedElementColors[i], out float r, out float g, out float b);
                    GL.Begin(PrimitiveType.Triangles); GL.Color3(r, g, b);
                    foreach (Triangle3 t in elem.Mesh)
                    {   
                        GL.Vertex3(t.S[0].X, t.S[0].Y, t.S[0].Z); 
                        GL.Vertex3(t.S[1].X, t.S[1].Y, t.S[1].Z); 
                        GL.Vertex3(t.S[2].X, t.S[2].Y, t.S[2].Z); 
                    }
                    GL.End();
                }
            }
        }
    }
}
