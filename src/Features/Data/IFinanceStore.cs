namespace LorsaLio.LocalMoney.Features.Data;

/// <summary>
/// Provides storage for the finance data of LocalMoney.
/// </summary>
public interface IFinanceStore
{
    /// <summary>
    /// Gets or sets the persisted document path.
    /// </summary>
    string? Path { get; set; }

    /// <summary>
    /// Gets the persisted document file name for display.
    /// </summary>
    string FileName { get; }

    /// <summary>
    /// Gets whether the persisted document exists.
    /// </summary>
    bool Exists { get; }

    /// <summary>
    /// Returns whether a document file is password protected.
    /// </summary>
    bool IsEncrypted(string path);

    /// <summary>
    /// Loads finance data from the persisted document.
    /// </summary>
    FinanceData Load(string? password);

    /// <summary>
    /// Saves finance data to the persisted document.
    /// </summary>
    /// <param name="data">The finance data to save.</param>
    /// <param name="password">The password to protect the file with, or null.</param>
    void Save(FinanceData data, string? password);
}
