/*
 * Declares late-bound COM interfaces through which the controller reaches the motion-control
 * software. IMach4 yields the script object, and IMyScriptObject carries the command, DRO, button
 * and LED calls. Both are IDispatch interfaces, so each call is dispatched by its DispId. Those
 * numbers, not the method names, select what runs on the other side.
 */
using System;
using System.Runtime.InteropServices;

namespace Mach4
{
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("D5DC1674-0CB6-47D4-BD22-E6D60631C86D")]
    public interface IMach4
    {
        /// <summary>
        /// Returned as a bare IDispatch, which the controller then casts to IMyScriptObject.
        /// </summary>
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetScriptDispatch();
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("F1D3EE6C-AB32-4996-B270-F415613F5BA3")]
    public interface IMyScriptObject
    {
        [DispId(28)]
        void Code([In, MarshalAs(UnmanagedType.BStr)] string Command);

        [DispId(40)]
        void DoOEMButton(short Button);

        [DispId(44)]
        bool GetOEMLed(short Led);

        [DispId(45)]
        double GetOEMDRO(short dro);

        [DispId(48)]
        void SetOEMDRO(short dro, double value);
    }
}
