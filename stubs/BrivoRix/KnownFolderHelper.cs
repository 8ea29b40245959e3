// Stand-in for Microsoft.WindowsAPICodePack.Shell.KnownFolderHelper (Windows API Code Pack, a
// Windows-only shell wrapper not served here). Windows known folders such as the shell Apps folder
// do not exist on this machine, so every known folder enumerates no items.
using System;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public static class KnownFolderHelper
    {
        public static IKnownFolder FromKnownFolderId(Guid knownFolderId)
        {
            return new KnownFolder(knownFolderId);
        }
    }
}
