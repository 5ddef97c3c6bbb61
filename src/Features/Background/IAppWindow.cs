namespace LorsaLio.LocalMoney.Features.Background;

/// <summary>
/// Provides access to the application's window.
/// </summary>
public interface IAppWindow
{
    /// <summary>
    /// Offers to back up the accounts file. Returns whether to back it up.
    /// </summary>
    bool OfferAccountsFileBackup();

    /// <summary>
    /// Refreshes the host window's title bar from the open document.
    /// </summary>
    void ApplyDocumentTitle();

    /// <summary>
    /// Gets whether the shell has notified that the main content is ready to reveal.
    /// </summary>
    bool IsContentReady { get; }

    /// <summary>
    /// Returns the static HTML shown in a window before its real content is navigated in.
    /// </summary>
    string GetSplashHtml();
}
