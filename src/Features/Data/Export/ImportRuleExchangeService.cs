namespace LorsaLio.LocalMoney.Features.Data.Export;

/// <summary>
/// Writes the import rules to CSV or XLSX and reads them back.
/// </summary>
public class ImportRuleExchangeService : IImportRuleExchangeService
{
    public int Export(ImportRuleExchangeFormat format, string path) => throw new NotImplementedException();
    public ImportRuleExchangeResult Import(ImportRuleExchangeFormat format, string path) => throw new NotImplementedException();
}
