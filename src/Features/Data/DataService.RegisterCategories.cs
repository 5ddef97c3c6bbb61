/*
 * Maps the category tree and accounts to the register's category dialog and back. Reading goes
 * through BuildCategoryRegisterLookupUnlocked, which lists main categories as revenue or
 * expenditure with their subcategory names and open transfer accounts, and
 * BuildRegisterCategoryEditStateUnlocked, which shows a transaction as a transfer, a split or a
 * main/sub category pair. Writing has two steps: TryPrepareCategoryKindUnlocked checks an edit and
 * resolves names to IDs without changing the transaction, returning an error key and field on
 * failure; CommitCategoryKindUnlocked then applies the result, creating or removing a transfer's
 * counterpart row. Name lookups read CategoriesDictionary and AccountsDictionary, and the last
 * methods test transactions against register column filters.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService : IDataService
{
    /// <summary>
    /// Builds the category lookup for the register's category dialog.
    /// </summary>
    private CategoryRegisterLookup BuildCategoryRegisterLookupUnlocked(int excludeAccountID)
    {
        var mainCategoryNames = new List<string>();
        var revenueCategoryNames = new List<string>();
        var subLists = new List<CategorySubList>();
        // The set compares names case-insensitively, so main categories named "Food" and "food"
        // give one entry; the first one enumerated wins, together with its subcategory list.
        var seenMain = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);

        foreach (var category in CategoriesDictionary.Values)
        {
            if (!IsMainCategory(category))
            {
                continue;
            }

            var categoryName = CategoryDisplayName(category);
            // Categories with neither FullName nor Alias are skipped, and a false result from Add
            // marks a duplicate name.
            if (categoryName is null || !seenMain.Add(categoryName))
            {
                continue;
            }

            // Anything IsRevenueCategory does not class as revenue lands in the expenditure list.
            if (IsRevenueCategory(category))
            {
                revenueCategoryNames.Add(categoryName);
            }
            else
            {
                mainCategoryNames.Add(categoryName);
            }

            // Every kept main category gets a sub list keyed by its display name, whether revenue
            // or expenditure, so the dialog can find subcategories by main name.
            subLists.Add(new CategorySubList
            {
                Name = categoryName,
                Names = GetSubCategoryNamesUnlocked(category.ID)
            });
        }

        // Sorting happens once after the loop, with the same culture-aware, case-insensitive
        // comparer used for de-duplication.
        mainCategoryNames.Sort(StringComparer.CurrentCultureIgnoreCase);
        revenueCategoryNames.Sort(StringComparer.CurrentCultureIgnoreCase);
        subLists.Sort((left, right) => StringComparer.CurrentCultureIgnoreCase.Compare(left.Name, right.Name));

        // Transfer targets leave out the excluded account and closed accounts; each uses its name,
        // or its alias when the name is empty, accounts with neither are dropped, and names equal
        // apart from case collapse to one.
        var transferAccountNames = AccountsDictionary.Values
            .Where(account => account.ID != excludeAccountID && !account.IsClosed)
            .Select(account => NullIfEmpty(account.Name) ?? NullIfEmpty(account.Alias))
            .Where(name => name is not null)
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        return new CategoryRegisterLookup
        {
            ExpenditureNames = mainCategoryNames,
            RevenueNames = revenueCategoryNames,
            SubLists = subLists,
            TransferAccountNames = transferAccountNames
        };
    }

    /// <summary>
    /// Builds the category-tab state for <c>window.registerData.editTransaction</c>.
    /// </summary>
    /// <remarks>
    /// The category can be a main category, a subcategory, a transfer account placeholder,
    /// or a split transaction whose child rows live in <see cref="Transaction.Splits"/>.
    /// </remarks>
    private RegisterCategoryEditState BuildRegisterCategoryEditStateUnlocked(Transaction transaction)
    {
        var editState = new RegisterCategoryEditState();

        // A null transaction yields the state object exactly as its constructor leaves it.
        if (transaction is null)
        {
            return editState;
        }

        // Transfer is tested before split, so a transaction that passes both tests is shown as a
        // transfer; the linked account's name travels in SubCategoryName and is null when that
        // account is unknown.
        if (IsTransfer(transaction))
        {
            editState.Kind = RegisterCategoryKind.Transfer;
            editState.SubCategoryName = FormatAccountNameUnlocked(transaction.LinkedAccountID);
            return editState;
        }

        if (IsSplit(transaction))
        {
            editState.Kind = RegisterCategoryKind.Split;
            // Ordering by Index, then ID, keeps the line order stable when two splits share an
            // Index.
            editState.Splits = transaction.Splits
                .OrderBy(split => split.Index)
                .ThenBy(split => split.ID)
                .Select(ToRegisterSplitEditUnlocked)
                .ToList();
            return editState;
        }

        SplitCategoryPartsUnlocked(transaction.CategoryID, out var categoryName, out var subCategoryName);
        editState.Kind = RegisterCategoryKind.Category;
        editState.CategoryName = categoryName;
        editState.SubCategoryName = subCategoryName;
        return editState;
    }

    private RegisterSplitEdit ToRegisterSplitEditUnlocked(Split split)
    {
        // The parent amount's sign is dropped here, and invariant formatting always gives a dot
        // separator: -12.5 becomes "12.50".
        SplitCategoryPartsUnlocked(split.CategoryID, out var categoryName, out var subCategoryName);
        return new RegisterSplitEdit
        {
            ID = split.ID,
            CategoryName = categoryName,
            SubCategoryName = subCategoryName,
            // The parent amount supplies the visible sign.
            Amount = Math.Abs(split.Amount).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture),
            Purpose = split.Purpose
        };
    }

    /// <summary>
    /// Chains category parents to split a category into main and subcategory names.
    /// </summary>
    /// <remarks>
    /// Deeper parents are treated as part of the selected main/sub shape so the
    /// existing main/subcategory UI stays usable.
    /// </remarks>
    private void SplitCategoryPartsUnlocked(int categoryID, out string? mainName, out string? subName)
    {
        mainName = null;
        subName = null;

        // Both names stay null for category ID 0, an unknown ID or a root category.
        if (categoryID == 0 || !CategoriesDictionary.TryGetValue(categoryID, out var category))
        {
            return;
        }

        if (IsRootCategory(category))
        {
            return;
        }

        if (IsMainCategory(category))
        {
            mainName = CategoryDisplayName(category);
            return;
        }

        // A subcategory walks up its parents until it meets a main category: for C3 under C2 under
        // main C1, sub is C3's name and main is C1's, with C2 left out.
        subName = CategoryDisplayName(category);
        var visited = new HashSet<int>();
        var parentID = category.ParentCategoryID;

        // The visited set stops the walk on a parent cycle; a missing parent, a null or zero
        // parent ID, or a root parent also end it without a main ancestor.
        while (parentID.HasValue && parentID.Value != 0 && visited.Add(parentID.Value))
        {
            if (!CategoriesDictionary.TryGetValue(parentID.Value, out var parent))
            {
                break;
            }

            if (IsRootCategory(parent))
            {
                break;
            }

            if (IsMainCategory(parent))
            {
                mainName = CategoryDisplayName(parent);
                return;
            }

            parentID = parent.ParentCategoryID;
        }

        // No main ancestor was found; show the category as a main category.
        mainName = subName;
        subName = null;
    }

    private bool TryPrepareCategoryKindUnlocked(
        Transaction transaction,
        RegisterTransactionEdit edit,
        out PreparedCategoryKind prepared,
        out string? errorKey,
        out string? field)
    {
        errorKey = null;
        field = null;

        var kind = RegisterCategoryKind.Normalize(edit.CategoryKind);
        // prepared is created before any branch so the out value is set on every return path.
        prepared = new PreparedCategoryKind { Kind = kind };

        if (kind == RegisterCategoryKind.Transfer)
        {
            // The account is matched by name or alias, never the transaction's own account; the
            // first match found wins.
            prepared.LinkedAccountID = FindTransferAccountIdByName(edit.SubCategoryName, transaction.AccountID);
            if (!prepared.LinkedAccountID.HasValue)
            {
                errorKey = "transactions/validation/transferAccountRequired";
                field = "SubCategory";
                return false;
            }

            return true;
        }

        if (kind == RegisterCategoryKind.Split)
        {
            // The edit amount is passed as the parent amount so each split line takes its sign.
            if (!TryBuildSplitsUnlocked(edit.Splits, edit.Amount, transaction.AccountID, out var splits, out errorKey, out field))
            {
                return false;
            }

            decimal sum = 0m;
            foreach (var split in splits)
            {
                sum += split.Amount;
            }

            // Both sides are rounded to two places, away from zero, before comparing: a parent of
            // -30.00 with lines "10" and "20" gives splits -10 and -20, summing to -30, which
            // balances.
            var target = Math.Round(edit.Amount, 2, MidpointRounding.AwayFromZero);
            sum = Math.Round(sum, 2, MidpointRounding.AwayFromZero);
            // The split lines must add up to the parent amount.
            if (sum != target)
            {
                errorKey = "transactions/validation/splitUnbalanced";
                field = "Amount";
                return false;
            }

            prepared.Splits = splits;
            return true;
        }

        // A blank category name is accepted, and prepared.CategoryID keeps its default value.
        if (string.IsNullOrWhiteSpace(edit.CategoryName))
        {
            return true;
        }

        var categoryID = ResolveCategoryIdUnlocked(edit.CategoryName, edit.SubCategoryName);
        if (categoryID is null)
        {
            // When a subcategory was given and the main name does match a main category, the
            // subcategory is blamed; otherwise the main category field is.
            var looksLikeSubCategoryMiss = !string.IsNullOrWhiteSpace(edit.SubCategoryName) &&
                                           FindMainCategoryIdByName(edit.CategoryName).HasValue;
            errorKey = looksLikeSubCategoryMiss
                ? "transactions/validation/subCategoryInvalid"
                : "transactions/validation/categoryInvalid";
            field = looksLikeSubCategoryMiss ? "SubCategory" : "Category";
            return false;
        }

        prepared.CategoryID = categoryID.Value;
        return true;
    }

    /// <summary>
    /// Applies a prepared category kind to the transaction. Leaving a transfer
    /// removes its counterpart row.
    /// </summary>
    private void CommitCategoryKindUnlocked(Transaction transaction, PreparedCategoryKind prepared)
    {
        if (prepared.Kind == RegisterCategoryKind.Transfer)
        {
            // A transfer carries no category or splits; LinkedAccountID must be set before
            // UpsertCounterpartUnlocked, which reads it to place the counterpart.
            transaction.Splits = null;
            transaction.CategoryID = 0;
            transaction.LinkedAccountID = prepared.LinkedAccountID;
            UpsertCounterpartUnlocked(transaction);
            return;
        }

        if (prepared.Kind == RegisterCategoryKind.Split)
        {
            // Leaving a transfer first removes the counterpart row and the link fields, then
            // stores the new splits.
            ClearTransferUnlocked(transaction);
            transaction.CategoryID = 0;
            transaction.Splits = prepared.Splits;
            return;
        }

        ClearTransferUnlocked(transaction);
        transaction.Splits = null;
        transaction.CategoryID = prepared.CategoryID;
    }

    private bool TryBuildSplitsUnlocked(
        IReadOnlyList<RegisterSplitEdit>? lines,
        decimal parentAmount,
        int accountID,
        out List<Split> splits,
        out string? errorKey,
        out string? field)
    {
        splits = [];
        errorKey = null;
        field = null;

        // New split IDs start one above the highest split ID in regular and recurring
        // transactions.
        var nextSplitID = NextSplitId();
        var nextIndex = 0;
        // The required-category setting is read once for all lines.
        var categoryRequired = GetSettingsUnlocked().MainCategoryRequired;

        if (lines is not null)
        {
            foreach (var line in lines)
            {
                // Blank lines are skipped and take no Index, so Index counts only kept lines.
                if (IsEmptySplitLine(line))
                {
                    continue;
                }

                var categoryID = 0;
                if (string.IsNullOrWhiteSpace(line.CategoryName))
                {
                    // With the setting off, a line with no category keeps category ID 0.
                    if (categoryRequired)
                    {
                        errorKey = "transactions/validation/categoryRequired";
                        field = "Category";
                        return false;
                    }
                }
                else
                {
                    var resolved = ResolveCategoryIdUnlocked(line.CategoryName, line.SubCategoryName);
                    if (resolved is null)
                    {
                        var looksLikeSubCategoryMiss = !string.IsNullOrWhiteSpace(line.SubCategoryName) &&
                                                       FindMainCategoryIdByName(line.CategoryName).HasValue;
                        errorKey = looksLikeSubCategoryMiss
                            ? "transactions/validation/subCategoryInvalid"
                            : "transactions/validation/categoryInvalid";
                        field = looksLikeSubCategoryMiss ? "SubCategory" : "Category";
                        return false;
                    }

                    categoryID = resolved.Value;
                }

                decimal amount = 0m;
                // A blank amount counts as zero; text that MoneyText cannot parse fails the whole
                // edit.
                if (!string.IsNullOrWhiteSpace(line.Amount) && !MoneyText.TryParse(line.Amount, out amount))
                {
                    errorKey = "transactions/validation/amountInvalid";
                    field = "Amount";
                    return false;
                }

                // Child amounts take the parent's sign.
                amount = Math.Abs(amount);
                if (parentAmount < 0m)
                {
                    amount = -amount;
                }

                // A line keeps its positive ID or gets a fresh one; if a kept ID is at or above
                // the next free ID, the counter moves past it, so with next 8 and a kept ID 10
                // later new lines start at 11.
                var splitID = line.ID is > 0 ? line.ID.Value : nextSplitID++;
                if (splitID >= nextSplitID)
                {
                    nextSplitID = splitID + 1;
                }

                splits.Add(new Split
                {
                    ID = splitID,
                    Index = nextIndex++,
                    CategoryID = categoryID,
                    Amount = amount,
                    Purpose = string.IsNullOrWhiteSpace(line.Purpose) ? null : line.Purpose.Trim()
                });
            }
        }

        // A split needs at least one non-empty line.
        if (splits.Count == 0)
        {
            errorKey = "transactions/validation/splitRequired";
            field = "Category";
            return false;
        }

        return true;
    }

    /// <summary>
    /// Finds or creates the counterpart row on the linked account.
    /// </summary>
    private void UpsertCounterpartUnlocked(Transaction transaction)
    {
        // Without a linked account nothing is created or updated.
        if (transaction.LinkedAccountID is null or 0)
        {
            return;
        }

        // The backing lists must exist before a new counterpart is added to them.
        _financeData.EnsureLists();

        // The counterpart is kept in the same collection as its parent, recurring or regular.
        var parentIsRecurring = RecurringTransactionsDictionary.ContainsKey(transaction.ID);
        var dictionary = parentIsRecurring ? RecurringTransactionsDictionary : TransactionsDictionary;
        var list = parentIsRecurring ? _financeData.RecurringTransactions : _financeData.Transactions;

        Transaction? counterpart = null;

        // An existing counterpart is reused only when its ID is found in that same collection.
        if (transaction.TransferTransactionID is not (null or 0) &&
            dictionary.TryGetValue(transaction.TransferTransactionID.Value, out var existing))
        {
            counterpart = existing;
        }

        if (counterpart is null)
        {
            // Starting from NextTransactionId, the ID is increased past the parent's own ID and
            // any ID already used in either dictionary.
            var id = NextTransactionId();
            while (id == transaction.ID ||
                   dictionary.ContainsKey(id) ||
                   TransactionsDictionary.ContainsKey(id) ||
                   RecurringTransactionsDictionary.ContainsKey(id))
            {
                id++;
            }

            counterpart = new Transaction { ID = id };
            // The new row is added to both the list and the dictionary so the two stay in step.
            list.Add(counterpart);
            dictionary[counterpart.ID] = counterpart;
        }

        // The counterpart mirrors the parent: accounts are swapped and the amount negated, so 100
        // on account A linked to B gives -100 on B linked to A; category and splits are cleared
        // and the schedule fields copied.
        counterpart.AccountID = transaction.LinkedAccountID.Value;
        counterpart.LinkedAccountID = transaction.AccountID;
        counterpart.TransferTransactionID = transaction.ID;
        counterpart.Date = transaction.Date;
        counterpart.Amount = -transaction.Amount;
        counterpart.PayeeID = transaction.PayeeID;
        counterpart.Purpose = transaction.Purpose;
        counterpart.CategoryID = 0;
        counterpart.Splits = null;
        counterpart.Frequency = transaction.Frequency;
        counterpart.FrqInstCount = transaction.FrqInstCount;

        // The back link is set last, so parent and counterpart each point at the other.
        transaction.TransferTransactionID = counterpart.ID;
    }

    private void ClearTransferUnlocked(Transaction transaction)
    {
        // The parent's link fields are cleared first, even when no counterpart row exists.
        var transferTransactionID = transaction.TransferTransactionID;
        transaction.TransferTransactionID = null;
        transaction.LinkedAccountID = null;

        if (transferTransactionID is null or 0)
        {
            return;
        }

        var parentIsRecurring = RecurringTransactionsDictionary.ContainsKey(transaction.ID);
        var dictionary = parentIsRecurring ? RecurringTransactionsDictionary : TransactionsDictionary;
        // The counterpart is sought in the parent's collection first, then in either one; the flag
        // is then recomputed from where it was found so removal hits the right list.
        if (!dictionary.TryGetValue(transferTransactionID.Value, out var counterpart))
        {
            if (!TransactionsDictionary.TryGetValue(transferTransactionID.Value, out counterpart) &&
                !RecurringTransactionsDictionary.TryGetValue(transferTransactionID.Value, out counterpart))
            {
                return;
            }

            parentIsRecurring = RecurringTransactionsDictionary.ContainsKey(transferTransactionID.Value);
            dictionary = parentIsRecurring ? RecurringTransactionsDictionary : TransactionsDictionary;
        }

        // The counterpart's own links are cleared before it is removed.
        counterpart.TransferTransactionID = null;
        counterpart.LinkedAccountID = null;

        _financeData.EnsureLists();
        if (parentIsRecurring)
        {
            // The row leaves both the list and the dictionary by ID so they stay in step.
            _financeData.RecurringTransactions.RemoveAll(item => item.ID == transferTransactionID.Value);
            RecurringTransactionsDictionary.Remove(transferTransactionID.Value);
        }
        else
        {
            _financeData.Transactions.RemoveAll(item => item.ID == transferTransactionID.Value);
            TransactionsDictionary.Remove(transferTransactionID.Value);
        }
    }

    private IReadOnlyList<string> GetSubCategoryNamesUnlocked(int parentID)
    {
        // Only direct children of the given parent are listed, roots and nameless ones excluded,
        // de-duplicated and sorted case-insensitively.
        return CategoriesDictionary.Values
            .Where(category => category.ParentCategoryID == parentID && !IsRootCategory(category))
            .Select(CategoryDisplayName)
            .Where(name => name is not null)!
            .Cast<string>()
            .Distinct(StringComparer.CurrentCultureIgnoreCase)
            .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    private bool IsMainCategory(Category category)
    {
        if (IsRootCategory(category))
        {
            return false;
        }

        // A category is main when it is not a root and its parent is null, zero, unknown or a
        // root: in root R, then A under R, then B under A, only A is main.
        return category.ParentCategoryID is null or 0 || !CategoriesDictionary.TryGetValue(category.ParentCategoryID.Value, out var parent) || IsRootCategory(parent);
    }

    private bool IsRevenueCategory(Category category)
    {
        // The walk's result is used when there is one, else the category itself.
        var root = GetRootCategory(category) ?? category;

        // Income words are tested before expense words at each stage, so a name with both counts
        // as revenue.
        if (LooksLikeIncome(CategoryDisplayName(root)))
        {
            return true;
        }

        if (LooksLikeExpense(CategoryDisplayName(root)))
        {
            return false;
        }

        // The type comes from the root's type ID, falling back to the category's own; its names
        // are checked by keyword, then code 0 means revenue and 1 expenditure.
        var type = FindCategoryType(root.CategoryTypeID) ?? FindCategoryType(category.CategoryTypeID);
        if (type is not null)
        {
            if (LooksLikeIncome(type.FullName) || LooksLikeIncome(type.FullAlt))
            {
                return true;
            }

            if (LooksLikeExpense(type.FullName) || LooksLikeExpense(type.FullAlt))
            {
                return false;
            }

            if (type.CategoryTypeCode == 0)
            {
                return true;
            }

            if (type.CategoryTypeCode == 1)
            {
                return false;
            }
        }

        // Without a decision above, Type 1 on the category or its root marks revenue.
        return category.Type == 1 || root.Type == 1;
    }

    private Category GetRootCategory(Category category)
    {
        var visited = new HashSet<int>();
        Category? current = category;
        // Stops at a root, at a category with no parent, or on a repeated ID, returning the
        // category reached; an unknown parent ID gives null.
        while (current is not null)
        {
            if (IsRootCategory(current))
            {
                return current;
            }

            if (current.ParentCategoryID is null or 0 || !visited.Add(current.ID))
            {
                return current;
            }

            if (!CategoriesDictionary.TryGetValue(current.ParentCategoryID.Value, out current))
            {
                return null!;
            }
        }

        return null!;
    }

    private CategoryType? FindCategoryType(int? categoryTypeID)
    {
        // A null or zero ID or no type list gives null; otherwise a linear search by ID.
        if (categoryTypeID is null or 0 || _financeData?.CategoryTypes is null)
        {
            return null;
        }

        foreach (var type in _financeData.CategoryTypes)
        {
            if (type.ID == categoryTypeID.Value)
            {
                return type;
            }
        }

        return null;
    }

    private int? ResolveCategoryIdUnlocked(string mainName, string? subName)
    {
        // Exact main/sub match comes first; a subcategory that was given but failed is not
        // retried.
        var byParts = FindCategoryIdByParts(mainName, subName);
        if (byParts is not null)
        {
            return byParts;
        }

        if (!string.IsNullOrWhiteSpace(subName))
        {
            return null;
        }

        // With no subcategory given, the name may belong to a subcategory of a main category.
        return FindChildCategoryIdByNameUnlocked(mainName);
    }

    /// <summary>
    /// Returns the subcategory with this name whose main category sorts first.
    /// </summary>
    private int? FindChildCategoryIdByNameUnlocked(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();
        int? best = null;
        string? bestMainName = null;

        foreach (var category in CategoriesDictionary.Values)
        {
            // Only direct children of main categories qualify.
            if (IsRootCategory(category) || IsMainCategory(category))
            {
                continue;
            }

            if (!NamesMatch(CategoryDisplayName(category), name))
            {
                continue;
            }

            if (category.ParentCategoryID is null ||
                !CategoriesDictionary.TryGetValue(category.ParentCategoryID.Value, out var parent) ||
                !IsMainCategory(parent))
            {
                continue;
            }

            var parentName = CategoryDisplayName(parent);
            // The strict less-than keeps the first candidate found when two parents have equal
            // names; "Fuel" under "Travel" and under "Car" resolves to the one under "Car".
            if (best is null || StringComparer.CurrentCultureIgnoreCase.Compare(parentName, bestMainName) < 0)
            {
                best = category.ID;
                bestMainName = parentName;
            }
        }

        return best;
    }

    private int? FindCategoryIdByParts(string mainName, string? subName)
    {
        // No match for the main name means no match at all.
        var mainID = FindMainCategoryIdByName(mainName);
        if (mainID is null)
        {
            return null;
        }

        // A blank subcategory resolves to the main category itself.
        if (string.IsNullOrWhiteSpace(subName))
        {
            return mainID;
        }

        subName = subName.Trim();
        foreach (var category in CategoriesDictionary.Values)
        {
            // A deeper category counts under the main category it descends from, as the edit
            // state names it with that main category.
            var parentID = category.ParentCategoryID;
            var visited = new HashSet<int>();
            // The climb passes through non-main ancestors and stops at mainID, at another main
            // category, on a cycle or at an unknown parent, so a grandchild of the main category
            // still matches.
            while (parentID is { } id && id != mainID && visited.Add(id)
                   && CategoriesDictionary.TryGetValue(id, out var parent) && !IsMainCategory(parent))
            {
                parentID = parent.ParentCategoryID;
            }

            if (parentID != mainID)
            {
                continue;
            }

            // The first match in enumeration order is returned.
            if (NamesMatch(CategoryDisplayName(category), subName))
            {
                return category.ID;
            }
        }

        return null;
    }

    private int? FindMainCategoryIdByName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();
        foreach (var category in CategoriesDictionary.Values)
        {
            if (!IsMainCategory(category))
            {
                continue;
            }

            if (NamesMatch(CategoryDisplayName(category), name))
            {
                return category.ID;
            }
        }

        return null;
    }

    private int? FindTransferAccountIdByName(string? name, int currentAccountID)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        name = name.Trim();
        // Closed accounts are not skipped here; name or alias may match.
        foreach (var account in AccountsDictionary.Values)
        {
            if (account.ID == currentAccountID)
            {
                continue;
            }

            if (NamesMatch(account.Name, name) || NamesMatch(account.Alias, name))
            {
                return account.ID;
            }
        }

        return null;
    }

    private string? FormatAccountNameUnlocked(int? accountID)
    {
        if (accountID is null or 0 || !AccountsDictionary.TryGetValue(accountID.Value, out var account))
        {
            return null;
        }

        // The account name is preferred, the alias used when the name is empty.
        return NullIfEmpty(account.Name) ?? NullIfEmpty(account.Alias);
    }

    private string? CategoryDisplayName(Category? category)
    {
        if (category is null)
        {
            return null;
        }

        // FullName is preferred; with both empty the category has no display name and is skipped
        // by callers that filter nulls.
        return NullIfEmpty(category.FullName) ?? NullIfEmpty(category.Alias);
    }

    private int NextSplitId()
    {
        var max = 0;
        MaxSplitId(TransactionsDictionary.Values, ref max);
        MaxSplitId(RecurringTransactionsDictionary.Values, ref max);
        // With no splits anywhere this returns 1.
        return max + 1;
    }

    private static void MaxSplitId(IEnumerable<Transaction> transactions, ref int max)
    {
        foreach (var transaction in transactions)
        {
            if (transaction.Splits is null)
            {
                continue;
            }

            foreach (var split in transaction.Splits)
            {
                if (split.ID > max)
                {
                    max = split.ID;
                }
            }
        }
    }

    private static bool HasSplitLines(IReadOnlyList<RegisterSplitEdit>? lines)
    {
        if (lines is null)
        {
            return false;
        }

        foreach (var line in lines)
        {
            if (!IsEmptySplitLine(line))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsEmptySplitLine(RegisterSplitEdit line)
    {
        if (line is null)
        {
            // A null line counts as empty; a line with only a purpose is not empty.
            return true;
        }

        return string.IsNullOrWhiteSpace(line.CategoryName) &&
               string.IsNullOrWhiteSpace(line.SubCategoryName) &&
               string.IsNullOrWhiteSpace(line.Amount) &&
               string.IsNullOrWhiteSpace(line.Purpose);
    }

    private static bool LooksLikeIncome(string? text)
    {
        return ContainsNormalized(text, "income", "einnahme", "einnahmen", "revenu", "revenus", "recette", "recettes", "entrata", "entrate", "revenue", "inkomst");
    }

    private static bool LooksLikeExpense(string? text)
    {
        return ContainsNormalized(text, "expense", "expenses", "ausgabe", "ausgaben", "depense", "depenses", "uscita", "uscite", "expenditure", "expenditures", "spesa", "spese");
    }

    private static bool ContainsNormalized(string? text, params string[] tokens)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // Text is trimmed, lowercased and stripped of the listed accents, so "Dépenses" becomes
        // "depenses".
        var normalized = text.Trim().ToLowerInvariant()
            .Replace("é", "e", StringComparison.Ordinal)
            .Replace("è", "e", StringComparison.Ordinal)
            .Replace("ê", "e", StringComparison.Ordinal)
            .Replace("ä", "a", StringComparison.Ordinal)
            .Replace("ö", "o", StringComparison.Ordinal)
            .Replace("ü", "u", StringComparison.Ordinal);

        foreach (var token in tokens)
        {
            // Tokens match as substrings, so "Revenues" matches "revenue" and a token inside a
            // longer word also counts.
            if (normalized.IndexOf(token, StringComparison.Ordinal) >= 0)
            {
                return true;
            }
        }

        return false;
    }

    private bool MatchesRegisterFilter(Transaction transaction, RegisterFilter filter)
    {
        // A null filter or one with nothing set matches every transaction.
        if (filter is null || !filter.HasAny)
        {
            return true;
        }

        // The checks short-circuit, so later columns are skipped once one fails.
        return MatchesDate(transaction, filter.Date) &&
               MatchesRecipient(transaction, filter.Recipient) &&
               MatchesCategory(transaction, filter.Category) &&
               MatchesPurpose(transaction, filter.Purpose) &&
               MatchesPayment(transaction, filter.Payment) &&
               MatchesDeposit(transaction, filter.Deposit);
    }

    private static bool MatchesDate(Transaction transaction, RegisterColumnFilter filter)
    {
        if (filter is null || !filter.IsActive)
        {
            return true;
        }

        // Dates compare by day only; the exact date and both bounds are inclusive.
        var value = transaction.Date.Date;
        if (filter.ExactDate is not null && value != filter.ExactDate.Value)
        {
            return false;
        }

        if (filter.FromDate is not null && value < filter.FromDate.Value)
        {
            return false;
        }

        if (filter.ToDate is not null && value > filter.ToDate.Value)
        {
            return false;
        }

        return true;
    }

    private bool MatchesRecipient(Transaction transaction, RegisterColumnFilter filter)
    {
        if (filter is null || string.IsNullOrWhiteSpace(filter.Text))
        {
            return true;
        }

        // A blank search text matches all; otherwise the payee's formatted name is searched.
        return ContainsText(filter.Text, FormatPayeeName(transaction.PayeeID));
    }
}
