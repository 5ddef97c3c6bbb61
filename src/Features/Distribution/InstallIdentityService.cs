using System.Text.Json;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Distribution;

/// <summary>
/// Keeps this installation's notice state in a small file in the user's state folder.
/// </summary>
public class InstallIdentityService(ILogger<InstallIdentityService> logger) : IHostedService
{
    private readonly object _lock = new();
    private NoticeState? _state;

    /// <summary>
    /// The state file: under %LocalAppData%\LorsaLio\LocalMoney on Windows, else under
    /// $XDG_STATE_HOME (or ~/.local/state)/lorsalio/localmoney.
    /// </summary>
    public static string StateFilePath
    {
        get
        {
            if (OperatingSystem.IsWindows())
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
                    "LorsaLio", "LocalMoney", "install.json");

            var stateHome = Environment.GetEnvironmentVariable("XDG_STATE_HOME");
            if (string.IsNullOrEmpty(stateHome) || !Path.IsPathRooted(stateHome))
                stateHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "state");
            return Path.Combine(stateHome, "lorsalio", "localmoney", "install.json");
        }
    }

    /// <summary>
    /// Reads the state once at start, so a damaged file is reported early.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {
        ReadNoticeState();
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

    /// <summary>
    /// A copy of the remembered state; all values are null before the first check.
    /// </summary>
    public NoticeState ReadNoticeState()
    {
        lock (_lock)
        {
            if (_state is null)
            {
                try
                {
                    _state = File.Exists(StateFilePath)
                        ? JsonSerializer.Deserialize<NoticeState>(File.ReadAllText(StateFilePath))
                        : null;
                }
                catch (Exception e) when (e is JsonException or IOException)
                {
                    logger.LogWarning("{Type}: {Message}", e.GetType().Name, e.Message);
                }
                _state ??= new NoticeState();
            }
            return new NoticeState { CheckedOn = _state.CheckedOn, ServicingSeen = _state.ServicingSeen, NewsSeen = _state.NewsSeen };
        }
    }

    /// <summary>
    /// Stores the day of the check and the timestamps seen; a null timestamp is left as it is.
    /// </summary>
    public void RememberNoticeCheck(DateTime checkedOn, string? servicingSeen, string? newsSeen)
    {
        lock (_lock)
        {
            var state = ReadNoticeState();
            state.CheckedOn = checkedOn;
            state.ServicingSeen = servicingSeen ?? state.ServicingSeen;
            state.NewsSeen = newsSeen ?? state.NewsSeen;
            Directory.CreateDirectory(Path.GetDirectoryName(StateFilePath)!);
            File.WriteAllText(StateFilePath, JsonSerializer.Serialize(state));
            _state = state;
        }
    }
}

/// <summary>
/// When notices were last checked, and the newest servicing and news notices seen.
/// </summary>
public class NoticeState
{
    public DateTime? CheckedOn { get; set; }
    public string? ServicingSeen { get; set; }
    public string? NewsSeen { get; set; }
}
