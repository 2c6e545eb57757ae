/*
 * Holds one string value as a read-write COM property and can be given a nested property
 * container.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual), ComImport, Guid("63C04B11-49C5-42D1-8C52-D933599886A4")]
    public interface ICcProperty
    {
        /// <summary>
        /// Value is marshaled as a BSTR in both directions.
        /// </summary>
        [DispId(1)]
        string Value { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: MarshalAs(UnmanagedType.BStr), In] set; }
        /// <summary>
        /// AddPropertyContainer takes no arguments and returns nothing, so the new container is
        /// reached only through the object's own members.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AddPropertyContainer();
    }
}
