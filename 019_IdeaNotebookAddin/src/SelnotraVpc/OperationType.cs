namespace IdeaNotebookAddin
{
    /// <summary>
    /// What is done to the VPC monitor's list of event names.
    /// </summary>
    public enum OperationType
    {
        Register,
        UnRegister,
        Notify
    }
}
