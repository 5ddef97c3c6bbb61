/*
 * Criterion row linked to a view by ViewID, with optional sub-view, operator and item numbers, and
 * its value held as raw VarBytes next to a VariantType number.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Criterion
{
    public int ID { get; set; }
    public int? ViewID { get; set; }
    public int? Interface { get; set; }
    public int? BooleanOperator { get; set; }
    public int? ItemID { get; set; }
    public int? CriterionType { get; set; }
    public int? ComparisonOperator { get; set; }
    public int? SubViewID { get; set; }
    public int? VariantType { get; set; }
    public byte[]? VarBytes { get; set; }
}
