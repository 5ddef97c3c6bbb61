/*
 * Plain advice record with a status, an optional priority and trigger date, and a required Text.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Advice
{
    public int ID { get; set; }
    public int? AdvId { get; set; }
    public int? Priority { get; set; }
    public int Status { get; set; }
    public DateTime? TriggerDate { get; set; }
    public string Text { get; set; } = null!;
}
