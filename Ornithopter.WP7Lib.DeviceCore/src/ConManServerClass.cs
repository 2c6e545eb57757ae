/*
 * Exposes a native connection-manager COM object to managed code as a class that can be created
 * directly. The runtime creates the object from the CLSID in the Guid attribute, and each extern
 * member forwards to the matching slot of one of the interfaces listed on the class declaration.
 * No member has a managed body, so the connection, any registered callbacks and any initialisation
 * all live in the native object, and any required call order is set there, not here. Arguments
 * cross the boundary under the MarshalAs rules on each parameter. A failing HRESULT surfaces as an
 * exception, because no member uses PreserveSig.
 */
namespace Ornithopter.WP7Lib.DeviceCore
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ClassInterfaceType.None stops a class interface from being generated, so COM-side callers
    /// reach this object only through the interfaces it implements. FCanCreate, together with
    /// ComImport and the Guid, lets `new ConManServerClass()` create the native object from that
    /// CLSID.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("B3ADC27E-F297-4129-8760-918AE060AF79")]
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class ConManServerClass : ConManServer, ICcConnection, ICcConnection2, ICcConnection3, ICcConnection4, IConManServer2, IConManServerCore, IConManServer
    {
        /// <summary>
        /// InternalCall with MethodCodeType.Runtime means the runtime supplies the body and
        /// dispatches the call to the COM object. Every member below follows this pattern, so a new
        /// member needs the same attributes and no body.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AbortConnect();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void AbortSend();
        /// <summary>
        /// Takes no arguments and returns nothing, so the only sign of failure is an exception
        /// raised from the native HRESULT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void ActivateDevice();
        /// <summary>
        /// DispId 0x1a is 26. The handle is a plain uint, the same type as the out_pProcessHandle
        /// that LaunchProcess returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x1a)]
        public virtual extern void CloseProcessHandle([In] uint in_ProcessHandle);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void Connect();
        /// <summary>
        /// DispIds in this class mix hex and decimal. 0x15 is 21, which places ConnectDevice
        /// between CreateStream's 20 and DisconnectDevice's 0x16 (22). Compare the values
        /// numerically before adding a new one.
        /// </summary>
        [DispId(0x15)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void ConnectDevice();
        /// <summary>
        /// The returned interface pointer is wrapped in a runtime callable wrapper. The service id
        /// is marshalled as a BSTR, and a null string arrives as a null BSTR.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern ICcTransportStream CreateRemoteServiceStream([In, MarshalAs(UnmanagedType.BStr)] string bstrServiceId, [In] uint dwTimeout);
        /// <summary>
        /// A managed object passed as piCallback is exposed to native code through a COM callable
        /// wrapper. pdwCookieId is written only by the native side and comes back as a uint.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(20)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ICcTransportStream CreateStream([In, MarshalAs(UnmanagedType.BStr)] string bstrStreamId, [In] uint dwTimeout, [In, MarshalAs(UnmanagedType.Interface)] ICcServiceCB piCallback, out uint pdwCookieId);
        /// <summary>
        /// bool parameters on COM interop methods marshal as VARIANT_BOOL by default, so bRemoveAll
        /// crosses as a two-byte value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)]
        public virtual extern void DeleteDirectory([In, MarshalAs(UnmanagedType.LPWStr)] string in_szDeviceDirectory, [In] bool bRemoveAll);
        /// <summary>
        /// LPWStr parameters go across as null-terminated UTF-16 pointers, not as the
        /// length-prefixed BSTRs used by other members. Keep each parameter's MarshalAs as it is,
        /// because the native side expects a specific kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DeployPackage([In, MarshalAs(UnmanagedType.LPWStr)] string serviceId, [In, MarshalAs(UnmanagedType.LPWStr)] string cmdLineAnnex, [In] int flags);
        [DispId(0x16)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DisconnectDevice();
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void DownloadPackage([In, MarshalAs(UnmanagedType.LPWStr)] string pwszPackageId);
        /// <summary>
        /// Returns two separate SafeArrays: one with VT_BSTR elements that arrive as strings and
        /// one with VT_UI4 elements that arrive as uint. Both come back typed only as System.Array,
        /// so elements are read through Array members.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x19)]
        public virtual extern void EnumerateProcesses([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out Array out_Processes, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI4)] out Array out_ProcessesId);
        /// <summary>
        /// Without PreserveSig, the managed return value stands in for the native method's final
        /// out value. The uint here is that value, and the HRESULT is turned into an exception
        /// instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern uint GetApplicationType([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId);
        /// <summary>
        /// The returned SafeArray of BSTR becomes a System.Array whose elements are strings.
        /// </summary>
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern Array GetDirectoryListing([In, MarshalAs(UnmanagedType.BStr)] string in_szSoureDeviceDirPath);
        /// <summary>
        /// tagFileInfo is filled by the native side. Its managed layout must match the native
        /// structure field for field, or the values read will be wrong.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetFileInfo([In, MarshalAs(UnmanagedType.LPWStr)] string in_szDeviceFile, out tagFileInfo out_pFileInfo);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern int GetInstalledApplicationCount();
        /// <summary>
        /// Fills two independent SafeArrays of strings through out parameters. Neither needs to be
        /// allocated by the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetInstalledApplicationIDs([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out Array out_pProductIds, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out Array out_pInstanceIds);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern tagFileInfo GetInstalledFileInfo([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrFileRelativePath);
        /// <summary>
        /// Returns two outputs: a bool marshalled as VARIANT_BOOL and a uint. DispId 13 is in
        /// decimal.
        /// </summary>
        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetProcessExitCode([In] uint in_ProcessID, out bool out_pbProcessExited, out uint out_pdwProcessExited);
        /// <summary>
        /// Takes an LPWStr and returns a BSTR. The marshaller copies the returned BSTR into a
        /// managed string and frees the native copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetServiceStreamId([In, MarshalAs(UnmanagedType.LPWStr)] string serviceId);
        /// <summary>
        /// GetSystemInfo fills tagPlatformInfo, while GetSystemInfoEx fills a different structure,
        /// tagSystemInfoEx. The two are not interchangeable.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetSystemInfo(out tagPlatformInfo out_pSystemInfo);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetSystemInfoEx(out tagSystemInfoEx out_pSystemInfo);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void GetTransmitionInfo(out tagTransactionInfo out_pTransactionInfo);
        /// <summary>
        /// The IConManServerCore_ members have the same signatures as AbortConnect, Connect,
        /// GetTransmitionInfo, InitEx, IsConnected, RegisterCallback and UnregisterCallback, but
        /// they are separate members. Merging or renaming them would break the mapping to the
        /// interface slots they implement.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IConManServerCore_AbortConnect();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IConManServerCore_Connect();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IConManServerCore_GetTransmitionInfo(out tagTransactionInfo out_pTransactionInfo);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IConManServerCore_InitEx([In, MarshalAs(UnmanagedType.Interface)] ICcDevice in_pDevice, [In, MarshalAs(UnmanagedType.Interface)] CcDatastore in_pDatastore);
        /// <summary>
        /// This form reports the state as an int through an out parameter, not as the bool returned
        /// by the parameterless IsConnected.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IConManServerCore_IsConnected(out int out_pbConnected);
        /// <summary>
        /// in_CallbackFilter is passed through unchanged as a uint; no managed code here interprets
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IConManServerCore_RegisterCallback([In, MarshalAs(UnmanagedType.Interface)] IConManServerCallback in_pServerCallback, [In] uint in_CallbackFilter);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IConManServerCore_UnregisterCallback([In, MarshalAs(UnmanagedType.Interface)] IConManServerCallback in_pServerCallback);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void InitEx([In, MarshalAs(UnmanagedType.Interface)] ICcDevice in_pDevice, [In, MarshalAs(UnmanagedType.Interface)] CcDatastore in_pDatastore);
        /// <summary>
        /// InitEx2 takes the same device and datastore arguments as InitEx plus one extra uint,
        /// in_lcid.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void InitEx2([In, MarshalAs(UnmanagedType.Interface)] ICcDevice in_pDevice, [In, MarshalAs(UnmanagedType.Interface)] CcDatastore in_pDatastore, [In] uint in_lcid);
        /// <summary>
        /// All five arguments are BSTR strings passed in this order. The same order is used by
        /// UpdateApplication, and it must match the native signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void InstallApplication([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId, [In, MarshalAs(UnmanagedType.BStr)] string in_pInstanceId, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrApplicationGenre, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrAppIconPath, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrXapPath);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool IsApplicationInstalled([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern bool IsApplicationRunning([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId);
        /// <summary>
        /// IsConnected has two overloads. This one returns bool and carries DispId 0x13 (19); the
        /// one below writes an int. Callers pick one by signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x13)]
        public virtual extern bool IsConnected();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void IsConnected(out int out_pbConnected);
        /// <summary>
        /// Returns a uint produced natively for the given product id. Its meaning is not defined
        /// here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern uint LaunchApplication([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void LaunchApplicationWithService([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrServiceInfo);
        /// <summary>
        /// DispId 11. Writes two uints, a process id and a process handle. That id type matches
        /// GetProcessExitCode and TerminateProcess, and the handle type matches CloseProcessHandle.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void LaunchProcess([In, MarshalAs(UnmanagedType.LPWStr)] string in_szExecutable, [In, MarshalAs(UnmanagedType.LPWStr)] string in_szArgument, [In] uint in_CreationFlags, out uint out_pProcessID, out uint out_pProcessHandle);
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void MakeDirectory([In, MarshalAs(UnmanagedType.LPWStr)] string in_szDeviceDirectory);
        /// <summary>
        /// The out BSTR sits between two LPWStr inputs. Parameter order must match the native
        /// method exactly, since COM calls bind by position.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void ProvisionDeviceXML([In, MarshalAs(UnmanagedType.LPWStr)] string pszWXMLin, [In] uint in_Flags, [MarshalAs(UnmanagedType.BStr)] out string pszXMLout, [In, MarshalAs(UnmanagedType.LPWStr)] string in_DllNameName);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        public virtual extern void ReceiveFile([In, MarshalAs(UnmanagedType.LPWStr)] string in_szDeviceFile, [In, MarshalAs(UnmanagedType.LPWStr)] string in_szDesktopFile, [In] uint CreationDisposition);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegisterCallback([In, MarshalAs(UnmanagedType.Interface)] IConManServerCallback in_pServerCallback, [In] uint in_CallbackFilter);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegisterNotifyCallback([In, MarshalAs(UnmanagedType.Interface)] ICcServiceCB pCallBack);
        /// <summary>
        /// hKey is a 32-bit int, and lpSubKey is an LPWStr. The same pair starts each Registry
        /// member.
        /// </summary>
        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegistryCreateKey([In] int hKey, [In, MarshalAs(UnmanagedType.LPWStr)] string lpSubKey);
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegistryDeleteKey([In] int hKey, [In, MarshalAs(UnmanagedType.LPWStr)] string lpSubKey);
        /// <summary>
        /// DispId 0x12 is 18, 0x11 is 17 and 0x10 is 16, so these three registry members use
        /// consecutive IDs below IsConnected's 19.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12)]
        public virtual extern void RegistryDeleteValue([In] int hKey, [In, MarshalAs(UnmanagedType.LPWStr)] string lpSubKey, [In, MarshalAs(UnmanagedType.LPWStr)] string lpValueName);
        /// <summary>
        /// pcbValue is passed in and out by reference, so the native side can both read the value
        /// the caller supplies and overwrite it.
        /// </summary>
        [DispId(0x11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RegistryQueryValue([In] int hKey, [In, MarshalAs(UnmanagedType.LPWStr)] string lpSubKey, [In, MarshalAs(UnmanagedType.LPWStr)] string lpValueName, out uint dwType, [Out, MarshalAs(UnmanagedType.Interface)] ConManServer lpValue, [In, Out] ref uint pcbValue);
        /// <summary>
        /// [In] ref byte passes the address of a single byte. Passing ref buf[0] with cbData =
        /// buf.Length gives the native side the buffer's start and size; for example, a 4-byte
        /// buffer is sent with cbData 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x10)]
        public virtual extern void RegistrySetValue([In] int hKey, [In, MarshalAs(UnmanagedType.LPWStr)] string lpSubKey, [In, MarshalAs(UnmanagedType.LPWStr)] string lpValueName, [In] uint dwType, [In] ref byte lpData, [In] uint cbData);
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void RemoveFile([In, MarshalAs(UnmanagedType.LPWStr)] string in_szDeviceFile);
        /// <summary>
        /// The result comes back through an out SafeArray of BSTR, not as the return value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)]
        public virtual extern void SearchFileSystem([In, MarshalAs(UnmanagedType.LPWStr)] string in_Criteria, [In, MarshalAs(UnmanagedType.LPWStr)] string in_StartingDirectory, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out Array out_FileSystems);
        /// <summary>
        /// tagFileCustomAction is passed by value as an input structure, after the uint
        /// CreationDisposition.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SendFile([In, MarshalAs(UnmanagedType.LPWStr)] string in_szDesktopFile, [In, MarshalAs(UnmanagedType.LPWStr)] string in_szDeviceFile, [In] uint CreationDisposition, [In] tagFileCustomAction in_FileCustomAction);
        /// <summary>
        /// The structure is passed by reference but marked [In], so native changes to it are not
        /// copied back into the caller's variable.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetFileInfo([In, MarshalAs(UnmanagedType.LPWStr)] string in_szDeviceFile, [In] ref tagFileInfo in_pFileInfo);
        /// <summary>
        /// IUnknown marshalling accepts any object and hands the native side its IUnknown pointer.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void SetSQMProviderInterface([In, MarshalAs(UnmanagedType.IUnknown)] object in_pSqmCallback);
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void TerminateProcess([In] uint in_ProcessID);
        /// <summary>
        /// Takes only a product id as a BSTR and returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void TerminateRunningApplicationInstances([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void UninstallApplication([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void UnregisterCallback([In, MarshalAs(UnmanagedType.Interface)] IConManServerCallback in_pServerCallback);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void UnregisterNotifyCallback([In, MarshalAs(UnmanagedType.Interface)] ICcServiceCB in_pServerCallback);
        /// <summary>
        /// Same five BSTR parameters, in the same order, as InstallApplication.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void UpdateApplication([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId, [In, MarshalAs(UnmanagedType.BStr)] string in_pInstanceId, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrApplicationGenre, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrAppIconPath, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrXapPath);
        /// <summary>
        /// The trailing bool crosses as VARIANT_BOOL, like the other bool parameters here.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void UpdateInstalledFile([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrFileRelativePath, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrSourceFilePath, [In] bool in_fUpdateFileInfo);
        /// <summary>
        /// Both arrays are passed by reference but marked [In], so any native changes are not
        /// copied back. The uint result takes the place of the native final out value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern uint UpdateInstalledFiles([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] ref Array in_FileNames, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] ref Array in_XapDeviceRelativePaths);
        /// <summary>
        /// Takes the same arguments as UpdateInstalledFiles but returns nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void UpdateInstalledFilesInfo([In, MarshalAs(UnmanagedType.BStr)] string in_pProductId, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] ref Array in_FileNames, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] ref Array in_XapDeviceRelativePaths);
        /// <summary>
        /// DispId 0x17 is 23, which sits between DisconnectDevice's 22 and SearchFileSystem's 24.
        /// </summary>
        [DispId(0x17)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        public virtual extern void VerifyFilesInstalled([In] uint in_ArraySize, [In, MarshalAs(UnmanagedType.Interface)] ConManServer in_InfoArray, [Out, MarshalAs(UnmanagedType.Interface)] ConManServer out_ExistenceArray);

        /// <summary>
        /// The public DeviceId getter has DispId 1. It returns a BSTR that is converted to a
        /// managed string.
        /// </summary>
        [DispId(1)]
        public virtual extern string DeviceId { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// The explicit ICcConnection.DeviceId is reached only through a reference of that
        /// interface type. It must stay alongside the public property, because each satisfies a
        /// different declaration.
        /// </summary>
        [DispId(1)]
        extern string ICcConnection.DeviceId { [DispId(1), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
        
		/// <summary>
		/// The explicit ICcConnection2.Transport has DispId 8. That value is also used by
		/// DownloadPackage, so IDs here are not unique across the whole class.
		/// </summary>
		[DispId(8)]
        extern ICcTransport ICcConnection2.Transport { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// The public Transport getter has no DispId. It returns the transport interface pointer
        /// wrapped in a runtime callable wrapper.
        /// </summary>
        public virtual extern ICcTransport Transport { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
