using LorsaLio.LocalMoney.ViewModels;

namespace LorsaLio.LocalMoney.Features.Status;

/// <summary>
/// Represents a main area of the web UI which might receive a message or which
/// renders the currently set message.
/// </summary>
public enum Area
{
    /// <summary>
    /// Html and Body cover the whole page; the others are single screens or the main navigation.
    /// </summary>
    Html, Body, MainNav, Transactions, Payments, Recipients, Categories, ImportRules
}

/// <summary>
/// Represents a severity of a status message.
/// </summary>
public enum MessageType
{
    /// <summary>
    /// The numbers order the priorities; AddMessage replaces a message only with one of greater
    /// priority, so Success (4) outranks Error (3).
    /// </summary>
    Information = 1, Warning = 2, Error = 3, Success = 4
}

/// <summary>
/// Holds the message and progress bars of the web UI.
/// </summary>
public interface IStatusService
{
    /// <summary>
    /// Adds a message to the main status area, as long as the specified priority is greater than the
    /// priority of the currently set message.
    /// </summary>
    /// <param name="messageType">The type / priority of the message.</param>
    /// <param name="text">The text of the message.</param>
    /// <param name="minShowDurationSeconds">The minimum amount of seconds the message is shown.</param>
    /// <param name="maxShowDurationSeconds">The maximum amount of seconds the message is shown.</param>
    void AddMessage(MessageType messageType, string text, int minShowDurationSeconds = 2, int maxShowDurationSeconds = 5);

    /// <summary>
    /// Adds a progress bar to the progress bar list.
    /// </summary>
    /// <param name="id">The unique identifier of the progress bar.</param>
    /// <param name="caption">The caption of the progress bar.</param>
    /// <param name="initialPercent">The initial percentage in the range 0-100.</param>
    void AddProgress(Guid id, string caption, float initialPercent);

    /// <summary>
    /// Updates a progress bar specified by id.
    /// </summary>
    /// <param name="id">The unique identifier of the progress bar.</param>
    /// <param name="percent">The percentage in the range 0-100.</param>
    /// <param name="caption">The caption.</param>
    void UpdateProgress(Guid id, float percent, string? caption = null);

    /// <summary>
    /// Removes a progress bar specified by id.
    /// </summary>
    /// <param name="id">The unique identifier of the progress bar.</param>
    void RemoveProgress(Guid id);

    /// <summary>
    /// Marks one area for rerendering in the web UI.
    /// </summary>
    void RefreshArea(Area area);

    /// <summary>
    /// Drops the message shown now, so the next queued one (or none) shows.
    /// </summary>
    void DismissMessage();

    /// <summary>
    /// Wakes the waiters of WaitForChangeAsync.
    /// </summary>
    void NotifyChanged();
    /// <summary>
    /// True while a message or progress bar is shown that will go away by itself.
    /// </summary>
    bool HasTransientStatus { get; }
    /// <summary>
    /// Completes when a change is notified or the token is cancelled.
    /// </summary>
    Task WaitForChangeAsync(CancellationToken cancellationToken);
    StatusViewModel GetStatusViewModel();
}
