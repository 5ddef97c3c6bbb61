using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.MultiLanguage;

namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// The texts a register row shows for a transaction.
/// </summary>
public static class RegisterText
{
    public static string Category(Transaction transaction, IDataService dataService, IMultiLanguageService multiLanguageService) => throw new NotImplementedException();

    public static string Purpose(Transaction transaction) => throw new NotImplementedException();
}

/// <summary>
/// Tells which of category, split or transfer a register entry means.
/// </summary>
public static class TransferCategoryText
{
    public static string NormalizeKind(string? categoryKind, string? category, IMultiLanguageService multiLanguageService) => throw new NotImplementedException();
}
