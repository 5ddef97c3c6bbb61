/*
 * Reads, counts, saves and deletes payees, keeping the Payees list and PayeesDictionary in step.
 * Public methods take _dataLock and call helpers that assume the lock is held. NotifyModified and
 * logging run after the lock is released, and only on success. Deleting first moves or clears the
 * payee's references in transactions, recurring templates, splits, parent links and import rules,
 * and only then removes the payee.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService
{
    public IReadOnlyList<Payee> GetPayees()
    {
        lock (_dataLock)
        {
            // Payees are sorted by display name, ignoring case in the current culture, with the ID
            // as a tie-breaker so payees sharing a name keep a stable order. A null display name
            // sorts as empty.
            return PayeesDictionary.Values
                .OrderBy(payee => FormatPayeeName(payee.ID) ?? string.Empty, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(payee => payee.ID)
                .ToList();
        }
    }

    public Payee? GetPayee(int id)
    {
        lock (_dataLock)
        {
            PayeesDictionary.TryGetValue(id, out Payee? payee);
            return payee;
        }
    }

    public int CountPayeeUsages(int payeeID)
    {
        lock (_dataLock)
        {
            return CountPayeeUsagesUnlocked(payeeID);
        }
    }

    public int CountPayeeImportRules(int payeeID)
    {
        lock (_dataLock)
        {
            return CountPayeeImportRulesUnlocked(payeeID);
        }
    }

    /// <summary>
    /// Validation failures return false with errorKey and field set. When no data is loaded, or the
    /// edited ID no longer exists, it returns false with both left null.
    /// </summary>
    public bool TrySavePayee(PayeeEdit edit, out Payee? saved, out string? errorKey, out string? field)
    {
        saved = null;
        errorKey = null;
        field = null;

        edit ??= new PayeeEdit();

        lock (_dataLock)
        {
            if (_financeData is null)
            {
                return false;
            }

            string? name = NullIfEmpty(edit.Name)?.Trim();
            if (name is null)
            {
                errorKey = "recipients/validation/nameRequired";
                field = nameof(PayeeEdit.Name);
                return false;
            }

            string? alias = NullIfEmpty(edit.Alias)?.Trim();
            // An ID of zero or less means a new payee, so excluding 0 skips nothing. An existing
            // payee excludes its own ID, which lets it keep its current name.
            int excludeId = edit.ID > 0 ? edit.ID : 0;
            // The name and the alias are each checked against every other payee's display name,
            // full name and alias. The reported field is Name when the name collides, otherwise
            // Alias.
            if (PayeeNameTakenUnlocked(name, excludeId) || (alias is not null && PayeeNameTakenUnlocked(alias, excludeId)))
            {
                errorKey = "recipients/validation/nameDuplicate";
                field = PayeeNameTakenUnlocked(name, excludeId) ? nameof(PayeeEdit.Name) : nameof(PayeeEdit.Alias);
                return false;
            }

            bool isNew = edit.ID <= 0;
            Payee payee;
            if (isNew)
            {
                payee = new Payee { ID = NextPayeeId() };
            }
            else if (!PayeesDictionary.TryGetValue(edit.ID, out Payee? existing))
            {
                return false;
            }
            else
            {
                payee = existing;
            }

            // Text is trimmed and blank optional fields become null. An existing payee is updated
            // in place in the dictionary, so only a new payee is added to the list and dictionary.
            payee.FullName = name;
            payee.Alias = alias;
            payee.AccountNumber = NullIfEmpty(edit.AccountNumber)?.Trim();
            payee.BankName = NullIfEmpty(edit.BankName)?.Trim();
            payee.Comment = NullIfEmpty(edit.Comment)?.Trim();
            payee.IsHidden = edit.IsHidden;

            _financeData.EnsureLists();
            if (isNew)
            {
                _financeData.Payees.Add(payee);
                PayeesDictionary[payee.ID] = payee;
            }

            saved = payee;
        }

        NotifyModified();
        // edit.ID still holds the incoming value here, so it selects the created or updated
        // message.
        _logger.LogInformation(edit.ID <= 0 ? "Created payee" : "Updated payee");
        return true;
    }

    public bool TryDeletePayee(int id, int? moveToPayeeID)
    {
        lock (_dataLock)
        {
            if (_financeData is null || id <= 0 || !PayeesDictionary.ContainsKey(id))
            {
                return false;
            }

            // A target of null or 0 means references are cleared rather than moved. The target may
            // not be the deleted payee itself or an unknown ID.
            int? replacementID = moveToPayeeID is not (null or 0) ? moveToPayeeID : null;
            if (replacementID.HasValue &&
                (replacementID.Value == id || !PayeesDictionary.ContainsKey(replacementID.Value)))
            {
                return false;
            }

            ReassignPayeeUnlocked(id, replacementID);
            _financeData.EnsureLists();
            _financeData.Payees.RemoveAll(payee => payee.ID == id);
            PayeesDictionary.Remove(id);
        }

        NotifyModified();
        _logger.LogInformation("Deleted payee");
        return true;
    }

    private bool PayeeNameTakenUnlocked(string name, int excludeId)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        name = name.Trim();
        foreach (Payee payee in PayeesDictionary.Values)
        {
            if (payee.ID == excludeId)
            {
                continue;
            }

            if (NamesMatch(FormatPayeeName(payee.ID), name) ||
                NamesMatch(payee.FullName, name) ||
                NamesMatch(payee.Alias, name))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// This counts transactions, not references. A transaction whose header and splits all use the
    /// payee counts once, because TransactionUsesPayee returns at the first hit. Non-positive IDs
    /// give 0.
    /// </summary>
    private int CountPayeeUsagesUnlocked(int payeeID)
    {
        if (payeeID <= 0)
        {
            return 0;
        }

        int count = 0;
        foreach (Transaction transaction in TransactionsDictionary.Values)
        {
            if (TransactionUsesPayee(transaction, payeeID))
            {
                count++;
            }
        }

        foreach (Transaction transaction in RecurringTransactionsDictionary.Values)
        {
            if (TransactionUsesPayee(transaction, payeeID))
            {
                count++;
            }
        }

        return count;
    }

    private static bool TransactionUsesPayee(Transaction transaction, int payeeID)
    {
        if (transaction.PayeeID == payeeID)
        {
            return true;
        }

        if (transaction.Splits is { Count: > 0 })
        {
            foreach (Split split in transaction.Splits)
            {
                if (split.PayeeID == payeeID)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private int CountPayeeImportRulesUnlocked(int payeeID)
    {
        if (payeeID <= 0 || _financeData?.ImportRules is not { } rules)
        {
            return 0;
        }

        return rules.Count(rule => RuleUsesPayee(rule, payeeID));
    }

    /// <summary>
    /// A rule counts once even when both its source and its destination match.
    /// </summary>
    private static bool RuleUsesPayee(ImportRule rule, int payeeID) =>
        rule.SourcePayeeID == payeeID || rule.DestinationPayeeID == payeeID;

    private void ReassignPayeeUnlocked(int fromId, int? toId)
    {
        ReassignPayeeInUnlocked(TransactionsDictionary.Values, fromId, toId);
        ReassignPayeeInUnlocked(RecurringTransactionsDictionary.Values, fromId, toId);

        // Child payees lose their parent link instead of taking the replacement as their parent.
        foreach (Payee payee in PayeesDictionary.Values)
        {
            if (payee.ParentPayeeID == fromId)
            {
                payee.ParentPayeeID = null;
            }
        }

        if (_financeData?.ImportRules is not { } rules)
        {
            return;
        }

        // Without a replacement, each import rule naming the payee as source or destination is
        // removed entirely. With a replacement, both ends are rewritten in place.
        if (toId is null)
        {
            rules.RemoveAll(rule => RuleUsesPayee(rule, fromId));
            return;
        }

        foreach (ImportRule rule in rules)
        {
            if (rule.SourcePayeeID == fromId)
            {
                rule.SourcePayeeID = toId.Value;
            }

            if (rule.DestinationPayeeID == fromId)
            {
                rule.DestinationPayeeID = toId.Value;
            }
        }
    }

    private static void ReassignPayeeInUnlocked(
        IEnumerable<Transaction> transactions,
        int fromId,
        int? toId)
    {
        foreach (Transaction transaction in transactions)
        {
            if (transaction.PayeeID == fromId)
            {
                // A toId of null clears the payee on the transaction and its splits.
                transaction.PayeeID = toId;
            }

            if (transaction.Splits is not { Count: > 0 })
            {
                continue;
            }

            foreach (Split split in transaction.Splits)
            {
                if (split.PayeeID == fromId)
                {
                    split.PayeeID = toId;
                }
            }
        }
    }
}
