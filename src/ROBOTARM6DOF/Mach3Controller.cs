/*
 * Wraps a COM connection to the running motion-control software. Connect first attaches to a
 * running instance, or else creates a new one, and then fetches the script object that every later
 * call goes through. IsConnected and _scriptObj are the shared state. The command, readout, button
 * and LED methods do nothing, or return a default, when either is unset, so Connect must succeed
 * before they have any effect.
 */
using Mach4;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms; //ต้องเพิ่ม reference ของ System.Windows.Forms เข้าไปใน project

namespace ROBOTARM6DOF
{
    public class Mach3Controller
    {
        private IMach4 _mach3 = null;
        private IMyScriptObject _scriptObj = null;
        
        public bool IsConnected { get; private set; } = false;
        
        public bool Connect()
        {
            try
            {
                _mach3 = (IMach4)Marshal.GetActiveObject("Mach4.Document");
                // All later calls use this script object, not the document. If this cast or call
                // throws, control falls through to the create-instance fallback below.
                _scriptObj = (IMyScriptObject)_mach3.GetScriptDispatch();
                IsConnected = true;
                return true;
            }
            catch (Exception)
            {
                try
                {
                    // ถ้า GetActiveObject ไม่เจอ ลองสร้าง instance ใหม่
                    Type type = Type.GetTypeFromProgID("Mach4.Document");
                    _mach3 = (IMach4)Activator.CreateInstance(type);
                    _scriptObj = (IMyScriptObject)_mach3.GetScriptDispatch();
                    IsConnected = true;
                    return true;
                }
                catch (Exception ex2)
                {
                    // Both attempts failed. The operator sees only the second attempt's error, and
                    // the caller gets false.
                    MessageBox.Show("ไม่สามารถเชื่อมต่อ Mach3 ได้ กรุณาเปิดโปรแกรม Mach3 ทิ้งไว้ก่อนรันโปรแกรม\n(แนะนำให้เปิดด้วย Run as administrator)\n\nError: " + ex2.Message, 
                        "Mach3 Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    IsConnected = false;
                    return false;
                }
            }
        }
        
        public void Disconnect()
        {
            // Only drops the references. Nothing is released explicitly, so the COM objects stay
            // alive until the runtime collects them.
            _mach3 = null;
            _scriptObj = null;
            IsConnected = false;
        }
        
        public void SendGCode(string gcode)
        {
            // When not connected the command is dropped silently, with no error or return value to
            // tell the caller.
            if (IsConnected && _scriptObj != null)
            {
                _scriptObj.Code(gcode);
            }
        }
        
        public double GetOEMDRO(short droCode)
        {
            if (IsConnected && _scriptObj != null)
            {
                return _scriptObj.GetOEMDRO(droCode);
            }
            // Returns 0.0 when not connected, which a caller cannot tell apart from a real zero
            // readout.
            return 0.0;
        }
        
        public void SetOEMDRO(short droCode, double value)
        {
            if (IsConnected && _scriptObj != null)
            {
                _scriptObj.SetOEMDRO(droCode, value);
            }
        }
        
        public void DoOEMButton(short buttonCode)
        {
            if (IsConnected && _scriptObj != null)
            {
                _scriptObj.DoOEMButton(buttonCode);
            }
        }
        
        /// <summary>
        /// Unlike the other calls, any exception from the COM call is caught here and reported as
        /// an unlit LED (false).
        /// </summary>
        public bool GetOEMLed(short ledNumber)
        {
            try
            {
                if (IsConnected && _scriptObj != null)
                {
                    return _scriptObj.GetOEMLed(ledNumber);
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
    }
}
