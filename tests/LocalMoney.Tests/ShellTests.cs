/*
 * Requests the shell page and its popups through a gated client and checks the markup for the
 * hooks the page script relies on. These are the script include and start call, the data-post
 * actions, popup ids and titles, the status bar messages and their dismissal, and the settings
 * form's error markers. Each test builds its own app and reads only the HTML, apart from one
 * status message that is added directly through the status service.
 */
using System.Net;
using LorsaLio.LocalMoney.Features.Status;
using Microsoft.Extensions.DependencyInjection;
using static LorsaLio.LocalMoney.Tests.DocumentTests;

namespace LorsaLio.LocalMoney.Tests;

/// <summary>
/// The page shell through the routes the page script uses: the layout, the dialogs, the status bar's
/// close control and the settings popup.
/// </summary>
public class ShellTests
{
    [Fact]
    public async Task RootRendersTheLayoutWithScriptNavigationAndStatusBar()
    {
        using var app = new AppFactory();
        var html = await app.CreateGatedClient().GetStringAsync("/");

        Assert.Contains("/js/localmoney.js?v=", html);
        Assert.Contains("lorsaLio.localMoney.start(null)", html);
        Assert.Contains("data-post=\"/documents/new\"", html);
        Assert.Contains("id=\"statusBar\"", html);
    }

    /// <summary>
    /// Each case pairs a popup URL with a marker that must appear; every popup must also carry
    /// data-popup-title.
    /// </summary>
    [Theory]
    [InlineData("/documents/welcome?popupId=p1", "data-post=\"/documents/open\"")]
    [InlineData("/documents/password?popupId=p1&mode=Create&path=%2Ftmp%2Fa.lmoney", "name=\"ConfirmPassword\"")]
    [InlineData("/content/dirtyconfirmationdialog?popupId=p1", "bindChoice('dirtyConfirmationDialogForm', 'p1')")]
    [InlineData("/notice?popupId=p1", "name=\"PopupID\" value=\"p1\"")]
    public async Task DialogsRenderWithTheirPopupId(string url, string expected)
    {
        using var app = new AppFactory();
        var html = await app.CreateGatedClient().GetStringAsync(url);

        Assert.Contains(expected, html);
        Assert.Contains("data-popup-title=", html);
    }

    [Fact]
    public async Task UnlockHasNoConfirmFieldAndNoSkip()
    {
        using var app = new AppFactory();
        // In Unlock mode, unlike Create, the password form shows no confirm field and no skip
        // button.
        var html = await app.CreateGatedClient().GetStringAsync("/documents/password?popupId=p1&mode=Unlock&path=%2Ftmp%2Fa.lmoney");

        Assert.DoesNotContain("ConfirmPassword", html);
        Assert.DoesNotContain("value=\"skip\"", html);
    }

    [Fact]
    public async Task DismissDropsTheMessageShown()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();
        app.Services.GetRequiredService<IStatusService>().AddMessage(MessageType.Success, "shell test message");
        Assert.Contains("shell test message", await client.GetStringAsync("/status"));

        // Dismiss returns the status without the message, and a later status request no longer
        // shows it either.
        var reply = await client.GetStringAsync("/status/dismiss");

        Assert.DoesNotContain("shell test message", reply);
        Assert.DoesNotContain("shell test message", await client.GetStringAsync("/status"));
    }

    [Fact]
    public async Task SettingsSaveWithAnInvalidValueShowsItsError()
    {
        using var app = new AppFactory();
        // A limit of 0 is rejected, but the reply is still 200 OK and carries the form again, with
        // its error block and the field marked invalid.
        var reply = await app.CreateGatedClient().PostAsync("/settings", Form(("PopupID", "p1"), ("Tab", "general"), ("Button", "save"), ("RecentDocumentLimit", "0")));
        var html = await reply.Content.ReadAsStringAsync();

        Assert.Equal(HttpStatusCode.OK, reply.StatusCode);
        Assert.Contains("settingsForm__error", html);
        Assert.Contains("input--invalid", html);
    }
}
