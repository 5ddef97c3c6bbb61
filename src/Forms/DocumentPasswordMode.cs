namespace LorsaLio.LocalMoney.Forms;

/// <summary>
/// The roles the file password screen serves.
/// </summary>
public enum DocumentPasswordMode
{
    /// <summary>Set the password of a new document.</summary>
    Create,
    /// <summary>Ask for the password of a document being imported.</summary>
    Import,
    /// <summary>Ask for the password to unlock a document.</summary>
    Unlock,
    /// <summary>Set the password of an open document.</summary>
    Protect,
}
