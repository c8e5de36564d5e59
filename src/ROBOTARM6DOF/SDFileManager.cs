/*
 * A dialog that lists, uploads, deletes and runs job files on the controller's SD card. Listing,
 * running, deleting and alarm clearing go through SendFluidCommandAsync, which tries the main
 * form's shared FluidNCClient first and a private one second; pause, resume and stop use the
 * write-only fast path. Uploads bypass both clients and post a multipart HTTP request straight to
 * the controller. Listing and uploading raise the shared client's PauseStreaming flag and lower it
 * again in a finally block. Every action that changes the card ends by calling the refresh handler
 * to rebuild the list.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ROBOTARM6DOF
{
    public class SDFileManager : Form
    {
        // Shared client managed by the main form
        private FluidNCClient _fluidClient;

        // Local client used as a fallback for SD commands
        private FluidNCClient _localFluidClient;

        private ListView lvSdFiles;
        private Button btnDelete;
        private Button btnRunSelected;
        private Button btnUpload;
        private Button btnRefresh;
        private Button Pause;
        private Button STOP_RUN;
        private Button Resume;
        private PictureBox pictureBox1;
        /// <summary>
        /// The host the HTTP upload connects to, the same one the command clients use.
        /// </summary>
        private readonly string _fluidIp = FluidNCClient.ConfiguredHost;

        /// <summary>
        /// A backdrop image for the run controls, shown and hidden together with Pause, Resume and
        /// STOP_RUN.
        /// </summary>
        private PictureBox groupRUN;
        /// <summary>
        /// Set before the refresh handler's first await and cleared in its finally, so a second
        /// click during a load returns at once.
        /// </summary>
        private bool _isLoadingFiles = false;

        private IContainer components = null;

        /// <summary>
        /// existingClient may be null; every use of _fluidClient checks for that. The local client
        /// is created here so the fallback path always has one. The two columns are added only when
        /// the designer left none, matching the name and size subitems that the refresh handler
        /// fills.
        /// </summary>
        public SDFileManager(FluidNCClient existingClient)
        {
            InitializeComponent();
            ApplyModernDarkTheme();

            // Assign the shared real-time client
            _fluidClient = existingClient;
            _localFluidClient = new FluidNCClient();

            lvSdFiles.View = System.Windows.Forms.View.Details;
            lvSdFiles.FullRowSelect = true;
            lvSdFiles.GridLines = true;
            if (lvSdFiles.Columns.Count == 0)
            {
                lvSdFiles.Columns.Add("File Name", 250);
                lvSdFiles.Columns.Add("Size", 100);
            }
        }

        /// <summary>
        /// Runs after InitializeComponent, so its colors and fonts replace the designer's; the list
        /// view, for example, ends up in Consolas. Only the form's direct children are visited.
        /// The image buttons have no caption, so STOP_RUN, btnDelete and btnRunSelected get their
        /// accent colors by name, and any other button keeps the default blue-gray style.
        /// </summary>
        private void ApplyModernDarkTheme()
        {
            this.BackColor = Color.FromArgb(30, 37, 43);
            this.ForeColor = Color.White;
            this.Font = new Font("Segoe UI", 10f, FontStyle.Regular);

            foreach (Control c in this.Controls)
            {
                if (c is ListView || c is ListBox || c is TextBox)
                {
                    c.BackColor = Color.FromArgb(15, 20, 25);
                    c.ForeColor = Color.LightGray;
                    c.Font = new Font("Consolas", 11f, FontStyle.Regular);
                }
                else if (c is Button btn)
                {
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.BackColor = Color.FromArgb(45, 53, 63);
                    btn.ForeColor = Color.White;
                    btn.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold);
                    btn.Cursor = Cursors.Hand;

                    btn.FlatAppearance.BorderColor = Color.FromArgb(58, 152, 185);
                    btn.FlatAppearance.BorderSize = 1;
                    btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(58, 152, 185);
                    btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(30, 100, 130);

                    if (btn == STOP_RUN)
                    {
                        btn.FlatAppearance.BorderColor = Color.FromArgb(231, 76, 60);
                        btn.ForeColor = Color.FromArgb(231, 76, 60);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(231, 76, 60);
                    }
                    else if (btn == btnDelete)
                    {
                        btn.FlatAppearance.BorderColor = Color.FromArgb(230, 126, 34);
                        btn.ForeColor = Color.FromArgb(230, 126, 34);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(230, 126, 34);
                    }
                    else if (btn == btnRunSelected)
                    {
                        btn.FlatAppearance.BorderColor = Color.FromArgb(46, 204, 113);
                        btn.ForeColor = Color.FromArgb(46, 204, 113);
                        btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(46, 204, 113);
                    }
                }
            }
        }

        // Sends SD/File manager commands. Safely tries shared client first, falls back to local.
        private async Task<string> SendFluidCommandAsync(string command)
        {
            if (_fluidClient != null)
            {
                try
                {
                    var rShared = await _fluidClient.SendCmdAsync(command) ?? "";
                    // A reply counts as usable unless it is blank, NO_REPLY or DISCONNECTED. So a
                    // NO_CONNECTION or "ERROR: ..." text from the shared client is returned as it
                    // is, without trying the local client.
                    if (!string.IsNullOrWhiteSpace(rShared) &&
                        !rShared.Equals("NO_REPLY", StringComparison.OrdinalIgnoreCase) &&
                        !rShared.Equals("DISCONNECTED", StringComparison.OrdinalIgnoreCase))
                        return rShared;
                }
                catch { }
            }

            if (_localFluidClient == null)
                _localFluidClient = new FluidNCClient();

            // The local fallback sends once. If the reply is unusable, it connects explicitly,
            // pauses 200 ms and sends once more. Whatever the second try returns, even a blank
            // string, becomes the result.
            var rLocal = await _localFluidClient.SendCmdAsync(command) ?? "";
            if (string.IsNullOrWhiteSpace(rLocal) ||
                rLocal.Equals("NO_REPLY", StringComparison.OrdinalIgnoreCase) ||
                rLocal.Equals("DISCONNECTED", StringComparison.OrdinalIgnoreCase))
            {
                // Reconnect and try again
                try
                {
                    await _localFluidClient.ConnectAsync();
                    await Task.Delay(200);
                    rLocal = await _localFluidClient.SendCmdAsync(command) ?? "";
                }
                catch { }
            }
            return rLocal;
        }

        // Sends fast overriding commands like Pause (!) or Cancel (Ctrl-X).
        // Safely tries shared client first, falls back to local.
        private async Task SendFluidFastCommandAsync(string command)
        {
            // SendFastCmdAsync swallows its own failures, so this returns after the shared attempt
            // even when that client couldn't connect. The local client is used only when
            // _fluidClient is null or the call throws.
            if (_fluidClient != null)
            {
                try { await _fluidClient.SendFastCmdAsync(command); return; }
                catch { }
            }
            if (_localFluidClient != null)
                await _localFluidClient.SendFastCmdAsync(command);
        }

        /// <summary>
        /// Only the shared client's flag is changed; the local client's flag is never set.
        /// </summary>
        private void SetPauseStreamingSafe(bool pause)
        {
            if (_fluidClient != null)
            {
                try { _fluidClient.PauseStreaming = pause; } catch { }
            }
        }

        /// <summary>
        /// Removes carriage returns and line feeds, the characters that end a command for
        /// SendCmdAsync, so a selected name stays within one command line. All other characters
        /// pass through unchanged.
        /// </summary>
        private static string SanitizeFileName(string fileName)
        {
            return (fileName ?? "").Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// First clears the list, hides the run controls, raises PauseStreaming and waits 150 ms.
        /// It then sends $SD/List up to three times, 250 ms apart, stopping at the first usable
        /// reply. The last reply is parsed even if none was usable.
        /// </summary>
        private async void btnRefresh_Click(object sender, EventArgs e)
        {
            if (_isLoadingFiles) return;
            _isLoadingFiles = true;

            lvSdFiles.Items.Clear();
            btnRefresh.Enabled = false;
            btnRefresh.Text = "Loading...";
            groupRUN.Visible = false;
            Pause.Visible = false;
            Resume.Visible = false;
            STOP_RUN.Visible = false;

            SetPauseStreamingSafe(true);
            await Task.Delay(150);

            try
            {
                string reply = "";
                // Expected format: [FILE:name|SIZE:123]
                // Retry a few times
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    reply = await SendFluidCommandAsync("$SD/List");
                    if (!string.IsNullOrWhiteSpace(reply) &&
                        !reply.Equals("NO_REPLY", StringComparison.OrdinalIgnoreCase) &&
                        !reply.Equals("DISCONNECTED", StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }
                    await Task.Delay(250);
                }

                // Example: "[FILE:/job1.nc|SIZE:2048]" gives the name "/job1.nc", which loses
                // every slash to become "job1.nc", and the size 2048, shown as "2.00 KB". The size
                // part is optional; when it is absent, or too large to fit a long, the row shows
                // "0.00 KB". Names that are empty after trimming are skipped.
                var regex = new Regex(@"\[FILE:(?<name>[^\]\|]+)(?:\|SIZE:(?<size>\d+))?\]", RegexOptions.IgnoreCase);
                var matches = regex.Matches(reply);

                foreach (Match match in matches)
                {
                    string fileName = match.Groups["name"].Value.Replace("/", "").Trim();
                    if (string.IsNullOrWhiteSpace(fileName)) continue;

                    long sizeBytes = long.TryParse(match.Groups["size"].Value, out long sz) ? sz : 0;
                    string sizeStr = (sizeBytes / 1024.0).ToString("0.00") + " KB";

                    ListViewItem item = new ListViewItem(fileName);
                    item.SubItems.Add(sizeStr);
                    lvSdFiles.Items.Add(item);
                }

                // When nothing parsed, the raw reply is shown for inspection and $X, the
                // alarm-clearing command also sent after a stop, goes out before the handler ends.
                if (matches.Count == 0)
                {
                    MessageBox.Show("No files found or unable to parse response:\n\n" + reply, "Debug Info");
                    await SendFluidCommandAsync("$X");
                    await Task.Delay(300);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading files: " + ex.Message);
            }
            finally
            {
                // Runs on every path, so the Refresh button and the reentry guard are always
                // restored. The PauseStreaming flag stays raised while an upload still needs it.
                btnRefresh.Enabled = true;
                btnRefresh.Text = "Refresh";
                if (btnUpload.Enabled) SetPauseStreamingSafe(false);
                _isLoadingFiles = false;
            }
        }
        /// <summary>
        /// Reads the whole file into memory and writes a hand-built HTTP/1.1 multipart POST to
        /// /upload?path=/ over a fresh TCP connection. This connection is separate from the
        /// FluidNCClient command socket. PauseStreaming is raised 300 ms before the connection
        /// opens.
        /// </summary>
        private async void btnUpload_Click(object sender, EventArgs e)
        {
            using OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "G-Code Files (*.nc;*.gcode;*.txt)|*.nc;*.gcode;*.txt|All files (*.*)|*.*";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                string filePath = openFileDialog.FileName;
                string fileName = Path.GetFileName(filePath);

                btnUpload.Enabled = false;
                btnUpload.Text = "Uploading...";
                SetPauseStreamingSafe(true);
                await Task.Delay(300);

                try
                {
                    using (TcpClient tcpClient = new TcpClient())
                    {
                        await tcpClient.ConnectAsync(_fluidIp, 80);
                        using (NetworkStream stream = tcpClient.GetStream())
                        {
                            // The boundary uses the current tick count in hex, so it differs from
                            // one upload to the next.
                            string boundary = "----WebKitFormBoundary" + DateTime.Now.Ticks.ToString("x");
                            string bodyHeader = "--" + boundary + "\r\n" +
                                                "Content-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\n" +
                                                "Content-Type: application/octet-stream\r\n\r\n";
                            string bodyFooter = "\r\n--" + boundary + "--\r\n";

                            byte[] headerBytes = Encoding.UTF8.GetBytes(bodyHeader);
                            byte[] fileBytes = File.ReadAllBytes(filePath);
                            byte[] footerBytes = Encoding.UTF8.GetBytes(bodyFooter);

                            // Content-Length covers only the multipart body: part header, file
                            // bytes and footer, not the request header written before them.
                            // Example: a 150-byte part header, a 2000-byte file and a 50-byte
                            // footer give 2200.
                            int contentLength = headerBytes.Length + fileBytes.Length + footerBytes.Length;

                            string requestHeader = $"POST /upload?path=/ HTTP/1.1\r\n" +
                                                   $"Host: {_fluidIp}\r\n" +
                                                   $"Content-Length: {contentLength}\r\n" +
                                                   $"Content-Type: multipart/form-data; boundary={boundary}\r\n" +
                                                   $"Connection: close\r\n\r\n";

                            byte[] reqHeaderBytes = Encoding.UTF8.GetBytes(requestHeader);
                            await stream.WriteAsync(reqHeaderBytes, 0, reqHeaderBytes.Length);
                            await stream.WriteAsync(headerBytes, 0, headerBytes.Length);
                            await stream.WriteAsync(fileBytes, 0, fileBytes.Length);
                            await stream.WriteAsync(footerBytes, 0, footerBytes.Length);

                            byte[] responseBuffer = new byte[1024];
                            // Only the first read of the response is inspected. An empty read
                            // counts as success; any other text without "200 OK" is shown as a
                            // failure.
                            int bytesRead = await stream.ReadAsync(responseBuffer, 0, responseBuffer.Length);
                            string responseString = bytesRead > 0 ? Encoding.UTF8.GetString(responseBuffer, 0, bytesRead) : "";

                            if (!string.IsNullOrEmpty(responseString) && !responseString.Contains("200 OK"))
                            {
                                MessageBox.Show("Upload failed.\n" + responseString, "Error");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Upload Error: " + ex.Message, "Error");
                }
                finally
                {
                    // Runs on every path, so a failed upload also restores the button and the flag
                    // (unless a listing still needs it) and then relists. The refresh is async
                    // void and starts without being awaited.
                    btnUpload.Enabled = true;
                    btnUpload.Text = "Upload";
                    if (!_isLoadingFiles) SetPauseStreamingSafe(false);
                    btnRefresh_Click(null, null);
                }
            }
        }

        /// <summary>
        /// The trimmed, sanitized name is appended to $SD/Run=, so "job1.nc" becomes
        /// "$SD/Run=job1.nc". The reply is discarded, and the run controls are shown once the
        /// command returns, whatever it said.
        /// </summary>
        private async void btnRunSelected_Click(object sender, EventArgs e)
        {
            if (lvSdFiles.SelectedItems.Count > 0)
            {
                string selectedFile = SanitizeFileName(lvSdFiles.SelectedItems[0].Text.Trim());
                string cmd = "$SD/Run=" + selectedFile;
                await SendFluidCommandAsync(cmd);

                groupRUN.Visible = true;
                Pause.Visible = true;
                Resume.Visible = true;
                STOP_RUN.Visible = true;
            }
            else
            {
                MessageBox.Show("Please select a file to run.");
            }
        }

        /// <summary>
        /// "!" goes through the fast path, written without waiting for a reply; Resume does the
        /// same with "~".
        /// </summary>
        private async void Pause_Click(object sender, EventArgs e)
        {
            try { await SendFluidFastCommandAsync("!"); }
            catch (Exception ex) { MessageBox.Show("Pause Error: " + ex.Message); }
        }

        private async void Resume_Click(object sender, EventArgs e)
        {
            try { await SendFluidFastCommandAsync("~"); }
            catch (Exception ex) { MessageBox.Show("Resume Error: " + ex.Message); }
        }

        private async void STOP_RUN_Click(object sender, EventArgs e)
        {
            try
            {
                // Soft reset (Ctrl-X) stops the running program
                await SendFluidFastCommandAsync("\x18");
                // The 1.5 s wait comes before $X, so the alarm clear is sent only after the reset
                // has had time to take effect.
                await Task.Delay(1500);

                // Clear the alarm state after the reset
                await SendFluidCommandAsync("$X");
                await Task.Delay(300);

                // Only groupRUN is hidden here. The refresh handler called next hides Pause,
                // Resume and STOP_RUN and reloads the list.
                groupRUN.Visible = false;
                btnRefresh_Click(null, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Stop Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Does nothing when no row is selected or the user answers No. After a Yes, the reply to
        /// the delete command is ignored and the list is reloaded to show the result.
        /// </summary>
        private async void btnDelete_Click(object sender, EventArgs e)
        {
            if (lvSdFiles.SelectedItems.Count > 0)
            {
                string selectedFile = SanitizeFileName(lvSdFiles.SelectedItems[0].Text.Trim());
                DialogResult dialogResult = MessageBox.Show("Are you sure you want to delete " + selectedFile + "?", "Confirm Delete", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    string cmd = "$SD/Delete=" + selectedFile;
                    await SendFluidCommandAsync(cmd);
                    btnRefresh_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Triggers the same refresh as the button, with null sender and arguments, as the other
        /// internal refresh calls do.
        /// </summary>
        private void SDFileManager_Load(object sender, EventArgs e)
        {
            btnRefresh_Click(null, null);
        }

        /// <summary>
        /// Lowers the shared client's PauseStreaming flag, then closes and drops the local client.
        /// </summary>
        private void SDFileManager_FormClosed(object sender, FormClosedEventArgs e)
        {
            // If they close the manager while it is still saving, ensure streaming is revived
            SetPauseStreamingSafe(false);

            // Release the local client
            try
            {
                if (_localFluidClient != null)
                {
                    _localFluidClient.Dispose();
                    _localFluidClient = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Disposes only the designer's component container; the client fields are left untouched.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. The file list fills the left side. The right column holds Pause,
        /// Resume and STOP_RUN over the groupRUN backdrop, all hidden at start, above Refresh, Run,
        /// Upload and Delete over pictureBox1. Button images come from the form's resources, and
        /// the form opens centered, always on top and without a taskbar entry.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SDFileManager));
            this.lvSdFiles = new ListView();
            this.STOP_RUN = new Button();
            this.Resume = new Button();
            this.Pause = new Button();
            this.btnDelete = new Button();
            this.btnRunSelected = new Button();
            this.btnUpload = new Button();
            this.btnRefresh = new Button();
            this.pictureBox1 = new PictureBox();
            this.groupRUN = new PictureBox();
            ((ISupportInitialize)this.pictureBox1).BeginInit();
            ((ISupportInitialize)this.groupRUN).BeginInit();
            this.SuspendLayout();
            // 
            // lvSdFiles
            // 
            this.lvSdFiles.BackgroundImageTiled = true;
            this.lvSdFiles.Font = new Font("Arial Narrow", 9.75F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lvSdFiles.HideSelection = false;
            this.lvSdFiles.Location = new Point(-2, -1);
            this.lvSdFiles.Name = "lvSdFiles";
            this.lvSdFiles.Size = new Size(362, 452);
            this.lvSdFiles.TabIndex = 6;
            this.lvSdFiles.UseCompatibleStateImageBehavior = false;
            // 
            // STOP_RUN
            // 
            this.STOP_RUN.BackgroundImage = (Image)resources.GetObject("STOP_RUN.BackgroundImage");
            this.STOP_RUN.BackgroundImageLayout = ImageLayout.Stretch;
            this.STOP_RUN.FlatStyle = FlatStyle.Flat;
            this.STOP_RUN.Location = new Point(377, 143);
            this.STOP_RUN.Name = "STOP_RUN";
            this.STOP_RUN.Size = new Size(106, 43);
            this.STOP_RUN.TabIndex = 2;
            this.STOP_RUN.UseVisualStyleBackColor = true;
            this.STOP_RUN.Visible = false;
            this.STOP_RUN.Click += new EventHandler(this.STOP_RUN_Click);
            // 
            // Resume
            // 
            this.Resume.BackgroundImage = (Image)resources.GetObject("Resume.BackgroundImage");
            this.Resume.BackgroundImageLayout = ImageLayout.Stretch;
            this.Resume.FlatStyle = FlatStyle.Flat;
            this.Resume.Location = new Point(377, 84);
            this.Resume.Name = "Resume";
            this.Resume.Size = new Size(106, 43);
            this.Resume.TabIndex = 1;
            this.Resume.UseVisualStyleBackColor = true;
            this.Resume.Visible = false;
            this.Resume.Click += new EventHandler(this.Resume_Click);
            // 
            // Pause
            // 
            this.Pause.BackgroundImage = (Image)resources.GetObject("Pause.BackgroundImage");
            this.Pause.BackgroundImageLayout = ImageLayout.Stretch;
            this.Pause.FlatStyle = FlatStyle.Flat;
            this.Pause.Location = new Point(377, 25);
            this.Pause.Name = "Pause";
            this.Pause.Size = new Size(106, 43);
            this.Pause.TabIndex = 0;
            this.Pause.UseVisualStyleBackColor = true;
            this.Pause.Visible = false;
            this.Pause.Click += new EventHandler(this.Pause_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.BackgroundImage = (Image)resources.GetObject("btnDelete.BackgroundImage");
            this.btnDelete.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnDelete.FlatStyle = FlatStyle.Flat;
            this.btnDelete.Location = new Point(377, 389);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new Size(106, 43);
            this.btnDelete.TabIndex = 10;
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);
            // 
            // btnRunSelected
            // 
            this.btnRunSelected.BackgroundImage = (Image)resources.GetObject("btnRunSelected.BackgroundImage");
            this.btnRunSelected.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnRunSelected.FlatStyle = FlatStyle.Flat;
            this.btnRunSelected.Location = new Point(377, 287);
            this.btnRunSelected.Name = "btnRunSelected";
            this.btnRunSelected.Size = new Size(106, 43);
            this.btnRunSelected.TabIndex = 9;
            this.btnRunSelected.UseVisualStyleBackColor = true;
            this.btnRunSelected.Click += new EventHandler(this.btnRunSelected_Click);
            // 
            // btnUpload
            // 
            this.btnUpload.BackgroundImage = (Image)resources.GetObject("btnUpload.BackgroundImage");
            this.btnUpload.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnUpload.FlatStyle = FlatStyle.Flat;
            this.btnUpload.Location = new Point(377, 338);
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new Size(106, 43);
            this.btnUpload.TabIndex = 8;
            this.btnUpload.UseVisualStyleBackColor = true;
            this.btnUpload.Click += new EventHandler(this.btnUpload_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.BackgroundImage = (Image)resources.GetObject("btnRefresh.BackgroundImage");
            this.btnRefresh.BackgroundImageLayout = ImageLayout.Stretch;
            this.btnRefresh.FlatStyle = FlatStyle.Flat;
            this.btnRefresh.Location = new Point(377, 236);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new Size(106, 43);
            this.btnRefresh.TabIndex = 7;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new EventHandler(this.btnRefresh_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = (Image)resources.GetObject("pictureBox1.BackgroundImage");
            this.pictureBox1.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBox1.Location = new Point(369, 215);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(125, 239);
            this.pictureBox1.TabIndex = 13;
            this.pictureBox1.TabStop = false;
            // 
            // groupRUN
            // 
            this.groupRUN.BackgroundImage = (Image)resources.GetObject("groupRUN.BackgroundImage");
            this.groupRUN.BackgroundImageLayout = ImageLayout.Stretch;
            this.groupRUN.Location = new Point(369, 5);
            this.groupRUN.Name = "groupRUN";
            this.groupRUN.Size = new Size(125, 204);
            this.groupRUN.TabIndex = 14;
            this.groupRUN.TabStop = false;
            this.groupRUN.Visible = false;
            // 
            // SDFileManager
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(503, 459);
            this.Controls.Add(this.STOP_RUN);
            this.Controls.Add(this.Resume);
            this.Controls.Add(this.Pause);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnRunSelected);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnUpload);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.lvSdFiles);
            this.Controls.Add(this.groupRUN);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SDFileManager";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SD FILE";
            this.TopMost = true;
            this.Load += new EventHandler(this.SDFileManager_Load);
            this.FormClosed += new FormClosedEventHandler(this.SDFileManager_FormClosed);
            ((ISupportInitialize)this.pictureBox1).EndInit();
            ((ISupportInitialize)this.groupRUN).EndInit();
            this.ResumeLayout(false);
        }
    }
}
