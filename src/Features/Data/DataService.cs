/*
 * Account and category editing against the loaded finance data: each public method takes
 * `_dataLock`, checks and changes the in-memory lists and their lookup dictionaries, and then
 * calls `NotifyModified` and logs after releasing the lock. Helpers whose names end in `Unlocked`
 * assume the caller already holds the lock. Saves and moves report a failure through an error key
 * and a field name, and return false without changing anything. Deleting an account cascades
 * through every record that references it. Deleting a category in use first moves its references
 * to another category. Categories form a tree: a root for each revenue or expenditure group, main
 * categories at level 1, and subcategories one level below.
 */
using Microsoft.Extensions.Logging;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Data.Import;
using LorsaLio.LocalMoney.Features.ExceptionHandler;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Features.UserSettings;

namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService : IDataService
{
	private readonly ILogger<DataService> _logger;
	private readonly IExceptionHandlerService _exceptionHandlerService;
	private readonly IUserSettingsService _userSettingsService;
	private readonly IFinanceStore _financeStore;
	private readonly IMoney97Importer _money97Importer;
	private readonly IMultiLanguageService _multiLanguageService;
	/// <summary>
	/// Null until a document is loaded; every public method here returns false or an empty result
	/// while it is null.
	/// </summary>
	private FinanceData? _financeData;
	private string? _documentPassword;
	private bool _isDirty;
	private bool _wasDirty;
	private int? _registerEditTransactionId;

	/// <summary>
	/// Validation runs in order (opening balance, credit limit, name), so only the first failure is
	/// reported. A null edit becomes an empty one, which then fails one of those checks.
	/// </summary>
	public bool TrySaveAccount(AccountEdit edit, out Account? saved, out string? errorKey, out string? field)
	{
		saved = null;
		errorKey = null;
		field = null;
		if (edit is null)
		{
			edit = new AccountEdit();
		}

		lock (_dataLock)
		{
			if (_financeData is null)
			{
				return false;
			}

			if (!edit.InitialAmountValid)
			{
				errorKey = "accounts/validation/openingBalanceInvalid";
				field = "InitialAmount";
				return false;
			}

			if (!edit.LimitAmountValid)
			{
				errorKey = "accounts/validation/creditLimitInvalid";
				field = "LimitAmount";
				return false;
			}

			var name = NullIfEmpty(edit.Name);
			if (name is null)
			{
				errorKey = "accounts/validation/nameRequired";
				field = "Name";
				return false;
			}

			// Any ID of zero or below means create. A positive ID that is not in the dictionary
			// fails without an error key.
			var isNew = edit.ID <= 0;
			Account account;
			if (isNew)
			{
				account = new Account { ID = NextAccountId() };
			}
			else if (!AccountsDictionary.TryGetValue(edit.ID, out account!))
			{
				return false;
			}

			account.Name = name;
			account.Alias = NullIfEmpty(edit.Alias);
			account.AccountNumber = NullIfEmpty(edit.AccountNumber);
			account.Comment = NullIfEmpty(edit.Comment);
			account.OpenDate = edit.OpenDate;
			// If the amount was not specified, the stored value is kept; for a new account that is
			// whatever the new `Account` starts with.
			account.InitialAmount = edit.InitialAmountSpecified ? edit.InitialAmount : account.InitialAmount;
			account.LimitAmount = edit.LimitAmountSpecified ? edit.LimitAmount : account.LimitAmount;
			account.IsFavorite = edit.IsFavorite;
			account.IsClosed = edit.IsClosed;
			// The close date is dropped whenever the account is not marked closed, so reopening an
			// account clears it.
			account.CloseDate = edit.IsClosed ? edit.CloseDate : null;
			// A currency ID of 0, or one not present in the currencies dictionary, is stored as
			// null.
			account.CurrencyID = ResolveCurrencyUnlocked(edit.CurrencyID);

			// The list is ensured before the add, since a freshly loaded document may have null
			// lists.
			_financeData.EnsureLists();
			if (isNew)
			{
				_financeData.Accounts.Add(account);
				AccountsDictionary[account.ID] = account;
			}

			// Balances are recalculated after every save, because the opening balance or limit may
			// have changed.
			RecalculateAccounts();
			saved = account;
		}

		NotifyModified();
		_logger.LogInformation(edit.ID <= 0 ? "Created account" : "Updated account");
		return true;
	}

	public bool TryDeleteAccount(int id)
	{
		// Dependents are removed before the account itself, in this order: register transactions,
		// recurring entries, lots, portfolio records, position statements, then import rules
		// targeting it. Other accounts only lose their related-account link.
		lock (_dataLock)
		{
			if (_financeData is null || id <= 0 || !AccountsDictionary.ContainsKey(id))
			{
				return false;
			}

			_financeData.EnsureLists();
			var registerTransactionIds = TransactionIdsForAccountUnlocked(TransactionsDictionary, id);
			DeleteRegisterTransactionsUnlocked(registerTransactionIds);
			DeleteRecurringForAccountUnlocked(id);
			_financeData.Lots.RemoveAll(lot => lot.AccountID == id);
			_financeData.PortfolioRecords.RemoveAll(record => record.AccountID == id);
			_financeData.PositionStatements.RemoveAll(statement => statement.AccountID == id);
			foreach (var account in AccountsDictionary.Values)
			{
				if (account.RelatedAccountID == id)
				{
					account.RelatedAccountID = null;
				}
			}

			_financeData.ImportRules.RemoveAll(rule => rule.DestinationAccountID == id);
			_financeData.Accounts.RemoveAll(account => account.ID == id);
			AccountsDictionary.Remove(id);
			// Any transaction being edited in the register may have just been deleted, so the edit
			// reference is cleared.
			_registerEditTransactionId = null;
			RecalculateAccounts();
		}

		NotifyModified();
		_logger.LogInformation("Deleted account");
		return true;
	}

	/// <summary>
	/// Collects transactions where the account is either the owner or the linked side, so both
	/// halves of a transfer are found.
	/// </summary>
	private static List<int> TransactionIdsForAccountUnlocked(Dictionary<int, Transaction> dictionary, int accountID)
	{
		var ids = new List<int>();
		foreach (var transaction in dictionary.Values)
		{
			if (transaction.AccountID == accountID || transaction.LinkedAccountID == accountID)
			{
				ids.Add(transaction.ID);
			}
		}

		return ids;
	}

	/// <summary>
	/// Besides entries that touch the account, removes each transfer counterpart named by
	/// `TransferTransactionID`. For example, matches {4} with transfer ID 9 become {4, 9}.
	/// </summary>
	private void DeleteRecurringForAccountUnlocked(int accountID)
	{
		var toRemove = new HashSet<int>();
		foreach (var recurring in RecurringTransactionsDictionary.Values)
		{
			if (recurring.AccountID == accountID || recurring.LinkedAccountID == accountID)
			{
				toRemove.Add(recurring.ID);
			}
		}

		// Iterates a copy because the loop adds to `toRemove`, and changing a `HashSet` while
		// enumerating it throws. Counterparts are not followed a second level.
		foreach (var id in new List<int>(toRemove))
		{
			if (RecurringTransactionsDictionary.TryGetValue(id, out var recurring)
				&& recurring.TransferTransactionID is { } transferId
				&& transferId != 0)
			{
				toRemove.Add(transferId);
			}
		}

		foreach (var id in toRemove)
		{
			RemoveRecurringUnlocked(id);
		}
	}

	private int? ResolveCurrencyUnlocked(int? currencyID)
	{
		if (currencyID is null || currencyID.Value == 0)
		{
			return null;
		}

		return CurrenciesDictionary.ContainsKey(currencyID.Value) ? currencyID : null;
	}

	private int NextAccountId()
	{
		// The next ID is derived from both the dictionary keys and the account list.
		return NextIdFrom(AccountsDictionary.Keys, _financeData?.Accounts, account => account.ID);
	}
	public IReadOnlyList<CategoryListRow> GetCategoryListRows()
	{
		lock (_dataLock)
		{
			var rows = new List<CategoryListRow>();
			if (_financeData is null)
			{
				return rows;
			}

			// Expenditure groups are listed before revenue groups, and each starts with a header
			// row.
			AddCategoryGroupUnlocked(rows, isRevenue: false);
			AddCategoryGroupUnlocked(rows, isRevenue: true);
			return rows;
		}
	}

	public Category? GetCategory(int id)
	{
		lock (_dataLock)
		{
			CategoriesDictionary.TryGetValue(id, out var category);
			return category;
		}
	}

	/// <summary>
	/// Counts transactions plus recurring entries. Import rules are counted separately by
	/// `CountCategoryImportRules`.
	/// </summary>
	public int CountCategoryUsages(int categoryID)
	{
		lock (_dataLock)
		{
			return CountCategoryUsagesUnlocked(categoryID);
		}
	}

	public int CountCategoryImportRules(int categoryID)
	{
		lock (_dataLock)
		{
			return CountCategoryImportRulesUnlocked(categoryID);
		}
	}

	public bool TrySaveCategory(CategoryEdit edit, out Category? saved, out string? errorKey, out string? field)
	{
		saved = null;
		errorKey = null;
		field = null;
		if (edit is null)
		{
			edit = new CategoryEdit();
		}

		lock (_dataLock)
		{
			if (_financeData is null)
			{
				return false;
			}

			// The name is trimmed, so a whitespace-only name is rejected only if `NullIfEmpty`
			// turns it into null.
			var name = NullIfEmpty(edit.Name)?.Trim();
			if (name is null)
			{
				errorKey = "categories/validation/nameRequired";
				field = "Name";
				return false;
			}

			var isNew = edit.ID <= 0;
			Category category;
			if (isNew)
			{
				// A new subcategory takes its group type from its parent. The parent may be a
				// subcategory, in which case its main category is used (see
				// `TryResolveSubParentUnlocked`).
				if (edit.IsSub)
				{
					if (!TryResolveSubParentUnlocked(edit.ParentCategoryID, out var parent))
					{
						return false;
					}

					if (CategoryNameTakenUnlocked(name, parent.ID, 0, isMain: false))
					{
						errorKey = "categories/validation/nameDuplicate";
						field = "Name";
						return false;
					}

					category = new Category
					{
						ID = NextCategoryId(),
						FullName = name,
						ParentCategoryID = parent.ID,
						Level = (parent.Level ?? 1) + 1,
						CategoryTypeID = parent.CategoryTypeID,
						Type = parent.Type
					};
				}
				else
				{
					// Main-category names must be unique across all main categories of both
					// groups, not only within the chosen group.
					if (CategoryNameTakenUnlocked(name, 0, 0, isMain: true))
					{
						errorKey = "categories/validation/nameDuplicate";
						field = "Name";
						return false;
					}

					var root = ResolveGroupRootUnlocked(edit);
					category = new Category
					{
						ID = NextCategoryId(),
						FullName = name,
						ParentCategoryID = root.ID,
						Level = 1,
						CategoryTypeID = root.CategoryTypeID,
						Type = root.Type
					};
				}

				_financeData.EnsureLists();
				_financeData.Categories.Add(category);
				CategoriesDictionary[category.ID] = category;
			}
			else
			{
				// Roots cannot be renamed. An unknown ID fails without an error key.
				if (!CategoriesDictionary.TryGetValue(edit.ID, out category!) || IsRootCategory(category))
				{
					return false;
				}

				var isMain = IsMainCategory(category);
				var parentId = category.ParentCategoryID ?? 0;
				// A rename is checked against siblings under the same parent, or against all main
				// categories when this is a main one; the category's own ID is excluded.
				if (CategoryNameTakenUnlocked(name, parentId, category.ID, isMain))
				{
					errorKey = "categories/validation/nameDuplicate";
					field = "Name";
					return false;
				}

				category.FullName = name;
			}

			saved = category;
		}

		NotifyModified();
		_logger.LogInformation(edit.ID <= 0 ? "Created category" : "Updated category");
		return true;
	}

	public bool TryMoveCategory(int id, int newParentCategoryID, out string? errorKey)
	{
		errorKey = null;
		lock (_dataLock)
		{
			if (_financeData is null || id <= 0 || !CategoriesDictionary.TryGetValue(id, out var category))
			{
				return false;
			}

			// Only subcategories can be moved, and only to a main category.
			if (IsRootCategory(category) || IsMainCategory(category))
			{
				errorKey = "categories/validation/moveOnlySub";
				return false;
			}

			if (newParentCategoryID <= 0 || !CategoriesDictionary.TryGetValue(newParentCategoryID, out var newParent))
			{
				errorKey = "categories/validation/parentRequired";
				return false;
			}

			if (!IsMainCategory(newParent) || newParent.ID == id)
			{
				errorKey = "categories/validation/parentRequired";
				return false;
			}

			// Moving a category to its current parent succeeds but returns before
			// `NotifyModified`, so nothing is marked changed.
			if (category.ParentCategoryID == newParent.ID)
			{
				return true;
			}

			var name = CategoryDisplayName(category);
			if (name is not null && CategoryNameTakenUnlocked(name, newParent.ID, id, isMain: false))
			{
				errorKey = "categories/validation/nameDuplicate";
				return false;
			}

			category.ParentCategoryID = newParent.ID;
			// Level, type ID and type are copied from the new parent, so a move can change the
			// category's group between revenue and expenditure.
			category.Level = (newParent.Level ?? 1) + 1;
			category.CategoryTypeID = newParent.CategoryTypeID;
			category.Type = newParent.Type;
		}

		NotifyModified();
		_logger.LogInformation("Moved category");
		return true;
	}

	public bool TryDeleteCategory(int id, int? moveToCategoryID, out string? errorKey)
	{
		errorKey = null;
		lock (_dataLock)
		{
			if (_financeData is null || id <= 0 || !CategoriesDictionary.TryGetValue(id, out var category) || IsRootCategory(category))
			{
				return false;
			}

			// Categories with children must be emptied first, because their subcategories are not
			// reassigned here.
			if (HasCategoryChildrenUnlocked(id))
			{
				errorKey = "categories/validation/hasChildren";
				return false;
			}

			// Usage includes transactions, recurring entries and import rules. A move target of
			// zero or below counts as none, and the target must exist, differ from `id` and not be
			// a root. For example, 3 uses with `moveToCategoryID` 0 gives `destinationRequired`.
			var usage = CountCategoryUsagesUnlocked(id) + CountCategoryImportRulesUnlocked(id);
			var reassignTo = moveToCategoryID is > 0 ? moveToCategoryID : null;
			if (usage > 0)
			{
				if (reassignTo is null || reassignTo.Value == id
					|| !CategoriesDictionary.TryGetValue(reassignTo.Value, out var destination)
					|| IsRootCategory(destination))
				{
					errorKey = "categories/validation/destinationRequired";
					return false;
				}

				ReassignCategoryUnlocked(id, reassignTo.Value);
			}

			_financeData.EnsureLists();
			_financeData.Categories.RemoveAll(item => item.ID == id);
			CategoriesDictionary.Remove(id);
		}

		NotifyModified();
		_logger.LogInformation("Deleted category");
		return true;
	}

	private void AddCategoryGroupUnlocked(List<CategoryListRow> rows, bool isRevenue)
	{
		rows.Add(new CategoryListRow { IsHeader = true, IsRevenue = isRevenue });
		// Sorted by display name using current-culture, case-insensitive comparison, with ties
		// broken by ID so the order is stable.
		var mainCategories = CategoriesDictionary.Values
			.Where(category => IsMainCategory(category) && IsRevenueCategory(category) == isRevenue)
			.OrderBy(category => CategoryDisplayName(category) ?? string.Empty, StringComparer.CurrentCultureIgnoreCase)
			.ThenBy(category => category.ID)
			.ToList();

		foreach (var main in mainCategories)
		{
			rows.Add(ToListRowUnlocked(main, isSub: false, isRevenue, parentCategoryID: null));
			// Subcategory rows inherit the group flag of their main category rather than testing
			// their own type.
			var subs = CategoriesDictionary.Values
				.Where(category => category.ParentCategoryID == main.ID && !IsRootCategory(category))
				.OrderBy(category => CategoryDisplayName(category) ?? string.Empty, StringComparer.CurrentCultureIgnoreCase)
				.ThenBy(category => category.ID)
				.ToList();
			foreach (var sub in subs)
			{
				rows.Add(ToListRowUnlocked(sub, isSub: true, isRevenue, main.ID));
			}
		}
	}

	private CategoryListRow ToListRowUnlocked(Category category, bool isSub, bool isRevenue, int? parentCategoryID)
	{
		return new CategoryListRow
		{
			ID = category.ID,
			Name = CategoryDisplayName(category),
			IsSub = isSub,
			IsRevenue = isRevenue,
			ParentCategoryID = parentCategoryID,
			HasChildren = HasCategoryChildrenUnlocked(category.ID)
		};
	}

	/// <summary>
	/// Accepts a main category, or a subcategory whose parent is a main category; in the latter
	/// case the new category becomes its sibling. Anything deeper, or a missing or non-positive ID,
	/// fails.
	/// </summary>
	private bool TryResolveSubParentUnlocked(int? parentCategoryID, out Category parent)
	{
		parent = null!;
		if (!parentCategoryID.HasValue || parentCategoryID.Value <= 0)
		{
			return false;
		}

		if (!CategoriesDictionary.TryGetValue(parentCategoryID.Value, out parent!))
		{
			return false;
		}

		if (IsMainCategory(parent))
		{
			return true;
		}

		if (parent.ParentCategoryID is { } grandParentId
			&& CategoriesDictionary.TryGetValue(grandParentId, out var grandParent)
			&& IsMainCategory(grandParent))
		{
			parent = grandParent;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Puts the new main category under the root of the template category when that resolves to a
	/// root. Otherwise it uses the root for the requested group, creating that root if needed.
	/// </summary>
	private Category ResolveGroupRootUnlocked(CategoryEdit edit)
	{
		if (edit.TemplateCategoryID is > 0
			&& CategoriesDictionary.TryGetValue(edit.TemplateCategoryID.Value, out var template))
		{
			var root = GetRootCategory(template);
			if (root is not null && IsRootCategory(root))
			{
				return root;
			}
		}

		return EnsureGroupRootUnlocked(edit.IsRevenue);
	}

	private Category EnsureGroupRootUnlocked(bool isRevenue)
	{
		// Returns the first matching root in dictionary order, so with duplicate roots the choice
		// is not fixed by ID.
		foreach (var category in CategoriesDictionary.Values)
		{
			if (IsRootCategory(category) && IsRevenueCategory(category) == isRevenue)
			{
				return category;
			}
		}

		// The created root has `Type` 1 for revenue and 0 for expenditure, level 0 and no parent.
		// Its `CategoryTypeID` is left at the default.
		var root = new Category
		{
			ID = NextCategoryId(),
			FullName = isRevenue ? "Revenues" : "Expenditures",
			Level = 0,
			ParentCategoryID = null,
			Type = isRevenue ? 1 : 0
		};
		_financeData!.EnsureLists();
		_financeData.Categories.Add(root);
		CategoriesDictionary[root.ID] = root;
		return root;
	}

	private bool CategoryNameTakenUnlocked(string name, int parentCategoryID, int excludeId, bool isMain)
	{
		// A blank name never counts as taken.
		if (string.IsNullOrWhiteSpace(name))
		{
			return false;
		}

		name = name.Trim();
		foreach (var category in CategoriesDictionary.Values)
		{
			// The ID 0 passed for a new category excludes nothing, assuming IDs start above zero.
			if (category.ID == excludeId || IsRootCategory(category))
			{
				continue;
			}

			if (isMain)
			{
				if (!IsMainCategory(category))
				{
					continue;
				}
			}
			else if (category.ParentCategoryID != parentCategoryID)
			{
				continue;
			}

			if (NamesMatch(CategoryDisplayName(category), name))
			{
				return true;
			}
		}

		return false;
	}

	private bool HasCategoryChildrenUnlocked(int categoryID)
	{
		foreach (var category in CategoriesDictionary.Values)
		{
			if (category.ParentCategoryID == categoryID)
			{
				return true;
			}
		}

		return false;
	}

	private int CountCategoryUsagesUnlocked(int categoryID)
	{
		if (categoryID <= 0)
		{
			return 0;
		}

		var count = 0;
		// A transaction counts once even when several of its splits use the category.
		foreach (var transaction in TransactionsDictionary.Values)
		{
			if (TransactionUsesCategory(transaction, categoryID))
			{
				count++;
			}
		}

		foreach (var transaction in RecurringTransactionsDictionary.Values)
		{
			if (TransactionUsesCategory(transaction, categoryID))
			{
				count++;
			}
		}

		return count;
	}

	private static bool TransactionUsesCategory(Transaction transaction, int categoryID)
	{
		if (transaction.CategoryID == categoryID)
		{
			return true;
		}

		if (transaction.Splits is null)
		{
			return false;
		}

		foreach (var split in transaction.Splits)
		{
			if (split.CategoryID == categoryID)
			{
				return true;
			}
		}

		return false;
	}

	private int CountCategoryImportRulesUnlocked(int categoryID)
	{
		if (categoryID <= 0 || _financeData?.ImportRules is null)
		{
			return 0;
		}

		return _financeData.ImportRules.Count(rule =>
			rule.SourceCategoryID == categoryID || rule.DestinationCategoryID == categoryID);
	}

	/// <summary>
	/// Rewrites the main category and each split in both transaction sets, then rewrites the source
	/// and destination of import rules.
	/// </summary>
	private void ReassignCategoryUnlocked(int fromId, int toId)
	{
		ReassignCategoryInUnlocked(TransactionsDictionary.Values, fromId, toId);
		ReassignCategoryInUnlocked(RecurringTransactionsDictionary.Values, fromId, toId);
		if (_financeData?.ImportRules is null)
		{
			return;
		}

		foreach (var rule in _financeData.ImportRules)
		{
			if (rule.SourceCategoryID == fromId)
			{
				rule.SourceCategoryID = toId;
			}

			if (rule.DestinationCategoryID == fromId)
			{
				rule.DestinationCategoryID = toId;
			}
		}
	}

	private static void ReassignCategoryInUnlocked(IEnumerable<Transaction> transactions, int fromId, int toId)
	{
		foreach (var transaction in transactions)
		{
			if (transaction.CategoryID == fromId)
			{
				transaction.CategoryID = toId;
			}

			if (transaction.Splits is null)
			{
				continue;
			}

			foreach (var split in transaction.Splits)
			{
				if (split.CategoryID == fromId)
				{
					split.CategoryID = toId;
				}
			}
		}
	}

	private int NextCategoryId()
	{
		return NextIdFrom(CategoriesDictionary.Keys, _financeData?.Categories, category => category.ID);
	}

}
