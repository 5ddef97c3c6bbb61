namespace LorsaLio.LocalMoney.Features.Data.Export;

/// <summary>
/// Represents the formats the import rule exchange reads and writes.
/// </summary>
public enum ImportRuleExchangeFormat
{
    /// <summary>Semicolon-separated text.</summary>
    Csv,

    /// <summary>An Excel workbook.</summary>
    Xlsx
}

/// <summary>
/// Moves import rules to and from the shared rule exchange format.
/// </summary>
public interface IImportRuleExchangeService
{
    /// <summary>Gets the number of rules exported to the file at the path.</summary>
    int Export(ImportRuleExchangeFormat format, string path);

    /// <summary>Validates and imports the file's rules.</summary>
    ImportRuleExchangeResult Import(ImportRuleExchangeFormat format, string path);
}
