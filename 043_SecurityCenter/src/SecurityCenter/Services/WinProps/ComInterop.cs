namespace SecurityCenter.Services.WinProps
{
    using System;
    using System.Runtime.InteropServices;
    using INT_PTR = System.IntPtr;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("7e9fb0d3-919f-4307-ab2e-9b1860310c93")]
    interface IShellItem2
    {
        // Method: void BindToHandler([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc, [In] INT_PTR bhid, [In] INT_PTR riid, out INT_PTR ppv)
        void BindToHandler([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc, [In] INT_PTR bhid, [In] INT_PTR riid, [Out] out INT_PTR ppv);

        // Method: void GetParent(out INT_PTR ppsi)
        void GetParent([Out] out INT_PTR ppsi);

        // Method: void GetDisplayName([In] SIGDN sigdnName, [Out, MarshalAs(UnmanagedType.LPWStr)] out string ppszName)
        void GetDisplayName([In] SIGDN sigdnName, [Out, MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        // Method: void GetAttributes([In] SFGAO sfgaoMask, out SFGAO psfgaoAttribs)
        void GetAttributes([In] SFGAO sfgaoMask, [Out] out SFGAO psfgaoAttribs);

        // Method: void Compare([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, [In] SICHINTF hint, out int piOrder)
        void Compare([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, [In] SICHINTF hint, [Out] out int piOrder);

        // Method: void GetPropertyStore([In] GETPROPERTYSTOREFLAGS flags, [In] System.IntPtr riid, out System.IntPtr ppv)
        void GetPropertyStore(
            [In] GETPROPERTYSTOREFLAGS flags,
            [In] INT_PTR riid,
            [Out] out IntPtr ppv);

        // Method: void GetPropertyStoreWithCreateObject([In] GETPROPERTYSTOREFLAGS flags, [In] System.IntPtr punkCreateObject, [In] System.IntPtr riid, out System.IntPtr ppv)
        void GetPropertyStoreWithCreateObject(
            [In] GETPROPERTYSTOREFLAGS flags,
            [In] INT_PTR punkCreateObject,
            [In] INT_PTR riid,
            [Out] out IntPtr ppv);

        // Method: void GetPropertyStoreForKeys([In] System.IntPtr rgKeys, [In] uint cKeys, [In] GETPROPERTYSTOREFLAGS flags, [In] System.IntPtr riid, out System.IntPtr ppv)
        void GetPropertyStoreForKeys(
            [In] INT_PTR rgKeys,
            [In] uint cKeys,
            [In] GETPROPERTYSTOREFLAGS flags,
            [In] INT_PTR riid,
            [Out] out INT_PTR ppv);

        // Method: void GetPropertyDescriptionList([In] System.IntPtr keyType, [In] System.IntPtr riid, out System.IntPtr ppv)
        void GetPropertyDescriptionList(
            [In] INT_PTR keyType,
            [In] INT_PTR riid,
            [Out] out IntPtr ppv);

        // Method: void Update([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc)
        void Update([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc);

        // Method: HRESULT GetProperty([In] System.IntPtr propKey, [Out] System.IntPtr ppropvar)
        HRESULT GetProperty([In] INT_PTR propKey, [Out] INT_PTR ppropvar);

        // Method: void GetCLSID([In] System.IntPtr propKey, out System.IntPtr pclsid)
        void GetCLSID([In] INT_PTR propKey, [Out] out IntPtr pclsid);

        // Method: void GetFileTime([In] System.IntPtr propKey, out long pft)
        void GetFileTime([In] INT_PTR propKey, [Out] out long pft);

        // Method: void GetInt32([In] System.IntPtr propKey, out int pi)
        void GetInt32([In] INT_PTR propKey, [Out] out int pi);

        // Method: void GetString([In] System.IntPtr propKey, [Out, MarshalAs(UnmanagedType.LPWStr)] out string ppsz)
        void GetString([In] INT_PTR propKey, [Out, MarshalAs(UnmanagedType.LPWStr)] out string ppsz);

        // Method: void GetUInt32([In] System.IntPtr propKey, out uint pui)
        void GetUInt32([In] INT_PTR propKey, [Out] out uint pui);

        // Method: void GetUInt64([In] System.IntPtr propKey, out ulong pull)
        void GetUInt64([In] INT_PTR propKey, [Out] out ulong pull);

        // Method: void GetBool([In] System.IntPtr propKey, [Out, MarshalAs(UnmanagedType.Bool)] out bool pf)
        void GetBool([In] INT_PTR propKey, [Out, MarshalAs(UnmanagedType.Bool)] out bool pf);
    }

    struct PROPARRAY
    {
        public uint cElems;      // Size of the array 
        public INT_PTR pElems;   // Array of VARIANTS
    };

    enum SIGDN : uint
    {
        SIGDN_NORMALDISPLAY = 0x00000000,
        SIGDN_PARENTRELATIVEPARSING = 0x80018001,
        SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
        SIGDN_PARENTRELATIVEEDITING = 0x80031001,
        SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
        SIGDN_FILESYSPATH = 0x80058000,
        URL = 0x80068000,
        SIGDN_PARENTRELATIVEFORADDRESSBAR = 0x8007c001,
        SIGDN_PARENTRELATIVE = 0x80080001,
        SIGDN_PARENTRELATIVEFORUI = 0x80094001
    }

    enum SICHINTF : uint
    {
        SICHINT_DISPLAY = 0x00000000,
        SICHINT_ALLFIELDS = 0x80000000,
        SICHINT_CANONICAL = 0x10000000,
        SICHINT_TEST_FILESYSPATH_IF_NOT_EQUAL = 0x20000000
    }

    public enum COINIT : uint
    {
        COINIT_MULTITHREADED = 0x0,     // OLE calls objects on any thread.
        COINIT_APARTMENTTHREADED = 0x2, // Apartment model
        COINIT_DISABLE_OLE1DDE = 0x4,   // Don't use DDE for Ole1 support.
        COINIT_SPEED_OVER_MEMORY = 0x8, // Trade memory for speed.
    }
}
