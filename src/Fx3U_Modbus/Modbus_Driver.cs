// SKELETON: compile-only placeholder.
using System.IO.Ports;
using Modbus.Device;

namespace Fx3U_Modbus
{
    public static class Modbus_Driver
    {
        public static SerialPort _serialPort;
        public static ModbusSerialMaster master;
        public static byte slaveID = 1;
        public static bool connect(string portName, int baudRate, byte id) { return false; }
        public static void disconnect() { }
        public static ushort readRegister(ushort address) { return 0; }
        public static void writeRegister(ushort address, ushort value) { }
    }
}
