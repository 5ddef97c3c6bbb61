/*
 * Edits and queries the open finance document behind the account register. It deletes transactions
 * along with their transfer partners and moves transactions between accounts, carrying lots along.
 * It also validates and applies edited fields, resolves or creates payees, and hands out new IDs.
 * The same class lets one register row at a time be claimed for editing, formats category and
 * payee names, and opens, creates, imports and closes documents. Shared state is the ID-keyed
 * dictionaries, _financeData and _registerEditTransactionId. Public members here take _dataLock
 * before reading that state, and the private helpers they call read it without locking again.
 */
using System.Collections.ObjectModel;
using System.IO;
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Data.Import;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService : IDataService
{
    /// <summary>
    /// Deletes transactions from the account register. Caller must hold <see cref="_dataLock"/>.
    /// Removes counter-entries that reference removed transfer IDs.
    /// </summary>
    private int DeleteRegisterTransactionsUnlocked(IReadOnlyCollection<int> ids)
    {
        // With no document or nothing requested, nothing changes and 0 is returned.
        if (_financeData == null || ids == null || ids.Count == 0)
            return 0;

        // toRemove grows to hold the requested IDs plus every linked transfer side. The returned
        // count tallies only accepted entries of ids, not the partners removed with them.
        var toRemove = new HashSet<int>();
        var deleted = 0;

        foreach (var id in ids)
        {
            // Non-positive IDs and IDs not in the dictionary are skipped silently.
            if (id <= 0 || !TransactionsDictionary.ContainsKey(id))
                continue;

            toRemove.Add(id);
            deleted++;
        }

        if (toRemove.Count == 0)
            return 0;

        // Partner IDs are gathered in a separate list because adding to toRemove while enumerating
        // it would throw InvalidOperationException.
        var transferIds = new List<int>();
        foreach (var id in toRemove)
        {
            var transaction = TransactionsDictionary[id];
            if (transaction.TransferTransactionID is { } transferId && transferId != 0)
                transferIds.Add(transferId);
        }

        // A partner ID is added even if no such transaction exists, which is harmless because
        // RemoveAll and Dictionary.Remove ignore absent IDs.
        foreach (var transferId in transferIds)
            toRemove.Add(transferId);

        // This pass also catches transactions that point at a removed ID. Example: ids {5}, where
        // 5 links to 9, gives {5, 9}. A transaction 12 linking to 5 is then added, giving {5, 9,
        // 12}, and the method returns 1.
        foreach (var transaction in TransactionsDictionary.Values)
        {
            if (transaction.TransferTransactionID is { } link
                && toRemove.Contains(link))
            {
                toRemove.Add(transaction.ID);
            }
        }

        _financeData.EnsureLists();
        // The stored list and the lookup dictionary are pruned with the same set so the two stay
        // in step.
        _financeData.Transactions.RemoveAll(t => toRemove.Contains(t.ID));

        foreach (var id in toRemove)
        {
            TransactionsDictionary.Remove(id);
        }

        // Drops the edit claim when its transaction is gone; otherwise TryBeginRegisterEdit would
        // refuse every other ID.
        if (_registerEditTransactionId is { } editId && toRemove.Contains(editId))
            _registerEditTransactionId = null;

        return deleted;
    }

    /// <summary>
    /// Returns false with errorKey null when there is no document, no IDs or no known IDs. It
    /// returns false with an errorKey for a bad target account, a transfer conflict, or when
    /// nothing actually changes account.
    /// </summary>
    public bool TryMoveRegisterTransactions(
        IReadOnlyCollection<int> ids,
        int accountID,
        out int moved,
        out string? errorKey)
    {
        moved = 0;
        errorKey = null;

        lock (_dataLock)
        {
            if (_financeData == null)
                return false;

            // The target account must exist in the open document.
            if (accountID <= 0 || !AccountsDictionary.ContainsKey(accountID))
            {
                errorKey = "transactions/move/accountRequired";
                return false;
            }

            if (ids == null || ids.Count == 0)
                return false;

            var toMove = new List<Transaction>();
            var uniqueIds = new HashSet<int>();

            // Unknown and non-positive IDs are dropped, and uniqueIds removes duplicates so each
            // transaction is moved once.
            foreach (var id in ids)
            {
                if (id <= 0 || !TransactionsDictionary.TryGetValue(id, out var transaction))
                    continue;

                if (!uniqueIds.Add(transaction.ID))
                    continue;

                toMove.Add(transaction);
            }

            if (toMove.Count == 0)
                return false;

            // Every transaction is checked before any is changed, so a rejection leaves all data
            // untouched.
            foreach (var transaction in toMove)
            {
                // A transfer whose other side is already in the target account would become a
                // transfer to itself.
                if (transaction.LinkedAccountID is { } linked && linked == accountID)
                {
                    errorKey = "transactions/move/transferDestination";
                    return false;
                }

                // Rejects moves where both sides of a transfer would end up in one account. That
                // happens when the partner is in the same batch or already sits in the target.
                // Self-links (transferId equal to the transaction's own ID) are ignored.
                if (transaction.TransferTransactionID is { } transferId
                    && transferId != 0
                    && transferId != transaction.ID
                    && TransactionsDictionary.TryGetValue(transferId, out var partner)
                    && (uniqueIds.Contains(transferId) || partner.AccountID == accountID))
                {
                    errorKey = "transactions/move/transferDestination";
                    return false;
                }
            }

            var movedIds = new HashSet<int>();

            // Transactions already in the target are skipped and not counted in moved.
            foreach (var transaction in toMove)
            {
                if (transaction.AccountID == accountID)
                    continue;

                transaction.AccountID = accountID;
                if (transaction.TransferTransactionID is { } transferId
                    && transferId != 0
                    && transferId != transaction.ID
                    && TransactionsDictionary.TryGetValue(transferId, out var partner))
                {
                    // The partner's LinkedAccountID records where the other side lives, so it must
                    // follow the moved side.
                    partner.LinkedAccountID = accountID;
                }

                movedIds.Add(transaction.ID);
            }

            // Reached only when every chosen transaction was already in the target account.
            if (movedIds.Count == 0)
            {
                errorKey = "transactions/move/sameAccount";
                return false;
            }

            // Lots are handled only after all AccountIDs are updated, because the lot check looks
            // at both the buy and the sell transaction.
            MoveLotsForTransactionsUnlocked(movedIds, accountID);

            if (_registerEditTransactionId is { } editId && movedIds.Contains(editId))
                _registerEditTransactionId = null;

            RecalculateAccounts();
            moved = movedIds.Count;
        }

        // Change notification and logging run after the lock is released.
        NotifyModified();
        _logger.LogInformation("Moved {Count} register transactions", moved);
        return true;
    }

    /// <summary>
    /// A lot follows only when every transaction it references is now in the target. Example: if
    /// the buy moved but the sell stayed in the old account, the lot keeps its account.
    /// </summary>
    private void MoveLotsForTransactionsUnlocked(HashSet<int> movedIds, int accountID)
    {
        _financeData!.EnsureLists();

        foreach (var lot in _financeData.Lots)
        {
            var hasBuy = lot.BuyTransactionID is { } buyId && movedIds.Contains(buyId);
            var hasSell = lot.SellTransactionID is { } sellId && movedIds.Contains(sellId);

            if (!hasBuy && !hasSell)
                continue;

            if (!LotTransactionsOnAccountUnlocked(lot, accountID))
                continue;

            lot.AccountID = accountID;
        }
    }

    /// <summary>
    /// A missing buy or sell reference (null or 0) counts as satisfied, while an ID that matches no
    /// transaction makes the check fail.
    /// </summary>
    private bool LotTransactionsOnAccountUnlocked(Lot lot, int accountID)
    {
        if (lot.BuyTransactionID is { } buyId && buyId != 0)
        {
            if (!TransactionsDictionary.TryGetValue(buyId, out var buy) || buy.AccountID != accountID)
                return false;
        }

        if (lot.SellTransactionID is { } sellId && sellId != 0)
        {
            if (!TransactionsDictionary.TryGetValue(sellId, out var sell) || sell.AccountID != accountID)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Attaches default settings to the document on first use so later changes are stored with it.
    /// Without a document, a detached instance is returned and changes to it are lost.
    /// </summary>
    private DocumentSettings GetSettingsUnlocked()
    {
        if (_financeData == null)
            return new DocumentSettings();

        _financeData.Settings ??= new DocumentSettings();
        return _financeData.Settings;
    }

    /// <summary>
    /// Copies field by field so the caller can change the copy without touching the stored
    /// settings. A null source yields defaults.
    /// </summary>
    private static DocumentSettings CopySettings(DocumentSettings source)
    {
        source ??= new DocumentSettings();
        return new DocumentSettings
        {
            RecipientRequired = source.RecipientRequired,
            MainCategoryRequired = source.MainCategoryRequired,
            SubCategoryRequired = source.SubCategoryRequired,
            BackupOnExit = source.BackupOnExit,
            BackupKeepOldVersions = source.BackupKeepOldVersions,
            BackupPath = source.BackupPath
        };
    }

    /// <summary>
    /// A blank input succeeds with normalized null, meaning no backup path. Other paths are trimmed
    /// and resolved against the open file's folder when relative. They are rejected if they name a
    /// directory or the accounts file itself, and get the store's file extension.
    /// </summary>
    private bool TryNormalizeBackupPathUnlocked(string? backupPath, out string? normalized, out string? errorKey)
    {
        normalized = null;
        errorKey = null;

        if (string.IsNullOrWhiteSpace(backupPath))
            return true;

        try
        {
            var path = backupPath.Trim();
            if (!Path.IsPathRooted(path))
            {
                // With no open file path, GetDirectoryName yields null, so a relative path cannot
                // be resolved and is reported invalid.
                var directory = Path.GetDirectoryName(_financeStore.Path);
                if (string.IsNullOrEmpty(directory))
                {
                    errorKey = "documents/backupPathInvalid";
                    return false;
                }

                path = Path.Combine(directory, path);
            }

            // The directory check uses the path before any extension is added, so an existing
            // folder name is refused outright.
            if (Directory.Exists(path))
            {
                errorKey = "documents/backupPathInvalid";
                return false;
            }

            // GetFullPath collapses segments like "..", so the same-file comparison sees the
            // resolved location.
            path = FinanceStore.EnsureFileExtension(Path.GetFullPath(path));
            if (AccountsFileBackup.IsSameFile(path, _financeStore.Path))
            {
                errorKey = "documents/backupSameFile";
                return false;
            }

            // A path without a parent folder, such as a drive root, is refused.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(path)))
            {
                errorKey = "documents/backupPathInvalid";
                return false;
            }

            normalized = path;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or IOException)
        {
            errorKey = "documents/backupPathInvalid";
            return false;
        }
    }

    private bool TryValidateRegisterEntryUnlocked(
        RegisterTransactionEdit edit,
        int accountID,
        out string? errorKey,
        out string? field)
    {
        // Validation uses the document's required-field settings, so the rules change with the
        // open document.
        var categoryKind = RegisterCategoryKind.Normalize(edit.CategoryKind);
        var hasSplitLines = HasSplitLines(edit.Splits);
        var settings = GetSettingsUnlocked();

        return RegisterEntryValidator.TryValidate(
            settings.RecipientRequired,
            settings.MainCategoryRequired,
            settings.SubCategoryRequired,
            edit.Date,
            edit.RecipientName,
            categoryKind,
            edit.CategoryName,
            edit.SubCategoryName,
            edit.AmountSpecified,
            edit.AmountValid,
            hasSplitLines,
            out errorKey,
            out field);
    }

    private static bool IsTransfer(Transaction transaction)
    {
        // A transfer is a transaction with a non-null, non-zero LinkedAccountID.
        return transaction.LinkedAccountID is { } linked && linked != 0;
    }

    private static bool IsSplit(Transaction transaction)
    {
        // Null and empty split lists both count as not split.
        return transaction.Splits is { Count: > 0 };
    }

    /// <summary>
    /// All checks on payee and category kind run before any field is written. The new payee is
    /// created only after the category plan succeeds, so a failed category check leaves no orphan
    /// payee. confirmField tells the caller that the unknown recipient needs confirmation.
    /// </summary>
    private bool ApplyRegisterFields(
        Transaction transaction,
        RegisterTransactionEdit edit,
        out string? confirmField,
        out string? errorKey,
        out string? field)
    {
        confirmField = null;
        errorKey = null;
        field = null;

        if (!TryResolvePayeeUnlocked(edit.RecipientName, edit.CreatePayee, out var payeeID, out var createPayee, out confirmField))
        {
            field = confirmField;
            return false;
        }

        if (!TryPrepareCategoryKindUnlocked(transaction, edit, out var categoryKindPlan, out errorKey, out field))
            return false;

        if (createPayee)
        {
            payeeID = CreatePayeeUnlocked(edit.RecipientName!);
        }

        // A default date becomes today; any time of day is dropped.
        transaction.Date = edit.Date == default ? DateTime.Today : edit.Date.Date;
        transaction.Amount = edit.Amount;
        // Blank purposes are stored as null; others are trimmed.
        transaction.Purpose = string.IsNullOrWhiteSpace(edit.Purpose) ? null : edit.Purpose.Trim();
        transaction.PayeeID = payeeID;
        CommitCategoryKindUnlocked(transaction, categoryKindPlan);

        return true;
    }

    /// <summary>
    /// A blank name succeeds with no payee, and a known name succeeds with its ID. An unknown name
    /// fails with confirmField "Recipient" unless creation is allowed. In that case isNew is set
    /// and payeeID stays null until CreatePayeeUnlocked runs.
    /// </summary>
    private bool TryResolvePayeeUnlocked(
        string? recipientName,
        bool createPayee,
        out int? payeeID,
        out bool isNew,
        out string? confirmField)
    {
        payeeID = null;
        isNew = false;
        confirmField = null;

        if (string.IsNullOrWhiteSpace(recipientName))
            return true;

        payeeID = FindPayeeIdByName(recipientName);
        if (payeeID != null)
            return true;

        if (!createPayee)
        {
            confirmField = "Recipient";
            return false;
        }

        isNew = true;
        return true;
    }

    private int CreatePayeeUnlocked(string name)
    {
        _financeData!.EnsureLists();

        // The ID is one above the highest found in both the dictionary and the stored list, and
        // the payee is added to both.
        var id = NextPayeeId();
        var payee = new Payee { ID = id, FullName = name.Trim() };
        _financeData.Payees.Add(payee);
        PayeesDictionary[id] = payee;

        // The payee name is left out of the log.
        _logger.LogInformation("Created payee");
        return id;
    }

    private int NextPayeeId()
    {
        return NextIdFrom(PayeesDictionary.Keys, _financeData?.Payees, payee => payee.ID);
    }

    /// <summary>
    /// Caller must hold <see cref="_dataLock"/>.
    /// </summary>
    private int NextTransactionId()
    {
        // Transactions and recurring transactions share one ID space. Example: highest transaction
        // 40 and highest recurring 52 give 53.
        var max = 0;
        MaxId(TransactionsDictionary.Keys, ref max);
        MaxId(RecurringTransactionsDictionary.Keys, ref max);
        MaxStoredIds(_financeData?.Transactions, transaction => transaction.ID, ref max);
        MaxStoredIds(_financeData?.RecurringTransactions, transaction => transaction.ID, ref max);
        return max + 1;
    }

    private static int NextIdFrom<T>(
        IEnumerable<int>? keys,
        IEnumerable<T>? stored,
        Func<T, int> id)
    {
        // Starting at 0 means empty sources yield 1 and negative IDs never raise the result.
        var max = 0;
        if (keys != null)
            MaxId(keys, ref max);
        MaxStoredIds(stored, id, ref max);
        return max + 1;
    }

    private static void MaxStoredIds<T>(IEnumerable<T>? stored, Func<T, int> id, ref int max)
    {
        if (stored == null)
            return;

        foreach (var item in stored)
        {
            var value = id(item);
            if (value > max)
                max = value;
        }
    }

    private static void MaxId(IEnumerable<int> ids, ref int max)
    {
        foreach (var value in ids)
        {
            if (value > max)
                max = value;
        }
    }

    public int? RegisterEditTransactionId
    {
        get
        {
            lock (_dataLock)
                return _registerEditTransactionId;
        }
    }

    /// <summary>
    /// Only one transaction can be claimed at a time. Claiming the same ID again succeeds, while a
    /// different ID is refused until the claim ends.
    /// </summary>
    public bool TryBeginRegisterEdit(int id)
    {
        lock (_dataLock)
        {
            if (_registerEditTransactionId != null && _registerEditTransactionId != id)
                return false;

            _registerEditTransactionId = id;
            return true;
        }
    }

    /// <summary>
    /// Only the ID holding the claim can release it.
    /// </summary>
    public bool TryEndRegisterEdit(int id)
    {
        lock (_dataLock)
        {
            if (_registerEditTransactionId != id)
                return false;

            _registerEditTransactionId = null;
            return true;
        }
    }

    public void ClearRegisterEdit()
    {
        // Releases any claim regardless of which ID holds it.
        lock (_dataLock)
            _registerEditTransactionId = null;
    }

    /// <summary>
    /// Matches trimmed text case-insensitively against the formatted name, FullName and Alias. The
    /// first payee found in dictionary order wins.
    /// </summary>
    private int? FindPayeeIdByName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;

        name = name.Trim();
        foreach (var payee in PayeesDictionary.Values)
        {
            if (NamesMatch(FormatPayeeName(payee.ID), name)
                || NamesMatch(payee.FullName, name)
                || NamesMatch(payee.Alias, name))
            {
                return payee.ID;
            }
        }

        return null;
    }

    private int? FindCategoryIdByName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;

        name = name.Trim();
        foreach (var category in CategoriesDictionary.Values)
        {
            // The formatted name is the full "Parent : Child" path, so both a full path and a bare
            // name or alias can match.
            if (NamesMatch(FormatCategoryName(category.ID), name)
                || NamesMatch(category.FullName, name)
                || NamesMatch(category.Alias, name))
            {
                return category.ID;
            }
        }

        return null;
    }

    private static bool NamesMatch(string? left, string right)
    {
        // Only the left side is trimmed here; callers trim the right side before calling.
        return !string.IsNullOrWhiteSpace(left)
               && string.Equals(left.Trim(), right, StringComparison.OrdinalIgnoreCase);
    }

    public List<Transaction> GetFilteredAndSortedTransactions(int accountID, TransactionsSort sort, RegisterFilter filter)
    {
        lock (_dataLock)
        {
            // Rows are filtered inside the lock, and the resulting list is then sorted.
            var registerRows = TransactionsDictionary.Values
                .Where(transaction => transaction.AccountID == accountID
                                    && MatchesRegisterFilter(transaction, filter))
                .ToList();

            return GetSortedTransactions(registerRows, sort);
        }
    }

    public List<Transaction> GetSortedTransactions(List<Transaction> fromTransactionList, TransactionsSort sort)
    {
        // Any sort value other than DateAscending gives newest first. Equal dates are ordered by
        // ID in the same direction.
        return sort == TransactionsSort.DateAscending
            ? fromTransactionList.OrderBy(transaction => transaction.Date)
                .ThenBy(transaction => transaction.ID)
                .ToList()
            : fromTransactionList.OrderByDescending(transaction => transaction.Date)
                .ThenByDescending(transaction => transaction.ID)
                .ToList();
    }

    public ReadOnlyCollection<Account> Accounts
    {
        get
        {
            // Returns a name-sorted snapshot, so later document changes do not show in it.
            lock (_dataLock)
                return AccountsDictionary.Values.OrderBy(account => account.Name).ToList().AsReadOnly();
        }
    }

    public Account? GetAccount(int id)
    {
        lock (_dataLock)
        {
            AccountsDictionary.TryGetValue(id, out var account);
            return account;
        }
    }

    public IReadOnlyList<Currency> Currencies
    {
        get
        {
            // Sorted by name using the current culture, ignoring case.
            lock (_dataLock)
                return CurrenciesDictionary.Values
                    .OrderBy(currency => currency.Name, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
        }
    }

    public string? GetCategoryName(int categoryID, bool includeParents = true)
    {
        lock (_dataLock)
            return FormatCategoryName(categoryID, includeParents);
    }

    /// <summary>
    /// Without parents, returns the category's own name, or null for a root. With parents, walks up
    /// to the root and joins the names from the top down. Example: root 1 &gt; Food 5 &gt;
    /// Groceries 9 gives "Food : Groceries" for 9 and null for 1.
    /// </summary>
    private string? FormatCategoryName(int categoryID, bool includeParents = true)
    {
        if (categoryID == 0 || !CategoriesDictionary.TryGetValue(categoryID, out var category))
            return null;

        if (!includeParents)
        {
            if (IsRootCategory(category))
                return null;
            return NullIfEmpty(category.FullName) ?? NullIfEmpty(category.Alias);
        }

        var names = new List<string>();
        var visited = new HashSet<int>();
        int? currentId = categoryID;

        // visited stops the walk if parent links form a cycle.
        while (currentId != null && currentId != 0 && visited.Add(currentId.Value))
        {
            if (!CategoriesDictionary.TryGetValue(currentId.Value, out var current))
                break;

            if (IsRootCategory(current))
                break;

            // Categories with neither name nor alias are skipped but the walk continues upward.
            var name = NullIfEmpty(current.FullName) ?? NullIfEmpty(current.Alias);
            if (name != null)
                names.Add(name);

            currentId = current.ParentCategoryID;
        }

        names.Reverse();
        return names.Count == 0 ? null : string.Join(" : ", names);
    }

    private static bool IsRootCategory(Category category)
    {
        // A category is a root if it has no parent (null or 0) or its Level is 0.
        return category.ParentCategoryID is null or 0 || category.Level is 0;
    }

    public string? GetPayeeName(int? payeeID)
    {
        lock (_dataLock)
            return FormatPayeeName(payeeID);
    }

    public IReadOnlyList<string> GetPayeeLookupNames()
    {
        lock (_dataLock)
        {
            // Hidden payees and payees without any name are left out. Names differing only in case
            // are merged.
            return PayeesDictionary.Values
                .Where(payee => !payee.IsHidden)
                .Select(payee => FormatPayeeName(payee.ID))
                .Where(name => name != null)
                .Distinct(StringComparer.CurrentCultureIgnoreCase)
                .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
                .ToList()!;
        }
    }

    private string? FormatPayeeName(int? payeeID)
    {
        if (payeeID == null || payeeID == 0)
            return null;

        if (!PayeesDictionary.TryGetValue(payeeID.Value, out var payee))
            return null;

        // FullName is preferred, with Alias as the fallback; blank values count as missing.
        return NullIfEmpty(payee.FullName) ?? NullIfEmpty(payee.Alias);
    }

    public string? GetAccountName(int? accountID)
    {
        lock (_dataLock)
            return FormatAccountNameUnlocked(accountID);
    }

    public bool Open(string path, string? password = null)
    {
        // A missing file or a directory is dropped from the recent list using the path as given,
        // and the open fails.
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path) || Directory.Exists(path))
        {
            RemoveRecent(path);
            return false;
        }

        path = Path.GetFullPath(path);
        // The user settings file is never opened as an accounts file.
        if (string.Equals(Path.GetFileName(path), "userSettings.json", StringComparison.OrdinalIgnoreCase))
            return false;

        var encrypted = _financeStore.IsEncrypted(path);
        // An encrypted file without a usable password throws so the caller can ask for one.
        if (encrypted && FinanceStore.NormalizePassword(password) == null)
            throw new AccountsFilePasswordException(true);

        // A password is passed only for encrypted files, so one given for a plain file is ignored.
        var financeData = LoadFromPath(path, encrypted ? password : null);
        Apply(financeData);
        RememberRecent(path);
        _logger.LogInformation("Loaded finance data from {FileName}", _financeStore.FileName);
        return true;
    }

    public void CreateNew(string path, string? password = null)
    {
        // The full path with the store's extension is used for both the document and the recent
        // list.
        path = FinanceStore.EnsureFileExtension(Path.GetFullPath(path));
        var financeData = new FinanceData
        {
            SchemaVersion = FinanceData.CurrentSchemaVersion,
            Settings = new DocumentSettings()
        };
        financeData.EnsureLists();
        financeData.Currencies = StandardCurrencies.CreateList();
        ReplaceDocument(path, financeData, password);
        RememberRecent(path);
        _logger.LogInformation("Created accounts file {FileName}", _financeStore.FileName);
    }

    public void ImportFromMoney97(string sourcePath, string destinationPath, string? password = null)
    {
        destinationPath = FinanceStore.EnsureFileExtension(Path.GetFullPath(destinationPath));
        // If the import or the replace throws, the later steps do not run, so the saved import
        // path stays unchanged.
        var financeData = _money97Importer.Import(sourcePath);
        financeData.EnsureLists();
        ReplaceDocument(destinationPath, financeData, password);
        RememberRecent(destinationPath);
        _userSettingsService.UserSettings.Money97ImportPath = sourcePath;
        _userSettingsService.Save();
        _logger.LogInformation("Imported Money 97 file {SourceFileName} to {FileName}",
            Path.GetFileName(sourcePath), _financeStore.FileName);
    }

    public void Close()
    {
        // Closing with no open document does nothing.
        if (!HasDocument)
            return;

        // The file name is read before the store path is cleared so it can still be logged.
        var fileName = _financeStore.FileName;
        lock (_dataLock)
        {
            // Every dictionary and document field is reset under the lock, including dirty flags,
            // the password and the edit claim.
            AccountsDictionary = new Dictionary<int, Account>();
            TransactionsDictionary = new Dictionary<int, Transaction>();
            RecurringTransactionsDictionary = new Dictionary<int, Transaction>();
            CategoriesDictionary = new Dictionary<int, Category>();
            PayeesDictionary = new Dictionary<int, Payee>();
            CurrenciesDictionary = new Dictionary<int, Currency>();
            _financeData = null;
            _documentPassword = null;
            _isDirty = false;
            _wasDirty = false;
            _registerEditTransactionId = null;
            _financeStore.Path = null;
        }

        // Runs after the lock is released, together with the logging.
        DocumentInstance.Keep(null);
        _logger.LogInformation("Closed accounts file {FileName}", fileName);
    }
}
