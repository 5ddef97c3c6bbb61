using System.Runtime.InteropServices;

namespace LorsaLio.LocalMoney.Features.Background;

internal static partial class WindowsSaveFileDialog
{
    /// <summary>
    /// The shell's FileSaveDialog coclass (CLSID_FileSaveDialog); Windows only.
    /// </summary>
    [ComImport, Guid("C0B4E2F3-BA21-4773-8DBA-335EC946EB8B")]
    private class FileSaveDialogRCW
    {
    }
}
