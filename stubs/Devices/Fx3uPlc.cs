// Stands in for a Mitsubishi FX3U PLC on RS485 as a Modbus RTU slave: D0..D7999 are holding
// registers 0..7999, kept in memory. Answers function 3 (read holding registers) and 6 (write
// single register) addressed to its station number, with exception replies for other functions
// (1), addresses out of range (2) and bad counts (3). Frames for other stations are ignored.
using System.Collections.Generic;

namespace Devices
{
    public sealed class Fx3uPlc
    {
        public readonly ushort[] D = new ushort[8000];
        public byte Station = 1;

        /// <summary>
        /// Answers requests from the link until it closes. A request ends where its CRC checks.
        /// </summary>
        public void Serve(PtyLink link)
        {
            List<byte> frame = new List<byte>();
            int b;
            while ((b = link.ReadByte()) >= 0)
            {
                frame.Add((byte)b);
                if (frame.Count > 256) frame.RemoveAt(0);
                if (frame.Count < 4 || Crc(frame, frame.Count - 2) != (frame[frame.Count - 2] | frame[frame.Count - 1] << 8)) continue;
                byte[] reply = frame[0] == Station ? Answer(frame) : null;
                frame.Clear();
                if (reply == null) continue;
                int crc = Crc(reply, reply.Length - 2);
                reply[reply.Length - 2] = (byte)crc;
                reply[reply.Length - 1] = (byte)(crc >> 8);
                link.Write(reply);
            }
        }

        /// <summary>
        /// The reply to a request with a good CRC, with room left for the CRC.
        /// </summary>
        private byte[] Answer(List<byte> q)
        {
            byte function = q[1];
            if ((function != 3 && function != 6) || q.Count != 8) return Exception(function, 1);
            int address = q[2] << 8 | q[3], value = q[4] << 8 | q[5];
            if (function == 6)
            {
                if (address >= D.Length) return Exception(function, 2);
                D[address] = (ushort)value;
                return new byte[] { Station, 6, q[2], q[3], q[4], q[5], 0, 0 };
            }
            if (value < 1 || value > 125) return Exception(function, 3);
            if (address + value > D.Length) return Exception(function, 2);
            byte[] reply = new byte[5 + 2 * value];
            reply[0] = Station;
            reply[1] = 3;
            reply[2] = (byte)(2 * value);
            for (int i = 0; i < value; i++)
            {
                reply[3 + 2 * i] = (byte)(D[address + i] >> 8);
                reply[4 + 2 * i] = (byte)D[address + i];
            }
            return reply;
        }

        private byte[] Exception(byte function, byte code)
        {
            return new byte[] { Station, (byte)(function | 0x80), code, 0, 0 };
        }

        private static int Crc(IList<byte> data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
            }
            return crc;
        }
    }
}
