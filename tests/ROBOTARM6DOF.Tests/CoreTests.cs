/*
 * Checks the core helpers without any window. Each kinematics model turns joint angles into a pose
 * and back, and refuses an unreachable point. IniHelper reads and edits a temporary INI file. The
 * CSV editor reads header-only and quoted files and writes them back. The licence manager refuses
 * a made-up key. Each test makes and deletes its own temporary files.
 */
using System;
using System.IO;
using System.Linq;
using ROBOTARM6DOF;
using Xunit;

namespace ROBOTARM6DOF.Tests
{
    public class CoreTests
    {
        [Fact]
        public void SixAxisPoseComesBackThroughInverseThenForward()
        {
            var kin = new Kinematics6DOF(450, 150, 570, 653.07, 11.48, 450);
            // The pose from forward kinematics goes into the inverse, and the joints it returns go
            // forward again; comparing the two poses rather than the joints lets a different joint
            // solution for the same pose pass.
            Assert.True(kin.CalculateFK(new double[] { 10, 20, -10, 5, 30, 15 }, out double x, out double y, out double z, out double a, out double b, out double c));
            Assert.True(kin.CalculateIK(x, y, z, a, b, c, null, out double[] joints));
            Assert.True(kin.CalculateFK(joints, out double x2, out double y2, out double z2, out _, out _, out _));
            // The third argument is the number of decimal places both values are rounded to before
            // comparing, so positions must agree to 0.001.
            Assert.Equal(x, x2, 3);
            Assert.Equal(y, y2, 3);
            Assert.Equal(z, z2, 3);
            // A point far beyond the arm's reach has no solution.
            Assert.False(kin.CalculateIK(5000, 0, 500, a, b, c, null, out _));
        }

        [Fact]
        public void ScaraPoseComesBackThroughInverseThenForward()
        {
            var kin = new KinematicsSCARA();
            kin.ConfigureFromRobot(3, 0, 0, 425, 375, 193.6);
            // Only x, y, z and the c angle go back into the SCARA inverse.
            Assert.True(kin.CalculateFK(new double[] { 30, 45, 50, 10, 0, 0 }, out double x, out double y, out double z, out _, out _, out double c));
            Assert.True(kin.CalculateIK(x, y, z, c, out double[] joints));
            Assert.True(kin.CalculateFK(joints, out double x2, out double y2, out double z2, out _, out _, out _));
            Assert.Equal(x, x2, 3);
            Assert.Equal(y, y2, 3);
            Assert.Equal(z, z2, 3);
            Assert.False(kin.CalculateIK(900, 0, z, c, out _));
        }

        [Fact]
        public void IniHelperReadsWritesAndUpdatesInPlace()
        {
            string path = Path.GetTempFileName();
            // Section and key case differ from the lookups below, spaces surround one '=', a blank
            // line ends the Robot section and one value is quoted.
            File.WriteAllText(path, "; comment\n[Robot]\nNom = Arm\nType=2\n\n[Other]\nKey=\"quoted\"\n");
            Assert.Equal("Arm", IniHelper.GetFromIni("robot", "NOM", path, "x"));
            Assert.Equal("quoted", IniHelper.GetFromIni("Other", "Key", path, "x"));
            Assert.Equal(7.5, IniHelper.GetDoubleFromIni("Robot", "Missing", path, 7.5));
            Assert.Equal(2.0, IniHelper.GetDoubleFromIni("Robot", "Type", path, 0));

            IniHelper.WriteToIni("Robot", "type", "1", path);
            IniHelper.WriteToIni("Robot", "PositionLineaire", "3", path);
            IniHelper.SaveToIni("New", "Z_Min", "12.5", path);
            string[] lines = File.ReadAllLines(path);
            Assert.Equal("type=1", lines[3]);
            Assert.Equal("PositionLineaire=3", lines[4]);
            Assert.Contains("; comment", lines);
            Assert.Equal("quoted", IniHelper.GetFromIni("Other", "Key", path, "x"));
            Assert.Equal(12.5, IniHelper.GetDoubleFromIni("New", "Z_Min", path, 0));
            File.Delete(path);
            // With the file gone the default comes back.
            Assert.Equal("d", IniHelper.GetFromIni("Robot", "Nom", path, "d"));
        }

        [Fact]
        public void CsvEditorReadsHeaderOnlyAndQuotedFilesAndWritesThemBack()
        {
            var csv = new CSVEditor.CSVEditorFunctions.CSVEditor();
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "Ln,CMDinput,GO_Ln,NC_FILE\r\n");
            csv.ReadFile(path);
            // A file with only a header gives its four columns and no rows.
            Assert.Equal(new[] { "Ln", "CMDinput", "GO_Ln", "NC_FILE" }, csv.CSVDT.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(0, csv.CSVDT.Rows.Count);

            File.WriteAllText(path, "\"Ln\",\"CMD\",\"X\"\r\n\"1\",\"G1, fast\",\"10.5\"\r\n");
            csv.ReadFile(path);
            Assert.Equal("G1, fast", csv.CSVDT.Rows[0]["CMD"]);
            csv.CSVDT.Rows[0]["X"] = "20";
            // With false, the header goes back to the file just read without quotes; with true,
            // every field written to another path is quoted, and the edited X value survives the
            // round trip.
            csv.WriteFile(false);
            Assert.Equal("Ln,CMD,X", File.ReadAllLines(path)[0]);
            string other = path + ".csv";
            csv.WriteFile(other, true);
            csv.ReadFile(other);
            Assert.Equal("20", csv.CSVDT.Rows[0]["X"]);
            Assert.Equal("\"1\",\"G1, fast\",\"20\"", File.ReadAllLines(other)[1]);
            File.Delete(path);
            File.Delete(other);
        }

        [Fact]
        public void LicenceIsNotGrantedAndAMadeUpKeyIsRefused()
        {
            Assert.False(LicenseManager.IsLicensed());
            Assert.False(LicenseManager.ActivateLicense("ABCD-1234-EF56-7890"));
            Assert.False(LicenseManager.IsLicensed());
        }
    }
}
