namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService
{
    public bool TryCreateRegisterCategory(string? name, string? parentName, bool isRevenue, out string? canonicalName, out string? errorKey) => throw new NotImplementedException();
}
