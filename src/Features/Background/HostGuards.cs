using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Background;

public static class ExitGuard
{
    public static TimeSpan ShutdownTimeout => throw new NotImplementedException();
    public static void Start() => throw new NotImplementedException();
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
