/*
 * Maps an ID to a required CategoryID, with no other data.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class StandardIndustrialClassification
{
    public int ID { get; set; }
    public int CategoryID { get; set; }
}
