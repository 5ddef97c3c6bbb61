/*
 * Pairs a language code with the native name from its file.
 */
namespace LorsaLio.LocalMoney.Features.MultiLanguage
{
    public class Language
    {
        public string Code { get; set; }
        public string NativeName { get; set; }
    }
}
