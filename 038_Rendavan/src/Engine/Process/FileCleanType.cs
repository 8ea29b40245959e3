namespace Rendavan.Engine.Process
{
    /// <summary>
    /// What ObsoleteUpdateCleanUpProcess removes.
    /// </summary>
    public enum FileCleanType
    {
        RemovePackagesNotInCatalog,
        CleanPackagesInstallers
    }
}
