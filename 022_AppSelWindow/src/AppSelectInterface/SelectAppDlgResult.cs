namespace AppSelWindow.AppSelectInterface
{
    /// <summary>
    /// Result of the picker; the caller reads its number (last output field) as a
    /// System.Windows.Forms.DialogResult, so the values are the same.
    /// </summary>
    public enum SelectAppDlgResult
    {
        None = 0,
        OK = 1,
        Cancel = 2
    }
}
