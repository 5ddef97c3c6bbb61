/*
 * Integration tests that start the app through AppFactory and drive it over HTTP. They check the
 * access gate, and that layout, theme and language requests change what is served. They also check
 * that these choices are written to settings a freshly built UserSettingsService reads back. Each
 * test builds and disposes its own factory. Past the first check, requests go through a gated
 * client, since a plain one is refused with 401.
 */
using System.Net;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.Extensions.DependencyInjection;

namespace LorsaLio.LocalMoney.Tests;

public class StartTests
{
    [Fact]
    public async Task GateAnswers401WithoutCookieAndLetsTheSplashUrlIn()
    {
        using var app = new AppFactory();
        var stranger = app.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await stranger.GetAsync("/status")).StatusCode);

        // The gated client passes the gate, so the same URL that refused the stranger now answers
        // 200.
        var client = app.CreateGatedClient();
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/status")).StatusCode);
    }

    [Fact]
    public async Task SettingsSurviveARestart()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        // The query value 2 is expected back as MainNavLocation.Top, and the payments request as
        // the stored CurrentView.
        await client.GetAsync("/layout/mainnavlocation?value=2");
        await client.GetAsync("/layout/payments");

        // A new service reads the settings file as the next start does.
        var settings = new UserSettingsService().UserSettings;
        Assert.Equal(MainNavLocation.Top, settings.MainNavLocation);
        Assert.Equal(Features.Status.Area.Payments, settings.CurrentView);
    }

    [Fact]
    public async Task ThemeSwitchServesThatThemesColours()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/layout/theme?code=dark")).StatusCode);
        Assert.Contains("--lm-bg: #191c21;", await client.GetStringAsync("/css/theme"));
        Assert.Contains("#191c21", await client.GetStringAsync("/layout/splash"));

        // The os theme's placeholders are all filled in.
        await client.GetAsync("/layout/theme?code=os");
        Assert.DoesNotContain("[", await client.GetStringAsync("/css/theme"));

        // An unknown theme code is refused with 400 and leaves the stored theme as the os choice
        // made above.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/layout/theme?code=pink")).StatusCode);
        Assert.Equal("os", new UserSettingsService().UserSettings.CurrentThemeCode);
    }

    [Fact]
    public async Task LanguageSwitchTranslatesAndIsKept()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        var texts = app.Services.GetRequiredService<IMultiLanguageService>();

        // The code is sent upper case but stored lower case, and the translation service taken
        // from the app's container switches at once.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/layout/language?code=DE")).StatusCode);
        Assert.Equal("Einstellungen gespeichert.", texts.GetValue("settings/saved"));
        Assert.Equal("de", new UserSettingsService().UserSettings.CurrentLanguageCode);

        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/layout/language?code=xx")).StatusCode);
    }
}
