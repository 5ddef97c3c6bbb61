/*
 * Plain split record holding CshrPre and CshrPost as nullable ints, next to a double PriceSplit
 * and its IsFractSplit flag.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class SecuritySplit
{
    public int ID { get; set; }
    public int? CshrPre { get; set; }
    public int? CshrPost { get; set; }
    public DateTime? RecordDate { get; set; }
    public double? PriceSplit { get; set; }
    public bool IsFractSplit { get; set; }
}
