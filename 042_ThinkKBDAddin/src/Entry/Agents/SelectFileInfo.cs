namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// The app or file picked for a user-defined key, as the dialogs fill it and the registry keeps it.
    /// </summary>
    public class SelectFileInfo
    {
        public string FileID { get; set; }

        public string DisplayName { get; set; }

        public string FilePath { get; set; }

        public string FullName { get; set; }

        public AppType Type { get; set; }

        public string VerificationType { get; set; }

        public bool IsApplication { get; set; }

        public SelectApplicationMethod SelectApplicationMethod { get; set; }
    }
}
