namespace Rendavan.Beans
{
    /// <summary>
    /// Where an update was found. Ordered by preference: when one package version stands in two
    /// repositories, the higher value is kept (the hosted repository wins over a local one).
    /// </summary>
    public enum RepositoryTypes
    {
        LOCAL,
        PRELOAD,
        SUPPORTCENTER
    }
}
