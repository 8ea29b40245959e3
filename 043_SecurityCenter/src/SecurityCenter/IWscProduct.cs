namespace SecurityCenter
{
    using System.Runtime.InteropServices;
    using McAfeeSdkApi;

    /// <summary>
    /// One product registered with Windows Security Center (wscapi IWscProduct). Each getter returns
    /// its COM result instead of throwing.
    /// </summary>
    [ComImport, Guid("8C38232E-3A45-4A27-92B0-1A16A975F669"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IWscProduct
    {
        [PreserveSig]
        HRESULT get_ProductName([MarshalAs(UnmanagedType.BStr)] out string pVal);

        [PreserveSig]
        HRESULT get_ProductState(out WSC_SECURITY_PRODUCT_STATE pVal);

        [PreserveSig]
        HRESULT get_SignatureStatus(out WSC_SECURITY_SIGNATURE_STATUS pVal);

        [PreserveSig]
        HRESULT get_RemediationPath([MarshalAs(UnmanagedType.BStr)] out string pVal);

        [PreserveSig]
        HRESULT get_ProductStateTimestamp([MarshalAs(UnmanagedType.BStr)] out string pVal);
    }
}
