namespace LorsaLio.LocalMoney.Features.Data;

public partial class DataService
{
    /// <summary>
    /// Creates the main category (under the revenue or expenditure root) or the sub-category of the
    /// named main category that a register entry typed, by way of TrySaveCategory. A name that
    /// exists already succeeds with its stored spelling.
    /// </summary>
    public bool TryCreateRegisterCategory(string? name, string? parentName, bool isRevenue, out string? canonicalName, out string? errorKey)
    {
        canonicalName = null;
        errorKey = null;
        int? parentId = null;
        lock (_dataLock)
        {
            if (_financeData is null)
                return false;

            if (!string.IsNullOrWhiteSpace(parentName))
            {
                parentId = FindMainCategoryIdByName(parentName);
                if (parentId is null)
                {
                    errorKey = "categories/validation/parentRequired";
                    return false;
                }
            }

            if (!string.IsNullOrWhiteSpace(name))
            {
                var existingId = parentId is null ? FindMainCategoryIdByName(name) : FindCategoryIdByParts(parentName!, name);
                if (existingId is not null)
                {
                    canonicalName = CategoryDisplayName(CategoriesDictionary[existingId.Value]);
                    return true;
                }
            }
        }

        var edit = new CategoryEdit { Name = name!, IsSub = parentId is not null, ParentCategoryID = parentId, IsRevenue = isRevenue };
        if (!TrySaveCategory(edit, out var saved, out errorKey, out _))
            return false;
        canonicalName = saved!.FullName;
        return true;
    }
}
