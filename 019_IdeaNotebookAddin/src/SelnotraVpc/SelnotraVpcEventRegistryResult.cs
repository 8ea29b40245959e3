namespace IdeaNotebookAddin
{
    /// <summary>
    /// The result of registering, unregistering or notifying a VPC event name.
    /// </summary>
    public enum SelnotraVpcEventRegistryResult
    {
        Success,
        MonitorNotStart,
        Unknown
    }
}
