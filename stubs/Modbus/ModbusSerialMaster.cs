// Stands in for NModbus4's Modbus.Device (not served by any registry here): a Modbus RTU master
// over a SerialPort with only the members the program calls. Real RTU frames (function 3 read
// holding registers, function 6 write single register) with CRC-16.
using System;
using System.IO;
using System.IO.Ports;

namespace Modbus.Device
{
    /// <summary>
    /// The link settings of a master. The timeouts are the serial port's own, in milliseconds.
    /// </summary>
    public class ModbusTransport
    {
        private readonly SerialPort _port;

        internal ModbusTransport(SerialPort port)
        {
            _port = port;
        }

        public int ReadTimeout
        {
            get { return _port.ReadTimeout; }
            set { _port.ReadTimeout = value; }
        }

        public int WriteTimeout
        {
            get { return _port.WriteTimeout; }
            set { _port.WriteTimeout = value; }
        }

        /// <summary>
        /// How many times a request is sent again after the slave did not answer in time.
        /// </summary>
        public int Retries { get; set; } = 3;
    }

    public class ModbusSerialMaster
    {
        private readonly SerialPort _port;

        public ModbusTransport Transport { get; }

        private ModbusSerialMaster(SerialPort port)
        {
            _port = port;
            Transport = new ModbusTransport(port);
        }

        /// <summary>
        /// Makes an RTU master on an open port.
        /// </summary>
        public static ModbusSerialMaster CreateRtu(SerialPort port)
        {
            return new ModbusSerialMaster(port);
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] reply = Transact(slaveAddress, 3, startAddress, numberOfPoints);
            if (reply[2] != numberOfPoints * 2)
                throw new IOException("Modbus: slave " + slaveAddress + " returned " + reply[2] + " bytes for " + numberOfPoints + " registers");
            ushort[] values = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                values[i] = (ushort)(reply[3 + 2 * i] << 8 | reply[4 + 2 * i]);
            }
            return values;
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            byte[] reply = Transact(slaveAddress, 6, registerAddress, value);
            if ((reply[2] << 8 | reply[3]) != registerAddress || (reply[4] << 8 | reply[5]) != value)
                throw new IOException("Modbus: slave " + slaveAddress + " echoed a different register or value");
        }

        /// <summary>
        /// Sends one request (two 16-bit fields after the function code) and returns the slave's
        /// reply frame. A slave that stays silent is asked again Retries times, then the
        /// TimeoutException goes to the caller; an exception reply raises an IOException.
        /// </summary>
        private byte[] Transact(byte slave, byte function, ushort first, ushort second)
        {
            byte[] request = AppendCrc(new byte[] { slave, function, (byte)(first >> 8), (byte)first, (byte)(second >> 8), (byte)second, 0, 0 });
            lock (_port)
            {
                for (int attempt = 0; ; attempt++)
                {
                    _port.DiscardInBuffer();
                    _port.Write(request, 0, request.Length);
                    try
                    {
                        return ReadReply(slave, function);
                    }
                    catch (TimeoutException)
                    {
                        if (attempt >= Transport.Retries) throw;
                    }
                }
            }
        }

        private byte[] ReadReply(byte slave, byte function)
        {
            byte[] head = ReadExactly(3);
            int length;
            if (head[1] == (function | 0x80)) length = 5;
            else if (function == 3) length = 5 + head[2];
            else length = 8;
            byte[] frame = new byte[length];
            Array.Copy(head, frame, 3);
            Array.Copy(ReadExactly(length - 3), 0, frame, 3, length - 3);

            ushort crc = Crc16(frame, length - 2);
            if (frame[length - 2] != (byte)crc || frame[length - 1] != (byte)(crc >> 8))
                throw new IOException("Modbus: CRC error in the reply of slave " + slave);
            if (frame[0] != slave)
                throw new IOException("Modbus: reply from slave " + frame[0] + " instead of " + slave);
            if (frame[1] == (function | 0x80))
                throw new IOException("Modbus: slave " + slave + " answered function " + function + " with exception code " + frame[2]);
            if (frame[1] != function)
                throw new IOException("Modbus: reply with function " + frame[1] + " to function " + function);
            return frame;
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count; )
            {
                done += _port.Read(buffer, done, count - done);
            }
            return buffer;
        }

        /// <summary>
        /// Writes the CRC of all but the last two bytes into the last two bytes, low byte first.
        /// </summary>
        private static byte[] AppendCrc(byte[] frame)
        {
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        /// <summary>
        /// The Modbus CRC-16: start 0xFFFF, reflected polynomial 0xA001.
        /// </summary>
        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
