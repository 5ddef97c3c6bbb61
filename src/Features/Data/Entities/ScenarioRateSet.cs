/*
 * Plain set record with nullable EffectID and PersonID links.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class ScenarioRateSet
{
    public int ID { get; set; }
    public int? EffectID { get; set; }
    public int? PersonID { get; set; }
}
