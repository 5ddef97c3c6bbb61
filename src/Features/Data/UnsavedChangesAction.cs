namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Represents what to do with unsaved changes.
/// </summary>
public enum UnsavedChangesAction
{
    /// <summary>
    /// Values returned by GetUnsavedChangesAction, which may differ when the program is exiting.
    /// </summary>
    None,
    SaveAutomatically,
    Prompt
}
