/*
 * Manages recurring payment templates: it lists due occurrences, posts chosen occurrences as real
 * transactions, and creates, updates and deletes templates. A recurring transfer is stored as two
 * linked templates. The one with the higher ID is hidden, so the pair is listed and posted through
 * one side, while schedule changes and date advances are copied to the other. Posting adds
 * transactions, moves each template's date past the posted dates and recalculates accounts. Public
 * methods take _dataLock and call helpers that assume it is held; notification and logging run
 * after release.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService
{
    /// <summary>
    /// The time of day is dropped first. Each visible template then contributes one occurrence for
    /// each date Recurrence.Enumerate yields from its Date, frequency, rate and recurrence day up
    /// to throughDate.
    /// </summary>
    public IReadOnlyList<RecurringOccurrence> GetDueOccurrences(DateTime throughDate)
    {
        throughDate = throughDate.Date;
        lock (_dataLock)
        {
            if (_financeData is null)
            {
                return Array.Empty<RecurringOccurrence>();
            }

            List<RecurringOccurrence> occurrences = new List<RecurringOccurrence>();
            foreach (Transaction template in RecurringTransactionsDictionary.Values)
            {
                if (IsHiddenTransferCounterpartUnlocked(template))
                {
                    continue;
                }

                foreach (DateTime date in Recurrence.Enumerate(
                             template.Date,
                             template.Frequency,
                             template.FrqInstCount,
                             throughDate,
                             template.RecurrenceDay))
                {
                    occurrences.Add(new RecurringOccurrence
                    {
                        RecurringTransactionID = template.ID,
                        Date = date,
                        Frequency = template.Frequency,
                        FrqInstCount = template.FrqInstCount,
                        AccountID = template.AccountID,
                        PayeeID = template.PayeeID,
                        Amount = template.Amount,
                    });
                }
            }

            // Ordering by date, then account, then template ID gives the same list order on every
            // call.
            return occurrences
                .OrderBy(occurrence => occurrence.Date)
                .ThenBy(occurrence => occurrence.AccountID)
                .ThenBy(occurrence => occurrence.RecurringTransactionID)
                .ToList();
        }
    }

    public Transaction? GetRecurringTransaction(int id)
    {
        lock (_dataLock)
        {
            RecurringTransactionsDictionary.TryGetValue(id, out Transaction? transaction);
            return transaction;
        }
    }

    /// <summary>
    /// Returns the number of transactions posted. A result of 0 means nothing changed, and no
    /// notification is raised.
    /// </summary>
    public int EnterDueOccurrences(IReadOnlyCollection<RecurringOccurrenceKey> keys)
    {
        int entered = 0;
        lock (_dataLock)
        {
            if (_financeData is null || keys is null || keys.Count == 0)
            {
                return 0;
            }

            // Keys are grouped per template and their dates cut to the day, so duplicate keys for
            // one day post once. Keys with non-positive IDs are skipped.
            Dictionary<int, HashSet<DateTime>> postedDates = new Dictionary<int, HashSet<DateTime>>();
            foreach (RecurringOccurrenceKey key in keys)
            {
                if (key.RecurringTransactionID <= 0)
                {
                    continue;
                }

                if (!postedDates.TryGetValue(key.RecurringTransactionID, out HashSet<DateTime>? dates))
                {
                    dates = new HashSet<DateTime>();
                    postedDates[key.RecurringTransactionID] = dates;
                }

                dates.Add(key.Date.Date);
            }

            foreach (KeyValuePair<int, HashSet<DateTime>> templateEntry in postedDates)
            {
                if (!RecurringTransactionsDictionary.TryGetValue(templateEntry.Key, out Transaction? template) ||
                    IsHiddenTransferCounterpartUnlocked(template))
                {
                    continue;
                }

                // Dates before the template's current date are dropped, so an occurrence already
                // posted is not posted again after the template has advanced. Example: a template
                // on the 10th with keys for the 3rd and the 10th posts only the 10th. The
                // remaining dates post in ascending order.
                List<DateTime> datesToPost = templateEntry.Value
                    .Where(date => date >= template.Date.Date)
                    .OrderBy(date => date)
                    .ToList();

                foreach (DateTime date in datesToPost)
                {
                    PostOccurrenceUnlocked(template, date);
                    entered++;
                }

                // The advance uses every requested date, including the dropped ones. The
                // counterpart is advanced by the same set so both halves of a transfer stay on the
                // same date.
                AdvancePastPostedUnlocked(template, templateEntry.Value);

                if (template.TransferTransactionID is { } counterpartID &&
                    RecurringTransactionsDictionary.TryGetValue(counterpartID, out Transaction? counterpart))
                {
                    AdvancePastPostedUnlocked(counterpart, templateEntry.Value);
                }
            }

            // Balances are recalculated inside the lock, and only when at least one occurrence was
            // posted.
            if (entered > 0)
            {
                RecalculateAccounts();
            }
        }

        if (entered == 0)
        {
            return 0;
        }

        NotifyModified();
        _logger.LogInformation("Entered {Count} recurring payments", entered);
        return entered;
    }

    public bool TryCreateRecurringTransaction(
        RecurringTransactionEdit edit,
        out Transaction? created,
        out string? errorKey,
        out string? field,
        out string? confirmField)
    {
        created = null;
        errorKey = null;
        field = null;
        confirmField = null;

        edit ??= new RecurringTransactionEdit();
        edit.Entry ??= new RegisterTransactionEdit();

        lock (_dataLock)
        {
            if (_financeData is null)
            {
                return false;
            }

            if (!TryValidateRecurringUnlocked(edit, out errorKey, out field))
            {
                return false;
            }

            Transaction transaction = new Transaction
            {
                ID = NextTransactionId(),
                AccountID = edit.AccountID,
            };

            // The template is registered before ApplyRegisterFields runs. On failure it is removed
            // again, together with any counterpart template whose ID it now carries, so a failed
            // create leaves no linked template behind.
            _financeData.EnsureLists();
            _financeData.RecurringTransactions.Add(transaction);
            RecurringTransactionsDictionary[transaction.ID] = transaction;

            if (!ApplyRegisterFields(transaction, edit.Entry, out confirmField, out errorKey, out field))
            {
                _financeData.RecurringTransactions.RemoveAll(item => item.ID == transaction.ID);
                RecurringTransactionsDictionary.Remove(transaction.ID);
                if (transaction.TransferTransactionID is { } orphanCounterpartID)
                {
                    RemoveRecurringUnlocked(orphanCounterpartID);
                }
                return false;
            }

            // Passing dateChanged as true makes RecurrenceDay follow the new template's date.
            ApplyRecurrenceUnlocked(transaction, edit, dateChanged: true);
            created = transaction;
        }

        NotifyModified();
        _logger.LogInformation("Created recurring payment");
        return true;
    }

    public bool TryUpdateRecurringTransaction(
        int id,
        RecurringTransactionEdit edit,
        out string? errorKey,
        out string? field,
        out string? confirmField)
    {
        errorKey = null;
        field = null;
        confirmField = null;

        edit ??= new RecurringTransactionEdit();
        edit.Entry ??= new RegisterTransactionEdit();

        lock (_dataLock)
        {
            if (id <= 0 || !RecurringTransactionsDictionary.TryGetValue(id, out Transaction? transaction))
            {
                return false;
            }

            if (!TryValidateRecurringUnlocked(edit, out errorKey, out field))
            {
                return false;
            }

            // The account is saved so it can be restored if ApplyRegisterFields fails. The
            // original date decides below whether RecurrenceDay is reset.
            int originalAccountId = transaction.AccountID;
            DateTime originalDate = transaction.Date;
            transaction.AccountID = edit.AccountID;

            if (!ApplyRegisterFields(transaction, edit.Entry, out confirmField, out errorKey, out field))
            {
                transaction.AccountID = originalAccountId;
                return false;
            }

            ApplyRecurrenceUnlocked(transaction, edit, dateChanged: transaction.Date != originalDate);
        }

        NotifyModified();
        _logger.LogInformation("Updated recurring payment");
        return true;
    }

    public bool DeleteRecurringTransaction(int id)
    {
        lock (_dataLock)
        {
            if (_financeData is null ||
                id <= 0 ||
                !RecurringTransactionsDictionary.TryGetValue(id, out Transaction? transaction))
            {
                return false;
            }

            int? counterpartID = transaction.TransferTransactionID;
            RemoveRecurringUnlocked(id);
            // A counterpart ID of 0 means there is no linked template to remove.
            if (counterpartID is { } counterpartValue && counterpartValue != 0)
            {
                RemoveRecurringUnlocked(counterpartValue);
            }
        }

        NotifyModified();
        _logger.LogInformation("Deleted recurring payment");
        return true;
    }

    private bool TryValidateRecurringUnlocked(RecurringTransactionEdit edit, out string? errorKey,
        out string? field)
    {
        errorKey = null;
        field = null;

        // The account must be nonzero and exist, and the frequency must be a scheduled one. After
        // that the register entry rules for that account apply.
        if (edit.AccountID == 0 || !AccountsDictionary.ContainsKey(edit.AccountID))
        {
            errorKey = "payments/validation/accountRequired";
            field = nameof(RecurringTransactionEdit.AccountID);
            return false;
        }

        if (!Recurrence.IsScheduled(edit.Frequency))
        {
            errorKey = "payments/validation/frequencyRequired";
            field = "RecurrenceCode";
            return false;
        }

        return TryValidateRegisterEntryUnlocked(edit.Entry, edit.AccountID, out errorKey, out field);
    }

    /// <summary>
    /// RecurrenceDay is set from the date only when the date changed or no day was stored. Example:
    /// a template dated the 31st keeps day 31 through later edits that leave the date alone. The
    /// counterpart receives the same schedule and date so both sides stay aligned.
    /// </summary>
    private void ApplyRecurrenceUnlocked(Transaction transaction, RecurringTransactionEdit edit,
        bool dateChanged)
    {
        transaction.Frequency = edit.Frequency;
        transaction.FrqInstCount = Recurrence.Rate(edit.FrqInstCount);
        if (dateChanged || transaction.RecurrenceDay is null)
        {
            transaction.RecurrenceDay = transaction.Date.Day;
        }

        if (transaction.TransferTransactionID is { } counterpartID &&
            RecurringTransactionsDictionary.TryGetValue(counterpartID, out Transaction? counterpart))
        {
            counterpart.Frequency = transaction.Frequency;
            counterpart.FrqInstCount = transaction.FrqInstCount;
            counterpart.Date = transaction.Date;
            counterpart.RecurrenceDay = transaction.RecurrenceDay;
        }
    }

    /// <summary>
    /// Builds a new transaction from the template with a day-only date and fresh IDs for the
    /// transaction and its splits. Investment values go into a new object. When a nonzero linked
    /// account is set, UpsertCounterpartUnlocked is called for the posted transaction.
    /// </summary>
    private void PostOccurrenceUnlocked(Transaction template, DateTime date)
    {
        Transaction posted = new Transaction
        {
            ID = NextTransactionId(),
            AccountID = template.AccountID,
            LinkedAccountID = template.LinkedAccountID,
            PayeeID = template.PayeeID,
            Date = date.Date,
            Amount = template.Amount,
            Number = template.Number,
            CategoryID = template.CategoryID,
            Purpose = template.Purpose,
            IsEstimated = template.IsEstimated,
            VatAmount = template.VatAmount,
            Classification1ID = template.Classification1ID,
            Classification2ID = template.Classification2ID,
            Splits = CloneSplitsUnlocked(template.Splits),
        };

        if (template.Investment is { } investment)
        {
            posted.Investment = new InvestmentTransaction
            {
                Price = investment.Price,
                Quantity = investment.Quantity,
                CommissionAmount = investment.CommissionAmount,
                IsFractional = investment.IsFractional,
                LotType = investment.LotType,
            };
        }

        // Callers have already returned when _financeData is null, so it is non-null here.
        _financeData!.EnsureLists();
        _financeData.Transactions.Add(posted);
        TransactionsDictionary[posted.ID] = posted;

        if (posted.LinkedAccountID.HasValue && posted.LinkedAccountID.Value != 0)
        {
            UpsertCounterpartUnlocked(posted);
        }
    }

    private List<Split>? CloneSplitsUnlocked(List<Split>? splits)
    {
        if (splits is not { Count: > 0 })
        {
            return null;
        }

        // Split IDs are numbered consecutively from NextSplitId, in Index then ID order. Example:
        // a next ID of 40 and three splits give IDs 40, 41 and 42. A null or empty list yields
        // null.
        int nextSplitID = NextSplitId();
        List<Split> clones = new List<Split>(splits.Count);
        foreach (Split split in splits.OrderBy(item => item.Index).ThenBy(item => item.ID))
        {
            clones.Add(new Split
            {
                ID = nextSplitID++,
                Index = split.Index,
                CategoryID = split.CategoryID,
                PayeeID = split.PayeeID,
                Amount = split.Amount,
                Purpose = split.Purpose,
            });
        }

        return clones;
    }

    private void AdvancePastPostedUnlocked(Transaction template, HashSet<DateTime>? postedDates)
    {
        if (postedDates is null || postedDates.Count == 0)
        {
            return;
        }

        // The template moves past the latest posted date, so no posted occurrence stays due. The
        // guard caps the loop at 500 steps, and it stops when no next date exists, so a schedule
        // that never passes that date cannot spin forever.
        int guard = 0;
        // Example: a monthly template on the 5th whose latest posted date is the 5th of the next
        // month steps twice. It ends on the 5th of the month after that.
        DateTime lastPosted = postedDates.Max();
        while (template.Date.Date <= lastPosted && guard++ < Recurrence.MaxOccurrencesPerSeries)
        {
            if (!Recurrence.TryGetNextDate(
                    template.Date,
                    template.Frequency,
                    template.FrqInstCount,
                    out DateTime nextDate,
                    template.RecurrenceDay))
            {
                break;
            }

            template.Date = nextDate;
        }
    }

    /// <summary>
    /// Of two linked templates, the one with the higher ID is hidden. A template whose counterpart
    /// ID is 0 or missing from the dictionary is shown.
    /// </summary>
    private bool IsHiddenTransferCounterpartUnlocked(Transaction template)
    {
        if (template.TransferTransactionID is not { } counterpartID || counterpartID == 0)
        {
            return false;
        }

        if (!RecurringTransactionsDictionary.TryGetValue(counterpartID, out Transaction? counterpart))
        {
            return false;
        }

        return template.ID > counterpart.ID;
    }

    private void RemoveRecurringUnlocked(int id)
    {
        if (id <= 0)
        {
            return;
        }

        _financeData!.EnsureLists();
        _financeData.RecurringTransactions.RemoveAll(item => item.ID == id);
        RecurringTransactionsDictionary.Remove(id);
    }
}
