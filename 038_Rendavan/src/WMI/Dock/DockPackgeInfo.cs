/*
 * Serializable pairing of a package id with a DockManager record.
 */
using System;

namespace Rendavan.WMI.Dock
{
    [Serializable]
    public class DockPackgeInfo
    {
        public string packageID;

        public DockManager dockManager;
    }
}
