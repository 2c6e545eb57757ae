/*
 * Declares an IUnknown-based COM interface, so calls bind only through the vtable.
 * EnumerateConnections2 returns a SAFEARRAY of BSTRs, which the marshaler turns into a managed
 * Array of strings.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("BF9FC3B3-B91B-44E4-A76D-AEA9BAC8F2D6"), ComImport, TypeLibType(TypeLibTypeFlags.FDual), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICcServer2
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)]
        Array EnumerateConnections2();
    }
}
