using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using IMC3xx2E;

namespace ROBOTARM6DOF
{
    /// <summary>
    /// The motion controller every controller job goes through. [Robot] ControlType in
    /// ParameterRobot.dat picks the mode: "DYNAMIXEL" hands each call to a DynamixelController,
    /// anything else drives the IMC3xx2E EtherCAT card, with joint degrees turned into drive pulses
    /// by [IMC3xx2E] PPR_n × GearRatio_n / 360 and InvertDir_n. Feeds are degrees per minute of the
    /// axis that moves farthest in both modes. Creating it connects nothing.
    /// </summary>
    public class IMCController
    {
        /// <summary>
        /// Put by GetAvailableNetCards on the adapters that are up; FormSetup looks for this text.
        /// </summary>
        private const string PluggedInText = "เสียบสาย LAN แล้ว";
        private const int MaxLogLines = 500;

        private static readonly ConcurrentQueue<string> _log = new ConcurrentQueue<string>();
        private static int _logVersion;

        private readonly DynamixelController _dxl = new DynamixelController();
        private volatile ImcCard _card;
        private bool _dxlMode;
        private readonly double[] _ppr = new double[6];
        private readonly double[] _gear = new double[6];
        private readonly bool[] _invert = new bool[6];
        /// <summary>
        /// The servos have no spindle or general outputs: DYNAMIXEL mode keeps the values here.
        /// </summary>
        private double _dxlSpindle;
        private ushort _dxlOutputs;
        private Form _diagForm;

        private static string RobotDatPath => DynamixelController.RobotDatPath;

        public IMCController()
        {
            LoadSavedPulseConfig();
        }

        public bool IsDynamixelMode => _dxlMode;
        public bool IsConnected => _dxlMode ? _dxl.IsConnected : _card != null;
        public bool IsMotionQueueFull => _dxlMode ? _dxl.IsMotionQueueFull : (_card?.IsQueueFull ?? false);
        public int QueuedMotionCount => _dxlMode ? _dxl.QueuedMoveCount : (_card?.QueueCount ?? 0);
        public double CurrentSpindleRPM => _dxlMode ? _dxlSpindle : (_card?.Spindle ?? 0);
        private ushort Outputs => _dxlMode ? _dxlOutputs : (_card?.Outputs ?? (ushort)0);

        /// <summary>
        /// Commanded positions in raw pulses (EtherCAT: the card's command positions; all 0 when
        /// not connected).
        /// </summary>
        public int[] CurPosPulses
        {
            get
            {
                if (_dxlMode) return _dxl.CurPosPulses;
                int[] pulses = new int[6];
                ImcCard card = _card;
                for (int i = 0; card != null && i < 6; i++) pulses[i] = card.GetPosition(i);
                return pulses;
            }
        }

        public double[] PulseResolution => _dxlMode ? _dxl.PPR : _ppr;
        public double[] MotorGearRatio => _dxlMode ? _dxl.GearRatio : _gear;
        public int[] MotorInvertDir => Array.ConvertAll(_dxlMode ? _dxl.InvertDirection : _invert, b => b ? 1 : 0);

        /// <summary>
        /// The pulse count at 0° less 2048. EtherCAT zeroes by setting the card's positions, so
        /// its offset is always 0.
        /// </summary>
        public int[] PulseZeroOffset
        {
            get
            {
                int[] offsets = new int[6];
                for (int i = 0; _dxlMode && i < 6; i++) offsets[i] = _dxl.AngleToPulse(i, 0) - 2048;
                return offsets;
            }
        }

        /// <summary>
        /// The servos' profile values (Addr 108 / 112). The EtherCAT drives have none, so both
        /// modes give the DYNAMIXEL ones.
        /// </summary>
        public double[] MotorProfileAccel => Array.ConvertAll(_dxl.ProfileAccelCfg, v => (double)v);
        public double[] MotorProfileVel => Array.ConvertAll(_dxl.ProfileVelCfg, v => (double)v);

        /// <summary>
        /// Adds a time-stamped line to the diagnostic log. Safe from any thread and never waits:
        /// the oldest lines go once there are more than 500.
        /// </summary>
        public static void LogDiag(string message)
        {
            _log.Enqueue(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + message);
            while (_log.Count > MaxLogLines && _log.TryDequeue(out _)) { }
            Interlocked.Increment(ref _logVersion);
        }

        /// <summary>
        /// This machine's network adapters in the order the card is opened by index, each with
        /// its cable state.
        /// </summary>
        public static List<string> GetAvailableNetCards()
        {
            List<string> list = new List<string>();
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string name = ni.Description == ni.Name ? ni.Name : ni.Description + " (" + ni.Name + ")";
                    list.Add(name + " - " + (ni.OperationalStatus == OperationalStatus.Up ? PluggedInText : "ไม่ได้เสียบสาย LAN"));
                }
            }
            catch (NetworkInformationException ex)
            {
                LogDiag("อ่านรายการการ์ด LAN ไม่ได้: " + ex.Message);
            }
            return list;
        }

        /// <summary>
        /// The adapter part of a GetAvailableNetCards entry, without the cable state, which may
        /// have changed since the entry was saved.
        /// </summary>
        private static string NicKey(string entry)
        {
            int i = entry.LastIndexOf(" - ", StringComparison.Ordinal);
            return (i >= 0 ? entry.Substring(0, i) : entry).Trim();
        }

        /// <summary>
        /// Reads the mode and both modes' per-motor settings again. A mode change first lets go
        /// of the old mode's link.
        /// </summary>
        public void LoadSavedPulseConfig()
        {
            bool dxl = string.Equals(IniHelper.GetFromIni("Robot", "ControlType", RobotDatPath, "").Trim(), "DYNAMIXEL", StringComparison.OrdinalIgnoreCase);
            if (dxl != _dxlMode && IsConnected) Disconnect();
            _dxlMode = dxl;
            _dxl.LoadSavedConfig();
            for (int i = 0; i < 6; i++)
            {
                // The defaults are those FormSetup shows; zero or negative values fall back to them.
                double ppr = IniHelper.GetDoubleFromIni("IMC3xx2E", "PPR_" + (i + 1), RobotDatPath, 10000);
                double gear = IniHelper.GetDoubleFromIni("IMC3xx2E", "GearRatio_" + (i + 1), RobotDatPath, 36);
                _ppr[i] = ppr > 0 ? ppr : 10000;
                _gear[i] = gear > 0 ? gear : 36;
                _invert[i] = Math.Round(IniHelper.GetDoubleFromIni("IMC3xx2E", "InvertDir_" + (i + 1), RobotDatPath, 0)) != 0;
            }
        }

        /// <summary>
        /// Negative arguments take the saved link: DYNAMIXEL uses the saved port and baud rate,
        /// then scans the ports; EtherCAT uses [IMC3xx2E] NetCardName (the adapter part), else
        /// NetCardIndex, and BoardId.
        /// </summary>
        public bool Connect(int nicIndex, int boardId)
        {
            if (_dxlMode) return _dxl.Connect();
            if (nicIndex < 0)
            {
                string saved = NicKey(IniHelper.GetFromIni("IMC3xx2E", "NetCardName", RobotDatPath, ""));
                nicIndex = saved.Length == 0 ? -1 : GetAvailableNetCards().FindIndex(n => string.Equals(NicKey(n), saved, StringComparison.OrdinalIgnoreCase));
                if (nicIndex < 0) nicIndex = (int)IniHelper.GetDoubleFromIni("IMC3xx2E", "NetCardIndex", RobotDatPath, 0);
            }
            if (boardId < 0) boardId = (int)IniHelper.GetDoubleFromIni("IMC3xx2E", "BoardId", RobotDatPath, 0);
            return ConnectSpecificNic(nicIndex, boardId, out _);
        }

        /// <summary>
        /// Opens the EtherCAT card on the adapter with this index (this controller is in EtherCAT
        /// mode from then on), switches every drive's servo on and reports what it found.
        /// </summary>
        public bool ConnectSpecificNic(int nicIndex, int boardId, out string message)
        {
            Disconnect();
            LoadSavedPulseConfig();
            _dxlMode = false;
            List<string> nics = GetAvailableNetCards();
            ImcCard card = (nicIndex >= 0 && nicIndex < nics.Count) ? ImcCard.Open(nicIndex, boardId) : null;
            if (card == null)
            {
                message = nicIndex >= 0 && nicIndex < nics.Count
                        ? $"เปิดการ์ด IMC3xx2E (Board {boardId}) บน [{nicIndex}] {nics[nicIndex]} ไม่สำเร็จ"
                        : $"ไม่พบการ์ด LAN ลำดับที่ [{nicIndex}] (พบ {nics.Count} รายการ)";
                LogDiag(message);
                return false;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"เชื่อมต่อ EtherCAT สำเร็จ ผ่าน [{nicIndex}] {nics[nicIndex]} (Board {boardId}) พบไดรฟ์ {ImcCard.DriveCount}/6 แกน");
            for (int i = 0; i < ImcCard.DriveCount; i++)
            {
                card.SetServo(i, true);
                int pos = card.GetPosition(i);
                sb.AppendLine($"• แกน {i + 1}: {(card.IsServoOn(i) ? "Servo ON" : "Servo OFF")} | Pos={pos} ({ToDeg(i, pos):F2}°) | {Math.Abs(PulsesPerDeg(i)):F2} พัลส์/°");
            }
            _card = card;
            message = sb.ToString().TrimEnd();
            LogDiag(message);
            return true;
        }

        public void Disconnect()
        {
            _dxl.Disconnect();
            ImcCard card = _card;
            _card = null;
            if (card != null)
            {
                card.Close();
                LogDiag("ตัดการเชื่อมต่อ EtherCAT แล้ว (Servo OFF ทุกแกน)");
            }
        }

        /// <summary>
        /// Signed pulses per degree: negative for an inverted axis.
        /// </summary>
        private double PulsesPerDeg(int axis) => _ppr[axis] * _gear[axis] / 360.0 * (_invert[axis] ? -1.0 : 1.0);
        private int ToPulse(int axis, double deg) => (int)Math.Round(deg * PulsesPerDeg(axis));
        private double ToDeg(int axis, int pulses) => pulses / PulsesPerDeg(axis);

        /// <summary>
        /// As DynamixelController: rapid moves double the feed with a floor of 3000, others have
        /// a floor of 15.
        /// </summary>
        private static double DegPerSec(double feedRatePerMin, bool isRapid) => (isRapid ? Math.Max(3000.0, feedRatePerMin * 2.0) : Math.Max(15.0, feedRatePerMin)) / 60.0;

        public double PulseToAngle(int axis, int pulses)
        {
            if (_dxlMode) return _dxl.PulseToAngle(axis, pulses);
            return (axis < 0 || axis >= 6) ? 0.0 : ToDeg(axis, pulses);
        }

        public bool ReadPositionsDeg(out double[] anglesDeg, out bool isMoving)
        {
            if (_dxlMode) return _dxl.ReadPositionsDeg(out anglesDeg, out isMoving);
            anglesDeg = new double[6];
            isMoving = false;
            ImcCard card = _card;
            if (card == null) return false;
            isMoving = card.IsMoving;
            for (int i = 0; i < 6; i++) anglesDeg[i] = ToDeg(i, card.GetPosition(i));
            return true;
        }

        /// <summary>
        /// Drops queued moves and goes straight to the target.
        /// </summary>
        public bool MoveLinear6Axis(double[] targetAnglesDeg, double feedRatePerMin, bool isRapid = false)
        {
            if (_dxlMode) return _dxl.MoveLinear6Axis(targetAnglesDeg, feedRatePerMin, isRapid);
            ImcCard card = _card;
            if (card == null || targetAnglesDeg == null || targetAnglesDeg.Length < 6) return false;
            card.Stop();
            return QueueLinear(card, targetAnglesDeg, feedRatePerMin, isRapid);
        }

        /// <summary>
        /// Queues a move that starts when the queued ones are done; its time is measured from
        /// their end point.
        /// </summary>
        public bool EnqueueLinear6Axis(double[] targetAnglesDeg, double feedRatePerMin, bool isRapid = false)
        {
            if (_dxlMode) return _dxl.EnqueueLinear6Axis(targetAnglesDeg, feedRatePerMin, isRapid);
            ImcCard card = _card;
            if (card == null || targetAnglesDeg == null || targetAnglesDeg.Length < 6) return false;
            return QueueLinear(card, targetAnglesDeg, feedRatePerMin, isRapid);
        }

        private bool QueueLinear(ImcCard card, double[] targetAnglesDeg, double feedRatePerMin, bool isRapid)
        {
            int[] pulses = new int[6];
            double maxDeg = 0.0;
            for (int i = 0; i < 6; i++)
            {
                pulses[i] = ToPulse(i, targetAnglesDeg[i]);
                maxDeg = Math.Max(maxDeg, Math.Abs(targetAnglesDeg[i] - ToDeg(i, card.QueueTail(i))));
            }
            return card.AddLinear(pulses, maxDeg / DegPerSec(feedRatePerMin, isRapid));
        }

        /// <summary>
        /// The running move goes on; only the waiting ones are dropped.
        /// </summary>
        public void ClearMotionQueue()
        {
            if (_dxlMode) _dxl.ClearMotionQueue();
            else _card?.ClearQueue();
        }

        /// <summary>
        /// Runs one axis until StopJogVelocity, at the feed (at least 5 degrees per minute) in
        /// the direction's sign; everything else stops first.
        /// </summary>
        public bool StartJogVelocity(int axis, int direction, double feedRatePerMin)
        {
            if (_dxlMode) return _dxl.StartJogVelocity(axis, direction, feedRatePerMin);
            ImcCard card = _card;
            if (card == null || axis < 0 || axis >= 6) return false;
            card.Stop();
            return card.Jog(axis, (direction >= 0 ? 1.0 : -1.0) * Math.Max(5.0, feedRatePerMin) / 60.0 * PulsesPerDeg(axis));
        }

        /// <summary>
        /// As in DynamixelController, the axis is only range-checked and every axis stops.
        /// </summary>
        public bool StopJogVelocity(int axis)
        {
            if (_dxlMode) return _dxl.StopJogVelocity(axis);
            ImcCard card = _card;
            if (card == null || axis < 0 || axis >= 6) return false;
            card.Stop();
            return true;
        }

        public bool MoveSingleAxisAbs(int axis, double targetAngleDeg, double feedRatePerMin)
        {
            if (_dxlMode) return _dxl.MoveSingleAxisAbs(axis, targetAngleDeg, feedRatePerMin);
            ImcCard card = _card;
            if (card == null || axis < 0 || axis >= 6) return false;
            card.Stop();
            return card.MoveAxis(axis, ToPulse(axis, targetAngleDeg), DegPerSec(feedRatePerMin, false) * Math.Abs(PulsesPerDeg(axis)));
        }

        public void EmergencyStop()
        {
            if (_dxlMode) _dxl.EmergencyStop();
            else _card?.Stop();
            LogDiag("E-STOP: หยุดการเคลื่อนที่ทุกแกน");
        }

        /// <summary>
        /// Stops and makes the present pose read as the given angles (0 for each one missing).
        /// DYNAMIXEL saves the new home offsets; EtherCAT sets the card's positions.
        /// </summary>
        public bool SetZeroAllAxes(double[] newAnglesDeg = null)
        {
            if (_dxlMode) return _dxl.SetZeroAllAxes(newAnglesDeg);
            ImcCard card = _card;
            if (card == null) return false;
            card.Stop();
            for (int i = 0; i < 6; i++)
            {
                card.SetPosition(i, ToPulse(i, (newAnglesDeg != null && i < newAnglesDeg.Length) ? newAnglesDeg[i] : 0.0));
            }
            LogDiag("SET ZERO: กำหนดตำแหน่งปัจจุบันใหม่ทุกแกน");
            return true;
        }

        /// <summary>
        /// The spindle value reads back as CurrentSpindleRPM, 0 while off.
        /// </summary>
        public void SetSpindleOutput(bool on, double value)
        {
            double v = on ? value : 0.0;
            if (_dxlMode) _dxlSpindle = v;
            else if (_card != null) _card.Spindle = v;
        }

        /// <summary>
        /// Sets one of the 16 general outputs. There is one card, so the board number is not used.
        /// </summary>
        public void SetGoutBit(int board, int bit, bool state)
        {
            if (bit < 0 || bit > 15) return;
            if (_dxlMode) _dxlOutputs = (ushort)(state ? _dxlOutputs | (1 << bit) : _dxlOutputs & ~(1 << bit));
            else _card?.SetOutput(bit, state);
        }

        /// <summary>
        /// Shows the diagnostic log and each axis's state, refreshed four times a second; works
        /// whether or not the controller is connected. A second call brings the open window up.
        /// </summary>
        public void OpenDiagnosticWindow()
        {
            if (_diagForm != null && !_diagForm.IsDisposed)
            {
                _diagForm.Activate();
                return;
            }
            Font mono = new Font(FontFamily.GenericMonospace, 9F);
            TextBox axes = new TextBox { Dock = DockStyle.Top, Height = 150, Multiline = true, ReadOnly = true, Font = mono, BackColor = Color.FromArgb(15, 20, 25), ForeColor = Color.FromArgb(46, 204, 113) };
            TextBox log = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Font = mono, BackColor = Color.FromArgb(35, 42, 50), ForeColor = Color.Gainsboro };
            Form form = new Form { Text = "IMC Diagnostic", Size = new Size(900, 560), StartPosition = FormStartPosition.CenterScreen, BackColor = Color.FromArgb(30, 37, 43) };
            form.Controls.Add(log);
            form.Controls.Add(axes);

            int shownVersion = -1;
            EventHandler refresh = (s, e) =>
            {
                axes.Text = AxisStateText();
                int version = Volatile.Read(ref _logVersion);
                if (version == shownVersion) return;
                shownVersion = version;
                log.Lines = _log.ToArray();
                log.SelectionStart = log.TextLength;
                log.ScrollToCaret();
            };
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 250 };
            timer.Tick += refresh;
            form.FormClosed += (s, e) => timer.Dispose();
            _diagForm = form;
            refresh(null, EventArgs.Empty);
            timer.Start();
            form.Show();
        }

        private string AxisStateText()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine((_dxlMode ? "DYNAMIXEL" : "EtherCAT (IMC3xx2E)") + (IsConnected ? " : เชื่อมต่อแล้ว" : " : ยังไม่ได้เชื่อมต่อ"));
            ReadPositionsDeg(out double[] deg, out bool moving);
            int[] pulses = CurPosPulses;
            ImcCard card = _card;
            for (int i = 0; i < 6; i++)
            {
                string state = _dxlMode
                    ? $"ID {_dxl.ServoIds[i]} {(_dxl.AxisOnline[i] ? DynamixelController.GetModelName(_dxl.ModelNumbers[i]) : "offline")} Enc={_dxl.EncPosPulses[i]} Status=0x{_dxl.StatusWord[i]:X4} {_dxl.PresentVoltage[i]:F1}V"
                    : (card == null ? "-" : (card.IsServoOn(i) ? "Servo ON" : "Servo OFF"));
                sb.AppendLine($"J{i + 1}: {deg[i],10:F3}°  Cmd={pulses[i],9}  {state}");
            }
            sb.Append($"Moving={moving}  Queue={QueuedMotionCount}  OUT={Convert.ToString(Outputs, 2).PadLeft(16, '0')}  Spindle={CurrentSpindleRPM:0}");
            return sb.ToString();
        }
    }
}
