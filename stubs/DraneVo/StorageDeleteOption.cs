// Stand-in for the Windows Runtime type Windows.Storage.StorageDeleteOption (Windows only), used by 028_DraneVo.
// 
namespace Windows.Storage
{
    public enum StorageDeleteOption { Default, PermanentDelete }
}
