/*
 * Opens the main form once and checks the machine model it loads and the tool position it shows at
 * start; disposing the form must leave LastPosition.ini behind.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace ROBOTARM6DOF.Tests
{
    public class MainWindowTests
    {
        [Fact]
        public void StartLoadsTheModelAndCloseSavesTheLastPosition()
        {
            using (var m = new MainForm())
            {
                Assert.Equal("ROBOTARM6DOF", m.Form.Machine.Name);
                Assert.Equal(6, m.Form.Machine.NB_axe);
                Assert.Equal(570, m.Form.Machine.Element[3].Origine.Z);
                // The shipped geometry puts the tool at X 1240, Z 1150 with every joint at 0.
                Assert.Equal(1240, m.Num("TPos1"), 2);
                Assert.Equal(1150, m.Num("TPos3"), 2);
                Assert.Empty(m.Dialogs);
            }
            // Checked only after the using block ends, because the file is expected once the form
            // has been disposed.
            Assert.True(File.Exists(MainForm.AppFile("LastPosition.ini")));
        }
    }
}
