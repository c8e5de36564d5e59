using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Devices;
using Fx3U_Modbus;
using Xunit;

namespace ROBOTARM6DOF.Tests
{
    /// <summary>
    /// The PLC links and forms against the stand-in FX3U (Modbus RTU) and FX2N (programming port),
    /// each served in-process on a pseudo-terminal.
    /// </summary>
    public class PlcTests : IDisposable
    {
        private const string Fx3uPort = "/dev/ttyUSB81", Fx2nPort = "/dev/ttyUSB82";
        private readonly List<PtyLink> _links = new List<PtyLink>();
        private readonly List<Form> _forms = new List<Form>();

        private Fx3uPlc StartFx3u()
        {
            Fx3uPlc plc = new Fx3uPlc();
            Serve(Fx3uPort, plc.Serve);
            return plc;
        }

        private Fx2nPlc StartFx2n()
        {
            Fx2nPlc plc = new Fx2nPlc();
            Serve(Fx2nPort, plc.Serve);
            return plc;
        }

        private void Serve(string path, Action<PtyLink> serve)
        {
            PtyLink link = new PtyLink(path);
            _links.Add(link);
            new Thread(() => serve(link)) { IsBackground = true }.Start();
        }

        private T Show<T>(T form) where T : Form
        {
            _forms.Add(form);
            form.Show();
            return form;
        }

        private static T Find<T>(Control root, Func<T, bool> match) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T t && match(t)) return t;
                T inner = Find(c, match);
                if (inner != null) return inner;
            }
            return null;
        }

        private static Button ButtonOf(Control root, string text) => Find<Button>(root, b => b.Text == text);

        public void Dispose()
        {
            foreach (Form f in _forms) f.Dispose();
            Modbus_Driver.disconnect();
            FX2N_RS232_Driver.Disconnect();
            Form6AXIS.FX3U_RS485 = "Disconnected";
            Form6AXIS.FX2N_RS232 = "Disconnected";
            foreach (PtyLink link in _links)
            {
                link.Dispose();
                // The killed socat leaves its link behind, pointing at a pty that may be reused.
                File.Delete(link.PortPath);
            }
        }

        [Fact]
        public void Fx3uDriverWritesD2AndReadsD0ToD3Back()
        {
            Fx3uPlc plc = StartFx3u();
            plc.D[0] = 5;
            Assert.True(Modbus_Driver.connect(Fx3uPort, 38400, 1));

            Modbus_Driver.writeRegister(2, 1234);

            Assert.Equal(1234, plc.D[2]);
            Assert.Equal(new ushort[] { 5, 0, 1234, 0 }, Modbus_Driver.master.ReadHoldingRegisters(Modbus_Driver.slaveID, 0, 4));
            Assert.Equal(5, Modbus_Driver.readRegister(0));
        }

        [Fact]
        public void Fx3uSilentSlaveTimesOutAndExceptionReplyRaises()
        {
            StartFx3u();
            Assert.True(Modbus_Driver.connect(Fx3uPort, 38400, 9));
            Modbus_Driver.master.Transport.ReadTimeout = 200;
            Modbus_Driver.master.Transport.Retries = 1;
            Assert.Throws<TimeoutException>(() => Modbus_Driver.readRegister(0));

            Modbus_Driver.slaveID = 1;
            Exception ex = Assert.Throws<IOException>(() => Modbus_Driver.writeRegister(9000, 1));
            Assert.Contains("exception code 2", ex.Message);
        }

        [Fact]
        public void Fx3uDriverRefusesAPortThatWillNotOpen()
        {
            Assert.False(Modbus_Driver.connect("/dev/ttyUSB89", 38400, 1));
            Assert.Null(Modbus_Driver._serialPort);
            Assert.Throws<InvalidOperationException>(() => Modbus_Driver.readRegister(0));
        }

        [Fact]
        public void Fx2nDriverWritesAndReadsBack()
        {
            Fx2nPlc plc = StartFx2n();
            plc.D[0] = 7;
            Assert.True(FX2N_RS232_Driver.Connect(Fx2nPort, 9600));

            FX2N_RS232_Driver.WriteRegister(3, 0x12AB);

            Assert.Equal(0x12AB, plc.D[3]);
            Assert.True(FX2N_RS232_Driver.TryReadRegister(3, out ushort value));
            Assert.Equal(0x12AB, value);
            Assert.Equal(new ushort[] { 7, 0, 0, 0x12AB }, FX2N_RS232_Driver.ReadBlock(0, 4));
        }

        [Fact]
        public void Fx2nNakFailsTheReadAndTheWrite()
        {
            StartFx2n();
            Assert.True(FX2N_RS232_Driver.Connect(Fx2nPort, 9600));

            Assert.False(FX2N_RS232_Driver.TryReadRegister(9000, out _));
            Assert.Throws<IOException>(() => FX2N_RS232_Driver.WriteRegister(9000, 1));
        }

        [Fact]
        public void Fx2nConnectionConnectsAndMainFormReadsD0()
        {
            Fx2nPlc plc = StartFx2n();
            plc.D[0] = 42;
            FX2N_Connection form = Show(new FX2N_Connection());
            Find<ComboBox>(form, c => c.Items.Contains(Fx2nPort)).SelectedItem = Fx2nPort;

            ButtonOf(form, "Connect").PerformClick();

            Assert.Equal("Connected", Form6AXIS.FX2N_RS232);
            Assert.NotNull(Find<TextBox>(form, t => t.Text == "42"));
            // Not shown: its Load event needs the robot files beside the exe.
            Form6AXIS main = new Form6AXIS();
            _forms.Add(main);
            Assert.Equal("42", main.ReadPlcRegisterToCmdPhone(0));

            ButtonOf(form, "Disconnect").PerformClick();
            Assert.Equal("Disconnected", Form6AXIS.FX2N_RS232);
            Assert.False(FX2N_RS232_Driver.IsConnected);
        }

        [Fact]
        public void Fx3uConnectionConnectsAndReadsD0ToD3()
        {
            Fx3uPlc plc = StartFx3u();
            plc.D[0] = 11; plc.D[3] = 44;
            FX3U_Connection form = Show(new FX3U_Connection());
            T Field<T>(string name) => (T)typeof(FX3U_Connection).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(form);
            Field<ComboBox>("_uiPort").SelectedItem = Fx3uPort;
            // The success message box is modal: close it once it shows.
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            closer.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) f.Close(); };
            closer.Start();
            ButtonOf(form, "Connect").PerformClick();
            closer.Stop();

            Assert.Equal("Connected", Form6AXIS.FX3U_RS485);
            TextBox[] read = Field<TextBox[]>("_uiReadD");
            Assert.Equal(new[] { "11", "0", "0", "44" }, Array.ConvertAll(read, t => t.Text));
        }

        [Fact]
        public void Fx3uCommunicationWritesAndReadsBack()
        {
            Fx3uPlc plc = StartFx3u();
            Assert.True(Modbus_Driver.connect(Fx3uPort, 38400, 1));
            Form6AXIS.FX3U_RS485 = "Connected";
            FX3U_Communicationcs form = Show(new FX3U_Communicationcs());
            form.Controls.Find("txtRegister", true)[0].Text = "100";
            form.Controls.Find("txtValue", true)[0].Text = "777";

            ButtonOf(form, "Write").PerformClick();
            Assert.Equal(777, plc.D[100]);
            plc.D[100] = 778;
            ButtonOf(form, "Read").PerformClick();

            Assert.Equal("778", form.Controls.Find("txtReadValue", true)[0].Text);
        }

        [Fact]
        public void BothFormsRefuseWhileNotConnected()
        {
            // The status string alone does not make a link.
            Form6AXIS.FX3U_RS485 = "Connected";
            FX3U_Communicationcs fx3u = Show(new FX3U_Communicationcs());
            ButtonOf(fx3u, "Write").PerformClick();
            Assert.Contains("ยังไม่ได้เชื่อมต่อ", fx3u.Controls.Find("lblStatus", true)[0].Text);

            FX2N_Connection fx2n = Show(new FX2N_Connection());
            Assert.False(ButtonOf(fx2n, "Read D0-D3").Enabled);
            Assert.False(ButtonOf(fx2n, "Write D0").Enabled);
            Assert.True(ButtonOf(fx2n, "Connect").Enabled);
        }
    }
}
