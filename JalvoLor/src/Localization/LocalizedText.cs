/*
 * Holds one localized text entry as a pair of an identifier string and its displayed text.
 */
namespace JalvoLor.Localization
{
    public struct LocalizedText
    {
        public string Id { get; set; }
        public string Text { get; set; }
    }
}
