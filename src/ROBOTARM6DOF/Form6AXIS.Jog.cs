/*
 * Jogs and positions a six-axis arm, or a four-axis SCARA whose joints 5 and 6 are held at zero,
 * both on screen and on a connected motion controller. Joint jogging changes one joint value
 * directly. Tool jogging steps a Cartesian X/Y/Z/A/B/C target in jogTargetPos and accepts it only
 * if inverse kinematics succeeds. Each accepted move is written to _targetJoints, Apos and
 * Machine.Element[n].Valeur_axe, shown in the UI, and redrawn by invalidating glControl1; these
 * arrays use index 0..5 while Machine.Element uses 1..NB_axe. When checkCont is checked and
 * _imcCtrl is connected, moves go to the controller, and ForceSyncPCToBoard later copies the
 * controller's reported positions back onto the UI thread. Continuous jog repeats steps on
 * jogTimer ticks until StopJog clears currentJogAxis.
 */
using System;
using System.Windows.Forms;
using System.Globalization;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using System.Net.NetworkInformation;

using Modbus.Device;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ROBOTARM6DOF
{
    public partial class Form6AXIS : Form
    {
        /// <summary>
        /// Fire-and-forget: callers do not await this, so an exception from the controller is
        /// shown as an alert here.
        /// </summary>
        private async void SendPositionToController(string cmdType = "G1")
        {
            // A null checkCont does not block sending; only an unchecked one does.
            // _isSendingPosition drops any call that arrives while an earlier one is still
            // running, such as during the awaited G92 path, so that position is lost, not queued.
            if (checkCont != null && !checkCont.Checked) return;
            if (_isSendingPosition) return;

            try
            {
                _isSendingPosition = true;
                if (_imcCtrl != null && _imcCtrl.IsConnected)
                {
                    // Always six values; SCARA sends zero for joints 5 and 6 whatever
                    // _targetJoints holds.
                    double[] joints = new double[]
                    {
                        _targetJoints[0], _targetJoints[1], _targetJoints[2],
                        _targetJoints[3], IsScaraRobot ? 0.0 : _targetJoints[4], IsScaraRobot ? 0.0 : _targetJoints[5]
                    };
                    double feedVal = GetCurrentFeedRate();

                    // For G92 the joint array goes to SetZeroAllAxes. After an 80 ms pause the
                    // controller position is read back with forceSyncTpos true, so every joint
                    // mirror and TPos box takes the board's values.
                    if (cmdType == "G92")
                    {
                        _imcCtrl.SetZeroAllAxes(joints);
                        await System.Threading.Tasks.Task.Delay(80);
                        await ForceSyncPCToBoard(true);
                    }
                    else
                    {
                        // Any other command type is a linear move; the last argument is true only
                        // for "G0".
                        _imcCtrl.MoveLinear6Axis(joints, feedVal, cmdType == "G0");
                    }
                }
            }
            catch (Exception ex)
            {
                // The finally block clears the busy flag even after this alert, so a failed send
                // does not block later ones.
                ShowAlert("ส่งคำสั่งไปยังคอนโทรลเลอร์ไม่สำเร็จ: " + ex.Message, "Controller Error", MessageBoxIcon.Error);
            }
            finally
            {
                _isSendingPosition = false;
            }
        }

        /// <summary>
        /// Links trackBarN to axis N. Slider integers are hundredths of a unit, so limits
        /// -135.5..135.5 become -13550..13550, SmallChange is 1.00 and LargeChange is 5.00. Both
        /// limits being zero means no range is set, and the slider falls back to ±180. Removing the
        /// Scroll handler before adding it stops repeated calls from attaching it twice. Tag
        /// carries the axis number that AxisTrackBar_Scroll reads.
        /// </summary>
        private void BindAxisControls()
        {
            if (Machine == null || Machine.Element == null) return;
            for (int n = 1; n <= Machine.NB_axe; n++)
            {
                if (Machine.Element.Length <= n || Machine.Element[n] == null) continue;
                var tbs = this.Controls.Find("trackBar" + n, true);
                if (tbs.Length > 0 && tbs[0] is TrackBar tb)
                {
                    double mini = Machine.Element[n].MiniAxe;
                    double maxi = Machine.Element[n].MaxiAxe;
                    if (mini == 0 && maxi == 0) { mini = -180.0; maxi = 180.0; }
                    tb.Minimum = (int)(mini * 100);
                    tb.Maximum = (int)(maxi * 100);
                    tb.SmallChange = 100;
                    tb.LargeChange = 500;
                    tb.Tag = n;
                    tb.Scroll -= new EventHandler(AxisTrackBar_Scroll);
                    tb.Scroll += new EventHandler(AxisTrackBar_Scroll);
                }
            }
        }

        /// <summary>
        /// Turns the slider value back into units (4550 → 45.5) and writes it to all three joint
        /// mirrors, then recomputes forward kinematics so the TPos boxes follow. Nothing is sent to
        /// the controller here.
        /// </summary>
        private void AxisTrackBar_Scroll(object sender, EventArgs e)
        {
            if (!(sender is TrackBar tb) || !(tb.Tag is int axisIndex)) return;
            // SCARA has no axes 5 and 6, so those sliders are ignored.
            if (IsScaraRobot && axisIndex > 4) return;
            if (!(Machine != null && Machine.Element != null && Machine.Element.Length > axisIndex) || Machine.Element[axisIndex] == null) return;

            double val = tb.Value / 100.0;
            _targetJoints[axisIndex - 1] = val;
            Apos[axisIndex - 1] = val;
            Machine.Element[axisIndex].Valeur_axe = val;
            SyncKinematicsLastJoints(_targetJoints);
            SetJointUIText(axisIndex, val);
            UpdateSingularityVisualIndicator(_targetJoints, false);
            if (glControl1 != null) glControl1.Invalidate();
            UpdateAbsolutePositionUI(true);
        }

        /// <summary>
        /// radioButton7 is the continuous-jog choice; the other step radios give discrete
        /// increments.
        /// </summary>
        private bool IsContinuousJogSelected()
        {
            return radioButton7 != null && radioButton7.Checked;
        }

        /// <summary>
        /// The first checked radio wins, and 1.0 is returned when none is checked.
        /// </summary>
        private double GetSelectedJogStep()
        {
            if (radioButton1 != null && radioButton1.Checked) return 0.1;
            if (radioButton2 != null && radioButton2.Checked) return 1.0;
            if (radioButton3 != null && radioButton3.Checked) return 5.0;
            if (radioButton4 != null && radioButton4.Checked) return 10.0;
            if (radioButton5 != null && radioButton5.Checked) return 50.0;
            if (radioButton6 != null && radioButton6.Checked) return 100.0;
            if (radioButton7 != null && radioButton7.Checked) return 2000.0;
            return 1.0;
        }

        /// <summary>
        /// Continuous simulation steps depend on feed rate: 3000 gives 3000/60*0.05 = 2.5, 60000
        /// gives 50 capped at 10, and 0 gives 0 raised to the 0.5 floor. Otherwise the discrete
        /// step is used.
        /// </summary>
        private double GetSimulationStep()
        {
            if (IsContinuousJogSelected())
            {
                double feed = GetCurrentFeedRate();
                return Math.Max(0.5, Math.Min(10.0, (feed / 60.0) * 0.05));
            }
            return GetSelectedJogStep();
        }

        /// <summary>
        /// Both arrays list buttons in axis order 1..6, so index i pairs the minus and plus buttons
        /// of axis i+1. axisIndex is declared inside the loop body, so each lambda captures its own
        /// value.
        /// </summary>
        private void BindJogMouseEvents()
        {
            Button[] minusButtons = { JOG_N1, button2, button4, button6, button8, button10 };
            Button[] plusButtons = { JOG_P1, button1, button3, button5, button7, button9 };

            for (int i = 0; i < 6; i++)
            {
                int axisIndex = i + 1;

                if (minusButtons[i] != null)
                {
                    minusButtons[i].MouseDown += async (s, ev) =>
                    {
                        if (ev.Button == MouseButtons.Left) await HandleJogMouseDown(axisIndex, -1);
                    };
                    minusButtons[i].MouseUp += async (s, ev) =>
                    {
                        if (ev.Button == MouseButtons.Left) await HandleJogMouseUp(axisIndex);
                    };
                    // Leaving the button while held only stops the repeat timer through StopJog;
                    // the controller cancel in HandleJogMouseUp runs only on MouseUp.
                    minusButtons[i].MouseLeave += (s, ev) =>
                    {
                        if (jogTimer != null && jogTimer.Enabled) StopJog();
                    };
                }

                if (plusButtons[i] != null)
                {
                    plusButtons[i].MouseDown += async (s, ev) =>
                    {
                        if (ev.Button == MouseButtons.Left) await HandleJogMouseDown(axisIndex, 1);
                    };
                    plusButtons[i].MouseUp += async (s, ev) =>
                    {
                        if (ev.Button == MouseButtons.Left) await HandleJogMouseUp(axisIndex);
                    };
                    plusButtons[i].MouseLeave += (s, ev) =>
                    {
                        if (jogTimer != null && jogTimer.Enabled) StopJog();
                    };
                }
            }
        }

        /// <summary>
        /// Maps the work-position radios to axis 1..6 and its letter. With none checked it returns
        /// 0 and an empty letter, which JOG_MouseDown treats as nothing to jog.
        /// </summary>
        private int GetSelectedJointRadio(out string axisLetter)
        {
            axisLetter = "";
            if (radioWPos1 != null && radioWPos1.Checked) { axisLetter = "X"; return 1; }
            else if (radioWPos2 != null && radioWPos2.Checked) { axisLetter = "Y"; return 2; }
            else if (radioWPos3 != null && radioWPos3.Checked) { axisLetter = "Z"; return 3; }
            else if (radioWPos4 != null && radioWPos4.Checked) { axisLetter = "A"; return 4; }
            else if (radioWPos5 != null && radioWPos5.Checked) { axisLetter = "B"; return 5; }
            else if (radioWPos6 != null && radioWPos6.Checked) { axisLetter = "C"; return 6; }
            return 0;
        }

        /// <summary>
        /// Adds direction*step to the joint target. If that leaves a configured range, the move is
        /// refused, not clamped: with MaxiAxe 90, value 89.5 and step 1, the target 90.5 stops the
        /// jog and the joint stays at 89.5.
        /// </summary>
        private void ExecuteSingleJointJogSimulation(int axisIndex, int direction)
        {
            if (IsScaraRobot && axisIndex > 4) return;
            if (!(Machine != null && Machine.Element != null) || !(Machine.Element.Length > axisIndex)) return;
            Element3D joint = Machine.Element[axisIndex];
            if (joint == null) return;

            double step = GetSimulationStep();
            double targetVal = _targetJoints[axisIndex - 1] + (direction * step);

            // Both limits zero means no range is set, so any value is accepted.
            if (joint.MiniAxe != 0 || joint.MaxiAxe != 0)
            {
                if (targetVal < joint.MiniAxe || targetVal > joint.MaxiAxe)
                {
                    // The alert appears only for incremental jogging, so a held continuous jog
                    // stops quietly at the limit. Type_axe 2 is shown in mm, every other type in
                    // degrees.
                    bool showLimitAlert = !IsContinuousJogSelected();
                    StopJog();
                    if (showLimitAlert)
                    {
                        string unit = (joint.Type_axe == 2) ? "mm" : "deg";
                        ShowAlert($"แกนที่ {axisIndex} ({joint.Name}) เกินระยะปลอดภัย: {joint.MiniAxe} ถึง {joint.MaxiAxe} {unit}", "Software Limit", MessageBoxIcon.Warning);
                    }
                    return;
                }
            }

            _targetJoints[axisIndex - 1] = targetVal;
            Apos[axisIndex - 1] = targetVal;
            joint.Valeur_axe = targetVal;
            SyncKinematicsLastJoints(_targetJoints);
            SetJointUIText(axisIndex, targetVal);
            UpdateSingularityVisualIndicator(_targetJoints, false);
            if (glControl1 != null) glControl1.Invalidate();
            UpdateAbsolutePositionUI(true);
        }

        /// <summary>
        /// Only the left button starts a jog; Jdirection holds the sign for the shared handler.
        /// </summary>
        private void JOGP_MouseDown(object sender, MouseEventArgs e) { if (e.Button != MouseButtons.Left) return; Jdirection = 1; JOG_MouseDown(); }
        private void JOGN_MouseDown(object sender, MouseEventArgs e) { if (e.Button != MouseButtons.Left) return; Jdirection = -1; JOG_MouseDown(); }
        private void JOGP_MouseUp(object sender, MouseEventArgs e) { JOG_MouseUp(sender, e); }
        private void JOGN_MouseUp(object sender, MouseEventArgs e) { JOG_MouseUp(sender, e); }

        /// <summary>
        /// Forces joint mode so that JogTimer_Tick sends repeat ticks to
        /// ExecuteSingleJointJogSimulation.
        /// </summary>
        private void JOG_MouseDown()
        {
            if (Joint_Mode != null && !Joint_Mode.Checked)
            {
                Joint_Mode_Click(null, null);
            }

            string dummyLetter;
            int axisIndex = GetSelectedJointRadio(out dummyLetter);
            if (axisIndex == 0 || string.IsNullOrEmpty(dummyLetter)) return;
            if (IsScaraRobot && axisIndex > 4) return;

            bool isControlOn = (checkCont != null && checkCont.Checked);

            if (!isControlOn)
            {
                // 🔵 SIMULATION MODE
                currentJogAxis = axisIndex;
                currentJogDir = Jdirection;
                // The first step is applied at once on press, and the timer adds the rest only in
                // continuous mode.
                ExecuteSingleJointJogSimulation(axisIndex, Jdirection);
                if (IsContinuousJogSelected() && currentJogAxis != 0 && jogTimer != null)
                {
                    jogTimer.Start();
                }
            }
            else
            {
                // 🟢 ROBOT MODE (Continuous / Incremental)
                if (_imcCtrl != null && _imcCtrl.IsConnected)
                {
                    double step = GetSelectedJogStep();
                    double moveDist = step * Jdirection;
                    double feedVal = GetCurrentFeedRate();
                    int ch = axisIndex - 1;

                    if (IsContinuousJogSelected())
                    {
                        // 🟢 lock direction at press time
                        _imcCtrl.StartJogVelocity(ch, Jdirection, feedVal);
                    }
                    else
                    {
                        // An incremental hardware step starts from the controller's pulse count
                        // converted to an angle, not from the UI. Unlike simulation, the target is
                        // clamped to the range: current 88, step 5, max 90 sends 90.
                        double curDeg = _imcCtrl.PulseToAngle(ch, _imcCtrl.CurPosPulses[ch]);
                        double targetDeg = curDeg + moveDist;

                        if (Machine != null && Machine.Element != null && Machine.Element.Length > axisIndex && Machine.Element[axisIndex] != null)
                        {
                            Element3D joint = Machine.Element[axisIndex];
                            if (joint.MiniAxe != 0 || joint.MaxiAxe != 0)
                            {
                                targetDeg = Math.Max(joint.MiniAxe, Math.Min(joint.MaxiAxe, targetDeg));
                            }
                        }
                        _targetJoints[ch] = targetDeg;
                        Apos[ch] = targetDeg;
                        _imcCtrl.MoveSingleAxisAbs(ch, targetDeg, feedVal);
                    }
                    // Runs after both hardware branches so the display keeps tracking the moving
                    // axis.
                    StartPositionSyncLoop();
                }
            }
        }

        /// <summary>
        /// wasCont is read before StopJog so the controller branch knows which jog kind ended.
        /// </summary>
        private async void JOG_MouseUp(object sender, MouseEventArgs e)
        {
            bool wasCont = IsContinuousJogSelected();
            StopJog();

            bool isControlOn = (checkCont != null && checkCont.Checked);
            if (!isControlOn)
            {
                if (glControl1 != null) glControl1.Invalidate();
                UpdateAbsolutePositionUI(true);
                return;
            }

            if (_imcCtrl != null && _imcCtrl.IsConnected)
            {
                if (wasCont)
                {
                    string dummyLetter;
                    // The axis comes from the radios again, not from a value saved at press, and
                    // only axes valid for the robot type get StopJogVelocity.
                    int axisIndex = GetSelectedJointRadio(out dummyLetter);
                    int maxAxes = IsScaraRobot ? 4 : 6;
                    if (axisIndex >= 1 && axisIndex <= maxAxes)
                    {
                        _imcCtrl.StopJogVelocity(axisIndex - 1);
                        await System.Threading.Tasks.Task.Delay(60);
                    }
                }
                // The 60 ms pause lets the stop take effect before positions are read back with
                // forceSyncTpos true.
                await ForceSyncPCToBoard(true);
            }
        }

        // 🟢 หยุดทันทีโดยไม่เรียก CancelJogMovement ซ้ำ
        private async void REFRESH_Click(object sender, EventArgs e)
        {
            // In simulation this only ends the timer and redraws; with the controller on, it also
            // sends EmergencyStop and resyncs.
            StopJog(); // หยุดแค่ครั้งเดียว

            bool isControlOn = (checkCont != null && checkCont.Checked);
            if (!isControlOn)
            {
                if (glControl1 != null) glControl1.Invalidate();
                UpdateAbsolutePositionUI(true);
                return;
            }

            if (_imcCtrl != null && _imcCtrl.IsConnected)
            {
                _imcCtrl.EmergencyStop();
                await System.Threading.Tasks.Task.Delay(60);
                await ForceSyncPCToBoard(true);
            }
        }

        /// <summary>
        /// Tool-mode entry point from the per-axis buttons. It switches to tool mode first because
        /// StartJog and ExecuteSingleJogStep return early without it. All work is synchronous, so a
        /// completed task is returned.
        /// </summary>
        private Task HandleJogMouseDown(int axisIndex, int direction)
        {
            if (Tool_Mode != null && !Tool_Mode.Checked)
            {
                Tool_Mode_Click(null, null);
            }
            if (IsScaraRobot && axisIndex != 1 && axisIndex != 2 && axisIndex != 3 && axisIndex != 4)
            {
                return Task.CompletedTask;
            }
            StartJog(axisIndex, direction);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only a continuous jog with the controller on needs the EmergencyStop and resync; an
        /// incremental step has already been sent as one move.
        /// </summary>
        private async Task HandleJogMouseUp(int axisIndex)
        {
            bool wasContinuous = IsContinuousJogSelected();
            StopJog();
            if (checkCont != null && checkCont.Checked && wasContinuous)
            {
                await CancelJogMovement(true);
            }
        }

        private async Task CancelJogMovement(bool forceSyncTpos = false)
        {
            if (checkCont != null && !checkCont.Checked) return;
            if (_imcCtrl != null && _imcCtrl.IsConnected)
            {
                _imcCtrl.EmergencyStop();
                await Task.Delay(60);
                await ForceSyncPCToBoard(forceSyncTpos);
            }
        }

        /// <summary>
        /// Copies the controller's position back to the PC side. When the controller read fails,
        /// the Wpos text boxes are used instead, and any box that does not parse leaves its value
        /// at 0.
        /// </summary>
        private async Task ForceSyncPCToBoard(bool forceSyncTpos = false)
        {
            if (checkCont != null && !checkCont.Checked) return;

            // SyncControllerPosition is awaited, then a 30 ms pause, before the degree read.
            await SyncControllerPosition();
            await Task.Delay(30);

            var ci = System.Globalization.CultureInfo.InvariantCulture;
            double[] currentWPos = new double[6];
            double[] actualDeg;

            if (_imcCtrl != null && _imcCtrl.IsConnected && _imcCtrl.ReadPositionsDeg(out actualDeg, out _))
            {
                Array.Copy(actualDeg, currentWPos, 6);
            }
            else
            {
                if (Wpos1 != null) double.TryParse(Wpos1.Text, System.Globalization.NumberStyles.Any, ci, out currentWPos[0]);
                if (Wpos2 != null) double.TryParse(Wpos2.Text, System.Globalization.NumberStyles.Any, ci, out currentWPos[1]);
                if (Wpos3 != null) double.TryParse(Wpos3.Text, System.Globalization.NumberStyles.Any, ci, out currentWPos[2]);
                if (Wpos4 != null) double.TryParse(Wpos4.Text, System.Globalization.NumberStyles.Any, ci, out currentWPos[3]);
                if (Wpos5 != null) double.TryParse(Wpos5.Text, System.Globalization.NumberStyles.Any, ci, out currentWPos[4]);
                if (Wpos6 != null) double.TryParse(Wpos6.Text, System.Globalization.NumberStyles.Any, ci, out currentWPos[5]);
            }

            // 🟢 ล็อกแกน 5, 6 เป็น 0 สำหรับ SCARA ก่อนส่งค่ากลับขึ้น UI
            if (IsScaraRobot)
            {
                currentWPos[4] = 0.0;
                currentWPos[5] = 0.0;
            }

            // UI changes go through BeginInvoke and are not awaited, so this method can return
            // before the UI is updated. If the handle is missing or the form is disposed, the
            // values are discarded.
            if (this.IsHandleCreated && !this.IsDisposed)
            {
                this.BeginInvoke((Action)(() =>
                {
                    if (Machine == null || Machine.Element == null) return;
                    // With forceSyncTpos, every joint mirror is overwritten from the read-back and
                    // the TPos boxes are rebuilt by forward kinematics. Without it, the values go
                    // to UpdatePCFromWPos, and TPos is refreshed only in joint mode.
                    if (forceSyncTpos)
                    {
                        for (int n = 1; n <= Machine.NB_axe; n++)
                        {
                            if (Machine.Element.Length > n && Machine.Element[n] != null)
                            {
                                Machine.Element[n].Valeur_axe = currentWPos[n - 1];
                                _targetJoints[n - 1] = currentWPos[n - 1];
                                Apos[n - 1] = currentWPos[n - 1];
                                SetJointUIText(n, currentWPos[n - 1]);
                            }
                        }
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
                    }
                    else
                    {
                        UpdatePCFromWPos(currentWPos);
                        UpdateAbsolutePositionUI(false);
                    }
                }));
            }
        }

        /// <summary>
        /// Tool jog starts from what the TPos boxes show, copied into jogTargetPos, Tpos and
        /// _tposBackup; a box that does not parse keeps its previous values. Joint values come from
        /// the UI, with _targetJoints as the fallback, so IK is seeded from the displayed pose.
        /// </summary>
        private void StartJog(int axisIndex, int direction)
        {
            if (Tool_Mode != null && !Tool_Mode.Checked) return;

            currentJogAxis = axisIndex;
            currentJogDir = direction;

            var ci = System.Globalization.CultureInfo.InvariantCulture;
            for (int n = 0; n < 6; n++)
            {
                var ctrls = this.Controls.Find("TPos" + (n + 1).ToString(), true);
                if (ctrls.Length > 0 && ctrls[0] is TextBox tp && double.TryParse(tp.Text, NumberStyles.Any, ci, out double v))
                {
                    jogTargetPos[n] = v;
                    _tposBackup[n] = v;
                    Tpos[n] = v;
                }

                double liveAngle = GetJointUIValue(n + 1, _targetJoints[n]);
                _aposBackup[n] = liveAngle;
                _targetJoints[n] = liveAngle;
                Apos[n] = liveAngle;
            }

            // The first step runs at once, and the timer repeats it only in continuous mode.
            ExecuteSingleJogStep();

            if (IsContinuousJogSelected() && currentJogAxis != 0 && jogTimer != null)
            {
                jogTimer.Start();
            }
        }

        /// <summary>
        /// Zeroing currentJogAxis turns any tick already queued into a no-op.
        /// </summary>
        private void StopJog()
        {
            if (jogTimer != null) jogTimer.Stop();
            currentJogAxis = 0;
            currentJogDir = 0;
        }

        private void JogTimer_Tick(object sender, EventArgs e)
        {
            if (currentJogAxis == 0) return;

            // The mode is checked on each tick, so joint and tool jogging share one timer.
            if (Joint_Mode != null && Joint_Mode.Checked)
            {
                ExecuteSingleJointJogSimulation(currentJogAxis, currentJogDir);
            }
            else
            {
                ExecuteSingleJogStep();
            }
        }

        /// <summary>
        /// Moves one Cartesian component (index 0..5 = X, Y, Z, A, B, C) by one step; for example Z
        /// 200 with direction -1 and step 5 becomes 195.
        /// </summary>
        private void ExecuteSingleJogStep()
        {
            if (currentJogAxis < 1 || currentJogAxis > 6) return;
            if (Tool_Mode != null && !Tool_Mode.Checked) return;

            var ci = System.Globalization.CultureInfo.InvariantCulture;
            bool isControlOn = (checkCont != null && checkCont.Checked);
            double dynamicStep = GetSimulationStep();
            string mode = GetSelectedGCodeMode();

            double oldVal = jogTargetPos[currentJogAxis - 1];
            jogTargetPos[currentJogAxis - 1] += (currentJogDir * dynamicStep);

            ExtractABCFromUIArray(jogTargetPos, out double a, out double b, out double c);
            // Warnings appear only for incremental steps so a held continuous jog does not raise
            // repeated dialogs.
            bool success = CalculateInverseKinematics(jogTargetPos[0], jogTargetPos[1], jogTargetPos[2], a, b, c, !IsContinuousJogSelected());

            if (success)
            {
                // Only the jogged component of Tpos is updated, while every TPos box is rewritten
                // from jogTargetPos.
                Tpos[currentJogAxis - 1] = jogTargetPos[currentJogAxis - 1];

                for (int n = 0; n < 6; n++)
                {
                    var ctrls = this.Controls.Find("TPos" + (n + 1).ToString(), true);
                    if (ctrls.Length > 0 && ctrls[0] is TextBox tb) tb.Text = jogTargetPos[n].ToString("F2", ci);
                }

                if (isControlOn)
                {
                    // Fire-and-forget; if a previous send is still busy, this position is dropped.
                    SendPositionToController(mode);
                }
            }
            else
            {
                // On failure the component is restored and the jog stops, so later ticks cannot
                // push the target further past a reachable pose.
                jogTargetPos[currentJogAxis - 1] = oldVal;
                StopJog();
            }
        }

        /// <summary>
        /// Same as the full overload, with warnings shown.
        /// </summary>
        public bool CalculateInverseKinematics(double targetX, double targetY, double targetZ, double targetA, double targetB, double targetC)
        {
            return CalculateInverseKinematics(targetX, targetY, targetZ, targetA, targetB, targetC, true);
        }

        /// <summary>
        /// Checks in order: safety zone on X/Y/Z, then IK seeded from _targetJoints, then every
        /// solved joint against its range. All checks run before anything is written, so a rejected
        /// target leaves joint state and UI unchanged.
        /// </summary>
        public bool CalculateInverseKinematics(double targetX, double targetY, double targetZ, double targetA, double targetB, double targetC, bool showWarning)
        {
            if (Machine == null || Machine.Element == null) return false;
            if ((IsScaraRobot && kinematicsScara == null) || (!IsScaraRobot && kinematics == null)) return false;

            // 🟢 SAFETY ZONE: เช็คพิกัดเป้าหมาย
            if (!CheckSafetyZone(targetX, targetY, targetZ, out string safetyErr))
            {
                if (showWarning)
                {
                    ShowAlert("พิกัดเป้าหมายถูกยกเลิก (Safety Zone)!\n\n" + safetyErr,
                        "Safety Zone Limit", MessageBoxIcon.Warning);
                }
                return false;
            }

            bool success = CalculateRobotIK(targetX, targetY, targetZ, targetA, targetB, targetC, _targetJoints, out double[] solvedJointsDeg, true);

            if (success && solvedJointsDeg != null && solvedJointsDeg.Length >= 6)
            {
                // 🟢 SOFTWARE HARD LIMIT CHECK (BLOCK COMMAND)
                for (int n = 1; n <= Machine.NB_axe; n++)
                {
                    if (Machine.Element.Length <= n || Machine.Element[n] == null) continue;

                    double val = solvedJointsDeg[n - 1];

                    // A NaN or infinite joint is rejected without a warning, even when showWarning
                    // is true.
                    if (double.IsNaN(val) || double.IsInfinity(val)) return false;

                    double mini = Machine.Element[n].MiniAxe;
                    double maxi = Machine.Element[n].MaxiAxe;

                    // Zero for both limits means the axis has no range and is not checked.
                    if (mini != 0 || maxi != 0)
                    {
                        if (val < mini || val > maxi)
                        {
                            if (showWarning)
                            {
                                string unit = (Machine.Element[n].Type_axe == 2) ? "mm" : "deg";
                                ShowAlert($"พิกัดเป้าหมายถูกยกเลิก!\n\nแกนที่ {n} ({Machine.Element[n].Name}) จะต้องเคลื่อนที่ไปที่ {val:F2} {unit}\nซึ่งเกินระยะปลอดภัยที่คุณตั้งไว้: {mini} ถึง {maxi} {unit}",
                                    "Software Limit Error", MessageBoxIcon.Warning);
                            }
                            return false;
                        }
                    }
                }

                // Commits the solved joints to all mirrors and labels only after every joint has
                // passed.
                for (int n = 1; n <= Machine.NB_axe; n++)
                {
                    Element3D joint = Machine.Element[n];
                    if (joint == null) continue;
                    _targetJoints[n - 1] = solvedJointsDeg[n - 1];
                    Apos[n - 1] = solvedJointsDeg[n - 1];
                    joint.Valeur_axe = solvedJointsDeg[n - 1];
                    SetJointUIText(n, joint.Valeur_axe);
                }

                // SCARA keeps joints 5 and 6 at zero in the mirrors whatever the solver returned.
                if (IsScaraRobot)
                {
                    _targetJoints[4] = 0.0;
                    _targetJoints[5] = 0.0;
                    Apos[4] = 0.0;
                    Apos[5] = 0.0;
                }

                // 🟢 WRIST INDICATOR & Gimbal Lock
                UpdateSingularityVisualIndicator(solvedJointsDeg, (!IsScaraRobot && kinematics != null && kinematics.LastWristLockApplied));
                
                if (glControl1 != null) glControl1.Invalidate();
                // Called without force, so the TPos boxes are refreshed here only in joint mode.
                UpdateAbsolutePositionUI();
                return true;
            }
            return false;
        }

        // ยืม IK เพื่อเซฟลงแคม ไม่ควบคุมจริง
        public double[] ConvertTPosToAPos_ForCAM(double targetX, double targetY, double targetZ, double targetA, double targetB, double targetC)
        {
            // Solves IK for CAM output without the safety zone, limit checks or any state change.
            // On failure it returns six zeros.
            if (CalculateRobotIK(targetX, targetY, targetZ, targetA, targetB, targetC, _targetJoints, out double[] res, false))
            {
                return new double[] { res[0], res[1], res[2], res[3], res[4], res[5] };
            }
            return new double[6];
        }

        /// <summary>
        /// Forward kinematics uses Machine.Element values, not _targetJoints; missing elements
        /// count as 0. X/Y/Z labels always update.
        /// </summary>
        private void UpdateAbsolutePositionUI(bool forceUpdate = false)
        {
            if (Machine == null || Machine.Element == null) return;

            double[] currentJoints = new double[6];
            for (int n = 0; n < 6; n++)
            {
                if (Machine.Element.Length > n + 1 && Machine.Element[n + 1] != null)
                {
                    currentJoints[n] = Machine.Element[n + 1].Valeur_axe;
                }
            }

            // 🟢 ปรับใช้ CalculateRobotFK สำหรับการอัปเดต UI แบบ Real-time
            bool success = CalculateRobotFK(currentJoints, out double tx, out double ty, out double tz, out double ta, out double tb, out double tc);

            if (success)
            {
                var ci = System.Globalization.CultureInfo.InvariantCulture;
                var cAx = this.Controls.Find("AxeAbsolu_X", true);
                if (cAx.Length > 0) cAx[0].Text = tx.ToString("F2", ci);
                var cAy = this.Controls.Find("AxeAbsolu_Y", true);
                if (cAy.Length > 0) cAy[0].Text = ty.ToString("F2", ci);
                var cAz = this.Controls.Find("AxeAbsolu_Z", true);
                if (cAz.Length > 0) cAz[0].Text = tz.ToString("F2", ci);

                // TPos follows the joints in joint mode or when forced; in tool mode TPos is the
                // user's target and is left alone.
                bool refreshTpos = false;
                if (Joint_Mode != null && Joint_Mode.Checked) refreshTpos = true;
                if (forceUpdate) refreshTpos = true;

                if (refreshTpos)
                {
                    double[] uiArray = BuildUIArrayFromToolXYZABC(tx, ty, tz, ta, tb, tc);

                    for (int n = 1; n <= 6; n++)
                    {
                        Tpos[n - 1] = uiArray[n - 1];
                        jogTargetPos[n - 1] = uiArray[n - 1];
                        var ctrls = this.Controls.Find("TPos" + n.ToString(), true);
                        // A focused box is not rewritten so typing is not overwritten, but Tpos
                        // and jogTargetPos still take the computed value.
                        if (ctrls.Length > 0 && ctrls[0] is TextBox tp && !tp.Focused)
                        {
                            tp.Text = uiArray[n - 1].ToString("F2", ci);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public entry to forward kinematics for callers outside this form.
        /// </summary>
        public bool CalculateFK_Public(double[] jointAngles, out double toolX, out double toolY, out double toolZ, out double toolA, out double toolB, out double toolC)
        {
            return CalculateRobotFK(jointAngles, out toolX, out toolY, out toolZ, out toolA, out toolB, out toolC);
        }

        /// <summary>
        /// Error codes are "SAFETY_ZONE: " plus the zone message, or "IK_UNREACHABLE_OR_LIMIT" for
        /// a solve or range failure. The zone is checked here and again inside
        /// CalculateInverseKinematics.
        /// </summary>
        public bool TrySetTargetToolPosition(double targetX, double targetY, double targetZ, double targetA, double targetB, double targetC, bool showWarning, out string errorMsg)
        {
            errorMsg = string.Empty;

            // 🟢 SAFETY ZONE: เช็คพิกัดเป้าหมาย (X,Y,Z) ก่อนคำนวณ IK
            if (!CheckSafetyZone(targetX, targetY, targetZ, out string safetyErr))
            {
                errorMsg = "SAFETY_ZONE: " + safetyErr;
                if (showWarning)
                {
                    ShowAlert("พิกัดเป้าหมายถูกยกเลิก (Safety Zone)!\n\n" + safetyErr,
                        "Safety Zone Limit", MessageBoxIcon.Warning);
                }
                return false;
            }

            bool ikSuccess = CalculateInverseKinematics(targetX, targetY, targetZ, targetA, targetB, targetC, showWarning);
            if (!ikSuccess)
            {
                errorMsg = "IK_UNREACHABLE_OR_LIMIT";
                return false;
            }

            var ci = System.Globalization.CultureInfo.InvariantCulture;
            // The boxes show the requested target, not a forward-kinematics result, and are
            // written even when focused.
            double[] uiArray = BuildUIArrayFromToolXYZABC(targetX, targetY, targetZ, targetA, targetB, targetC);

            for (int i = 0; i < 6; i++)
            {
                Tpos[i] = uiArray[i];
                jogTargetPos[i] = uiArray[i];

                var ctrls = this.Controls.Find("TPos" + (i + 1).ToString(), true);
                if (ctrls.Length > 0 && ctrls[0] is TextBox t)
                {
                    t.Text = uiArray[i].ToString("F2", ci);
                }
            }
            return true;
        }

        /// <summary>
        /// Same as TrySetTargetToolPosition with warnings shown; the error text is discarded.
        /// </summary>
        public void SetTargetToolPosition(double targetX, double targetY, double targetZ, double targetA, double targetB, double targetC)
        {
            TrySetTargetToolPosition(targetX, targetY, targetZ, targetA, targetB, targetC, true, out _);
        }

        /// <summary>
        /// Moves to the pose typed in the TPos boxes. A box that does not parse keeps its previous
        /// Tpos value, and IK runs with warnings on. Nothing is sent to the controller here.
        /// </summary>
        private bool ExecuteAbsoluteJog()
        {
            var ci = System.Globalization.CultureInfo.InvariantCulture;

            for (int i = 0; i < 6; i++)
            {
                var ctrls = this.Controls.Find("TPos" + (i + 1).ToString(), true);
                if (ctrls.Length > 0 && ctrls[0] is TextBox t && double.TryParse(t.Text, NumberStyles.Any, ci, out double val))
                {
                    Tpos[i] = val;
                    jogTargetPos[i] = val;
                }
            }

            ExtractABCFromUIArray(Tpos, out double a, out double b, out double c);
            return CalculateInverseKinematics(Tpos[0], Tpos[1], Tpos[2], a, b, c, true);
        }
    }
}
