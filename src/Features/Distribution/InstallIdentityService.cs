using Microsoft.Extensions.Hosting;

namespace LorsaLio.LocalMoney.Features.Distribution;

/// <summary>
/// Keeps this installation's notice state in a small file in the user's state folder.
/// </summary>
public class InstallIdentityService : IHostedService
{
    public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    public NoticeState ReadNoticeState() => throw new NotImplementedException();
    public void RememberNoticeCheck(DateTime checkedOn, string? servicingSeen, string? newsSeen) => throw new NotImplementedException();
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
