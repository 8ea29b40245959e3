// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellObject (Windows API Code Pack): one item
// of the Windows shell namespace, with its display name, parsing name and thumbnail.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : System.IDisposable
    {
        public string Name { get; set; }

        public string ParsingName { get; set; }

        public ShellThumbnail Thumbnail { get; set; } = new ShellThumbnail();

        public void Dispose()
        {
        }
    }
}
