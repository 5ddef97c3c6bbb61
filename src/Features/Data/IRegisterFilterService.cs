namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Keeps the account-register filter for the lifetime of a document.
/// </summary>
public interface IRegisterFilterService
{
    /// <summary>
    /// Gets the filter for an account, creating it when absent.
    /// </summary>
    RegisterFilter Get(string? documentPath, int accountId);

    /// <summary>
    /// Sets one column's sub-filter for an account register.
    /// </summary>
    void SetColumn(string? documentPath, int accountId, string column, RegisterColumnFilter filter);

    /// <summary>
    /// Clears one column's sub-filter for an account register.
    /// </summary>
    void ClearColumn(string? documentPath, int accountId, string column);
}
