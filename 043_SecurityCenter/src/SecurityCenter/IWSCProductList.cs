namespace SecurityCenter
{
    using System.Runtime.InteropServices;
    using McAfeeSdkApi;

    /// <summary>
    /// The list of products Windows Security Center holds for one provider (wscapi
    /// IWSCProductList), created through the WSCProductList class.
    /// </summary>
    [ComImport, Guid("722A338C-6E8E-4E72-AC27-1417FB0C81C2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWSCProductList
    {
        [PreserveSig]
        HRESULT Initialize(WSC_SECURITY_PROVIDER provider);

        [PreserveSig]
        HRESULT get_Count(out int pVal);

        [PreserveSig]
        HRESULT get_Item(uint index, [MarshalAs(UnmanagedType.Interface)] out IWscProduct pVal);
    }
}
