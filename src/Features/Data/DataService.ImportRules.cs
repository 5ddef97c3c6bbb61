/*
 * This code imports bank transactions for one account and manages the import rules used to fill
 * missing recipient, category or transfer fields on imported rows. A bank import first checks
 * every commit and sorts it into an update, when its bank reference already belongs to a
 * transaction of the account, or an addition. Only after that does it write the updates and then
 * the additions. The rule methods add, change, delete, reorder and bulk-replace rules, always
 * ordering them by SortOrder and then by ID. ApplyImportRules runs the rules repeatedly against
 * one row's fields. All shared data is read and changed under _dataLock, the helpers ending in
 * Unlocked are only called here from inside that lock, and NotifyModified runs after the lock is
 * released.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Data.Import;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Data
{
    public partial class DataService : IDataService
    {
        /// <summary>
        /// Returns a result holding counts of added, updated, invalid and duplicate rows. When a
        /// row fails, the result instead carries that row's error key, field and RowIndex. A
        /// validation failure in the first loop stops the import before any transaction is written.
        /// </summary>
        public BankImportResult ImportBankTransactions(int accountID, IReadOnlyList<BankImportCommit> commits)
        {
            // A null or empty list returns a result with every counter at zero, without taking the
            // lock.
            var result = new BankImportResult();
            if (commits == null || commits.Count == 0)
            {
                return result;
            }

            lock (_dataLock)
            {
                // When no data is loaded or the account ID is unknown, the result is returned
                // untouched; nothing is counted as skipped.
                if (_financeData == null || !AccountsDictionary.ContainsKey(accountID))
                {
                    return result;
                }

                // This reference-to-ID map is built once per import, so transactions added later
                // in this call are not in it; matching ignores case.
                var refToId = CollectBankReferenceIdsUnlocked(accountID);
                // Tracks references already met in this batch, ignoring case, so for "AB1" and
                // "ab1" only the first row is processed and the second counts as a duplicate.
                var seenRefs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var toAdd = new List<BankImportCommit>();
                var toUpdate = new List<(BankImportCommit Commit, Transaction Transaction)>();

                foreach (var commit in commits)
                {
                    // A missing edit, an empty bank reference or an unset date counts as skipped
                    // and invalid rather than as an error that stops the import.
                    if (commit?.Edit == null || string.IsNullOrEmpty(commit.BankReference) || commit.Edit.Date == default)
                    {
                        result.SkippedInvalid++;
                        continue;
                    }

                    if (!seenRefs.Add(commit.BankReference))
                    {
                        result.SkippedDuplicate++;
                        continue;
                    }

                    // Returning here leaves every earlier valid commit unwritten, because the
                    // lists collected so far are only applied after this loop finishes.
                    if (!TryValidateRegisterEntryUnlocked(commit.Edit, accountID, out var errorKey, out var errorField))
                    {
                        result.ErrorKey = errorKey;
                        result.ErrorField = errorField;
                        result.ErrorRowIndex = commit.RowIndex;
                        return result;
                    }

                    // If the map's ID has no entry in TransactionsDictionary, existing stays null
                    // and the commit is treated as a new transaction.
                    Transaction existing = null;
                    if (refToId.TryGetValue(commit.BankReference, out var existingId))
                    {
                        TransactionsDictionary.TryGetValue(existingId, out existing);
                    }

                    // For a new row, a temporary transaction carrying only the account ID serves
                    // as the target of the category check; the real transaction is created in the
                    // additions loop below.
                    var prepared = existing ?? new Transaction { AccountID = accountID };
                    if (!TryPrepareCategoryKindUnlocked(prepared, commit.Edit, out _, out errorKey, out errorField))
                    {
                        result.ErrorKey = errorKey;
                        result.ErrorField = errorField;
                        result.ErrorRowIndex = commit.RowIndex;
                        return result;
                    }

                    if (existing != null)
                    {
                        toUpdate.Add((commit, existing));
                    }
                    else
                    {
                        toAdd.Add(commit);
                    }
                }

                // Makes sure the transaction list exists before new items are added to it.
                _financeData.EnsureLists();

                // Updates are written before additions, reusing the transactions found in the
                // first loop. A failure here reports the same error fields as the first loop.
                foreach (var item in toUpdate)
                {
                    if (!ApplyRegisterFields(item.Transaction, item.Commit.Edit, out _, out var errorKey, out var errorField))
                    {
                        result.ErrorKey = errorKey;
                        result.ErrorField = errorField;
                        result.ErrorRowIndex = item.Commit.RowIndex;
                        return result;
                    }
                    result.Updated++;
                }

                foreach (var commit in toAdd)
                {
                    // The new transaction stores the commit's bank reference, so a later import of
                    // the same reference finds it through CollectBankReferenceIdsUnlocked and
                    // updates it instead of adding it again.
                    var item = new Transaction
                    {
                        ID = NextTransactionId(),
                        AccountID = accountID,
                        BankReference = commit.BankReference
                    };

                    if (!ApplyRegisterFields(item, commit.Edit, out _, out var errorKey, out var errorField))
                    {
                        result.ErrorKey = errorKey;
                        result.ErrorField = errorField;
                        result.ErrorRowIndex = commit.RowIndex;
                        return result;
                    }

                    // The transaction goes into both the list and the ID dictionary so lookups by
                    // ID and the list stay in step.
                    _financeData.Transactions.Add(item);
                    TransactionsDictionary[item.ID] = item;
                    result.Added++;
                }

                // Account recalculation runs inside the lock and only when at least one row was
                // written.
                if (result.Added > 0 || result.Updated > 0)
                {
                    RecalculateAccounts();
                }
            }

            // Listeners are told of the change after the lock is released, and only if something
            // was added or updated.
            if (result.Added > 0 || result.Updated > 0)
            {
                NotifyModified();
            }

            return result;
        }

        /// <summary>
        /// Maps each non-empty bank reference on the given account's transactions to the
        /// transaction ID, ignoring case. When two transactions share a reference, TryAdd keeps
        /// whichever one the dictionary enumerates first. Returns an empty map when no data is
        /// loaded.
        /// </summary>
        private Dictionary<string, int> CollectBankReferenceIdsUnlocked(int accountID)
        {
            var map = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (_financeData == null)
            {
                return map;
            }

            foreach (var item in TransactionsDictionary.Values)
            {
                if (item.AccountID != accountID || string.IsNullOrEmpty(item.BankReference))
                {
                    continue;
                }

                map.TryAdd(item.BankReference, item.ID);
            }

            return map;
        }

        #region Import rules

        /// <summary>
        /// Returns a new list sorted by SortOrder, with equal SortOrder values ordered by ID, or an
        /// empty array when no rules exist.
        /// </summary>
        public IReadOnlyList<ImportRule> GetImportRules()
        {
            lock (_dataLock)
            {
                if (_financeData?.ImportRules == null)
                {
                    return Array.Empty<ImportRule>();
                }

                return _financeData.ImportRules
                    .OrderBy(rule => rule.SortOrder)
                    .ThenBy(rule => rule.ID)
                    .ToList();
            }
        }

        public ImportRule GetImportRule(int id)
        {
            lock (_dataLock)
            {
                return FindImportRuleUnlocked(id);
            }
        }

        /// <summary>
        /// Creates a rule when edit.ID is zero or negative and otherwise changes the rule with that
        /// ID. A null edit is treated as an empty one. A false result with a null errorKey means no
        /// data is loaded or the ID was not found.
        /// </summary>
        public bool TrySaveImportRule(ImportRuleEdit edit, out ImportRule saved, out string errorKey, out string field)
        {
            saved = null;
            errorKey = null;
            field = null;
            edit ??= new ImportRuleEdit();

            lock (_dataLock)
            {
                if (_financeData == null)
                {
                    return false;
                }

                _financeData.EnsureLists();

                // Every name in the edit is resolved and checked before any rule is touched, so a
                // failed save leaves the stored rules unchanged.
                if (!TryResolveImportRuleEditUnlocked(edit, out var resolved, out errorKey, out field))
                {
                    return false;
                }

                var isNew = edit.ID <= 0;
                ImportRule target;
                if (isNew)
                {
                    // A new rule gets its ID and SortOrder from the Next...Unlocked helpers and is
                    // only added to the list after its fields are set.
                    target = new ImportRule
                    {
                        ID = NextImportRuleIdUnlocked(),
                        SortOrder = NextImportRuleSortOrderUnlocked()
                    };
                }
                else
                {
                    target = FindImportRuleUnlocked(edit.ID);
                    if (target == null)
                    {
                        return false;
                    }
                }

                // All fields are copied from the freshly resolved rule, so switching a rule's kind
                // resets the fields the new kind does not use to the values of a new ImportRule.
                target.SourceKind = resolved.SourceKind;
                target.DestinationKind = resolved.DestinationKind;
                target.SearchText = resolved.SearchText;
                target.SourceCategoryID = resolved.SourceCategoryID;
                target.SourcePayeeID = resolved.SourcePayeeID;
                target.DestinationCategoryID = resolved.DestinationCategoryID;
                target.DestinationPayeeID = resolved.DestinationPayeeID;
                target.DestinationAccountID = resolved.DestinationAccountID;

                if (isNew)
                {
                    // Existing rules are changed in place because target is the instance already
                    // held in the list.
                    _financeData.ImportRules.Add(target);
                }

                saved = target;
            }

            NotifyModified();
            _logger.LogInformation(edit.ID <= 0 ? "Created import rule" : "Updated import rule");
            return true;
        }

        /// <summary>
        /// Returns false when no rules exist or the ID is unknown. The remaining rules keep their
        /// SortOrder values, so gaps can appear; the ordering by SortOrder then ID tolerates them.
        /// </summary>
        public bool TryDeleteImportRule(int id)
        {
            lock (_dataLock)
            {
                if (_financeData?.ImportRules == null || FindImportRuleUnlocked(id) == null)
                {
                    return false;
                }

                _financeData.ImportRules.RemoveAll(rule => rule.ID == id);
            }

            NotifyModified();
            _logger.LogInformation("Deleted import rule");
            return true;
        }

        /// <summary>Swap a rule with its neighbor. <paramref name="up"/> moves toward the top of the list (highest priority).</summary>
        public bool TryMoveImportRule(int id, bool up)
        {
            lock (_dataLock)
            {
                if (_financeData?.ImportRules == null)
                {
                    return false;
                }

                // Uses the same ordering as GetImportRules, so the neighbour swapped with is the
                // one shown next to the rule.
                var ordered = _financeData.ImportRules
                    .OrderBy(rule => rule.SortOrder)
                    .ThenBy(rule => rule.ID)
                    .ToList();
                var index = ordered.FindIndex(rule => rule.ID == id);
                // Moving up goes to the previous index, toward SortOrder 1, and moving down goes
                // to the next index.
                var target = up ? index - 1 : index + 1;
                // The index check is needed because an unknown ID gives index -1, and moving it
                // down gives target 0, which would pass the range test alone.
                if (index < 0 || target < 0 || target >= ordered.Count)
                {
                    return false;
                }

                var moved = ordered[index];
                ordered.RemoveAt(index);
                ordered.Insert(target, moved);
                // Every rule is renumbered from 1, which also removes duplicates and gaps; for
                // example, SortOrders 5, 5, 9 become 1, 2, 3 after the move.
                for (var i = 0; i < ordered.Count; i++)
                {
                    ordered[i].SortOrder = i + 1;
                }
            }

            NotifyModified();
            return true;
        }

        /// <summary>
        /// Sets the rule order from a complete list of rule IDs. Returns false for a null list, a
        /// wrong count, repeated IDs or an unknown ID, leaving the order untouched. Returns true
        /// otherwise, but notifies listeners only when the order actually changed.
        /// </summary>
        public bool TryReorderImportRules(IReadOnlyList<int> ids)
        {
            var changed = false;
            lock (_dataLock)
            {
                if (_financeData?.ImportRules == null || ids == null)
                {
                    return false;
                }

                var ordered = _financeData.ImportRules
                    .OrderBy(rule => rule.SortOrder)
                    .ThenBy(rule => rule.ID)
                    .ToList();
                // Equal counts, no repeats and a successful lookup for each ID together ensure ids
                // is an ordering of exactly the existing rules.
                if (ids.Count != ordered.Count || ids.Distinct().Count() != ids.Count)
                {
                    return false;
                }

                var lookup = ordered.ToDictionary(rule => rule.ID);
                var next = new List<ImportRule>(ids.Count);
                foreach (var id in ids)
                {
                    if (!lookup.TryGetValue(id, out var rule))
                    {
                        return false;
                    }

                    next.Add(rule);
                }

                // SortOrder values are rewritten even when the order is unchanged, so 3 and 7
                // become 1 and 2, yet no notification is raised in that case.
                for (var i = 0; i < next.Count; i++)
                {
                    if (ordered[i].ID != next[i].ID)
                    {
                        changed = true;
                    }

                    next[i].SortOrder = i + 1;
                }
            }

            if (changed)
            {
                NotifyModified();
            }

            return true;
        }

        /// <summary>
        /// Replaces all rules with the file rows, processed in order of SortOrder and then FileRow.
        /// The first row that fails resolution returns its error key and FileRow and leaves the
        /// existing rules as they were. A null or empty list removes every rule.
        /// </summary>
        public bool TryReplaceImportRules(IReadOnlyList<ImportRuleTransfer> rows, out string errorKey, out int fileRow)
        {
            errorKey = null;
            fileRow = 0;
            rows ??= Array.Empty<ImportRuleTransfer>();

            lock (_dataLock)
            {
                if (_financeData == null)
                {
                    return false;
                }

                var resolved = new List<ImportRule>(rows.Count);
                foreach (var row in rows.OrderBy(item => item.SortOrder).ThenBy(item => item.FileRow))
                {
                    if (!TryPrepareImportRuleTransferUnlocked(row, out var rule, out var key))
                    {
                        errorKey = key;
                        fileRow = row.FileRow;
                        return false;
                    }

                    resolved.Add(rule);
                }

                // The old rules are cleared only after every row has resolved. IDs and SortOrder
                // are then renumbered from 1 in the sorted order, so IDs from the file are not
                // kept.
                _financeData.EnsureLists();
                _financeData.ImportRules.Clear();
                for (var i = 0; i < resolved.Count; i++)
                {
                    resolved[i].ID = i + 1;
                    resolved[i].SortOrder = i + 1;
                    _financeData.ImportRules.Add(resolved[i]);
                }
            }

            NotifyModified();
            // The count logged is the number of input rows, which equals the number of rules
            // stored on success.
            _logger.LogInformation("Replaced import rules with {Count} imported rules", rows.Count);
            return true;
        }

        /// <summary>Resolve a file transfer row and check its references.</summary>
        private bool TryPrepareImportRuleTransferUnlocked(ImportRuleTransfer row, out ImportRule rule, out string errorKey)
        {
            // The rule starts with only its two kinds set; each branch below fills just the fields
            // its kind uses and leaves the rest unset.
            rule = new ImportRule
            {
                SourceKind = row.SourceKind,
                DestinationKind = row.DestinationKind
            };
            errorKey = null;

            // Purpose and StatementName sources need non-empty search text, which is trimmed
            // before it is stored.
            if (row.SourceKind == ImportRuleSourceKind.Purpose)
            {
                rule.SearchText = NullIfEmpty(row.SearchText)?.Trim();
                if (rule.SearchText == null)
                {
                    errorKey = "importRules/import/searchTextRequired";
                    return false;
                }
            }
            else if (row.SourceKind == ImportRuleSourceKind.StatementName)
            {
                rule.SearchText = NullIfEmpty(row.SearchText)?.Trim();
                if (rule.SearchText == null)
                {
                    errorKey = "importRules/import/statementNameRequired";
                    return false;
                }
            }
            else if (row.SourceKind == ImportRuleSourceKind.Category)
            {
                // A category source must be an existing, non-root category, checked by
                // TryUseImportRuleCategoryIdUnlocked.
                if (!TryUseImportRuleCategoryIdUnlocked(row.SourceCategoryID, out var resolvedCategoryId, out errorKey))
                {
                    return false;
                }

                rule.SourceCategoryID = resolvedCategoryId;
            }
            else if (row.SourceKind == ImportRuleSourceKind.Recipient)
            {
                if (!TryUseImportRulePayeeIdUnlocked(row.SourcePayeeID, out var resolvedPayeeId, out errorKey))
                {
                    return false;
                }

                rule.SourcePayeeID = resolvedPayeeId;
            }
            else
            {
                // Source kinds outside the four handled here are rejected with kindInvalid rather
                // than defaulted.
                errorKey = "importRules/import/kindInvalid";
                return false;
            }

            if (row.DestinationKind == ImportRuleDestinationKind.Category)
            {
                if (!TryUseImportRuleCategoryIdUnlocked(row.DestinationCategoryID, out var resolvedCategoryId, out errorKey))
                {
                    return false;
                }

                rule.DestinationCategoryID = resolvedCategoryId;
            }
            else if (row.DestinationKind == ImportRuleDestinationKind.Recipient)
            {
                if (!TryUseImportRulePayeeIdUnlocked(row.DestinationPayeeID, out var resolvedPayeeId, out errorKey))
                {
                    return false;
                }

                rule.DestinationPayeeID = resolvedPayeeId;
            }
            else if (row.DestinationKind == ImportRuleDestinationKind.Transfer)
            {
                // A transfer destination needs an account ID that exists in AccountsDictionary.
                if (!row.DestinationAccountID.HasValue || !AccountsDictionary.ContainsKey(row.DestinationAccountID.Value))
                {
                    errorKey = "importRules/import/accountUnknown";
                    return false;
                }

                rule.DestinationAccountID = row.DestinationAccountID;
            }
            else
            {
                errorKey = "importRules/import/kindInvalid";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts only a positive ID of a known category that is not a root category; every other
        /// case, null included, gives categoryUnknown.
        /// </summary>
        private bool TryUseImportRuleCategoryIdUnlocked(int? categoryID, out int resolved, out string errorKey)
        {
            resolved = 0;
            errorKey = null;
            if (!categoryID.HasValue || categoryID.Value <= 0 || !CategoriesDictionary.TryGetValue(categoryID.Value, out var category) || IsRootCategory(category))
            {
                errorKey = "importRules/import/categoryUnknown";
                return false;
            }

            resolved = category.ID;
            return true;
        }

        /// <summary>
        /// Accepts only a positive ID of a known payee; otherwise gives recipientUnknown.
        /// </summary>
        private bool TryUseImportRulePayeeIdUnlocked(int? payeeID, out int resolved, out string errorKey)
        {
            resolved = 0;
            errorKey = null;
            if (!payeeID.HasValue || payeeID.Value <= 0 || !PayeesDictionary.ContainsKey(payeeID.Value))
            {
                errorKey = "importRules/import/recipientUnknown";
                return false;
            }

            resolved = payeeID.Value;
            return true;
        }

        /// <summary>Apply rules to fields filled by the value list. Missing destinations only; lower priority number wins.</summary>
        public void ApplyImportRules(ImportRuleFields fields)
        {
            // A null fields object is left alone, and so are rows when no rules exist.
            if (fields == null)
            {
                return;
            }

            lock (_dataLock)
            {
                if (_financeData?.ImportRules == null || _financeData.ImportRules.Count == 0)
                {
                    return;
                }

                // Rules are sorted once per call, so the lowest SortOrder is tried first.
                var ordered = _financeData.ImportRules
                    .OrderBy(item => item.SortOrder)
                    .ThenBy(item => item.ID)
                    .ToList();

                // Each pass applies at most one rule, the first matching rule that fills
                // something, and then starts again from the top, because a newly filled field can
                // let other rules match. For example, rule 1 maps purpose "rent" to a recipient,
                // and rule 2 maps that recipient to a category. The first pass fills the
                // recipient, and the second pass skips rule 1 and applies rule 2.
                while (!ImportRuleDestinationsFilledUnlocked(fields))
                {
                    var applied = false;
                    foreach (var rule in ordered)
                    {
                        if (!ImportRuleSourceMatchesUnlocked(rule, fields))
                        {
                            continue;
                        }

                        if (TryApplyImportRuleUnlocked(rule, fields))
                        {
                            applied = true;
                            break;
                        }
                    }

                    // A pass that fills nothing ends the loop, even when some destinations stay
                    // empty.
                    if (!applied)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>Recipient plus category when the value list offers a category column.</summary>
        private static bool ImportRuleDestinationsFilledUnlocked(ImportRuleFields fields)
        {
            // A recipient name is always required.
            if (string.IsNullOrWhiteSpace(fields.RecipientName))
            {
                return false;
            }

            // When the row has no category column or is a transfer, the recipient alone counts as
            // complete.
            if (!fields.AllowCategory || fields.CategoryKind == RegisterCategoryKind.Transfer)
            {
                return true;
            }

            // Otherwise both the category and the subcategory names must be present.
            return !string.IsNullOrWhiteSpace(fields.CategoryName) && !string.IsNullOrWhiteSpace(fields.SubCategoryName);
        }

        /// <summary>Try to fill any unfilled destination from the rule. Existing fields win.</summary>
        private bool TryApplyImportRuleUnlocked(ImportRule rule, ImportRuleFields fields)
        {
            // Every destination kind other than Recipient and Transfer is handled as a category
            // destination.
            if (rule.DestinationKind == ImportRuleDestinationKind.Recipient)
            {
                return TryFillImportRuleRecipientUnlocked(rule, fields);
            }

            if (rule.DestinationKind == ImportRuleDestinationKind.Transfer)
            {
                return TryFillImportRuleTransferUnlocked(rule, fields);
            }

            return TryFillImportRuleCategoryUnlocked(rule, fields);
        }

        /// <summary>Get import rule fields from an edit and check them.</summary>
        private bool TryResolveImportRuleEditUnlocked(ImportRuleEdit edit, out ImportRule resolved, out string errorKey, out string field)
        {
            // Unlike the file-row path, an unhandled source kind is treated as a recipient source
            // and an unhandled destination kind as a category. Errors use the validation keys and
            // name the form field that failed.
            resolved = new ImportRule { SourceKind = edit.SourceKind, DestinationKind = edit.DestinationKind };
            errorKey = null;
            field = null;

            if (edit.SourceKind == ImportRuleSourceKind.Purpose)
            {
                resolved.SearchText = NullIfEmpty(edit.SearchText)?.Trim();
                if (resolved.SearchText == null)
                {
                    errorKey = "importRules/validation/searchTextRequired";
                    field = "SearchText";
                    return false;
                }
            }
            else if (edit.SourceKind == ImportRuleSourceKind.StatementName)
            {
                resolved.SearchText = NullIfEmpty(edit.SearchText)?.Trim();
                if (resolved.SearchText == null)
                {
                    errorKey = "importRules/validation/statementNameRequired";
                    field = "SearchText";
                    return false;
                }
            }
            else if (edit.SourceKind == ImportRuleSourceKind.Category)
            {
                if (!TryUseImportRuleCategoryNameUnlocked(edit.SourceCategory, out var resolvedCategory, out errorKey))
                {
                    field = "SourceCategory";
                    return false;
                }

                resolved.SourceCategoryID = resolvedCategory;
            }
            else
            {
                if (!TryUseImportRulePayeeNameUnlocked(edit.SourceRecipient, out var resolvedPayee, out errorKey))
                {
                    field = "SourceRecipient";
                    return false;
                }

                resolved.SourcePayeeID = resolvedPayee;
            }

            if (edit.DestinationKind == ImportRuleDestinationKind.Recipient)
            {
                if (!TryUseImportRulePayeeNameUnlocked(edit.DestinationRecipient, out var resolvedPayee, out errorKey))
                {
                    field = "DestinationRecipient";
                    return false;
                }

                resolved.DestinationPayeeID = resolvedPayee;
            }
            else if (edit.DestinationKind == ImportRuleDestinationKind.Transfer)
            {
                if (!TryUseImportRuleAccountNameUnlocked(edit.DestinationAccount, out var resolvedAccount, out errorKey))
                {
                    field = "DestinationAccount";
                    return false;
                }

                resolved.DestinationAccountID = resolvedAccount;
            }
            else
            {
                if (!TryUseImportRuleCategoryNameUnlocked(edit.DestinationCategory, out var resolvedCategory, out errorKey))
                {
                    field = "DestinationCategory";
                    return false;
                }

                resolved.DestinationCategoryID = resolvedCategory;
            }

            return true;
        }

        /// <summary>
        /// A blank name gives categoryRequired; a name matching no category gives categoryUnknown.
        /// </summary>
        private bool TryUseImportRuleCategoryNameUnlocked(string name, out int? resolved, out string errorKey)
        {
            resolved = null;
            errorKey = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                errorKey = "importRules/validation/categoryRequired";
                return false;
            }

            var found = FindImportRuleCategoryIdUnlocked(name);
            if (!found.HasValue)
            {
                errorKey = "importRules/validation/categoryUnknown";
                return false;
            }

            resolved = found;
            return true;
        }

        /// <summary>
        /// Compares the trimmed name with the full formatted name of each non-root category and
        /// returns the first match in dictionary order, or null.
        /// </summary>
        private int? FindImportRuleCategoryIdUnlocked(string name)
        {
            name = name.Trim();
            foreach (var category in CategoriesDictionary.Values)
            {
                if (IsRootCategory(category))
                {
                    continue;
                }

                if (NamesMatch(FormatCategoryName(category.ID, true), name))
                {
                    return category.ID;
                }
            }

            return null;
        }

        private bool TryUseImportRuleAccountNameUnlocked(string name, out int? resolved, out string errorKey)
        {
            resolved = null;
            errorKey = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                errorKey = "importRules/validation/accountRequired";
                return false;
            }

            // A blank name gives accountRequired; otherwise the lookup by name either yields an
            // account ID or accountUnknown.
            var found = FindTransferAccountIdByName(name, 0);
            if (!found.HasValue)
            {
                errorKey = "importRules/validation/accountUnknown";
                return false;
            }

            resolved = found;
            return true;
        }

        private bool TryUseImportRulePayeeNameUnlocked(string name, out int? resolved, out string errorKey)
        {
            resolved = null;
            errorKey = null;
            if (string.IsNullOrWhiteSpace(name))
            {
                errorKey = "importRules/validation/recipientRequired";
                return false;
            }

            // Same pattern for payees: a blank name gives recipientRequired, and a name that
            // resolves to no payee gives recipientUnknown.
            var found = FindPayeeIdByName(name);
            if (!found.HasValue)
            {
                errorKey = "importRules/validation/recipientUnknown";
                return false;
            }

            resolved = found;
            return true;
        }

        /// <summary>Test whether a rule source row matches the import fields.</summary>
        private bool ImportRuleSourceMatchesUnlocked(ImportRule rule, ImportRuleFields fields)
        {
            // Purpose rules match when the search text appears anywhere in the purpose, ignoring
            // case under the current culture; a missing purpose is treated as an empty string and
            // cannot match.
            if (rule.SourceKind == ImportRuleSourceKind.Purpose)
            {
                var needle = NullIfEmpty(rule.SearchText);
                if (needle == null)
                {
                    return false;
                }

                var haystack = fields.Purpose ?? string.Empty;
                return haystack.IndexOf(needle, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            if (rule.SourceKind == ImportRuleSourceKind.StatementName)
            {
                // StatementName rules match the same way, and an empty statement name never
                // matches.
                var needle = NullIfEmpty(rule.SearchText);
                if (needle == null || string.IsNullOrEmpty(fields.StatementName))
                {
                    return false;
                }

                return fields.StatementName.IndexOf(needle, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }

            if (rule.SourceKind == ImportRuleSourceKind.Category)
            {
                // A category source must still exist and must not be a root category; a rule whose
                // category was removed stops matching.
                if (!rule.SourceCategoryID.HasValue || rule.SourceCategoryID.Value == 0 || !CategoriesDictionary.TryGetValue(rule.SourceCategoryID.Value, out var sourceCategory) || IsRootCategory(sourceCategory))
                {
                    return false;
                }

                // The row's current category is resolved from its category and subcategory names;
                // a row without a resolvable category does not match.
                var current = ResolveCategoryIdUnlocked(fields.CategoryName, fields.SubCategoryName);
                if (!current.HasValue || !CategoriesDictionary.TryGetValue(current.Value, out var currentCategory))
                {
                    return false;
                }

                if (currentCategory.ID == sourceCategory.ID)
                {
                    return true;
                }

                // A rule on a main category also matches rows in its direct subcategories, but a
                // rule on a subcategory matches only that subcategory, not its parent.
                return IsMainCategory(sourceCategory) && currentCategory.ParentCategoryID == sourceCategory.ID;
            }

            // All remaining source kinds are treated as recipient sources. The rule's payee must
            // still exist, and the row matches when its recipient name resolves to that payee's
            // ID.
            if (!rule.SourcePayeeID.HasValue || rule.SourcePayeeID.Value == 0 || !PayeesDictionary.ContainsKey(rule.SourcePayeeID.Value))
            {
                return false;
            }

            return FindPayeeIdByName(fields.RecipientName) == rule.SourcePayeeID;
        }

        /// <summary>Fill a missing recipient only. Known recipients win.</summary>
        private bool TryFillImportRuleRecipientUnlocked(ImportRule rule, ImportRuleFields fields)
        {
            // A recipient already present is kept, and false lets the apply loop try the next
            // rule.
            if (!string.IsNullOrWhiteSpace(fields.RecipientName))
            {
                return false;
            }

            // No recipient is filled when FormatPayeeName returns null for the rule's payee ID, so
            // the rule counts as not applied.
            var name = FormatPayeeName(rule.DestinationPayeeID);
            if (name == null)
            {
                return false;
            }

            fields.RecipientName = name;
            return true;
        }
        #endregion
    }
}
