/*
 * xUnit tests that drive the robot wizard only through its buttons and text boxes, against a grid
 * built with the editor's columns. EditorGrid fills seven rows that all start with Origine_Z
 * "100". OpenAndEditElement3 puts that grid on a shown owner form, opens the wizard through
 * RobotWizardManager.ShowWizard and finds it among the owner's owned forms. It then steps to
 * Element3 and types a new origin. Each test finishes with Finish or Cancel and checks the grid
 * and the callback.
 */
using System.Linq;
using System.Windows.Forms;
using ROBOTARM6DOF;
using Xunit;

namespace ROBOTARM6DOF.Tests
{
    public class WizardTests
    {
        // The robot parameter editor's grid columns and its seven Element rows.
        private static DataGridView EditorGrid()
        {
            // With AllowUserToAddRows off there is no new-row placeholder, so the grid holds
            // exactly the seven added rows and Rows[3] is Element3.
            var dgv = new DataGridView() { AllowUserToAddRows = false };
            foreach (string c in new[] { "Section", "Nom", "Fichier", "Type_axe", "Couleur", "Mini_axe", "Maxi_axe", "Origine_X", "Origine_Y", "Origine_Z", "Vecteur_X", "Vecteur_Y", "Vecteur_Z", "PPR", "GearRatio", "InvertDir" })
            {
                dgv.Columns.Add(c, c);
            }
            for (int i = 0; i <= 6; i++)
            {
                // Every row gets Origine_Z "100", the baseline value both tests compare against.
                dgv.Rows.Add("Element" + i, "Element" + i, "Element-MT" + i + ".stl", "1", i.ToString(), "-180", "180", "0", "0", "100", "0", "0", "1", "36000", "1", "0");
            }
            return dgv;
        }

        // Opens the wizard as the editor's TIP button does, moves to Element3 and types a new origin Z.
        private static TeldanorWizardForm OpenAndEditElement3(Form owner, DataGridView dgv, System.Action<TeldanorWizardForm> onApplied)
        {
            owner.Controls.Add(dgv);
            owner.Show();
            RobotWizardManager.ShowWizard(owner, dgv, onApplied, false);
            // Single throws unless exactly one TeldanorWizardForm is owned by the form, so the
            // test fails if ShowWizard opened none.
            var wizard = owner.OwnedForms.OfType<TeldanorWizardForm>().Single();
            for (int i = 0; i < 3; i++)
            {
                ((Button)wizard.Controls.Find("btnNext", true)[0]).PerformClick();
            }
            wizard.Controls.Find("Origine_Z", true)[0].Text = "250.5";
            return wizard;
        }

        [Fact]
        public void FinishWritesTheEditedOriginAndCallsBack()
        {
            using (var owner = new Form())
            {
                var dgv = EditorGrid();
                TeldanorWizardForm applied = null;
                var wizard = OpenAndEditElement3(owner, dgv, w => applied = w);
                ((Button)wizard.Controls.Find("btnFinish", true)[0]).PerformClick();
                Assert.Same(wizard, applied);
                Assert.Equal("250.5", dgv.Rows[3].Cells["Origine_Z"].Value);
                // Row 2 still holds "100", so Finish changed only the edited element's row.
                Assert.Equal("100", dgv.Rows[2].Cells["Origine_Z"].Value);
            }
        }

        [Fact]
        public void CancelLeavesTheGridAsItWas()
        {
            using (var owner = new Form())
            {
                var dgv = EditorGrid();
                bool called = false;
                var wizard = OpenAndEditElement3(owner, dgv, w => called = true);
                ((Button)wizard.Controls.Find("btnCancel", true)[0]).PerformClick();
                Assert.False(called);
                // The typed 250.5 is not copied back on Cancel.
                Assert.Equal("100", dgv.Rows[3].Cells["Origine_Z"].Value);
                Assert.False(wizard.Visible);
            }
        }
    }
}
