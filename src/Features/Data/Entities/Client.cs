/*
 * Minimal record pairing a client ID with an optional full name.
 */
namespace LorsaLio.LocalMoney.Features.Data.Entities;

public class Client
{
    public int ID { get; set; }
    public string? FullName { get; set; }
}
