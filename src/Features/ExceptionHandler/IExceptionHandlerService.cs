namespace LorsaLio.LocalMoney.Features.ExceptionHandler;

/// <summary>
/// Represents a service to handle uncaught exceptions.
/// </summary>
public interface IExceptionHandlerService
{
    /// <summary>
    /// Handles an unhandled exception.
    /// </summary>
    /// <param name="exception">The unhandled exception.</param>
    /// <param name="logger">The logger of the application.</param>
    void HandleException(Exception exception, ILogger logger);
}
