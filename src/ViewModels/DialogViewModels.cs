/*
 * Holds the data handed to dialogs, popups, the payments calendar, the settings screen and the
 * transaction register, mostly as plain properties filled in elsewhere. A few types add fixed
 * rules. Row types treat an ID of 0 as a row not yet stored, and the register row also uses -1 for
 * a row inserted beside an anchor. PaymentDueRow builds a key that does not depend on culture, and
 * TransactionsViewModel answers whether a column filter is on. Several properties start at
 * non-default values, which decides what a freshly created model shows before anything is
 * assigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LorsaLio.LocalMoney.Features.Status;

namespace LorsaLio.LocalMoney.ViewModels;

public class DeleteCategoryDialogViewModel
{
    public string PopupID { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public int LinkedCount { get; set; }
    public int LinkedRuleCount { get; set; }
    public IReadOnlyList<CategoryChoiceViewModel> Categories { get; set; }
}
public class MoveCategoryDialogViewModel
{
    public string PopupID { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public int LinkedCount { get; set; }
    public IReadOnlyList<CategoryChoiceViewModel> Parents { get; set; }
}
public class CombineTransactionsDialogViewModel
{
    public string PopupID { get; set; }
    public string IDs { get; set; }
    public int AnchorID { get; set; }
    public int Count { get; set; }
}
public class ConfirmPayeeDialogViewModel
{
    public string PopupID { get; set; }
    public string Name { get; set; }
}
/// <summary>
/// Nothing here ties Days to Month or Weekdays, so a reader should not assume a fixed count or a
/// particular first weekday.
/// </summary>
public class DateCalendarViewModel
{
    public DateTime Month { get; set; }
    public DateTime Today { get; set; }
    public IReadOnlyList<DayOfWeek> Weekdays { get; set; }
    public IReadOnlyList<DateCalendarDay> Days { get; set; }
}
public class DateCalendarDay
{
    public DateTime Date { get; set; }
    public bool IsOtherMonth { get; set; }
    public bool IsToday { get; set; }
    public bool IsSelected { get; set; }
    public bool IsActive { get; set; }
}
public class DateFieldViewModel
{
    public string Name { get; set; }
    public string InputId { get; set; }
    public string Value { get; set; }
    public bool Required { get; set; }
    public bool Invalid { get; set; }
}
public class DeleteAccountDialogViewModel
{
    public string PopupID { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
}
public class DeleteTransactionsDialogViewModel
{
    public string PopupID { get; set; }
    public string IDs { get; set; }
    public int Count { get; set; }
}
/// <summary>
/// Carries only PopupID. Only DocumentPasswordViewModel and NoticeViewModel inherit it; the other
/// dialog models declare their own PopupID, so code typed against DialogViewModel accepts only
/// those two.
/// </summary>
public class DialogViewModel
{
    public string PopupID { get; set; }
}
public class DocumentPasswordViewModel : DialogViewModel
{
    /// <summary>
    /// Uses the same DocumentPasswordMode enum that DocumentPasswordForm carries, so a mode passes
    /// between the form and the view model without conversion.
    /// </summary>
    public LocalMoney.Forms.DocumentPasswordMode Mode { get; set; }
    public string Path { get; set; }
    public string SourcePath { get; set; }
    public string FileName { get; set; }
    public bool IsProtected { get; set; }
    public string Error { get; set; }
}
public class ImportRulesViewModel
{
    public bool HasDocument { get; set; }
    public string PopupID { get; set; }
    public IReadOnlyList<ImportRuleRowViewModel> Rows { get; set; }
}
public class ImportRuleRowViewModel
{
    /// <summary>
    /// IsNew treats ID 0 as an unsaved row. A stored rule with ID 0 would therefore be shown as
    /// new.
    /// </summary>
    public const int NewId = 0;
    public int ID { get; set; }
    public bool IsNew => ID == NewId;
    public Features.Data.ImportRuleSourceKind SourceKind { get; set; }
    public Features.Data.ImportRuleDestinationKind DestinationKind { get; set; }
    public string SourceKindLabel { get; set; }
    public string SourceValue { get; set; }
    public string DestinationKindLabel { get; set; }
    public string DestinationValue { get; set; }
    public string SearchText { get; set; }
    public string SourceCategoryName { get; set; }
    public string SourceRecipientName { get; set; }
    public string DestinationCategoryName { get; set; }
    public string DestinationRecipientName { get; set; }
    public string DestinationAccountName { get; set; }
    public int? SourcePayeeID { get; set; }
    public int? DestinationPayeeID { get; set; }
    public int? DestinationAccountID { get; set; }
    /// <summary>
    /// Holds a single field name rather than per-field flags, so a row can mark only one field as
    /// invalid at a time.
    /// </summary>
    public string InvalidField { get; set; }
    public IReadOnlyList<LookupGroupViewModel> CategoryGroups { get; set; }
    public IReadOnlyList<string> RecipientNames { get; set; }
    public IReadOnlyList<string> AccountNames { get; set; }
}
public class LayoutViewModel
{
    public string OpenDocumentUrl { get; set; }
}
public class LookupFieldViewModel
{
    public string Name { get; set; }
    public string InputId { get; set; }
    public string ListId { get; set; }
    public string Value { get; set; }
    public string Label { get; set; }
    public bool Required { get; set; }
    public bool ReadOnly { get; set; }
    public string ExtraClass { get; set; }
    public bool Invalid { get; set; }
    public string Kind { get; set; }
    public string ValueInputName { get; set; }
    public string PostedValue { get; set; }
    public IReadOnlyList<LookupGroupViewModel> Groups { get; set; }
    public IReadOnlyList<LookupOptionViewModel> Options { get; set; }
}
public class LookupGroupViewModel
{
    public string Caption { get; set; }
    public IReadOnlyList<LookupOptionViewModel> Options { get; set; }
}
public class LookupOptionViewModel
{
    public string Text { get; set; }
    public string Value { get; set; }
    public string Kind { get; set; }
    public string ListId { get; set; }
}
public class MoveTransactionsDialogViewModel
{
    public string PopupID { get; set; }
    public string IDs { get; set; }
    public int Count { get; set; }
    public bool IncludesTransfer { get; set; }
    public IReadOnlyList<Features.Data.Entities.Account> Accounts { get; set; }
}
public class NoticeViewModel : DialogViewModel
{
    public bool IsNews { get; set; }
    public string Html { get; set; }
}
public class PaymentsViewModel
{
    public DateTime Today { get; set; }
    public DateTime ThroughDate { get; set; }
    public DateTime CalendarMonth { get; set; }
    public bool HasDocument { get; set; }
    public PaymentsCalendarViewModel Calendar { get; set; }
    public IReadOnlyList<PaymentDueRow> Rows { get; set; }
}
public class PaymentDueRow
{
    public int RecurringTransactionID { get; set; }
    public DateTime Date { get; set; }
    public string FrequencyLabel { get; set; }
    public int AccountID { get; set; }
    public string CategoryName { get; set; }
    public string Purpose { get; set; }
    public string AccountName { get; set; }
    public decimal Amount { get; set; }
    public decimal NewBalance { get; set; }
    /// <summary>
    /// Joins the recurring transaction ID and the date with a colon, both formatted with the
    /// invariant culture. The key therefore does not change with the user's regional format and
    /// ignores the time of day. For example, ID 12 gives a key of 12 and a colon, followed by the
    /// date as a four-digit year, month and day separated by hyphens.
    /// </summary>
    public string Key => RecurringTransactionID.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + Date.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
}
public class PaymentsCalendarViewModel
{
    public DateTime Month { get; set; }
    public DateTime ThroughDate { get; set; }
    public DateTime Today { get; set; }
    public DayOfWeek FirstDayOfWeek { get; set; }
    public IReadOnlyList<DayOfWeek> Weekdays { get; set; }
    public IReadOnlyList<PaymentsCalendarDay> Days { get; set; }
    public string PreviousMonthUrl { get; set; }
    public string NextMonthUrl { get; set; }
}
public class PaymentsCalendarDay
{
    public DateTime Date { get; set; }
    public bool IsOtherMonth { get; set; }
    public bool IsToday { get; set; }
    public bool IsThrough { get; set; }
    public string Url { get; set; }
}
public class PaymentEditViewModel
{
    public string PopupID { get; set; }
    public int ID { get; set; }
    public int AccountID { get; set; }
    public int Frequency { get; set; }
    public double? FrqInstCount { get; set; }
    public string RecurrenceCode { get; set; }
    public string Error { get; set; }
    public string InvalidField { get; set; }
    public IReadOnlyList<Features.Data.Entities.Account> Accounts { get; set; }
    public TransactionRegisterRow Row { get; set; }
}
public class DeletePaymentDialogViewModel
{
    public string PopupID { get; set; }
    public int ID { get; set; }
}
public class RecipientsViewModel
{
    public bool HasDocument { get; set; }
    public IReadOnlyList<RecipientRowViewModel> Rows { get; set; }
}
public class RecipientRowViewModel
{
    /// <summary>
    /// Same rule as in the import rule row: IsNew is true only for ID 0.
    /// </summary>
    public const int NewId = 0;
    public int ID { get; set; }
    public bool IsNew => ID == NewId;
    public string Name { get; set; }
    public string Alias { get; set; }
    public string AccountNumber { get; set; }
    public string BankName { get; set; }
    public string Comment { get; set; }
    public bool IsHidden { get; set; }
    public string InvalidField { get; set; }
}
public class DeleteRecipientDialogViewModel
{
    public string PopupID { get; set; }
    public int ID { get; set; }
    public string Name { get; set; }
    public int LinkedCount { get; set; }
    public int LinkedRuleCount { get; set; }
    public IReadOnlyList<RecipientChoiceViewModel> Recipients { get; set; }
}
public class RecipientChoiceViewModel
{
    public int ID { get; set; }
    public string Name { get; set; }
}
/// <summary>
/// Exact, From and To stay as text, each with its own invalid flag. An entry that does not parse
/// can then be shown back with that field marked instead of being lost.
/// </summary>
public class RegisterColumnFilterViewModel
{
    public string Column { get; set; }
    public Features.Data.RegisterFilterKind Kind { get; set; }
    public string Text { get; set; }
    public string Exact { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public bool IsActive { get; set; }
    public string Error { get; set; }
    public bool ExactInvalid { get; set; }
    public bool FromInvalid { get; set; }
    public bool ToInvalid { get; set; }
    public string TextLabelKey { get; set; }
}
/// <summary>
/// Tab starts at general, and five of the bool options start at true: update checks, news, main
/// category required, backup on exit and keeping old backups. A model built without assigning them
/// shows those options enabled, while the other bools start false.
/// </summary>
public class SettingsViewModel
{
    public string PopupID { get; set; }
    public string Tab { get; set; } = "general";
    public bool AutoSaveOnModifications { get; set; }
    public bool AutoSaveOnExit { get; set; }
    public bool PlayCashierSound { get; set; }
    public bool AutomaticallyCheckForUpdates { get; set; } = true;
    public bool ShowNews { get; set; } = true;
    /// <summary>
    /// Kept apart from AutomaticallyCheckForUpdates: that preference can default to true while this
    /// flag stays false.
    /// </summary>
    public bool CanCheckForUpdates { get; set; }
    public bool CanShowNews { get; set; }
    public int? RecentDocumentLimit { get; set; }
    public string RegionalFormat { get; set; }
    public string AutomaticRegionalFormat { get; set; }
    public List<RegionalFormatOption> RegionalFormats { get; set; }
    public bool RecipientRequired { get; set; }
    public bool MainCategoryRequired { get; set; } = true;
    public bool BackupOnExit { get; set; } = true;
    public bool BackupKeepOldVersions { get; set; } = true;
    public string BackupPath { get; set; }
    public string ProposedBackupPath { get; set; }
    public bool HasDocument { get; set; }
    public string Error { get; set; }
    public int? InvalidIndex { get; set; }
    public string InvalidField { get; set; }
    public List<CurrencyRowViewModel> Currencies { get; set; }
}
public class RegionalFormatOption
{
    public string Name { get; set; }
    public string Label { get; set; }
}
public class CurrencyRowViewModel
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string IsoCode { get; set; }
    /// <summary>
    /// Defaults to true, so a currency row counts as deletable unless whoever builds it clears the
    /// flag.
    /// </summary>
    public bool CanDelete { get; set; } = true;
}
public class SplitsDialogViewModel
{
    public string PopupID { get; set; }
    public string ExpendituresCaption { get; set; }
    public string RevenuesCaption { get; set; }
    public IReadOnlyList<string> ExpenditureNames { get; set; }
    public IReadOnlyList<string> RevenueNames { get; set; }
    public IReadOnlyList<Features.Data.CategorySubList> CategorySubLists { get; set; }
    public bool CategoryRequired { get; set; }
    public int? TransactionID { get; set; }
    public string ParentAmount { get; set; }
    public IReadOnlyList<Features.Data.RegisterSplitEdit> Lines { get; set; }
}
public class StatusViewModel
{
    public StatusViewModel_Status Status { get; set; }
    public bool HasDocument { get; set; }
    public bool PendingNotice { get; set; }
    public int TransactionCount { get; set; }
    public bool ShowTransactionCount { get; set; }
    public string PopupUrl { get; set; }
    /// <summary>
    /// Defaults to true, unlike SettingsViewModel, where PlayCashierSound starts false.
    /// </summary>
    public bool PlayCashierSound { get; set; } = true;
}
public class StatusViewModel_Status
{
    public string Type { get; set; }
    public string Caption { get; set; }
    public float ProgressPercent { get; set; }
    public Area[] AreasToRefresh { get; set; }
}
public class TransactionRegisterRow
{
    /// <summary>
    /// 0 marks the empty placeholder row and -1 a row being inserted next to an anchor row. Any
    /// other ID is a stored transaction.
    /// </summary>
    public const int NewId = 0;
    public const int InsertId = -1;
    public int ID { get; set; }
    public bool IsNew => ID == NewId;
    public bool IsInsert => ID == InsertId;
    public DateTime Date { get; set; }
    public string RecipientName { get; set; }
    public bool IsSplit { get; set; }
    /// <summary>
    /// Starts as category, so a row built without setting it is treated as an ordinary category row
    /// rather than a split or transfer kind.
    /// </summary>
    public string CategoryKind { get; set; } = "category";
    public string CategoryName { get; set; }
    public string SubCategoryName { get; set; }
    public string Purpose { get; set; }
    public decimal Amount { get; set; }
    public decimal Balance { get; set; }
    public int? AnchorId { get; set; }
    public bool RecipientRequired { get; set; }
    public bool CategoryRequired { get; set; }
    public IReadOnlyList<string> RecipientNames { get; set; }
    public string ExpendituresCaption { get; set; }
    public string RevenuesCaption { get; set; }
    public string SpecialCaption { get; set; }
    public string SplitLabel { get; set; }
    public string TransferLabel { get; set; }
    public IReadOnlyList<string> ExpenditureNames { get; set; }
    public IReadOnlyList<string> RevenueNames { get; set; }
    public IReadOnlyList<Features.Data.CategorySubList> CategorySubLists { get; set; }
    public IReadOnlyList<string> TransferAccountNames { get; set; }
    public IReadOnlyList<Features.Data.RegisterSplitEdit> Splits { get; set; }
    /// <summary>
    /// True for both special IDs, 0 and -1, so callers can treat placeholder and inserted rows
    /// alike when deciding whether anything is stored yet.
    /// </summary>
    public bool IsUnsaved => IsNew || IsInsert;
    /// <summary>
    /// Builds a blank row with ID 0 dated today. Every list and name property stays null.
    /// </summary>
    public static TransactionRegisterRow Placeholder()
    {
        return new TransactionRegisterRow { ID = NewId, Date = DateTime.Today };
    }
    /// <summary>
    /// A default date is replaced by today, and any other date keeps only its day part, so a value
    /// at 14:30 becomes midnight of that day. The anchor ID is stored as given, with no check that
    /// it refers to an existing row.
    /// </summary>
    public static TransactionRegisterRow Inserted(DateTime date, int anchorId)
    {
        return new TransactionRegisterRow { ID = InsertId, Date = date == default ? DateTime.Today : date.Date, AnchorId = anchorId };
    }
}
public class TransactionsContextNavViewModel
{
    public string IDs { get; set; }
    public int? AnchorId { get; set; }
    public bool CanEdit { get; set; }
    public bool CanAdd { get; set; }
    public bool CanMove { get; set; }
    public bool CanCombine { get; set; }
    public bool CanDelete { get; set; }
}
public class TransactionsViewModel
{
    public Features.Data.Entities.Account Account { get; set; }
    public ReadOnlyCollection<Features.Data.Entities.Account> Accounts { get; set; }
    public IReadOnlyDictionary<int, string> AccountCurrencyCodes { get; set; }
    public IReadOnlyDictionary<int, decimal> AccountBalances { get; set; }
    /// <summary>
    /// Starts as an empty read-only list, so a model that never had rows assigned still enumerates
    /// as empty instead of null.
    /// </summary>
    public ReadOnlyCollection<TransactionRegisterRow> Transactions { get; set; } = new List<TransactionRegisterRow>().AsReadOnly();
    /// <summary>
    /// Defaults to newest first, so IsDateAscending is false until Sort is set to DateAscending.
    /// </summary>
    public Features.Data.TransactionsSort Sort { get; set; } = Features.Data.TransactionsSort.DateDescending;
    public bool IsDateAscending => Sort == Features.Data.TransactionsSort.DateAscending;
    public int Skipped { get; set; }
    public int Take { get; set; }
    public int Total { get; set; }
    public bool HasDocument { get; set; }
    public IReadOnlyList<RegisterColumnFilterViewModel> ColumnFilters { get; set; }
    /// <summary>
    /// Returns false when ColumnFilters is null or the column is null or empty. Otherwise the first
    /// filter whose Column matches exactly (ordinal, case-sensitive) decides the answer through its
    /// IsActive. Later filters with the same Column are never read, and no match gives false. For
    /// example, an inactive amount filter followed by an active one gives false for amount.
    /// </summary>
    public bool IsColumnFilterActive(string column)
    {
        if (ColumnFilters == null || string.IsNullOrEmpty(column))
        {
            return false;
        }
        foreach (RegisterColumnFilterViewModel filter in ColumnFilters)
        {
            if (filter.Column == column)
            {
                return filter.IsActive;
            }
        }
        return false;
    }
}
