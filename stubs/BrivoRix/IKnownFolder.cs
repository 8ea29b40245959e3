// Stand-in for Microsoft.WindowsAPICodePack.Shell.IKnownFolder (Windows API Code Pack): a shell
// folder whose items are ShellObjects.
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public interface IKnownFolder : IEnumerable<ShellObject>, IDisposable
    {
        Guid FolderId { get; }
    }
}
