/*
 * Wraps a started Form6AXIS for tests. The constructor starts a 100 ms closer before showing the
 * window, so dialogs raised during startup are caught too. It then pumps messages until Machine is
 * set and the private _isServerRunning flag is true. Reflection helpers read and write fields,
 * call methods and click controls by member name, while Pump keeps the message loop running as a
 * test waits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ROBOTARM6DOF.Tests
{
    /// <summary>
    /// The main window as the program starts it, with the shipped ParameterRobot.dat put in the
    /// program's folder (the test host's, Application.StartupPath) and no LastPosition.ini. Modal
    /// dialogs are recorded in Dialogs and answered with Answer; OnModal, if set, first sees each one
    /// from inside its own message loop, so it can drive the dialog before the answer.
    /// </summary>
    internal sealed class MainForm : IDisposable
    {
        public readonly Form6AXIS Form;
        public readonly List<string> Dialogs = new List<string>();
        public DialogResult Answer = DialogResult.Cancel;
        public Action<Form> OnModal;
        /// <summary>
        /// Forms already handled; the closer ticks many times while one dialog stays open.
        /// </summary>
        private readonly HashSet<Form> _seen = new HashSet<Form>();
        /// <summary>
        /// Named in full because System.Threading also has a Timer; this one ticks on the UI
        /// thread.
        /// </summary>
        private readonly System.Windows.Forms.Timer _closer = new System.Windows.Forms.Timer { Interval = 100 };

        public static string AppFile(string name) => Path.Combine(Application.StartupPath, name);

        public static void ResetAppFolder()
        {
            // Copied from the test output folder, overwriting any copy already in the program's
            // folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ParameterRobot.dat"), AppFile("ParameterRobot.dat"), true);
            File.Delete(AppFile("LastPosition.ini"));
            File.Delete(AppFile("config.json"));
        }

        public MainForm(bool reset = true)
        {
            if (reset) ResetAppFolder();
            _closer.Tick += (s, e) =>
            {
                // _seen.Add is false for a form met before; ToList takes the matches before the
                // loop runs.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && _seen.Add(f)).ToList())
                {
                    Dialogs.Add(f.Text + ": " + string.Join(" ", Texts(f)));
                    // Posted to the dialog's own message loop, so OnModal and the answer run once
                    // its ShowDialog is pumping.
                    f.BeginInvoke(new Action(() =>
                    {
                        try { OnModal?.Invoke(f); }
                        catch (Exception ex) { Dialogs.Add("OnModal failed: " + ex); }
                        // Answered only if OnModal left it open and unanswered; setting
                        // DialogResult closes a modal form.
                        if (f.Visible && f.DialogResult == DialogResult.None) f.DialogResult = Answer;
                    }));
                }
            };
            _closer.Start();
            Form = new Form6AXIS();
            Form.Show();
            Pump(() => Form.Machine != null && Get<bool>("_isServerRunning"));
        }

        private static IEnumerable<string> Texts(Control c) => new[] { c.Text }.Concat(c.Controls.Cast<Control>().SelectMany(Texts)).Where(t => !string.IsNullOrEmpty(t));

        /// <summary>
        /// Checks the condition before each round of messages: true once it holds, false past the
        /// timeout, so Pump(() =&gt; false, 200) just pumps for about 200 ms.
        /// </summary>
        public static bool Pump(Func<bool> until, int timeoutMs = 15000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!until())
            {
                if (sw.ElapsedMilliseconds > timeoutMs) return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        public T Get<T>(string field) => (T)Member(field).GetValue(Form);

        public void Set(string field, object value) => Member(field).SetValue(Form, value);

        private FieldInfo Member(string field) => typeof(Form6AXIS).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        public object Call(string method, params object[] args)
        {
            // Picks the first method with this name and argument count.
            MethodInfo m = typeof(Form6AXIS).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(x => x.Name == method && x.GetParameters().Length == args.Length);
            object result = m.Invoke(Form, args);
            // An async method's continuations need the pumped loop; GetResult then rethrows
            // whatever the task failed with.
            if (result is Task t)
            {
                Assert(Pump(() => t.IsCompleted, 60000), method + " did not finish");
                t.GetAwaiter().GetResult();
            }
            return result;
        }

        /// <summary>
        /// Clicks a control or menu item by its field name, as a user would.
        /// </summary>
        public void Click(string name)
        {
            object item = Member(name).GetValue(Form);
            // Menu items and buttons use PerformClick; any other control gets its protected
            // OnClick called, which raises Click.
            if (item is ToolStripItem menu) menu.PerformClick();
            else if (item is Button b) b.PerformClick();
            else typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, new object[] { EventArgs.Empty });
            Application.DoEvents();
        }

        public TextBox Box(string name) => (TextBox)Form.Controls.Find(name, true)[0];

        public double Num(string name) => double.Parse(Box(name).Text, System.Globalization.CultureInfo.InvariantCulture);

        private static void Assert(bool ok, string message)
        {
            if (!ok) throw new TimeoutException(message);
        }

        public void Dispose()
        {
            Form.Close();
            Form.Dispose();
            _closer.Stop();
            // Lets the messages from closing the window run before the next test.
            Pump(() => false, 200);
        }
    }
}
