using ROBOTARM6DOF;
using Xunit;

namespace ROBOTARM6DOF.Tests
{
    public class KinematicsTests
    {
        [Fact]
        public void SixAxisPoseComesBackThroughInverseThenForward()
        {
            var kin = new Kinematics6DOF(450, 150, 570, 653.07, 11.48, 450);
            Assert.True(kin.CalculateFK(new double[] { 10, 20, -10, 5, 30, 15 }, out double x, out double y, out double z, out double a, out double b, out double c));
            Assert.True(kin.CalculateIK(x, y, z, a, b, c, null, out double[] joints));
            Assert.True(kin.CalculateFK(joints, out double x2, out double y2, out double z2, out _, out _, out _));
            Assert.Equal(x, x2, 3);
            Assert.Equal(y, y2, 3);
            Assert.Equal(z, z2, 3);
        }
    }
}
