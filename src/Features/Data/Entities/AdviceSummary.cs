/*
 * Aggregate row with no ID, holding an AdvId, a latest date and a count, each possibly null.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class AdviceSummary
{
    public int? AdvId { get; set; }
    public DateTime? LatestDate { get; set; }
    public int? AdvCount { get; set; }
}
