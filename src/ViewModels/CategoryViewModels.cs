namespace LorsaLio.LocalMoney.ViewModels;

public class CategoriesViewModel
{
    public bool HasDocument { get; set; }
    public List<CategoryRowViewModel> Rows { get; set; } = new();
}
public class CategoryRowViewModel
{
    public int ID { get; set; }
    public string? Name { get; set; }
    /// <summary>
    /// A header row heads the expenditure or revenue tree and is not a category itself.
    /// </summary>
    public bool IsHeader { get; set; }
    public bool IsSub { get; set; }
    public bool IsRevenue { get; set; }
    public int? ParentCategoryID { get; set; }
    /// <summary>
    /// The category a new row was added beside or under.
    /// </summary>
    public int? TemplateCategoryID { get; set; }
    public bool HasChildren { get; set; }
}
public class CategoryChoiceViewModel
{
    public int ID { get; set; }
    public string? Name { get; set; }
    public bool IsSub { get; set; }
}
public class ConfirmNewCategoryDialogViewModel : DialogViewModel
{
    public string Name { get; set; }
    public string? ParentName { get; set; }
    /// <summary>
    /// A parent name makes the new category a sub-category.
    /// </summary>
    public bool IsSub => !string.IsNullOrEmpty(ParentName);
}
public class CreatedCategoryViewModel
{
    public string? Name { get; set; }
    public string? ParentName { get; set; }
    public bool IsRevenue { get; set; }
}
