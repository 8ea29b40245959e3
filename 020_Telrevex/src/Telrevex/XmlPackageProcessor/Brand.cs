/*
 * Brand codes with explicit values from 1 to 5.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum Brand
    {
        All = 1,
        Think = 2,
        EvritraNotebook = 3,
        Lenovodesktop = 4,
        BiosDriver = 5
    }
}
