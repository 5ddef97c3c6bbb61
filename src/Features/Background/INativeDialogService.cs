namespace LorsaLio.LocalMoney.Features.Background;

/// <summary>
/// Shows native host dialogs.
/// </summary>
public interface INativeDialogService
{
    /// <summary>
    /// Shows a native open file dialog.
    /// </summary>
    string? ShowOpenFile(string title, string? defaultPath, (string Name, string[] Extensions)[] filters);

    /// <summary>
    /// Shows a native SaveAs dialog.
    /// </summary>
    string? ShowSaveFile(string title, string? defaultPath, (string Name, string[] Extensions)[] filters);

    /// <summary>
    /// Shows a native three-button confirmation dialog.
    /// </summary>
    NativeConfirmResult ConfirmYesNoCancel(string title, string message);

    /// <summary>
    /// Shows a native two-button confirmation dialog.
    /// </summary>
    NativeConfirmResult ConfirmYesNo(string title, string message);
}

/// <summary>
/// Enumerates the result of a confirmation dialog.
/// </summary>
public enum NativeConfirmResult
{
    /// <summary>
    /// Yes, No and Cancel map to the dialog buttons; ConfirmYesNo offers only Yes and No.
    /// </summary>
    Yes,
    No,
    Cancel
}
