namespace NormeVik.Core.DataTypes
{
    /// <summary>
    /// A Get-ItemsToScan request in any of its versions (the legacy list of module ids or V3).
    /// </summary>
    public interface IItemsToScanRequest
    {
    }
}
