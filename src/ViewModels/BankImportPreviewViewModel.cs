/*
 * Holds a bank statement import preview: its rows, the name lists offered for recipients,
 * expenditure and revenue categories and transfer accounts, flags for which entries are required,
 * localized captions and labels, and an error with the field and row it concerns.
 */
namespace LorsaLio.LocalMoney.ViewModels
{
    public class BankImportPreviewViewModel
    {
        public string? PopupID { get; set; }
        public string? FileName { get; set; }
        public string? Error { get; set; }
        public string? InvalidField { get; set; }

        public bool Expired { get; set; }
        /// <summary>
        /// Defaults to -1, which no list index can equal, so no row counts as invalid until one is
        /// set.
        /// </summary>
        public int InvalidRowIndex { get; set; } = -1;

        public bool RecipientRequired { get; set; }
        public bool CategoryRequired { get; set; }
        public IReadOnlyList<string> RecipientNames { get; set; }
        public IReadOnlyList<string> ExpenditureNames { get; set; }
        public IReadOnlyList<string> RevenueNames { get; set; }
        public IReadOnlyList<Features.Data.CategorySubList> CategorySubLists { get; set; }
        public IReadOnlyList<string> TransferAccountNames { get; set; }

        // Localized captions - never compare these against English literals in C#
        public string? ExpendituresCaption { get; set; }
        public string? RevenuesCaption { get; set; }
        public string? SpecialCaption { get; set; }
        public string? SplitLabel { get; set; }
        public string? TransferLabel { get; set; }
        public IReadOnlyList<BankImportPreviewRowViewModel> Rows { get; set; }
    }
}
