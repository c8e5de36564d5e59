// Stand-in for six DYNAMIXEL servos on one Protocol 2.0 bus (ID 1..3 XL430-W250-T, ID 4..6
// XL330-M288-T), played on a serial pseudo-terminal: each servo keeps its control table in
// memory and answers ping, read, write, sync read and reboot with status packets (CRC-16), takes
// sync write without a reply, refuses EEPROM writes while its torque is on, and its present
// position follows the goal position while its torque is on.
//   mono Devices.exe dynamixel /dev/ttyUSB0
using System;
using System.Collections.Generic;

namespace Devices
{
    public sealed class DynamixelServos
    {
        private const byte InstPing = 1, InstRead = 2, InstWrite = 3, InstReboot = 8, InstSyncRead = 0x82, InstSyncWrite = 0x83;
        private const byte ErrInstruction = 2, ErrLength = 5, ErrAccess = 7;
        /// <summary>
        /// Control table addresses this stand-in acts on; the EEPROM area is everything below
        /// torque enable.
        /// </summary>
        private const int AddrTorqueEnable = 64, AddrGoalPosition = 116, AddrPresentPosition = 132;

        private readonly Dictionary<byte, byte[]> _tables = new Dictionary<byte, byte[]>();

        public DynamixelServos()
        {
            for (byte id = 1; id <= 6; id++)
            {
                bool xl430 = id <= 3;
                byte[] t = new byte[256];
                Put(t, 0, xl430 ? 1060 : 1200, 2);   // model number
                t[6] = 46;                           // firmware version
                t[7] = id;
                t[8] = 3;                            // baud rate: 1 Mbps
                t[9] = 250;                          // return delay time: 500 us
                t[11] = 3;                           // operating mode: position control
                t[31] = (byte)(xl430 ? 72 : 70);     // temperature limit
                Put(t, 36, 885, 2);                  // PWM limit
                Put(t, 38, xl430 ? 0 : 1750, 2);     // current limit
                Put(t, 84, xl430 ? 640 : 400, 2);    // position P gain
                Put(t, AddrGoalPosition, 2048, 4);
                Put(t, AddrPresentPosition, 2048, 4);
                Put(t, 144, xl430 ? 120 : 50, 2);    // present voltage, 0.1 V units
                _tables[id] = t;
            }
        }

        /// <summary>
        /// Answers packets from the link until it closes.
        /// </summary>
        public void Serve(PtyLink link)
        {
            List<byte> buf = new List<byte>();
            byte[] chunk = new byte[512];
            int n;
            while ((n = link.Input.Read(chunk, 0, chunk.Length)) > 0)
            {
                for (int i = 0; i < n; i++) buf.Add(chunk[i]);
                while (TryTakePacket(buf, out byte id, out byte inst, out byte[] prm))
                {
                    List<byte> reply = new List<byte>();
                    Handle(id, inst, prm, reply);
                    if (reply.Count > 0) link.Write(reply.ToArray());
                }
            }
        }

        private void Handle(byte id, byte inst, byte[] p, List<byte> reply)
        {
            int need = (inst == InstRead || inst == InstSyncRead || inst == InstSyncWrite) ? 4 : inst == InstWrite ? 3 : 0;
            if (p.Length < need)
            {
                if (_tables.ContainsKey(id)) Status(id, ErrLength, new byte[0], reply);
                return;
            }
            if (inst == InstSyncWrite || inst == InstSyncRead)
            {
                int addr = p[0] | (p[1] << 8), len = p[2] | (p[3] << 8);
                // Sync write: ID then len data bytes per servo. Sync read: one ID per servo, each
                // answering in the order listed.
                int step = inst == InstSyncWrite ? 1 + len : 1;
                for (int k = 4; k + step <= p.Length; k += step)
                {
                    if (!_tables.TryGetValue(p[k], out byte[] st)) continue;
                    if (inst == InstSyncWrite) Write(st, addr, p, k + 1, len);
                    else Read(p[k], st, addr, len, reply);
                }
                return;
            }
            if (!_tables.TryGetValue(id, out byte[] t)) return;
            switch (inst)
            {
                case InstPing:
                    Status(id, 0, new[] { t[0], t[1], t[6] }, reply);
                    break;
                case InstRead:
                    Read(id, t, p[0] | (p[1] << 8), p[2] | (p[3] << 8), reply);
                    break;
                case InstWrite:
                    Status(id, Write(t, p[0] | (p[1] << 8), p, 2, p.Length - 2), new byte[0], reply);
                    break;
                case InstReboot:
                    // A reboot clears the RAM state that matters here: torque off, no hardware error.
                    Status(id, 0, new byte[0], reply);
                    t[AddrTorqueEnable] = 0;
                    t[70] = 0;
                    break;
                default:
                    Status(id, ErrInstruction, new byte[0], reply);
                    break;
            }
        }

        private static void Read(byte id, byte[] t, int addr, int len, List<byte> reply)
        {
            if (addr + len > t.Length)
            {
                Status(id, ErrAccess, new byte[0], reply);
                return;
            }
            byte[] data = new byte[len];
            Array.Copy(t, addr, data, 0, len);
            Status(id, 0, data, reply);
        }

        /// <summary>
        /// Returns the status error byte: an access error for a write past the table or into the
        /// EEPROM area while torque is on. Switching torque on holds the present position as the
        /// goal; with torque on the present position then follows every goal written.
        /// </summary>
        private static byte Write(byte[] t, int addr, byte[] src, int offset, int len)
        {
            if (addr + len > t.Length || (addr < AddrTorqueEnable && t[AddrTorqueEnable] != 0)) return ErrAccess;
            bool torqueWasOn = t[AddrTorqueEnable] != 0;
            Array.Copy(src, offset, t, addr, len);
            if (t[AddrTorqueEnable] != 0)
            {
                if (!torqueWasOn) Array.Copy(t, AddrPresentPosition, t, AddrGoalPosition, 4);
                Array.Copy(t, AddrGoalPosition, t, AddrPresentPosition, 4);
            }
            return 0;
        }

        private static void Put(byte[] t, int addr, int value, int size)
        {
            for (int i = 0; i < size; i++) t[addr + i] = (byte)(value >> (8 * i));
        }

        /// <summary>
        /// Takes one instruction packet (FF FF FD 00, ID, length, instruction, parameters, CRC)
        /// off the front of buf. Bytes before a header and packets with a bad CRC are dropped.
        /// </summary>
        private static bool TryTakePacket(List<byte> buf, out byte id, out byte inst, out byte[] prm)
        {
            id = inst = 0;
            prm = null;
            while (buf.Count >= 10)
            {
                int len = buf[5] | (buf[6] << 8);
                if (buf[0] != 0xFF || buf[1] != 0xFF || buf[2] != 0xFD || buf[3] != 0x00 || len < 3)
                {
                    buf.RemoveAt(0);
                    continue;
                }
                if (buf.Count < 7 + len) return false;
                byte[] packet = buf.GetRange(0, 7 + len).ToArray();
                if (Crc(packet, packet.Length - 2) != (packet[packet.Length - 2] | (packet[packet.Length - 1] << 8)))
                {
                    buf.RemoveAt(0);
                    continue;
                }
                buf.RemoveRange(0, packet.Length);
                id = packet[4];
                inst = packet[7];
                prm = new byte[len - 3];
                Array.Copy(packet, 8, prm, 0, prm.Length);
                return true;
            }
            return false;
        }

        private static void Status(byte id, byte err, byte[] data, List<byte> reply)
        {
            int len = data.Length + 4;
            List<byte> packet = new List<byte> { 0xFF, 0xFF, 0xFD, 0x00, id, (byte)len, (byte)(len >> 8), 0x55, err };
            packet.AddRange(data);
            ushort crc = Crc(packet.ToArray(), packet.Count);
            packet.Add((byte)crc);
            packet.Add((byte)(crc >> 8));
            reply.AddRange(packet);
        }

        /// <summary>
        /// Protocol 2.0 CRC-16: polynomial 0x8005, initial value 0, most significant bit first.
        /// </summary>
        private static ushort Crc(byte[] data, int length)
        {
            ushort crc = 0;
            for (int j = 0; j < length; j++)
            {
                crc ^= (ushort)(data[j] << 8);
                for (int i = 0; i < 8; i++) crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x8005) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
