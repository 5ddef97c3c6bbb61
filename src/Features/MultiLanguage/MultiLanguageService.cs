/*
 * Serves translated strings and keeps the formatting culture in step with the chosen language.
 * Language files are JSON under the content root's MultiLanguage folder, one per code, and the
 * folder listing defines the supported languages. The current code comes from user settings,
 * falling back to the installed UI language and then to English. A lookup tries the current
 * language, then English, then a placeholder. Changing the language reloads its resources, saves
 * the settings and re-applies the culture through AppCulture.
 */
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Html;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Text.Json;

namespace LorsaLio.LocalMoney.Features.MultiLanguage
{
    public class MultiLanguageService : IMultiLanguageService
    {
        private readonly ILogger<MultiLanguageService> _logger;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IUserSettingsService _userSettingsService;
        private readonly IWebHostEnvironment _webHostEnvironment;

        public CultureInfo CurrentCulture { get; private set; } = CultureInfo.CurrentCulture;

        /// <summary>
        /// Static, so the loaded translations are shared by every instance of the service; the
        /// constructor and the CurrentLanguageCode setter overwrite them.
        /// </summary>
        private static LanguageResources? _languageResources;
        /// <summary>
        /// Loaded on the first miss and then kept for the process.
        /// </summary>
        private static LanguageResources? _fallbackLanguageResources;

        private const string _multiLanguageResourcesPath = "MultiLanguage";
        private const string _fallbackLanguageCode = "en";

        /// <summary>
        /// Per-instance cache of the folder scan, filled on the first read of SupportedLanguages
        /// and not refreshed afterwards, so language files added later go unseen by this instance.
        /// </summary>
        private List<Language>? _supportedLanguages;

        public MultiLanguageService(
            ILogger<MultiLanguageService> logger,
            IExceptionHandlerService exceptionHandlerService,
            IUserSettingsService userSettingsService,
            IWebHostEnvironment webHostEnvironment)
        {
            _logger = logger;
            _exceptionHandlerService = exceptionHandlerService;
            _userSettingsService = userSettingsService;
            _webHostEnvironment = webHostEnvironment;

            // If the translation file fails to load, the error is handled here and
            // _languageResources stays null, so GetValue answers from the fallback language.
            // Culture setup still runs.
            try
            {
                // Reading CurrentLanguageCode here already scans the language folder to check that
                // the saved code is supported.
                _languageResources = GetLanguageResourcesFromFile(CurrentLanguageCode);
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
            }
             
            ApplyCulture();
        }

        public void ApplyCulture()
        {
            // Passes the language and the user's regional format; AppCulture picks the culture and
            // Apply sets it as the default thread culture and UI culture.
            CurrentCulture = AppCulture.Resolve(CurrentLanguageCode, _userSettingsService.UserSettings.RegionalFormat);
            AppCulture.Apply(CurrentCulture);
        }

        public string GetValue(string key, params string[] arguments)
        {
            if (_languageResources != null && _languageResources.KeyValues.TryGetValue(key, out string value))
            {
                // Formats only when arguments are given, so a text without arguments comes back as
                // written, braces included.
                if (arguments.Count() > 0)
                {
                    value = string.Format(value, arguments);
                }
                return value;
            }
            else
            {
                return GetFallbackValue(key, arguments);
            }
        }

        public string GetFallbackValue(string key, params string[] arguments)
        {
            // The first miss in either language loads English once; later misses use the cached
            // copy.
            if (_fallbackLanguageResources == null)
            {
                _fallbackLanguageResources = GetLanguageResourcesFromFile(_fallbackLanguageCode);
            }

            if (_fallbackLanguageResources.KeyValues.TryGetValue(key, out string value))
            {
                if (arguments.Count() > 0)
                {
                    value = string.Format(value, arguments);
                }
                return value;
            }
            else
            {
                //Production mode with translation missing, showing "-" gives the interface a better look than the key
                if (EnvironmentHelper.IsDebug)
                    return "[" + key + "]";
                else
                    return "-";
            }
        }

        public HtmlString GetValueHtml(string key, params string[] arguments)
        {
            // The text is HTML-encoded before wrapping, so markup in a translation or argument
            // shows as literal text: "<b>" is emitted as "&lt;b&gt;".
            return new HtmlString(System.Text.Encodings.Web.HtmlEncoder.Default.Encode(GetValue(key, arguments)));
        }

        public string CurrentLanguageCode
        {
            get
            {
                var languageCode = _userSettingsService.UserSettings.CurrentLanguageCode;
                // Example: a setting of "fr" with no fr.json and an installed UI language of
                // German with de.json present yields "de"; without de.json it yields "en". Codes
                // compare case-insensitively.
                if (string.IsNullOrEmpty(languageCode)
                    || SupportedLanguages.Where(sl => sl.Code.Equals(languageCode, StringComparison.OrdinalIgnoreCase)).Count() == 0)
                {
                    if (SupportedLanguages.Where(sl => sl.Code.Equals(CultureInfo.InstalledUICulture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase)).Count() > 0)
                    {
                        languageCode = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToLower();
                    }
                    else
                    {
                        languageCode = _fallbackLanguageCode;
                    }
                }

                return languageCode;
            }
            set
            {
                // The file is loaded before the setting is saved, so a missing or unreadable file
                // throws here and leaves both the saved language and the loaded resources
                // unchanged.
                _languageResources = GetLanguageResourcesFromFile(value);

                _userSettingsService.UserSettings.CurrentLanguageCode = value;
                _userSettingsService.Save();
                ApplyCulture();
            }
        }

        public List<Language> SupportedLanguages
        {
            get
            {
                if (_supportedLanguages == null)
                {
                    _supportedLanguages = new List<Language>();

                    var directoryInfo = new DirectoryInfo(Path.Combine(_webHostEnvironment.ContentRootPath, _multiLanguageResourcesPath));
                    foreach (var resourcesFileInfo in directoryInfo.GetFiles("*.json"))
                    {
                        // The code is the file name without ".json", lower-cased: "EN.json" gives
                        // "en".
                        var languageCode = resourcesFileInfo.Name.Replace(".json", "").ToLower();

                        using (StreamReader sr = new StreamReader(Path.Combine(_webHostEnvironment.ContentRootPath, _multiLanguageResourcesPath, languageCode + ".json")))
                        {
                            var languageResourceFileContents = sr.ReadToEnd();
                            // Only NativeName is used; System.Text.Json binds property names
                            // case-sensitively by default, so the JSON must spell it "NativeName".
                            var languageResourceDeserialized = JsonSerializer.Deserialize<Language>(languageResourceFileContents);

                            _supportedLanguages.Add(new Language()
                            {
                                Code = languageCode,
                                NativeName = languageResourceDeserialized.NativeName
                            });
                        }
                    }
                }

                return _supportedLanguages;
            }
        }

        private LanguageResources GetLanguageResourcesFromFile(string languageCode)
        {
            LanguageResources? languageResourcesDeserialized = null;

            // The path joins the content root, the MultiLanguage folder and the code, so a code
            // without a matching file makes the reader throw.
            using (StreamReader sr = new StreamReader(Path.Combine(_webHostEnvironment.ContentRootPath, _multiLanguageResourcesPath, languageCode + ".json")))
            {
                var languageResourceFileContents = sr.ReadToEnd();
                languageResourcesDeserialized = JsonSerializer.Deserialize<LanguageResources>(languageResourceFileContents);
            }

            return languageResourcesDeserialized;
        }
    }
}
