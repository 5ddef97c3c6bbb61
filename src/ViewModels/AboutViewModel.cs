namespace LorsaLio.LocalMoney.ViewModels
{
    public class AboutViewModel : DialogViewModel
    {
        public string Version { get; set; }

        // Libraries LocalMoney is built on, credited in the About dialog.
        public static readonly AboutCredit[] Dependencies =
        [
            new AboutCredit("Photino.NET", "https://github.com/tryphotino/photino.NET"),
            new AboutCredit("JackcessDotNet", "https://github.com/mehran-ghanizadeh/jackcess-dotnet"),
            new AboutCredit("SharpZipLib", "https://github.com/icsharpcode/SharpZipLib"),
            new AboutCredit("Velopack", "https://github.com/velopack/velopack"),
        ];

        public const string ProductName = "LocalMoney";
        public const string SupportPath = "support";
        public const string ReleaseHistoryPath = "localmoney/releases";
        public const string FeatureRequestsPath = "tribe";
        public const string Author = "author@localmoney.example";
        public const string UrlText = "localmoney.example";
        public const string Url = "https://www.localmoney.example";

        // Languages the website has a translated folder for
        public static readonly string[] WebsiteLanguages = ["de", "fr", "it", "es"];

        // The website pages the About dialog links to
        private static readonly string[] WebsitePaths =
        [
            SupportPath,
            ReleaseHistoryPath,
            FeatureRequestsPath,
        ];

        /// <summary>
        /// The language code is matched case-insensitively, and the listed lowercase code is used.
        /// Example: ("support", "FR") gives Url + "/fr/support", while ("support", "en") or null
        /// gives Url + "/support".
        /// </summary>
        public static string WebsiteUrl(string path, string? languageCode)
        {
            var code = Array.Find(WebsiteLanguages,
                code => string.Equals(code, languageCode, StringComparison.OrdinalIgnoreCase));

            return code == null ? Url + "/" + path : Url + "/" + code + "/" + path;
        }

        /// <summary>
        /// Finds a requested URL among the allowed website pages (with or without
        /// language prefix), the site links of notices and the credited
        /// dependencies; returns the allowed URL to load, or null for anything else.
        /// </summary>
        public static string? FindWebsite(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;

            // Trimmed, then compared case-insensitively. The canonical allowed string is returned,
            // never the caller's text.
            url = url.Trim();

            if (string.Equals(url, Url, StringComparison.OrdinalIgnoreCase))
                return Url;

            // Only exact matches count, so a trailing slash or a query string gives null.
            foreach (var path in WebsitePaths)
            {
                var generic = WebsiteUrl(path, null);
                if (string.Equals(url, generic, StringComparison.OrdinalIgnoreCase))
                    return generic;

                foreach (var code in WebsiteLanguages)
                {
                    var site = WebsiteUrl(path, code);
                    if (string.Equals(url, site, StringComparison.OrdinalIgnoreCase))
                        return site;
                }
            }

            // A site link from a notice, as an absolute URL
            if (Features.Distribution.NoticeMarkdown.IsSiteLink(url))
                return new Uri(url).AbsoluteUri;

            // Credit URLs must match in full, apart from letter case.
            foreach (var credit in Dependencies)
                if (string.Equals(url, credit.Url, StringComparison.OrdinalIgnoreCase))
                    return credit.Url;

            return null;
        }
    }

    public class AboutCredit(string name, string url)
    {
        public string Name { get; } = name;
        public string Url { get; } = url;
    }
}
