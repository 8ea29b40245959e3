// Stand-in for the Windows Runtime type Windows.Storage.NameCollisionOption (Windows only), used by 028_DraneVo.
// 
namespace Windows.Storage
{
    public enum NameCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists }
}
