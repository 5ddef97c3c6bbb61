/*
 * Turns the raw Money 97 tables into a FinanceData book through a fixed sequence of passes over
 * shared, mutable rows. Transactions are indexed by id once. The split, transfer and investment
 * passes all write into those same Transaction objects before the rows are sorted into posted and
 * recurring lists. Statement memos then fill missing purposes, blank strings are nulled across the
 * assembled book, and the currency passes prune, resolve ISO codes and add standard currencies, in
 * that order. Each pass returns a count that only feeds the log lines.
 */
using System.Reflection;
using LorsaLio.LocalMoney.Features.Data.Entities;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Data.Import;

// Converts the raw Money 97 tables into the FinanceData model the client renders.
internal static class Money97Transformer
{
    public static FinanceData Transform(Money97Data raw, ILogger? logger)
    {
        // A null input is replaced by a fresh empty instance, so the passes below run on an object
        // rather than on null.
        raw ??= new Money97Data();
        raw.EnsureLists();

        // Rows with id 0 are dropped, and on a duplicate id the first row wins. The split,
        // transfer and investment passes look rows up here, so they mutate the same Transaction
        // instances that are later sorted into the posted and recurring lists.
        Dictionary<int, Transaction> transactionsById =
            FirstById(raw.Transactions, transaction => transaction.ID);

        // Split lines are child Transaction rows linked to their parent through the
        // transaction-split rows; nest them under the parent.
        int nestedSplits = NestSplits(raw, transactionsById);

        // Link transfer pairs: each side of a transfer is its own row, pointing at the other
        // side's transaction id.
        int linkedTransfers = LinkTransfers(raw, transactionsById);

        // This counts every investment row whose transaction id is present, even when that
        // transaction is later skipped below as a split line or as unusable.
        int attachedInvestments = AttachInvestments(raw, transactionsById);
        // Split children come from the junction rows, not from what NestSplits actually attached.
        // A child is therefore kept out of both lists even when its parent id matched no
        // transaction and its split line was discarded.
        HashSet<int> nestedSplitChildIds = new(
            raw.TransactionSplits
                .Where(split => split.TransactionID != split.ParentTransactionID)
                .Select(split => split.TransactionID));

        // A transaction with a frequency other than none, -1 or 0 is recurring; everything else
        // is posted.
        List<Transaction> posted = [];
        List<Transaction> recurring = [];
        foreach (Transaction transaction in transactionsById.Values)
        {
            // Split children and rows that fail IsUsableTransaction end up in neither output list.
            if (nestedSplitChildIds.Contains(transaction.ID) || !IsUsableTransaction(transaction))
            {
                continue;
            }

            // For example, Frequency -1 goes to posted and is reset to null together with
            // FrqInstCount, while Frequency 3 goes to recurring unchanged.
            if (IsPostedTransaction(transaction))
            {
                // Posted rows carry no schedule fields.
                transaction.Frequency = null;
                transaction.FrqInstCount = null;
                posted.Add(transaction);
            }
            else
            {
                recurring.Add(transaction);
            }
        }

        // Transactions without a purpose take the memo of their statement row: first by the
        // statement id, then by account, posting date and amount.
        int memosApplied = ApplyStatementMemos(raw, posted.Concat(recurring));

        // Accounts are filtered by IsListableAccount and then deduplicated by id, keeping the
        // first. The other tables are assigned from raw without filtering.
        FinanceData data = new()
        {
            SchemaVersion = FinanceData.CurrentSchemaVersion,
            Settings = new DocumentSettings(),
            Accounts = raw.Accounts
                .Where(IsListableAccount)
                .GroupBy(account => account.ID)
                .Select(group => group.First())
                .ToList(),
            Addresses = raw.Addresses,
            BudgetAmounts = raw.BudgetAmounts,
            Categories = raw.Categories,
            CategoryTypes = raw.CategoryTypes,
            Currencies = raw.Currencies,
            CurrencyExchanges = raw.CurrencyExchanges,
            FinancialInstitutions = raw.FinancialInstitutions,
            Lots = raw.Lots,
            Payees = raw.Payees,
            PortfolioRecords = raw.PortfolioRecords,
            PositionStatements = raw.PositionStatements,
            Securities = raw.Securities,
            SecuritySplits = raw.SecuritySplits,
            SecurityPrices = raw.SecurityPrices,
            Transactions = posted,
            RecurringTransactions = recurring
        };

        // Blank strings are stored as null.
        Sanitize(data);
        // Sanitize has already run at this point, so a whitespace-only IsoCode is null by the time
        // FillCurrencyIsoCodes hands it to Money97CurrencyIso.Resolve.
        data.EnsureLists();

        // Only the currencies some account references are kept ...
        int currenciesPruned = PruneUnusedCurrencies(data);

        // ... then each currency's ISO 4217 code is resolved ...
        int isoCodes = FillCurrencyIsoCodes(data);

        // ... and the standard currencies missing from the book are added.
        int currenciesAdded = StandardCurrencies.MergeMissing(data.Currencies);
        // The split, transfer and investment figures count junction, transfer and investment rows
        // processed, not distinct transactions affected.
        if (logger is not null)
        {
            logger.LogInformation(
                "Transformed Money 97 data: {AccountCount} accounts, {PostedCount} posted transactions, {RecurringCount} recurring, {SplitCount} split lines, {TransferCount} transfer links, {InvestmentCount} investments",
                data.Accounts.Count,
                data.Transactions.Count,
                data.RecurringTransactions.Count,
                nestedSplits,
                linkedTransfers,
                attachedInvestments);
        }

        // These statistics are taken after ApplyStatementMemos and Sanitize, so a purpose filled
        // from a statement memo counts as present and whitespace-only text counts as empty.
        int postedWithNote = data.Transactions.Count(transaction =>
            !string.IsNullOrEmpty(transaction.Purpose));
        int postedWithPayee = data.Transactions.Count(transaction =>
            transaction.PayeeID is not null and not 0);
        int postedWithNumber = data.Transactions.Count(transaction =>
            !string.IsNullOrEmpty(transaction.Number));
        int splitsParents = data.Transactions.Count(transaction =>
            transaction.Splits is not null && transaction.Splits.Count > 0);
        int splitLinesWithNote = data.Transactions
            .Where(transaction => transaction.Splits is not null)
            .SelectMany(transaction => transaction.Splits!)
            .Count(split => !string.IsNullOrEmpty(split.Purpose));
        // Statement counts come from raw and include statements whose memo NullIfUnreadable
        // rejected.
        int statementsWithMemo = raw.Statements.Count(statement =>
            !string.IsNullOrEmpty(statement.Memo));
        if (logger is not null)
        {
            logger.LogInformation(
                "Posted transaction text: {WithPurpose} with purpose, {WithPayee} with payee, {WithNumber} with number; {SplitParentCount} splits ({SplitLinesWithPurpose} lines with purpose); {StatementCount} statements ({StatementsWithMemo} with memo), {AppliedMemos} memos applied",
                postedWithNote,
                postedWithPayee,
                postedWithNumber,
                splitsParents,
                splitLinesWithNote,
                raw.Statements.Count,
                statementsWithMemo,
                memosApplied);
        }

        if (logger is not null)
        {
            // The kept figure is Currencies.Count minus what MergeMissing reported adding, which
            // is the number left after pruning.
            logger.LogInformation(
                "Currencies: kept {KeptCount} used by accounts, dropped {DroppedCount} unused, filled {FilledCount} ISO codes, added {AddedCount} standard currencies",
                data.Currencies.Count - currenciesAdded,
                currenciesPruned,
                isoCodes,
                currenciesAdded);
        }

        return data;
    }

    #region Shaping Money 97's extraction into the Money 99 model

    /// <summary>
    /// Groups junction rows by parent id into Split lines built from each child transaction's
    /// fields, then replaces each found parent's Splits with its group sorted by Index and then ID.
    /// Self-referencing junctions and children missing from transactionsById are skipped. A group
    /// whose parent id is missing is still built and counted but is never attached. Returns the
    /// number of split lines built.
    /// </summary>
    private static int NestSplits(
        Money97Data raw,
        Dictionary<int, Transaction> transactionsById)
    {
        Dictionary<int, List<Split>> splitsByParent = [];
        int nested = 0;
        foreach (TransactionSplit junction in raw.TransactionSplits)
        {
            if (junction.TransactionID == junction.ParentTransactionID ||
                !transactionsById.TryGetValue(junction.TransactionID, out Transaction? child))
            {
                continue;
            }

            if (!splitsByParent.TryGetValue(junction.ParentTransactionID, out List<Split>? list))
            {
                list = [];
                splitsByParent[junction.ParentTransactionID] = list;
            }

            // A junction without SplitIndex takes the group's current size, so the first two
            // unindexed lines of a parent get 0 and 1. Such an index can tie with an explicit one,
            // and the ID tiebreak in the sort then decides the order.
            list.Add(new Split
            {
                ID = child.ID,
                Index = junction.SplitIndex ?? list.Count,
                CategoryID = child.CategoryID,
                PayeeID = child.PayeeID,
                Amount = child.Amount,
                Purpose = NullIfEmpty(child.Purpose)
            });
            nested++;
        }

        foreach ((int parentId, List<Split> children) in splitsByParent)
        {
            if (transactionsById.TryGetValue(parentId, out Transaction? parent))
            {
                // Assignment replaces any Splits the parent already had.
                parent.Splits = [.. children.OrderBy(split => split.Index).ThenBy(split => split.ID)];
            }
        }

        return nested;
    }

    /// <summary>
    /// Each transfer row points both sides at each other where they exist. Because of ??=, a link
    /// set by an earlier row is kept, so among conflicting rows the first wins. A row counts once
    /// if at least one side was found; for example, a row whose linked side is missing still sets
    /// the from side and is counted.
    /// </summary>
    private static int LinkTransfers(
        Money97Data raw,
        Dictionary<int, Transaction> transactionsById)
    {
        int linked = 0;
        foreach (Transfer transfer in raw.Transfers)
        {
            bool found = false;
            if (transactionsById.TryGetValue(transfer.FromTransactionID, out Transaction? from))
            {
                from.TransferTransactionID ??= transfer.LinkedTransactionID;
                found = true;
            }

            if (transactionsById.TryGetValue(transfer.LinkedTransactionID, out Transaction? to))
            {
                to.TransferTransactionID ??= transfer.FromTransactionID;
                found = true;
            }

            if (found)
            {
                linked++;
            }
        }

        return linked;
    }

    // Fills each transaction's blank Purpose from the memo of its statement row, and returns how
    // many it filled in. The statement id is tried first, then account, posting date and amount.
    private static int ApplyStatementMemos(
        Money97Data raw,
        IEnumerable<Transaction> transactions)
    {
        if (raw.Statements.Count == 0)
        {
            return 0;
        }

        // First row wins on a key collision.
        Dictionary<string, string> byStmtId = new(StringComparer.Ordinal);
        // Keys use the date part of the statement's PostDate, so time of day never blocks a match.
        // Statements with AccountID 0 or no PostDate can be reached only by FiStmtId.
        Dictionary<(int AccountId, DateTime PostDate, decimal Amount), string> byDate = [];
        foreach (Statement statement in raw.Statements)
        {
            // A statement whose memo NullIfUnreadable turns into null is skipped and enters
            // neither index.
            string? memo = JackcessTableReader.NullIfUnreadable(statement.Memo);
            if (memo is null)
            {
                continue;
            }

            if (!string.IsNullOrWhiteSpace(statement.FiStmtId))
            {
                byStmtId.TryAdd(statement.FiStmtId, memo);
            }

            if (statement.AccountID != 0 && statement.PostDate is { } postDate)
            {
                byDate.TryAdd((statement.AccountID, postDate.Date, statement.Amount), memo);
            }
        }

        int applied = 0;
        foreach (Transaction transaction in transactions)
        {
            // Any non-blank Purpose is left alone; recurring rows are filled the same way as
            // posted ones.
            if (!string.IsNullOrWhiteSpace(transaction.Purpose))
            {
                continue;
            }

            string? found = null;
            if (!string.IsNullOrWhiteSpace(transaction.FiStmtId))
            {
                byStmtId.TryGetValue(transaction.FiStmtId, out found);
            }

            if (found is null && transaction.AccountID != 0)
            {
                // A transaction without a PostDate falls back to Date, and the time part is
                // dropped to match the index keys.
                DateTime postKey = (transaction.PostDate ?? transaction.Date).Date;
                // Exact amount first, then a statement row with the opposite sign.
                if (!byDate.TryGetValue((transaction.AccountID, postKey, transaction.Amount), out found))
                {
                    // For example, a transaction of -25.00 on account 3 first looks up (3, day,
                    // -25.00) and then (3, day, 25.00).
                    byDate.TryGetValue((transaction.AccountID, postKey, -transaction.Amount), out found);
                }
            }

            if (found is not null)
            {
                transaction.Purpose = found;
                applied++;
            }
        }

        return applied;
    }

    /// <summary>
    /// Copies Price, Quantity, CommissionAmount, IsFractional and LotType into a new
    /// InvestmentTransaction on the matching transaction; no other fields of the raw row are
    /// carried over. A later row for the same transaction id overwrites the earlier one, and every
    /// attachment is counted.
    /// </summary>
    private static int AttachInvestments(
        Money97Data raw,
        Dictionary<int, Transaction> transactionsById)
    {
        int attached = 0;
        foreach (InvestmentTransaction investment in raw.InvestmentTransactions)
        {
            if (!transactionsById.TryGetValue(investment.TransactionID, out Transaction? transaction))
            {
                continue;
            }

            transaction.Investment = new InvestmentTransaction
            {
                Price = investment.Price,
                Quantity = investment.Quantity,
                CommissionAmount = investment.CommissionAmount,
                IsFractional = investment.IsFractional,
                LotType = investment.LotType
            };
            attached++;
        }

        return attached;
    }

    // A transaction without a frequency, or with -1 or 0, is posted; any other frequency marks a
    // scheduled/recurring row.
    private static bool IsPostedTransaction(Transaction transaction)
    {
        return transaction.Frequency is null or -1 or 0;
    }

    /// <summary>
    /// Id 0, account 0 or a default Date marks a row as unusable.
    /// </summary>
    private static bool IsUsableTransaction(Transaction transaction)
    {
        return transaction.ID != 0 &&
            transaction.AccountID != 0 &&
            transaction.Date != default;
    }

    // Account 0 and unnamed accounts are not listed.
    private static bool IsListableAccount(Account account)
    {
        return account.ID != 0 && !string.IsNullOrWhiteSpace(account.Name);
    }

    /// <summary>
    /// Groups by id and keeps each group's first item in input order, so duplicates resolve to the
    /// earliest row, and key 0 is excluded. For example, ids 4, 0, 4 give a single entry, 4, mapped
    /// to the first item.
    /// </summary>
    private static Dictionary<int, T> FirstById<T>(
        IEnumerable<T> items,
        Func<T, int> idSelector)
    {
        return items
            .GroupBy(idSelector)
            .Where(group => group.Key != 0)
            .ToDictionary(group => group.Key, group => group.First());
    }

    #endregion

    #region Pruning and shaping the model

    // Drops currencies no account references, along with exchanges that involve them. Returns the
    // number of currencies dropped.
    private static int PruneUnusedCurrencies(FinanceData data)
    {
        HashSet<int> usedIds = [];
        foreach (Account account in data.Accounts)
        {
            // An account with a null or 0 CurrencyID references no currency.
            if (account.CurrencyID is not null and not 0)
            {
                usedIds.Add(account.CurrencyID.Value);
            }
        }

        int before = data.Currencies.Count;
        data.Currencies.RemoveAll(currency => !usedIds.Contains(currency.ID));
        // An exchange survives only when both ends are non-null and in use. With used ids {5, 7},
        // an exchange from 5 to 7 stays and one from 5 to 9 is removed.
        data.CurrencyExchanges.RemoveAll(exchange =>
            exchange.FromCurrencyID is null ||
            exchange.ToCurrencyID is null ||
            !usedIds.Contains(exchange.FromCurrencyID.Value) ||
            !usedIds.Contains(exchange.ToCurrencyID.Value));
        // The return value counts only removed currencies, not removed exchanges.
        return before - data.Currencies.Count;
    }

    // Fills blank ISO 4217 codes. Returns the number filled.
    internal static int FillBlankCurrencyIsoCodes(IEnumerable<Currency>? currencies)
    {
        if (currencies is null)
        {
            return 0;
        }

        int filled = 0;
        foreach (Currency currency in currencies)
        {
            if (currency is null || !string.IsNullOrWhiteSpace(currency.IsoCode))
            {
                continue;
            }

            string? iso = Money97CurrencyIso.Resolve(null, currency.IsoId, currency.Name, currency.LocaleId);
            if (iso is not null)
            {
                currency.IsoCode = iso;
                filled++;
            }
        }

        return filled;
    }

    // Sets each currency's ISO 4217 code to the resolved one where it differs. Returns the number
    // changed.
    private static int FillCurrencyIsoCodes(FinanceData data)
    {
        int filled = 0;
        foreach (Currency currency in data.Currencies)
        {
            string? iso = Money97CurrencyIso.Resolve(
                currency.IsoCode, currency.IsoId, currency.Name, currency.LocaleId);
            if (iso is not null && !string.Equals(currency.IsoCode, iso, StringComparison.Ordinal))
            {
                currency.IsoCode = iso;
                filled++;
            }
        }

        return filled;
    }

    /// <summary>
    /// Nulls blank string properties on the listed entity kinds, including the split lines of both
    /// transaction lists, and also clears Category.TotalAmount and Currency.FormatBytes. Lots,
    /// budget amounts, prices, exchanges and the remaining tables are not visited.
    /// </summary>
    private static void Sanitize(FinanceData data)
    {
        foreach (Account account in data.Accounts)
        {
            NullEmptyStrings(account);
        }

        foreach (Address address in data.Addresses)
        {
            NullEmptyStrings(address);
        }

        foreach (Category category in data.Categories)
        {
            NullEmptyStrings(category);
            category.TotalAmount = null;
        }

        foreach (CategoryType type in data.CategoryTypes)
        {
            NullEmptyStrings(type);
        }

        foreach (Currency currency in data.Currencies)
        {
            NullEmptyStrings(currency);
            currency.FormatBytes = null;
        }

        foreach (Payee payee in data.Payees)
        {
            NullEmptyStrings(payee);
        }

        foreach (FinancialInstitution institution in data.FinancialInstitutions)
        {
            NullEmptyStrings(institution);
        }

        foreach (Security security in data.Securities)
        {
            NullEmptyStrings(security);
        }

        foreach (Transaction transaction in data.Transactions.Concat(data.RecurringTransactions))
        {
            NullEmptyStrings(transaction);
            if (transaction.Splits is not null)
            {
                foreach (Split split in transaction.Splits)
                {
                    NullEmptyStrings(split);
                }
            }
        }
    }

    /// <summary>
    /// Uses reflection over the runtime type's public properties and touches only writable
    /// properties declared as string. Whitespace-only values become null as well as empty ones, and
    /// properties of any other type are left as they are.
    /// </summary>
    private static void NullEmptyStrings(object entity)
    {
        foreach (PropertyInfo property in entity.GetType().GetProperties())
        {
            if (property.PropertyType != typeof(string) || !property.CanWrite)
            {
                continue;
            }

            string? value = (string?)property.GetValue(entity);
            if (string.IsNullOrWhiteSpace(value))
            {
                property.SetValue(entity, null);
            }
        }
    }

    /// <summary>
    /// Whitespace-only text counts as empty here as well, so a blank child purpose becomes null
    /// when a split line is built.
    /// </summary>
    private static string? NullIfEmpty(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    #endregion
}
