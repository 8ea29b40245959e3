namespace AppSelWindow.Model.Item
{
    /// <summary>
    /// A node of the program tree: a Start-menu folder or a program.
    /// </summary>
    public enum ItemType
    {
        Directory,
        File
    }
}
