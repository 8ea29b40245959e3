/*
 * Json.NET handles IRule values through IRuleConverter, and each rule reports its RuleType.
 */
using Newtonsoft.Json;

namespace Telrevex.XmlPackageProcessor
{
    [JsonConverter(typeof(IRuleConverter))]
    public interface IRule : IElement
    {
        RuleType RuleType { get; }
    }
}
