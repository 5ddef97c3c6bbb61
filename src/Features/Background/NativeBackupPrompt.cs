/*
 * Picks the backup prompt for the current operating system and returns the answer as a
 * NativeBackupPromptResult.
 */
using System.Runtime.InteropServices;

namespace LorsaLio.LocalMoney.Features.Background;

/// <summary>
/// Its default value has Shown false and both option flags false, which is what unsupported
/// platforms receive.
/// </summary>
readonly struct NativeBackupPromptResult
{
    public bool Shown { get; init; }
    public BackupPromptChoice Choice { get; init; }
    public bool BackupOnExit { get; init; }
    public bool KeepOldVersions { get; init; }
}

// Shows the native backup prompt on Windows and Linux. Elsewhere nothing is shown and the
// default result is returned.
static class NativeBackupPrompt
{
    /// <summary>
    /// The owner window handle reaches only the Windows prompt; the GTK prompt is called without
    /// it.
    /// </summary>
    public static NativeBackupPromptResult Show(nint owner, string title, string message,
        string alwaysLabel, string keepLabel, string yesLabel, string noLabel, string cancelLabel,
        bool backupOnExit, bool keepOldVersions)
        => RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
            ? Win32BackupPrompt.Show(owner, title, message, alwaysLabel, keepLabel, yesLabel, noLabel,
                cancelLabel, backupOnExit, keepOldVersions)
            : RuntimeInformation.IsOSPlatform(OSPlatform.Linux)

                ? GtkBackupPrompt.Show(title, message, alwaysLabel, keepLabel, yesLabel, noLabel,
                    cancelLabel, backupOnExit, keepOldVersions)
                : default;
}
