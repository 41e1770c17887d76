/*
 * Lists the six languages that can be chosen as the current language.
 */
namespace JalvoLor.Localization
{
    public enum CurrentLanguage
    {
        Chinese,
        English,
        French,
        German,
        Italian,
        Spanish
    }
}
