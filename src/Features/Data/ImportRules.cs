/*
 * Plain property bags for import rules, with no behaviour of their own. ImportRuleEdit names its
 * source and destination categories, recipients and account as text. ImportRuleTransfer refers to
 * them by nullable IDs and adds a file row and a sort order. ImportRuleFields carries purpose,
 * statement, recipient and category text, the category kind, two permission flags and an account
 * ID.
 */
namespace LorsaLio.LocalMoney.Features.Data;

public class ImportRuleEdit
{
    public int ID { get; set; }
    public ImportRuleSourceKind SourceKind { get; set; }
    public ImportRuleDestinationKind DestinationKind { get; set; }
    public string? SearchText { get; set; }
    public string? SourceCategory { get; set; }
    public string? SourceRecipient { get; set; }
    public string? DestinationCategory { get; set; }
    public string? DestinationRecipient { get; set; }
    public string? DestinationAccount { get; set; }
}

public class ImportRuleFields
{
    public string? Purpose { get; set; }
    public string? StatementName { get; set; }
    public string? RecipientName { get; set; }
    public string? CategoryName { get; set; }
    public string? SubCategoryName { get; set; }
    public string? CategoryKind { get; set; }
    public bool AllowCategory { get; set; }
    public bool AllowTransfer { get; set; }
    public int AccountID { get; set; }
}

/// <summary>
/// Mirrors ImportRuleEdit's kinds and search text, with the text names replaced by nullable integer
/// IDs.
/// </summary>
public class ImportRuleTransfer
{
    public int FileRow { get; set; }
    public int SortOrder { get; set; }
    public ImportRuleSourceKind SourceKind { get; set; }
    public ImportRuleDestinationKind DestinationKind { get; set; }
    public string? SearchText { get; set; }
    public int? SourceCategoryID { get; set; }
    public int? SourcePayeeID { get; set; }
    public int? DestinationCategoryID { get; set; }
    public int? DestinationPayeeID { get; set; }
    public int? DestinationAccountID { get; set; }
}
