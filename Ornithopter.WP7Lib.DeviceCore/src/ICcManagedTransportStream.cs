/*
 * Gives managed code an array-based view of the transport stream COM interface. Its GUID equals
 * that of ICcTransportStream, so one stream object can be cast to either. This internal view lets
 * the marshaler pass whole byte arrays instead of a single byte by reference.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual), ComImport, Guid("720925ED-BF3D-4B1A-9404-5142C4DF799C")]
    internal interface ICcManagedTransportStream
    {
        [DispId(1)]
        string ID { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// The callee is told cbData bytes, so a 512-byte array sent with cbData 100 hands over
        /// only its first 100 bytes.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Send([In] uint dwTimeout, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte[] pData, [In] uint cbData);
        /// <summary>
        /// SizeParamIndex=2 ties the marshaled length of the Out array to pcbBuffer, and since the
        /// array is an Out parameter, the caller must allocate it before the call.
        /// </summary>
        [DispId(3), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Recv([In] uint dwTimeout, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] byte[] pBuffer, [In, Out] ref uint pcbBuffer);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsDataAvailable();

        [DispId(5)]
        bool Buffering { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)] [param: In] set; }

        [DispId(6), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsConnected();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        void Disconnect();
    }
}
