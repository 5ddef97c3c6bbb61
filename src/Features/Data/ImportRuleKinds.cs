namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Represents the source a text match searches.
/// </summary>
public enum ImportRuleSourceKind
{
    /// <summary>
    /// Explicit values are not given, so reordering these members changes their numbers.
    /// </summary>
    Purpose,
    Category,
    Recipient,
    StatementName
}

/// <summary>
/// Represents what a matching rule sets on the imported transaction.
/// </summary>
public enum ImportRuleDestinationKind
{
    Category,
    Recipient,
    Transfer
}
