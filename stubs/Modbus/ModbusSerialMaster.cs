// SKELETON: compile-only placeholder for the Modbus RTU master.
using System.IO.Ports;

namespace Modbus.Device
{
    public class ModbusTransport
    {
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public int Retries { get; set; }
    }

    public class ModbusSerialMaster
    {
        public ModbusTransport Transport { get; } = new ModbusTransport();
        public static ModbusSerialMaster CreateRtu(SerialPort port) { return new ModbusSerialMaster(); }
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints) { return new ushort[numberOfPoints]; }
        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value) { }
    }
}
