// SKELETON: compile-only placeholder, to be replaced by the real controller.
using System;
using System.Collections.Generic;

namespace ROBOTARM6DOF
{
    public class IMCController
    {
        public bool IsConnected => false;
        public bool IsDynamixelMode => false;
        public bool IsMotionQueueFull => false;
        public int QueuedMotionCount => 0;
        public double CurrentSpindleRPM => 0;
        public int[] CurPosPulses { get; } = new int[6];
        public double[] PulseResolution { get; } = new double[6];
        public double[] MotorGearRatio { get; } = new double[6];
        public int[] MotorInvertDir { get; } = new int[6];
        public int[] PulseZeroOffset { get; } = new int[6];
        public double[] MotorProfileAccel { get; } = new double[6];
        public double[] MotorProfileVel { get; } = new double[6];
        public static void LogDiag(string message) { }
        public static List<string> GetAvailableNetCards() { return new List<string>(); }
        public void OpenDiagnosticWindow() { }
        public void LoadSavedPulseConfig() { }
        public bool Connect(int nicIndex, int boardId) { return false; }
        public bool ConnectSpecificNic(int nicIndex, int boardId, out string message) { message = ""; return false; }
        public void Disconnect() { }
        public bool ReadPositionsDeg(out double[] anglesDeg, out bool isMoving) { anglesDeg = new double[6]; isMoving = false; return false; }
        public bool MoveLinear6Axis(double[] targetAnglesDeg, double feedRatePerMin, bool isRapid = false) { return false; }
        public bool EnqueueLinear6Axis(double[] targetAnglesDeg, double feedRatePerMin, bool isRapid = false) { return false; }
        public void ClearMotionQueue() { }
        public bool StartJogVelocity(int axis, int direction, double feedRatePerMin) { return false; }
        public bool StopJogVelocity(int axis) { return false; }
        public bool MoveSingleAxisAbs(int axis, double targetAngleDeg, double feedRatePerMin) { return false; }
        public double PulseToAngle(int axis, int pulses) { return 0; }
        public void EmergencyStop() { }
        public bool SetZeroAllAxes(double[] newAnglesDeg = null) { return false; }
        public void SetSpindleOutput(bool on, double value) { }
        public void SetGoutBit(int board, int bit, bool state) { }
    }
}
