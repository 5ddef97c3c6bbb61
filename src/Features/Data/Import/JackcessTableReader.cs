using JackcessDotNet;

namespace LorsaLio.LocalMoney.Features.Data.Import;

/// <summary>
/// Reads the rows of a Money 97 table as dictionaries of column name to value.
/// </summary>
public static class JackcessTableReader
{
    /// <summary>
    /// Every row of the table, each holding all its columns; a null cell is a null value.
    /// </summary>
    public static IEnumerable<IDictionary<string, object?>> ReadRows(Table table) => table;

    /// <summary>
    /// Null for missing or blank text and for text that didn't decode (replacement characters,
    /// NULs or other control characters besides tabs and line breaks); otherwise the text.
    /// </summary>
    public static string? NullIfUnreadable(string? text) =>
        string.IsNullOrWhiteSpace(text) ||
        text.Any(c => c == '\uFFFD' || char.IsControl(c) && c is not ('\t' or '\r' or '\n'))
            ? null
            : text;
}
