/*
 * Saves the user settings when the host stops, through a hosted service whose start does nothing
 * and whose stop calls the settings service's Save synchronously. An exception from saving goes to
 * the exception handler service with this class's logger instead of escaping StopAsync, so a
 * failed save does not fault the host's shutdown. The cancellation token is not consulted.
 */
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Misc
{
    /// <summary>
    /// Saves user settings when the host stops.
    /// </summary>
    public class AppShutdownHostedService : IHostedService
    {
        private readonly ILogger<AppShutdownHostedService> _logger;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IUserSettingsService _userSettingsService;

        public AppShutdownHostedService(
            ILogger<AppShutdownHostedService> logger,
            IExceptionHandlerService exceptionHandlerService,
            IUserSettingsService userSettingsService)
        {
            _logger = logger;
            _exceptionHandlerService = exceptionHandlerService;
            _userSettingsService = userSettingsService;
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // No startup work; only the stop hook matters.
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            try
            {
                _userSettingsService.Save();
            }
            catch (Exception ex)
            {
                _exceptionHandlerService.HandleException(ex, _logger);
            }
            return Task.CompletedTask;
        }
    }
}
