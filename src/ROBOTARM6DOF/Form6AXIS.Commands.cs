/*
 * Routes operator and remote commands for the arm form: go-to-point and zero moves, set-zero and
 * emergency stop, a TCP command server for phone and vision clients, jog requests from the IMC
 * board, and spindle values to and from a PLC register. Moves update the shared joint arrays
 * _targetJoints and Apos, the axis elements on Machine and the UI, and reach the controller
 * through SendPositionToController only when checkCont is checked. Network text is read on pool
 * threads and split into lines, and each line runs on the UI thread through
 * ProcessMobileOrVisionCommand, whose reply is written back. The CmdPhone text box is a shared
 * command slot: several paths write it, and because equal text raises no TextChanged they call
 * CmdPhone_TextChanged themselves, which forwards the command to a running FormWPS and may record
 * a pose in an open FormRecord. Spindle text changes are mirrored to a PLC register and can
 * release a WSP program waiting for the spindle to return to zero.
 */
using System;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS
    {
        /// <summary>
        /// Moves to the point typed in the UI, either through inverse kinematics on the tool pose
        /// or directly from the joint fields, and sends it to the board when Control ON is set.
        /// Both GOTO buttons call it.
        /// </summary>
        public void ExecuteGoPointUnified()
        {
            // Every later step indexes Machine.Element, so nothing runs without a loaded machine.
            if (Machine == null || Machine.Element == null) return;
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            bool isCont = (checkCont != null && checkCont.Checked);
            // The tool path is taken unless Tool_Mode exists and is unchecked while Joint_Mode is
            // missing or checked; a form with neither radio button therefore moves in tool mode.
            bool isToolMode = (Tool_Mode == null || Tool_Mode.Checked) || (Joint_Mode != null && !Joint_Mode.Checked);
            string selectedCode = GetSelectedGCodeMode();

            // The flag stays raised for the whole move, and the finally block lowers it again even
            // when a limit alert returns early.
            _isManualGoPoint = true;

            try
            {
                if (isToolMode)
                {
                    // 1. รันกระบวนการ Inverse Kinematics ตามพิกัด Tool (Tool Position Mode)
                    bool success = ExecuteAbsoluteJog();
                    
                    // Only a pose that ExecuteAbsoluteJog accepted is copied back to the text
                    // boxes; a rejected pose leaves the fields as the user typed them.
                    if (success)
                    {
                        // 2. Sync ค่าพิกัด Tool กลับไปแสดงที่ UI
                        for (int i = 0; i < 6; i++)
                        {
                            // The fields are found by name, TPos1 to TPos6, and shown with two
                            // decimals in invariant culture, so 123.456 appears as 123.46 whatever
                            // the system locale.
                            var found = this.Controls.Find("TPos" + (i + 1).ToString(), true);
                            if (found.Length > 0 && found[0] is System.Windows.Forms.TextBox tb)
                            {
                                tb.Text = Tpos[i].ToString("F2", ci);
                            }
                        }
                        
                        // 3. ถ้าโหมด CON ON ให้ส่งคำสั่งไปยังบอร์ดจริงทันที
                        if (isCont)
                        {
                            SendPositionToController(selectedCode);
                        }
                    }
                    else
                    {
                        // แจ้งเตือนหากไปไม่ถึง (Unreachable) หรือติด Soft Limit
                        ShowAlert("ไม่สามารถเคลื่อนที่ไปยังพิกัด Tool ที่ระบุได้ (เกินระยะเอื้อม ติด Safety Zone หรือติดค่า Limit)",
                            "IK Unreachable", System.Windows.Forms.MessageBoxIcon.Exclamation);
                    }
                }
                else
                {
                    // รันกระบวนการตาม Joint ตรงๆ R1-R6 (Joint Mode)
                    int maxAxe = System.Math.Min(6, Machine.NB_axe);
                    // All axes are checked before any is written, so one axis out of range leaves
                    // the joints, elements and UI unchanged.
                    double[] safeJoints = new double[6];
                    for (int i = 0; i < maxAxe; i++)
                    {
                        // Joint i is kept in Element[i + 1]; the element array is one-based for
                        // axes in this file.
                        safeJoints[i] = GetJointUIValue(i + 1, _targetJoints[i]);

                        // 🛑 ตรวจสอบขอบเขต Software Limit ของแต่ละแกน
                        if (Machine.Element.Length > (i + 1) && Machine.Element[i + 1] != null)
                        {
                            double miniLimit = Machine.Element[i + 1].MiniAxe;
                            double maxiLimit = Machine.Element[i + 1].MaxiAxe;
                            // Limits of 0 and 0 mean the axis has no software limit. Otherwise the
                            // range is inclusive: with -90 to 90, a value of 90 passes and 95
                            // raises the alert and ends the move.
                            if (miniLimit != 0 || maxiLimit != 0)
                            {
                                if (safeJoints[i] < miniLimit || safeJoints[i] > maxiLimit)
                                {
                                    // Type_axe 2 is reported in millimetres, every other type in
                                    // degrees, only for the alert text.
                                    string unit = (Machine.Element[i + 1].Type_axe == 2) ? "mm" : "deg";
                                    ShowAlert(string.Format("แกนที่ {0} ({1}) เกินระยะปลอดภัย: {2} ถึง {3} {4}", (i + 1), Machine.Element[i + 1].Name, miniLimit, maxiLimit, unit),
                                        "Software Limit Error", System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    return;
                                }
                            }
                        }
                    }
                    // The checked values now go to Apos, _targetJoints, the element value and the
                    // joint text box together, so the model, the 3D view and the UI agree.
                    for (int i = 0; i < maxAxe; i++)
                    {
                        Apos[i] = safeJoints[i];
                        _targetJoints[i] = safeJoints[i];
                        if (Machine.Element.Length > i + 1 && Machine.Element[i + 1] != null)
                        {
                            Machine.Element[i + 1].Valeur_axe = safeJoints[i];
                            SetJointUIText(i + 1, safeJoints[i]);
                        }
                    }
                    
                    // A SCARA arm drives only four joints, so joints 5 and 6 are forced to zero
                    // whatever the UI held.
                    if (IsScaraRobot)
                    {
                        _targetJoints[4] = 0.0;
                        _targetJoints[5] = 0.0;
                        Apos[4] = 0.0;
                        Apos[5] = 0.0;
                    }

                    // Kinematics, the singularity indicator, the 3D redraw and the position
                    // display are refreshed from _targetJoints after it is final, before anything
                    // goes to the board.
                    SyncKinematicsLastJoints(_targetJoints);
                    UpdateSingularityVisualIndicator(_targetJoints, false);
                    if (glControl1 != null) glControl1.Invalidate();
                    UpdateAbsolutePositionUI(true);
                    if (isCont)
                    {
                        SendPositionToController(selectedCode);
                    }
                }
            }
            finally
            {
                _isManualGoPoint = false;
            }
        }




        /// <summary>
        /// Both buttons share the same move, so their behaviour cannot drift apart.
        /// </summary>
        private void GOTO_Absolute_Click(object sender, EventArgs e) { ExecuteGoPointUnified(); }


        private void GOTO_POINT_Click(object sender, EventArgs e) { ExecuteGoPointUnified(); }

        /// <summary>
        /// Sets every configured joint to zero in the model and the UI, then sends it to the board
        /// only when Control ON is checked.
        /// </summary>
        private void GOTO_ZERO_Click(object sender, EventArgs e)
        {
            if (Machine == null || Machine.Element == null) return;

            bool isCont = (checkCont != null && checkCont.Checked);

            // Runs over axes 1 to NB_axe and skips any axis that has no element, leaving its joint
            // value as it was.
            for (int n = 1; n <= Machine.NB_axe; n++)
            {
                if (Machine.Element.Length > n && Machine.Element[n] != null)
                {
                    _targetJoints[n - 1] = 0;
                    Apos[n - 1] = 0;
                    Machine.Element[n].Valeur_axe = 0;
                    SetJointUIText(n, 0.0);
                }
            }
            
            // As in ExecuteGoPointUnified, joints 5 and 6 of a SCARA arm are cleared even if
            // NB_axe does not reach them.
            if (IsScaraRobot)
            {
                _targetJoints[4] = 0.0;
                _targetJoints[5] = 0.0;
                Apos[4] = 0.0;
                Apos[5] = 0.0;
            }

            SyncKinematicsLastJoints(_targetJoints);
            UpdateSingularityVisualIndicator(_targetJoints, false);
            if (glControl1 != null) glControl1.Invalidate();
            UpdateAbsolutePositionUI(true);
            if (isCont)
            {
                SendPositionToController(GetSelectedGCodeMode());
            }
        }





        /// <summary>
        /// ฟังก์ชันบังคับ Sync ค่าจาก PC ไปยัง Board ปัจจุบัน (ใช้สำหรับปุ่ม Zero และ Emergency)
        /// </summary>
        private async void SET_ZERO_Click(object sender, EventArgs e)
        {
            // With checkCont unchecked only an alert is shown; a missing checkCont does not block
            // the command.
            if (checkCont != null && !checkCont.Checked)
            {
                ShowAlert("คำสั่ง SET ZERO ใช้งานได้เฉพาะในโหมด Control ON เท่านั้น", "Simulation Mode",
                    MessageBoxIcon.Information);
                return;
            }

            // Nothing happens when the IMC controller is absent or disconnected.
            if (_imcCtrl != null && _imcCtrl.IsConnected)
            {
                // The board zeroes all six axes; the 80 ms pause lets it settle before
                // ForceSyncPCToBoard writes the PC positions back.
                _imcCtrl.SetZeroAllAxes(new double[6]);
                await System.Threading.Tasks.Task.Delay(80);
                await ForceSyncPCToBoard(true);
            }
        }

        /// <summary>
        /// Stops motion everywhere: board first, then local jog, WSP execution, spindle and a
        /// running FormWPS program, and in Control ON mode resyncs the stopped position to the
        /// board.
        /// </summary>
        private async void Emergency_Click(object sender, EventArgs e)
        {
            // 1. 🚨 สั่งหยุดฉุกเฉินที่บอร์ดทันที
            if (_imcCtrl != null && _imcCtrl.IsConnected)
            {
                // The hardware stop comes before any UI work so the board halts with the least
                // delay.
                _imcCtrl.EmergencyStop();
            }
            // The local stops run in both simulation and Control ON mode, before the mode decides
            // what follows.
            StopJog();
            StopWspExecution();
            SetSpindleText("0");

            // 🚨 สั่งหยุดโปรแกรม WSP ใน FormWPS ทันที
            foreach (Form frm in Application.OpenForms)
            {
                // Only the first FormWPS with a running program is stopped; the loop ends there.
                if (frm is CSVEditor.FormWPS wpsForm && wpsForm.IsWspRunning)
                {
                    wpsForm.StopWspProgram();
                    break;
                }
            }

            // In simulation there is no board to resync, so only the title shows the stop.
            if (checkCont != null && !checkCont.Checked)
            {
                this.Text = "PLUGIN.ROBOT Ver.2026.12.10 [Status: Simulation STOPPED]";
                return;
            }

            // The handler awaits twice, so a second click or a remote EMERGENCY during that time
            // would start a second resync; this flag makes it return instead.
            if (_isEmergencyActive) return;

            try
            {
                _isEmergencyActive = true;
                this.Text = "PLUGIN.ROBOT [Status: " + ActiveModeLabel + " STOPPED]";

                // 2. 🛡️ หน่วงเวลา 80ms ให้บอร์ดหยุดนิ่งก่อนจะอ่านค่า
                await System.Threading.Tasks.Task.Delay(80);

                // 3. ดึงค่าพิกัดที่หยุดสนิทแล้ว เขียนคืนลงบอร์ด
                await ForceSyncPCToBoard(true);

                // The position polling loop is started again after the resync; the finally block
                // clears the guard even if the resync throws.
                StartPositionSyncLoop();
            }
            finally
            {
                _isEmergencyActive = false;
            }
        }

        /// <summary>
        /// Answers whether a new remote move must be refused. Busy means a file run in this form, a
        /// running FormWPS that is busy with a file, or, with Control ON, a board state beginning
        /// with Run.
        /// </summary>
        private bool IsRobotOrWspBusy()
        {
            if (_isFileRunning) return true;

            // 1. เช็กสถานะจาก FormWPS Programmable CSV Editor
            foreach (Form frm in Application.OpenForms)
            {
                if (frm is CSVEditor.FormWPS wpsForm && wpsForm.IsWspRunning)
                {
                    // ตรวจสอบว่า FormWPS กำลังประมวลผลโปรแกรม WSP อยู่
                    if (wpsForm.IsBusyRunningFile) return true;
                }
            }

            // 2. เช็กสถานะจากบอร์ด: ถ้ายังอยู่ในสถานะ 'Run' ถือว่าไม่ว่าง
            if (checkCont != null && checkCont.Checked)
            {
                // Board state is only consulted with Control ON; in simulation a leftover
                // _motionState is ignored.
                if (!string.IsNullOrEmpty(_motionState) && _motionState.StartsWith("Run"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Starts the TCP command listener once and hooks the spindle and CmdPhone change handlers
        /// that the remote commands rely on.
        /// </summary>
        private void StartMobileServer()
        {
            if (_isServerRunning) return;

            // ผูก Event สำหรับตรวจจับค่า '0' จากบอร์ดไฟฟ้า (IMC Hardware)
            var sp = this.Controls.Find("Spindle", true);
            if (sp.Length > 0 && sp[0] is System.Windows.Forms.TextBox spTxt)
            {
                // Removing before adding keeps exactly one subscription even if this method runs
                // more than once.
                spTxt.TextChanged -= Spindle_TextChanged;
                spTxt.TextChanged += Spindle_TextChanged;
            }

            // ผูก Event สำหรับรอรับการเปลี่ยนแปลง CmdPhone
            if (CmdPhone != null)
            {
                CmdPhone.TextChanged -= CmdPhone_TextChanged;
                CmdPhone.TextChanged += CmdPhone_TextChanged;
            }

            try
            {
                // The listener binds on every local interface; which clients may stay connected is
                // decided per connection in AcceptMobileClientsAsync.
                _pcServer = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Any, 8080);
                _pcServer.Start();
                // The running flag is set only after Start succeeds, so after a failure a later
                // call can try again.
                _isServerRunning = true;

                // Accepting runs on the thread pool so the UI thread is never blocked waiting for
                // a client.
                System.Threading.Tasks.Task.Run(() => AcceptMobileClientsAsync());
            }
            catch (Exception ex)
            {
                ShowAlert("ไม่สามารถเปิด Server รับมือถือ/กล้อง AI พอร์ต 8080 ได้: " + ex.Message,
                    "Server Error", MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Accepts clients while _isServerRunning is true, closes those whose address is not
        /// allowed, and hands each accepted one to its own HandleMobileData task.
        /// </summary>
        private async System.Threading.Tasks.Task AcceptMobileClientsAsync()
        {
            while (_isServerRunning)
            {
                try
                {
                    var client = await _pcServer.AcceptTcpClientAsync();
                    // Only the addresses listed in [MobileServer] AllowedClients (this machine by
                    // default) may send commands; any other host is closed at once.
                    string allowed = IniHelper.GetFromIni("MobileServer", "AllowedClients", AppDataFile("ParameterRobot.dat"), "127.0.0.1");
                    // The allowed list is read from the ini on every connection, so edits apply to
                    // the next client. Spaces are removed and the text is split on commas; the
                    // client's address text must equal one entry exactly.
                    if (Array.IndexOf(allowed.Replace(" ", "").Split(','), ((System.Net.IPEndPoint)client.Client.RemoteEndPoint).Address.ToString()) < 0)
                    {
                        client.Close();
                        continue;
                    }
                    // Each client gets its own task, so a slow client does not hold up the accept
                    // loop; the empty catch keeps the loop alive after any accept error.
                    System.Threading.Tasks.Task.Run(() => HandleMobileData(client));
                }
                catch { }
            }
        }


        // ============================================================
        // C# PC Command Router (Vision AI and Mobile Inverse Kinematics)
        // ============================================================
        private async System.Threading.Tasks.Task HandleMobileData(System.Net.Sockets.TcpClient client)
        {
            // Reads newline-terminated commands from one client until it closes or the server
            // stops, runs each on the UI thread and writes back the reply followed by a newline.
            using (client)
            using (var stream = client.GetStream())
            {
                byte[] buffer = new byte[2048];
                char[] chars = new char[buffer.Length];
                // A Decoder, not a plain GetString call, keeps an incomplete multibyte UTF-8
                // character from the end of one read and finishes it with the next.
                var decoder = System.Text.Encoding.UTF8.GetDecoder();
                string pending = "";
                int bytesRead;

                try
                {
                    while (_isServerRunning && (bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        // Text left over from the previous read is put in front of the new text
                        // before lines are cut.
                        string rawPayload = pending + new string(chars, 0, decoder.GetChars(buffer, 0, bytesRead, chars, 0));
                        // Only whole lines are commands: the text after the last line break waits
                        // for the rest of its line in the next read.
                        int lineEnd = rawPayload.LastIndexOfAny(new[] { '\r', '\n' }) + 1;
                        // Worked example: reading PING newline GET_PO gives lineEnd 5, so PING
                        // runs now and GET_PO waits; a next read of S newline completes GET_POS.
                        // With no line break, LastIndexOfAny gives -1, lineEnd is 0 and everything
                        // waits.
                        pending = rawPayload.Substring(lineEnd);

                        // รองรับการรับหลายคำสั่งต่อเนื่อง (Batch)
                        string[] packets = rawPayload.Substring(0, lineEnd).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                        foreach (var pkt in packets)
                        {
                            string message = pkt.Trim();
                            if (string.IsNullOrEmpty(message)) continue;




                            // Commands touch controls, so they may only run while the form has a
                            // handle and is not disposed; otherwise the line is dropped without a
                            // reply.
                            if (this.IsHandleCreated && !this.IsDisposed)
                            {
                                var tcs = new System.Threading.Tasks.TaskCompletionSource<string>();
                                // The command runs on the UI thread and its reply comes back
                                // through the TaskCompletionSource; an exception becomes an ERR
                                // reply instead of ending the connection.
                                this.BeginInvoke(new Action(() =>
                                {
                                    try
                                    {
                                        string reply = ProcessMobileOrVisionCommand(message);
                                        tcs.TrySetResult(reply);
                                    }
                                    catch (Exception ex)
                                    {
                                        tcs.TrySetResult("ERR," + ex.Message);
                                    }
                                }));

                                // Awaiting here keeps replies in the same order as the commands on
                                // this connection.
                                string response = await tcs.Task;

                                // Commands that return null or empty send nothing, so the client
                                // gets no line for them.
                                if (!string.IsNullOrEmpty(response))
                                {
                                    byte[] replyBytes = System.Text.Encoding.UTF8.GetBytes(response + "\n");
                                    await stream.WriteAsync(replyBytes, 0, replyBytes.Length);
                                    await stream.FlushAsync();
                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Interprets one text command and returns the reply line, or null when the command sends
        /// no reply. Keywords are matched in a fixed order; the first match wins.
        /// </summary>
        private string ProcessMobileOrVisionCommand(string cmd)
        {
            try
            {
                var ci = System.Globalization.CultureInfo.InvariantCulture;
                // PING, GET_STATUS, GET_POS, CLEAR_PATH and the VISION prefixes are matched
                // case-insensitively through upperCmd, but the pipe router and the jog keywords
                // below compare the original text.
                string upperCmd = cmd.ToUpperInvariant();

                // ------------------------------------------------------------------------------------------
                // 1. ตอบสนองการตรวจสอบการเชื่อมต่อเบื้องต้น (Validation)
                // ------------------------------------------------------------------------------------------
                if (upperCmd == "PING")
                {
                    return "OK,PONG";
                }

                // 1.5 ตอบสนองรับสถานะการทำงานปัจจุบัน
                if (upperCmd == "GET_STATUS")
                {
                    // Reply layout is OK, busy state, mode, board state; in simulation the mode is
                    // SIM and the state is Simulation, and with Control ON a missing state reads
                    // Connected.
                    string busyText = IsRobotOrWspBusy() ? "BUSY" : "IDLE";
                    bool isCont = (checkCont != null && checkCont.Checked);
                    string modeText = isCont ? ActiveModeLabel.ToUpperInvariant() : "SIM";
                    string stateText = isCont ? (_motionState ?? "Connected") : "Simulation";
                    return "OK," + busyText + "," + modeText + "," + stateText;
                }

                if (upperCmd == "GET_POS")
                {
                    // The rotations are listed rz, ry, rx, the reverse of the out parameters,
                    // followed by R1 to R6. On a SCARA arm R5 and R6 are sent as 0 whatever
                    // _targetJoints holds.
                    GetCurrentToolPose(out double tx, out double ty, out double tz, out double rx, out double ry, out double rz);
                    // ส่งคืนพิกัด Tool ปัจจุบันและค่าข้อต่อ R1..R6
                    return string.Format(ci, 
                        "OK,POS,{0:F2},{1:F2},{2:F2},{3:F2},{4:F2},{5:F2},{6:F2},{7:F2},{8:F2},{9:F2},{10:F2},{11:F2}",
                        tx, ty, tz, rz, ry, rx,
                        _targetJoints[0], _targetJoints[1], _targetJoints[2], _targetJoints[3], 
                        IsScaraRobot ? 0.0 : _targetJoints[4], IsScaraRobot ? 0.0 : _targetJoints[5]);
                }

                if (upperCmd == "CLEAR_PATH")
                {
                    ClearToolpath3D();
                    return "OK,CLEARED";
                }

                // 2. รองรับคำสั่งจากกล้อง Vision AI: "VISION,X,Y,Z,R,P,W"
                // ------------------------------------------------------------------------------------------
                if (upperCmd.StartsWith("VISION,") || upperCmd.StartsWith("VISION_MOVE,"))
                {
                    // Vision moves are refused while a program or board motion is running, so they
                    // never interleave with it.
                    if (IsRobotOrWspBusy())
                    {
                        return "BUSY";
                    }
                    string[] p = cmd.Split(',');
                    // Seven fields are needed: the keyword plus X, Y, Z and three rotations. Any
                    // field that is not a number in invariant culture ends the command with an
                    // error before anything moves.
                    if (p.Length < 7)
                    {
                        return "ERR,INVALID_FORMAT_USE_VISION_X_Y_Z_A_B_C";
                    }

                    // รับค่าพิกัดเป็นตัวเลข
                    if (!double.TryParse(p[1].Trim(), System.Globalization.NumberStyles.Any, ci, out double pVX) ||
                        !double.TryParse(p[2].Trim(), System.Globalization.NumberStyles.Any, ci, out double pVY) ||
                        !double.TryParse(p[3].Trim(), System.Globalization.NumberStyles.Any, ci, out double pVZ) ||
                        !double.TryParse(p[4].Trim(), System.Globalization.NumberStyles.Any, ci, out double pVR) ||
                        !double.TryParse(p[5].Trim(), System.Globalization.NumberStyles.Any, ci, out double pVP) ||
                        !double.TryParse(p[6].Trim(), System.Globalization.NumberStyles.Any, ci, out double pVW))
                    {
                        return "ERR,INVALID_COORDINATE_NUMBER";
                    }

                    // parameter เสริมสำหรับระบุโหมดเดิน G0/G1 และ Feed
                    string vMoveMode = "G1";
                    // The eighth field sets the move mode only when it is exactly G0 or G1;
                    // anything else keeps G1.
                    if (p.Length >= 8)
                    {
                        string b = p[7].Trim().ToUpperInvariant();
                        if (b == "G0" || b == "G1") vMoveMode = b;
                    }

                    // A ninth field that parses to a number above zero is written to the feed box,
                    // rounded to two decimals, so 1500.456 becomes 1500.46; zero, negative or bad
                    // values leave the feed unchanged.
                    if (p.Length >= 9 && double.TryParse(p[8].Trim(), System.Globalization.NumberStyles.Any, ci, out double pFeed) && pFeed > 0)
                    {
                        if (FluidNC_Feed != null) FluidNC_Feed.Text = pFeed.ToString("0.##", ci);
                    }

                    string statusMsg;
                    // An unreachable or rejected pose returns its status text and records nothing,
                    // so the toolpath only gets points the arm accepted.
                    if (!TrySetTargetToolPosition(pVX, pVY, pVZ, pVR, pVP, pVW, false, out statusMsg))
                    {
                        return "ERR," + statusMsg;
                    }

                    // The point is drawn as a rapid segment for G0 and as a feed segment
                    // otherwise.
                    RecordToolpathPoint3D(pVX, pVY, pVZ, vMoveMode == "G0");

                    // ส่งคำสั่งไปยังบอร์ดทันที เมื่อติ๊กเช็ค Control ON
                    if (checkCont != null && checkCont.Checked)
                    {
                        SendPositionToController(vMoveMode);
                    }

                    return "OK,MOVED";
                }

                // 🌟 ตอบสนองคำสั่ง VISION_WSP จาก Vision เพื่อส่งคำสั่ง WSP (พร้อมพิกัดเสริม)
                if (upperCmd.StartsWith("VISION_WSP,"))
                {
                    if (IsRobotOrWspBusy())
                    {
                        return "BUSY";
                    }
                    // Layout is the keyword, the WSP command, and optionally six pose numbers in
                    // fields 3 to 8. With fewer than eight fields only the command is passed on
                    // and the arm does not move.
                    string[] parts = cmd.Split(',');
                    if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[1]))
                    {
                        return "ERR,MISSING_WSP_COMMAND";
                    }
                    string commandText = parts[1].Trim();

                    if (parts.Length >= 8)
                    {
                        if (!double.TryParse(parts[2].Trim(), System.Globalization.NumberStyles.Any, ci, out double pX) ||
                            !double.TryParse(parts[3].Trim(), System.Globalization.NumberStyles.Any, ci, out double pY) ||
                            !double.TryParse(parts[4].Trim(), System.Globalization.NumberStyles.Any, ci, out double pZ) ||
                            !double.TryParse(parts[5].Trim(), System.Globalization.NumberStyles.Any, ci, out double pR) ||
                            !double.TryParse(parts[6].Trim(), System.Globalization.NumberStyles.Any, ci, out double pP) ||
                            !double.TryParse(parts[7].Trim(), System.Globalization.NumberStyles.Any, ci, out double pW))
                        {
                            return "ERR,INVALID_COORDINATE_NUMBER";
                        }
                        string ikStatusMsg;
                        if (!TrySetTargetToolPosition(pX, pY, pZ, pR, pP, pW, false, out ikStatusMsg))
                        {
                            return "ERR," + ikStatusMsg;
                        }
                        RecordToolpathPoint3D(pX, pY, pZ, false);
                    }

                    // checkPhone is switched on first, because CmdPhone_TextChanged forwards
                    // nothing while it is off.
                    CheckPhone_Checked_true(); // เปิดใช้งาน checkPhone อัตโนมัติ
                    // กำหนดค่าลง CmdPhone ของหน้าต่าง UI โดยตรง
                    if (CmdPhone != null)
                    {
                        // Writing the same text raises no TextChanged, so the handler is called by
                        // hand in that case; the command runs once either way.
                        bool isSameCmd = (CmdPhone.Text == commandText);
                        CmdPhone.Text = commandText;



                        if (isSameCmd)
                        {
                            CmdPhone_TextChanged(CmdPhone, EventArgs.Empty); // โยนสัญญาณเอง เมื่อข้อความไม่เปลี่ยน
                        }
                    }

                    return "OK,WSP," + commandText;
                }

                // 3. ส่งต่อคำสั่งหุ่นยนต์ (Robot Command Router) เช่น "G1|CARD_1"
                // ------------------------------------------------------------------------------------------
                if (cmd.Contains("|"))
                {
                    // Contains guarantees at least two parts: G1|CARD_1 gives the controller
                    // command G1 and the CmdPhone text CARD_1. Text after a second pipe is
                    // ignored.
                    string[] parts = cmd.Split('|');
                    string robotCmd = parts[0];
                    string phoneText = parts[1];

                    // อัปเดตข้อความลง CmdPhone UI
                    if (CmdPhone != null)
                    {
                        bool isSameCmd = (CmdPhone.Text == phoneText);
                        CmdPhone.Text = phoneText;



                        if (isSameCmd)
                        {
                            CmdPhone_TextChanged(CmdPhone, EventArgs.Empty);
                        }
                    }

                    // ส่งคำสั่งหุ่นยนต์ไปยัง Controller
                    if (!string.IsNullOrEmpty(robotCmd)) SendPositionToController(robotCmd);
                }
                else
                {
                    // 4. คำสั่ง Teleoperation สั่งบังคับหุ่นจากมือถือโดยตรง
                    if (cmd == "JOG_X_PLUS")
                    {
                        // The jog uses axis 1 in the positive direction and keeps going until
                        // STOP_JOG releases axis 1.
                        HandleJogMouseDown(1, 1);
                    }
                    else if (cmd == "STOP_JOG")
                    {
                        HandleJogMouseUp(1);
                    }
                    else if (cmd == "EMERGENCY")
                    {
                        // The remote stop goes through the same handler as the button, including
                        // its guard against overlapping resyncs.
                        Emergency_Click(null, null);
                    }
                    else
                    {
                        // ส่งคำสั่งข้อความทั่วไปลง CmdPhone
                        if (CmdPhone != null)
                        {
                            bool isSameCmd = (CmdPhone.Text == cmd);
                            CmdPhone.Text = cmd;



                            if (isSameCmd)
                            {
                                CmdPhone_TextChanged(CmdPhone, EventArgs.Empty);
                            }
                        }
                    }
                }
                // Router, jog and plain CmdPhone commands all end here with null, so the client
                // receives no reply for them.
                return null;
            }
            catch (Exception ex)
            {
                // Errors show an alert on the PC and send nothing back to the client.
                ShowAlert("ProcessMobileCommand Error: " + ex.Message, "PC Debug", MessageBoxIcon.Warning);
                return null;
            }
        }


        /// <summary>
        /// Lets other forms turn phone command forwarding on; a form without checkPhone is left
        /// unchanged.
        /// </summary>
        public void CheckPhone_Checked_true()
        {
            if (checkPhone != null)
                checkPhone.Checked = true;
        }
        public void CheckPhone_Checked_false()
        {
            if (checkPhone != null)
                checkPhone.Checked = false;
        }

        /// <summary>
        /// Public entry for other forms; the handler does not use its sender or arguments, so nulls
        /// are passed.
        /// </summary>
        public void Emergency_STOP()
        {
            Emergency_Click(null, null);
        }
        
        /// <returns>ข้อความใน CmdPhone หรือค่าว่างเมื่อปิด checkPhone</returns>
        /// <summary>
        /// ฟังก์ชันสำหรับอ่านข้อความใน CmdPhone ของหน้า 6-AXIS Arm
        /// </summary>
        public string GetCurrentPhoneCommandText()
        {
            // When no checkPhone control exists the text is still returned, whereas
            // CmdPhone_TextChanged treats a missing checkPhone as off.
            var found = this.Controls.Find("checkPhone", true);
            bool isChecked = true;
            if (found.Length > 0 && found[0] is System.Windows.Forms.CheckBox cb)
            {
                isChecked = cb.Checked;
            }

            if (!isChecked)
            {
                return string.Empty;
            }

            // The text is trimmed; an absent CmdPhone gives an empty string.
            return (CmdPhone != null) ? CmdPhone.Text.Trim() : string.Empty;
        }



        /// <summary>
        /// Acts on a new CmdPhone command while checkPhone is on: passes it to a running FormWPS
        /// and, for an eight-field pose line, moves the arm and appends the pose to an open
        /// FormRecord.
        /// </summary>
        private void CmdPhone_TextChanged(object sender, EventArgs e)
        {
            if (CmdPhone == null || string.IsNullOrEmpty(CmdPhone.Text)) return;

            // checkPhone is looked up by name on each call; if it is missing, forwarding is off.
            var found = this.Controls.Find("checkPhone", true);
            bool isChecked = false;
            if (found.Length > 0 && found[0] is System.Windows.Forms.CheckBox cb)
            {
                isChecked = cb.Checked;
            }

            if (isChecked)
            {
                string cmd = CmdPhone.Text.Trim();
                if (string.IsNullOrEmpty(cmd)) return;

                // 1. ส่งคำสั่งต่อให้หน้า FormWPS Programmable CSV Editor ที่กำลังรันอยู่
                foreach (Form frm in Application.OpenForms)
                {
                    // A running FormWPS that is busy with a file ends the whole handler, so
                    // neither the WSP command nor the pose is applied.
                    if (frm is CSVEditor.FormWPS wpsForm && wpsForm.IsWspRunning)
                    {
                        // ถ้าโปรแกรม WSP กำลังรันชิ้นงานอยู่ ให้ข้ามไป
                        if (wpsForm.IsBusyRunningFile) return;

                        // แยกคำสั่งจากช่องที่ 2 เมื่อมีเครื่องหมายจุลภาค
                        string finalWspCmd = cmd.Contains(",") ? cmd.Split(',')[1].Trim() : cmd;

                        // Worked example: M,PICK,100,50,20,0,90,0 sends PICK to FormWPS; text
                        // without a comma is sent as it is.
                        wpsForm.ProcessExternalCommand(finalWspCmd);
                        break;
                    }
                }

                // 2. พยายาม Parse Command เป็น Robot Position (XYZRPW)
                string[] p = cmd.Split(',');
                // Only lines with at least eight fields are read as a pose: field 2 is the command
                // and fields 3 to 8 the pose, so the example above targets X 100, Y 50, Z 20.
                if (p.Length >= 8)
                {
                    try
                    {
                        var ci = System.Globalization.CultureInfo.InvariantCulture;
                        // Index: 1=คำสั่ง, 2=X, 3=Y, 4=Z, 5=R, 6=P, 7=W
                        double x = double.Parse(p[2], ci);
                        // double.Parse throws on a bad number, so the catch below skips both the
                        // move and the record for that line.
                        double y = double.Parse(p[3], ci);
                        double z = double.Parse(p[4], ci);
                        double r = double.Parse(p[5], ci);
                        double pt = double.Parse(p[6], ci);
                        double w = double.Parse(p[7], ci);

                        // ตั้งค่าเป้าหมายตำแหน่งลงหน้า UI
                        SetTargetToolPosition(x, y, z, r, pt, w);

                        // บันทึกตำแหน่งลงหน้า FormRecord ที่เปิดอยู่
                        string commandType = p[1].Trim();
                        
                        // Only the first open FormRecord receives the line.
                        CSVEditor.FormRecord openRecord = null;
                        foreach (Form frmRec in Application.OpenForms)
                        {
                            if (frmRec is CSVEditor.FormRecord frm)
                            {
                                openRecord = frm;
                                break;
                            }
                        }

                        if (openRecord != null)
                        {
                            // The record gets the raw field text, not the parsed numbers, so
                            // values are stored as the sender wrote them.
                            openRecord.AutoAddLineFromPhone(commandType, p[2], p[3], p[4], p[5], p[6], p[7]);
                        }
                    }
                    catch (Exception ex) 
                    {
                        // Parse and move errors are only written to the console; the UI shows
                        // nothing.
                        Console.WriteLine("Error parsing position from mobile: " + ex.Message);
                    }
                }
            }
        }


        // =========================================================================================

        public void OpenAndStartFormIMC()
        {
            // Opens the IMC diagnostic window through _imcCtrl, which must already exist.
            _imcCtrl.OpenDiagnosticWindow();
        }











        /// <summary>
        /// ฟังก์ชันสำหรับรับค่า Bit String จากกระดาน IMC (ImcKeyTable บิต 0-7) 
        /// แล้วยัดลงใน CmdPhone เพื่อควบคุมหุ่น 6-Axis
        /// พร้อมระบบป้องกันการทำงานซ้ำซ้อนเมื่อค่าเดิมถูกส่งซ้ำ
        /// </summary>
        public void SetCmdPhoneFromIMC(string bitIn0To7Text)
        {
            // Puts the IMC bit text into CmdPhone; a null value is treated as 0.
            if (CmdPhone == null) return;
            string cleanVal = (bitIn0To7Text ?? "0").Trim();

            bool isSameCmd = (CmdPhone.Text == cleanVal);
            CmdPhone.Text = cleanVal;



            // Repeating the same non-zero value runs the command again by calling the handler,
            // since equal text raises no event; 0 and empty mean no command and are never
            // repeated.
            if (isSameCmd && cleanVal != "0" && cleanVal != "")
            {
                CmdPhone_TextChanged(CmdPhone, EventArgs.Empty);
            }
        }




        // =========================================================================================
        // IMC JOG เดินหุ่นยนต์แบบกดค้าง
        // =========================================================================================

        /// <summary>
        /// เริ่ม Jog หุ่นยนต์เมื่อกดค้างปุ่ม Jog ของ IMC ภายนอก
        /// </summary>
        public async void StartExternalImcJog(string axisLetter, int direction)
        {
            // An empty axis letter or a zero direction means the button was released, so this
            // doubles as a stop. A press that repeats the active axis and direction is ignored.
            if (string.IsNullOrEmpty(axisLetter) || direction == 0)
            {
                await StopExternalImcJogAsync();
                return;
            }

            // ป้องกันสั่งรันซ้ำ หากกำลังกด Jog แกนเดียวกันนี้ค้างอยู่แล้ว
            if (_activeImcJogLetter == axisLetter && _activeImcJogDir == direction && _activeImcJogUiAxis != 0) return;

            // หยุดแกนเก่าก่อนถ้ากดเปลี่ยนแกน
            if (_activeImcJogUiAxis != 0)
            {
                // Only one IMC jog runs at a time: a press on another axis stops the current one
                // first.
                await StopExternalImcJogAsync();
            }

            string upperAxis = axisLetter.ToUpperInvariant();
            bool isJointMode = (Joint_Mode != null && Joint_Mode.Checked);

            // 🛑 ป้องกันแกน A/B/C ที่ไม่มีใน SCARA ตาม Mode
            if (IsScaraRobot)
            {
                // On a SCARA arm, tool mode has no A or B rotation and joint mode has no joints 5
                // and 6 (letters B and C), so those presses do nothing.
                if (!isJointMode && (upperAxis == "A" || upperAxis == "B")) return;
                if (isJointMode && (upperAxis == "B" || upperAxis == "C")) return;
            }

            // The letter and direction are stored before the axis is known; an unknown letter
            // leaves _activeImcJogUiAxis at 0, so nothing moves and the next press is not taken as
            // a repeat.
            _activeImcJogLetter = axisLetter;
            _activeImcJogDir = direction;

            if (!isJointMode)
            {
                // Tool mode maps X, Y, Z to UI axes 1 to 3 and the rotations in reverse: C to 4, B
                // to 5, A to 6.
                int uiAxisIndex = 0;
                switch (upperAxis)
                {
                    case "X":
                        uiAxisIndex = 1;
                        break;
                    case "Y":
                        uiAxisIndex = 2;
                        break;
                    case "Z":
                        uiAxisIndex = 3;
                        break;
                    case "A":
                        uiAxisIndex = 6;
                        break;
                    case "B":
                        uiAxisIndex = 5;
                        break;
                    case "C":
                        uiAxisIndex = 4;
                        break;
                }
                if (uiAxisIndex >= 1 && uiAxisIndex <= 6)
                {
                    _activeImcJogUiAxis = uiAxisIndex;
                    await HandleJogMouseDown(uiAxisIndex, direction);
                }
            }
            else // โหมด Joint Mode (R1..R6)
            {
                // In joint mode letters X to C select joints 1 to 6; the matching radioWPos button
                // is checked before JOG_MouseDown is called.
                int jointIndex = 0;
                switch (upperAxis)
                {
                    case "X": jointIndex = 1; if (radioWPos1 != null) radioWPos1.Checked = true; break;
                    case "Y": jointIndex = 2; if (radioWPos2 != null) radioWPos2.Checked = true; break;
                    case "Z": jointIndex = 3; if (radioWPos3 != null) radioWPos3.Checked = true; break;
                    case "A": jointIndex = 4; if (radioWPos4 != null) radioWPos4.Checked = true; break;
                    case "B": jointIndex = 5; if (radioWPos5 != null) radioWPos5.Checked = true; break;
                    case "C": jointIndex = 6; if (radioWPos6 != null) radioWPos6.Checked = true; break;
                }

                // SCARA joint jogs are limited to joints 1 to 4.
                int maxJoints = IsScaraRobot ? 4 : 6;
                if (jointIndex >= 1 && jointIndex <= maxJoints)
                {
                    _activeImcJogUiAxis = jointIndex;
                    Jdirection = direction;
                    JOG_MouseDown();
                }
            }
        }

        /// <summary>
        /// เรียกใช้เมื่อปล่อยปุ่ม Jog ของ IMC เพื่อหยุดการเดินหุ่นยนต์
        /// </summary>
        public void StopExternalImcJog()
        {
            // Synchronous wrapper for callers that cannot await; it starts the stop without
            // waiting for it to finish.
            StopExternalImcJogAsync();
        }

        public async System.Threading.Tasks.Task StopExternalImcJogAsync()
        {
            // The active jog state is cleared before any stop call, so a new press during the stop
            // is not seen as a repeat; the previous axis is kept for the tool-mode release.
            int prevAxis = _activeImcJogUiAxis;
            _activeImcJogUiAxis = 0;
            _activeImcJogLetter = "";
            _activeImcJogDir = 0;
            StopJog();

            // The mode is read at release time, so the release matches the current mode even if
            // the radio buttons changed during the jog.
            bool isJointMode = (Joint_Mode != null && Joint_Mode.Checked);
            if (!isJointMode)
            {
                if (prevAxis >= 1 && prevAxis <= 6)
                {
                    await HandleJogMouseUp(prevAxis);
                }
            }
            else
            {
                // Joint jogs end through the same handler as a mouse release, with a left-button
                // event built for it.
                JOG_MouseUp(this, new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 0, 0, 0));
            }
        }


        /// <summary>
        /// แปลงข้อความค่า Spindle เป็นตัวเลขจำนวนเต็ม
        /// </summary>
        private void RouteSpindleValueToFormIMC(string rawSpindleText)
        {
            // Accepts text like S14 or 14; empty text or text that is not a number after an
            // optional S returns without effect.
            if (string.IsNullOrWhiteSpace(rawSpindleText)) return;
            string trimRaw = rawSpindleText.Trim();
            if (trimRaw.StartsWith("S", StringComparison.OrdinalIgnoreCase))
            {
                trimRaw = trimRaw.Substring(1).Trim(); // หั่น S14 -> 14
            }
            if (!double.TryParse(trimRaw, System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture, out double rawVal)) return;
            // Math.Round rounds halves to even, so 12.5 gives 12 and 13.5 gives 14.
            int spindleVal = (int)Math.Round(rawVal);


        }

        /// <summary>
        /// เขียนค่าลงช่อง Spindle บน Form อย่างปลอดภัยข้าม Thread
        /// </summary>
        private void SetSpindleText(string val)
        {
            // Writes the spindle text box by name, on its own thread, and repeats the spindle
            // follow-up when the text is unchanged.
            var sp = this.Controls.Find("Spindle", true);
            if (sp.Length > 0 && sp[0] is System.Windows.Forms.TextBox spTxt)
            {
                // The same lambda runs directly or through BeginInvoke, so callers from background
                // threads get the same behaviour.
                System.Action updateAction = () =>
                {
                    bool isSame = (spTxt.Text == val);
                    spTxt.Text = val;


                    // Equal text raises no TextChanged, so routing and the PLC write are done
                    // here; the CmdPhone and WSP-wait steps of Spindle_TextChanged run only on a
                    // real change.
                    if (isSame)
                    {
                        // ข้อความเดิมไม่ทำให้เกิด TextChanged จึงส่งค่าต่อเอง
                        RouteSpindleValueToFormIMC(val);
                        WriteSpindleToPlcRegister(registerAddress: 2);
                    }
                };

                if (spTxt.InvokeRequired)
                    spTxt.BeginInvoke(updateAction);
                else
                    updateAction();
            }
        }

        /// <summary>
        /// ตรวจจับการเปลี่ยนค่า Spindle จากกระดาน IMC
        /// </summary>
        private void Spindle_TextChanged(object sender, EventArgs e)
        {
            // Handles every spindle text change: routes the value, mirrors it to CmdPhone without
            // a PLC, writes it to PLC register 2, and can release a WSP program waiting for
            // spindle zero.
            var found = this.Controls.Find("Spindle", true);
            if (!(found.Length > 0 && found[0] is System.Windows.Forms.TextBox spTxt)) return;

            string hardVal = (spTxt.Text ?? "").Trim();
            if (string.IsNullOrEmpty(hardVal)) return;

            // A leading S is removed for parsing only; hardVal keeps the S for CmdPhone and the
            // zero check.
            string trimVal = hardVal.StartsWith("S", StringComparison.OrdinalIgnoreCase) ? hardVal.Substring(1).Trim() : hardVal;

            RouteSpindleValueToFormIMC(hardVal);

            // เมื่อไม่ได้ต่อ PLC ให้สะท้อนค่า Spindle ลง CmdPhone
            if (double.TryParse(trimVal, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double sVal))
            {
                // Without a PLC, values above 1000 are copied to CmdPhone as typed, so S1500 is
                // written as S1500; 0 and 255 write 0. Values from 1 to 1000 other than 255 leave
                // CmdPhone unchanged.
                int spindleInt = (int)Math.Round(sVal);
                if (!IsPlcConnected())
                {
                    if (spindleInt > 1000 && CmdPhone != null) CmdPhone.Text = hardVal;
                    if ((spindleInt == 0 || spindleInt == 255) && CmdPhone != null) CmdPhone.Text = "0";
                }
            }

            // ส่งค่า Spindle ลง D2 ของ PLC เสมอ
            WriteSpindleToPlcRegister(registerAddress: 2);

            // เมื่อต่อ PLC อยู่ ให้ล้างค่า CmdPhone
            if (IsPlcConnected())
            {
                if (CmdPhone != null)
                {
                    CmdPhone.Text = "0";
                }
            }

            // The spindle-zero handshake belongs to WSP programs, so it is skipped during this
            // form's own file runs.
            if (_isFileRunning) return;

            // ทำงานเฉพาะเมื่อโปรแกรม WSP กำลังรอให้ Spindle กลับเป็น 0
            if (!_wspWaitingForSpindleZero) return;

            // ถ้ายังเห็นค่าหมุนไม่ใช่ 0 ให้จดไว้ก่อน แล้วรอจนกว่าจะกลับเป็น 0
            // ค่าที่ถือเป็นศูนย์: "0", "0.0", "0.00", หรือ "S0"
            if (hardVal != "0" && !hardVal.Equals("S0", StringComparison.OrdinalIgnoreCase) && hardVal != "0.0" && hardVal != "0.00")
            {
                _wspHasSeenNonZeroSpindle = true;
            }
            else if (_wspHasSeenNonZeroSpindle && (hardVal == "0" || hardVal.Equals("S0", StringComparison.OrdinalIgnoreCase) || hardVal == "0.0" || hardVal == "0.00"))
            {
                // Zero releases the wait only after a non-zero value was seen, so a spindle
                // already at 0 does not end the wait at once. Both flags are cleared before the
                // notice so it is sent once.
                _wspWaitingForSpindleZero = false;
                _wspHasSeenNonZeroSpindle = false;

                NotifyWspSpindleZero();
            }
        }

        /// <summary>
        /// Tells the first running, busy FormWPS that the spindle has returned to zero.
        /// </summary>
        private void NotifyWspSpindleZero()
        {
            // ค้นหาฟอร์ม FormWPS ที่รันอยู่
            foreach (Form frm in Application.OpenForms)
            {
                if (frm is CSVEditor.FormWPS wpsForm && wpsForm.IsWspRunning && wpsForm.IsBusyRunningFile)
                {
                    wpsForm.OnSpindleZeroReceived();
                    break;
                }
            }
        }

        /// <summary>
        /// อ่านค่า Register จาก PLC (FX3U RS485 หรือ FX2N RS232) แล้วแสดงลง CmdPhone
        /// </summary>
        public string ReadPlcRegisterToCmdPhone(ushort registerAddress = 0)
        {
            // Reads one register from whichever PLC link reports Connected, shows it in CmdPhone
            // when it changed, and returns it as text; any failure returns an empty string.
            bool allowPhoneRead = false;
            ushort rawValue = 0;

            try
            {
                // The FX3U_RS485 link is tried first; the FX2N_RS232 link is used only when
                // FX3U_RS485 is not Connected.
                if (string.Equals(FX3U_RS485, "Connected", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (Fx3U_Modbus.Modbus_Driver.master == null || Fx3U_Modbus.Modbus_Driver._serialPort == null || !Fx3U_Modbus.Modbus_Driver._serialPort.IsOpen)
                        return string.Empty;

                    rawValue = Fx3U_Modbus.Modbus_Driver.readRegister(registerAddress);
                    allowPhoneRead = true;
                }
                else if (string.Equals(FX2N_RS232, "Connected", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (!FX2N_RS232_Driver.IsConnected)
                        return string.Empty;

                    // Addresses 0 to 3 are taken from one block read of four registers starting at
                    // 0; higher addresses use a single register read.
                    if (registerAddress < 4)
                    {
                        var block = FX2N_RS232_Driver.ReadBlock(0, 4);
                        // A short or null block leaves allowPhoneRead false, so the call returns
                        // empty instead of a stale 0.
                        if (block != null && block.Length > registerAddress)
                        {
                            rawValue = block[registerAddress];
                            allowPhoneRead = true;
                        }
                    }
                    else
                    {
                        allowPhoneRead = FX2N_RS232_Driver.TryReadRegister(registerAddress, out rawValue);
                    }
                }

                if (!allowPhoneRead)
                    return string.Empty;

                // The unsigned value is written in plain decimal, 0 to 65535.
                string valStr = rawValue.ToString();

                // 🌟 อัปเดต CmdPhone.Text เมื่อค่าเปลี่ยน
                if (CmdPhone != null && CmdPhone.Text != valStr)
                {
                    // The CmdPhone write is queued on the UI thread when the form has a handle,
                    // since this method may run on a polling thread; the returned value does not
                    // wait for it.
                    if (this.IsHandleCreated && !this.IsDisposed)
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            CmdPhone.Text = valStr;


                        }));
                    }
                    else
                    {
                        CmdPhone.Text = valStr;


                    }
                }

                return valStr;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies the spindle text box value into a PLC register, register 2 by default, on
        /// whichever link reports Connected; nothing is written without a PLC.
        /// </summary>
        public void WriteSpindleToPlcRegister(ushort registerAddress = 2)
        {
            if (!IsPlcConnected()) return;

            try
            {
                // A missing spindle box writes 0.
                string trimVal = "0";
                var sp = this.Controls.Find("Spindle", true);
                if (sp.Length > 0 && sp[0] is System.Windows.Forms.TextBox spDisplay)
                {
                    trimVal = (spDisplay.Text ?? "0").Trim();
                }





                // A leading S is removed before parsing, so S1200 is written as 1200; text that is
                // not a number writes nothing.
                if (trimVal.StartsWith("S", StringComparison.OrdinalIgnoreCase)) trimVal = trimVal.Substring(1).Trim();

                if (double.TryParse(trimVal, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double sVal))
                {
                    // The value is rounded and clamped to the register range: -5 gives 0, 70000
                    // gives 65535, 12.6 gives 13.
                    ushort d2Out = (ushort)Math.Max(0, Math.Min(65535, Math.Round(sVal)));

                    // As in ReadPlcRegisterToCmdPhone, FX3U_RS485 is preferred over FX2N_RS232,
                    // and a closed port skips the write; errors are swallowed.
                    if (string.Equals(FX3U_RS485, "Connected", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (Fx3U_Modbus.Modbus_Driver.master != null && Fx3U_Modbus.Modbus_Driver._serialPort != null && Fx3U_Modbus.Modbus_Driver._serialPort.IsOpen)
                        {
                            Fx3U_Modbus.Modbus_Driver.writeRegister(registerAddress, d2Out);
                        }
                    }
                    else if (string.Equals(FX2N_RS232, "Connected", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (FX2N_RS232_Driver.IsConnected)
                        {
                            FX2N_RS232_Driver.WriteRegister(registerAddress, d2Out);
                        }
                    }
                }
            }
            catch
            {
            }
        }

    }
}
