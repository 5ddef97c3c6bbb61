/*
 * Merges several register transactions into one split transaction, answers paged and filtered
 * register queries, computes balances as of a day, edits document and backup settings, and
 * creates, updates and deletes register rows. Every read and write of the in-memory finance data
 * happens inside `_dataLock`, while `NotifyModified` and logging run after the lock is released.
 * Each mutating method validates everything before it changes anything, so a failed check leaves
 * the data untouched. Register cell edits are gated by `_registerEditTransactionId`, which must
 * name the row being edited (0 or -1 for a new row) and is cleared on success.
 */
using LorsaLio.LocalMoney.Features.Background;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Data.Import;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.UserSettings;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Data
{
    public partial class DataService : IDataService
    {
        /// <summary>Merges register rows into one transaction with split lines.</summary>
        public bool TryCombineRegisterTransactions(
            IReadOnlyCollection<int> ids,
            int anchorId,
            out string? errorKey)
        {
            // Returning false here with a null key covers the case of no open document, which gets
            // no error message.
            errorKey = null;
            lock (_dataLock)
            {
                if (_financeData is null)
                {
                    return false;
                }

                // Fails with a key when fewer than two distinct existing IDs remain, or when any
                // selected row is in another account, is a transfer, is an investment, or belongs
                // to a lot.
                if (!TryCollectCombineTransactions(ids, out List<Transaction> selected, out errorKey))
                {
                    return false;
                }

                // The anchor wins if it is among the selected rows; otherwise the earliest date
                // wins, with ties going to the lowest ID. Example: selected IDs 7 (Mar 2), 3 (Mar
                // 5) and 9 (Mar 2) with anchor 5 give survivor 7.
                Transaction survivor = selected.FirstOrDefault(transaction =>
                        transaction.ID == anchorId) ?? selected.OrderBy(
                        transaction => transaction.Date).ThenBy(transaction => transaction.ID).First();

                // Taken from the survivor so that each line's payee can be compared with it when
                // the line purposes are built.
                string? parentPayeeName = FormatPayeeName(survivor.PayeeID);
                // Passed by ref through every transaction so that each new split line gets a
                // distinct consecutive ID starting from this value.
                int nextSplitId = NextSplitId();
                List<Split> combinedLines = new();

                // The survivor's own lines come first, then the other rows by date and ID; this
                // fixes the order of the split lines.
                foreach (Transaction transaction in OrderForCombine(selected, survivor))
                {
                    foreach (Split line in LinesForCombine(transaction, parentPayeeName, ref nextSplitId))
                    {
                        // Renumbers Index to the line's position in the combined list (0, 1, 2,
                        // ...), whatever the source splits' indexes were.
                        line.Index = combinedLines.Count;
                        combinedLines.Add(line);
                    }
                }

                // Guards an empty line list with the same needTwo key that the selection check
                // uses.
                if (combinedLines.Count == 0)
                {
                    errorKey = "transactions/combine/needTwo";
                    return false;
                }

                // Rejects a mix of positive and negative lines, such as -20.00 with +5.00;
                // zero-amount lines are ignored by the check.
                if (!AmountsShareSign(combinedLines, out errorKey))
                {
                    return false;
                }

                // Sums the line amounts in decimal, so no binary rounding builds up before the
                // final rounding.
                decimal total = 0;
                foreach (Split line in combinedLines)
                {
                    total += line.Amount;
                }

                // All validation has passed at this point, and mutation starts here.
                // Away-from-zero rounding maps 10.005 to 10.01 and -10.005 to -10.01.
                survivor.Amount = Math.Round(total, 2, MidpointRounding.AwayFromZero);
                // The survivor itself now carries no category, link or transfer; the categories
                // live on its split lines instead.
                survivor.CategoryID = 0;
                survivor.Splits = combinedLines;
                survivor.LinkedAccountID = null;
                survivor.TransferTransactionID = null;

                // Every selected ID except the survivor's is deleted.
                HashSet<int> remove = new();
                foreach (Transaction transaction in selected)
                {
                    if (transaction.ID != survivor.ID)
                    {
                        remove.Add(transaction.ID);
                    }
                }

                // Removes the rows from both the list and the lookup dictionary, so the two stay
                // consistent.
                _financeData.EnsureLists();
                _financeData.Transactions.RemoveAll(transaction => remove.Contains(transaction.ID));
                foreach (int id in remove)
                {
                    _ = TransactionsDictionary.Remove(id);
                }

                // Clears a pending register edit that points at the rewritten survivor or at a
                // deleted row, so a later edit call cannot act on a changed or vanished
                // transaction.
                if (_registerEditTransactionId.HasValue &&
                    (_registerEditTransactionId.Value == survivor.ID || remove.Contains(_registerEditTransactionId
                        .Value)))
                {
                    _registerEditTransactionId = null;
                }

                // Runs while the lock is still held, so balances are recalculated before anyone is
                // notified.
                RecalculateAccounts();
            }

            NotifyModified();

            // Logs the requested ID count, which can include duplicates or unknown IDs, not the
            // number of rows merged.
            _logger.LogInformation(
                "Combined {Count} register transactions into a split",
                ids?.Count ?? 0);

            return true;
        }

        private bool TryCollectCombineTransactions(
            IReadOnlyCollection<int> ids,
            out List<Transaction> selected,
            out string? errorKey)
        {
            // The outputs are assigned first, so every return path leaves them defined.
            selected = new List<Transaction>();
            errorKey = null;

            if (ids is null || ids.Count == 0)
            {
                errorKey = "transactions/combine/needTwo";
                return false;
            }

            // Non-positive, repeated and unknown IDs are skipped silently. Example: {4, 4, 0, -2,
            // 9} selects 4 and 9 if both exist.
            HashSet<int> seen = new();
            foreach (int id in ids)
            {
                if (id <= 0 || !seen.Add(id))
                {
                    continue;
                }

                if (TransactionsDictionary.TryGetValue(id, out Transaction? transaction))
                {
                    selected.Add(transaction);
                }
            }

            // The count is checked after filtering, so {5, 5} fails with needTwo.
            if (selected.Count < 2)
            {
                errorKey = "transactions/combine/needTwo";
                return false;
            }

            // The first selected row's account is the reference that every other row must match.
            int accountId = selected[0].AccountID;
            // The set of lot-linked IDs is built once, before the loop, instead of once per row.
            HashSet<int> lotTransactionIds = LotTransactionIds();

            foreach (Transaction transaction in selected)
            {
                if (transaction.AccountID != accountId)
                {
                    errorKey = "transactions/combine/sameAccount";
                    return false;
                }

                // Besides `IsTransfer`, a nonzero TransferTransactionID that points at another row
                // also counts as a transfer.
                if (IsTransfer(transaction) ||
                    (transaction.TransferTransactionID is not null and not 0 &&
                     transaction.TransferTransactionID != transaction.ID))
                {
                    errorKey = "transactions/combine/transfer";
                    return false;
                }

                // A nonzero SecurityID or any Investment data marks the row as an investment.
                if (transaction.SecurityID is not null and not 0 || transaction.Investment is not null)
                {
                    errorKey = "transactions/combine/investment";
                    return false;
                }

                if (lotTransactionIds.Contains(transaction.ID))
                {
                    errorKey = "transactions/combine/lot";
                    return false;
                }
            }

            return true;
        }

        private HashSet<int> LotTransactionIds()
        {
            HashSet<int> ids = new();
            // The null-forgiving operator relies on the caller having already checked
            // `_financeData` under the lock.
            _financeData!.EnsureLists();
            foreach (Lot lot in _financeData.Lots)
            {
                // Null and zero lot references are skipped, so they never add a spurious ID.
                if (lot.BuyTransactionID is not null and not 0)
                {
                    ids.Add(lot.BuyTransactionID.Value);
                }

                if (lot.SellTransactionID is not null and not 0)
                {
                    ids.Add(lot.SellTransactionID.Value);
                }
            }

            return ids;
        }

        private static List<Transaction> OrderForCombine(List<Transaction> selected, Transaction survivor)
        {
            // The survivor is placed first, and the rest follow by date, then ID, matching the
            // tie-break used to pick a survivor.
            List<Transaction> ordered = new() { survivor };
            ordered.AddRange(selected.Where(transaction => transaction.ID != survivor.ID)
                .OrderBy(transaction => transaction.Date).ThenBy(transaction => transaction.ID));
            return ordered;
        }

        private List<Split> LinesForCombine(Transaction transaction, string? parentPayeeName, ref int nextSplitId)
        {
            List<Split> lines = new();
            // A split row contributes one line per split, ordered by Index then ID; an unsplit row
            // contributes a single line built from its own category, payee, amount and purpose.
            if (transaction.Splits is { Count: > 0 })
            {
                foreach (Split split in transaction.Splits.OrderBy(item =>
                             item.Index).ThenBy(item => item.ID))
                {
                    lines.Add(MakeCombineLine(
                        split.CategoryID,
                        split.PayeeID,
                        split.Amount,
                        split.Purpose,
                        parentPayeeName,
                        ref nextSplitId));
                }
            }
            else
            {
                lines.Add(MakeCombineLine(
                    transaction.CategoryID,
                    transaction.PayeeID,
                    transaction.Amount,
                    transaction.Purpose,
                    parentPayeeName,
                    ref nextSplitId));
            }

            return lines;
        }

        private Split MakeCombineLine(
            int categoryId,
            int? payeeId,
            decimal amount,
            string? purpose,
            string? parentPayeeName,
            ref int nextSplitId)
        {
            // A payee ID of 0 is treated as no payee.
            int? effectivePayeeId = payeeId is not null and not 0 ? payeeId : null;
            return new Split
            {
                ID = nextSplitId++,
                CategoryID = categoryId,
                PayeeID = effectivePayeeId,
                Amount = amount,
                Purpose = CombineLinePurpose(effectivePayeeId, purpose, parentPayeeName)
            };
        }

        private string? CombineLinePurpose(int? payeeId, string? purpose, string? parentPayeeName)
        {
            // A blank purpose becomes null and any other purpose is trimmed.
            string? text = string.IsNullOrWhiteSpace(purpose) ? null : purpose.Trim();
            string? sub = FormatPayeeName(payeeId);
            // When the line has no payee name, the purpose is used as it is.
            if (string.IsNullOrWhiteSpace(sub))
            {
                return text;
            }

            sub = sub.Trim();
            string? parent = string.IsNullOrWhiteSpace(parentPayeeName) ? null : parentPayeeName.Trim();
            // A payee that matches the parent payee, ignoring case, is not repeated in the
            // purpose.
            if (string.Equals(sub, parent, StringComparison.CurrentCultureIgnoreCase))
            {
                return text;
            }

            if (text is null)
            {
                return sub;
            }

            // Prefixes the payee unless it is already there. Example: parent "Market", payee
            // "Bakery", purpose " bread " gives "Bakery: bread"; purpose "bakery: rolls" stays as
            // it is; an empty purpose gives "Bakery".
            return text.Equals(sub, StringComparison.CurrentCultureIgnoreCase) ||
                   text.StartsWith(sub + ": ", StringComparison.CurrentCultureIgnoreCase)
                ? text
                : sub + ": " + text;
        }

        private static bool AmountsShareSign(List<Split> lines, out string? errorKey)
        {
            errorKey = null;
            // Zero means no sign has been seen yet; the first nonzero amount sets the sign that
            // all later ones must match.
            int expectedSign = 0;
            foreach (Split line in lines)
            {
                int sign = Math.Sign(line.Amount);
                if (sign == 0)
                {
                    continue;
                }

                if (expectedSign == 0)
                {
                    expectedSign = sign;
                }
                else if (expectedSign != sign)
                {
                    errorKey = "transactions/combine/mixedSigns";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Guards every dictionary, `_financeData` and the edit and dirty state that the register
        /// methods read or write.
        /// </summary>
        private readonly object _dataLock = new();

        public DataService(
            ILogger<DataService> logger,
            IExceptionHandlerService exceptionHandlerService,
            IUserSettingsService userSettingsService,
            IFinanceStore financeStore,
            IMoney97Importer money97Importer,
            IMultiLanguageService multiLanguageService)
        {
            _logger = logger;
            _exceptionHandlerService = exceptionHandlerService;
            _userSettingsService = userSettingsService;
            _financeStore = financeStore;
            _money97Importer = money97Importer;
            _multiLanguageService = multiLanguageService;
            // The dictionaries are created before `OpenLastDocument` runs, so they exist even when
            // opening throws.
            AccountsDictionary = new();
            TransactionsDictionary = new();
            RecurringTransactionsDictionary = new();
            CategoriesDictionary = new();
            PayeesDictionary = new();
            CurrenciesDictionary = new();

            // Failures while opening are passed to the exception handler, so construction does not
            // throw because of them.
            try
            {
                OpenLastDocument();
            }
            catch (Exception exception)
            {
                _exceptionHandlerService.HandleException(exception, _logger);
            }
        }

        /// <summary>
        /// Having a document means the store has a non-empty path.
        /// </summary>
        public bool HasDocument => !string.IsNullOrEmpty(_financeStore.Path);

        public string? CurrentPath => _financeStore.Path;

        /// <summary>Encrypted on disk — loaded with a password.</summary>
        public bool CurrentDocumentIsEncrypted => FinanceStore.NormalizePassword(_documentPassword) is not null;

        /// <summary>
        /// Dirty state counts only while a document is open.
        /// </summary>
        public bool HasUnsavedChanges => HasDocument && _isDirty;

        /// <summary>True when the open document was modified after it was loaded.</summary>
        public bool SessionChanged => HasDocument && _wasDirty;

        /// <summary>
        /// Resets only the session flag; the unsaved-changes state is left as it is.
        /// </summary>
        public void ClearSessionChanged() => _wasDirty = false;

        /// <summary>True when another Localmoney process holds this file.</summary>
        public bool IsOpenElsewhere(string? path) =>
            !string.IsNullOrWhiteSpace(path) && DocumentInstance.IsHeldElsewhere(path);

        /// <summary>True when the file at <paramref name="path"/> is encrypted.</summary>
        public bool IsEncrypted(string? path) => _financeStore.IsEncrypted(path);

        public IReadOnlyList<string> RecentDocumentPaths
        {
            get
            {
                // Missing files are pruned from the recent list on every read, before it is
                // returned.
                PruneMissingRecents();
                return _userSettingsService.UserSettings.RecentDocumentPaths.AsReadOnly();
            }
        }

        public List<Transaction> GetFilteredAndSortedTransactions(
            int accountID,
            TransactionsSort sort,
            RegisterFilter filter,
            int skip,
            int take,
            out int total)
        {
            lock (_dataLock)
            {
                // With no page requested, only the total is computed by a counting pass, which
                // avoids sorting and building the full list.
                if (take <= 0)
                {
                    total = CountFilteredUnlocked(accountID, filter);
                    return new List<Transaction>();
                }

                // Builds the full filtered and sorted list, then pages it. Example: 60 matches
                // with skip 50 and take 25 returns 10 rows and a total of 60.
                List<Transaction> all = GetFilteredAndSortedTransactions(accountID, sort, filter);
                total = all.Count;
                return all.Skip(skip).Take(take).ToList();
            }
        }

/// <summary>Count register rows without sorting or materialising an unpaged list.</summary>
        private int CountFilteredUnlocked(int accountID, RegisterFilter filter)
        {
            // Uses the same account and filter test as the paged path, so the totals agree; the
            // caller already holds the lock.
            int count = 0;
            foreach (Transaction transaction in TransactionsDictionary.Values)
            {
                if (transaction.AccountID != accountID || !MatchesRegisterFilter(transaction, filter))
                {
                    continue;
                }

                count++;
            }

            return count;
        }

        public int GetTransactionCount(int accountID)
        {
            lock (_dataLock)
            {
                // Counts every row in the account and ignores any filter.
                int count = 0;
                foreach (Transaction transaction in TransactionsDictionary.Values)
                {
                    if (transaction.AccountID != accountID)
                    {
                        continue;
                    }

                    count++;
                }

                return count;
            }
        }

        public int GetRegisterIndex(
            int accountID,
            TransactionsSort sort,
            RegisterFilter filter,
            int transactionID,
            out int total)
        {
            lock (_dataLock)
            {
                List<Transaction> all = GetFilteredAndSortedTransactions(accountID, sort, filter);
                total = all.Count;
                // Returns -1 when the transaction is not in the filtered list, while total still
                // reports the list size.
                return all.FindIndex(transaction => transaction.ID == transactionID);
            }
        }

        public bool IsLatestInAccount(int transactionID)
        {
            lock (_dataLock)
            {
                // An unknown ID is never reported as latest.
                if (!TransactionsDictionary.TryGetValue(transactionID, out Transaction transaction))
                {
                    return false;
                }

                foreach (Transaction other in TransactionsDictionary.Values)
                {
                    if (other.AccountID != transaction.AccountID || other.ID == transaction.ID)
                    {
                        continue;
                    }

                    // Uses the same ordering as the rest of the register: a later date, or the
                    // same date with a higher ID, comes later.
                    if (other.Date > transaction.Date || (
                            other.Date == transaction.Date && other.ID > transaction.ID))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

/// <summary>Balance per account at the end of <paramref name="day"/> (register truth).</summary>
        public IReadOnlyDictionary<int, decimal> GetBalancesAsOf(DateTime day)
        {
            lock (_dataLock)
            {
                // Keeps, per account, the latest transaction on or before the day; its stored
                // Balance is taken as the balance at that point.
                Dictionary<int, Transaction> lastOnDay = new();
                DateTime throughDay = day.Date;
                foreach (Transaction transaction in TransactionsDictionary.Values)
                {
                    // Comparing `Date.Date` with the truncated day includes every time on that
                    // day. Rows in accounts that are not in AccountsDictionary are ignored.
                    if (transaction.Date.Date > throughDay || !AccountsDictionary.ContainsKey(transaction.AccountID))
                    {
                        continue;
                    }

                    // Ties on the same timestamp go to the higher ID, the same rule
                    // `IsLatestInAccount` uses.
                    if (!lastOnDay.TryGetValue(transaction.AccountID, out Transaction existing) ||
                        transaction.Date > existing.Date ||
                        (transaction.Date == existing.Date && transaction.ID > existing.ID))
                    {
                        lastOnDay[transaction.AccountID] = transaction;
                    }
                }

                Dictionary<int, decimal> result = new();
                foreach (Account account in AccountsDictionary.Values)
                {
                    // An account with no transaction up to the day reports its InitialAmount.
                    // Example: opening 100 with its first row on the next day gives 100.
                    result[account.ID] = lastOnDay.TryGetValue(account.ID, out Transaction last)
                        ? last.Balance
                        : account.InitialAmount;
                }

                return result;
            }
        }

        public string? GetCurrencyCode(int? currencyID)
        {
            lock (_dataLock)
            {
                // A null or zero ID, or an unknown currency, gives null.
                if (currencyID is null or 0 || !CurrenciesDictionary.TryGetValue(
                        currencyID.Value,
                        out Currency? currency))
                {
                    return null;
                }

                // Prefers the ISO code and falls back to the name when the code is empty.
                return NullIfEmpty(currency.IsoCode) ?? NullIfEmpty(currency.Name);
            }
        }

        public Transaction? GetTransaction(int id)
        {
            lock (_dataLock)
            {
                TransactionsDictionary.TryGetValue(id, out Transaction? transaction);
                return transaction;
            }
        }

        public DocumentSettings DocumentSettings
        {
            get
            {
                // The settings are read under the lock, like every other data access.
                lock (_dataLock)
                {
                    return GetSettingsUnlocked();
                }
            }
        }

        /// <summary>Applies settings editor changes (currencies + accounts file behaviour).</summary>
        public bool TrySaveDocumentSettings(
            IReadOnlyList<CurrencyEdit> currencies,
            bool recipientRequired,
            bool mainCategoryRequired,
            bool backupOnExit,
            bool backupKeepOldVersions,
            string? backupPath,
            out string? errorKey,
            out int? invalidCurrencyIndex)
        {
            // The outputs are cleared before any early return.
            errorKey = null;
            invalidCurrencyIndex = null;

            lock (_dataLock)
            {
                if (_financeData is null)
                {
                    return false;
                }

                // Currencies are validated and the backup path is normalized before anything is
                // applied, so an invalid path leaves the currencies unchanged;
                // invalidCurrencyIndex marks the failing row.
                if (!TryPrepareCurrenciesUnlocked(currencies, out List<PreparedCurrency>? prepared, out errorKey,
                        out invalidCurrencyIndex))
                {
                    return false;
                }

                if (!TryNormalizeBackupPathUnlocked(backupPath, out string? normalizedBackupPath, out errorKey))
                {
                    return false;
                }

                // Applies the prepared currencies and then writes the flags straight into the
                // settings object that GetSettingsUnlocked returns.
                ApplyCurrenciesUnlocked(prepared);

                DocumentSettings settings = GetSettingsUnlocked();
                settings.RecipientRequired = recipientRequired;
                settings.MainCategoryRequired = mainCategoryRequired;
                settings.BackupOnExit = backupOnExit;
                settings.BackupKeepOldVersions = backupKeepOldVersions;
                settings.BackupPath = normalizedBackupPath;
            }

            NotifyModified();

            _logger.LogInformation("Updated accounts file settings");

            return true;
        }

        /// <summary>Settings that are on disk, not merely edited in memory but never saved.</summary>
        public DocumentSettings GetCommittedSettings()
        {
            lock (_dataLock)
            {
                if (_financeData is null)
                {
                    // Defaults are returned when no document is open.
                    return new DocumentSettings();
                }

                // No unsaved change means the in-memory settings are already what is on disk.
                if (!_isDirty)
                {
                    return CopySettings(GetSettingsUnlocked());
                }

                // With unsaved changes, the file is reloaded with the current password so that
                // in-memory edits do not leak into the result; a load failure propagates out of
                // this method.
                FinanceData committed = _financeStore.Load(_documentPassword);
                // A loaded document without settings yields defaults, and both paths return a
                // copy.
                return CopySettings(committed.Settings ?? new DocumentSettings());
            }
        }

        /// <summary>Updates the backup settings - backup on exit, old versions and the backup path.
        /// With unsaved changes only the copy on disk is rewritten with the new settings, so those
        /// changes stay unsaved; with none outstanding the settings are changed in memory and saved.</summary>
        public bool TryCommitBackupSettings(
            bool backupOnExit,
            bool keepOldVersions,
            string? backupPath,
            bool updatePath,
            out string? errorKey)
        {
            errorKey = null;

            // `committed` records that memory was changed on a clean document, so that `Save()`
            // runs once the lock is released.
            string? normalizedBackupPath = null;
            bool committed = false;

            lock (_dataLock)
            {
                if (_financeData is null)
                {
                    // With no document open, the call fails with the backupFailed key.
                    errorKey = "documents/backupFailed";
                    return false;
                }

                // When updatePath is false, the backup path is neither validated nor changed.
                if (updatePath && !TryNormalizeBackupPathUnlocked(backupPath, out normalizedBackupPath, out errorKey))
                {
                    return false;
                }

                if (_isDirty)
                {
                    // The disk copy is loaded, changed and saved again, then the same values are
                    // mirrored into memory, so the file and memory agree on the backup settings
                    // while other edits stay unsaved.
                    FinanceData data = _financeStore.Load(_documentPassword);
                    data.EnsureLists();
                    data.Settings ??= new DocumentSettings();
                    data.Settings.BackupOnExit = backupOnExit;
                    data.Settings.BackupKeepOldVersions = keepOldVersions;
                    if (updatePath)
                    {
                        data.Settings.BackupPath = normalizedBackupPath;
                    }

                    _financeStore.Save(data, _documentPassword);

                    DocumentSettings settings = GetSettingsUnlocked();
                    settings.BackupOnExit = backupOnExit;
                    settings.BackupKeepOldVersions = keepOldVersions;
                    if (updatePath)
                    {
                        settings.BackupPath = normalizedBackupPath;
                    }
                }
                else
                {
                    // The document is clean here, so the settings are changed in memory only and
                    // saved after the lock is released.
                    DocumentSettings settings = GetSettingsUnlocked();
                    settings.BackupOnExit = backupOnExit;
                    settings.BackupKeepOldVersions = keepOldVersions;
                    if (updatePath)
                    {
                        settings.BackupPath = normalizedBackupPath;
                    }

                    committed = true;
                }
            }

            if (committed)
            {
                // `Save()` is called outside the lock, and only on the clean path.
                Save();
            }

            _logger.LogInformation("Updated accounts file backup settings");

            return true;
        }

        /// <summary>Register cell edit of an existing transaction.</summary>
        public bool TryUpdateRegisterTransaction(
            int id,
            RegisterTransactionEdit edit,
            out string? errorKey,
            out string? field,
            out string? confirmField)
        {
            errorKey = null;
            field = null;
            confirmField = null;

            // A null edit is replaced with an empty one so that validation can run on it.
            edit ??= new RegisterTransactionEdit();

            lock (_dataLock)
            {
                // Only the row currently opened for editing can be updated; if the ID does not
                // match, the call fails with no error key.
                if (!_registerEditTransactionId.HasValue || _registerEditTransactionId.Value != id)
                {
                    return false;
                }

                // IDs 0 and -1 stand for the new-row slot and are handled by
                // `TryCreateRegisterTransaction`.
                if (id == 0 || id == -1 || !TransactionsDictionary.TryGetValue(
                        id,
                        out Transaction? transaction))
                {
                    return false;
                }

                // The entry is validated against the row's own account first;
                // `ApplyRegisterFields` can still fail, and it may set confirmField.
                if (!TryValidateRegisterEntryUnlocked(edit, transaction.AccountID, out errorKey, out field))
                {
                    return false;
                }

                if (!ApplyRegisterFields(
                        transaction,
                        edit,
                        out confirmField,
                        out errorKey,
                        out field))
                {
                    return false;
                }

                RecalculateAccounts();
                // The edit marker is cleared only on success, so after a failure the same row can
                // be corrected and submitted again.
                _registerEditTransactionId = null;
            }

            NotifyModified();
            return true;
        }

        public bool TryUpdateRegisterSplits(
            int id,
            IReadOnlyList<RegisterSplitEdit> splits,
            out string? errorKey,
            out string? field)
        {
            errorKey = null;
            field = null;

            lock (_dataLock)
            {
                // Unlike cell edits, this does not require the row to be the one being edited in
                // the register.
                if (_financeData is null || id <= 0 ||
                    !TransactionsDictionary.TryGetValue(id, out Transaction? transaction))
                {
                    return false;
                }

                if (!IsSplit(transaction))
                {
                    errorKey = "transactions/splits/notSplit";
                    return false;
                }

                // The transaction's own amount is kept and the category kind is forced to Split,
                // so only the split lines change.
                RegisterTransactionEdit edit = new()
                {
                    Amount = transaction.Amount,
                    AmountSpecified = true,
                    AmountValid = true,
                    CategoryKind = RegisterCategoryKind.Split,
                    Splits = splits
                };

                if (!TryPrepareCategoryKindUnlocked(
                        transaction,
                        edit,
                        out PreparedCategoryKind prepared,
                        out errorKey,
                        out field))
                {
                    return false;
                }

                // Commit runs only after prepare has succeeded.
                CommitCategoryKindUnlocked(transaction, prepared);
            }

            NotifyModified();

            _logger.LogInformation("Updated splits for register transaction {Id}", id);

            return true;
        }

        public bool TryCreateRegisterTransaction(
            RegisterTransactionEdit edit,
            out Transaction? created,
            out string? errorKey,
            out string? field,
            out string? confirmField)
        {
            created = null;
            errorKey = null;
            field = null;
            confirmField = null;

            edit ??= new RegisterTransactionEdit();

            lock (_dataLock)
            {
                // Only the new-row slot (0 or -1) may create a transaction.
                if (!_registerEditTransactionId.HasValue ||
                    (_registerEditTransactionId.Value != 0 && _registerEditTransactionId.Value != -1) ||
                    _financeData is null)
                {
                    return false;
                }

                // The new row goes into the current account from user settings, which must exist.
                int accountId = _userSettingsService.UserSettings.CurrentAccountID;
                if (!AccountsDictionary.ContainsKey(accountId))
                {
                    return false;
                }

                if (!TryValidateRegisterEntryUnlocked(edit, accountId, out errorKey, out field))
                {
                    return false;
                }

                // An ID is assigned before the fields are applied; if applying fails, the
                // transaction is never added.
                Transaction transaction = new() { ID = NextTransactionId(), AccountID = accountId };
                if (!ApplyRegisterFields(
                        transaction,
                        edit,
                        out confirmField,
                        out errorKey,
                        out field))
                {
                    return false;
                }

                _financeData.EnsureLists();
                // The row is added to both the list and the dictionary so they stay in sync.
                _financeData.Transactions.Add(transaction);
                TransactionsDictionary[transaction.ID] = transaction;
                RecalculateAccounts();
                _registerEditTransactionId = null;
                created = transaction;
            }

            NotifyModified();

            _logger.LogInformation("Created register transaction");

            return true;
        }

        public int DeleteRegisterTransactions(IReadOnlyCollection<int> ids)
        {
            int deleted;
            lock (_dataLock)
            {
                deleted = DeleteRegisterTransactionsUnlocked(ids);
                // Balances are recalculated only when something was actually deleted.
                if (deleted > 0)
                {
                    RecalculateAccounts();
                }
            }

            // When nothing was deleted, the method returns before notifying or logging.
            if (deleted == 0)
            {
                return 0;
            }

            NotifyModified();

            _logger.LogInformation("Deleted {Count} register transactions", deleted);

            return deleted;
        }
    }
}
