/*
 * Holds the user's settings with their defaults. When a stored file lacks a property,
 * deserializing leaves that property at the initializer shown here. TrimRecentDocuments caps the
 * recent document list at RecentDocumentLimit.
 */
using System.Drawing;
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Status;

namespace LorsaLio.LocalMoney.Features.UserSettings;

/// <summary>
/// The document-independent settings of the user, saved as JSON by UserSettingsService.
/// </summary>
public class UserSettings
{
    public int CurrentAccountID { get; set; }
    public Area CurrentView { get; set; } = Area.Transactions;
    public TransactionsSort CurrentTransactionsSort { get; set; }
    public string? CurrentLanguageCode { get; set; }
    public string? CurrentThemeCode { get; set; }
    public string? RegionalFormat { get; set; }
    public MainNavLocation MainNavLocation { get; set; } = MainNavLocation.ThemeDefault;
    public bool AutoSaveOnModifications { get; set; }
    public bool AutoSaveOnExit { get; set; }
    public bool PlayCashierSound { get; set; } = true;
    public bool AutomaticallyCheckForUpdates { get; set; } = true;
    public bool ShowNews { get; set; } = true;
    public int RecentDocumentLimit { get; set; } = 10;
    /// <summary>
    /// Starts as an empty list, so adding to it or trimming it on a fresh instance needs no null
    /// check.
    /// </summary>
    public List<string> RecentDocumentPaths { get; set; } = new();
    public string? CamtImportPath { get; set; }
    public string? TransactionExportPath { get; set; }
    public string? ImportRulesExchangePath { get; set; }
    public string? Money97ImportPath { get; set; }
    public DateTime? PaymentsThroughDate { get; set; }
    public DateTime? PaymentsCalendarMonth { get; set; }
    public int DeleteLogFilesAfterDays { get; set; } = 30;
    public int WindowLeft { get; set; } = -1;
    public int WindowTop { get; set; } = -1;
    public Size WindowSize { get; set; } = new Size(1200, 800);
    public WindowState WindowState { get; set; } = WindowState.Restored;

    /// <summary>
    /// Drops the recent documents beyond RecentDocumentLimit; true when any were dropped.
    /// </summary>
    public bool TrimRecentDocuments()
    {
        // A negative limit counts as 0, which empties the whole list.
        var limit = Math.Max(0, RecentDocumentLimit);
        if (RecentDocumentPaths.Count <= limit)
            return false;
        // Removes from the end and keeps the front. For example, a limit of 10 with 12 paths
        // removes 2 entries starting at index 10.
        RecentDocumentPaths.RemoveRange(limit, RecentDocumentPaths.Count - limit);
        return true;
    }
}
