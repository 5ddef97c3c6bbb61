using System.Globalization;
using System.Xml;
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data.Export;

/// <summary>
/// Writes the import rules to CSV or XLSX and reads them back.
/// </summary>
/// <remarks>
/// The file has a header row naming the columns below, then one rule per row; categories, recipients and accounts
/// are given by their IDs in the document. Kinds are the enum names; text that names no kind is passed on as an
/// undefined value so the data layer reports it with its row.
/// </remarks>
public class ImportRuleExchangeService : IImportRuleExchangeService
{
    private static readonly string[] Columns =
    [
        nameof(ImportRule.SortOrder), nameof(ImportRule.SourceKind), nameof(ImportRule.DestinationKind), nameof(ImportRule.SearchText),
        nameof(ImportRule.SourceCategoryID), nameof(ImportRule.SourcePayeeID), nameof(ImportRule.DestinationCategoryID),
        nameof(ImportRule.DestinationPayeeID), nameof(ImportRule.DestinationAccountID)
    ];

    private readonly IDataService _dataService;

    public ImportRuleExchangeService(IDataService dataService)
    {
        _dataService = dataService;
    }

    public int Export(ImportRuleExchangeFormat format, string path)
    {
        var rules = _dataService.GetImportRules();
        var rows = new List<IReadOnlyList<SpreadsheetCell>>(rules.Count + 1) { Columns.Select(SpreadsheetCell.Text).ToList() };
        rows.AddRange(rules.Select(rule => new[]
        {
            SpreadsheetCell.Integer(rule.SortOrder),
            SpreadsheetCell.Text(rule.SourceKind.ToString()),
            SpreadsheetCell.Text(rule.DestinationKind.ToString()),
            SpreadsheetCell.Text(rule.SearchText),
            SpreadsheetCell.Integer(rule.SourceCategoryID),
            SpreadsheetCell.Integer(rule.SourcePayeeID),
            SpreadsheetCell.Integer(rule.DestinationCategoryID),
            SpreadsheetCell.Integer(rule.DestinationPayeeID),
            SpreadsheetCell.Integer(rule.DestinationAccountID)
        }));

        if (format == ImportRuleExchangeFormat.Xlsx)
            SpreadsheetFile.WriteXlsx(path, "ImportRules", rows);
        else
            SpreadsheetFile.WriteCsv(path, rows);

        return rules.Count;
    }

    /// <summary>
    /// Reads the rules and replaces the document's rules with them, all or nothing. A file that is no workbook or
    /// lacks a column fails without an error key, which the caller reports as importRules/importFailed.
    /// </summary>
    public ImportRuleExchangeResult Import(ImportRuleExchangeFormat format, string path)
    {
        List<List<string>> rows;
        try
        {
            rows = format == ImportRuleExchangeFormat.Xlsx ? SpreadsheetFile.ReadXlsx(path) : SpreadsheetFile.ReadCsv(path);
        }
        catch (Exception exception) when (exception is InvalidDataException or XmlException)
        {
            return new ImportRuleExchangeResult();
        }

        var header = rows.Count > 0 ? rows[0].Select(text => text.Trim()).ToList() : [];
        var index = Columns.ToDictionary(name => name, name => header.FindIndex(text => text.Equals(name, StringComparison.OrdinalIgnoreCase)));
        if (index.Values.Any(column => column < 0))
            return new ImportRuleExchangeResult();

        var transfers = new List<ImportRuleTransfer>();
        for (var i = 1; i < rows.Count; i++)
        {
            var row = rows[i];
            if (row.All(string.IsNullOrWhiteSpace))
                continue;

            string Cell(string name) => index[name] < row.Count ? row[index[name]].Trim() : string.Empty;
            int? Id(string name) => int.TryParse(Cell(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) ? id : null;
            transfers.Add(new ImportRuleTransfer
            {
                FileRow = i + 1,
                SortOrder = Id(nameof(ImportRule.SortOrder)) ?? i,
                SourceKind = Enum.TryParse<ImportRuleSourceKind>(Cell(nameof(ImportRule.SourceKind)), true, out var source) ? source : (ImportRuleSourceKind)(-1),
                DestinationKind = Enum.TryParse<ImportRuleDestinationKind>(Cell(nameof(ImportRule.DestinationKind)), true, out var destination) ? destination : (ImportRuleDestinationKind)(-1),
                SearchText = Cell(nameof(ImportRule.SearchText)),
                SourceCategoryID = Id(nameof(ImportRule.SourceCategoryID)),
                SourcePayeeID = Id(nameof(ImportRule.SourcePayeeID)),
                DestinationCategoryID = Id(nameof(ImportRule.DestinationCategoryID)),
                DestinationPayeeID = Id(nameof(ImportRule.DestinationPayeeID)),
                DestinationAccountID = Id(nameof(ImportRule.DestinationAccountID))
            });
        }

        var success = _dataService.TryReplaceImportRules(transfers, out var errorKey, out var fileRow);
        return new ImportRuleExchangeResult { Success = success, ErrorKey = errorKey, FileRow = fileRow, Count = success ? transfers.Count : 0 };
    }
}
