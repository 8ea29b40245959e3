namespace AppSelWindow.AppSelectInterface
{
    public enum SelectApplicationMethod
    {
        Applications,
        Files
    }
}
