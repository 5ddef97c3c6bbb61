// Stand-in for the JackcessDotNet library (not served by any package registry here): reads Access
// (Jet 3/Jet 4) files by handing on to Debian's mdbtools (mdb-ver, mdb-tables, mdb-schema, mdb-json),
// which must be installed. Files encrypted in the later MSISAM form (Money 2001 and later) can't be read.
// Only the members the program calls.
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace JackcessDotNet;

/// <summary>
/// An Access database file, read through the mdbtools command-line tools.
/// </summary>
public sealed class Database : IDisposable
{
    private readonly string _path;

    private Database(string path) => _path = path;

    /// <summary>
    /// Opens the file; throws when mdbtools doesn't take it for an Access database.
    /// </summary>
    public static Database Open(string path)
    {
        Run("mdb-ver", path);
        return new Database(path);
    }

    public IEnumerable<string> ListTables(bool includeSystemTables) =>
        Lines(includeSystemTables ? Run("mdb-tables", "-1", "-S", _path) : Run("mdb-tables", "-1", _path));

    /// <summary>
    /// The table with its column types, read from the schema mdbtools gives for it.
    /// </summary>
    public Table GetTable(string name)
    {
        var columns = new Dictionary<string, string>();
        foreach (Match column in Regex.Matches(
            Run("mdb-schema", "-T", name, "--no-indexes", "--no-relations", "--no-not-null", _path),
            @"^\t\[(?<name>[^\]]+)\]\t+(?<type>[^(,\r\n]+?)(?: \(\d+\))?,?\s*$", RegexOptions.Multiline))
            columns[column.Groups["name"].Value] = column.Groups["type"].Value;
        return new Table(_path, name, columns);
    }

    public void Dispose() { }

    internal static IEnumerable<string> Lines(string text) =>
        text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    internal static string Run(string tool, params string[] arguments)
    {
        var start = new ProcessStartInfo(tool)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
            UseShellExecute = false
        };
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);
        using var process = Process.Start(start)!;
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
            throw new InvalidDataException($"{tool} could not read {arguments[^1]}: {error.Result.Trim()}");
        return output;
    }
}

/// <summary>
/// A table of the database: enumerating it reads its rows, each a dictionary of every column name to
/// its value (int, short, byte, decimal for currency, double, float, DateTime, bool, string or null).
/// </summary>
public sealed class Table : IEnumerable<IDictionary<string, object?>>
{
    private readonly string _path;
    private readonly string _name;
    private readonly IReadOnlyDictionary<string, string> _columnTypes;

    internal Table(string path, string name, IReadOnlyDictionary<string, string> columnTypes)
    {
        _path = path;
        _name = name;
        _columnTypes = columnTypes;
    }

    public IEnumerator<IDictionary<string, object?>> GetEnumerator()
    {
        // mdb-json writes one object per row and leaves out the null columns.
        foreach (var line in Database.Lines(Database.Run("mdb-json", "-T", "%Y-%m-%dT%H:%M:%S", _path, _name)))
        {
            using var json = JsonDocument.Parse(line);
            var row = _columnTypes.Keys.ToDictionary(column => column, _ => (object?)null);
            foreach (var cell in json.RootElement.EnumerateObject())
                row[cell.Name] = ToValue(cell.Value, _columnTypes.GetValueOrDefault(cell.Name));
            yield return row;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private static object? ToValue(JsonElement value, string? type) => value.ValueKind switch
    {
        JsonValueKind.String when type == "DateTime" =>
            DateTime.ParseExact(value.GetString()!, "yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture),
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number => type switch
        {
            "Boolean" => value.GetInt32() != 0,
            "Byte" => value.GetByte(),
            "Integer" => value.GetInt16(),
            "Long Integer" => value.GetInt32(),
            "Single" => value.GetSingle(),
            "Double" => value.GetDouble(),
            _ => value.GetDecimal()
        },
        _ => null
    };
}
