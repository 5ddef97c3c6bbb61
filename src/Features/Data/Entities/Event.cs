/*
 * Plain event row with no behaviour. StartDate and EndDate are separate fields from EvdStart,
 * EvdEnd, DdtStart and DdtEnd. Frequency and IsEnabled are non-nullable and default to 0 and
 * false.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Event
{
    public int ID { get; set; }
    public int? PersonID { get; set; }
    public int? EventType { get; set; }
    public string? FullName { get; set; }
    public int? EvdStart { get; set; }
    public DateTime? StartDate { get; set; }
    public int? EvdEnd { get; set; }
    public DateTime? EndDate { get; set; }
    public int Frequency { get; set; }
    public double? FrqInstCount { get; set; }
    public bool IsEnabled { get; set; }
    public double? DdtStart { get; set; }
    public double? DdtEnd { get; set; }
}
