/*
 * Plain holder for one category's editable fields, with optional parent and template IDs.
 */
namespace LorsaLio.LocalMoney.Features.Data;

public class CategoryEdit
{
    public int ID { get; set; }
    public string Name { get; set; }
    public bool IsSub { get; set; }
    public bool IsRevenue { get; set; }
    public int? ParentCategoryID { get; set; }
    public int? TemplateCategoryID { get; set; }
}
