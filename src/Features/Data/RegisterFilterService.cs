namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Keeps one register filter per account for the life of a document.
/// </summary>
public class RegisterFilterService : IRegisterFilterService
{
    public RegisterFilter Get(string? documentPath, int accountId) => throw new NotImplementedException();

    public void SetColumn(string? documentPath, int accountId, string column, RegisterColumnFilter filter) => throw new NotImplementedException();

    public void ClearColumn(string? documentPath, int accountId, string column) => throw new NotImplementedException();
}
