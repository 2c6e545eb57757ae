/*
 * Declares the server entry point over COM. It holds a locale, hands out a datastore for a given
 * locale, and opens, lists or looks up connections to devices.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport, Guid("3183E9CF-37E5-41E8-9082-39780D626F13")]
    public interface ICcServer
    {
        [DispId(1)]
        uint Locale { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] [param: In] set; }

        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CcDatastore GetDatastore([In] uint dwLocale);
        /// <summary>
        /// GetConnection takes a device, a timeout and an ICcServiceCB callback object, and writes
        /// the connection ID as a BSTR to pbstrConnectionId. That string has the same form that
        /// GetConnectionFromId accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ConManServer GetConnection([MarshalAs(UnmanagedType.Interface), In] ICcDevice piDevice, [In] uint dwTimeout, [In, MarshalAs(UnmanagedType.Interface)] ICcServiceCB piCallback, [Out, MarshalAs(UnmanagedType.BStr)] out string pbstrConnectionId);
        /// <summary>
        /// The caller's capacity goes in through dwSizeActual, and a count comes back through
        /// pdwSizeReturned. ICcServer2.EnumerateConnections2 instead returns the IDs with no size
        /// arguments.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool EnumerateConnections([In] uint dwSizeActual, out uint pdwSizeReturned, [Out, MarshalAs(UnmanagedType.Interface)] ConMan arConnectionIds);
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ConManServer GetConnectionFromId([MarshalAs(UnmanagedType.BStr), In] string bstrConnectionId);
    }
}
