// Stand-in for the IMC3xx2E EtherCAT motion card and its vendor library (a device this machine
// does not have). It lives in memory: opened on a network adapter index and a board id, it
// reports six drives, switches their servos on and off, moves each axis's command position in
// pulses toward its target over time (linear moves of all axes together, queued in a FIFO;
// single-axis moves; jogs at a rate), stops, sets positions, and holds 16 output bits and a
// spindle output value. Positions are worked out from the clock whenever they are asked for.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IMC3xx2E
{
    public sealed class ImcCard
    {
        public const int DriveCount = 6;
        public const int FifoSize = 48;

        private sealed class Segment
        {
            public double[] Target;
            public double Seconds;
        }

        private readonly object _lock = new object();
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private readonly double[] _pos = new double[DriveCount];
        private readonly bool[] _servoOn = new bool[DriveCount];
        /// <summary>
        /// Per-axis motion outside the FIFO: pulses per second, and the goal a single-axis move
        /// stops at (NaN for a jog, which runs until stopped).
        /// </summary>
        private readonly double[] _rate = new double[DriveCount];
        private readonly double[] _goal = new double[DriveCount];
        private readonly Queue<Segment> _fifo = new Queue<Segment>();
        private Segment _seg;
        private double[] _segFrom;
        private double _segStart;
        private double _lastTime;
        private ushort _outputs;
        private double _spindle;

        public int NicIndex { get; }
        public int BoardId { get; }

        private ImcCard(int nicIndex, int boardId)
        {
            NicIndex = nicIndex;
            BoardId = boardId;
        }

        /// <summary>
        /// Opens the card on the adapter with this index; null for a negative index or a board id
        /// outside 0..15.
        /// </summary>
        public static ImcCard Open(int nicIndex, int boardId)
        {
            if (nicIndex < 0 || boardId < 0 || boardId > 15) return null;
            return new ImcCard(nicIndex, boardId);
        }

        public void Close()
        {
            Stop();
            for (int i = 0; i < DriveCount; i++) SetServo(i, false);
        }

        public void SetServo(int axis, bool on)
        {
            lock (_lock) { _servoOn[axis] = on; }
        }

        public bool IsServoOn(int axis)
        {
            lock (_lock) { return _servoOn[axis]; }
        }

        public int GetPosition(int axis)
        {
            lock (_lock)
            {
                Advance();
                return (int)Math.Round(_pos[axis]);
            }
        }

        /// <summary>
        /// Redefines the axis's command position without moving it; any motion of the axis ends.
        /// </summary>
        public void SetPosition(int axis, int pulses)
        {
            lock (_lock)
            {
                Advance();
                _rate[axis] = 0;
                _pos[axis] = pulses;
            }
        }

        public bool IsMoving
        {
            get
            {
                lock (_lock)
                {
                    Advance();
                    if (_seg != null) return true;
                    foreach (double r in _rate) if (r != 0) return true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Linear moves waiting in the FIFO plus the one running.
        /// </summary>
        public int QueueCount
        {
            get
            {
                lock (_lock)
                {
                    Advance();
                    return _fifo.Count + (_seg != null ? 1 : 0);
                }
            }
        }

        public bool IsQueueFull
        {
            get { lock (_lock) { Advance(); return _fifo.Count >= FifoSize; } }
        }

        /// <summary>
        /// Where the axis will be once the queued linear moves are done: the last one's target,
        /// or the current position when none is queued.
        /// </summary>
        public int QueueTail(int axis)
        {
            lock (_lock)
            {
                Advance();
                Segment last = _seg;
                foreach (Segment s in _fifo) last = s;
                return (int)Math.Round(last != null ? last.Target[axis] : _pos[axis]);
            }
        }

        /// <summary>
        /// Queues a move of all axes together to the target, taking the given time once it
        /// starts; it starts when the moves before it are done. It ends any jog or single-axis
        /// move. False when the FIFO is full or a drive's servo is off.
        /// </summary>
        public bool AddLinear(int[] targetPulses, double seconds)
        {
            lock (_lock)
            {
                Advance();
                if (_fifo.Count >= FifoSize || Array.IndexOf(_servoOn, false) >= 0) return false;
                Array.Clear(_rate, 0, DriveCount);
                Segment s = new Segment { Target = Array.ConvertAll(targetPulses, p => (double)p), Seconds = Math.Max(0.001, seconds) };
                if (_seg == null) StartSegment(s, _lastTime);
                else _fifo.Enqueue(s);
                return true;
            }
        }

        /// <summary>
        /// Moves one axis to the target at a rate in pulses per second.
        /// </summary>
        public bool MoveAxis(int axis, int targetPulses, double pulsesPerSec)
        {
            lock (_lock)
            {
                Advance();
                if (!_servoOn[axis] || _seg != null) return false;
                _goal[axis] = targetPulses;
                _rate[axis] = Math.Abs(pulsesPerSec) * Math.Sign(targetPulses - _pos[axis]);
                return true;
            }
        }

        /// <summary>
        /// Runs one axis at a signed rate in pulses per second until Stop.
        /// </summary>
        public bool Jog(int axis, double pulsesPerSec)
        {
            lock (_lock)
            {
                Advance();
                if (!_servoOn[axis] || _seg != null) return false;
                _goal[axis] = double.NaN;
                _rate[axis] = pulsesPerSec;
                return true;
            }
        }

        /// <summary>
        /// Stops every axis where it is and empties the FIFO.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                Advance();
                _fifo.Clear();
                _seg = null;
                Array.Clear(_rate, 0, DriveCount);
            }
        }

        /// <summary>
        /// Drops the waiting linear moves; the running one goes on to its end.
        /// </summary>
        public void ClearQueue()
        {
            lock (_lock) { _fifo.Clear(); }
        }

        public ushort Outputs
        {
            get { lock (_lock) { return _outputs; } }
        }

        public void SetOutput(int bit, bool on)
        {
            lock (_lock)
            {
                _outputs = (ushort)(on ? _outputs | (1 << bit) : _outputs & ~(1 << bit));
            }
        }

        public double Spindle
        {
            get { lock (_lock) { return _spindle; } }
            set { lock (_lock) { _spindle = value; } }
        }

        private void StartSegment(Segment s, double at)
        {
            _seg = s;
            _segFrom = (double[])_pos.Clone();
            _segStart = at;
        }

        /// <summary>
        /// Brings the positions up to now. A linear move that ended starts the next one from its
        /// end time, so queued moves follow each other without a gap.
        /// </summary>
        private void Advance()
        {
            double now = _clock.Elapsed.TotalSeconds;
            while (_seg != null && _segStart + _seg.Seconds <= now)
            {
                Array.Copy(_seg.Target, _pos, DriveCount);
                double end = _segStart + _seg.Seconds;
                _seg = null;
                if (_fifo.Count > 0) StartSegment(_fifo.Dequeue(), end);
            }
            if (_seg != null)
            {
                double u = (now - _segStart) / _seg.Seconds;
                for (int i = 0; i < DriveCount; i++) _pos[i] = _segFrom[i] + (_seg.Target[i] - _segFrom[i]) * u;
            }
            double dt = now - _lastTime;
            for (int i = 0; i < DriveCount; i++)
            {
                if (_rate[i] == 0) continue;
                double p = _pos[i] + _rate[i] * dt;
                if (!double.IsNaN(_goal[i]) && (p - _goal[i]) * _rate[i] >= 0)
                {
                    p = _goal[i];
                    _rate[i] = 0;
                }
                _pos[i] = p;
            }
            _lastTime = now;
        }
    }
}
