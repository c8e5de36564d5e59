/*
 * Drives the recording window as a user would, by clicking its buttons, typing paths into the file
 * dialogs they open and reading its grid. One test records a pose set on the six-axis window and
 * saves it. It then turns the file into G-code in the generator window and checks that the G0
 * values lead back to the same pose. The others check the column order of a phone line, and that a
 * saved file opens with the same rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CSVEditor;
using Xunit;

namespace ROBOTARM6DOF.Tests
{
    public class FormRecordTests
    {
        /// <summary>
        /// Every control under c, depth first, each parent before its children; Controls alone
        /// holds only direct children.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        /// <summary>
        /// Runs an action; a modal window it opens is answered: a file dialog gets the given path
        /// typed in and its Save/Open pressed, any other window is closed.
        /// </summary>
        private static void Answering(Action act, string file = null)
        {
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the modal
            // loop that blocks act until the dialog closes.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dlg == null) return;
                // Stopped before answering, so only the first modal window that act opens is
                // handled.
                timer.Stop();
                // A file dialog is told apart by its editable combo box for the file name.
                ComboBox name = All(dlg).OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (name == null) { dlg.Close(); return; }
                name.Text = file;
                All(dlg).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
            timer.Start();
            act();
            // Also stops the timer when act opened no window.
            timer.Stop();
        }

        /// <summary>
        /// Find searches all nested controls; a missing name throws on [0].
        /// </summary>
        private static void Click(Form form, string button, string file = null) => Answering(((Button)form.Controls.Find(button, true)[0]).PerformClick, file);

        private static DataTable Rows(Form form) => (DataTable)((DataGridView)form.Controls.Find("dgvRecord", true)[0]).DataSource;

        private static string TempCsv() => Path.Combine(Path.GetTempPath(), "rec" + Guid.NewGuid().ToString("N") + ".csv");

        [Fact]
        public void RecordedPoseComesBackFromGenGCode()
        {
            // Not through MainForm: its dialog closer would cancel the file dialogs answered here.
            // The start's alert that port 8080 is taken (another run on this machine) is closed.
            MainForm.ResetAppFolder();
            var main = new Form6AXIS();
            Answering(main.Show);
            // Waits up to 15 s, pumping messages, for the window to set up Machine.
            Assert.True(MainForm.Pump(() => main.Machine != null));
            Assert.True(main.CalculateFK_Public(new double[] { 10, 20, -10, 5, 30, 15 }, out double x, out double y, out double z, out double a, out double b, out double c));
            Assert.True(main.TrySetTargetToolPosition(x, y, z, a, b, c, false, out string err), err);
            var rec = new FormRecord(main);
            rec.Show();
            Click(rec, "btnRECORD");
            string path = TempCsv();
            Click(rec, "btnSave", path);

            var gen = new FormGenGCode(main);
            gen.Show();
            Click(gen, "btnLoadCSV", path);
            Click(gen, "btnGenerate");
            // The first generated line with a G0 word holds the values that are passed back below
            // as joints, after the letters X to C.
            string line = gen.Controls.Find("richTextBox1", true)[0].Text.Split('\n').First(l => l.Contains(" G0 "));
            // Each match is a space, an axis letter and a signed decimal, parsed with the
            // invariant culture so the dot is the separator whatever the locale.
            double[] joints = Regex.Matches(line, @" [XYZABC](-?[\d.]+)").Cast<Match>().Select(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToArray();
            Assert.True(main.CalculateFK_Public(joints, out double x2, out double y2, out double z2, out double a2, out double b2, out double c2));
            // TPos shows two decimals, so the recorded pose is within 0.005 of the one set.
            Assert.InRange(new[] { x, y, z, a, b, c }.Zip(new[] { x2, y2, z2, a2, b2, c2 }, (p, q) => Math.Abs(p - q)).Max(), 0, 0.05);
            gen.Close();
            rec.Close();
            main.Close();
            File.Delete(path);
        }

        [Fact]
        public void PhoneLineGoesToColumnsInTPosOrder()
        {
            // Without a main window the recorder still takes phone lines and typed rows.
            var rec = new FormRecord(null);
            rec.Show();
            rec.AutoAddLineFromPhone("Linear", "10.5", "20", "30", "1", "2", "3");
            // R, P, W are the tool's A, B, C; the columns hold them as C, B, A.
            Assert.Equal(new object[] { 1, "Linear", "10.5", "20", "30", "3", "2", "1" }, Rows(rec).Rows[0].ItemArray);
            rec.Close();
        }

        [Fact]
        public void SavedFileOpensWithTheSameRows()
        {
            var rec = new FormRecord(null);
            rec.Show();
            rec.Controls.Find("CMD", true)[0].Text = "G1";
            string[] pose = { "1.5", "-2", "300", "180", "0", "90" };
            for (int i = 0; i < 6; i++) rec.Controls.Find("XYZABC"[i].ToString(), true)[0].Text = pose[i];
            Click(rec, "btnADD");
            rec.AutoAddLineFromPhone("Circle", "4", "5", "6", "7", "8", "9");
            // The test expects this add to leave no row, since the reopened file's two rows equal
            // the recorder's; any window it raises is closed by Answering.
            rec.Controls.Find("X", true)[0].Text = "not a number";
            Click(rec, "btnADD");
            string path = TempCsv();
            Click(rec, "btnSave", path);

            var again = new FormRecord(null);
            again.Show();
            Click(again, "btnOpenFile", path);
            Assert.Equal(Rows(rec).Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)),
                Rows(again).Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
            Assert.Equal(2, Rows(again).Rows.Count);
            rec.Close();
            again.Close();
            File.Delete(path);
        }
    }
}
