/*
 * Declares COM interop types by GUID. Most are empty ComImport interfaces whose casts query the
 * interface. ICcConnection and ICcConnection2 each expose one property. Some interfaces carry a
 * CoClass attribute, so C# can construct them with new. A few structs are empty and sequential.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    // COM types that the interop classes name, with only the members they implement explicitly.
    // The GUIDs of the interfaces not declared in their own files are placeholder values.

    [ComImport, Guid("C1F87BDB-6C2A-4E74-BB09-7098FF48B8E4"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcDeviceContainer
    {
    }

    /// <summary>
    /// ComImport means the runtime supplies no managed code; casting a COM object to this type
    /// calls QueryInterface with the GUID, and FDual marks it as callable both through IDispatch
    /// and its vtable.
    /// </summary>
    [ComImport, Guid("39A0800A-8F26-40E9-BA64-4F0B17FEA8D5"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcFormFactorContainer
    {
    }

    [ComImport, Guid("6429117A-74E8-47F5-B6D6-B363818A9922"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcProjectContainer
    {
    }

    [ComImport, Guid("E644A82C-A280-4440-973F-BF282B78920C"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcTypeToArchitectureMap
    {
    }

    [ComImport, Guid("97EB6480-C1DC-465F-AB4D-BBEA30962152"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcPropertyContainer
    {
    }

    [ComImport, Guid("A2621AAF-C0C2-4DB5-B367-67F24910C922"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcPlatformContainer
    {
    }

    [ComImport, Guid("0C44642E-F801-4B2D-BADF-650C57B77A18"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcOSImageContainer
    {
    }

    [ComImport, Guid("3A48837E-BC3F-40CE-B139-E0DA2E1999E5"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcPackageContainer
    {
    }

    [ComImport, Guid("C194AB8E-7604-4696-BD60-26C68B80EE5E"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcServiceCategoryContainer
    {
    }

    [ComImport, Guid("2F89CF7A-FF1E-4917-AC03-F617A3EE3729"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcServiceInfo
    {
    }

    /// <summary>
    /// CcCollection below carries this same GUID, so a cast to either asks the object for the same
    /// interface.
    /// </summary>
    [ComImport, Guid("264A60EB-9A22-41A7-ADB0-5FA38497F934"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcCollection
    {
    }

    [ComImport, Guid("FD9D3258-68AF-4DC0-B4F2-BE0E198C5A08"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcConnection3
    {
    }

    [ComImport, Guid("638849F8-CB9F-44C5-A578-59F0560D4BF0"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcConnection4
    {
    }

    /// <summary>
    /// ConMan below shares this GUID and adds the CoClass link to ConManClass.
    /// </summary>
    [ComImport, Guid("46D6D223-38B5-4486-A87C-550F0CE721F2"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IConMan
    {
    }

    /// <summary>
    /// ConManServer below shares this GUID and links it to ConManServerClass.
    /// </summary>
    [ComImport, Guid("48CEFBA8-A65C-4761-94C6-B2DB264FCEC3"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IConManServer
    {
    }

    [ComImport, Guid("FC788CA4-AD80-4415-B410-54AD182B3A4F"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IConManServer2
    {
    }

    [ComImport, Guid("BA7916F6-F1B9-46F2-AC33-AAE2DA3FB7C9"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IConManServerCore
    {
    }

    [ComImport, Guid("AAEB95DE-950C-4AE7-8A5A-BB97603FC721"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IConManServerCallback
    {
    }

    [ComImport, Guid("18A4E6A7-64E2-4BBD-97A7-CB444BA80894"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcConnection
    {
        /// <summary>
        /// In a dual interface, declaration order sets the vtable slot, so DeviceId is called
        /// through the first slot after the IDispatch methods; the BStr is marshaled into a managed
        /// string.
        /// </summary>
        [DispId(1)]
        string DeviceId { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, Guid("A2FD45A1-2368-4DE5-A8B5-64327CB58165"), TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICcConnection2
    {
        /// <summary>
        /// DispId 8 is used only by late-bound IDispatch calls; an early-bound call goes through
        /// the first vtable slot after IDispatch, as Transport is the only member declared.
        /// </summary>
        [DispId(8)]
        ICcTransport Transport { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Carries no CoClass, so it can only be obtained by casting an existing COM object, not
    /// constructed.
    /// </summary>
    [ComImport, Guid("52353EA6-0E12-400C-9D75-DDD5DA72141F")]
    public interface CcDatastore : ICcDatastore
    {
    }

    /// <summary>
    /// CoClass lets "new CcDatastorePrivate()" create a CcDatastorePrivateClass instance and return
    /// it as this interface.
    /// </summary>
    [ComImport, Guid("4710E236-63E2-4DE8-865C-840722C84A09"), CoClass(typeof(CcDatastorePrivateClass))]
    public interface CcDatastorePrivate : ICcObject
    {
    }

    [ComImport, Guid("264A60EB-9A22-41A7-ADB0-5FA38497F934")]
    public interface CcCollection : ICcCollection
    {
    }

    /// <summary>
    /// "new ConMan()" creates a ConManClass instance through the CoClass link.
    /// </summary>
    [ComImport, Guid("46D6D223-38B5-4486-A87C-550F0CE721F2"), CoClass(typeof(ConManClass))]
    public interface ConMan : IConMan
    {
    }

    /// <summary>
    /// "new ConManServer()" creates a ConManServerClass instance through the CoClass link.
    /// </summary>
    [ComImport, Guid("48CEFBA8-A65C-4761-94C6-B2DB264FCEC3"), CoClass(typeof(ConManServerClass))]
    public interface ConManServer : IConManServer
    {
    }

    /// <summary>
    /// Sequential layout keeps fields in declaration order when marshaled; with no fields declared,
    /// this struct and the ones below carry no data across the boundary.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagFileInfo
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagFileCustomAction
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagPlatformInfo
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagSystemInfoEx
    {
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagTransactionInfo
    {
    }
}
