// Stand-in for the Windows Runtime type Windows.Storage.StorageFolder (Windows only), used by 028_DraneVo.
// A folder of this machine's file system.
using System.IO;
using System.Threading.Tasks;

namespace Windows.Storage
{
    public sealed class StorageFolder
    {
        public StorageFolder(string path) { Path = path; }

        public string Path { get; }

        public Task<IStorageItem> TryGetItemAsync(string name)
        {
            string full = global::System.IO.Path.Combine(Path, name);
            IStorageItem item = File.Exists(full) || Directory.Exists(full) ? new StorageItem(full) : null;
            return Task.FromResult(item);
        }
    }
}
