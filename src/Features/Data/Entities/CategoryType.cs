/*
 * Lookup record for a category type, with an optional CategoryTypeCode separate from its ID.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class CategoryType
{
    public int ID { get; set; }
    public string? FullName { get; set; }
    public int? FldTrn { get; set; }
    public string? FullAlt { get; set; }
    public int? CategoryTypeCode { get; set; }
}
