/*
 * Moves data between the transaction register's row view model and its edit form. FillLookups
 * fills a row with payee names, category lists and localized captions, then sets its category
 * kind, splits and names from the data service's edit state for one transaction. ToEdit and
 * MapSplits turn a posted form back into a RegisterTransactionEdit with its splits.
 */
using LorsaLio.LocalMoney.Features.Data;
using LorsaLio.LocalMoney.Features.Data.Entities;
using LorsaLio.LocalMoney.Features.MultiLanguage;
using LorsaLio.LocalMoney.Forms;
using LorsaLio.LocalMoney.ViewModels;

namespace LorsaLio.LocalMoney.Controllers;

static class RegisterRowHelper
{
    public static void FillLookups(TransactionRegisterRow row, IDataService data,
        IMultiLanguageService language, Transaction transaction, int? excludeAccountID = null)
    {
        row.RecipientNames = data.GetPayeeLookupNames();

        // When excludeAccountID has a value, the overload that takes an account is called;
        // otherwise the parameterless lookup is used.
        var categories = excludeAccountID.HasValue ? data.GetCategoryRegisterLookup(excludeAccountID.Value) : data.GetCategoryRegisterLookup();
        row.ExpenditureNames = categories.ExpenditureNames;
        row.RevenueNames = categories.RevenueNames;
        row.CategorySubLists = categories.SubLists;
        row.TransferAccountNames = categories.TransferAccountNames;

        row.ExpendituresCaption = language.GetValue("transactions/categories/expenditures");
        row.RevenuesCaption = language.GetValue("transactions/categories/revenues");
        row.SpecialCaption = language.GetValue("transactions/categories/special");
        row.SplitLabel = language.GetValue("transactions/split");
        row.TransferLabel = language.GetValue("transactions/transfer");

        var state = data.GetRegisterCategoryEditState(transaction);
        row.CategoryKind = state.Kind;
        row.Splits = state.Splits;

        // Split and transfer rows show the localized label set above instead of a category name,
        // so the captions must be filled before this step; for example, kind "split" yields the
        // text of transactions/split.
        row.CategoryName = state.Kind switch
        {
            "split" => row.SplitLabel,
            "transfer" => row.TransferLabel,
            _ => state.CategoryName
        };
        row.SubCategoryName = state.SubCategoryName;
    }

    public static RegisterTransactionEdit ToEdit(EditTransactionForm form, decimal amount, bool amountSpecified, bool amountValid, IMultiLanguageService language)
    {
        return new RegisterTransactionEdit
        {
            Date = form.Date,
            RecipientName = form.Recipient,
            CategoryKind = TransferCategoryText.NormalizeKind(form.CategoryKind, form.Category, language),
            CategoryName = form.Category,
            SubCategoryName = form.SubCategory,
            Purpose = form.Purpose,
            Amount = amount,
            AmountSpecified = amountSpecified,
            AmountValid = amountValid,
            CreatePayee = form.CreatePayee,
            Splits = MapSplits(form.Splits)
        };
    }

    public static List<RegisterSplitEdit> MapSplits(List<EditSplitForm> splits)
    {
        // Null or empty input returns null, not an empty list, so the edit carries no splits at
        // all.
        if (splits == null || splits.Count == 0)
            return null;

        var result = new List<RegisterSplitEdit>(splits.Count);
        foreach (var split in splits)
        {
            result.Add(new RegisterSplitEdit
            {
                ID = split.ID,
                CategoryName = split.Category,
                SubCategoryName = split.SubCategory,
                Amount = split.Amount,
                Purpose = split.Purpose
            });
        }

        return result;
    }
}
