using System;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace ROBOTARM6DOF
{
    /// <summary>
    /// The one RS-232 link to the FX2N PLC's programming port (7 data bits, even parity, 1 stop
    /// bit). D registers are read with command '0' and written with command '1':
    /// STX, command, 4 hex digits of address (D n at 0x1000 + 2n), 2 hex digits of byte count,
    /// data (each word low byte first, as hex), ETX, 2 hex digits of the sum of the bytes after
    /// STX up to ETX. The PLC answers a read with STX data ETX sum, a write with ACK, an error
    /// with NAK.
    /// </summary>
    public static class FX2N_RS232_Driver
    {
        private const byte STX = 0x02, ETX = 0x03, ACK = 0x06, NAK = 0x15;

        /// <summary>
        /// The open port, or null.
        /// </summary>
        public static SerialPort Port { get; private set; }

        public static bool IsConnected => Port != null && Port.IsOpen;

        /// <summary>
        /// Opens the port 7-E-1 at baudRate. Returns false, with nothing open, when the port will
        /// not open. An open link is closed first.
        /// </summary>
        public static bool Connect(string portName, int baudRate)
        {
            Disconnect();
            SerialPort port = new SerialPort(portName, baudRate, Parity.Even, 7, StopBits.One)
            {
                ReadTimeout = 1000,
                WriteTimeout = 1000
            };
            try
            {
                port.Open();
            }
            catch (Exception)
            {
                port.Dispose();
                return false;
            }
            Port = port;
            return true;
        }

        public static void Disconnect()
        {
            if (Port != null)
            {
                try { Port.Close(); } catch (Exception) { }
                Port.Dispose();
            }
            Port = null;
        }

        /// <summary>
        /// Reads count D registers from D start, or null when the link is closed or the PLC
        /// does not answer, answers NAK or answers a garbled frame.
        /// </summary>
        public static ushort[] ReadBlock(ushort start, ushort count)
        {
            try
            {
                byte[] reply = Transact('0', start, count, null);
                ushort[] values = new ushort[count];
                for (int i = 0; i < count; i++)
                {
                    values[i] = (ushort)(HexByte(reply, 4 * i + 2) << 8 | HexByte(reply, 4 * i));
                }
                return values;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool TryReadRegister(ushort address, out ushort value)
        {
            ushort[] values = ReadBlock(address, 1);
            value = values != null ? values[0] : (ushort)0;
            return values != null;
        }

        /// <summary>
        /// Writes value to D address. Throws when the link is closed or the PLC does not accept it.
        /// </summary>
        public static void WriteRegister(ushort address, ushort value)
        {
            Transact('1', address, 1, new[] { value });
        }

        /// <summary>
        /// Sends one command and returns the data hex digits of a read reply (empty for a write).
        /// </summary>
        private static byte[] Transact(char command, ushort start, ushort count, ushort[] data)
        {
            SerialPort port = Port;
            if (port == null || !port.IsOpen) throw new InvalidOperationException("FX2N link is not connected");

            StringBuilder body = new StringBuilder();
            body.Append(command).Append((0x1000 + 2 * start).ToString("X4")).Append((2 * count).ToString("X2"));
            if (data != null)
            {
                foreach (ushort word in data)
                {
                    body.Append(((byte)word).ToString("X2")).Append((word >> 8).ToString("X2"));
                }
            }
            body.Append((char)ETX);
            byte[] text = Encoding.ASCII.GetBytes(body.ToString());
            byte[] frame = new byte[text.Length + 3];
            frame[0] = STX;
            text.CopyTo(frame, 1);
            Encoding.ASCII.GetBytes(Sum(text, text.Length).ToString("X2")).CopyTo(frame, text.Length + 1);

            lock (port)
            {
                port.DiscardInBuffer();
                port.Write(frame, 0, frame.Length);
                int first = port.ReadByte();
                if (first == NAK) throw new IOException("FX2N answered NAK");
                if (command == '1')
                {
                    if (first != ACK) throw new IOException("FX2N did not acknowledge the write");
                    return new byte[0];
                }
                if (first != STX) throw new IOException("FX2N reply does not start with STX");
                // Data hex digits, ETX and 2 sum digits.
                byte[] reply = new byte[4 * count + 3];
                for (int done = 0; done < reply.Length; )
                {
                    done += port.Read(reply, done, reply.Length - done);
                }
                int sum = HexByte(reply, 4 * count + 1);
                if (reply[4 * count] != ETX || sum != Sum(reply, 4 * count + 1))
                    throw new IOException("FX2N reply is garbled");
                return reply;
            }
        }

        private static byte Sum(byte[] bytes, int length)
        {
            int sum = 0;
            for (int i = 0; i < length; i++) sum += bytes[i];
            return (byte)sum;
        }

        private static int HexByte(byte[] text, int index)
        {
            return Convert.ToInt32(Encoding.ASCII.GetString(text, index, 2), 16);
        }
    }
}
