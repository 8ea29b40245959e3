namespace GenericMessagingAddin.Resources
{
    /// <summary>
    /// Anchor of the add-in's resource table "GenericMessagingAddin.Resources.Resources" (the encoded
    /// SLRecs messages). ResourceLoader takes the assembly from this type; no resx is shipped with the
    /// sources, so a lookup there finds no table and fails, which its callers catch.
    /// </summary>
    internal class Resources
    {
    }
}
