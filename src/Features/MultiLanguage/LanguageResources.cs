/*
 * Shape of a translation file: native name and key-to-text map.
 */
namespace LorsaLio.LocalMoney.Features.MultiLanguage
{
    public class LanguageResources
    {
        public string NativeName { get; set; }
        public Dictionary<string, string> KeyValues { get; set; }
    }
}
