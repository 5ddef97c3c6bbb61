namespace LorsaLio.LocalMoney.Features.Distribution;

/// <summary>
/// Interacts with the user about update availability and applying updates.
/// </summary>
public interface IUpdatePrompt
{
    /// <summary>
    /// Asks the user whether to restart now so the downloaded update applies.
    /// </summary>
    /// <param name="title">The title of the dialog.</param>
    /// <param name="message">The body of the dialog.</param>
    /// <returns>True when the user agrees to restart now; otherwise false.</returns>
    bool AgreeToRestart(string title, string message);

    /// <summary>
    /// Shows a note to the user.
    /// </summary>
    /// <param name="title">The title of the dialog.</param>
    /// <param name="message">The body of the dialog.</param>
    void ShowNote(string title, string message);
}
