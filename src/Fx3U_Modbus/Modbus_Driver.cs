using System;
using System.IO.Ports;
using Modbus.Device;

namespace Fx3U_Modbus
{
    /// <summary>
    /// The one Modbus RTU link to the FX3U PLC (RS485, 8-N-1). D n is holding register n.
    /// </summary>
    public static class Modbus_Driver
    {
        public static SerialPort _serialPort;
        public static ModbusSerialMaster master;
        public static byte slaveID = 1;

        /// <summary>
        /// Opens the port and makes the RTU master for slave id. Returns false, with nothing open,
        /// when the port will not open. An open link is closed first.
        /// </summary>
        public static bool connect(string portName, int baudRate, byte id)
        {
            disconnect();
            SerialPort port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One)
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
            _serialPort = port;
            master = ModbusSerialMaster.CreateRtu(port);
            slaveID = id;
            return true;
        }

        /// <summary>
        /// Closes the port and forgets the master.
        /// </summary>
        public static void disconnect()
        {
            if (_serialPort != null)
            {
                try { _serialPort.Close(); } catch (Exception) { }
                _serialPort.Dispose();
            }
            _serialPort = null;
            master = null;
        }

        /// <summary>
        /// Reads D address. Throws when the link is closed or the PLC does not answer.
        /// </summary>
        public static ushort readRegister(ushort address)
        {
            return Master().ReadHoldingRegisters(slaveID, address, 1)[0];
        }

        /// <summary>
        /// Writes value to D address. Throws when the link is closed or the PLC does not answer.
        /// </summary>
        public static void writeRegister(ushort address, ushort value)
        {
            Master().WriteSingleRegister(slaveID, address, value);
        }

        private static ModbusSerialMaster Master()
        {
            if (master == null || _serialPort == null || !_serialPort.IsOpen)
                throw new InvalidOperationException("FX3U link is not connected");
            return master;
        }
    }
}
