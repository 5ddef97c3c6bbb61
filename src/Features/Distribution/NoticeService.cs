using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.Status;
using LorsaLio.LocalMoney.Features.UserSettings;

namespace LorsaLio.LocalMoney.Features.Distribution;

/// <summary>
/// Asks the site whether there is something to say - a servicing notice, or
/// news - and keeps the answer until it is taken.
/// </summary>
/// <remarks>
/// It runs on its own, a minute after start and once any update check has
/// finished, and asks at most once every 30 days. The first check only
/// hears the site's clock, so that later checks can name what was seen.
/// </remarks>
public class NoticeService(
    ILogger<NoticeService> logger,
    InstallIdentityService installIdentity,
    IUserSettingsService userSettingsService,
    IMultiLanguageService multiLanguageService,
    IStatusService statusService,
    AppUpdateService appUpdateService,
    IHostApplicationLifetime hostApplicationLifetime
) : IHostedService
{
    /// <summary>
    /// Sent as the app query parameter.
    /// </summary>
    public const string App = "localmoney";
    public const string ServicingKind = "servicing";
    public const string NewsKind = "news";

    /// <summary>
    /// The check runs again once 30 days have passed since the day last remembered, e.g. checked on
    /// 1 March, next on 31 March.
    /// </summary>
    private const int CheckEveryDays = 30;
    // An answer is a notice of a few KB of text; 2 MB is far above it.
    private const int ResponseByteLimit = 2 * 1024 * 1024;
    private static readonly TimeSpan StartDelay = TimeSpan.FromMinutes(1);
    // Languages a notice can be asked for in; any other asks for English.
    private static readonly string[] Languages = ["en", "de", "fr", "it"];
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    private readonly ILogger<NoticeService> _logger = logger;
    private readonly InstallIdentityService _installIdentity = installIdentity;
    private readonly IUserSettingsService _userSettingsService = userSettingsService;
    private readonly IMultiLanguageService _multiLanguageService = multiLanguageService;
    private readonly IStatusService _statusService = statusService;
    private readonly AppUpdateService _appUpdateService = appUpdateService;
    private readonly IHostApplicationLifetime _hostApplicationLifetime =
        hostApplicationLifetime;
    /// <summary>
    /// Written by the background check and emptied by TakePending, so it is only read and written
    /// through Volatile or Interlocked.
    /// </summary>
    private PendingNotice? _pending;

    /// <summary>
    /// Whether the program has a site to ask at all.
    /// </summary>
    public static bool CanCheck() => AppUpdateService.GetSiteUrl() is not null;

    /// <summary>
    /// The notice heard and rendered but not yet taken, or none.
    /// </summary>
    public PendingNotice? Pending => Volatile.Read(ref _pending);

    public Task StartAsync(CancellationToken cancellationToken)
    {
        // Fire and forget, so start-up is not held up; RunAsync catches its own failures.
        if (CanCheck()) _ = Task.Run(RunAsync);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// Hands over the waiting notice once and remembers it as seen, so the
    /// next check asks for what follows it.
    /// </summary>
    public PendingNotice? TakePending()
    {
        // The exchange hands a notice to exactly one caller even when two take it at once.
        var pending = Interlocked.Exchange(ref _pending, null);
        if (pending is null) return null;

        try
        {
            // Only the kind shown moves on; the other timestamp is passed as null.
            _installIdentity.RememberNoticeCheck(DateTime.Today,
                pending.Kind == ServicingKind ? pending.Timestamp : null,
                pending.Kind == NewsKind ? pending.Timestamp : null);
        }
        catch (Exception e)
        {
            // A failure to remember is only logged, and the notice is still handed over.
            _logger.LogWarning("{Type}: {Message}", e.GetType().Name, e.Message);
        }

        _statusService.NotifyChanged();
        return pending;
    }

    private async Task RunAsync()
    {
        try
        {
            // Let the program start first, and do not ask while an update
            // check is running.
            var stopping = _hostApplicationLifetime.ApplicationStopping;
            await Task.Delay(StartDelay, stopping);
            // Polled every 5 seconds until the update check ends or the program stops.
            while (_appUpdateService.IsRunning)
                await Task.Delay(TimeSpan.FromSeconds(5), stopping);
            await CheckAsync(stopping);
        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            _logger.LogWarning("{Type}: {Message}", e.GetType().Name, e.Message);
        }
    }

    private async Task CheckAsync(CancellationToken stopping)
    {
        var state = _installIdentity.ReadNoticeState();
        var today = DateTime.Today;
        // One check every 30 days.
        if (state.CheckedOn is { } last &&
            today < last.AddDays(CheckEveryDays))
            return;

        // Without both timestamps remembered there is nothing to name yet.
        var firstCheck = string.IsNullOrEmpty(state.ServicingSeen) ||
            string.IsNullOrEmpty(state.NewsSeen);
        var showNews = _userSettingsService.UserSettings.ShowNews;

        // Language and version are always sent, on the first check as well.
        var query = $"?app={App}&language={Language()}&version={Uri.EscapeDataString(Version())}";
        if (!firstCheck)
        {
            // With news switched off the news channel is asked for as "off"
            // rather than by the last timestamp seen.
            query += $"&servicing={Uri.EscapeDataString(state.ServicingSeen!)}" +
                $"&news=" + (showNews ? Uri.EscapeDataString(state.NewsSeen!) : "off");
        }

        var answer = await DownloadAsync(AppUpdateService.GetSiteUrl() +
            "/api/v1/notices" + query, stopping);
        // An answer without a well-formed clock is dropped with nothing remembered, so the next
        // start asks again.
        if (answer is null || !IsTimestamp(answer.Now)) return;

        if (firstCheck)
        {
            // There is nothing yet to have shown anybody: just hear the
            // site's clock, so the next check names what it says now.
            _installIdentity.RememberNoticeCheck(today, answer.Now, answer.Now);
            return;
        }

        var notice = answer.Notice;
        if (notice is null)
        {
            // The channel has nothing more to say.
            _installIdentity.RememberNoticeCheck(today, null, null);
            return;
        }

        // A kind this build does not know, news turned off, or Markdown
        // outside the allowed subset is refused.
        var show = notice.Kind == ServicingKind ||
            (notice.Kind == NewsKind && showNews);
        // A timestamp is asked for again as it came, so one the site sends
        // that is not shaped like one must not be remembered.
        var html = show && IsTimestamp(notice.Timestamp)
            // A picture may only come from the images the answer carried.
            ? NoticeMarkdown.ToHtml(notice.Markdown, notice.Images)
            : null;
        if (html is null)
        {
            _logger.LogWarning(
                "Notice {Timestamp} was refused: unknown kind, bad timestamp or Markdown outside the allowed subset.",
                notice.Timestamp);
            // Remembering the day keeps a refused notice from being asked for again before the
            // next 30 days are up.
            _installIdentity.RememberNoticeCheck(today, null, null);
            return;
        }

        // A notice that waits is not yet remembered as seen; that happens only once it is taken.
        Volatile.Write(ref _pending, new PendingNotice(notice.Kind, notice.Timestamp, html));
        _statusService.NotifyChanged();
    }

    private async Task<NoticeAnswer?> DownloadAsync(string url, CancellationToken stopping)
    {
        // The 15 second limit covers headers and the body read, and program shutdown stops it as
        // well.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(15));
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(
            timeout.Token, stopping);
        using var httpClient = new HttpClient();
        httpClient.DefaultRequestHeaders.TryAddWithoutValidation(
            "User-Agent", "LocalMoney/" + Version() + " ( support@lorsalio.dev )");

        // ResponseHeadersRead lets the size limit apply while reading instead of after buffering
        // the whole body.
        using var response = await httpClient.GetAsync(
            url, HttpCompletionOption.ResponseHeadersRead, linked.Token);
        if (!response.IsSuccessStatusCode)
        {
            _logger.LogWarning("Notice request returned {StatusCode}.", (int)response.StatusCode);
            return null;
        }

        await using var stream = await response.Content.ReadAsStreamAsync(linked.Token);
        using var body = new MemoryStream();
        var buffer = new byte[16 * 1024];
        int read;
        while ((read = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length), linked.Token)) > 0)
        {
            // No honest notice is anywhere near this big, so a body that
            // grows past the limit is dropped rather than kept in memory.
            if (body.Length + read > ResponseByteLimit)
            {
                _logger.LogWarning(
                    "Notice answer is larger than {Limit} bytes.", ResponseByteLimit);
                return null;
            }
            body.Write(buffer, 0, read);
        }

        try
        {
            // An empty or non-JSON body throws a JsonException and gives null, like a failed
            // request.
            return JsonSerializer.Deserialize<NoticeAnswer>(
                Encoding.UTF8.GetString(body.ToArray()), JsonOptions);
        }
        catch (JsonException e)
        {
            _logger.LogWarning("{Type}: {Message}", e.GetType().Name, e.Message);
            return null;
        }
    }

    private string Language()
    {
        var code = _multiLanguageService.CurrentLanguageCode?.ToLowerInvariant();
        // Lowercased first, so "DE" asks for German; a null code asks for English.
        return Array.IndexOf(Languages, code) >= 0 ? code! : "en";
    }

    /// <summary>
    /// The program's own three-part version.
    /// </summary>
    private static string Version() =>
        Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "0.0.0";

    /// <summary>
    /// Only a UTC time with a Z and whole seconds passes, e.g. 2024-01-31T08:00:00Z in that shape.
    /// </summary>
    private static bool IsTimestamp(string? text) =>
        DateTime.TryParseExact(text, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture,
            DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
            out _);

    private sealed class NoticeAnswer
    {
        public string? Now { get; set; }
        public NoticeContent? Notice { get; set; }
    }

    private sealed class NoticeContent
    {
        public string? Kind { get; set; }
        public string? Timestamp { get; set; }
        public string? Markdown { get; set; }
        public System.Collections.Generic.Dictionary<string, string>? Images { get; set; }
    }
}

/// <summary>
/// A notice the program has heard and rendered, waiting to be shown.
/// </summary>
public sealed class PendingNotice(string kind, string timestamp, string html)
{
    public string Kind { get; } = kind;
    public string Timestamp { get; } = timestamp;
    public string Html { get; } = html;
}
