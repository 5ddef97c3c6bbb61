namespace LorsaLio.LocalMoney.Features.Distribution;

/// <summary>
/// Checks for updates through Velopack and reports the outcome in the status bar.
/// </summary>
public class AppUpdateService
{
    public static bool CanCheck() => throw new NotImplementedException();
    public static string? GetSiteUrl() => throw new NotImplementedException();
    public bool IsRunning { get; private set; }
    public void CheckNow() => throw new NotImplementedException();
    public void Begin() => throw new NotImplementedException();
}
