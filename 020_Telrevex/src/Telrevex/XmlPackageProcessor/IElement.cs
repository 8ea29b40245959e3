/*
 * Anything that exposes an element name.
 */
namespace Telrevex.XmlPackageProcessor
{
    public interface IElement
    {
        string ElementName { get; }
    }
}
