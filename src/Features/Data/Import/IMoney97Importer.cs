namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// Imports a Money 97 file into finance data.
/// </summary>
public interface IMoney97Importer
{
    /// <summary>
    /// Reads the file at the path into finance data.
    /// </summary>
    FinanceData Import(string path);
}
