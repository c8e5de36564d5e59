/*
 * Keeps one TCP connection to the controller's command port and sends text commands over it.
 * ConnectAsync reuses a live socket or opens a new one under a lock, giving up after one second.
 * Every send method calls ConnectAsync first and then takes a second lock before touching the
 * stream, so writes and reply reads from different callers never interleave. SendCmdAsync writes a
 * line and polls up to 200 ms for the reply, while SendFastCmdAsync and SendJogCancelAsync only
 * write. When any I/O fails, the stream reference is dropped, so the next ConnectAsync builds a
 * fresh connection; both locks are static and shared by every instance.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading.Tasks;

namespace ROBOTARM6DOF
{
    public class FluidNCClient : IDisposable
    {
        /// <summary>
        /// The controller's address: [FluidNC] Host of ParameterRobot.dat, 192.168.0.1 when the key
        /// is missing.
        /// </summary>
        public static string ConfiguredHost => IniHelper.GetFromIni("FluidNC", "Host", System.IO.Path.Combine(Application.StartupPath, "ParameterRobot.dat"), "192.168.0.1");

        private readonly string _ip = ConfiguredHost;
        private readonly int _port = 23;
        /// <summary>
        /// ConnectAsync reuses this pair only when both are set and the client reports Connected.
        /// Clearing _stream alone is therefore enough to force a reconnect on the next call.
        /// </summary>
        private TcpClient _tcpClient;
        private NetworkStream _stream;

        /// <summary>
        /// Because this is static, every FluidNCClient waits on the same lock, including the shared
        /// and local clients the file manager holds.
        /// </summary>
        private static readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
        // Dedicated stream lock so background threads don't clash during SD commands
        private static readonly SemaphoreSlim _streamLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Nothing in this class reads this flag. The file manager sets it to true around SD
        /// listing and upload and back to false afterwards.
        /// </summary>
        public bool PauseStreaming = false;

        public FluidNCClient()
        {
        }

        /// <summary>
        /// Closes the connection. A later send connects again.
        /// </summary>
        public void Dispose()
        {
            _stream?.Dispose();
            _stream = null;
            _tcpClient?.Close();
            _tcpClient = null;
        }

        /// <summary>
        /// Returns true at once when a usable socket and stream exist. Otherwise it tears down any
        /// old pair and dials again, racing the connect against a one-second delay. If the delay
        /// wins, or the connect faults, the client is closed and false is returned, so a caller
        /// never waits much longer than a second here. Any exception lands in the catch, which
        /// resets both fields and returns false instead of throwing.
        /// </summary>
        public async Task<bool> ConnectAsync()
        {
            await _connectionLock.WaitAsync();
            try
            {
                if (_tcpClient != null && _tcpClient.Connected && _stream != null)
                    return true;

                // This path is also reached when the client still reports Connected but a failed
                // send cleared _stream, so the old socket is closed before a new one replaces it.
                _stream?.Dispose();
                _stream = null;
                _tcpClient?.Close();
                _tcpClient = null;

                _tcpClient = new TcpClient();
                var connectTask = _tcpClient.ConnectAsync(_ip, _port);

                if (await Task.WhenAny(connectTask, Task.Delay(1000)) == connectTask)
                {
                    if (connectTask.IsFaulted)
                    {
                        _tcpClient?.Close();
                        _tcpClient = null;
                        return false;
                    }
                    // The stream is taken only after a successful connect, so _stream stays null
                    // on every false path, and the send methods check for that.
                    _stream = _tcpClient.GetStream();
                    return true;
                }
                else
                {
                    _tcpClient?.Close();
                    _tcpClient = null;
                    return false;
                }
            }
            catch
            {
                _stream?.Dispose();
                _stream = null;
                _tcpClient?.Close();
                _tcpClient = null;
                return false;
            }
            finally
            {
                // Released in finally so that a timeout, a fault or an exception never leaves
                // later callers blocked.
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// Appends a carriage return and writes the command without reading anything back. If no
        /// connection can be made, the command is silently dropped. A write failure only clears
        /// _stream so the next call reconnects. The receive buffer isn't drained here, so any reply
        /// stays queued until the next non-status SendCmdAsync flushes it.
        /// </summary>
        public async Task SendFastCmdAsync(string cmd)
        {
            bool isConnected = await ConnectAsync();
            if (isConnected && _stream != null)
            {
                await _streamLock.WaitAsync();
                try
                {
                    byte[] dataToSend = Encoding.ASCII.GetBytes(cmd + "\r");
                    await _stream.WriteAsync(dataToSend, 0, dataToSend.Length);
                }
                catch
                {
                    _stream = null;
                }
                finally
                {
                    _streamLock.Release();
                }
            }
        }

        /// <summary>
        /// Sends one command and collects its reply within a 200 ms window. It returns the reply
        /// text, NO_CONNECTION, NO_REPLY, or "ERROR: " plus the exception message. The status query
        /// "?" differs in three ways: it is sent without a carriage return, pending input isn't
        /// flushed first, and only the last &lt;...&gt; report is returned.
        /// </summary>
        public async Task<string> SendCmdAsync(string cmd)
        {
            bool isConnected = await ConnectAsync();
            if (!isConnected || _stream == null) return "NO_CONNECTION";

            // Lock the stream so SD Commands and Home commands don't jumble together
            await _streamLock.WaitAsync();
            try
            {
                if (cmd != "?")
                {
                    // Discards bytes left over from earlier commands so they aren't read as this
                    // command's reply.
                    while (_stream != null && _stream.DataAvailable)
                    {
                        byte[] dump = new byte[1024];
                        await _stream.ReadAsync(dump, 0, dump.Length);
                    }
                }

                byte[] dataToSend = Encoding.ASCII.GetBytes(cmd + (cmd == "?" ? "" : "\r"));
                await _stream.WriteAsync(dataToSend, 0, dataToSend.Length);

                StringBuilder responseBuilder = new StringBuilder();
                byte[] buffer = new byte[1024];
                Stopwatch sw = Stopwatch.StartNew();
                // The window counts from the write, not from the last byte received. A reply that
                // keeps arriving past 200 ms, such as a long listing, is cut off and returned as
                // far as it got.
                long timeout = 200;

                while (sw.ElapsedMilliseconds < timeout)
                {
                    if (_stream != null && _stream.DataAvailable)
                    {
                        int bytesRead = await _stream.ReadAsync(buffer, 0, buffer.Length);
                        string chunk = Encoding.ASCII.GetString(buffer, 0, bytesRead);
                        responseBuilder.Append(chunk);

                        string currentResponse = responseBuilder.ToString();

                        if (cmd == "?")
                        {
                            // Example: if the collected text is "ok\r\n<Idle|x>", LastIndexOf
                            // finds "<Idle|x>", so the newest report wins. If a '>' arrives with
                            // no '<' before it, the loop stops and the raw text is returned below.
                            if (currentResponse.Contains(">"))
                            {
                                int start = currentResponse.LastIndexOf('<');
                                int end = currentResponse.LastIndexOf('>');
                                if (start != -1 && end != -1 && end > start)
                                {
                                    return currentResponse.Substring(start, end - start + 1);
                                }
                                break;
                            }
                        }
                        else
                        {
                            // Only a whole line that is "ok" or starts with "error" ends the reply,
                            // so a file name or message holding those letters does not.
                            string[] replyLines = currentResponse.Split('\n');
                            if (replyLines.Take(replyLines.Length - 1).Any(l => l.Trim() == "ok" || l.Trim().StartsWith("error")) || currentResponse.Contains(">"))
                            {
                                break;
                            }
                        }
                    }
                    // DataAvailable doesn't wait for data, so without this short delay the loop
                    // would spin for the whole window.
                    await Task.Delay(5);
                }

                string finalResponse = responseBuilder.ToString().Trim();
                // A reply of only whitespace trims to empty and is reported as NO_REPLY.
                return string.IsNullOrEmpty(finalResponse) ? "NO_REPLY" : finalResponse;
            }
            catch (Exception ex)
            {
                // Dropping the stream makes the next ConnectAsync reconnect instead of reusing a
                // broken socket.
                _stream = null;
                return "ERROR: " + ex.Message;
            }
            finally
            {
                _streamLock.Release();
            }
        }

        /// <summary>
        /// Writes the single raw byte 0x85 with no terminator and reads no reply. Like
        /// SendFastCmdAsync, it does nothing when no connection can be made. A write failure clears
        /// _stream and is thrown to the caller, since the jog may still be running.
        /// </summary>
        public async Task SendJogCancelAsync()
        {
            bool isConnected = await ConnectAsync();
            if (isConnected && _stream != null)
            {
                await _streamLock.WaitAsync();
                try
                {
                    byte[] data = new byte[] { 0x85 };
                    await _stream.WriteAsync(data, 0, 1);
                }
                catch
                {
                    _stream = null;
                    throw;
                }
                finally
                {
                    _streamLock.Release();
                }
            }
        }
    }
}
