/*
 * Five language-source kinds, one of them an Error value.
 */
namespace Telrevex.Nls
{
    public enum LanguageType { Override, OS, Default, English, Error };
    
}
