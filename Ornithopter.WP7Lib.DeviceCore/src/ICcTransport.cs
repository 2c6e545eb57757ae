/*
 * Describes a COM transport by its MTU, its bandwidth and whether stream IDs may repeat, and opens
 * streams on it.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), Guid("CEC5AAFB-1AD5-4CE7-ACDA-B6FB573BF66B")]
    public interface ICcTransport
    {
        [DispId(1)]
        uint MTU { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; }
        [DispId(2)]
        uint Bandwidth { [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; }
        /// <summary>
        /// CreateStream passes the stream ID as an LPWStr rather than a BSTR, together with a
        /// timeout and an async flag. It returns the stream through the ICcTransportStream view,
        /// and ICcManagedTransportStream shares that GUID for array-based calls.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ICcTransportStream CreateStream([MarshalAs(UnmanagedType.LPWStr), In] string wszStreamId, [In] uint dwTimeout, [In] bool bAsync);
        [DispId(4)]
        bool SupportsNonUniqueStreamId { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] get; }
    }
}
