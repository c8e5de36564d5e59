// Stands in for a Mitsubishi FX2N PLC's RS-232 programming port, for its D registers: D0..D7999
// kept in memory at device addresses 0x1000 + 2n. A request is STX, command ('0' read, '1'
// write), 4 hex digits of address, 2 hex digits of byte count, data as hex (each word low byte
// first), ETX and 2 hex digits of the sum of the bytes after STX up to ETX. A read is answered
// with STX data ETX sum, a write with ACK; a bad sum, command or address with NAK.
using System;
using System.Collections.Generic;
using System.Text;

namespace Devices
{
    public sealed class Fx2nPlc
    {
        private const byte STX = 0x02, ETX = 0x03, ACK = 0x06, NAK = 0x15;

        public readonly ushort[] D = new ushort[8000];

        /// <summary>
        /// Answers requests from the link until it closes. Bytes before an STX are dropped.
        /// </summary>
        public void Serve(PtyLink link)
        {
            List<byte> body = new List<byte>();
            int b;
            while ((b = link.ReadByte()) >= 0)
            {
                if (b != STX) continue;
                body.Clear();
                while ((b = link.ReadByte()) >= 0 && b != ETX) body.Add((byte)b);
                int hi = link.ReadByte(), lo = link.ReadByte();
                if (lo < 0) return;
                body.Add(ETX);
                int sum = 0;
                foreach (byte c in body) sum += c;
                string text = Encoding.ASCII.GetString(body.ToArray(), 0, body.Count - 1);
                byte[] reply = null;
                try
                {
                    if (Convert.ToInt32("" + (char)hi + (char)lo, 16) == (sum & 0xFF)) reply = Answer(text);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException) { }
                link.Write(reply ?? new[] { NAK });
            }
        }

        /// <summary>
        /// The reply to a request whose sum checked, or null when it is not a valid D register
        /// read or write.
        /// </summary>
        private byte[] Answer(string text)
        {
            if (text.Length < 7) return null;
            int address = Convert.ToInt32(text.Substring(1, 4), 16) - 0x1000;
            int bytes = Convert.ToInt32(text.Substring(5, 2), 16);
            int first = address / 2, count = bytes / 2;
            if (address < 0 || address % 2 != 0 || bytes == 0 || bytes % 2 != 0 || first + count > D.Length) return null;
            if (text[0] == '1')
            {
                if (text.Length != 7 + 2 * bytes) return null;
                for (int i = 0; i < count; i++)
                {
                    D[first + i] = (ushort)(Convert.ToInt32(text.Substring(9 + 4 * i, 2), 16) << 8 | Convert.ToInt32(text.Substring(7 + 4 * i, 2), 16));
                }
                return new[] { ACK };
            }
            if (text[0] != '0' || text.Length != 7) return null;
            StringBuilder data = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                data.Append(((byte)D[first + i]).ToString("X2")).Append((D[first + i] >> 8).ToString("X2"));
            }
            data.Append((char)ETX);
            int sum = 0;
            foreach (char c in data.ToString()) sum += c;
            return Encoding.ASCII.GetBytes((char)STX + data.ToString() + (sum & 0xFF).ToString("X2"));
        }
    }
}
