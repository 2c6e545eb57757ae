/*
 * Binds a device in the datastore to a service per category and to an OS image through COM calls,
 * and every string ID crosses as a BSTR. The Set, Clear and Get methods come in matching groups.
 * The service map is keyed by a service category ID, while the OS image methods take no category
 * and so address one image per device.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("8F023C2C-3A42-4DE9-B655-0061455C4566"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcDevice
    {
        [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetServiceMap([In, MarshalAs(UnmanagedType.BStr)] string in_bstrServiceCategoryID, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrServiceInfoID);
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClearServiceMap([In, MarshalAs(UnmanagedType.BStr)] string in_bstrServiceCategoryID);
        /// <summary>
        /// GetServiceMap looks up by the same category ID that SetServiceMap and ClearServiceMap
        /// take, and returns the mapped entry as an ICcServiceInfo interface.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ICcServiceInfo GetServiceMap([MarshalAs(UnmanagedType.BStr), In] string in_bstrServiceCategoryID);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SetOSImage([In, MarshalAs(UnmanagedType.BStr)] string in_bstrOSImage);
        [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClearOSImage();
        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ICcOSImage GetOSImage();
    }
}
