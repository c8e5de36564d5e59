using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using CSVEditor;
using Xunit;

namespace ROBOTARM6DOF.Tests
{
    /// <summary>Main-window jobs of issues 5 and 9 that go through the TCP server or dialogs.</summary>
    public class WindowJobTests
    {
        private static readonly CultureInfo Ci = CultureInfo.InvariantCulture;

        private static T F<T>(object o, string name) =>
            (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);

        private static void Press(object form, string button) => F<Button>(form, button).PerformClick();

        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        private static Control Find(Form f, string text) => All(f).First(c => c.Text == text);

        /// <summary>The control placed right after the one with this text, as an editor box follows its label.</summary>
        private static T After<T>(Form f, string label) where T : Control
        {
            Control l = Find(f, label);
            return (T)l.Parent.Controls[l.Parent.Controls.IndexOf(l) + 1];
        }

        /// <summary>Types a path into a file dialog (Mono's) and presses its Open or Save button.</summary>
        private static void Choose(Form f, string path)
        {
            if (!f.GetType().FullName.Contains("CommonDialog")) return;
            All(f).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
            All(f).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
        }

        private static string Dat(string section, string key) => IniHelper.GetFromIni(section, key, MainForm.AppFile("ParameterRobot.dat"), "");

        /// <summary>Connects to this window's command server (another test process may hold port 8080).</summary>
        private static TcpClient Connect(MainForm m)
        {
            Assert.True(m.Get<bool>("_isServerRunning"), string.Join("; ", m.Dialogs));
            return new TcpClient("127.0.0.1", 8080);
        }

        /// <summary>Sends one line to the command server and returns its answer's fields.</summary>
        private static Func<string, string[]> Server(TcpClient client)
        {
            var reader = new StreamReader(client.GetStream());
            var writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            return cmd =>
            {
                writer.Write(cmd + "\n");
                var line = reader.ReadLineAsync();
                Assert.True(MainForm.Pump(() => line.IsCompleted, 5000), cmd + " got no answer");
                return line.Result.Split(',');
            };
        }

        /// <summary>FILE > OPEN: the editor is changed by edit, then SAVE &amp; APPLY.</summary>
        private static void SaveFromEditor(MainForm m, Action<Form> edit)
        {
            m.OnModal = f =>
            {
                if (!f.Text.StartsWith("Custom Robot Parameter Editor")) return;
                edit(f);
                ((Button)Find(f, "SAVE & APPLY")).PerformClick();
            };
            m.Click("oPENToolStripMenuItem");
        }

        private static double[] Pose(string[] reply) => reply.Skip(2).Select(v => double.Parse(v, Ci)).ToArray();

        [Fact]
        public void TcpServerAnswersPingGetPosAndAVisionMove()
        {
            using (var m = new MainForm())
            using (var client = Connect(m))
            {
                var ask = Server(client);
                Assert.Equal(new[] { "OK", "PONG" }, ask("PING"));
                // A line that arrives in two reads is one command.
                client.GetStream().Write(new byte[] { (byte)'P', (byte)'I' }, 0, 2);
                MainForm.Pump(() => false, 300);
                Assert.Equal(new[] { "OK", "PONG" }, ask("NG"));
                // A host not listed in [MobileServer] AllowedClients is closed unanswered.
                using (var other = new TcpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0)))
                {
                    other.Connect("127.0.0.1", 8080);
                    var closed = new StreamReader(other.GetStream()).ReadLineAsync();
                    Assert.True(MainForm.Pump(() => closed.IsCompleted, 3000));
                    Assert.Null(closed.Result);
                }
                double[] p = Pose(ask("GET_POS"));
                Assert.Equal(new[] { 1240.0, 0, 1150 }, p.Take(3));
                Assert.All(p.Skip(6), j => Assert.Equal(0, j));
                double[] target = { p[0] - 150, p[1] + 100, p[2] - 200, p[3], p[4], p[5] };
                Assert.Equal(new[] { "OK", "MOVED" }, ask("VISION," + string.Join(",", target.Select(v => v.ToString(Ci)))));
                double[] q = Pose(ask("GET_POS"));
                Assert.Equal(target, q.Take(6));
                Assert.NotEqual(0, q[6]);
                Assert.True(MainForm.Pump(() => Math.Abs(m.Form.Machine.Element[1].Valeur_axe - q[6]) < 0.01, 5000), "the arm did not move");
            }
        }

        [Fact]
        public void TcpVisionMoveBelowZMinOrOutOfReachIsRefusedAndTheArmStays()
        {
            using (var m = new MainForm())
            using (var client = Connect(m))
            {
                var ask = Server(client);
                string[] before = ask("GET_POS");
                Assert.StartsWith("ERR,SAFETY_ZONE", string.Join(",", ask("VISION,1090,100,-50,0,0,0")));
                Assert.Equal(new[] { "ERR", "IK_UNREACHABLE_OR_LIMIT" }, ask("VISION,5000,0,1150,0,0,0"));
                Assert.Equal(before, ask("GET_POS"));
                Assert.Empty(m.Dialogs);
            }
        }

        [Fact]
        public void ControlOnConfigAndARobotFileRunWithControlOnStopAtTheLicenceAndTheDongleRefusesAMadeUpPassword()
        {
            string nc = MainForm.AppFile("licence-gate.nc");
            File.WriteAllText(nc, "G1 X0 Y0 Z0\n");
            using (var m = new MainForm())
            {
                bool dongleTried = false, activationStayed = false;
                m.OnModal = f =>
                {
                    if (f.Text.StartsWith("Software Activation") && !dongleTried)
                    {
                        dongleTried = true;
                        ((Button)Find(f, "USB Dongle")).PerformClick();
                        activationStayed = f.Visible;
                    }
                    else if (f.Text.StartsWith("Hardware Registration"))
                    {
                        All(f).OfType<TextBox>().Single().Text = "MADE-UP-PASSWORD";
                        ((Button)Find(f, "REGISTER")).PerformClick();
                    }
                    else Choose(f, nc);
                };
                m.Click("controlONToolStripMenuItem");
                m.Click("Cont_OFF");
                m.Click("cONFIGToolStripMenuItem");
                Assert.False(m.Get<CheckBox>("checkCont").Checked);
                m.Get<CheckBox>("checkCont").Checked = true;
                m.Click("MenuRUNGCODE");
                Assert.Equal(4, m.Dialogs.Count(d => d.StartsWith("Software Activation")));
                Assert.Equal(new[] { "Hardware Registration (Admin Only)", "Error" }, m.Dialogs.Skip(1).Take(2).Select(d => d.Substring(0, d.IndexOf(':'))));
                Assert.True(activationStayed);
                Assert.True(m.Form.Visible);
                Assert.Contains(m.Dialogs, d => d.StartsWith("Select Robot / RoboDK G-Code File"));
                Assert.False(m.Get<IMCController>("_imcCtrl").IsConnected);
                Assert.Empty(Application.OpenForms.OfType<FormSetup>());
                Assert.DoesNotContain("Running", m.Form.Text);
            }
            File.Delete(nc);
        }

        [Fact]
        public void FormSetupSavesTheChosenModeAndThePprAndGearKeys()
        {
            using (var m = new MainForm())
            using (var setup = new FormSetup())
            {
                setup.Show();
                F<ComboBox>(setup, "cbActiveBoard").SelectedIndex = 1;
                F<TextBox[]>(setup, "_txtPpr")[0].Text = "2048";
                F<TextBox[]>(setup, "_txtGear")[0].Text = "2.5";
                Press(setup, "btnSave");
                Assert.Equal("DYNAMIXEL", Dat("Robot", "ControlType"));
                Assert.Equal(new[] { "2048", "2.5", "14.222222" }, new[] { "PPR_1", "GearRatio_1", "PulsePerDeg_1" }.Select(k => Dat("DYNAMIXEL", k)));
                Assert.True(m.Get<IMCController>("_imcCtrl").IsDynamixelMode);
            }
        }

        [Fact]
        public void GenGCodeTurnsAContourCsvIntoJointGCode()
        {
            string csv = MainForm.AppFile("ContourFILE/gen-test.csv");
            using (var m = new MainForm())
            {
                // Columns A, B, C hold the tool's C, B, A (TPos4..6 order).
                Assert.True(m.Form.CalculateFK_Public(new double[] { 10, 20, -15, 5, 30, -10 }, out double x, out double y, out double z, out double a, out double b, out double c));
                Directory.CreateDirectory(Path.GetDirectoryName(csv));
                File.WriteAllText(csv, "Ln,CMD,X,Y,Z,A,B,C\n" + string.Format(Ci, "1,G0,{0},{1},{2},{3},{4},{5}\n2,END,0,0,0,0,0,0\n", x, y, z, c, b, a));
                m.OnModal = f => Choose(f, csv);
                m.Click("gENGCODEToolStripMenuItem");
                FormGenGCode gen = Application.OpenForms.OfType<FormGenGCode>().Single();
                Press(gen, "btnLoadCSV");
                Press(gen, "btnGenerate");
                string[] lines = F<RichTextBox>(gen, "richTextBox1").Lines;
                gen.Close();
                Assert.Equal(new[] { "%", "O1000 (GCODE Robot ARM 6DOF)", "N0010 G0 X10.000 Y20.000 Z-15.000 A5.000 B30.000 C-10.000", "N0020 M30 (End of Program)", "%" },
                    lines.Where(l => l != ""));
            }
            File.Delete(csv);
        }

        [Fact]
        public void WaitStateTableIsSavedAndOpenedAgain()
        {
            string file = MainForm.AppFile("WSPCSV/wps-test.csv");
            File.Delete(file);
            using (var m = new MainForm())
            {
                m.OnModal = f => Choose(f, file);
                m.Click("waitStateProgramToolStripMenuItem");
                FormWPS wps = Application.OpenForms.OfType<FormWPS>().Single();
                Press(wps, "BtnNewFile");
                foreach (string[] row in new[] { new[] { "S1", "S2", "a.nc" }, new[] { "S2", "0", "b.nc" } })
                {
                    F<TextBox>(wps, "CMDinput").Text = row[0];
                    F<TextBox>(wps, "GO_Ln").Text = row[1];
                    F<TextBox>(wps, "NC_FILE").Text = row[2];
                    Press(wps, "OnAddLine");
                }
                Press(wps, "btnSave");
                wps.Close();
                m.Click("waitStateProgramToolStripMenuItem");
                wps = Application.OpenForms.OfType<FormWPS>().Single();
                Press(wps, "btnOpenFile");
                var table = (DataTable)F<DataGridView>(wps, "dgvRecord").DataSource;
                Assert.Equal(new[] { "1,S1,S2,a.nc", "2,S2,0,b.nc" }, table.Rows.Cast<DataRow>().Select(r => string.Join(",", r.ItemArray)));
                wps.Close();
            }
            File.Delete(file);
        }

        [Fact]
        public void ParameterEditorSaveGivesTheRunningProgramTheSafetyZoneAndLinearAxis()
        {
            using (var m = new MainForm())
            {
                SaveFromEditor(m, f =>
                {
                    var safety = (CheckBox)Find(f, "Safety Zone");
                    var zMin = After<TextBox>(f, "Z_Min:");
                    foreach (Control c in new Control[] { safety, zMin })
                        Assert.Same(c, c.Parent.GetChildAtPoint(new System.Drawing.Point(c.Left + c.Width / 2, c.Top + c.Height / 2)));
                    safety.Checked = false;
                    zMin.Text = "55.5";
                    After<TextBox>(f, "R_Min:").Text = "140";
                    After<ComboBox>(f, "SCARA Z-Axis:").SelectedIndex = 1;
                });
                m.Set("_safetyZMin", 0.0);
                m.Set("_safetyBaseRadiusMin", 0.0);
                m.Set("_safetyZoneEnabled", true);
                m.Set("_positionLineaire", 3);
                m.Call("ReloadRobotConfiguration");
                Assert.Equal(55.5, m.Get<double>("_safetyZMin"));
                Assert.Equal(140, m.Get<double>("_safetyBaseRadiusMin"));
                Assert.False(m.Get<bool>("_safetyZoneEnabled"));
                Assert.Equal(1, m.Get<int>("_positionLineaire"));
            }
        }

        [Fact]
        public void ParameterEditorKeepsItsSafetyFallbacksForUnreadableEntries()
        {
            using (var m = new MainForm())
            {
                SaveFromEditor(m, f =>
                {
                    After<TextBox>(f, "Z_Min:").Text = "x";
                    After<TextBox>(f, "R_Min:").Text = "";
                });
                Assert.Equal(new[] { "450", "620" }, new[] { "Z_Min", "R_Min" }.Select(k => Dat("SafetyZone", k)));
            }
        }

        [Fact]
        public void IoMonitorShowsTheMainControllersStateAndTheServoLoopsLog()
        {
            using (var m = new MainForm())
            {
                m.Click("iOMONITORMenu");
                Form form = Application.OpenForms.Cast<Form>().Single(f => f.Text == "IMC Diagnostic");
                try
                {
                    var worker = new System.Threading.Thread(() => IMCController.LogDiag("diag line from the servo loop"));
                    worker.Start();
                    worker.Join();
                    Func<string> text = () => string.Join("\n", form.Controls.Cast<Control>().Select(c => c.Text));
                    Assert.True(MainForm.Pump(() => text().Contains("diag line from the servo loop"), 5000), text());
                    Assert.StartsWith("EtherCAT (IMC3xx2E) : ยังไม่ได้เชื่อมต่อ", form.Controls[1].Text);
                }
                finally
                {
                    form.Close();
                }
            }
        }

        [Fact]
        public void RobotConfigurationEditorOpensOnTheSavedModel()
        {
            using (var m = new MainForm())
            {
                string dat = MainForm.AppFile("ParameterRobot.dat");
                IniHelper.WriteToIni("Robot", "PositionLineaire", "1", dat);
                IniHelper.WriteToIni("Element2", "PPR", "20000", dat);
                string[][] cells = null;
                int linPos = -1;
                m.OnModal = f =>
                {
                    if (f.Text != RobotLanguage.GetString("ROBOT_CONFIGURATION")) return;
                    DataGridView grid = All(f).OfType<DataGridView>().Single();
                    cells = new[] { 2, 3 }.Select(i => new[] { "Origine_X", "Origine_Z", "Maxi_axe", "PPR", "GearRatio" }.Select(c => grid.Rows[i].Cells[c].Value.ToString()).ToArray()).ToArray();
                    linPos = All(f).OfType<ComboBox>().ElementAt(1).SelectedIndex;
                };
                m.Call("OpenRobotConfigEditor");
                // The file's geometry and limits; the default motor data where the file has none.
                Assert.Equal(new[] { "150", "250", "150", "20000", "5.625" }, cells[0]);
                Assert.Equal(new[] { "0", "570", "90", "151740", "5.625" }, cells[1]);
                Assert.Equal(1, linPos);
            }
        }

        [Fact]
        public void SdFileManagerListsTheCardsFilesWhenItOpens()
        {
            var card = new TcpListener(IPAddress.Loopback, 23);
            card.Start();
            try
            {
                using (var m = new MainForm())
                {
                    IniHelper.WriteToIni("FluidNC", "Host", "127.0.0.1", MainForm.AppFile("ParameterRobot.dat"));
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        using (TcpClient c = card.AcceptTcpClient())
                        {
                            var s = new StreamWriter(c.GetStream()) { AutoFlush = true };
                            c.GetStream().Read(new byte[64], 0, 64);
                            // A file name holding "ok", then the rest of the listing in a second write.
                            s.Write("[FILE:/okay.nc|SIZE:2048]\n");
                            System.Threading.Thread.Sleep(50);
                            s.Write("[FILE:/job2.nc|SIZE:100]\nok\n");
                            System.Threading.Thread.Sleep(500);
                        }
                    });
                    using (var sd = new SDFileManager(null))
                    {
                        sd.Show();
                        ListView list = F<ListView>(sd, "lvSdFiles");
                        Assert.True(MainForm.Pump(() => F<Button>(sd, "btnRefresh").Text == "Refresh", 5000), "no listing");
                        Assert.Equal(new[] { "okay.nc", "job2.nc" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                    }
                }
            }
            finally
            {
                card.Stop();
            }
        }

        [Fact]
        public void MessageBoxShowsTheButtonsOfEachSetAndEscapeAnswersTheLast()
        {
            using (var m = new MainForm())
            {
                var shown = new List<string>();
                m.OnModal = f =>
                {
                    shown.Add(string.Join(" ", All(f).OfType<Button>().Select(b => b.Text)));
                    ((Button)f.CancelButton).PerformClick();
                };
                Assert.Equal(DialogResult.No, CustomMessageBox.Show(m.Form, "Go on?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question));
                Assert.Equal(DialogResult.Cancel, CustomMessageBox.Show(m.Form, "Go on?", "Question", MessageBoxButtons.OKCancel, MessageBoxIcon.None));
                Assert.Equal(new[] { "No Yes", "Cancel OK" }, shown);
            }
        }

        [Fact]
        public void MotorConfigDialogResetWritesThePresetsIntoTheParameterFile()
        {
            using (var m = new MainForm())
            {
                m.OnModal = f =>
                {
                    if (f.Text.StartsWith("DYNAMIXEL Motor Config")) ((Button)Find(f, "RESET ARDUINO PRESET")).PerformClick();
                };
                m.Form.OpenDynamixelTorqueConfigDialog(m.Form);
                Assert.Equal(new[] { "2048", "4096.0", "0" }, new[] { "ID1_HomeOffset", "ID6_PPR", "ID3_ProfileVel" }.Select(k => Dat("DynamixelMotorConfig", k)));
            }
        }

        [Fact]
        public void TorqueDialogDefaultsAreTheControllersCurrentLimitsWithCheckBoxes()
        {
            using (var m = new MainForm())
            {
                Type flagColumn = null;
                string[] limits = null;
                m.OnModal = f =>
                {
                    if (f.Text.StartsWith("Custom Robot Parameter Editor")) ((Button)Find(f, "DYNAMIXEL Torque / PID")).PerformClick();
                    if (f.Text != RobotLanguage.GetString("DYNAMIXEL_TORQUE_KP_KI_KD_CONFIGURATION")) return;
                    ((Button)Find(f, RobotLanguage.GetString("ARDUINO_DEFAULTS_BUTTON"))).PerformClick();
                    DataGridView grid = All(f).OfType<DataGridView>().Single();
                    limits = grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["CurrentLimit"].Value.ToString()).ToArray();
                    flagColumn = grid.Columns["HasCurrentLimit"].GetType();
                };
                m.Click("oPENToolStripMenuItem");
                Assert.Equal(new[] { "0", "0", "0", "1750", "1750", "1750" }, limits);
                Assert.Equal(typeof(DataGridViewCheckBoxColumn), flagColumn);
            }
        }
    }
}
