using System.Collections;
using System.Globalization;
using System.IO;
using LorsaLio.LocalMoney.Features.Data.Entities;
using JackcessDotNet;
using Microsoft.Extensions.Logging;

namespace LorsaLio.LocalMoney.Features.Data.Import;

public class Money97Importer : IMoney97Importer
{
    private readonly ILogger<Money97Importer> _logger;

    public Money97Importer(ILogger<Money97Importer> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Opens a Money 97 MNY file and transforms its tables into <see cref="FinanceData"/>.
    /// </summary>
    public FinanceData Import(string path)
    {
        // A fresh name per import, so two imports of the same file never share a copy.
        var tempPath = Path.Combine(
            Path.GetTempPath(),
            "LocalMoney-import-" + Guid.NewGuid().ToString("N") + ".mny");
        // The database is opened from the copy so the source file is never opened or locked by the
        // reader.
        File.Copy(path, tempPath, overwrite: true);
        // Clear any read-only attribute inherited from the source.
        File.SetAttributes(tempPath, FileAttributes.Normal);
        try
        {
            return Import(tempPath, Path.GetFileName(path));
        }
        finally
        {
            // Runs after the database opened on the copy has been disposed inside the inner
            // Import, so the file is no longer held open here.
            File.Delete(tempPath);
        }
    }

    private FinanceData Import(string path, string fileName)
    {
        var data = new Money97Data();

        using (var database = Database.Open(path))
        {
            foreach (var tableName in database.ListTables(includeSystemTables: false))
            {
                // MSysObjects, MSysAccessObjects, and anything else Jet
                // keeps for internal use.
                if (tableName.StartsWith("MSys", StringComparison.OrdinalIgnoreCase))
                    continue;

                // Tables absent from the name map are logged and skipped, not treated as errors.
                if (!Money97Names.Tables.TryGetValue(tableName, out var className))
                {
                    _logger.LogWarning("Skipping unmapped Money 97 table {TableName}", tableName);
                    continue;
                }

                var table = database.GetTable(tableName);
                var entityType = ResolveEntityType(className);
                var collection = GetCollection(data, tableName);
                // Every table with an entry in Tables must also have entries in Columns and
                // Collections, or these lookups throw.
                var columns = Money97Names.Columns[tableName];

                var count = 0;
                foreach (var row in JackcessTableReader.ReadRows(table))
                {
                    // Each entity class needs a public parameterless constructor.
                    var instance = Activator.CreateInstance(entityType)!;

                    foreach (var (columnName, propertyName) in columns)
                    {
                        var property = entityType.GetProperty(propertyName);
                        // Mapped names with no matching writable property are ignored, leaving
                        // that property at its default.
                        if (property is null || !property.CanWrite)
                            continue;

                        var value = GetRowValue(row, columnName);
                        property.SetValue(instance, ConvertValue(value, property.PropertyType));
                    }

                    collection.Add(instance);
                    count++;
                }

                // Relies on ACCT rows being Account instances; the cast throws otherwise.
                if (string.Equals(tableName, "ACCT", StringComparison.OrdinalIgnoreCase))
                {
                    var zeroIds = 0;
                    foreach (var entity in collection)
                    {
                        if (((Account)entity).ID == 0)
                            zeroIds++;
                    }
                    _logger.LogInformation(
                        "Imported {Count} accounts, {WithoutID} without ID",
                        count,
                        zeroIds);
                }
                else
                {
                    _logger.LogInformation(
                        "Imported {Count} rows from {TableName}",
                        count,
                        tableName);
                }
            }
        }

        // Tables the source file does not contain must still yield empty lists
        // so later transforms can iterate without null checks.
        data.EnsureLists();

        return Money97Transformer.Transform(data, _logger);
    }

    private static IList GetCollection(Money97Data data, string tableName)
    {
        var propertyName = Money97Names.Collections[tableName];
        var property = typeof(Money97Data).GetProperty(propertyName)!;
        return (IList)property.GetValue(data)!;
    }

    /// <summary>
    /// Throws when the mapped class name does not exist, which aborts the whole import.
    /// </summary>
    private static Type ResolveEntityType(string className)
    {
        // Every entity class lives in the Entities namespace of the
        // LocalMoney assembly which Account belongs to.
        return typeof(Account).Assembly.GetType(
            "LorsaLio.LocalMoney.Features.Data.Entities." + className,
            throwOnError: true)!;
    }

    /// <summary>
    /// Returns null for a column absent from the row, which ConvertValue turns into the property's
    /// empty value.
    /// </summary>
    private static object? GetRowValue(object row, string columnName)
    {
        return row switch
        {
            // Exact lookup first, then a case-insensitive match on the column name.
            IDictionary<string, object?> dictionary =>
                dictionary.TryGetValue(columnName, out var value)
                    ? value
                    : dictionary.FirstOrDefault(entry =>
                        string.Equals(entry.Key, columnName, StringComparison.OrdinalIgnoreCase)).Value,
            IDictionary legacyDictionary =>
                legacyDictionary.Cast<DictionaryEntry>()
                    .FirstOrDefault(d => d.Key is string key &&
                        string.Equals(key, columnName, StringComparison.OrdinalIgnoreCase)).Value,
            _ => null
        };
    }

    /// <summary>
    /// Converts a raw cell value into something assignable to
    /// <paramref name="targetType"/>.
    /// </summary>
    private static object? ConvertValue(object? value, Type targetType)
    {
        var type = Nullable.GetUnderlyingType(targetType) ?? targetType;

        if (value is null || value is DBNull)
        {
            // A missing boolean, nullable or not, reads as false.
            if (type == typeof(bool))
                return false;
            if (type == typeof(string))
                return null;
            // A null cell for a non-nullable value type becomes its default, e.g. 0 for int or 0m
            // for decimal, because SetValue cannot assign null there.
            if (type.IsValueType && Nullable.GetUnderlyingType(targetType) is null)
                return Activator.CreateInstance(type);
            return null;
        }

        // Values whose runtime type already matches the property are passed through, strings only
        // through the unreadable-text filter, so only mismatched cells reach the Convert calls
        // below.
        if (type.IsInstanceOfType(value))
            return value is string text ? JackcessTableReader.NullIfUnreadable(text) : value;

        if (type == typeof(int))
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        if (type == typeof(decimal))
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        if (type == typeof(double))
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        if (type == typeof(DateTime))
            return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        if (type == typeof(bool))
            return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        if (type == typeof(string))
        {
            // A text column may come back as raw bytes rather than a decoded string.
            if (value is byte[] bytes)
                return JackcessTableReader.NullIfUnreadable(DecodeByteString(bytes));
            return JackcessTableReader.NullIfUnreadable(
                Convert.ToString(value, CultureInfo.InvariantCulture));
        }
        if (type == typeof(byte[]))
            return value as byte[] ?? Array.Empty<byte>();

        // Other types fall back to IConvertible and throw on values that cannot be converted.
        return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Best-effort decoding of text stored as raw bytes: even-length octets holding a null byte
    /// are tried as Unicode first, otherwise they are read as cp1252.
    /// </summary>
    private static string? DecodeByteString(byte[] bytes)
    {
        if (bytes is null || bytes.Length == 0)
            return null;

        // Accept the UTF-16LE reading only when the bytes hold a null before their trailing ones,
        // as the high bytes of Latin text do, and no embedded null remains after trimming.
        if (bytes.Length % 2 == 0 && bytes.AsSpan().TrimEnd((byte)0).IndexOf((byte)0) >= 0)
        {
            // For example, bytes 41 00 42 00 decode to "AB" and are accepted, while an even-length
            // ANSI string such as 41 42 holds no null and is read as cp1252.
            var unicode = System.Text.Encoding.Unicode
                .GetString(bytes).TrimEnd('\0');
            if (unicode.IndexOf('\0') < 0)
                return unicode;
        }

        // Odd-length input, even-length input without a null, or an even-length reading that
        // still holds an inner null, falls through here; the cp1252 encoding must be obtainable
        // through Encoding.GetEncoding.
        var ansi = System.Text.Encoding.GetEncoding(1252)
            .GetString(bytes).TrimEnd('\0');
        return string.IsNullOrWhiteSpace(ansi) ? null : ansi;
    }
}
