// SKELETON: compile-only placeholder.
namespace ROBOTARM6DOF
{
    public static class FX2N_RS232_Driver
    {
        public static bool IsConnected => false;
        public static ushort[] ReadBlock(ushort start, ushort count) { return null; }
        public static bool TryReadRegister(ushort address, out ushort value) { value = 0; return false; }
        public static void WriteRegister(ushort address, ushort value) { }
    }
}
