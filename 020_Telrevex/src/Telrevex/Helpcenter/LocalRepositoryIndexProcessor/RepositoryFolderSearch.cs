using System.Collections.Generic;
using System.IO;
using Telrevex.Helpcenter.Quest;

namespace Telrevex.Helpcenter.LocalRepository
{
    /// <summary>
    /// For a repository without database.xml: each package folder of the share holds its descriptor
    /// XML; every such file becomes one Descriptor. The folder being searched is published in
    /// CurrentSearchingFolder and passed to sfolderDelegate, when one is set, for progress.
    /// </summary>
    public static class RepositoryFolderSearch
    {
        public static string CurrentSearchingFolder { get; private set; }

        public static searchingFolderDelegate sfolderDelegate;

        public static Descriptor[] GetPackagesFromFolder(string shareName)
        {
            List<Descriptor> result = new List<Descriptor>();
            foreach (string folder in Directory.GetDirectories(shareName))
            {
                CurrentSearchingFolder = folder;
                sfolderDelegate?.Invoke(folder);
                foreach (string file in Directory.GetFiles(folder, "*.xml"))
                {
                    FileInfo info = new FileInfo(file);
                    result.Add(new Descriptor
                    {
                        Url = file,
                        FileName = info.Name,
                        FileDescription = info.Name,
                        Size = (int)info.Length,
                        Source = shareName
                    });
                }
            }
            return result.ToArray();
        }
    }
}
