// Stand-in for a Windows API Code Pack known folder: the Windows shell namespace is absent here,
// so the folder holds no items.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Shell
{
    internal sealed class KnownFolder : IKnownFolder
    {
        private readonly List<ShellObject> _items = new List<ShellObject>();

        public KnownFolder(Guid folderId)
        {
            FolderId = folderId;
        }

        public Guid FolderId { get; }

        public IEnumerator<ShellObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }
}
