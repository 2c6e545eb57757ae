/*
 * Manages a keyed set of datastore objects over COM. Objects are added with an ID and a name,
 * found and deleted by that ID, and enumerated as a CcCollection.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("26D1CA67-824A-403B-A218-151F9B2271D1"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcObjectContainer
    {
        /// <summary>
        /// FindObject and AddObject both return the object as CcDatastorePrivate, marshaled as an
        /// interface pointer, so a caller can use an object it just added without a second lookup.
        /// </summary>
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CcDatastorePrivate FindObject([MarshalAs(UnmanagedType.BStr), In] string in_bstrID);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CcCollection EnumerateObjects();
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        CcDatastorePrivate AddObject([MarshalAs(UnmanagedType.BStr), In] string in_bstrID, [MarshalAs(UnmanagedType.BStr), In] string in_bstrName);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void DeleteObject([MarshalAs(UnmanagedType.BStr), In] string in_bstrID);
    }
}
