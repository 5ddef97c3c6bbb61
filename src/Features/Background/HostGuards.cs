using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Background;

/// <summary>
/// Bounds the host's graceful stop, and ends the process once the host has shut down even when a
/// foreground thread would keep it alive.
/// </summary>
public static class ExitGuard
{
    public static TimeSpan ShutdownTimeout { get; } = TimeSpan.FromSeconds(5);

    public static void Start()
    {
        var thread = new Thread(() =>
        {
            Thread.Sleep(ShutdownTimeout);
            Environment.Exit(0);
        })
        { IsBackground = true };
        thread.Start();
    }
}

public static class MissingWebKitNotice
{
    public static bool TryHandle(Exception exception, IMultiLanguageService multiLanguageService) => throw new NotImplementedException();
}

public static class UnsavedChanges
{
    public static bool ConfirmLeave(IDataService dataService, INativeDialogService nativeDialogService, IMultiLanguageService multiLanguageService,
        IExceptionHandlerService exceptionHandlerService, ILogger logger, bool forExit) => throw new NotImplementedException();
}
