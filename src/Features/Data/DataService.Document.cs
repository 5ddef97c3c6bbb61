/*
 * Manages the open accounts document: it loads and saves it through the finance store, claims it
 * with DocumentInstance so that one process owns each path, and indexes its contents into ID-keyed
 * dictionaries. LoadFromPath and ReplaceDocument switch the store's path and password, and roll
 * both back if the load or save throws. Apply filters and deduplicates the data, then swaps the
 * lookups and recomputes balances under _dataLock. Dirty flags drive saving and the
 * unsaved-changes prompt, and the recent-paths list lives in user settings. Currency edits are
 * validated by TryPrepareCurrenciesUnlocked before ApplyCurrenciesUnlocked writes them; the
 * Unlocked helpers take no lock themselves.
 */
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.UserSettings;
using System.Diagnostics.CodeAnalysis;

namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService : IDataService
{
    /// <summary>
    /// Whitespace-only input becomes null; any other value is returned untrimmed, so " EUR " stays
    /// " EUR ".
    /// </summary>
    [return: NotNullIfNotNull(nameof(value))]
    private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value;

    /// <summary>
    /// These lookups are rebuilt by Apply and replaced as whole objects under _dataLock, not
    /// cleared in place.
    /// </summary>
    private Dictionary<int, Account> AccountsDictionary { get; set; } = [];
    private Dictionary<int, Transaction> TransactionsDictionary { get; set; } = [];
    private Dictionary<int, Transaction> RecurringTransactionsDictionary { get; set; } = [];
    private Dictionary<int, Category> CategoriesDictionary { get; set; } = [];
    private Dictionary<int, Payee> PayeesDictionary { get; set; } = [];
    private Dictionary<int, Currency> CurrenciesDictionary { get; set; } = [];

    /// <summary>
    /// Accounts with ID 0 or a blank name are left out of AccountsDictionary, but they remain in
    /// the document's Accounts list.
    /// </summary>
    private static bool IsListableAccount(Account account) =>
        account.ID != 0 && !string.IsNullOrWhiteSpace(account.Name);

    /// <summary>
    /// Migration only stamps the current schema number; it does not transform any data.
    /// </summary>
    private static void MigrateSchema(FinanceData financeData)
    {
        // A file from an equal or newer schema is left untouched, so a newer version number is
        // never lowered.
        if (financeData.SchemaVersion >= FinanceData.CurrentSchemaVersion)
            return;
        financeData.SchemaVersion = FinanceData.CurrentSchemaVersion;
    }

    /// <summary>
    /// Opens only the most recent path, and only if it is not encrypted, because no password is
    /// available here. Open errors are logged, not rethrown.
    /// </summary>
    private void OpenLastDocument()
    {
        if (Program.LaunchDocument != null) return;
        PruneMissingRecents();
        var recentPaths = _userSettingsService.UserSettings.RecentDocumentPaths;
        if (recentPaths.Count == 0) return;
        if (_financeStore.IsEncrypted(recentPaths[0])) return;

        try
        {
            Open(recentPaths[0], null);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not auto-open last accounts file {FileName}", Path.GetFileName(recentPaths[0]));
        }
    }

    /// <summary>
    /// Re-saves the document under the new password. If the save throws, the previous password is
    /// restored so the in-memory password still matches the file on disk.
    /// </summary>
    public void SetPassword(string? password)
    {
        if (!HasDocument || _financeData is null) throw new InvalidOperationException("No accounts file is selected.");
        var previousPassword = _documentPassword;
        try
        {
            lock (_dataLock)
            {
                _documentPassword = FinanceStore.NormalizePassword(password);
                _financeStore.Save(_financeData, _documentPassword);
                _isDirty = false;
            }
            _wasDirty = true;
        }
        catch
        {
            _documentPassword = previousPassword;
            throw;
        }
    }

    /// <summary>
    /// When auto-save on modifications is enabled, the save runs at once and any error from it
    /// reaches the caller.
    /// </summary>
    public void NotifyModified()
    {
        if (!HasDocument) return;
        _isDirty = true;
        _wasDirty = true;

        if (_userSettingsService.UserSettings.AutoSaveOnModifications)
        {
            Save();
        }
    }

    /// <summary>
    /// _isDirty is cleared only if the store save returns; an exception skips the assignment and
    /// leaves the document dirty.
    /// </summary>
    public void Save()
    {
        if (!HasDocument || _financeData is null) throw new InvalidOperationException("No accounts file is selected.");
        lock (_dataLock)
        {
            _financeStore.Save(_financeData, _documentPassword);
            _isDirty = false;
        }
        _logger.LogInformation("Saved accounts file {FileName}", _financeStore.FileName);
    }

    /// <summary>
    /// The checks run in order. No unsaved changes gives None. Auto-save on modifications wins
    /// whether or not the app is exiting. AutoSaveOnExit counts only on exit. Example: isAppExit
    /// false with only AutoSaveOnExit set yields Prompt.
    /// </summary>
    public UnsavedChangesAction GetUnsavedChangesAction(bool isAppExit)
    {
        if (!HasUnsavedChanges) return UnsavedChangesAction.None;
        var settings = _userSettingsService.UserSettings;
        if (settings.AutoSaveOnModifications) return UnsavedChangesAction.SaveAutomatically;
        if (isAppExit && settings.AutoSaveOnExit) return UnsavedChangesAction.SaveAutomatically;
        return UnsavedChangesAction.Prompt;
    }

    /// <summary>
    /// The path is claimed before any state changes, so a document held elsewhere throws without
    /// touching the current path or password. The loaded data is returned without being applied.
    /// </summary>
    private FinanceData LoadFromPath(string path, string? password)
    {
        HoldDocument(path);
        var previousPath = _financeStore.Path;
        var previousPassword = _documentPassword;
        try
        {
            _financeStore.Path = path;
            _documentPassword = FinanceStore.NormalizePassword(password);
            var loaded = _financeStore.Load(_documentPassword);
            DocumentInstance.Keep(path);
            return loaded;
        }
        catch
        {
            // The previous path and password are restored and re-kept, so the document that was
            // open stays the active one.
            _financeStore.Path = previousPath;
            _documentPassword = previousPassword;
            DocumentInstance.Keep(previousPath);
            throw;
        }
    }

    /// <summary>
    /// Throws DocumentOpenElsewhereException when DocumentInstance refuses the path.
    /// </summary>
    private static void HoldDocument(string path)
    {
        if (!DocumentInstance.TryHold(path))
        {
            throw new DocumentOpenElsewhereException(path);
        }
    }

    /// <summary>
    /// The new data is written to the new path first. Apply runs only after that save succeeds, so
    /// a failure leaves the in-memory document as it was.
    /// </summary>
    private void ReplaceDocument(string path, FinanceData data, string? password)
    {
        HoldDocument(path);
        var previousPath = _financeStore.Path;
        var previousPassword = _documentPassword;
        try
        {
            _financeStore.Path = path;
            _documentPassword = FinanceStore.NormalizePassword(password);
            _financeStore.Save(data, _documentPassword);
            DocumentInstance.Keep(path);
        }
        catch
        {
            _financeStore.Path = previousPath;
            _documentPassword = previousPassword;
            DocumentInstance.Keep(previousPath);
            throw;
        }
        Apply(data);
    }

    /// <summary>
    /// Each collection keeps items with a nonzero ID, and the first item wins for a duplicate ID.
    /// Transactions also need a nonzero AccountID and a non-default Date. The lookups are built
    /// outside the lock and then published together with reset dirty flags, a cleared edit target
    /// and fresh balances.
    /// </summary>
    private void Apply(FinanceData financeData)
    {
        financeData.EnsureLists();
        var accounts = financeData.Accounts.Where(IsListableAccount).GroupBy(a => a.ID).ToDictionary(group => group.Key, group => group.First());
        // Example: two transactions with ID 5 are grouped together, and the one earlier in the
        // list is kept.
        var transactions = financeData.Transactions.Where(transaction => transaction.ID != 0 && transaction.AccountID != 0 && transaction.Date != default).GroupBy(transaction => transaction.ID)
            .ToDictionary(group => group.Key, group => group.First());
        var recurringTransactions = financeData.RecurringTransactions.Where(transaction => transaction.ID != 0 && transaction.AccountID != 0 && transaction.Date != default).GroupBy(transaction => transaction.ID)
            .ToDictionary(group => group.Key, group => group.First());
        var categories = financeData.Categories.Where(category => category.ID != 0).GroupBy(category => category.ID).ToDictionary(group => group.Key, group => group.First());
        var payees = financeData.Payees.Where(payee => payee.ID != 0).GroupBy(payee => payee.ID).ToDictionary(group => group.Key, group => group.First());
        var currencies = financeData.Currencies.Where(currency => currency.ID != 0).GroupBy(currency => currency.ID).ToDictionary(group => group.Key, group => group.First());

        // Migration runs on the same object that is about to become _financeData, so the new
        // version is stored when the document is next saved.
        MigrateSchema(financeData);

        lock (_dataLock)
        {
            _financeData = financeData;
            AccountsDictionary = accounts;
            TransactionsDictionary = transactions;
            RecurringTransactionsDictionary = recurringTransactions;
            CategoriesDictionary = categories;
            PayeesDictionary = payees;
            CurrenciesDictionary = currencies;
            _isDirty = false;
            _wasDirty = false;
            _registerEditTransactionId = null;
            RecalculateAccounts();
        }
    }

    /// <summary>
    /// Removes case-insensitive duplicates, puts the path first, trims the list and saves settings.
    /// </summary>
    private void RememberRecent(string path)
    {
        var recentPaths = _userSettingsService.UserSettings.RecentDocumentPaths;
        recentPaths.RemoveAll(item => string.Equals(item, path, StringComparison.OrdinalIgnoreCase));
        recentPaths.Insert(0, path);
        _userSettingsService.UserSettings.TrimRecentDocuments();
        _userSettingsService.Save();
    }

    private void RemoveRecent(string path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        var recentPaths = _userSettingsService.UserSettings.RecentDocumentPaths;
        // Settings are written only when something was removed.
        var removed = recentPaths.RemoveAll(item => string.Equals(item, path, StringComparison.OrdinalIgnoreCase));
        if (removed > 0)
        {
            _userSettingsService.Save();
        }
    }

    private void PruneMissingRecents()
    {
        var recentPaths = _userSettingsService.UserSettings.RecentDocumentPaths;
        // Drops blank entries and paths that no longer exist on disk.
        var removed = recentPaths.RemoveAll(item => string.IsNullOrWhiteSpace(item) || !File.Exists(item));
        if (removed > 0)
        {
            _userSettingsService.Save();
        }
    }

    /// <summary>
    /// Called from Apply inside _dataLock. It rewrites Balance on the shared account and
    /// transaction objects.
    /// </summary>
    private void RecalculateAccounts()
    {
        var transactionsByAccount = new Dictionary<int, List<Transaction>>();
        // Transactions are grouped by AccountID. Groups for accounts missing from
        // AccountsDictionary are built but never balanced.
        foreach (var transaction in TransactionsDictionary.Values)
        {
            if (!transactionsByAccount.TryGetValue(transaction.AccountID, out var transactions))
            {
                transactions = [];
                transactionsByAccount[transaction.AccountID] = transactions;
            }
            transactions.Add(transaction);
        }

        foreach (var account in AccountsDictionary.Values)
        {
            if (!transactionsByAccount.TryGetValue(account.ID, out var transactions) || transactions.Count == 0)
            {
                account.Balance = account.InitialAmount;
                continue;
            }

            // Sorts newest first: by date descending, with the higher ID treated as newer on the
            // same date.
            transactions.Sort((left, right) =>
            {
                var comparison = right.Date.CompareTo(left.Date);
                return comparison == 0 ? right.ID.CompareTo(left.ID) : comparison;
            });

            // Walks from the oldest item at the end to the newest at index 0, carrying a running
            // total. Example: initial 100 with transactions +50 then -30 gives 150 then 120, and
            // the account balance becomes 120.
            for (var i = transactions.Count - 1; i >= 0; i--)
            {
                var previousBalance = i == transactions.Count - 1 ? account.InitialAmount : transactions[i + 1].Balance;
                transactions[i].Balance = previousBalance + transactions[i].Amount;
            }

            account.Balance = transactions[0].Balance;
        }
    }

    public bool IsCurrencyInUse(int currencyID)
    {
        lock (_dataLock)
        {
            return CurrencyInUseUnlocked(currencyID);
        }
    }

    /// <summary>
    /// Validates in three passes. First, row shape: a null entry counts as an empty edit, and a row
    /// with no name, no ISO code and no positive ID is skipped as blank; any other row without a
    /// name fails with its index. Second, ISO codes must be unique. Third, no existing currency
    /// still in use may be dropped. A null edits list keeps nothing, so it fails if any currency is
    /// in use.
    /// </summary>
    private bool TryPrepareCurrenciesUnlocked(
        IReadOnlyList<CurrencyEdit>? edits,
        out List<PreparedCurrency> rows,
        out string? errorKey,
        out int? invalidIndex)
    {
        rows = new List<PreparedCurrency>();
        errorKey = null;
        invalidIndex = null;

        if (edits != null)
        {
            for (var i = 0; i < edits.Count; i++)
            {
                var edit = edits[i] ?? new CurrencyEdit();
                var name = NullIfEmpty(edit.Name);
                var isoCode = NormalizeIsoCode(edit.IsoCode);

                if (name is null && isoCode is null && edit.ID <= 0)
                {
                    continue;
                }

                if (name is null)
                {
                    errorKey = "settings/validation/currencyNameRequired";
                    invalidIndex = i;
                    return false;
                }

                rows.Add(new PreparedCurrency
                {
                    Index = i,
                    ID = edit.ID,
                    Name = name,
                    IsoCode = isoCode
                });
            }
        }

        var isoSeen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows)
        {
            if (row.IsoCode is null)
            {
                continue;
            }

            // Example: "eur" and " EUR " both normalise to "EUR", so the second row's index is
            // reported.
            if (isoSeen.ContainsKey(row.IsoCode))
            {
                errorKey = "settings/validation/currencyCodeDuplicate";
                invalidIndex = row.Index;
                return false;
            }

            isoSeen[row.IsoCode] = row.Index;
        }

        var keepIds = new HashSet<int>();
        foreach (var row in rows)
        {
            if (row.ID > 0)
            {
                keepIds.Add(row.ID);
            }
        }

        foreach (var id in CurrenciesDictionary.Keys)
        {
            if (!keepIds.Contains(id) && CurrencyInUseUnlocked(id))
            {
                // invalidIndex stays null here, because the failure is about a removed currency,
                // not a submitted row.
                errorKey = "settings/validation/currencyInUse";
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Expects rows from a successful TryPrepareCurrenciesUnlocked. A row whose positive ID is
    /// unknown is created as a new currency with a fresh ID instead of being rejected.
    /// </summary>
    private void ApplyCurrenciesUnlocked(List<PreparedCurrency> rows)
    {
        _financeData.EnsureLists();

        var keepIds = new HashSet<int>();

        foreach (var row in rows)
        {
            if (row.ID > 0 && CurrenciesDictionary.TryGetValue(row.ID, out var existing))
            {
                existing.Name = row.Name;
                existing.IsoCode = row.IsoCode;
                keepIds.Add(existing.ID);
                continue;
            }

            var created = new Currency
            {
                ID = NextCurrencyId(),
                Name = row.Name,
                IsoCode = row.IsoCode
            };
            _financeData.Currencies.Add(created);
            // The new currency is registered right away, so NextCurrencyId sees its ID when the
            // next row is created.
            CurrenciesDictionary[created.ID] = created;
            keepIds.Add(created.ID);
        }

        // IDs to remove are collected first, because removing keys while enumerating a Dictionary
        // throws.
        var removeIds = new List<int>();
        foreach (var id in CurrenciesDictionary.Keys)
        {
            if (!keepIds.Contains(id))
            {
                removeIds.Add(id);
            }
        }

        foreach (var id in removeIds)
        {
            CurrenciesDictionary.Remove(id);
        }

        _financeData.Currencies.RemoveAll(currency => !keepIds.Contains(currency.ID));
    }

    /// <summary>
    /// Non-positive IDs are never in use. Only listable accounts are checked, because unlisted ones
    /// were filtered out of AccountsDictionary.
    /// </summary>
    private bool CurrencyInUseUnlocked(int currencyID)
    {
        if (currencyID <= 0) return false;

        foreach (var account in AccountsDictionary.Values)
        {
            if (account.CurrencyID == currencyID)
                return true;
        }

        if (_financeData?.CurrencyExchanges is not null)
        {
            foreach (var exchange in _financeData.CurrencyExchanges)
            {
                if (exchange.FromCurrencyID == currencyID || exchange.ToCurrencyID == currencyID)
                    return true;
            }
        }

        return false;
    }

    [return: NotNullIfNotNull(nameof(value))]
    private static string? NormalizeIsoCode(string? value)
    {
        // Example: " eur " becomes "EUR", and blank input becomes null.
        return NullIfEmpty(value)?.Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Gives NextIdFrom both the dictionary keys and the raw Currencies list with an ID selector.
    /// </summary>
    private int NextCurrencyId() => NextIdFrom(CurrenciesDictionary.Keys, _financeData?.Currencies, currency => currency.ID);

    public IReadOnlyDictionary<string, int> GetBankReferenceIds(int accountID)
    {
        lock (_dataLock)
        {
            return CollectBankReferenceIdsUnlocked(accountID);
        }
    }

    /// <summary>
    /// Matches on calendar day and on amounts rounded to two decimals, midpoints away from zero.
    /// Example: 10.005 rounds to 10.01 and matches a stored 10.01. Returns false when no document
    /// is loaded.
    /// </summary>
    public bool HasTransactionOnDateWithAmount(int accountID, DateTime date, decimal amount)
    {
        lock (_dataLock)
        {
            if (_financeData is null) return false;

            var day = date.Date;
            var rounded = Math.Round(amount, 2, MidpointRounding.AwayFromZero);

            foreach (var tx in TransactionsDictionary.Values)
            {
                if (tx.AccountID != accountID)
                    continue;
                if (tx.Date.Date != day)
                    continue;
                if (Math.Round(tx.Amount, 2, MidpointRounding.AwayFromZero) == rounded)
                    return true;
            }

            return false;
        }
    }
}
