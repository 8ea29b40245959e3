// Stand-in for the Windows Runtime type a Windows.Storage file or folder (StorageFile/StorageFolder as IStorageItem) (Windows only), used by 028_DraneVo.
// Works on this machine's file system.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    internal sealed class StorageItem : IStorageItem
    {
        public StorageItem(string path) { Path = path; }

        public string Path { get; private set; }

        private bool IsFolder => Directory.Exists(Path);

        public FileAttributes Attributes => File.GetAttributes(Path);

        public DateTimeOffset DateCreated => File.GetCreationTime(Path);

        public string Name => global::System.IO.Path.GetFileName(Path);

        public Task RenameAsync(string desiredName) => RenameAsync(desiredName, NameCollisionOption.FailIfExists);

        public Task RenameAsync(string desiredName, NameCollisionOption option)
        {
            string target = global::System.IO.Path.Combine(global::System.IO.Path.GetDirectoryName(Path), desiredName);
            if (option == NameCollisionOption.ReplaceExisting && File.Exists(target)) File.Delete(target);
            if (IsFolder) Directory.Move(Path, target); else File.Move(Path, target);
            Path = target;
            return Task.CompletedTask;
        }

        public Task DeleteAsync() => DeleteAsync(StorageDeleteOption.Default);

        public Task DeleteAsync(StorageDeleteOption option)
        {
            if (IsFolder) Directory.Delete(Path, true); else File.Delete(Path);
            return Task.CompletedTask;
        }

        public bool IsOfType(StorageItemTypes type) =>
            type == (IsFolder ? StorageItemTypes.Folder : StorageItemTypes.File);
    }
}
