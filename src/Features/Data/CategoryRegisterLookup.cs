/*
 * Plain data shapes for picking a category in the register: name lists for expenditure, revenue
 * and transfer accounts, named sublists, and the edit state of one choice, whose Kind defaults to
 * "category".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LorsaLio.LocalMoney.Features.Data;

public class CategoryRegisterLookup
{
    public IReadOnlyList<string> ExpenditureNames { get; set; }
    public IReadOnlyList<string> RevenueNames { get; set; }
    public IReadOnlyList<CategorySubList> SubLists { get; set; }
    public IReadOnlyList<string> TransferAccountNames { get; set; }
}

public class CategorySubList
{
    public string Name { get; set; }
    public IReadOnlyList<string> Names { get; set; }
}

public class RegisterCategoryEditState
{
    public string Kind { get; set; } = "category";
    public string CategoryName { get; set; }
    public string? SubCategoryName { get; set; }
    public IReadOnlyList<RegisterSplitEdit>? Splits { get; set; }
}
