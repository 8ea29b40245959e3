// Stand-in for the Windows Runtime type Windows.Storage.IStorageItem (Windows only), used by 028_DraneVo.
// 
using System;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public interface IStorageItem
    {
        FileAttributes Attributes { get; }
        DateTimeOffset DateCreated { get; }
        string Name { get; }
        string Path { get; }
        Task RenameAsync(string desiredName);
        Task RenameAsync(string desiredName, NameCollisionOption option);
        Task DeleteAsync();
        Task DeleteAsync(StorageDeleteOption option);
        bool IsOfType(StorageItemTypes type);
    }
}
