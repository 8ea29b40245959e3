// Stand-in for the Windows Runtime type Windows.Storage.StorageItemTypes (Windows only), used by 028_DraneVo.
// 
namespace Windows.Storage
{
    public enum StorageItemTypes { None = 0, File = 1, Folder = 2 }
}
