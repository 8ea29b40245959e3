namespace GenericMessagingAddin.Resources
{
    /// <summary>
    /// Anchor of the add-in's resource table "GenericMessagingAddin.Resources.Resources" (the encoded
    /// SLRecs messages). ResourceLoader takes the assembly from this type; Resources.resx beside it is
    /// embedded under this name.
    /// </summary>
    internal class Resources
    {
    }
}
