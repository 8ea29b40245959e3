/*
 * Rule kinds; LogicalElement is an alias of LogicalEnclosure, and both are 0.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum RuleType
    {
        LogicalEnclosure = 0,
        Method = 1,
        Require = 2,
        LogicalElement = LogicalEnclosure
    }
}
