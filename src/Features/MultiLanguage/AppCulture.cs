using System.Globalization;

namespace LorsaLio.LocalMoney.Features.MultiLanguage
{
    /// <summary>
    /// Resolves the CultureInfo used for formatting: an explicit regional format wins (taking the system-wide
    /// format when it names the same culture). "Automatic" (empty) uses the system-wide format when its language
    /// is the chosen one; otherwise the system's own region for the chosen language, falling back to the
    /// language's default specific culture. Translation never follows from this - it selects the language
    /// resources separately.
    /// </summary>
    public static class AppCulture
    {
        // The system-wide format is read once per process, when this type is initialized, so later changes to
        // thread cultures don't affect it and the format doesn't change under a user mid-session.
        private static readonly CultureInfo _system = CultureInfo.CurrentCulture;

        /// <summary>
        /// A regional format that is blank or not a known specific culture is ignored, and the
        /// language decides instead. Matching the system's format gives back the system instance,
        /// which keeps any customizations the user made to it.
        /// </summary>
        public static CultureInfo Resolve(string languageCode, string? regionalFormat)
        {
            if (!string.IsNullOrWhiteSpace(regionalFormat))
            {
                var explicitCulture = Specific(regionalFormat.Trim());
                if (explicitCulture != null)
                {
                    return string.Equals(explicitCulture.Name, _system.Name, StringComparison.OrdinalIgnoreCase)
                        ? CultureInfo.ReadOnly(_system)
                        : explicitCulture;
                }
            }
            return Automatic(languageCode);
        }

        /// <summary>The system's own region for the chosen language (es → es-MX), invariant as fallback.</summary>
        public static CultureInfo Automatic(string languageCode)
        {
            // An empty name means the invariant culture, and that is never taken as the system
            // format.
            if (string.Equals(_system.TwoLetterISOLanguageName, languageCode, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(_system.Name))
            {
                return CultureInfo.ReadOnly(_system);
            }

            var systemRegion = SystemRegion();
            if (systemRegion != null)
            {
                // For example, "es" on a system set to en-MX tries "es-MX". If that isn't a
                // predefined culture, the next step runs.
                var regional = Specific(languageCode + "-" + systemRegion);
                if (regional != null)
                    return regional;
            }

            try
            {
                // CreateSpecificCulture maps a language to its default region. An unknown code
                // falls back to the invariant culture.
                return CultureInfo.ReadOnly(CultureInfo.CreateSpecificCulture(languageCode));
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        /// <summary>Every .NET format for the given languages, ordered by native name.</summary>
        public static List<CultureInfo> Choices(IEnumerable<string> languageCodes)
        {
            var languages = new HashSet<string>(languageCodes, StringComparer.OrdinalIgnoreCase);
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Where(culture => languages.Contains(culture.TwoLetterISOLanguageName))
                .OrderBy(culture => culture.NativeName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>A sample of the format, drawn no matter what the current language is.</summary>
        public static string Sample(CultureInfo culture)
        {
            // The format string is fixed, so only the culture's separators and date pattern change
            // the output. For example, "1,234.56 · 1/31/2025" or "1.234,56 · 31.1.2025".
            return (1234.56m).ToString("#,##0.00", culture) + " · " + DateTime.Today.ToString("d", culture);
        }
        
        /// <summary>
        /// These become the default culture for threads created after this call. Threads that
        /// already exist keep the culture they have.
        /// </summary>
        public static void Apply(CultureInfo culture)
        {
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }

        private static string? SystemRegion()
        {
            // RegionInfo cannot be built from the invariant culture or a neutral culture.
            if (string.IsNullOrEmpty(_system.Name) || _system.IsNeutralCulture)
                return null;
            try
            {
                return new RegionInfo(_system.Name).TwoLetterISORegionName;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static CultureInfo? Specific(string name)
        {
            try
            {
                var culture = CultureInfo.GetCultureInfo(name, predefinedOnly: true);
                // Only predefined cultures are accepted. A neutral culture such as "fr" carries no
                // region, so it counts as not found.
                return culture.IsNeutralCulture ? null : culture;
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }
}
