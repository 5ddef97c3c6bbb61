using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.MultiLanguage;

namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// The texts a register row shows for a transaction.
/// </summary>
public static class RegisterText
{
    /// <summary>
    /// A split shows the split label, a transfer "from" or "to" the linked account (a positive
    /// amount arrived from it), anything else "Main : Sub".
    /// </summary>
    public static string Category(Transaction transaction, IDataService dataService, IMultiLanguageService multiLanguageService)
    {
        if (transaction.Splits is { Count: > 0 })
            return multiLanguageService.GetValue("transactions/split");

        var linkedAccount = dataService.GetAccountName(transaction.LinkedAccountID);
        if (linkedAccount != null)
            return multiLanguageService.GetValue(transaction.Amount > 0 ? "transactions/transferFrom" : "transactions/transferTo", linkedAccount);

        return dataService.GetCategoryName(transaction.CategoryID, true) ?? string.Empty;
    }

    /// <summary>
    /// The transaction's own purpose; a split without one shows its lines' purposes.
    /// </summary>
    public static string Purpose(Transaction transaction)
    {
        if (!string.IsNullOrWhiteSpace(transaction.Purpose) || transaction.Splits is null)
            return transaction.Purpose ?? string.Empty;

        return string.Join("; ", transaction.Splits.Select(split => split.Purpose)
            .Where(purpose => !string.IsNullOrWhiteSpace(purpose)).Distinct());
    }
}

/// <summary>
/// Tells which of category, split or transfer a register entry means.
/// </summary>
public static class TransferCategoryText
{
    /// <summary>
    /// The posted kind wins; a plain category whose text is the localized split or transfer label
    /// (as the register shows those rows) means that kind.
    /// </summary>
    public static string NormalizeKind(string? categoryKind, string? category, IMultiLanguageService multiLanguageService)
    {
        var kind = RegisterCategoryKind.Normalize(categoryKind);
        if (kind != RegisterCategoryKind.Category || string.IsNullOrWhiteSpace(category))
            return kind;

        category = category.Trim();
        if (string.Equals(category, multiLanguageService.GetValue("transactions/split"), StringComparison.CurrentCultureIgnoreCase))
            return RegisterCategoryKind.Split;
        if (string.Equals(category, multiLanguageService.GetValue("transactions/transfer"), StringComparison.CurrentCultureIgnoreCase))
            return RegisterCategoryKind.Transfer;
        return kind;
    }
}
