namespace LorsaLio.LocalMoney.Features.Data.Entities;

/// <summary>
/// An import rule as the document stores it, naming categories, payees and accounts by their IDs.
/// </summary>
public class ImportRule
{
    public int ID { get; set; }

    /// <summary>
    /// Non-nullable, so an unset rule sorts with zero.
    /// </summary>
    public int SortOrder { get; set; }

    public ImportRuleSourceKind SourceKind { get; set; }

    public ImportRuleDestinationKind DestinationKind { get; set; }

    /// <summary>
    /// Null when the rule does not match on text.
    /// </summary>
    public string? SearchText { get; set; }

    public int? SourceCategoryID { get; set; }

    public int? SourcePayeeID { get; set; }

    /// <summary>
    /// Each destination ID is nullable, so a rule may fill in any mix of category, payee and
    /// account.
    /// </summary>
    public int? DestinationCategoryID { get; set; }

    public int? DestinationPayeeID { get; set; }

    public int? DestinationAccountID { get; set; }
}
