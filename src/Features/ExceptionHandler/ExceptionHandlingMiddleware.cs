/*
 * Catches any exception thrown further down the request pipeline, turns it into an empty 500
 * response when the response has not started yet, and passes it to ExceptionHandlerService. That
 * service posts a status message, logs through the caller's logger and appends the exception chain
 * to a daily log file. All writers share the one static ExceptionLogFile, whose directory comes
 * from LogFilesDirectory. Creating the service queues a background job, and
 * CleanupExceptionLogFiles deletes old exceptions_*.log files in that same directory.
 */
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.ExceptionHandler;

public class ExceptionHandlingMiddleware
{
    private readonly RequestDelegate _next;

    public ExceptionHandlingMiddleware(RequestDelegate next)
    {
        ArgumentNullException.ThrowIfNull(next);
        _next = next;
    }

    /// <summary>
    /// The service and logger are method parameters, so ASP.NET Core resolves them for each
    /// request; when _next completes normally nothing else runs.
    /// </summary>
    public async Task Invoke(HttpContext httpContext, IExceptionHandlerService exceptionhandlerService, ILogger<ExceptionHandlingMiddleware> logger)
    {
        try
        {
            await _next(httpContext);
        }
        catch (Exception ex)
        {
            try
            {
                // Clear throws once the response has started, which lands in the inner catch, where
                // the status can no longer be set.
                httpContext.Response.Clear();
                httpContext.Response.StatusCode = StatusCodes.Status500InternalServerError;

                // After this call the exception is swallowed, and the client gets status 500 with
                // an empty body.
                exceptionhandlerService.HandleException(ex, logger);

                return;
            }
            catch
            {
                // The exception is still reported, and rethrown so the server aborts the started
                // response instead of ending it as a success.
                exceptionhandlerService.HandleException(ex, logger);
                // Unlike "throw ex", this keeps the original stack trace.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(ex);
            }
        }
    }
}


public class ExceptionHandlerService : IExceptionHandlerService
{
    private readonly Microsoft.Extensions.Logging.ILogger<ExceptionHandlerService> _logger;
    private Status.IStatusService _statusService;

    public ExceptionHandlerService(ILogger<ExceptionHandlerService> logger,
        Status.IStatusService statusService,
        Background.BackgroundJobsService backgroundService)
    {
        _logger = logger;
        _statusService = statusService;

        // Every instance built queues one more cleanup job.
        backgroundService.AddJob(new Background.BackgroundJob(Background.BackgroundJobType.CleanupOldLogFiles));
    }

    /// <summary>
    /// The steps run in order, and if one throws, the later ones are skipped and the failure goes
    /// to this class's own logger instead of the caller's.
    /// </summary>
    public void HandleException(Exception exception, Microsoft.Extensions.Logging.ILogger logger)
    {
        try
        {
            _statusService.AddMessage(Status.MessageType.Error, $"{exception.GetType().Name}: {exception.Message}", 2, 5);

            logger.LogError("{0}: {1}", exception.GetType().Name, exception.Message);

            // On first use this creates the shared log file and its directory.
            ExceptionLogFile.logException(exception);
        }
        catch (Exception ex)
        {
            _logger.LogError("{0}: {1}", ex.GetType().Name, ex.Message);
        }
    }


    private static ExceptionLogFile? _exceptionLogFile;

    public static ExceptionLogFile ExceptionLogFile
    {
        get
        {
            // Concurrent first calls may build two instances, but all of them get the one that is
            // stored first, so every writer shares its write lock.
            return LazyInitializer.EnsureInitialized(ref _exceptionLogFile, () => new ExceptionLogFile(LogFilesDirectory, "exceptions_yyyymmdd.log"));
        }
    }

    /// <summary>
    /// The directory depends on distribution.json beside the binaries. For example, on Linux with
    /// XDG_STATE_HOME unset or relative, a home of /home/u and assembly name "App", the result is
    /// /home/u/.local/state/lorsalio/app/LogFiles.
    /// </summary>
    public static string LogFilesDirectory
    {
        get
        {
            // Without the marker file, logs go in a LogFiles folder next to the executable.
            if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "distribution.json")))
                return Path.Combine(AppContext.BaseDirectory, "LogFiles");

            var appName = typeof(ExceptionHandlerService).Assembly.GetName().Name!;

            if (OperatingSystem.IsWindows())
            {
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "LorsaLio",
                    appName,
                    "LogFiles");
            }

            var stateHome = Environment.GetEnvironmentVariable("XDG_STATE_HOME");

            if (string.IsNullOrEmpty(stateHome) || !Path.IsPathRooted(stateHome))
            {
                stateHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "state");
            }

            return Path.Combine(stateHome, "lorsalio", appName.ToLowerInvariant(), "LogFiles");
        }
    }
    /// <summary>
    /// With 30, files last written more than 30 days before the current local time are deleted, and
    /// 0 deletes every matching file written before now. Only names matching exceptions_*.log are
    /// touched, which is the pattern the shared mask produces.
    /// </summary>
    public static void CleanupExceptionLogFiles(int deleteLogFilesAfterDays)
    {
        var logDirectory = new DirectoryInfo(LogFilesDirectory);

        if (!logDirectory.Exists)
            return;

        var obsolete = logDirectory.EnumerateFiles("exceptions_*.log")
            .Where(file => file.LastWriteTime < DateTime.Now.AddDays(-deleteLogFilesAfterDays));

        foreach (var file in obsolete)
        {
            file.Delete();
        }
    }
}

/// <summary>
/// The mask tokens are filled in on each write, so a new file starts when the day changes. Writes
/// are serialized only among callers that share one instance.
/// </summary>
public class LogFile
{
    private string? _logFilePath;
    private string? _fileNameMask;
    private object _fileWriteLock = new object();

    public LogFile(string? logFilePath, string? fileNameMask)
    {
        _logFilePath = logFilePath;
        _fileNameMask = fileNameMask;

        // The directory is created here and again in WriteLine, in case it was removed in between.
        if (!string.IsNullOrEmpty(_logFilePath) && !Directory.Exists(_logFilePath))
        {
            Directory.CreateDirectory(_logFilePath);
        }
    }

    public void WriteLine(string? text)
    {
        var fileName = _fileNameMask;

        fileName = fileName?.Replace("yyyy", $"{DateTime.Now:yyyy}");
        // "mm" becomes the two-digit month, not minutes, so "exceptions_yyyymmdd.log" becomes
        // exceptions_ followed by eight digits.
        fileName = fileName?.Replace("mm", $"{DateTime.Now:MM}");
        fileName = fileName?.Replace("dd", $"{DateTime.Now:dd}");

        if (!Directory.Exists(_logFilePath))
        {
            Directory.CreateDirectory(_logFilePath!);
        }

        lock (_fileWriteLock)
        {
            // The file is opened in append mode and closed after each line, so nothing stays
            // buffered between writes.
            using (var sw = new StreamWriter(Path.Combine(_logFilePath!, fileName!), true))
            {
                sw.WriteLine(text);
            }
        }
    }
}

public class ExceptionLogFile(string? logFilePath, string? fileNameMask) : LogFile(logFilePath, fileNameMask)
{
    /// <summary>
    /// Both values are computed once, when the type is first used.
    /// </summary>
    private static readonly string AppVersion = GetAppVersion();
    private static readonly string OsVersion = GetOsVersion();

    /// <summary>
    /// One entry is written per exception, outermost first, following only the InnerException
    /// chain, and each entry repeats additionalInformation. Write failures go to standard error and
    /// are not rethrown.
    /// </summary>
    public void logException(Exception? exception, params string[] additionalInformation)
    {
        try
        {
            while (exception is not null)
            {
                WriteLine(GetErrorString(exception, additionalInformation));

                exception = exception.InnerException;
            }
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine("Could not write the exception log: " + ex.Message);
        }
    }

    /// <summary>
    /// The timestamp uses dots between hours, minutes and seconds, the stack trace follows on a new
    /// line, and null values format as empty.
    /// </summary>
    public static string GetErrorString(Exception exception, params string[] additionalInformation)
    {
        string statement = "{0} {1}, Version: {2}, OS: {3}, Source: {4}, Message: {5}, AdditionalInformation: {6}, Stack Trace:\r\n{7}";

        object[] arguments =
        [
            $"{DateTime.Now:dd.MM.yyyy HH.mm.ss}"
            ,exception.GetType().Name
            ,AppVersion
            ,OsVersion
            ,exception.Source
            ,exception.Message
            ,string.Join(", ", additionalInformation)
            ,exception.StackTrace
        ];

        return string.Format(statement, arguments);
    }

    private static string GetAppVersion()
    {
        var assembly = System.Reflection.Assembly.GetEntryAssembly();
        var version = assembly?.GetName().Version?.ToString(3) ?? "";
        var commit = assembly?.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion ?? "";
        var commitIndex = commit.IndexOf('+');

        if (commitIndex < 0)
        {
            return version;
        }

        var hash = commit[(commitIndex + 1)..];

        return version + "+" + (hash.Length > 7 ? hash[..7] : hash);
    }

    /// <summary>
    /// On Linux the first two words of the runtime description are kept, and PRETTY_NAME from
    /// /etc/os-release is placed in front. For example, PRETTY_NAME="Example OS 1" gives "Example
    /// OS 1 (Linux 6.1.0)". Any read failure falls back to the two words alone.
    /// </summary>
    private static string GetOsVersion()
    {
        var description = System.Runtime.InteropServices.RuntimeInformation.OSDescription;

        if (!OperatingSystem.IsLinux())
        {
            return description;
        }

        var parts = description.Split(' ');
        var generic = parts.Length >= 2 ? parts[0] + " " + parts[1] : description;

        try
        {
            foreach (var line in File.ReadLines("/etc/os-release"))
            {
                if (line.StartsWith("PRETTY_NAME=", StringComparison.Ordinal))
                {
                    return line["PRETTY_NAME=".Length..].Trim('\"') + " (" + generic + ")";
                }
            }
        }
        catch (Exception)
        {
        }

        return generic;
    }
}
