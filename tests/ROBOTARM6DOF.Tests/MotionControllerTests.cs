using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using Devices;
using Xunit;

namespace ROBOTARM6DOF.Tests
{
    /// <summary>
    /// IMCController in DYNAMIXEL mode against the servo stand-in on a pseudo-terminal, and in
    /// EtherCAT mode through the IMC3xx2E card stand-in. Each test writes the keys it needs into
    /// ParameterRobot.dat beside the test host and puts the file back afterwards.
    /// </summary>
    public class MotionControllerTests : IDisposable
    {
        private static readonly string DatPath = Path.Combine(Application.StartupPath, "ParameterRobot.dat");
        /// <summary>
        /// Read when the instance is built, before the test writes anything; null means no file
        /// existed, and Dispose then deletes the one the test made.
        /// </summary>
        private readonly byte[] _savedDat = File.Exists(DatPath) ? File.ReadAllBytes(DatPath) : null;
        private PtyLink _link;
        private IMCController _ctrl;

        public void Dispose()
        {
            // Both are null-checked: EtherCAT tests never open a link, and a test may fail before
            // it connects.
            _ctrl?.Disconnect();
            _link?.Dispose();
            if (_savedDat != null) File.WriteAllBytes(DatPath, _savedDat);
            else File.Delete(DatPath);
        }

        private IMCController ConnectDynamixel()
        {
            // PtyLink deletes any file already at this path, starts socat and throws if the link
            // does not appear within about two seconds (100 × 20 ms).
            _link = new PtyLink("/dev/ttyUSB96");
            DynamixelServos servos = new DynamixelServos();
            // Serve blocks until the link closes, so it runs on a background thread that cannot
            // keep the test process alive.
            new Thread(() => servos.Serve(_link)) { IsBackground = true }.Start();
            // The keys must be written before the controller is built, since IsDynamixelMode
            // already reflects ControlType right after construction.
            IniHelper.WriteToIni("Robot", "ControlType", "DYNAMIXEL", DatPath);
            IniHelper.WriteToIni("DYNAMIXEL", "ComPort", _link.PortPath, DatPath);
            IniHelper.WriteToIni("DYNAMIXEL", "BaudRate", "1000000", DatPath);
            _ctrl = new IMCController();
            Assert.True(_ctrl.IsDynamixelMode);
            Assert.True(_ctrl.Connect(-1, -1));
            return _ctrl;
        }

        private IMCController ConnectEtherCat()
        {
            IniHelper.WriteToIni("Robot", "ControlType", "IMC3xx2E", DatPath);
            IniHelper.WriteToIni("IMC3xx2E", "NetCardName", "", DatPath);
            IniHelper.WriteToIni("IMC3xx2E", "NetCardIndex", "0", DatPath);
            IniHelper.WriteToIni("IMC3xx2E", "BoardId", "0", DatPath);
            for (int i = 1; i <= 6; i++)
            {
                // 10000 pulses per turn through a 36:1 gear give 1000 pulses per degree; only axis
                // 2 is inverted, which the EtherCAT tests rely on.
                IniHelper.WriteToIni("IMC3xx2E", "PPR_" + i, "10000", DatPath);
                IniHelper.WriteToIni("IMC3xx2E", "GearRatio_" + i, "36", DatPath);
                IniHelper.WriteToIni("IMC3xx2E", "InvertDir_" + i, i == 2 ? "1" : "0", DatPath);
            }
            _ctrl = new IMCController();
            Assert.False(_ctrl.IsDynamixelMode);
            Assert.True(_ctrl.Connect(-1, -1));
            return _ctrl;
        }

        /// <summary>
        /// Polls every 20 ms for at most 250 rounds, about 5 s, fails if motion is still reported,
        /// and returns the last angles read.
        /// </summary>
        private static double[] WaitIdle(IMCController ctrl)
        {
            double[] deg = null;
            bool moving = true;
            for (int i = 0; i < 250 && moving; i++)
            {
                Thread.Sleep(20);
                Assert.True(ctrl.ReadPositionsDeg(out deg, out moving));
            }
            Assert.False(moving);
            return deg;
        }

        private static void AssertAngles(double[] expected, double[] actual, double tolerance)
        {
            for (int i = 0; i < 6; i++) Assert.InRange(actual[i], expected[i] - tolerance, expected[i] + tolerance);
        }

        [Fact]
        public void DynamixelMoveReachesTargetOnTheServos()
        {
            IMCController ctrl = ConnectDynamixel();
            double[] target = { 10, -20, 30, -5, 15, 45 };
            Assert.True(ctrl.MoveLinear6Axis(target, 3000));
            AssertAngles(target, WaitIdle(ctrl), 0.1);
            // After the idle resync the positions are the servos' present positions.
            Thread.Sleep(600);
            Assert.True(ctrl.ReadPositionsDeg(out double[] deg, out bool moving));
            Assert.False(moving);
            AssertAngles(target, deg, 0.1);

            ctrl.SetSpindleOutput(true, 1200);
            Assert.Equal(1200, ctrl.CurrentSpindleRPM);
            ctrl.SetSpindleOutput(false, 1200);
            Assert.Equal(0, ctrl.CurrentSpindleRPM);
        }

        [Fact]
        public void DynamixelSetZeroRedefinesPositions()
        {
            IMCController ctrl = ConnectDynamixel();
            // J1 at 200° puts its zero below pulse 0.
            double[] pose = { 200, 10, -15, 20, -25, 30 };
            Assert.True(ctrl.SetZeroAllAxes(pose));
            Assert.True(ctrl.ReadPositionsDeg(out double[] deg, out _));
            AssertAngles(pose, deg, 0.1);
            // Still the same pose once the positions are read back from the servos, and once the
            // saved zeros are loaded again.
            Thread.Sleep(600);
            ctrl.LoadSavedPulseConfig();
            Assert.True(ctrl.ReadPositionsDeg(out deg, out _));
            AssertAngles(pose, deg, 0.1);
        }

        [Fact]
        public void DynamixelEmergencyStopStopsAMove()
        {
            IMCController ctrl = ConnectDynamixel();
            Assert.True(ctrl.MoveLinear6Axis(new double[] { 90, 0, 0, 0, 0, 0 }, 600));
            Thread.Sleep(1500);
            ctrl.EmergencyStop();
            double[] stopped = WaitIdle(ctrl);
            // Stopped 1.5 s into a 90° move, J1 has left 0 but is well short of 90; the wide range
            // avoids depending on exact timing.
            Assert.InRange(stopped[0], 0.5, 30);
            Thread.Sleep(400);
            Assert.True(ctrl.ReadPositionsDeg(out double[] later, out _));
            // Still within 0.2° another 400 ms later, so the move stays stopped rather than
            // resuming.
            Assert.InRange(later[0], stopped[0] - 0.2, stopped[0] + 0.2);
        }

        [Fact]
        public void EtherCatQueuedMovesRunInOrderToTheTarget()
        {
            IMCController ctrl = ConnectEtherCat();
            double[] first = { 10, 0, 0, 0, 0, 0 };
            double[] target = { 10, -20, 30, -5, 15, 45 };
            Assert.True(ctrl.EnqueueLinear6Axis(first, 3000));
            Assert.True(ctrl.EnqueueLinear6Axis(target, 3000));
            // Counted right after queuing, before either move has finished.
            Assert.Equal(2, ctrl.QueuedMotionCount);
            Thread.Sleep(300);
            // 10° at 50°/s: the first move is done, the second one runs.
            Assert.Equal(1, ctrl.QueuedMotionCount);
            // 0.001° is one pulse at 1000 pulses per degree, so the end positions must match the
            // targets exactly.
            AssertAngles(target, WaitIdle(ctrl), 0.001);
            // 10000 PPR × 36 / 360 = 1000 pulses per degree; axis 2 is inverted, so -20° is +20000.
            Assert.Equal(20000, ctrl.CurPosPulses[1]);
            Assert.Equal(45000, ctrl.CurPosPulses[5]);
        }

        [Fact]
        public void EtherCatJogRunsUntilStoppedAndZeroRedefinesPositions()
        {
            IMCController ctrl = ConnectEtherCat();
            Assert.True(ctrl.StartJogVelocity(1, 1, 600));
            Thread.Sleep(300);
            Assert.True(ctrl.ReadPositionsDeg(out _, out bool moving));
            Assert.True(moving);
            // The stop must show on the very next read, with no wait.
            Assert.True(ctrl.StopJogVelocity(1));
            Assert.True(ctrl.ReadPositionsDeg(out double[] stopped, out moving));
            Assert.False(moving);
            // 10°/s for about 0.3 s, in the plus direction even though axis 2 is inverted.
            Assert.InRange(stopped[1], 2, 10);
            // Positive degrees on the inverted axis give negative pulses.
            Assert.True(ctrl.CurPosPulses[1] < 0);

            Assert.True(ctrl.SetZeroAllAxes(new double[] { 0, 90, 0, 0, 0, 0 }));
            Assert.True(ctrl.ReadPositionsDeg(out double[] zeroed, out _));
            AssertAngles(new double[] { 0, 90, 0, 0, 0, 0 }, zeroed, 0.001);
        }

        [Fact]
        public void ControlTypeIsReadAgainAndAModeChangeLetsGoOfTheLink()
        {
            IMCController ctrl = ConnectEtherCat();
            // Written in lower case, so the mode switch also shows that ControlType is matched
            // without regard to case.
            IniHelper.WriteToIni("Robot", "ControlType", "dynamixel", DatPath);
            IniHelper.WriteToIni("DYNAMIXEL", "PPR_1", "4096", DatPath);
            ctrl.LoadSavedPulseConfig();
            Assert.True(ctrl.IsDynamixelMode);
            Assert.False(ctrl.IsConnected);
            Assert.Equal(4096, ctrl.PulseResolution[0]);
        }

        [Fact]
        public void NetCardListShowsThisMachinesAdaptersAndWhichAreUp()
        {
            // Every adapter the system lists must appear in the same order, with its name in its
            // entry and the up marker exactly when it is operationally up.
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            var cards = IMCController.GetAvailableNetCards();
            Assert.Equal(nics.Length, cards.Count);
            for (int i = 0; i < nics.Length; i++)
            {
                Assert.Contains(nics[i].Name, cards[i]);
                Assert.Equal(nics[i].OperationalStatus == OperationalStatus.Up, cards[i].Contains("เสียบสาย LAN แล้ว"));
            }
        }
    }
}
