/*
 * Serves the theme stylesheet by reading the CSS file at the themes service's path on each
 * request. Only when the current theme code is "os", in any letter case, are bracketed tokens
 * filled with the operating system's colors before the text is returned as text/css. Other themes
 * get the file's text unchanged.
 */
using System.Drawing;
using System.Text;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.Themes;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers
{
    public class CssController : Controller
    {
        private readonly IThemesService _themesService;

        public CssController(IThemesService themesService)
        {
            _themesService = themesService;
        }

        // GET: Css/Theme
        public IActionResult Theme()
        {
            StringBuilder sb;
            using (var sr = new StreamReader(_themesService.ThemeCssFilePath))
            {
                sb = new StringBuilder(sr.ReadToEnd());
            }

            if (_themesService.CurrentTheme.Code.Equals("os", StringComparison.OrdinalIgnoreCase))
            {
                // Every static Color property of SystemColors, such as Window, replaces its
                // "[Window]" token as a web hex string. The named tokens below are not property
                // names, so they are handled afterwards.
                var properties = from p in typeof(SystemColors).GetProperties()
                                 where p.PropertyType == typeof(Color)
                                 select p;

                foreach (var property in properties)
                {
                    sb.Replace("[" + property.Name + "]", ((Color)property.GetValue(null, null)).ToHexWeb());
                }

                sb.Replace("[mainNavBorderLight]", SystemColors.ActiveBorder.ChangeColorBrightness(0.1).ToHexWeb());
                sb.Replace("[mainNavBorderDark]", SystemColors.ActiveBorder.ChangeColorBrightness(-0.1).ToHexWeb());
                sb.Replace("[mainNavColor]", SystemColors.MenuText.ToHexWeb());
                // GetBrightness is HSL lightness from 0 to 1. A ButtonFace of (240,240,240) gives
                // about 0.94, so the lockup is black, while dark button faces get white.
                sb.Replace("[aboutLockupColor]", SystemColors.ButtonFace.GetBrightness() < 0.5 ? "white" : "black");

                sb.Replace("[tableHeaderBorderLight]", SystemColors.ButtonFace.ChangeColorBrightness(0.1).ToHexWeb());
                sb.Replace("[tableHeaderBorderDark]", SystemColors.ButtonFace.ChangeColorBrightness(-0.1).ToHexWeb());
                sb.Replace("[tableRowEvenBackground]", SystemColors.ButtonFace.ChangeColorBrightness(0.2).ToHexWeb());
                // The translucent tints keep the system color's channels: a Highlight of
                // (0,120,215) becomes rgba(0,120,215,0.2).
                sb.Replace(
                    "[tableRowCurrentBackground]",
                    $"rgba({SystemColors.Highlight.R},{SystemColors.Highlight.G},{SystemColors.Highlight.B},0.2)");
                sb.Replace(
                    "[loaderBackground]",
                    $"rgba({SystemColors.Window.R},{SystemColors.Window.G},{SystemColors.Window.B},0.9)");
            }

            return Content(sb.ToString(), "text/css");
        }
    }
}
