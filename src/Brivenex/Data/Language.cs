/*
 * Supported languages; UNDEFINED is 0, the default when none is set.
 */
namespace Brivenex.Data
{
    public enum Language
    {
        UNDEFINED,
        ENGLISH,
        GERMAN,
        FRENCH,
        RUSSIAN,
        SPANISH,
        JAPANESE,
        CHINESE_SIMPLIFIED
    }
}
