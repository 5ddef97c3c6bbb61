/*
 * Runs a hosted loop that, about once a second, drains a thread-safe queue filled through AddJob
 * and carries out each job it recognises. Only the log-file cleanup kind starts any work; jobs of
 * other kinds are dequeued and dropped. Errors from a job are passed to the exception handler
 * service, so the loop keeps running.
 */
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.UserSettings;
using System.Collections.Concurrent;

namespace LorsaLio.LocalMoney.Features.Background;

public class BackgroundJobsService : BackgroundService
{
    private readonly ILogger<BackgroundJobsService> _logger;
    private readonly IServiceProvider _serviceProvider;

    private readonly ConcurrentQueue<BackgroundJob> _queue = new();

    public BackgroundJobsService(
        ILogger<BackgroundJobsService> logger,
        IServiceProvider serviceProvider)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
    }

    public void AddJob(BackgroundJob backgroundJob)
    {
        _queue.Enqueue(backgroundJob);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var exceptionHandlerService = _serviceProvider.GetService<IExceptionHandlerService>()!;

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Empties the whole queue on each pass, so jobs enqueued while it drains are
                // handled in the same pass.
                while(_queue.TryDequeue(out var backgroundJob))
                {
                    if (backgroundJob.Type == BackgroundJobType.CleanupOldLogFiles)
                    {
                        CleanupOldLogFiles(stoppingToken);
                    }
                }
            }
            catch (Exception exc)
            {
                exceptionHandlerService.HandleException(exc, _logger);
            }

            // The delay observes the stopping token, so a stop request ends the method with a
            // cancellation exception instead of waiting out the second.
            await Task.Delay(1000, stoppingToken);
        }
    }

    private void CleanupOldLogFiles(CancellationToken stoppingToken)
    {
        var userSettingsService = _serviceProvider.GetService<IUserSettingsService>()!;

        var exceptionHandlerService = _serviceProvider.GetService<IExceptionHandlerService>()!;
        try
        {
            // The retention period in days is read from the user settings each time the job runs,
            // so a changed setting applies to the next cleanup.
            ExceptionHandlerService.CleanupExceptionLogFiles(userSettingsService.UserSettings.DeleteLogFilesAfterDays);
        }
        catch (Exception exc)
        {
            exceptionHandlerService.HandleException(exc, _logger);
        }
    }
}
