using System.Collections.Generic;
using System.IO;
using Telrevex.Helpcenter.Quest;

namespace Telrevex.Helpcenter.LocalRepositoryIndexProcessor
{
    /// <summary>
    /// For a repository without database.xml: each package folder of the share holds its descriptor
    /// XML; every such file becomes one Descriptor.
    /// </summary>
    public static class RepositoryFolderSearch
    {
        public static Descriptor[] GetPackagesFromFolder(string shareName)
        {
            List<Descriptor> result = new List<Descriptor>();
            foreach (string folder in Directory.GetDirectories(shareName))
            {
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
