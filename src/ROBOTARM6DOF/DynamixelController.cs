/*
 * Drives six Dynamixel servos over one serial bus with Protocol 2.0 packets, converting joint
 * angles in degrees to raw pulse goals and back. Caller threads queue linear joint moves, start
 * velocity jogs or request stops, and these only change shared motion state under _cmdLock. A
 * background loop started by ConnectSpecificPort advances the interpolation every 5 ms and
 * broadcasts the resulting goals in one sync-write. After enough idle time the loop sync-reads
 * present positions and adopts them as the commanded pose. All bus traffic is serialized by
 * _portLock, and configuration comes from an INI file beside the executable; the move and jog
 * methods accept commands only after a connect found at least one servo.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ROBOTARM6DOF
{
    /// <summary>
    /// ไดร์เวอร์ควบคุมเซอร์โว Dynamixel Protocol 2.0 ระดับ Industrial Professional
    /// - รองรับ SYNC READ / SYNC WRITE ที่ 200 Hz แบบ 1 คำสั่งต่อ tick สำหรับ 6 แกน
    /// - ระบบ Motion Buffer (48 segments) ตาม G-code ที่ 200 Hz
    /// - รองรับ Persistent SetZero และแปรผัน Gear Ratio / PPR / OperatingMode
    /// </summary>
    public class DynamixelController
    {
        /// <summary>
        /// Raises the Windows timer resolution so Thread.Sleep in the loop thread can wake within
        /// about a millisecond; each call is paired with timeEndPeriod in the loop's finally block.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
        private static extern uint timeBeginPeriod(uint uPeriod);
        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
        private static extern uint timeEndPeriod(uint uPeriod);
        public const int AxisCount = 6;
        /// <summary>
        /// Upper bound on waiting segments; EnqueueLinear6Axis refuses a move once the queue holds
        /// this many, and the segment being interpolated is not counted.
        /// </summary>
        public const int MaxQueueSize = 48;

        /// <summary>
        /// Control-table addresses are sent as two little-endian bytes, and the access width is
        /// chosen by the caller through the 8, 16 or 32-bit read and write helpers.
        /// </summary>
        private const ushort ADDR_MODEL_NUMBER = 0;
        private const ushort ADDR_RETURN_DELAY_TIME = 9;
        private const ushort ADDR_OPERATING_MODE = 11;
        private const ushort ADDR_TEMP_LIMIT = 31;
        private const ushort ADDR_PWM_LIMIT = 36;
        private const ushort ADDR_CURRENT_LIMIT = 38;
        private const ushort ADDR_TORQUE_ENABLE = 64;
        private const ushort ADDR_LED = 65;
        private const ushort ADDR_HARDWARE_ERROR = 70;
        private const ushort ADDR_POS_D_GAIN = 80;
        private const ushort ADDR_POS_I_GAIN = 82;
        private const ushort ADDR_POS_P_GAIN = 84;
        private const ushort ADDR_GOAL_PWM = 100;
        private const ushort ADDR_GOAL_CURRENT = 102;
        private const ushort ADDR_PROFILE_ACCEL = 108;
        private const ushort ADDR_PROFILE_VELOCITY = 112;
        private const ushort ADDR_GOAL_POSITION = 116;
        private const ushort ADDR_MOVING = 122;
        private const ushort ADDR_PRESENT_POSITION = 132;
        private const ushort ADDR_PRESENT_VOLTAGE = 144;

        /// <summary>
        /// Instruction codes go into byte 7 of every outgoing packet built by BuildProtocol2Packet.
        /// </summary>
        private const byte INST_PING = 1;
        private const byte INST_READ = 2;
        private const byte INST_WRITE = 3;
        private const byte INST_REBOOT = 8;
        private const byte INST_SYNC_READ = 130;
        private const byte INST_SYNC_WRITE = 131;
        /// <summary>
        /// Sync read and sync write go to this ID and carry the individual servo IDs inside their
        /// parameters.
        /// </summary>
        private const byte BROADCAST_ID = 254;

        /// <summary>
        /// Bus IDs for axes 0–5; every per-axis array in this class uses the same index, so axis i
        /// talks to ServoIds[i].
        /// </summary>
        public byte[] ServoIds { get; } = new byte[] { 1, 2, 3, 4, 5, 6 };
        /// <summary>
        /// Set from ping replies during connect; offline axes are skipped by the bus reads and
        /// writes, while queued motion still updates their reported positions in software.
        /// </summary>
        public bool[] AxisOnline { get; } = new bool[6];
        /// <summary>
        /// Model numbers from ping replies, 0 when the axis did not answer;
        /// MotorSupportsCurrentLimit checks these.
        /// </summary>
        public ushort[] ModelNumbers { get; } = new ushort[6];
        /// <summary>
        /// Encoder pulses per motor turn as loaded from the file; together with GearRatio it gives
        /// PulsesPerDegree.
        /// </summary>
        public double[] PPR { get; } = new double[] { 4096.0, 4096.0, 4096.0, 4096.0, 4096.0, 4096.0 };
        public double[] GearRatio { get; } = new double[] { 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 };
        /// <summary>
        /// PPR × GearRatio / 360; the default 4096/360 ≈ 11.378 means 90° is about 1024 pulses.
        /// </summary>
        public double[] PulsesPerDegree { get; } = new double[] { 4096.0 / 360.0, 4096.0 / 360.0, 4096.0 / 360.0,
                                                                  4096.0 / 360.0, 4096.0 / 360.0, 4096.0 / 360.0 };
        /// <summary>
        /// When set, positive angles map to decreasing pulses in AngleToPulse, PulseToAngle,
        /// StartJogVelocity and SetZeroAllAxes.
        /// </summary>
        public bool[] InvertDirection { get; } = new bool[6];

        // ขีดจำกัดความปลอดภัยและค่า PID พารามิเตอร์ปรับแต่งโหมดทอร์คแบบ Real-time ต่อแกน
        public bool[] HasCurrentLimit { get; } = new bool[] { false, false, false, true, true, true };
        /// <summary>
        /// PWM limit per axis, clamped to 0–885 on load and written both to the PWM limit and the
        /// goal PWM register.
        /// </summary>
        public ushort[] PwmLimit { get; } = new ushort[] { 885, 885, 885, 885, 885, 885 };
        /// <summary>
        /// Used only where HasCurrentLimit is set and the model is not 1060; LoadSavedConfig clamps
        /// it to 1750 and forces 0 when the flag is off.
        /// </summary>
        public ushort[] CurrentLimit { get; } = new ushort[] { 0, 0, 0, 1750, 1750, 1750 };
        /// <summary>
        /// Position gains are clamped to 0–16383 on load and written every time the configuration
        /// is applied, D first, then I, then P.
        /// </summary>
        public ushort[] PosPGain { get; } = new ushort[] { 850, 900, 900, 1100, 950, 900 };
        public ushort[] PosIGain { get; } = new ushort[] { 0, 30, 30, 20, 20, 0 };
        public ushort[] PosDGain { get; } = new ushort[] { 120, 150, 150, 130, 140, 120 };
        /// <summary>
        /// Profile acceleration and velocity are clamped to 0–32767 on load and always rewritten
        /// when configuration is applied.
        /// </summary>
        public uint[] ProfileAccelCfg { get; } = new uint[] { 40, 40, 45, 60, 60, 60 };
        public uint[] ProfileVelCfg { get; } = new uint[] { 150, 150, 160, 200, 200, 200 };

        /// <summary>
        /// Commanded, interpolated position the loop last produced, or the latest target for
        /// offline axes; ReadPositionsDeg reports these rather than encoder readings.
        /// </summary>
        public int[] CurPosPulses { get; } = new int[] { 2048, 2048, 2048, 2048, 2048, 2048 };
        /// <summary>
        /// Position last read from each servo, updated by SyncReadPresentPositions and by the
        /// startup read when configuration is applied.
        /// </summary>
        public int[] EncPosPulses { get; } = new int[] { 2048, 2048, 2048, 2048, 2048, 2048 };
        /// <summary>
        /// Last status-packet error byte per axis.
        /// </summary>
        public int[] AxisError { get; } = new int[6];
        /// <summary>
        /// Rebuilt from torque state or sync-read results: a fixed bit pattern, plus 0x0008 when
        /// the error byte is nonzero and 0x0400 when within 20 pulses of the goal.
        /// </summary>
        public ushort[] StatusWord { get; } = new ushort[6];
        /// <summary>
        /// Volts from the raw register times 0.1, refreshed only when configuration is applied.
        /// </summary>
        public double[] PresentVoltage { get; } = new double[6];

        /// <summary>
        /// Raw pulse count that reads as 0° on each axis; loaded from HomeOffset_n and rewritten by
        /// SetZeroAllAxes.
        /// </summary>
        private readonly int[] _zeroOffsetPulses = new int[] { 2048, 2048, 2048, 2048, 2048, 2048 };
        /// <summary>
        /// Replaced on each connect and set to null on disconnect or on a connect that finds no
        /// servo; accesses go through _portLock.
        /// </summary>
        private SerialPort _serialPort;
        /// <summary>
        /// Serializes each request/response exchange so one caller never reads another caller's
        /// reply.
        /// </summary>
        private readonly object _portLock = new object();
        /// <summary>
        /// Guards the queue, interpolation state, jog state and goal arrays shared between caller
        /// threads and the loop thread.
        /// </summary>
        private readonly object _cmdLock = new object();
        private Thread _cyclicThread;
        /// <summary>
        /// Cleared by Disconnect; the loop tests it every tick and during its spin wait.
        /// </summary>
        private volatile bool _isRunningCyclic = false;

        /// <summary>
        /// Integer goal per axis produced by the loop; SyncWriteGoalPositionsIfChanged sends these.
        /// </summary>
        private readonly int[] _goalPosPulses = new int[] { 2048, 2048, 2048, 2048, 2048, 2048 };
        /// <summary>
        /// Goals last put on the bus; int.MinValue never equals a real goal here, so resetting to
        /// it forces the next sync-write.
        /// </summary>
        private readonly int[] _lastSentPulses = new int[] { int.MinValue, int.MinValue, int.MinValue,
                                                             int.MinValue, int.MinValue, int.MinValue };

        // ==========================================================
        // MOTION BUFFER (200 Hz QUEUE)
        // ==========================================================
        private struct MotionSegment
        {
            /// <summary>
            /// Absolute target in raw pulses for all six axes.
            /// </summary>
            public double[] TargetPulses;
            /// <summary>
            /// Degrees per minute for the axis with the largest move; StartNextQueuedSegmentLocked
            /// derives the segment duration from it.
            /// </summary>
            public double FeedRatePerMin;
            public bool IsRapid;
        }

        /// <summary>
        /// FIFO of segments that have not started; the running segment lives in the interpolation
        /// fields instead.
        /// </summary>
        private readonly Queue<MotionSegment> _motionQueue = new Queue<MotionSegment>(MaxQueueSize);
        /// <summary>
        /// Where the last queued segment ends; enqueues measure distance from here rather than from
        /// the current position, so back-to-back enqueues chain from each other.
        /// </summary>
        private readonly double[] _queueTailPulses = new double[] { 2048.0, 2048.0, 2048.0, 2048.0, 2048.0, 2048.0 };
        /// <summary>
        /// Start, current and target of the running segment in fractional pulses; the current value
        /// is also the base for jogs and for new segments.
        /// </summary>
        private readonly double[] _interpStartPulses = new double[] { 2048.0, 2048.0, 2048.0, 2048.0, 2048.0, 2048.0 };
        private readonly double[] _interpCurPulses = new double[] { 2048.0, 2048.0, 2048.0, 2048.0, 2048.0, 2048.0 };
        private readonly double[] _interpTargetPulses = new double[] { 2048.0, 2048.0, 2048.0, 2048.0, 2048.0, 2048.0 };

        /// <summary>
        /// Duration and elapsed time of the running segment in ms; elapsed advances by each tick's
        /// dt.
        /// </summary>
        private double _interpDurationMs = 0.0;
        private double _interpElapsedMs = 0.0;
        /// <summary>
        /// Chosen per segment: quintic easing for an isolated long move, a straight linear blend
        /// otherwise.
        /// </summary>
        private bool _useSCurveForMove = false;
        /// <summary>
        /// True while a segment runs; QueuedMoveCount counts it as one move.
        /// </summary>
        private volatile bool _isInterpolating = false;

        /// <summary>
        /// Per-axis jog flag and signed speed in pulses per second; the loop integrates these only
        /// while no segment is running.
        /// </summary>
        private readonly bool[] _jogVelActive = new bool[6];
        private readonly double[] _jogPulsesPerSec = new double[6];
        /// <summary>
        /// Restarted on every tick with motion and on stop; its elapsed time decides chaining
        /// (under 120 ms), S-curve eligibility and when idle position reads start (150 ms) and are
        /// adopted (250 ms).
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _idleSw = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// Set by StopJogVelocity and EmergencyStop and consumed by the loop on its next tick.
        /// </summary>
        private volatile bool _stopImmediatePending = false;

        public string ConnectedComPort { get; private set; } = "";
        /// <summary>
        /// Defaults to 1 000 000 bps, the same fallback used when no baud is given.
        /// </summary>
        public int ConnectedBaudRate { get; private set; } = 1000000;
        public int ConnectedSlaveCount { get; private set; } = 0;
        /// <summary>
        /// True only when the port is open and a ping found at least one servo.
        /// </summary>
        public bool IsConnected => _serialPort != null && _serialPort.IsOpen && ConnectedSlaveCount > 0;

        public int QueuedMoveCount
        {
            get
            {
                // The running segment counts as one, so a single MoveLinear6Axis reports 1 until
                // it finishes.
                lock (_cmdLock) { return _motionQueue.Count + (_isInterpolating ? 1 : 0); }
            }
        }

        public bool IsMotionQueueFull
        {
            get
            {
                // Full at 48 waiting segments, whether or not a segment is in progress.
                lock (_cmdLock) { return _motionQueue.Count >= MaxQueueSize; }
            }
        }

        /// <summary>
        /// Set by LoadSavedConfig while connected so the loop thread performs the bus writes for
        /// the new values.
        /// </summary>
        private volatile bool _applyConfigPending = false;

        /// <summary>
        /// Configuration file beside the executable, read and written in INI form through
        /// IniHelper.
        /// </summary>
        public static string RobotDatPath => System.IO.Path.Combine(Application.StartupPath, "ParameterRobot.dat");

        public DynamixelController()
        {
            // Values load before any connection so angle conversions already use the saved scale
            // and zero.
            LoadSavedConfig();
        }

        public void LoadSavedConfig()
        {
            // With no file, the field initializers remain as the configuration.
            if (!System.IO.File.Exists(RobotDatPath)) return;
            // Per-axis defaults used when a key is absent; they match the field initializers.
            bool[] defHasCurrent = new bool[] { false, false, false, true, true, true };
            int[] defCurrentLim = new int[] { 0, 0, 0, 1750, 1750, 1750 };
            int[] defPGain = new int[] { 850, 900, 900, 1100, 950, 900 };
            int[] defIGain = new int[] { 0, 30, 30, 20, 20, 0 };
            int[] defDGain = new int[] { 120, 150, 150, 130, 140, 120 };
            int[] defAccel = new int[] { 40, 40, 45, 60, 60, 60 };
            int[] defVel = new int[] { 150, 150, 160, 200, 200, 200 };

            lock (_cmdLock)
            {
                // Keys carry the 1-based axis number, so axis 0 reads PPR_1, GearRatio_1 and so
                // on.
                for (int i = 0; i < 6; i++)
                {
                    int axis = i + 1;
                    double ppr = IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("PPR_{0}", axis), RobotDatPath, 4096.0);
                    double gear = IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("GearRatio_{0}", axis), RobotDatPath, 1.0);
                    double invert = IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("InvertDir_{0}", axis), RobotDatPath, 0.0);
                    double home = IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("HomeOffset_{0}", axis), RobotDatPath, 2048.0);

                    bool hasCur = IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("HasCurrentLimit_{0}", axis), RobotDatPath, defHasCurrent[i] ? 1 : 0) != 0;
                    int pwm = (int)Math.Round(IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("PWMLimit_{0}", axis), RobotDatPath, 885));
                    int cur = (int)Math.Round(IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("CurrentLimit_{0}", axis), RobotDatPath, defCurrentLim[i]));
                    int pg = (int)Math.Round(IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("PosPGain_{0}", axis), RobotDatPath, defPGain[i]));
                    int ig = (int)Math.Round(IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("PosIGain_{0}", axis), RobotDatPath, defIGain[i]));
                    int dg = (int)Math.Round(IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("PosDGain_{0}", axis), RobotDatPath, defDGain[i]));
                    int accel = (int)Math.Round(IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("ProfileAccel_{0}", axis), RobotDatPath, defAccel[i]));
                    int vel = (int)Math.Round(IniHelper.GetDoubleFromIni("DYNAMIXEL", string.Format("ProfileVel_{0}", axis), RobotDatPath, defVel[i]));

                    // Zero or negative scale factors fall back to 4096 and 1.0 so PulsesPerDegree
                    // never becomes zero or flips sign; PPR 4096 with GearRatio 2 gives 8192/360 ≈
                    // 22.76 pulses per degree.
                    if (ppr <= 0.0) ppr = 4096.0;
                    if (gear <= 0.0) gear = 1.0;

                    PPR[i] = ppr;
                    GearRatio[i] = gear;
                    PulsesPerDegree[i] = (ppr * gear) / 360.0;
                    // Any stored value that rounds to nonzero inverts the axis.
                    InvertDirection[i] = ((int)Math.Round(invert) != 0);
                    // Taken as stored: set zero on a multi-turn axis or near a range edge gives an
                    // offset below 0 or above 4095, and the zero must stay where it was set.
                    _zeroOffsetPulses[i] = (int)Math.Round(home);

                    HasCurrentLimit[i] = hasCur;
                    // Out-of-range values are clamped rather than rejected, so a stored PWM of
                    // 1000 becomes 885 and a negative gain becomes 0.
                    PwmLimit[i] = (ushort)Math.Max(0, Math.Min(885, pwm));
                    CurrentLimit[i] = hasCur ? (ushort)Math.Max(0, Math.Min(1750, cur)) : (ushort)0;
                    PosPGain[i] = (ushort)Math.Max(0, Math.Min(16383, pg));
                    PosIGain[i] = (ushort)Math.Max(0, Math.Min(16383, ig));
                    PosDGain[i] = (ushort)Math.Max(0, Math.Min(16383, dg));
                    ProfileAccelCfg[i] = (uint)Math.Max(0, Math.Min(32767, accel));
                    ProfileVelCfg[i] = (uint)Math.Max(0, Math.Min(32767, vel));
                }
            }
            // While connected only the flag is set; the loop thread writes the new values on its
            // next tick.
            if (IsConnected)
            {
                _applyConfigPending = true;
            }
        }

        public static System.Collections.Generic.List<string> GetAvailableComPorts()
        {
            // Port names are sorted case-insensitively; any failure while listing yields an empty
            // list.
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            try
            {
                string[] names = System.IO.Ports.SerialPort.GetPortNames();
                System.Array.Sort<string>(names, StringComparer.OrdinalIgnoreCase);
                list.AddRange(names);
            }
            catch { }
            return list;
        }

        public static string GetModelName(ushort modelNum)
        {
            // Unknown numbers give a generic label carrying the raw value.
            if (modelNum == 1060) return "XL430-W250-T";
            if (modelNum == 1200) return "XL330-M288-T";
            if (modelNum == 1190) return "XL330-M077-T";
            if (modelNum == 1020) return "XM430-W210";
            if (modelNum == 1030) return "XM430-W350";
            return $"DXL(Model:{modelNum})";
        }

        private bool MotorSupportsCurrentLimit(int axisIdx)
        {
            // XL430-W250-T (Model 1060) ไม่รองรับ Current Limit Mode แม้แต่น้อย ใช้ PWM แทน
            if (ModelNumbers[axisIdx] == 1060) return false;
            // Otherwise the configured flag decides; an offline axis has model 0 and so follows
            // the flag.
            return HasCurrentLimit[axisIdx];
        }

        public bool Connect(string preferredComPort = "", int preferredBaudRate = -1)
        {
            // An explicit argument wins over the stored ComPort and BaudRate; with neither, 1 000
            // 000 bps is used.
            string comPort = !string.IsNullOrEmpty(preferredComPort) ? preferredComPort
                           : IniHelper.GetFromIni("DYNAMIXEL", "ComPort", RobotDatPath, "").Trim();
            int baud = preferredBaudRate > 0 ? preferredBaudRate
                     : (int)IniHelper.GetDoubleFromIni("DYNAMIXEL", "BaudRate", RobotDatPath, 1000000);

            // The chosen port is tried first, then every other port at the same baud; the first
            // port where a servo answers wins and no later port is tried.
            if (!string.IsNullOrEmpty(comPort))
            {
                if (ConnectSpecificPort(comPort, baud, out _)) return true;
            }
            foreach (string p in GetAvailableComPorts())
            {
                // Skips the port already tried above.
                if (string.Equals(p, comPort, StringComparison.OrdinalIgnoreCase)) continue;
                if (ConnectSpecificPort(p, baud, out _)) return true;
            }
            return false;
        }

        public bool ConnectSpecificPort(string comPort, int baudRate, out string statusMessage)
        {
            statusMessage = "";
            try
            {
                // Reconnecting first stops the loop and releases the current port, and the file is
                // reloaded so the servos receive the latest values.
                if (IsConnected) Disconnect();
                LoadSavedConfig();

                if (string.IsNullOrWhiteSpace(comPort))
                {
                    statusMessage = "กรุณาเลือกพอร์ต COM ที่ต่อกับชุดควบคุม DYNAMIXEL (UCON-DXL / U2D2)";
                    return false;
                }
                // A nonpositive baud falls back to 1 000 000.
                if (baudRate <= 0) baudRate = 1000000;

                lock (_portLock)
                {
                    // 8N1 with 30 ms timeouts, DTR on and RTS off; pending bytes are then
                    // discarded so the first ping reply is not mixed with old data.
                    _serialPort = new System.IO.Ports.SerialPort(comPort, baudRate, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One)
                    {
                        ReadTimeout = 30,
                        WriteTimeout = 30,
                        DtrEnable = true,
                        RtsEnable = false
                    };
                    _serialPort.Open();
                    _serialPort.DiscardInBuffer();
                    _serialPort.DiscardOutBuffer();
                }

                ConnectedSlaveCount = 0;
                bool anyRebootPerformed = false;
                // Each ID is pinged in turn; a servo that answers is marked online and checked
                // before configuration.
                for (int i = 0; i < 6; i++)
                {
                    byte id = ServoIds[i];
                    if (PingServo(id, out ushort model, out byte fw))
                    {
                        AxisOnline[i] = true;
                        ModelNumbers[i] = model;
                        ConnectedSlaveCount++;

                        byte pktErr = 0;
                        // A temperature limit read below 60 °C is raised to 70 °C with torque off
                        // and the servo rebooted; otherwise a nonzero hardware error register or
                        // the top bit of the status error byte also triggers a reboot.
                        bool readOK = ReadUInt8(id, ADDR_TEMP_LIMIT, out byte tempLimit, out pktErr);
                        byte hwErr = 0;
                        ReadUInt8(id, ADDR_HARDWARE_ERROR, out hwErr, out _);
                        if (readOK && tempLimit < 60)
                        {
                            IMCController.LogDiag($"[DXL ID {id}] กู้คืน TempLimit (Addr 31 = {tempLimit}°C) -> 70°C และ Reboot...");
                            WriteUInt8(id, ADDR_TORQUE_ENABLE, 0);
                            Thread.Sleep(20);
                            WriteUInt8(id, ADDR_TEMP_LIMIT, 70);
                            Thread.Sleep(50);
                            RebootServo(id);
                            anyRebootPerformed = true;
                        }
                        else if ((hwErr != 0) || ((pktErr & 0x80) != 0))
                        {
                            IMCController.LogDiag($"[DXL ID {id}] พบ Hardware Error (0x{hwErr:X2} / PktErr=0x{pktErr:X2}) -> สั่ง Reboot...");
                            RebootServo(id);
                            anyRebootPerformed = true;
                        }

                    }
                    else
                    {
                        // Offline axes are cleared so model numbers and status from an earlier
                        // connection do not linger.
                        AxisOnline[i] = false;
                        ModelNumbers[i] = 0;
                        StatusWord[i] = 0;
                    }
                }

                // With no servo answering the port is closed, IsConnected stays false and Connect
                // moves on to the next port.
                if (ConnectedSlaveCount <= 0)
                {
                    lock (_portLock)
                    {
                        _serialPort.Close();
                        _serialPort = null;
                    }
                    statusMessage = $"เปิดพอร์ต {comPort} (@ {baudRate} bps) แล้ว แต่ไม่พบเซอร์โว DYNAMIXEL (ID 1–6) ตอบกลับ\n" +
                                    "• ตรวจสอบไฟเลี้ยง 12V (XL430) และ 5V (XL330)\n" +
                                    "• ตรวจสอบว่าตั้งค่า Baud Rate ของเซอร์โวเป็น 1000000 bps (1M) แล้ว";
                    return false;
                }

                // A single 500 ms wait covers all rebooted servos before they are configured.
                if (anyRebootPerformed)
                {
                    Thread.Sleep(500);
                }

                var reportBuilder = new System.Text.StringBuilder();
                // Runs before the loop thread exists, so its bus calls have the port to
                // themselves; it also syncs the motion state to the positions it reads.
                ApplyConfigToOnlineMotorsInternal(isInitialStartup: true, reportBuilder);

                ConnectedComPort = comPort;
                ConnectedBaudRate = baudRate;
                // The working port and baud are stored so a later Connect without arguments tries
                // them first.
                IniHelper.WriteToIni("DYNAMIXEL", "ComPort", comPort, RobotDatPath);
                IniHelper.WriteToIni("DYNAMIXEL", "BaudRate", baudRate.ToString(), RobotDatPath);

                // Reset Motion Queue
                lock (_cmdLock)
                {
                    // Queue and jogs from a prior session are dropped, and the queue tail is set
                    // from the interpolated positions the apply step just loaded.
                    _motionQueue.Clear();
                    _isInterpolating = false;
                    _interpDurationMs = 0.0;
                    _interpElapsedMs = 0.0;
                    _stopImmediatePending = false;
                    _applyConfigPending = false;
                    for (int i = 0; i < 6; i++)
                    {
                        _jogVelActive[i] = false;
                        _lastSentPulses[i] = int.MinValue;
                        _queueTailPulses[i] = _interpCurPulses[i];
                    }
                }

                // The idle timer starts fresh, so the first idle reads happen 150 ms after
                // connect.
                _idleSw.Restart();
                _isRunningCyclic = true;
                // Background so it does not keep the process alive; highest priority to hold the 5
                // ms period.
                _cyclicThread = new Thread(CyclicDynamixelLoop)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Highest,
                    Name = "Dynamixel_Buffered_200Hz"
                };
                _cyclicThread.Start();

                statusMessage = $"เชื่อมต่อ DYNAMIXEL สำเร็จ ({comPort} @ {baudRate} bps) พบเซอร์โว {ConnectedSlaveCount}/6 แกน [200 Hz Motion Buffer]\n" +
                                reportBuilder.ToString().TrimEnd();
                IMCController.LogDiag(statusMessage);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception during connect is reported through the message and the call
                // returns false.
                statusMessage = "ไม่สามารถเปิดพอร์ต DYNAMIXEL ได้: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Pushes limits, gains and profiles to each online servo, then enables torque. Values that
        /// need torque off are read first and written only when they differ, so a live update with
        /// unchanged limits keeps torque on throughout. Called on connect with isInitialStartup
        /// true and from the loop with false; reportBuilder may be null.
        /// </summary>
        private void ApplyConfigToOnlineMotorsInternal(bool isInitialStartup, System.Text.StringBuilder reportBuilder)
        {
            for (int i = 0; i < 6; i++)
            {
                byte id = ServoIds[i];
                if (!AxisOnline[i])
                {
                    reportBuilder?.AppendLine($"• แกนที่ {i + 1} (ID={id}): ไม่พบการตอบกลับ");
                    continue;
                }

                // Current values are skipped entirely on axes that cannot use a current limit.
                bool useCurrentLimit = MotorSupportsCurrentLimit(i);
                ushort safePwm = PwmLimit[i];
                ushort safeCurrent = useCurrentLimit ? CurrentLimit[i] : (ushort)0;
                ushort pGain = PosPGain[i];
                ushort iGain = PosIGain[i];
                ushort dGain = PosDGain[i];
                uint accelCfg = ProfileAccelCfg[i];
                uint velCfg = ProfileVelCfg[i];

                // Records whether this call turned torque off, so each axis turns it off at most
                // once and the position resync below runs.
                bool torqueShutdown = false;
                byte errMode;

                // Only on connect are the return delay and operating mode checked; a failed read
                // leaves the servo's value unchanged.
                if (isInitialStartup)
                {
                    // เริ่มใช้งานครั้งแรก: ตรวจสอบและตั้งค่า Return Delay Time + Operating Mode (Return Delay Time = 0)
                    if (ReadUInt8(id, ADDR_RETURN_DELAY_TIME, out byte returnDelay, out errMode) && returnDelay != 0x00)
                    {
                        WriteUInt8(id, ADDR_TORQUE_ENABLE, 0x00);
                        torqueShutdown = true;
                        Thread.Sleep(15);
                        WriteUInt8(id, ADDR_RETURN_DELAY_TIME, 0x00); // Return Delay Time = 0
                        Thread.Sleep(25);
                    }
                    // The mode is written only when it reads back different, reusing the
                    // torque-off from the step above when there was one.
                    if (ReadUInt8(id, ADDR_OPERATING_MODE, out byte opMode, out errMode) && opMode != 0x04)
                    {
                        if (!torqueShutdown)
                        {
                            WriteUInt8(id, ADDR_TORQUE_ENABLE, 0x00);
                            torqueShutdown = true;
                            Thread.Sleep(15);
                        }
                        WriteUInt8(id, ADDR_OPERATING_MODE, 0x04); // Extended Position Control Mode
                        Thread.Sleep(30);
                    }
                }

                // ==========================================================
                // DYNAMIC PARAMETER LOADER: ตรวจสอบค่า PWM / Current Limit / Accel / Vel
                // แบบ Real-time ขณะทอร์คกำลังทำงาน (Zero-downtime adjustment)
                // ==========================================================
                if (ReadUInt16(id, ADDR_PWM_LIMIT, out ushort curPwm, out errMode) && curPwm != safePwm)
                {
                    // Torque goes off once, before the first write that changes a limit.
                    if (!torqueShutdown)
                    {
                        WriteUInt8(id, ADDR_TORQUE_ENABLE, 0x00);
                        torqueShutdown = true;
                        Thread.Sleep(15);
                    }
                    WriteUInt16(id, ADDR_PWM_LIMIT, safePwm);
                    Thread.Sleep(30);
                }
                // Same pattern for the current limit, only on axes that use it.
                if (useCurrentLimit && ReadUInt16(id, ADDR_CURRENT_LIMIT, out ushort curCur, out errMode) && curCur != safeCurrent)
                {
                    if (!torqueShutdown)
                    {
                        WriteUInt8(id, ADDR_TORQUE_ENABLE, 0x00);
                        torqueShutdown = true;
                        Thread.Sleep(15);
                    }
                    WriteUInt16(id, ADDR_CURRENT_LIMIT, safeCurrent);
                    Thread.Sleep(30);
                }

                // เขียน Accel/Vel เสมอเมื่อเปิดโปรแกรม (เพื่อให้เหมาะสมกับ 12V หรือ 5V)
                WriteUInt32(id, ADDR_PROFILE_ACCEL, accelCfg);
                WriteUInt32(id, ADDR_PROFILE_VELOCITY, velCfg);

                // อัปเดต PID Gain แบบ Real-time
                WriteUInt16(id, ADDR_POS_D_GAIN, dGain);
                WriteUInt16(id, ADDR_POS_I_GAIN, iGain);
                WriteUInt16(id, ADDR_POS_P_GAIN, pGain);

                // After torque was off, or on connect, the present position becomes start, goal
                // and queue tail, so enabling torque holds the servo where it is instead of
                // driving it to an older goal; a failed read keeps the previous state.
                if (isInitialStartup || torqueShutdown)
                {
                    if (ReadInt32(id, ADDR_PRESENT_POSITION, out int act))
                    {
                        // A live update runs on the loop thread while the UI may queue a move, so
                        // the motion state is written under the command lock.
                        lock (_cmdLock)
                        {
                            EncPosPulses[i] = act;
                            CurPosPulses[i] = act;
                            _goalPosPulses[i] = act;
                            _interpStartPulses[i] = act;
                            _interpCurPulses[i] = act;
                            _interpTargetPulses[i] = act;
                            _queueTailPulses[i] = act;
                        }
                    }
                }

                // 🟢 Figure 121A FULL EXACT STARTUP SEQUENCE:
                // 1. LED ON (Addr 65 = 1) และ Torque ON (Addr 64 = 1)
                // 2. หน่วงเวลา 8ms ตามแผนภาพ (รอ Servo Stabilize)
                WriteUInt8(id, ADDR_LED, 0x01); // LED Indicator ON (สถานะพร้อมทำงาน)
                WriteUInt8(id, ADDR_TORQUE_ENABLE, 0x01); // Torque ON
                Thread.Sleep(8); // หน่วงเวลา 8ms ตามมาตรฐาน Figure 121A flowchart
                // With torque on, the goal PWM and goal current are set to the same values as the
                // limits.
                WriteUInt16(id, ADDR_GOAL_PWM, safePwm);
                if (useCurrentLimit)
                {
                    WriteUInt16(id, ADDR_GOAL_CURRENT, safeCurrent);
                }

                // Read-backs only feed the report and status fields; their results are not
                // checked, so a failed read shows zeros.
                ReadUInt8(id, ADDR_TORQUE_ENABLE, out byte tState, out byte tErr);
                ReadUInt16(id, ADDR_PRESENT_VOLTAGE, out ushort volt, out errMode);
                ReadUInt16(id, ADDR_PWM_LIMIT, out ushort pwm, out errMode);
                ReadUInt16(id, ADDR_POS_P_GAIN, out ushort pGainNow, out errMode);
                ushort curLimNow = 0;
                if (useCurrentLimit) ReadUInt16(id, ADDR_CURRENT_LIMIT, out curLimNow, out errMode);

                // The raw value is in tenths of a volt: 120 reads as 12.0 V.
                PresentVoltage[i] = volt * 0.1;
                AxisError[i] = tErr;
                // A fixed pattern when torque reads 1, combined with the error flag.
                StatusWord[i] = (ushort)((tState == 1 ? 0x0637 : 0) | (tErr != 0 ? 0x0008 : 0));

                double angleDeg = PulseToAngle(i, EncPosPulses[i]);
                string curInfo = useCurrentLimit ? $" | Cur={curLimNow}mA" : "";
                string torqueInfo = (tState == 1) ? "Torque ON" : $"Torque OFF(Err=0x{tErr:X2})";

                reportBuilder?.AppendLine($"• แกน {i + 1} (ID={id}, {GetModelName(ModelNumbers[i])}): {torqueInfo} | {PresentVoltage[i]:F1}V | Pos={EncPosPulses[i]} ({angleDeg:F2}°) | PWM={pwm}{curInfo} | PID={pGainNow}/{iGain}/{dGain} | Acc/Vel={accelCfg}/{velCfg}");
            }
        }

        public void Disconnect()
        {
            // Join waits up to 350 ms for the current tick to end before this thread uses the
            // port.
            _isRunningCyclic = false;
            if (_cyclicThread != null && _cyclicThread.IsAlive)
            {
                _cyclicThread.Join(350);
            }

            if (_serialPort != null)
            {
                try
                {
                    if (_serialPort.IsOpen)
                    {
                        // LED and torque go off for each online axis before the port closes;
                        // exceptions are swallowed, and the port reference and slave count are
                        // still cleared so IsConnected becomes false.
                        for (int i = 0; i < 6; i++)
                        {
                            if (AxisOnline[i])
                            {
                                WriteUInt8(ServoIds[i], ADDR_LED, 0x00); // ดับ LED แบบ Bit-level precision
                                WriteUInt8(ServoIds[i], ADDR_TORQUE_ENABLE, 0x00); // ปิดทอร์ค
                            }
                        }
                        _serialPort.Close();
                    }
                }
                catch { }
                finally
                {
                    _serialPort = null;
                    ConnectedSlaveCount = 0;
                }
            }
        }

        /// <summary>
        /// Runs at 200 Hz (5 ms period) while connected. Each tick handles, in priority order, a
        /// pending configuration update, a pending stop, then motion: advancing the running segment
        /// or the jogs and sync-writing changed goals. When idle, it reads present positions at
        /// most every 120 ms.
        /// </summary>
        private void CyclicDynamixelLoop()
        {
            timeBeginPeriod(1);
            var sw = System.Diagnostics.Stopwatch.StartNew();
            double lastNow = sw.Elapsed.TotalMilliseconds;
            double nextLoopEndMs = lastNow;
            double lastReadMs = 0.0;

            try
            {
                while (_isRunningCyclic && _serialPort != null && _serialPort.IsOpen)
                {
                    double now = sw.Elapsed.TotalMilliseconds;
                    // Time since the last tick, clamped to 0.5–30 ms so a stall such as a long
                    // config update advances motion by at most 30 ms in one step; a 100 ms pause
                    // moves the interpolation by 30 ms, not 100.
                    double dtMs = now - lastNow;
                    if (dtMs < 0.5) dtMs = 0.5;
                    if (dtMs > 30.0) dtMs = 30.0;
                    double dtSec = dtMs / 1000.0;
                    lastNow = now;

                    try
                    {
                        // continue skips the wait at the bottom, so the next tick runs at once;
                        // resetting the deadline to now plus 5 ms keeps the time spent on bus
                        // writes from counting as lag.
                        if (_applyConfigPending)
                        {
                            _applyConfigPending = false;
                            var configLog = new System.Text.StringBuilder();
                            configLog.AppendLine("[DXL LIVE CONFIG UPDATE]");
                            ApplyConfigToOnlineMotorsInternal(isInitialStartup: false, configLog);
                            IMCController.LogDiag(configLog.ToString().TrimEnd());
                            nextLoopEndMs = sw.Elapsed.TotalMilliseconds + 5.0;
                            continue;
                        }

                        // Motion state is cleared first so nothing new is produced, actual
                        // positions are read without holding the command lock, then those
                        // positions become the goal on every axis with a forced resend, so the
                        // servos hold where they stopped.
                        if (_stopImmediatePending)
                        {
                            _stopImmediatePending = false;
                            lock (_cmdLock)
                            {
                                _motionQueue.Clear();
                                _isInterpolating = false;
                                _interpDurationMs = 0.0;
                                _interpElapsedMs = 0.0;
                                for (int i = 0; i < 6; i++) _jogVelActive[i] = false;
                            }
                            SyncReadPresentPositions();
                            lock (_cmdLock)
                            {
                                for (int i = 0; i < 6; i++)
                                {
                                    _interpStartPulses[i] = EncPosPulses[i];
                                    _interpCurPulses[i] = EncPosPulses[i];
                                    _interpTargetPulses[i] = EncPosPulses[i];
                                    _queueTailPulses[i] = EncPosPulses[i];
                                    _goalPosPulses[i] = EncPosPulses[i];
                                    CurPosPulses[i] = EncPosPulses[i];
                                    _lastSentPulses[i] = int.MinValue;
                                }
                            }
                            SyncWriteGoalPositionsIfChanged();
                            _idleSw.Restart();
                            nextLoopEndMs = sw.Elapsed.TotalMilliseconds + 5.0;
                            continue;
                        }

                        bool motionActive = false;

                        lock (_cmdLock)
                        {
                            // 🟢 BUFFERED QUEUE STATE MACHINE
                            if (!_isInterpolating && _motionQueue.Count > 0)
                            {
                                // A segment starting within 120 ms of the last motion counts as
                                // chained, which rules out the S-curve.
                                StartNextQueuedSegmentLocked(isChainedFromPrevious: (_idleSw.ElapsedMilliseconds < 120));
                            }

                            if (_isInterpolating)
                            {
                                motionActive = true;
                                // The tick's time is spent across segments: if the running segment
                                // has 2 ms left of a 5 ms tick, it finishes and the other 3 ms go
                                // into the next one; the counter caps this at 32 passes per tick.
                                double remainToTick = dtMs;

                                int safetyLoopCounter = 0;
                                while (_isInterpolating && remainToTick > 0.0001 && safetyLoopCounter++ < 32)
                                {
                                    double segRemainMs = _interpDurationMs - _interpElapsedMs;
                                    // The segment ends within this tick: positions snap to the
                                    // exact target so rounding never leaves an axis short, then
                                    // the next queued segment starts if there is one.
                                    if (remainToTick >= segRemainMs)
                                    {
                                        remainToTick -= Math.Max(0.0, segRemainMs);
                                        for (int i = 0; i < 6; i++)
                                        {
                                            _interpCurPulses[i] = _interpTargetPulses[i];
                                            int gPulse = (int)Math.Round(_interpCurPulses[i]);
                                            _goalPosPulses[i] = gPulse;
                                            CurPosPulses[i] = gPulse;
                                        }
                                        _isInterpolating = false;

                                        if (_motionQueue.Count > 0)
                                        {
                                            StartNextQueuedSegmentLocked(isChainedFromPrevious: true);
                                        }
                                    }
                                    else
                                    {
                                        _interpElapsedMs += remainToTick;
                                        remainToTick = 0.0;

                                        // u is the elapsed fraction of the segment, clamped to
                                        // 0–1.
                                        double u = Math.Max(0.0, Math.Min(1.0, _interpElapsedMs / _interpDurationMs));
                                        double blend;
                                        // The quintic 10u³−15u⁴+6u⁵ starts and ends with zero
                                        // speed and acceleration; u = 0.5 gives 0.5 and u = 0.25
                                        // gives about 0.104.
                                        if (_useSCurveForMove)
                                        {
                                            double u2 = u * u;
                                            double u3 = u2 * u;
                                            blend = u3 * (u * (u * 6.0 - 15.0) + 10.0); // Quintic S-Curve Joint Motion
                                        }
                                        else
                                        {
                                            blend = u;
                                        }

                                        for (int i = 0; i < 6; i++)
                                        {
                                            _interpCurPulses[i] = _interpStartPulses[i] + (_interpTargetPulses[i] - _interpStartPulses[i]) * blend;
                                            int gPulse = (int)Math.Round(_interpCurPulses[i]);
                                            _goalPosPulses[i] = gPulse;
                                            CurPosPulses[i] = gPulse;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Velocity JOG Active Integration
                                for (int i = 0; i < 6; i++)
                                {
                                    // Each jogging axis adds speed × dt to its fractional
                                    // position; at 600 °/min and 11.378 pulses/° that is about
                                    // 113.8 pulses/s, or 0.57 pulse per 5 ms tick, so the rounded
                                    // goal moves one pulse every couple of ticks. The queue tail
                                    // follows so a move queued afterwards starts from here.
                                    if (_jogVelActive[i])
                                    {
                                        motionActive = true;
                                        _interpCurPulses[i] += _jogPulsesPerSec[i] * dtSec;
                                        int gPulse = (int)Math.Round(_interpCurPulses[i]);
                                        _goalPosPulses[i] = gPulse;
                                        CurPosPulses[i] = gPulse;
                                        _queueTailPulses[i] = _interpCurPulses[i];
                                    }
                                }
                            }
                        }

                        // The idle timer restarts on every tick that produced motion.
                        if (motionActive)
                        {
                            _idleSw.Restart();
                            SyncWriteGoalPositionsIfChanged();
                        }
                        else
                        {
                            // Goals are still sent when idle, which delivers changes from a queue
                            // of only tiny segments applied at once.
                            SyncWriteGoalPositionsIfChanged();
                            // Position reads begin after 150 ms of idle and repeat at most every
                            // 120 ms, leaving the bus free while moving.
                            if (_idleSw.ElapsedMilliseconds >= 150 && (now - lastReadMs) >= 120.0)
                            {
                                lastReadMs = now;
                                SyncReadPresentPositions();
                                // After 250 ms of idle with nothing queued or jogging, the read
                                // positions replace the commanded ones for online axes so later
                                // moves start from where the servo actually is; the goals
                                // themselves are left unchanged.
                                if (_idleSw.ElapsedMilliseconds >= 250)
                                {
                                    lock (_cmdLock)
                                    {
                                        if (!_isInterpolating && _motionQueue.Count == 0 && !IsAnyJogActiveLocked())
                                        {
                                            for (int i = 0; i < 6; i++)
                                            {
                                                if (AxisOnline[i])
                                                {
                                                    CurPosPulses[i] = EncPosPulses[i];
                                                    _interpCurPulses[i] = EncPosPulses[i];
                                                    _queueTailPulses[i] = EncPosPulses[i];
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed bus write or read is logged, and every goal counts as unsent
                        // again, so the next tick sends the goals once more.
                        IMCController.LogDiag("[DXL] " + ex.Message);
                        lock (_cmdLock)
                        {
                            for (int i = 0; i < 6; i++) _lastSentPulses[i] = int.MinValue;
                        }
                    }

                    // The deadline advances 5 ms per tick; more than 25 ms behind, the schedule
                    // resets to now instead of running catch-up ticks, and with 2 ms or more left
                    // the thread sleeps for all but about 1 ms and spins the rest.
                    nextLoopEndMs += 5.0;
                    double waitMs = nextLoopEndMs - sw.Elapsed.TotalMilliseconds;
                    if (waitMs < -25.0)
                    {
                        nextLoopEndMs = sw.Elapsed.TotalMilliseconds;
                    }
                    else if (waitMs >= 2.0)
                    {
                        Thread.Sleep((int)waitMs - 1);
                    }
                    while (_isRunningCyclic && sw.Elapsed.TotalMilliseconds < nextLoopEndMs)
                    {
                        Thread.SpinWait(50);
                    }
                }
            }
            finally
            {
                // Restores the timer resolution, also when the loop exits through an exception.
                timeEndPeriod(1);
            }
        }

        /// <summary>
        /// Caller must hold _cmdLock. Dequeues until it finds a segment worth interpolating, sets
        /// it up from the current interpolated position and returns true; returns false once the
        /// queue is empty.
        /// </summary>
        private bool StartNextQueuedSegmentLocked(bool isChainedFromPrevious)
        {
            while (_motionQueue.Count > 0)
            {
                MotionSegment seg = _motionQueue.Dequeue();

                // Duration is set by the axis with the largest move in degrees, so all axes start
                // and end together.
                double maxDegDiff = 0.0;
                for (int i = 0; i < 6; i++)
                {
                    double ppd = PulsesPerDegree[i];
                    // Guards the division when PulsesPerDegree is near zero.
                    if (Math.Abs(ppd) < 1e-6) ppd = (4096.0 * 1.0) / 360.0;

                    double diff = Math.Abs(seg.TargetPulses[i] - _interpCurPulses[i]) / ppd;
                    if (diff > maxDegDiff) maxDegDiff = diff;

                    // Offline axes take the target at once so their reported positions still
                    // follow the program.
                    if (!AxisOnline[i])
                    {
                        CurPosPulses[i] = (int)Math.Round(seg.TargetPulses[i]);
                        EncPosPulses[i] = CurPosPulses[i];
                    }
                }

                // Segments under 0.005° on every axis are applied immediately and skipped, so
                // near-duplicate points cost no time.
                if (maxDegDiff < 0.005)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        _interpCurPulses[i] = seg.TargetPulses[i];
                        int gPulse = (int)Math.Round(_interpCurPulses[i]);
                        _goalPosPulses[i] = gPulse;
                        CurPosPulses[i] = gPulse;
                    }
                    continue;
                }

                // A largest move of 30° at 600 °/min is 10 °/s, so the segment lasts 3000 ms;
                // enqueued feeds are at least 15, so the division never hits zero.
                double vReqDegPerSec = seg.FeedRatePerMin / 60.0;
                double segDurationMs = (maxDegDiff / vReqDegPerSec) * 1000.0;

                for (int i = 0; i < 6; i++)
                {
                    _interpStartPulses[i] = _interpCurPulses[i];
                    _interpTargetPulses[i] = seg.TargetPulses[i];
                }

                bool hasMoreChained = _motionQueue.Count > 0;
                // Durations are held to at least 0.5 ms.
                _interpDurationMs = Math.Max(0.5, segDurationMs);
                _interpElapsedMs = 0.0;
                // S-curve only for a lone move started after at least 120 ms idle, with nothing
                // queued behind and longer than 180 ms; chained segments stay linear so speed does
                // not drop to zero between them.
                _useSCurveForMove = (!isChainedFromPrevious && !hasMoreChained && _idleSw.ElapsedMilliseconds >= 120 && _interpDurationMs > 180.0);
                _isInterpolating = true;
                return true;
            }
            return false;
        }

        private bool IsAnyJogActiveLocked()
        {
            for (int i = 0; i < 6; i++)
            {
                if (_jogVelActive[i]) return true;
            }
            return false;
        }

        /// <summary>
        /// Copies online goals under the command lock, then sends one broadcast sync-write outside
        /// it, or nothing when no goal changed; no reply is read for the broadcast.
        /// </summary>
        private void SyncWriteGoalPositionsIfChanged()
        {
            int[] goals = new int[6];
            bool changed = false;
            int online = 0;
            lock (_cmdLock)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (!AxisOnline[i]) continue;
                    online++;
                    goals[i] = _goalPosPulses[i];
                    if (goals[i] != _lastSentPulses[i]) changed = true;
                }
            }
            if (online == 0 || !changed) return;

            // Parameters: address (2 bytes), data length 4 (2 bytes), then for each online servo
            // its ID and a 4-byte little-endian goal; six online axes give 4 + 30 = 34 bytes.
            byte[] parameters = new byte[4 + online * 5];
            parameters[0] = (byte)(ADDR_GOAL_POSITION & 0xFF);
            parameters[1] = (byte)(ADDR_GOAL_POSITION >> 8);
            parameters[2] = 0x04; // Length 4
            parameters[3] = 0x00;

            int offset = 4;
            for (int i = 0; i < 6; i++)
            {
                if (!AxisOnline[i]) continue;
                int p = goals[i];
                // Marked sent before the write; the loop's exception handler resets these if the
                // write throws.
                _lastSentPulses[i] = p;
                parameters[offset++] = ServoIds[i];
                // The full 32-bit int is written, so negative goals go out as two's complement.
                parameters[offset++] = (byte)(p & 0xFF);
                parameters[offset++] = (byte)((p >> 8) & 0xFF);
                parameters[offset++] = (byte)((p >> 16) & 0xFF);
                parameters[offset++] = (byte)((p >> 24) & 0xFF);
            }

            byte[] packet = BuildProtocol2Packet(BROADCAST_ID, INST_SYNC_WRITE, parameters);
            lock (_portLock)
            {
                if (_serialPort == null || !_serialPort.IsOpen) return;
                _serialPort.Write(packet, 0, packet.Length);
            }
        }

        /// <summary>
        /// Sends one sync-read of present position for all online IDs and collects one status
        /// packet per ID for up to 20 ms. Replies update EncPosPulses, AxisError and StatusWord; an
        /// ID that does not answer in time keeps its old values.
        /// </summary>
        private void SyncReadPresentPositions()
        {
            List<byte> ids = new List<byte>(6);
            for (int i = 0; i < 6; i++)
            {
                if (AxisOnline[i]) ids.Add(ServoIds[i]);
            }
            if (ids.Count == 0) return;

            // Parameters: address 132, length 4, then the ID list; each reply carries 4 position
            // bytes.
            byte[] params132 = new byte[4 + ids.Count];
            params132[0] = (byte)(ADDR_PRESENT_POSITION & 0xFF);
            params132[1] = (byte)(ADDR_PRESENT_POSITION >> 8);
            params132[2] = 0x04;
            params132[3] = 0x00;
            for (int k = 0; k < ids.Count; k++)
            {
                params132[4 + k] = ids[k];
            }

            byte[] packet = BuildProtocol2Packet(BROADCAST_ID, INST_SYNC_READ, params132);

            lock (_portLock)
            {
                if (_serialPort == null || !_serialPort.IsOpen) return;
                // Old bytes are dropped so only replies to this request are parsed.
                _serialPort.DiscardInBuffer();
                _serialPort.Write(packet, 0, packet.Length);

                var buf = new System.Collections.Generic.List<byte>(128);
                var arrived = new bool[6];
                int arrivedCount = 0;
                System.Diagnostics.Stopwatch readSw = System.Diagnostics.Stopwatch.StartNew();

                while (arrivedCount < ids.Count && readSw.ElapsedMilliseconds < 20)
                {
                    int avail = _serialPort.BytesToRead;
                    if (avail <= 0)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    byte[] chunk = new byte[avail];
                    int read = _serialPort.Read(chunk, 0, avail);
                    for (int i = 0; i < read; i++) buf.Add(chunk[i]);

                    while (TryExtractNextStatusPacket(buf, out byte id, out byte err, out byte[] prms))
                    {
                        // Replies with fewer than 4 parameter bytes are skipped.
                        if (prms == null || prms.Length < 4) continue;
                        for (int axis = 0; axis < 6; axis++)
                        {
                            if (ServoIds[axis] == id)
                            {
                                int actual = BitConverter.ToInt32(prms, 0);
                                EncPosPulses[axis] = actual;
                                AxisError[axis] = err;
                                // Within 20 pulses of the goal counts as reached.
                                bool targetReached = Math.Abs(_goalPosPulses[axis] - actual) <= 20;
                                StatusWord[axis] = (ushort)(0x0237 | (targetReached ? 0x0400 : 0) | (err != 0 ? 0x0008 : 0));

                                // Duplicate replies from one ID are counted once.
                                if (!arrived[axis])
                                {
                                    arrived[axis] = true;
                                    arrivedCount++;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }

        // ==========================================================
        // KINEMATICS & COMMAND WRAPPERS
        // ==========================================================
        public int AngleToPulse(int axis, double angleDeg)
        {
            // Out-of-range axes map to 2048.
            if (axis < 0 || axis >= 6) return 2048;
            double dir = InvertDirection[axis] ? -1.0 : 1.0;
            // 90° at 11.378 pulses/° with a zero of 2048 gives 2048 + 1024 = 3072, or 2048 − 1024
            // = 1024 when inverted.
            int offset = (int)Math.Round(angleDeg * PulsesPerDegree[axis] * dir);
            return _zeroOffsetPulses[axis] + offset;
        }

        /// <summary>
        /// Inverse of AngleToPulse: (3072 − 2048) / 11.378 ≈ 90°; rounding in AngleToPulse means a
        /// round trip can differ by under one pulse.
        /// </summary>
        public double PulseToAngle(int axis, int rawPulses)
        {
            if (axis < 0 || axis >= 6) return 0.0;
            double ppd = PulsesPerDegree[axis];
            if (Math.Abs(ppd) < 1e-6) ppd = (4096.0 * 1.0) / 360.0;

            double dir = InvertDirection[axis] ? -1.0 : 1.0;
            return ((rawPulses - _zeroOffsetPulses[axis]) * dir) / ppd;
        }

        /// <summary>
        /// Converts a feed rate to a profile velocity clamped to 3–260; 3600 with gear 1 gives
        /// 3600/360 = 10, then 10 × 3.5 / 0.229 ≈ 152.8, rounded to 153, and feeds below 10 are
        /// raised to 10 first.
        /// </summary>
        public uint FeedRateToDxlProfileVel(double feedRatePerMin, int axis = 0)
        {
            double gear = (axis >= 0 && axis < 6) ? GearRatio[axis] : 1.0;
            double degPerSec = (Math.Max(10.0, feedRatePerMin) / 360.0) * gear;
            uint val = (uint)Math.Round((degPerSec * 3.5) / 0.229);
            return Math.Max(3u, Math.Min(260u, val));
        }

        /// <summary>
        /// isMoving is true while a segment runs, segments wait or any jog is active; returns false
        /// with zeros when not connected.
        /// </summary>
        public bool ReadPositionsDeg(out double[] anglesDeg, out bool isMoving)
        {
            anglesDeg = new double[6];
            isMoving = false;
            if (!IsConnected) return false;
            lock (_cmdLock)
            {
                isMoving = (_isInterpolating || _motionQueue.Count > 0 || IsAnyJogActiveLocked());
                for (int i = 0; i < 6; i++)
                {
                    anglesDeg[i] = PulseToAngle(i, CurPosPulses[i]);
                }
            }
            return true;
        }

        /// <summary>
        /// Appends a move without disturbing the running one. Returns false when not connected, the
        /// array is short or the queue is full, and true without queuing when the target is within
        /// 0.25 pulse of the queue tail.
        /// </summary>
        public bool EnqueueLinear6Axis(double[] targetAnglesDeg, double feedRatePerMin, bool isRapid = false)
        {
            if (!IsConnected || targetAnglesDeg == null || targetAnglesDeg.Length < 6) return false;

            // Rapid moves use twice the feed with a floor of 3000 °/min, so 1000 gives 3000 and
            // 2000 gives 4000; normal moves have a floor of 15 °/min.
            double actualFeedDegPerMin = isRapid
                                   ? Math.Max(3000.0, feedRatePerMin * 2.0)
                                   : Math.Max(15.0, feedRatePerMin);

            lock (_cmdLock)
            {
                if (_motionQueue.Count >= MaxQueueSize) return false;

                // Queuing cancels any jog; the jog position is already in the queue tail.
                for (int i = 0; i < 6; i++) _jogVelActive[i] = false;

                double[] segTarget = new double[6];
                double maxDist = 0.0;
                for (int i = 0; i < 6; i++)
                {
                    int p = AngleToPulse(i, targetAnglesDeg[i]);
                    segTarget[i] = p;
                    double d = Math.Abs(p - _queueTailPulses[i]);
                    if (d > maxDist) maxDist = d;
                }
                if (maxDist < 0.25) return true;

                _motionQueue.Enqueue(new MotionSegment
                {
                    TargetPulses = segTarget,
                    FeedRatePerMin = actualFeedDegPerMin,
                    IsRapid = isRapid
                });

                // The next enqueue measures its distance from this target.
                Array.Copy(segTarget, _queueTailPulses, 6);
            }
            return true;
        }

        /// <summary>
        /// The running segment continues. Only the waiting segments are dropped, so the next move
        /// is queued from the running segment's target.
        /// </summary>
        public void ClearMotionQueue()
        {
            lock (_cmdLock)
            {
                _motionQueue.Clear();
                // When nothing is running, the tail falls back to the current interpolated
                // position.
                Array.Copy(_isInterpolating ? _interpTargetPulses : _interpCurPulses, _queueTailPulses, 6);
            }
        }

        /// <summary>
        /// Replaces all motion: the queue is cleared and a new segment starts at once from the
        /// current interpolated position, so a move in progress turns toward the new target instead
        /// of finishing.
        /// </summary>
        public bool MoveLinear6Axis(double[] targetAnglesDeg, double feedRatePerMin, bool isRapid = false)
        {
            if (!IsConnected || targetAnglesDeg == null || targetAnglesDeg.Length < 6) return false;

            double actualFeedDegPerMin = isRapid
                                   ? Math.Max(3000.0, feedRatePerMin * 2.0)
                                   : Math.Max(15.0, feedRatePerMin);

            lock (_cmdLock)
            {
                _motionQueue.Clear();
                // Counts as moving while a segment runs or within 120 ms of the last motion; only
                // a move from rest gets the S-curve.
                bool isCurrentlyMoving = _isInterpolating || _idleSw.ElapsedMilliseconds < 120;

                double maxDegDiff = 0.0;
                double[] segTarget = new double[6];

                for (int i = 0; i < 6; i++)
                {
                    _jogVelActive[i] = false;
                    int p = AngleToPulse(i, targetAnglesDeg[i]);
                    segTarget[i] = p;

                    // Distance is in degrees from the rounded current position, the same unit as
                    // the feed rate.
                    double curAngle = PulseToAngle(i, (int)Math.Round(_interpCurPulses[i]));
                    double diff = Math.Abs(targetAnglesDeg[i] - curAngle);
                    if (diff > maxDegDiff) maxDegDiff = diff;

                    if (!AxisOnline[i])
                    {
                        CurPosPulses[i] = p;
                        EncPosPulses[i] = p;
                    }
                }

                double vReqDegPerSec = actualFeedDegPerMin / 60.0;
                double reqDurationMs = (maxDegDiff / vReqDegPerSec) * 1000.0;

                for (int i = 0; i < 6; i++)
                {
                    _interpStartPulses[i] = _interpCurPulses[i];
                    _interpTargetPulses[i] = segTarget[i];
                    _queueTailPulses[i] = segTarget[i];
                }

                _interpDurationMs = Math.Max(0.5, reqDurationMs);
                _interpElapsedMs = 0.0;
                _useSCurveForMove = (!isCurrentlyMoving && _interpDurationMs > 180.0);
                _isInterpolating = true;
            }
            return true;
        }

        /// <summary>
        /// Starts a continuous jog on one axis and stops the queue, the running segment and jogs on
        /// other axes. direction ≥ 0 jogs positive, InvertDirection flips the pulse sign, and the
        /// feed is raised to at least 5 °/min.
        /// </summary>
        public bool StartJogVelocity(int axisIndex0To5, int direction, double feedRatePerMin)
        {
            if (!IsConnected || axisIndex0To5 < 0 || axisIndex0To5 >= 6) return false;

            double dirSign = (direction >= 0 ? 1.0 : -1.0) * (InvertDirection[axisIndex0To5] ? -1.0 : 1.0);
            double degPerSec = Math.Max(5.0, feedRatePerMin) / 60.0;
            double pulsesPerSec = degPerSec * PulsesPerDegree[axisIndex0To5] * dirSign;

            lock (_cmdLock)
            {
                _motionQueue.Clear();
                // The loop continues from _interpCurPulses, so a segment cut short here leaves the
                // axis where it was interrupted.
                _isInterpolating = false;
                for (int i = 0; i < 6; i++) _jogVelActive[i] = false;
                _jogPulsesPerSec[axisIndex0To5] = pulsesPerSec;
                _jogVelActive[axisIndex0To5] = true;
            }
            return true;
        }

        /// <summary>
        /// Moves one axis to an absolute angle while holding the others at their current
        /// interpolated angles; through MoveLinear6Axis it also replaces any queued or running
        /// move.
        /// </summary>
        public bool MoveSingleAxisAbs(int axisIndex0To5, double targetAngleDeg, double feedRatePerMin)
        {
            if (!IsConnected || axisIndex0To5 < 0 || axisIndex0To5 >= 6) return false;
            double[] target = new double[6];
            lock (_cmdLock)
            {
                for (int i = 0; i < 6; i++)
                {
                    target[i] = PulseToAngle(i, (int)Math.Round(_interpCurPulses[i]));
                }
            }
            target[axisIndex0To5] = targetAngleDeg;
            return MoveLinear6Axis(target, feedRatePerMin, false);
        }

        /// <summary>
        /// The index is only range-checked; the stop applies to every axis, as with EmergencyStop,
        /// and the loop carries it out on its next tick.
        /// </summary>
        public bool StopJogVelocity(int axisIndex0To5)
        {
            if (axisIndex0To5 < 0 || axisIndex0To5 >= 6) return false;
            lock (_cmdLock)
            {
                _motionQueue.Clear();
            }
            _stopImmediatePending = true;
            return true;
        }

        /// <summary>
        /// Drops waiting segments at once; the loop then ends the running segment and jogs and
        /// holds the servos at their read positions, with torque left on.
        /// </summary>
        public void EmergencyStop()
        {
            lock (_cmdLock)
            {
                _motionQueue.Clear();
            }
            _stopImmediatePending = true;
        }

        /// <summary>
        /// Redefines the zero so each axis's current position reads as the given angle (0° when the
        /// array is absent or short), cancels all motion and persists the offsets; a raw 3000 with
        /// 45° at 11.378 pulses/° gives an offset of 512, so the zero becomes 2488 and
        /// PulseToAngle(3000) returns 45°.
        /// </summary>
        public bool SetZeroAllAxes(double[] newAnglesDeg = null)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            // Positions are read first, outside the command lock; offline axes use their commanded
            // position instead.
            SyncReadPresentPositions();

            lock (_cmdLock)
            {
                _motionQueue.Clear();
                _isInterpolating = false;
                for (int i = 0; i < 6; i++)
                {
                    _jogVelActive[i] = false;
                    int rawPulse = AxisOnline[i] ? EncPosPulses[i] : CurPosPulses[i];
                    double targetAngle = (newAnglesDeg != null && i < newAnglesDeg.Length) ? newAnglesDeg[i] : 0.0;
                    double dir = InvertDirection[i] ? -1.0 : 1.0;
                    int offset = (int)Math.Round(targetAngle * PulsesPerDegree[i] * dir);

                    _zeroOffsetPulses[i] = rawPulse - offset;
                    CurPosPulses[i] = rawPulse;
                    _goalPosPulses[i] = rawPulse;
                    _interpStartPulses[i] = rawPulse;
                    _interpCurPulses[i] = rawPulse;
                    _interpTargetPulses[i] = rawPulse;
                    _queueTailPulses[i] = rawPulse;

                    // Written with invariant culture so the stored digits do not depend on the
                    // system locale.
                    IniHelper.WriteToIni("DYNAMIXEL", $"HomeOffset_{i + 1}", _zeroOffsetPulses[i].ToString(inv), RobotDatPath);
                }
            }
            return true;
        }

        // ==========================================================
        // DYNAMIXEL PROTOCOL 2.0 L-ROW PACKET ASSEMBLER & CRC-16 (ROBOTIS SPEC)
        // ==========================================================
        private bool PingServo(byte id, out ushort modelNumber, out byte firmwareVersion)
        {
            modelNumber = 0;
            firmwareVersion = 0;
            byte[] packet = BuildProtocol2Packet(id, INST_PING, null);
            lock (_portLock)
            {
                if (_serialPort == null || !_serialPort.IsOpen) return false;
                _serialPort.DiscardInBuffer();
                _serialPort.Write(packet, 0, packet.Length);
                if (TryReadSingleStatusPacket(id, 30, out byte err, out byte[] prms))
                {
                    if (prms != null && prms.Length >= 3)
                    {
                        modelNumber = BitConverter.ToUInt16(prms, 0);
                        firmwareVersion = prms[2];
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends a reboot without waiting for a reply; after 20 ms any reply bytes are discarded so
        /// the next exchange does not read them.
        /// </summary>
        private void RebootServo(byte id)
        {
            byte[] packet = BuildProtocol2Packet(id, INST_REBOOT, null);
            lock (_portLock)
            {
                if (_serialPort == null || !_serialPort.IsOpen) return;
                _serialPort.DiscardInBuffer();
                _serialPort.Write(packet, 0, packet.Length);
                Thread.Sleep(20);
                _serialPort.DiscardInBuffer();
            }
        }

        /// <summary>
        /// Writes one byte and waits 30 ms for the status reply; success means a reply arrived with
        /// the low 7 bits of its error byte clear.
        /// </summary>
        private bool WriteUInt8(byte id, ushort address, byte value)
        {
            byte[] parameters = new byte[] { (byte)(address & 0xFF), (byte)(address >> 8), value };
            byte[] packet = BuildProtocol2Packet(id, INST_WRITE, parameters);
            lock (_portLock)
            {
                if (_serialPort == null || !_serialPort.IsOpen) return false;
                _serialPort.DiscardInBuffer();
                _serialPort.Write(packet, 0, packet.Length);
                if (TryReadSingleStatusPacket(id, 30, out byte err, out byte[] prms))
                {
                    return (err & 0x7F) == 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Same exchange as WriteUInt8 with the value as two little-endian bytes.
        /// </summary>
        private bool WriteUInt16(byte id, ushort address, ushort value)
        {
            byte[] parameters = new byte[] { (byte)(address & 0xFF), (byte)(address >> 8), (byte)(value & 0xFF), (byte)(value >> 8) };
            byte[] packet = BuildProtocol2Packet(id, INST_WRITE, parameters);
            lock (_portLock)
            {
                if (_serialPort == null || !_serialPort.IsOpen) return false;
                _serialPort.DiscardInBuffer();
                _serialPort.Write(packet, 0, packet.Length);
                if (TryReadSingleStatusPacket(id, 30, out byte err, out byte[] prms))
                {
                    return (err & 0x7F) == 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Four-byte write in BitConverter's byte order, little-endian on Windows.
        /// </summary>
        private bool WriteUInt32(byte id, ushort address, uint value)
        {
            byte[] parameters = new byte[6];
            parameters[0] = (byte)(address & 0xFF);
            parameters[1] = (byte)(address >> 8);
            BitConverter.GetBytes(value).CopyTo(parameters, 2);

            byte[] packet = BuildProtocol2Packet(id, INST_WRITE, parameters);
            lock (_portLock)
            {
                if (_serialPort == null || !_serialPort.IsOpen) return false;
                _serialPort.DiscardInBuffer();
                _serialPort.Write(packet, 0, packet.Length);
                if (TryReadSingleStatusPacket(id, 30, out byte err, out byte[] prms))
                {
                    return (err & 0x7F) == 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads byteLength bytes from a control-table address, waiting 35 ms; fails when no
        /// matching reply arrives or it carries fewer bytes, and errByte still returns the reply's
        /// error byte in that case.
        /// </summary>
        private bool ReadBytes(byte id, ushort address, ushort byteLength, out byte[] data, out byte errByte)
        {
            data = null;
            errByte = 0;
            byte[] parameters = new byte[] { (byte)(address & 0xFF), (byte)(address >> 8), (byte)(byteLength & 0xFF), (byte)(byteLength >> 8) };
            byte[] packet = BuildProtocol2Packet(id, INST_READ, parameters);
            lock (_portLock)
            {
                if (_serialPort == null || !_serialPort.IsOpen) return false;
                _serialPort.DiscardInBuffer();
                _serialPort.Write(packet, 0, packet.Length);
                if (TryReadSingleStatusPacket(id, 35, out errByte, out byte[] prms))
                {
                    if (prms != null && prms.Length >= byteLength)
                    {
                        data = prms;
                        return true;
                    }
                }
            }
            return false;
        }

        private bool ReadUInt8(byte id, ushort address, out byte result, out byte errByte)
        {
            result = 0;
            if (ReadBytes(id, address, 1, out byte[] d, out errByte))
            {
                result = d[0];
                return true;
            }
            return false;
        }

        private bool ReadUInt16(byte id, ushort address, out ushort result, out byte errByte)
        {
            result = 0;
            if (ReadBytes(id, address, 2, out byte[] d, out errByte))
            {
                result = BitConverter.ToUInt16(d, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The status error byte is dropped here.
        /// </summary>
        private bool ReadInt32(byte id, ushort address, out int result)
        {
            result = 0;
            if (ReadBytes(id, address, 4, out byte[] d, out byte err))
            {
                result = BitConverter.ToInt32(d, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assembles a Protocol 2.0 packet: header FF FF FD 00, ID, length (parameters + 3,
        /// little-endian), instruction, parameters, then the CRC of everything before it; a ping
        /// has no parameters, length 3 and 10 bytes total.
        /// </summary>
        private static byte[] BuildProtocol2Packet(byte id, byte instruction, byte[] parameters)
        {
            int paramLen = parameters != null ? parameters.Length : 0;
            ushort length = (ushort)(paramLen + 3);
            byte[] packet = new byte[10 + paramLen];

            packet[0] = 0xFF;
            packet[1] = 0xFF;
            packet[2] = 0xFD;
            packet[3] = 0x00;
            packet[4] = id;
            packet[5] = (byte)(length & 0xFF);
            packet[6] = (byte)((length >> 8) & 0xFF);
            packet[7] = instruction;
            if (paramLen > 0)
            {
                Buffer.BlockCopy(parameters, 0, packet, 8, paramLen);
            }

            ushort crc = ComputeProtocol2Crc16(packet, 8 + paramLen);
            packet[8 + paramLen] = (byte)(crc & 0xFF);
            packet[9 + paramLen] = (byte)(crc >> 8);

            return packet;
        }

        /// <summary>
        /// Caller must hold _portLock with the port open. Reads until a status packet from
        /// expectedId arrives or the timeout passes; packets from other IDs are dropped, and any
        /// exception returns false.
        /// </summary>
        private bool TryReadSingleStatusPacket(byte expectedId, int timeoutMs, out byte errorByte, out byte[] parameters)
        {
            errorByte = 0;
            parameters = null;

            try
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                var buf = new System.Collections.Generic.List<byte>(64);

                while (sw.ElapsedMilliseconds < timeoutMs)
                {
                    if (_serialPort.BytesToRead > 0)
                    {
                        int avail = _serialPort.BytesToRead;
                        byte[] chunk = new byte[avail];
                        int read = _serialPort.Read(chunk, 0, avail);
                        for (int i = 0; i < read; i++) buf.Add(chunk[i]);

                        while (TryExtractNextStatusPacket(buf, out byte id, out byte err, out byte[] prms))
                        {
                            if (id == expectedId)
                            {
                                errorByte = err;
                                parameters = prms;
                                return true;
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Finds one complete, valid status packet at the front of buf, removing junk bytes ahead
        /// of it and the packet itself. Returns false when only a partial packet remains, leaving
        /// it for more data.
        /// </summary>
        private static bool TryExtractNextStatusPacket(List<byte> buf, out byte id, out byte errorByte, out byte[] parameters)
        {
            id = 0;
            errorByte = 0;
            parameters = null;

            // 11 bytes is the shortest status packet: header 4, ID, length 2, instruction, error,
            // CRC 2.
            while (buf.Count >= 11)
            {
                // Bytes are dropped one at a time until a header lines up.
                if (buf[0] != 0xFF || buf[1] != 0xFF || buf[2] != 0xFD || buf[3] != 0x00)
                {
                    buf.RemoveAt(0);
                    continue;
                }

                ushort len = (ushort)(buf[5] | (buf[6] << 8));
                // Lengths outside 4–64 are treated as a false header and skipped by one byte.
                if (len < 4 || len > 64)
                {
                    buf.RemoveAt(0);
                    continue;
                }

                // Length counts instruction, error, parameters and CRC, so a 4-byte read reply has
                // length 8 and 15 bytes total.
                int totalLen = 7 + len;
                if (buf.Count < totalLen)
                {
                    return false;
                }

                byte[] packet = buf.GetRange(0, totalLen).ToArray();
                ushort recvCrc = (ushort)(packet[totalLen - 2] | (packet[totalLen - 1] << 8));
                ushort calcCrc = ComputeProtocol2Crc16(packet, totalLen - 2);

                // A bad CRC or an instruction byte other than 0x55 drops only the first byte, so a
                // real packet starting inside this span can still be found.
                if (recvCrc == calcCrc && packet[7] == 0x55)
                {
                    buf.RemoveRange(0, totalLen);
                    id = packet[4];
                    errorByte = packet[8];
                    int pLen = len - 4;
                    if (pLen > 0)
                    {
                        parameters = new byte[pLen];
                        Buffer.BlockCopy(packet, 9, parameters, 0, pLen);
                    }
                    else
                    {
                        parameters = new byte[0];
                    }
                    return true;
                }
                else
                {
                    buf.RemoveAt(0);
                }
            }
            return false;
        }

        /// <summary>
        /// CRC-16 with polynomial 0x8005, initial value 0, processed bit by bit most significant
        /// first, no final XOR, over the first length bytes.
        /// </summary>
        private static ushort ComputeProtocol2Crc16(byte[] data, int length)
        {
            ushort crc_accum = 0;
            for (int j = 0; j < length; j++)
            {
                crc_accum ^= (ushort)(data[j] << 8);
                for (int i = 0; i < 8; i++)
                {
                    if ((crc_accum & 0x8000) != 0)
                        crc_accum = (ushort)((crc_accum << 1) ^ 0x8005);
                    else
                        crc_accum <<= 1;
                }
            }
            return crc_accum;
        }
    }
}
