using System.Collections.ObjectModel;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.Data.Import;

namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Represents the Data API for LocalMoney.
/// </summary>
public interface IDataService
{
    /// <summary>
    /// Gets whether there is an open document.
    /// </summary>
    bool HasDocument { get; }

    /// <summary>
    /// Gets the file system path of the active document.
    /// </summary>
    string? CurrentPath { get; }

    /// <summary>
    /// Gets the recently opened document list from the store.
    /// </summary>
    IReadOnlyList<string> RecentDocumentPaths { get; }

    /// <summary>
    /// Gets the accounts from the live entity state.
    /// </summary>
    ReadOnlyCollection<Account> Accounts { get; }

    /// <summary>
    /// Gets an account by identity.
    /// </summary>
    Account GetAccount(int id);

    /// <summary>
    /// Gets the currencies from the live entity state.
    /// </summary>
    IReadOnlyList<Currency> Currencies { get; }

    /// <summary>
    /// Gets one window of non-template transactions for a register, with the transaction
    /// filter applied and paging. <paramref name="total"/> is the filtered count across all
    /// pages.
    /// </summary>
    List<Transaction> GetFilteredAndSortedTransactions(int accountID, TransactionsSort sort,
        RegisterFilter filter, int skip, int take, out int total);

    /// <summary>
    /// Gets the number of non-template transactions in a register.
    /// </summary>
    int GetTransactionCount(int accountID);

    /// <summary>
    /// Gets the zero-based index of transaction <paramref name="transactionID"/> in that
    /// register's (sorted and filtered) list; <paramref name="total"/> is the filtered count.
    /// </summary>
    int GetRegisterIndex(int accountID, TransactionsSort sort, RegisterFilter filter,
        int transactionID, out int total);

    /// <summary>
    /// Gets whether the transaction is its account's latest.
    /// </summary>
    bool IsLatestInAccount(int transactionID);

    /// <summary>
    /// Gets the balance of every account as of the end of a day.
    /// </summary>
    IReadOnlyDictionary<int, decimal> GetBalancesAsOf(DateTime day);

    /// <summary>
    /// Gets the code of a currency.
    /// </summary>
    string? GetCurrencyCode(int? currencyID);

    /// <summary>
    /// Gets a transaction by identity.
    /// </summary>
    Transaction GetTransaction(int id);

    /// <summary>
    /// Gets the document settings.
    /// </summary>
    DocumentSettings DocumentSettings { get; }

    /// <summary>
    /// Validates and applies the document settings screen's save: the currency table,
    /// the two cash-entry requirements, and the backup settings. Returns false with the
    /// message key and any invalid currency row index.
    /// </summary>
    bool TrySaveDocumentSettings(IReadOnlyList<CurrencyEdit> currencies,
        bool recipientRequired, bool mainCategoryRequired, bool backupOnExit,
        bool backupKeepOldVersions, string? backupPath, out string? errorKey,
        out int? invalidCurrencyIndex);

    /// <summary>
    /// Returns the document's committed settings from the store. Null while no document is open.
    /// </summary>
    DocumentSettings? GetCommittedSettings();

    /// <summary>
    /// Saves just the backup settings to the committed document. Returns false with the
    /// message key for invalid settings.
    /// </summary>
    bool TryCommitBackupSettings(bool backupOnExit, bool keepOldVersions, string? backupPath,
        bool updatePath, out string? errorKey);

    /// <summary>
    /// Returns false with a message key and the offending field name when the edit is invalid;
    /// saved is set only on success.
    /// </summary>
    bool TrySaveAccount(AccountEdit edit, out Account? saved, out string? errorKey, out string? field);

    /// <summary>
    /// Returns false when the account cannot be deleted.
    /// </summary>
    bool TryDeleteAccount(int id);

    /// <summary>
    /// Whether any account uses a currency.
    /// </summary>
    bool IsCurrencyInUse(int currencyID);

    /// <summary>
    /// Updates a register row: header fields and, for non-splits, the single.
    /// </summary>
    bool TryUpdateRegisterTransaction(int id, RegisterTransactionEdit edit,
        out string? errorKey, out string? field, out string? confirmField);

    /// <summary>
    /// Replaces a split transaction's parts.
    /// </summary>
    bool TryUpdateRegisterSplits(int id, IReadOnlyList<RegisterSplitEdit> splits,
        out string? errorKey, out string? field);

    /// <summary>
    /// Creates a transaction from a new register row (single or split).
    /// </summary>
    bool TryCreateRegisterTransaction(RegisterTransactionEdit edit, out Transaction? created,
        out string? errorKey, out string? field, out string? confirmField);

    /// <summary>
    /// Deletes transactions by identity (and their splits). Returns the count removed.
    /// </summary>
    int DeleteRegisterTransactions(IReadOnlyCollection<int> ids);

    /// <summary>
    /// Moves transactions to another account. Returns false with an error key when they
    /// cannot be moved; otherwise returns the count via <paramref name="moved"/>.
    /// </summary>
    bool TryMoveRegisterTransactions(IReadOnlyCollection<int> ids, int accountID,
        out int moved, out string? errorKey);

    /// <summary>
    /// Combines several transactions into the one with <paramref name="anchorId"/>.
    /// Returns false with an error key when they cannot be combined.
    /// </summary>
    bool TryCombineRegisterTransactions(IReadOnlyCollection<int> ids, int anchorId,
        out string? errorKey);

    /// <summary>
    /// Gets the register transaction currently being edited in place, or null.
    /// </summary>
    int? RegisterEditTransactionId { get; }

    /// <summary>
    /// Begins an in-place edit of a saved transaction. Returns false when it cannot begin.
    /// </summary>
    bool TryBeginRegisterEdit(int id);

    /// <summary>
    /// Ends the in-place edit of a saved transaction.
    /// </summary>
    bool TryEndRegisterEdit(int id);

    /// <summary>
    /// Clears the in-place edit.
    /// </summary>
    void ClearRegisterEdit();

    /// <summary>
    /// Gets the possibly parent-prefixed display name of a category.
    /// </summary>
    string GetCategoryName(int categoryID, bool includeParents = true);

    /// <summary>
    /// Gets the display name for a recipient.
    /// </summary>
    string GetPayeeName(int? payeeID);
    /// <summary>
    /// Recipient names offered for lookup while typing in the register.
    /// </summary>
    IReadOnlyList<string> GetPayeeLookupNames();
    IReadOnlyList<Payee> GetPayees();
    Payee GetPayee(int id);
    /// <summary>
    /// Counts the transactions that use the recipient, so a delete can offer to move them first.
    /// </summary>
    int CountPayeeUsages(int payeeID);
    int CountPayeeImportRules(int payeeID);
    bool TrySavePayee(PayeeEdit edit, out Payee? saved, out string? errorKey, out string? field);
    /// <summary>
    /// Removes a recipient, moving its uses to moveToPayeeID, or to none when it is null.
    /// </summary>
    bool TryDeletePayee(int id, int? moveToPayeeID);

    /// <summary>
    /// Gets the tree-ordered category rows for the Categories list screen.
    /// </summary>
    IReadOnlyList<CategoryListRow> GetCategoryListRows();

    /// <summary>
    /// Gets a category by identity.
    /// </summary>
    Category GetCategory(int id);

    /// <summary>
    /// Counts the transactions that use a category.
    /// </summary>
    int CountCategoryUsages(int categoryID);

    /// <summary>
    /// Counts the import rules that use a category.
    /// </summary>
    int CountCategoryImportRules(int categoryID);

    /// <summary>
    /// Returns false with a message key and the offending field name when the edit is invalid;
    /// saved is set only on success.
    /// </summary>
    bool TrySaveCategory(CategoryEdit edit, out Category? saved, out string? errorKey, out string? field);

    /// <summary>
    /// Creates the main or sub-category a register entry typed, as expenditure or revenue, under the
    /// rules of TrySaveCategory. canonicalName is the saved name on success.
    /// </summary>
    bool TryCreateRegisterCategory(string? name, string? parentName, bool isRevenue, out string? canonicalName, out string? errorKey);

    /// <summary>
    /// Moves a category under another parent. Returns false with
    /// <paramref name="errorKey"/> when it cannot be moved.
    /// </summary>
    bool TryMoveCategory(int id, int newParentCategoryID, out string? errorKey);

    /// <summary>
    /// Removes a category, reassigning its uses to another id or to none (when
    /// <paramref name="moveToCategoryID"/> is null). A refusal comes back as
    /// <paramref name="errorKey"/>.
    /// </summary>
    bool TryDeleteCategory(int id, int? moveToCategoryID, out string? errorKey);

    /// <summary>
    /// Gets the name of an account.
    /// </summary>
    string GetAccountName(int? accountID);

    /// <summary>
    /// Gets the register-category-picker lookups without excluding an account.
    /// </summary>
    CategoryRegisterLookup GetCategoryRegisterLookup();

    /// <summary>
    /// Gets the register-category-picker lookups, excluding one account (the register's).
    /// </summary>
    CategoryRegisterLookup GetCategoryRegisterLookup(int excludeAccountID);

    /// <summary>
    /// Gets the due, not-yet-entered recurring occurrences through a date.
    /// </summary>
    IReadOnlyList<RecurringOccurrence> GetDueOccurrences(DateTime throughDate);

    /// <summary>
    /// Gets a recurring template's data by transaction identity.
    /// </summary>
    Transaction GetRecurringTransaction(int id);

    /// <summary>
    /// Enters due occurrences.
    /// </summary>
    int EnterDueOccurrences(IReadOnlyCollection<RecurringOccurrenceKey> keys);

    /// <summary>
    /// Creates a recurring template.
    /// </summary>
    bool TryCreateRecurringTransaction(RecurringTransactionEdit edit, out Transaction? created,
        out string? errorKey, out string? field, out string? confirmField);

    /// <summary>
    /// Updates a recurring template.
    /// </summary>
    bool TryUpdateRecurringTransaction(int id, RecurringTransactionEdit edit,
        out string? errorKey, out string? field, out string? confirmField);

    /// <summary>
    /// Deletes a recurring template by identity.
    /// </summary>
    bool DeleteRecurringTransaction(int id);

    /// <summary>
    /// Resolves the transaction data for the register's category cell.
    /// </summary>
    RegisterCategoryEditState GetRegisterCategoryEditState(Transaction transaction);

    /// <summary>
    /// Gets whether the current document is password protected.
    /// </summary>
    bool CurrentDocumentIsEncrypted { get; }

    /// <summary>
    /// Gets whether there are in-session changes not yet saved.
    /// </summary>
    bool HasUnsavedChanges { get; }

    /// <summary>
    /// Gets whether data edited this session changed.
    /// </summary>
    bool SessionChanged { get; }

    /// <summary>
    /// Clears the session flag.
    /// </summary>
    void ClearSessionChanged();

    /// <summary>
    /// Gets whether a document file needs a password to open.
    /// </summary>
    bool IsEncrypted(string path);

    /// <summary>
    /// Gets whether another LocalMoney program already has the file open.
    /// </summary>
    bool IsOpenElsewhere(string path);

    /// <summary>
    /// Opens a document file, with the password when the file is protected; returns false when it
    /// cannot be opened.
    /// </summary>
    bool Open(string path, string? password = null);

    /// <summary>
    /// Creates a document at the path, protected by the password when one is given.
    /// </summary>
    void CreateNew(string path, string? password = null);

    /// <summary>
    /// Converts an older money file into a new document at the destination path, optionally
    /// protected by a password.
    /// </summary>
    void ImportFromMoney97(string sourcePath, string destinationPath, string? password = null);

    /// <summary>
    /// Gets the bank reference ids of the transactions in an account.
    /// </summary>
    IReadOnlyDictionary<string, int> GetBankReferenceIds(int accountID);

    /// <summary>
    /// Gets whether the account has a non-template transaction on the given date with the
    /// given amount.
    /// </summary>
    bool HasTransactionOnDateWithAmount(int accountID, DateTime date, decimal amount);

    /// <summary>
    /// Imports reviewed bank transactions into an account.
    /// </summary>
    BankImportResult ImportBankTransactions(int accountID, IReadOnlyList<BankImportCommit> commits);

    /// <summary>
    /// Sets an open document's file password, or removes it for an
    /// empty/whitespace value. Takes effect at the next save.
    /// </summary>
    void SetPassword(string password);

    /// <summary>
    /// Marks the current document dirty for a change made outside the data
    /// service methods (for example a settings change).
    /// </summary>
    void NotifyModified();

    /// <summary>
    /// Writes the open document to its current path.
    /// </summary>
    void Save();

    /// <summary>
    /// Returns what to do with unsaved changes.
    /// </summary>
    UnsavedChangesAction GetUnsavedChangesAction(bool isAppExit);

    /// <summary>
    /// Closes the open document, after which HasDocument is false.
    /// </summary>
    void Close();

    /// <summary>
    /// Import rules are kept in order; TryMoveImportRule and TryReorderImportRules change that
    /// order.
    /// </summary>
    IReadOnlyList<ImportRule> GetImportRules();
    ImportRule GetImportRule(int id);
    bool TrySaveImportRule(ImportRuleEdit edit, out ImportRule? saved, out string? errorKey, out string? field);
    bool TryDeleteImportRule(int id);
    bool TryMoveImportRule(int id, bool up);
    bool TryReorderImportRules(IReadOnlyList<int> ids);
    /// <summary>
    /// Replaces all rules with imported rows; on failure fileRow names the rejected row of the
    /// file.
    /// </summary>
    bool TryReplaceImportRules(IReadOnlyList<ImportRuleTransfer> rows, out string? errorKey, out int fileRow);
    /// <summary>
    /// Applies the matching rules to the fields of a transaction being imported.
    /// </summary>
    void ApplyImportRules(ImportRuleFields fields);
}
