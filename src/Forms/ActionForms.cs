/*
 * Plain data holders for the values that the app's dialogs and actions submit, one class per
 * action. They do no validation or conversion of their own. Amounts and ID lists are mostly kept
 * as strings, so parsing them is left to whatever reads these objects. EditPaymentForm reuses
 * EditTransactionForm's fields by inheritance, and several forms nest lists of BankImportRowForm
 * or EditSplitForm. PopupSave is the only behaviour: it turns a form's Button value into a
 * decision to close the popup or keep it open.
 */
using System;
using System.Collections.Generic;

namespace LorsaLio.LocalMoney.Forms;

/// <summary>
/// Both Allow flags are plain bools, so a value that is never set reads as false rather than as
/// unknown.
/// </summary>
public class ApplyImportRuleForm
{
    public string Purpose { get; set; }
    public string RecipientName { get; set; }
    public string CategoryName { get; set; }
    public string SubCategoryName { get; set; }
    public bool AllowCategory { get; set; }
    public bool AllowTransfer { get; set; }
}
public class BankImportForm
{
    public string PopupID { get; set; }
    public string Button { get; set; }
    public List<BankImportRowForm> Rows { get; set; }
}
/// <summary>
/// Each editable value sits next to its Suggested counterpart, so a reader can compare what was
/// proposed with what was finally entered. Nothing here initializes Splits, so it can be null.
/// </summary>
public class BankImportRowForm
{
    public bool Import { get; set; }
    public string Recipient { get; set; }
    public string CategoryKind { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
    public string Purpose { get; set; }
    public List<EditSplitForm> Splits { get; set; }
    public string SuggestedRecipient { get; set; }
    public string SuggestedCategoryKind { get; set; }
    public string SuggestedCategory { get; set; }
    public string SuggestedSubCategory { get; set; }
}
/// <summary>
/// IDs is one string rather than a list, so splitting and parsing the separate IDs happens outside
/// this class.
/// </summary>
public class CombineTransactionsForm
{
    public string IDs { get; set; }
    public int AnchorID { get; set; }
}
public class DeleteCategoryForm
{
    public int ID { get; set; }
    /// <summary>
    /// Nullable, so having no target chosen stays distinct from every real category ID, including
    /// 0.
    /// </summary>
    public int? MoveToCategoryID { get; set; }
}
public class DeleteImportRuleForm
{
    public int ID { get; set; }
    public string PopupID { get; set; }
}
public class DeleteRecipientForm
{
    public int ID { get; set; }
    /// <summary>
    /// Nullable for the same reason as MoveToCategoryID: null stays distinct from any payee ID.
    /// </summary>
    public int? MoveToPayeeID { get; set; }
}
public class DocumentPasswordForm
{
    public string PopupID { get; set; }
    public DocumentPasswordMode Mode { get; set; }
    public string Path { get; set; }
    public string SourcePath { get; set; }
    public string Password { get; set; }
    public string ConfirmPassword { get; set; }
    public string Button { get; set; }
}
/// <summary>
/// InitialAmount and LimitAmount are text, not decimal, so an entry that does not parse as a number
/// still arrives here unchanged. The nullable dates let an empty date be represented.
/// </summary>
public class EditAccountForm
{
    public string PopupID { get; set; }
    public string Button { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public string Alias { get; set; }
    public string AccountNumber { get; set; }
    public string Comment { get; set; }
    public int? CurrencyID { get; set; }
    public DateTime? OpenDate { get; set; }
    public string InitialAmount { get; set; }
    public string LimitAmount { get; set; }
    public bool IsFavorite { get; set; }
    public bool IsClosed { get; set; }
    public DateTime? CloseDate { get; set; }
}
public class EditCategoryForm
{
    public int ID { get; set; }
    public string Name { get; set; }
    public bool IsSub { get; set; }
    public bool IsRevenue { get; set; }
    public int? ParentCategoryID { get; set; }
    public int? TemplateCategoryID { get; set; }
}
public class EditImportRuleForm
{
    public int ID { get; set; }
    public string SourceKind { get; set; }
    public string DestinationKind { get; set; }
    public string SearchText { get; set; }
    public string SourceCategory { get; set; }
    public string SourceRecipient { get; set; }
    public string DestinationCategory { get; set; }
    public string DestinationRecipient { get; set; }
    public string DestinationAccount { get; set; }
}
/// <summary>
/// Inherits every EditTransactionForm field, including Splits and Button, and adds popup, account
/// and recurrence values. Code that takes an EditTransactionForm therefore also accepts this type.
/// </summary>
public class EditPaymentForm : EditTransactionForm
{
    public string PopupID { get; set; }
    public int AccountID { get; set; }
    public string RecurrenceCode { get; set; }
}
public class EnterPaymentsForm
{
    public List<string> Keys { get; set; }
}
public class EditRecipientForm
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string Alias { get; set; }
    public string AccountNumber { get; set; }
    public string BankName { get; set; }
    public string Comment { get; set; }
    public bool IsHidden { get; set; }
}
/// <summary>
/// ID is nullable, so a split that has no stored ID yet can be represented. Amount is kept as text
/// like the other amounts.
/// </summary>
public class EditSplitForm
{
    public int? ID { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
    public string Amount { get; set; }
    public string Purpose { get; set; }
}
/// <summary>
/// Payment and Deposit are two separate text fields rather than one signed amount, and nothing here
/// combines them.
/// </summary>
public class EditTransactionForm
{
    public int ID { get; set; }
    public DateTime Date { get; set; }
    public string Recipient { get; set; }
    public string CategoryKind { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
    public string Purpose { get; set; }
    public string Payment { get; set; }
    public string Deposit { get; set; }
    public string Button { get; set; }
    public bool CreatePayee { get; set; }
    public List<EditSplitForm> Splits { get; set; }
}
public class MoveCategoryForm
{
    public int ID { get; set; }
    public int ParentCategoryID { get; set; }
}
public class MoveImportRuleForm
{
    public int ID { get; set; }
    public string Direction { get; set; }
    public string PopupID { get; set; }
}
public class MoveTransactionsForm
{
    public string IDs { get; set; }
    public int AccountID { get; set; }
}
public class NoticeNewsForm
{
    public bool HideNews { get; set; }
}
public static class PopupSave
{
    /// <summary>
    /// Returns false only when button equals save under a case-insensitive ordinal comparison, and
    /// true for everything else. For example, Save or SAVE gives false and ok gives true. A null or
    /// empty button also gives true, because string.Equals with null is false.
    /// </summary>
    public static bool Closes(string button)
    {
        return !string.Equals(button, "save", System.StringComparison.OrdinalIgnoreCase);
    }
}
public class RegisterFilterForm
{
    public string Column { get; set; }
    public string Text { get; set; }
    public string Exact { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public string Button { get; set; }
}
/// <summary>
/// Unlike the IDs strings of the combine and move forms, this list holds parsed ints, and their
/// order is the only ordering information it carries.
/// </summary>
public class ReorderImportRulesForm
{
    public List<int> IDs { get; set; }
}
/// <summary>
/// None of these bools has an initializer, so an unset flag is false here, while SettingsViewModel
/// starts several of the same flags at true.
/// </summary>
public class SettingsForm
{
    public string PopupID { get; set; }
    public string Tab { get; set; }
    public string Button { get; set; }
    public bool AutoSaveOnModifications { get; set; }
    public bool AutoSaveOnExit { get; set; }
    public bool PlayCashierSound { get; set; }
    public bool AutomaticallyCheckForUpdates { get; set; }
    public bool ShowNews { get; set; }
    public int? RecentDocumentLimit { get; set; }
    public string RegionalFormat { get; set; }
    public bool RecipientRequired { get; set; }
    public bool MainCategoryRequired { get; set; }
    public bool BackupOnExit { get; set; }
    public bool BackupKeepOldVersions { get; set; }
    public string BackupPath { get; set; }
    public List<CurrencyRowForm> Currencies { get; set; }
}
