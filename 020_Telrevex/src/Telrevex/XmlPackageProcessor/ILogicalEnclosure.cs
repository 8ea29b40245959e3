/*
 * Element that holds a read-write RuleList.
 */
namespace Telrevex.XmlPackageProcessor
{
    public interface ILogicalEnclosure
    {
        RuleList Rules
        {set;get;}
    }
}
