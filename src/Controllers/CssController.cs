using System.Drawing;
using System.Reflection;
using System.Text;
using LorsaLio.LocalMoney.Features.Misc;
using LorsaLio.LocalMoney.Features.Themes;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

public class CssController : Controller
{
    private readonly IThemesService _themesService;

    public CssController(IThemesService themesService)
    {
        _themesService = themesService;
    }

    public IActionResult Theme()
    {
        var css = new StringBuilder();

        // Theme files are joined in list order. Each is followed by a newline so a file without a
        // trailing one does not run into the next.
        foreach (var path in _themesService.ThemeCssFilePaths)
        {
            using var streamReader = new StreamReader(path);
            css.Append(streamReader.ReadToEnd()).Append('\n');
        }

        // The "OS" theme replaces the placeholders with the current system colors.
        if (_themesService.CurrentTheme.Code.Equals("os", StringComparison.OrdinalIgnoreCase))
        {
            // Each Color property of SystemColors fills the placeholder of the same name, e.g.
            // ButtonFace fills "[ButtonFace]". The named placeholders below are derived colours.
            foreach (var systemColor in typeof(SystemColors).GetProperties()
                         .Where(propertyInfo => propertyInfo.PropertyType == typeof(Color)))
                css.Replace($"[{systemColor.Name}]",
                    ((Color)systemColor.GetValue(null)).ToHexWeb());

            // The positive and negative factors give a lighter and a darker shade of the same
            // border colour.
            css.Replace("[mainNavBorderLight]",
                SystemColors.ActiveBorder.ChangeColorBrightness(0.1).ToHexWeb());
            css.Replace("[mainNavBorderDark]",
                SystemColors.ActiveBorder.ChangeColorBrightness(-0.1).ToHexWeb());

            css.Replace("[mainNavColor]", SystemColors.MenuText.ToHexWeb());
            // A button face with brightness below 0.5 gets white text, otherwise black.
            css.Replace("[aboutLockupColor]",
                SystemColors.ButtonFace.GetBrightness() < 0.5 ? "white" : "black");

            css.Replace("[tableHeaderBorderLight]",
                SystemColors.ButtonFace.ChangeColorBrightness(0.1).ToHexWeb());
            css.Replace("[tableHeaderBorderDark]",
                SystemColors.ButtonFace.ChangeColorBrightness(-0.1).ToHexWeb());

            css.Replace("[tableRowEvenBackground]",
                SystemColors.ButtonFace.ChangeColorBrightness(0.2).ToHexWeb());
            // The highlight is applied at 20% opacity, e.g. a highlight of 51,153,255 gives
            // rgba(51,153,255,0.2).
            css.Replace("[tableRowCurrentBackground]",
                $"rgba({SystemColors.Highlight.R},{SystemColors.Highlight.G},{SystemColors.Highlight.B},0.2)");

            css.Replace("[loaderBackground]",
                $"rgba({SystemColors.Window.R},{SystemColors.Window.G},{SystemColors.Window.B},0.9)");
        }

        return Content(css.ToString(), "text/css");
    }
}
