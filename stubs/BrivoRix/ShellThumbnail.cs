// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellThumbnail (Windows API Code Pack): the
// shell's thumbnail image of an item.
using System.Drawing;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellThumbnail
    {
        public Bitmap Bitmap { get; set; }
    }
}
