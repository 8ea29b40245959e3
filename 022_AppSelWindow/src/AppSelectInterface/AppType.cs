namespace AppSelWindow.AppSelectInterface
{
    /// <summary>
    /// Kind of the chosen application; its number is the third field of the picker's output.
    /// </summary>
    public enum AppType
    {
        Desktop,
        UAP,
        None
    }
}
