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

/// <summary>
/// Tells the user that the window can't open because WebKitGTK or the native Photino library is
/// missing, so the host can shut down instead of failing.
/// </summary>
public static class MissingWebKitNotice
{
    /// <summary>
    /// True when the exception, or one it wraps, is a native library that failed to load; the
    /// notice has then been written to the error output and the exception log.
    /// </summary>
    public static bool TryHandle(Exception exception, IMultiLanguageService multiLanguageService)
    {
        var missing = exception;
        while (missing is not null and not DllNotFoundException)
            missing = missing.InnerException;
        if (missing is null)
            return false;

        Console.Error.WriteLine(multiLanguageService.GetValue("host/missingWebKit", missing.Message));
        ExceptionHandlerService.ExceptionLogFile.logException(exception);
        return true;
    }
}

/// <summary>
/// Settles the unsaved changes of the open document before it is left or the program exits.
/// </summary>
public static class UnsavedChanges
{
    /// <summary>
    /// True when the document may be left: nothing unsaved, saved (automatically or because the
    /// user said Yes), or discarded (No). False on Cancel or when saving failed.
    /// </summary>
    public static bool ConfirmLeave(IDataService dataService, INativeDialogService nativeDialogService, IMultiLanguageService multiLanguageService,
        IExceptionHandlerService exceptionHandlerService, ILogger logger, bool forExit)
    {
        switch (dataService.GetUnsavedChangesAction(forExit))
        {
            case UnsavedChangesAction.None:
                return true;
            case UnsavedChangesAction.Prompt:
                var answer = nativeDialogService.ConfirmYesNoCancel(multiLanguageService.GetValue("forms/confirmDialogTitle"),
                    multiLanguageService.GetValue("documents/unsavedChanges", Path.GetFileName(dataService.CurrentPath)));
                if (answer != NativeConfirmResult.Yes)
                    return answer == NativeConfirmResult.No;
                break;
        }

        try
        {
            dataService.Save();
            return true;
        }
        catch (Exception exception)
        {
            exceptionHandlerService.HandleException(exception, logger);
            return false;
        }
    }
}
