namespace SecurityCenter.Services.WinProps
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Shell item interface that IShellItem2.Compare takes; its slots come first in IShellItem2.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe")]
    interface IShellItem
    {
        void BindToHandler([In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc, [In] IntPtr bhid, [In] IntPtr riid, [Out] out IntPtr ppv);

        void GetParent([Out] out IntPtr ppsi);

        void GetDisplayName([In] SIGDN sigdnName, [Out, MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        void GetAttributes([In] SFGAO sfgaoMask, [Out] out SFGAO psfgaoAttribs);

        void Compare([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, [In] SICHINTF hint, [Out] out int piOrder);
    }
}
