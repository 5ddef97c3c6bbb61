/*
 * Serves the app shell: the layout page, the splash HTML, the body partial, and small actions that
 * change the theme, language, navigation location or current view. Each change action sets or
 * saves the choice, asks the status service to refresh an area (Html for theme and language, Body
 * for navigation, the chosen area for views), and returns the status view model. Unknown theme or
 * language codes return 400 and change nothing.
 */
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.Themes;
using LorsaLio.LocalMoney.Features.UserSettings;
using LorsaLio.LocalMoney.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalMoney.Controllers;

public class LayoutController : Controller
{
    private readonly IThemesService _themesService;
    private readonly IStatusService _statusService;
    private readonly IUserSettingsService _userSettingsService;
    private readonly IMultiLanguageService _multiLanguageService;
    private readonly IAppWindow _appWindow;

    public LayoutController(
        IThemesService themesService,
        IStatusService statusService,
        IUserSettingsService userSettingsService,
        IMultiLanguageService multiLanguageService,
        IAppWindow appWindow)
    {
        _themesService = themesService;
        _statusService = statusService;
        _userSettingsService = userSettingsService;
        _multiLanguageService = multiLanguageService;
        _appWindow = appWindow;
    }

    public IActionResult Index()
    {
        // Takes the document the app was launched with. Only the first call gets it, so later page
        // loads get none.
        string? launchPath = Program.TakeLaunchDocument();
        // The launch path is escaped so it survives the query string. OpenDocumentUrl stays null
        // when there is no launch document.
        return View(new LayoutViewModel
        {
            OpenDocumentUrl = launchPath == null ? null : "/documents/openrecent?path=" + Uri.EscapeDataString(launchPath),
        });
    }

    public IActionResult Splash()
    {
        return Content(_appWindow.GetSplashHtml(), "text/html; charset=utf-8");
    }

    public IActionResult Body()
    {
        return PartialView();
    }

    public IActionResult MainNavLocation(int value)
    {
        // The setting is saved before the refresh, so the new navigation location is stored before
        // the body is redrawn.
        _userSettingsService.UserSettings.MainNavLocation = (MainNavLocation)value;
        _userSettingsService.Save();
        _statusService.RefreshArea(Area.Body);
        return Ok(_statusService.GetStatusViewModel());
    }

    public IActionResult Theme(string code)
    {
        // A null, empty or unknown theme code returns 400 before the current theme is touched.
        if (string.IsNullOrEmpty(code) || !_themesService.Themes.TryGetValue(code, out Theme? theme))
            return BadRequest();
        _themesService.CurrentTheme = theme;
        _statusService.RefreshArea(Area.Html);
        return Ok(_statusService.GetStatusViewModel());
    }

    public IActionResult Language(string code)
    {
        // The match ignores case, and the stored code is the supported language's own spelling,
        // whatever casing the request used.
        Language? language = _multiLanguageService.SupportedLanguages
            .FirstOrDefault(supported => supported.Code.Equals(code, StringComparison.OrdinalIgnoreCase));
        if (language == null)
            return BadRequest();
        _multiLanguageService.CurrentLanguageCode = language.Code;
        _statusService.RefreshArea(Area.Html);
        return Ok(_statusService.GetStatusViewModel());
    }

    public IActionResult Transactions()
    {
        return SwitchView(Area.Transactions);
    }

    public IActionResult Payments()
    {
        return SwitchView(Area.Payments);
    }

    public IActionResult Recipients()
    {
        return SwitchView(Area.Recipients);
    }

    public IActionResult Categories()
    {
        return SwitchView(Area.Categories);
    }

    public IActionResult ImportRules()
    {
        return SwitchView(Area.ImportRules);
    }

    /// <summary>
    /// The chosen view is saved to user settings before its area is refreshed.
    /// </summary>
    private IActionResult SwitchView(Area area)
    {
        _userSettingsService.UserSettings.CurrentView = area;
        _userSettingsService.Save();
        _statusService.RefreshArea(area);
        return Ok(_statusService.GetStatusViewModel());
    }
}
