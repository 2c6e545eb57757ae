/*
 * Exposes a platform's child collections over COM as read-only properties: projects, devices, form
 * factors and a type-to-architecture map. Each getter returns a COM interface wrapped for managed
 * use. The four getters fill consecutive vtable slots in declaration order, which must match the
 * native interface.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual), ComImport, Guid("1D7A8E8E-FAFC-4AA8-98A0-E7AF3F44199E")]
    public interface ICcPlatform
    {
        [DispId(1)]
        ICcProjectContainer ProjectContainer { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(2)]
        ICcDeviceContainer DeviceContainer { [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(3)]
        ICcFormFactorContainer FormFactorContainer { [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(4)]
        ICcTypeToArchitectureMap TypeToArchitectureMap { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
