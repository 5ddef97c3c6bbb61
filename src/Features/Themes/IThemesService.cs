using System.Runtime.InteropServices;

namespace LorsaLio.LocalMoney.Features.Themes;

/// <summary>
/// Represents the API for theme management.
/// </summary>
public interface IThemesService
{
    /// <summary>
    /// Gets the path of the CSS file of the current theme.
    /// </summary>
    string ThemeCssFilePath { get; }

    /// <summary>
    /// Gets or sets the current theme.
    /// </summary>
    Theme CurrentTheme { get; set; }

    /// <summary>
    /// Gets the list of available themes.
    /// </summary>
    Dictionary<string, Theme> Themes { get; }

    /// <summary>
    /// Gets the OS flavour, either Win, MacOs or Linux.
    /// </summary>
    OSPlatform OSPlatform { get; }
}
