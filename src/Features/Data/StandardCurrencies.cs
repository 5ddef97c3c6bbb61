using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// The ISO 4217 currencies a new document starts with.
/// </summary>
public static class StandardCurrencies
{
    public static List<Currency> CreateList() => throw new NotImplementedException();

    public static int MergeMissing(List<Currency> currencies) => throw new NotImplementedException();
}
