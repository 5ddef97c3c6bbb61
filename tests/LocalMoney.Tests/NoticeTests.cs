/*
 * Runs the notice check against a real notice server on a free local port, and the update check on
 * a copy that is not installed. The notice test first lets a check with no notices record the
 * server's time as seen. It then publishes a news notice one minute newer, checks again and shows
 * it, then checks a third time to show that a notice already taken is not offered again. Checks
 * are started by calling the service's private check method directly.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using LorsaLio.LocalMoney.Features.Distribution;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace LorsaLio.LocalMoney.Tests;

public class NoticeTests
{
    [Fact]
    public async Task FirstCheckHearsTheClockThenANewerNoticeWaitsUntilTakenAndIsRemembered()
    {
        // The server reads its notices from this file, so rewriting it later changes what the next
        // check sees; it starts as an empty JSON array.
        var data = Path.Combine(Directory.CreateTempSubdirectory("notices-").FullName, "notices.json");
        File.WriteAllText(data, "[]");
        // Port 0 lets the system pick a free port; the real address is read back from server.Urls.
        await using var server = NoticeServer.NoticeServer.Create(["--urls", "http://127.0.0.1:0", "--notices", data]);
        await server.StartAsync();
        // distribution.json beside the program names the site, as in a distributed copy.
        var distribution = Path.Combine(AppContext.BaseDirectory, "distribution.json");
        File.WriteAllText(distribution, JsonSerializer.Serialize(new { siteUrl = server.Urls.First() + "/" }));
        try
        {
            using var app = new AppFactory();
            var client = app.CreateGatedClient();
            var notices = app.Services.GetRequiredService<NoticeService>();
            var identity = app.Services.GetRequiredService<InstallIdentityService>();

            await Check(notices);
            var heard = identity.ReadNoticeState();
            Assert.NotNull(heard.NewsSeen);
            Assert.Equal(heard.NewsSeen, heard.ServicingSeen);
            Assert.Null(notices.Pending);

            // One minute past the recorded time, in the same UTC format, so the published notice
            // is strictly newer than what was seen.
            var newer = DateTime.ParseExact(heard.NewsSeen!, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
                .AddMinutes(1).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            File.WriteAllText(data, $$"""[{"kind":"news","timestamp":"{{newer}}","markdown":"**Hi**"}]""");
            // A month later, the next check.
            identity.RememberNoticeCheck(DateTime.Today.AddDays(-30), null, null);
            await Check(notices);
            Assert.Contains("\"pendingNotice\":true", await client.GetStringAsync("/status"));

            // Opening the notice takes it: pending is cleared and the notice's timestamp becomes
            // the remembered news time.
            await client.GetAsync("/notice");
            Assert.Null(notices.Pending);
            Assert.Equal(newer, identity.ReadNoticeState().NewsSeen);

            identity.RememberNoticeCheck(DateTime.Today.AddDays(-30), null, null);
            // The same notice is still published and the check is due again, but nothing is
            // pending because its timestamp is no longer newer than the one remembered.
            await Check(notices);
            Assert.Null(notices.Pending);
        }
        finally
        {
            // Deleted in finally because the file sits in the shared program directory, where
            // later app instances would otherwise read the test server's address.
            File.Delete(distribution);
        }
    }

    [Fact]
    public async Task CheckForUpdatesSaysSoWhenThisCopyIsNotInstalled()
    {
        using var app = new AppFactory();
        var client = app.CreateGatedClient();

        var status = await client.GetStringAsync("/settings/checkforupdates");

        // A copy that is not installed cannot check, so no update run starts, and the reply is a
        // warning whose caption is the localized updates/unavailable text.
        Assert.False(AppUpdateService.CanCheck());
        Assert.False(app.Services.GetRequiredService<AppUpdateService>().IsRunning);
        var said = JsonDocument.Parse(status).RootElement.GetProperty("status");
        Assert.Equal("Warning", said.GetProperty("type").GetString());
        Assert.Equal(app.Services.GetRequiredService<IMultiLanguageService>().GetValue("updates/unavailable"), said.GetProperty("caption").GetString());
    }

    /// <summary>
    /// The service's own check, without the fixed one-minute wait after start.
    /// </summary>
    private static Task Check(NoticeService notices) =>
        (Task)typeof(NoticeService).GetMethod("CheckAsync", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(notices, [CancellationToken.None])!;
}
