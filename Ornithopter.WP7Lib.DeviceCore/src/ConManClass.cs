/*
 * Declares a creatable COM class, so constructing it with new asks COM to create the object
 * registered under the Guid, and every extern member then forwards to that object. It covers
 * connection management. That includes fetching datastores for a locale, opening a connection to
 * an ICcDevice with a timeout and callback, and listing connection ids. It also maps server GUIDs
 * to devices, server objects and endpoint strings. The locale can be set both through a property,
 * which exists on the class and explicitly on ICcServer, and through SetLocale.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Ornithopter.WP7Lib.DeviceCore
{
    /// <summary>
    /// FCanCreate marks the class as creatable through COM, which is what lets managed code
    /// instantiate it directly.
    /// </summary>
    [
        ComImport,
        ClassInterface(ClassInterfaceType.None),
        TypeLibType(TypeLibTypeFlags.FCanCreate),
        Guid("250BEABB-55E8-43BB-AC97-2D95674ECE14")
    ]
    public class ConManClass : ConMan, ICcServer, ICcServer2, IConMan
    {
        /// <summary>
        /// Produces a GUID for a device and endpoint pair. The Get...FromServerGuid and
        /// GetServerGuidInfo calls below take a GUID of this same type.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void CreateNewServerGuid([In, MarshalAs(UnmanagedType.Interface)] ICcDevice in_piDevice, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrEndPoint, out Guid out_pguidServer);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void Datastore([MarshalAs(UnmanagedType.Interface)] out CcDatastore out_ppiDatastore);
        /// <summary>
        /// The caller states the buffer size in dwSizeActual and reads the filled count from
        /// pdwSizeReturned. EnumerateConnections2 instead returns a SAFEARRAY of BSTRs, marshaled
        /// to an Array whose elements are strings, so no size has to be chosen up front.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern bool EnumerateConnections([In] uint dwSizeActual, out uint pdwSizeReturned, [Out, MarshalAs(UnmanagedType.Interface)] ConMan arConnectionIds);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)]
        public virtual extern Array EnumerateConnections2();
        /// <summary>
        /// in_ArraySize is the capacity the caller supplies, out_pNoOfServerGuids is the count
        /// written, and out_pbMoreServerGuids is an int flag rather than a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void EnumerateServerGuids([In] uint in_ArraySize, out uint out_pNoOfServerGuids, out Guid out_ArrayOfServerGuids, out int out_pbMoreServerGuids);
        /// <summary>
        /// Returns the server object and also writes a BSTR connection id, the same string type
        /// GetConnectionFromId accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ConManServer GetConnection([In, MarshalAs(UnmanagedType.Interface)] ICcDevice piDevice, [In] uint dwTimeout, [In, MarshalAs(UnmanagedType.Interface)] ICcServiceCB piCallback, [MarshalAs(UnmanagedType.BStr)] out string pbstrConnectionId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(5)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ConManServer GetConnectionFromId([In, MarshalAs(UnmanagedType.BStr)] string bstrConnectionId);
        [MethodImpl(MethodImplOptions.InternalCall), DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CcDatastore GetDatastore([In] uint dwLocale);
        /// <summary>
        /// Marking a ref Guid as [In] passes the GUID by pointer without copying it back, so
        /// marshaling leaves the caller's value unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetDeviceFromServerGuid([In] ref Guid in_guidServer, [MarshalAs(UnmanagedType.Interface)] out ICcDevice out_ppiDevice);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetServerFromServerGuid([In] ref Guid in_guidServer, [MarshalAs(UnmanagedType.Interface)] out IConManServer out_ppunkServer);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void GetServerGuidInfo([In] ref Guid in_guidServer, [MarshalAs(UnmanagedType.BStr)] out string out_pbstrEndPoint);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetLocale([In] uint in_dwLangID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void SetRegistryRoot([In, MarshalAs(UnmanagedType.BStr)] string in_bstrRegistryRoot);
        /// <summary>
        /// The public Locale and the explicit ICcServer.Locale both use dispatch ID 1 and are each
        /// extern, so both read and write the same native property through different interface
        /// slots.
        /// </summary>
        [DispId(1)]
        public virtual extern uint Locale
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [param: In]
            set;
        }
        [DispId(1)]
        extern uint ICcServer.Locale
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
            [param: In]
            set;
        }
    }
}
