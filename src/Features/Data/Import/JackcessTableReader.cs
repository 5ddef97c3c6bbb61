using JackcessDotNet;

namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// Reads the rows of a Money 97 table as dictionaries of column name to value.
/// </summary>
public static class JackcessTableReader
{
    public static IEnumerable<IDictionary<string, object?>> ReadRows(Table table) => throw new NotImplementedException();

    public static string? NullIfUnreadable(string? text) => throw new NotImplementedException();
}
