/*
 * Selects the dialog that SetKBDManagerSettingsLong asks DialogInvoker to open.
 */
namespace ThinkKBDAddin.Entry
{
    public enum DialogType
    {
        AppSelector,
        CommonFileOpen,
        None
    }
}
