/*
 * Declares a COM-imported class whose members are all extern, so each call is handed by the
 * runtime to the COM object registered under the class Guid rather than to managed code. One
 * object answers for several interfaces at once. It covers container operations keyed by a string
 * ID (add, find, delete, enumerate), a readable ID, a settable Name, a read-only protection flag,
 * a property value, and platform containers for devices, form factors, projects and a
 * type-to-architecture map. Strings cross as BSTRs and returned objects as COM interface pointers.
 * Members that two interfaces share by name appear twice, once public and once as an explicit
 * interface implementation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Ornithopter.WP7Lib.DeviceCore
{
    /// <summary>
    /// ClassInterfaceType.None stops the runtime from generating a class interface, so callers
    /// reach the object only through the interfaces listed on the class, and the Guid has to be the
    /// CLSID of the native class.
    /// </summary>
    [
        ComImport,
        ClassInterface(ClassInterfaceType.None),
        Guid("9715716E-6E70-4B25-A498-ECA43BAB0B8F")
    ]
    public class CcDatastorePrivateClass : CcDatastorePrivate, ICcObject, ICcObjectContainer, ICcProperty, ICcPropertyContainer, ICcPlatform, ICcPlatformContainer
    {
        /// <summary>
        /// The new child comes back typed as the same CcDatastorePrivate interface this class
        /// implements, and both the ID and the name are marshaled as BSTRs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CcDatastorePrivate AddObject([In, MarshalAs(UnmanagedType.BStr)] string in_bstrID, [In, MarshalAs(UnmanagedType.BStr)] string in_bstrName);
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void AddPropertyContainer();
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void DeleteObject([In, MarshalAs(UnmanagedType.BStr)] string in_bstrID);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CcCollection EnumerateObjects();
        /// <summary>
        /// Takes one BSTR ID, the same parameter shape as DeleteObject. What comes back for an ID
        /// that is not present is decided on the COM side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern CcDatastorePrivate FindObject([In, MarshalAs(UnmanagedType.BStr)] string in_bstrID);
        public virtual extern ICcDeviceContainer DeviceContainer
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        public virtual extern ICcFormFactorContainer FormFactorContainer
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// These dispatch IDs belong to the object and property interfaces. The same numbers
        /// reappear on the ICcPlatform members below, because each interface numbers its dispatch
        /// members separately.
        /// </summary>
        [DispId(2)]
        public virtual extern string ID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// No setter is declared, so managed callers can only read this flag.
        /// </summary>
        [DispId(3)]
        public virtual extern bool IsProtected
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        [DispId(1)]
        public virtual extern string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(4)]
        public virtual extern ICcPropertyContainer PropertyContainer
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// This explicit implementation fills ICcPlatform's own slot apart from the public
        /// DeviceContainer above. Code holding an ICcPlatform reference reaches this one, while
        /// code holding the class reaches the public one, and both end in native code.
        /// </summary>
        [DispId(2)]
        extern ICcDeviceContainer ICcPlatform.DeviceContainer
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(3)]
        extern ICcFormFactorContainer ICcPlatform.FormFactorContainer
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(1)]
        extern ICcProjectContainer ICcPlatform.ProjectContainer
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        [DispId(4)]
        extern ICcTypeToArchitectureMap ICcPlatform.TypeToArchitectureMap
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// The explicit ICcProperty.Value and the public Value further down both read and write a
        /// BSTR. Which one runs depends on whether the caller's reference is typed as ICcProperty
        /// or as the class.
        /// </summary>
        [DispId(1)]
        extern string ICcProperty.Value
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        public virtual extern ICcProjectContainer ProjectContainer
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        public virtual extern ICcTypeToArchitectureMap TypeToArchitectureMap
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        public virtual extern string Value
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
