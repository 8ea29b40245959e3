// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog (Windows API Code Pack,
// not served here), used by 025_SmartPerformanceUserAddin's folder picker. The Windows shell's file
// dialog does not exist on this machine, so no one can pick: ShowDialog answers Cancel.
using System;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            return CommonFileDialogResult.Cancel;
        }

        public CommonFileDialogResult ShowDialog(IntPtr ownerWindowHandle)
        {
            return ShowDialog();
        }

        public void Dispose()
        {
        }
    }
}
