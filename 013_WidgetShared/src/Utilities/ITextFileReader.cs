/*
 * File access abstraction: existence check and whole-file text read.
 */
namespace WidgetShared.Utilities
{
    public interface ITextFileReader
    {
        bool Exists(string file);

        string ReadAllText(string file);
    }
}
