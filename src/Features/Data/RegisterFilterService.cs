namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Keeps one register filter per account for the life of a document: asking for another document
/// (or none) drops every stored filter.
/// </summary>
public class RegisterFilterService : IRegisterFilterService
{
    private readonly object _lock = new();
    private readonly Dictionary<int, RegisterFilter> _filters = new();
    private string? _documentPath;

    /// <summary>
    /// Returns a copy, so a caller's changes do not alter the stored filter.
    /// </summary>
    public RegisterFilter Get(string? documentPath, int accountId)
    {
        lock (_lock)
            return FilterFor(documentPath, accountId).Copy();
    }

    /// <summary>
    /// A null filter (blank dialog fields) clears the column.
    /// </summary>
    public void SetColumn(string? documentPath, int accountId, string column, RegisterColumnFilter? filter)
    {
        lock (_lock)
            FilterFor(documentPath, accountId).Set(column, filter?.Copy());
    }

    public void ClearColumn(string? documentPath, int accountId, string column) => SetColumn(documentPath, accountId, column, null);

    private RegisterFilter FilterFor(string? documentPath, int accountId)
    {
        if (documentPath is null || !string.Equals(documentPath, _documentPath, StringComparison.OrdinalIgnoreCase))
        {
            _filters.Clear();
            _documentPath = documentPath;
        }
        if (!_filters.TryGetValue(accountId, out var filter))
            _filters[accountId] = filter = new RegisterFilter();
        return filter;
    }
}
