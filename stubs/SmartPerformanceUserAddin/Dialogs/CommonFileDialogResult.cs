// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult (Windows API Code Pack,
// not served here), used by 025_SmartPerformanceUserAddin: how a file dialog was closed.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }
}
