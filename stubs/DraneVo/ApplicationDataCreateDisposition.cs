// Stand-in for the Windows Runtime type Windows.Storage.ApplicationDataCreateDisposition (Windows only), used by 028_DraneVo.
// 
namespace Windows.Storage
{
    public enum ApplicationDataCreateDisposition { Always, Existing }
}
