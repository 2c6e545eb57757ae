/*
 * Defines a callback that a caller implements and passes to ICcServer.GetConnection. Both methods
 * carry a current and an end state. One adds a current and a maximum value, and the other adds a
 * text and an optional COM object.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport, Guid("80F8C92F-A3D6-4EDE-80AC-05845C77C598")]
    public interface ICcServiceCB
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnProgressNotify([In] uint dwCurrentState, [In] uint dwEndState, [In] uint dwCurrentValue, [In] uint dwMaxValue);
        /// <summary>
        /// pwszStringData arrives as an LPWStr converted to a managed string, and pUnk as an
        /// IUnknown wrapped in an object.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void OnStatusChangeNotify([In] uint dwCurrentState, [In] uint dwEndState, [MarshalAs(UnmanagedType.LPWStr), In] string pwszStringData, [In, MarshalAs(UnmanagedType.IUnknown)] object pUnk);
    }
}
