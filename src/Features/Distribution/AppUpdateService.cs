using System.Text.Json;
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Velopack;

namespace LorsaLio.LocalMoney.Features.Distribution;

/// <summary>
/// Checks for updates through Velopack and reports the outcome in the status bar. The notice site
/// and the update feed are read from distribution.json beside the program, e.g.
/// {"siteUrl":"https://lorsalio.dev","updateFeed":"https://lorsalio.dev/releases/localmoney"};
/// without that file there is neither.
/// </summary>
public class AppUpdateService(
    ILogger<AppUpdateService> logger,
    IUpdatePrompt updatePrompt,
    IUserSettingsService userSettingsService,
    IStatusService statusService,
    IMultiLanguageService multiLanguageService,
    IServiceProvider serviceProvider)
{
    private const string DistributionFileName = "distribution.json";
    /// <summary>
    /// The automatic checks run when the window has loaded, then once a day.
    /// </summary>
    private static readonly TimeSpan CheckEvery = TimeSpan.FromDays(1);
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    private int _running;

    /// <summary>
    /// Whether this copy can check for updates: it has a feed and was installed by Velopack.
    /// </summary>
    public static bool CanCheck() =>
        ReadDistribution()?.UpdateFeed is { Length: > 0 } feed && new UpdateManager(feed).IsInstalled;

    /// <summary>
    /// The base URL of the site notices come from, without a trailing slash; null when there is none.
    /// </summary>
    public static string? GetSiteUrl() =>
        ReadDistribution()?.SiteUrl is { Length: > 0 } site ? site.TrimEnd('/') : null;

    /// <summary>
    /// True while a check or download runs.
    /// </summary>
    public bool IsRunning => Volatile.Read(ref _running) == 1;

    /// <summary>
    /// Checks in the background and reports the outcome in the status bar; a copy that can't
    /// check says so at once.
    /// </summary>
    public void CheckNow()
    {
        if (!CanCheck())
        {
            statusService.AddMessage(MessageType.Warning, multiLanguageService.GetValue("updates/unavailable"));
            return;
        }
        _ = Task.Run(() => CheckAsync(reportAll: true));
    }

    /// <summary>
    /// Starts the automatic checks; each runs only while AutomaticallyCheckForUpdates is on, and
    /// reports only a downloaded update.
    /// </summary>
    public void Begin()
    {
        if (!CanCheck())
            return;
        _ = Task.Run(async () =>
        {
            using var timer = new PeriodicTimer(CheckEvery);
            do
            {
                if (userSettingsService.UserSettings.AutomaticallyCheckForUpdates)
                    await CheckAsync(reportAll: false);
            }
            while (await timer.WaitForNextTickAsync());
        });
    }

    private async Task CheckAsync(bool reportAll)
    {
        if (Interlocked.Exchange(ref _running, 1) == 1)
            return;
        var progressId = Guid.NewGuid();
        try
        {
            var manager = new UpdateManager(ReadDistribution()!.UpdateFeed!);
            var update = await manager.CheckForUpdatesAsync();
            if (update is null)
            {
                if (reportAll)
                    statusService.AddMessage(MessageType.Information, multiLanguageService.GetValue("updates/upToDate"));
                return;
            }

            var version = update.TargetFullRelease.Version.ToString();
            statusService.AddProgress(progressId, multiLanguageService.GetValue("updates/downloading", version), 0);
            await manager.DownloadUpdatesAsync(update, percent => statusService.UpdateProgress(progressId, percent));
            statusService.RemoveProgress(progressId);
            statusService.AddMessage(MessageType.Success, multiLanguageService.GetValue("updates/downloaded", version));
            var title = multiLanguageService.GetValue("updates/restartTitle");
            if (updatePrompt.AgreeToRestart(title, multiLanguageService.GetValue("updates/restartMessage", version))
                && UnsavedChanges.ConfirmLeave(serviceProvider.GetRequiredService<IDataService>(),
                    serviceProvider.GetRequiredService<INativeDialogService>(), multiLanguageService,
                    serviceProvider.GetRequiredService<IExceptionHandlerService>(), logger, forExit: true))
                manager.ApplyUpdatesAndRestart(update);
            else
                // Velopack applies a downloaded update at the next start, so declining only defers it.
                updatePrompt.ShowNote(title, multiLanguageService.GetValue("updates/nextStart", version));
        }
        catch (Exception e)
        {
            logger.LogWarning("Update check failed: {Type}: {Message}", e.GetType().Name, e.Message);
            if (reportAll)
                statusService.AddMessage(MessageType.Error, multiLanguageService.GetValue("updates/failed", e.Message));
        }
        finally
        {
            statusService.RemoveProgress(progressId);
            Volatile.Write(ref _running, 0);
        }
    }

    private static Distribution? ReadDistribution()
    {
        var path = Path.Combine(AppContext.BaseDirectory, DistributionFileName);
        return File.Exists(path) ? JsonSerializer.Deserialize<Distribution>(File.ReadAllText(path), JsonOptions) : null;
    }

    private sealed record Distribution(string? SiteUrl, string? UpdateFeed);
}
