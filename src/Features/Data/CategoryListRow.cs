/*
 * One row of a category list; flags mark headers, subcategories, revenue and rows that have
 * children.
 */
using System.Text.Json.Serialization;

namespace LorsaLio.LocalMoney.Features.Data;

public class CategoryListRow
{
    public int ID { get; set; }
    public string Name { get; set; }
    public bool IsHeader { get; set; }
    public bool IsSub { get; set; }
    public bool IsRevenue { get; set; }
    public int? ParentCategoryID { get; set; }
    public bool HasChildren { get; set; }
}
