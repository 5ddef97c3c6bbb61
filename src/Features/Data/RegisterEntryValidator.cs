/*
 * Validates a register or scheduled-payment entry in a fixed order: date, recipient, category by
 * kind, then amount. Only the first failure is reported, as a localization key plus the field name
 * to mark. RegisterCategoryKind folds the kind text to one of three constants before the checks.
 */
namespace LorsaLio.LocalMoney.Features.Data;

public static class RegisterCategoryKind
{
    public const string Category = "category";
    public const string Split = "split";
    public const string Transfer = "transfer";

    /// <summary>
    /// The match ignores case, and null or unknown text becomes Category, e.g. "SPLIT" gives split
    /// and "other" gives category.
    /// </summary>
    public static string Normalize( string? kind ) => string.Equals( kind, Split, StringComparison.OrdinalIgnoreCase )
        ? Split
        : string.Equals( kind, Transfer, StringComparison.OrdinalIgnoreCase )
            ? Transfer
            : Category;
}

/// <summary>Shared register/scheduled-payment entry validation; returns localization keys for client display.</summary>
public static class RegisterEntryValidator
{
    public const string DateField = "Date";
    public const string RecipientField = "Recipient";
    public const string CategoryField = "Category";
    public const string SubCategoryField = "SubCategory";
    public const string AmountField = "Amount";

    public static bool TryValidate(
        bool recipientRequired,
        bool mainCategoryRequired,
        bool subCategoryRequired,
        DateTime date,
        string? recipientName,
        string? categoryKind,
        string? categoryName,
        string? subCategoryName,
        bool amountSpecified,
        bool amountValid,
        bool hasSplits,
        out string? errorKey,
        out string? field )
    {
        categoryKind = RegisterCategoryKind.Normalize( categoryKind );
        // A default DateTime counts as a missing date.
        if (date == default)
        {
            errorKey = "transactions/validation/dateRequired";
            field = DateField;
            return false;
        }
        if (recipientRequired && string.IsNullOrWhiteSpace( recipientName ))
        {
            errorKey = "transactions/validation/recipientRequired";
            field = RecipientField;
            return false;
        }

        if (categoryKind == RegisterCategoryKind.Transfer)
        {
            // A transfer's target account travels in subCategoryName and is always required; the
            // two category-required flags do not apply to transfers or splits.
            if (string.IsNullOrWhiteSpace( subCategoryName ))
            {
                errorKey = "transactions/validation/transferAccountRequired";
                field = SubCategoryField;
                return false;
            }
        }
        else if (categoryKind == RegisterCategoryKind.Split)
        {
            // A split needs its split lines; its category names are not checked.
            if (!hasSplits)
            {
                errorKey = "transactions/validation/splitRequired";
                field = CategoryField;
                return false;
            }
        }
        else if (mainCategoryRequired && string.IsNullOrWhiteSpace( categoryName ))
        {
            errorKey = "transactions/validation/categoryRequired";
            field = CategoryField;
            return false;
        }
        else if (subCategoryRequired && string.IsNullOrWhiteSpace( subCategoryName ))
        {
            // The subcategory is checked only for plain categories and only after the main
            // category has passed.
            errorKey = "transactions/validation/subCategoryRequired";
            field = SubCategoryField;
            return false;
        }

        // Amount errors are reported only once every earlier field passes, and a missing amount is
        // reported before an invalid one.
        if (!amountSpecified)
        {
            errorKey = "transactions/validation/amountRequired";
            field = AmountField;
            return false;
        }

        if (!amountValid)
        {
            errorKey = "transactions/validation/amountInvalid";
            field = AmountField;
            return false;
        }

        errorKey = null;
        field = null;
        return true;
    }
}
