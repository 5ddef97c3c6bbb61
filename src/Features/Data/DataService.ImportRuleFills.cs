/*
 * Fills an import rule's transfer or category target into an ImportRuleFields object, and hands
 * out the next ID and sort order for a new import rule. Both fill methods return false and leave
 * the fields unchanged when a precondition fails. Once the transfer fill sets the kind to
 * Transfer, the category fill declines. These helpers take no lock themselves and read the
 * service's shared collections.
 */
using LorsaLio.LocalMoney.Features.Data.Entities;

namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService
{
    /// <summary>
    /// A transfer is filled only in one case: both category and transfer are allowed, no category
    /// or subcategory is entered, the rule targets an open account other than the fields' own
    /// account, and that account has a formatted name. The name is stored as the subcategory.
    /// </summary>
    private bool TryFillImportRuleTransferUnlocked(ImportRule rule, ImportRuleFields fields)
    {
        if (!fields.AllowCategory || !fields.AllowTransfer)
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(fields.CategoryName) || !string.IsNullOrWhiteSpace(fields.SubCategoryName))
        {
            return false;
        }

        if (!rule.DestinationAccountID.HasValue || rule.DestinationAccountID.Value == fields.AccountID)
        {
            return false;
        }

        if (!AccountsDictionary.TryGetValue(rule.DestinationAccountID.Value, out Account? toAccount) || toAccount.IsClosed)
        {
            return false;
        }

        string? transferTitle = FormatAccountNameUnlocked(toAccount.ID);
        if (transferTitle is null)
        {
            return false;
        }

        fields.CategoryKind = RegisterCategoryKind.Transfer;
        fields.SubCategoryName = transferTitle;
        return true;
    }

    /// <summary>
    /// With no category entered, both rule parts are copied. With a matching category and an empty
    /// subcategory, only the rule's subcategory is added. A different category or an existing
    /// subcategory changes nothing.
    /// </summary>
    private bool TryFillImportRuleCategoryUnlocked(ImportRule rule, ImportRuleFields fields)
    {
        if (!fields.AllowCategory || fields.CategoryKind == RegisterCategoryKind.Transfer)
        {
            return false;
        }

        if (rule.DestinationCategoryID is null or 0)
        {
            return false;
        }

        SplitCategoryPartsUnlocked(rule.DestinationCategoryID.Value, out string? ruleCategory, out string? ruleSubCategory);
        if (string.IsNullOrWhiteSpace(ruleCategory))
        {
            return false;
        }

        bool hasCategory = !string.IsNullOrWhiteSpace(fields.CategoryName);
        bool hasSubCategory = !string.IsNullOrWhiteSpace(fields.SubCategoryName);

        if (!hasCategory)
        {
            fields.CategoryName = ruleCategory;
            fields.SubCategoryName = ruleSubCategory;
            return true;
        }

        if (!NamesMatch(fields.CategoryName, ruleCategory))
        {
            return false;
        }

        if (hasSubCategory || string.IsNullOrWhiteSpace(ruleSubCategory))
        {
            return false;
        }

        fields.SubCategoryName = ruleSubCategory;
        return true;
    }

    private ImportRule? FindImportRuleUnlocked(int id)
    {
        // IDs of zero or less never match a rule.
        if (_financeData?.ImportRules is not { } rules || id <= 0)
        {
            return null;
        }

        return rules.FirstOrDefault(rule => rule.ID == id);
    }

    private int NextImportRuleIdUnlocked() =>
        NextIdFrom<ImportRule>(null, _financeData?.ImportRules, static rule => rule.ID);

    /// <summary>
    /// Example: sort orders 3, 7 and 5 give 8. With no rules, or with all orders at zero or below,
    /// the result is 1.
    /// </summary>
    private int NextImportRuleSortOrderUnlocked()
    {
        int maxOrder = 0;
        if (_financeData?.ImportRules is not null)
        {
            foreach (ImportRule rule in _financeData.ImportRules)
            {
                if (rule.SortOrder > maxOrder)
                {
                    maxOrder = rule.SortOrder;
                }
            }
        }

        return maxOrder + 1;
    }
}
