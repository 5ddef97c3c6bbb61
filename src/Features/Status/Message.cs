namespace LorsaLio.LocalMoney.Features.Status;

/// <summary>
/// A status bar message; StartDisplay stays DateTime.MinValue until the message is first shown.
/// </summary>
public class Message
{
    public MessageType MessageType { get; set; }
    public string Text { get; set; } = string.Empty;
    public int MinShowDurationSeconds { get; set; }
    public int MaxShowDurationSeconds { get; set; }
    public DateTime StartDisplay { get; set; } = DateTime.MinValue;
}
