/*
 * Exposes an OS image's supported platform as a read-write COM string property. Both accessors
 * share DispId 1 and marshal the value as a BSTR, and the getter takes the vtable slot before the
 * setter.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("CBD4AF76-56A8-411B-AF1D-B5EEF9819050"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcOSImage
    {
        [DispId(1)]
        string SupportedPlatform { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
