/*
 * Internal lookup of one named value inside a container.
 */
namespace Common.telrevex_util
{
    internal interface IContainer
    {
        IContainerValue GetValue(string valueName);
    }
}
