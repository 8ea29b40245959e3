/*
 * A named value that can be read as a string, or as a nullable int or bool.
 */
namespace Common.telrevex_util
{
    public interface IContainerValue
    {
        string GetName();
        string GetValueAsString();
        int? GetValueAsInt();
        bool? GetValueAsBool();
    }
}
