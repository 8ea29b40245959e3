/*
 * Checks at run time whether a named method exists on a named type.
 */
namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IApiInformationWrapper
    {
        bool IsMethodPresent(string typeName, string methodName);
    }
}
