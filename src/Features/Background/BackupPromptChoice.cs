namespace LorsaLio.LocalMoney.Features.Background;

/// <summary>
/// Enumerates the answers to the backup prompt.
/// </summary>
internal enum BackupPromptChoice
{
    /// <summary>
    /// The explicit values fix each answer's number, so reordering the members does not change what
    /// a stored choice means.
    /// </summary>
    Cancel = 0,
    Yes = 1,
    No = 2
}
