namespace LorsaLio.LocalMoney.Features.Status;

/// <summary>
/// A progress bar of the status bar, found by ID and updated in place.
/// </summary>
public class Progress
{
    public Guid ID { get; set; }
    public string Caption { get; set; } = string.Empty;
    public float Percent { get; set; }
}
