/*
 * Declares the public view of a transport stream COM object, sharing its GUID with
 * ICcManagedTransportStream. Send and Recv move data, each with a timeout. IsDataAvailable,
 * IsConnected and Buffering report or adjust the stream's state, and Disconnect ends it.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("720925ED-BF3D-4B1A-9404-5142C4DF799C"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface ICcTransportStream
    {
        [DispId(1)]
        string ID { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// pData is one byte passed by reference, so the callee gets its address. Passing the first
        /// element of a byte array, as ref buffer[0], pins the array and hands over the start of
        /// its storage alongside cbData.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void Send([In] uint dwTimeout, [In] ref byte pData, [In] uint cbData);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        void Recv([In] uint dwTimeout, out byte pBuffer, [In, Out] ref uint pcbBuffer);
        [DispId(4), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool IsDataAvailable();

        [DispId(5)]
        bool Buffering { [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] get; [DispId(5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [param: In] set; }

        /// <summary>
        /// IsConnected and IsDataAvailable return a managed bool through default COM bool
        /// marshaling.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        bool IsConnected();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        void Disconnect();
    }
}
