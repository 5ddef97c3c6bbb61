using LorsaLio.LocalMoney.Forms;

namespace LorsaLio.LocalMoney.ViewModels;

/// <summary>
/// One row of the bank import preview; Index is its place in the preview, Suggested* what import rules propose.
/// </summary>
public class BankImportPreviewRowViewModel
{
    public int Index { get; set; }
    public bool Import { get; set; }
    public bool IsExisting { get; set; }
    public DateTime Date { get; set; }
    public decimal Amount { get; set; }
    public string Payment { get; set; } = string.Empty;
    public string Deposit { get; set; } = string.Empty;
    public string? StatementName { get; set; }
    public string? Purpose { get; set; }
    public string? Recipient { get; set; }
    public string? CategoryKind { get; set; }
    public string? Category { get; set; }
    public string? SubCategory { get; set; }
    public List<EditSplitForm>? Splits { get; set; }
    public string? SuggestedRecipient { get; set; }
    public string? SuggestedCategoryKind { get; set; }
    public string? SuggestedCategory { get; set; }
    public string? SuggestedSubCategory { get; set; }
}
