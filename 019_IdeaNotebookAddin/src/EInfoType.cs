namespace IdeaNotebookAddin
{
    /// <summary>
    /// Information types of the ENERGYDRV INFO control code.
    /// The driver's own numbers are not in this tree: only the VPC event source query is used here.
    /// </summary>
    public enum EInfoType : uint
    {
        EGetVpcEventSource = 0x01
    }
}
