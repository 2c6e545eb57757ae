/*
 * Declares a COM dual interface over a datastore. The runtime's COM interop carries each call,
 * marshaling strings as BSTRs and returning each container as an interface pointer wrapped for
 * managed use. The container properties lead to the device, OS image, package, platform, property
 * and service category collections, whose own interfaces hold the per-object calls. The interface
 * is ComImport and dual, so early-bound calls use vtable slots in declaration order. Members must
 * not be reordered or removed.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The GUID is the interface ID that QueryInterface is asked for when a COM object is cast to
    /// this type, so changing it makes that cast fail.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual), Guid("52353EA6-0E12-400C-9D75-DDD5DA72141F")]
    public interface ICcDatastore
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Save();
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void RegisterRefreshEvent([In, MarshalAs(UnmanagedType.BStr)] string EventName);
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void UnregisterRefreshEvent();

        [DispId(4)]
        ICcDeviceContainer DeviceContainer { [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(5)]
        ICcOSImageContainer OSImageContainer { [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(6)]
        ICcPackageContainer PackageContainer { [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(7)]
        ICcPlatformContainer PlatformContainer { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(8)]
        ICcPropertyContainer PropertyContainer { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(9)]
        ICcServiceCategoryContainer ServiceCategoryContainer { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(9)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Version is read-only and comes back as a BSTR converted to a managed string.
        /// </summary>
        [DispId(10)]
        string Version { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
