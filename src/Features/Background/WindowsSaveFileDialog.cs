/*
 * Shows the Windows shell save dialog through COM and returns the path the user picks. Show
 * resolves the owner to its top-level window, creates the dialog and adds option flags to its
 * defaults. It then applies file type filters, a default extension, an existing starting folder, a
 * file name and a title before showing the dialog modally. The chosen shell item is read back as a
 * file system path, and every COM object obtained is released in a finally block whatever the
 * outcome. ToFilters, ToSpec and ToPattern turn (label, extensions) pairs into the dialog's filter
 * strings, and FirstExtension picks the default extension from the same pairs.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace LorsaLio.LocalMoney.Features.Background;

/// <summary>
/// Modern Windows save dialog via the shell's IFileSaveDialog COM interface
/// (Vista+).
///
/// Windows-only (shell32 + the FileSaveDialog COM class); callers must guard
/// with OperatingSystem.IsWindows().
/// </summary>
[SupportedOSPlatform("windows")]
internal static partial class WindowsSaveFileDialog
{
    // FOS_* option flags.
    private const uint FOS_OVERWRITEPROMPT = 0x00000002;
    private const uint FOS_NOCHANGEDIR = 0x00000008;
    private const uint FOS_FORCEFILESYSTEM = 0x00000040;
    private const uint FOS_PATHMUSTEXIST = 0x00000800;

    // IShellItem::GetDisplayName('SIGDN_FILESYSPATH').
    private const uint SIGDN_FILESYSPATH = 0x80058000;

    // HRESULT_FROM_WIN32(ERROR_CANCELLED).
    private const int HRESULT_CANCELLED = unchecked((int)0x800704C7);

    /// <summary>
    /// Converts the starting folder path into the shell item that SetFolder expects; a negative
    /// return is a failure HRESULT.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHCreateItemFromParsingName(
        [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
        IntPtr pbc,
        ref Guid riid,
        out IShellItem ppv);

    /// <summary>
    /// Used by RootOwner to find the top-level window of a handle.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern IntPtr GetAncestor(IntPtr hwnd, uint gaFlags);

    // IFileDialog filter pair.
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct COMDLG_FILTERSPEC
    {
        /// <summary>
        /// Both strings are marshalled as wide-character pointers, matching the native struct's two
        /// string fields in order.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? pszName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string? pszSpec;
    }

    // IShellItem.
    [ComImport]
    [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IShellItem
    {
        /// <summary>
        /// The methods must stay in this order because COM calls go through vtable slots by
        /// position; only GetDisplayName is called here.
        /// </summary>
        [PreserveSig] int BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);
        [PreserveSig] int GetParent(out IShellItem ppsi);
        [PreserveSig] int GetDisplayName(uint sigdnName, out IntPtr ppszName);
        [PreserveSig] int GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);
        [PreserveSig] int Compare(IShellItem psi, uint hint, out int piOrder);
    }

    // IFileSaveDialog with the inherited IModalWindow and IFileDialog methods
    // laid out in vtable order.
    [ComImport]
    [Guid("84bccd23-5fde-4cdb-aea4-af64b83d78ab")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IFileSaveDialog
    {
        /// <summary>
        /// PreserveSig makes every method return its HRESULT instead of throwing, so Show and
        /// GetDisplayName check theirs explicitly; the results of the other calls are not checked.
        /// </summary>
        [PreserveSig] int Show(IntPtr parent);
        [PreserveSig] int SetFileTypes(uint cFileTypes, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] COMDLG_FILTERSPEC[] rgFilterSpec);
        [PreserveSig] int SetFileTypeIndex(uint iFileType);
        [PreserveSig] int GetFileTypeIndex(out uint piFileType);
        [PreserveSig] int Advise(IntPtr pfde, out uint pdwCookie);
        [PreserveSig] int Unadvise(uint dwCookie);
        [PreserveSig] int SetOptions(uint fos);
        [PreserveSig] int GetOptions(out uint pfos);
        [PreserveSig] int SetDefaultFolder(IShellItem psi);
        [PreserveSig] int SetFolder(IShellItem psi);
        [PreserveSig] int GetFolder(out IShellItem ppsi);
        [PreserveSig] int GetCurrentSelection(out IShellItem ppsi);
        [PreserveSig] int SetFileName([MarshalAs(UnmanagedType.LPWStr)] string? pszName);
        [PreserveSig] int GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string? pszName);
        [PreserveSig] int SetTitle([MarshalAs(UnmanagedType.LPWStr)] string? pszTitle);
        [PreserveSig] int SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string? pszText);
        [PreserveSig] int SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string? pszLabel);
        [PreserveSig] int GetResult(out IShellItem ppsi);
        [PreserveSig] int AddPlace(IShellItem psi, int fdap);
        [PreserveSig] int SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string? pszDefaultExtension);
        [PreserveSig] int Close(int hr);
        [PreserveSig] int SetClientGuid(ref Guid guid);
        [PreserveSig] int ClearClientData();
        [PreserveSig] int SetFilter(IntPtr pFilter);
        [PreserveSig] int SetSaveAsItem(IShellItem psi);
        [PreserveSig] int SetProperties(IntPtr pStore);
        [PreserveSig] int SetCollectedProperties(IntPtr pList, [MarshalAs(UnmanagedType.Bool)] bool fAppendDefault);
        [PreserveSig] int GetProperties(out IntPtr ppStore);
        [PreserveSig] int ApplyProperties(IShellItem psi, IntPtr pStore, IntPtr hwnd, IntPtr pSink);
    }

    /// <summary>
    /// Shows a save dialog and returns the chosen file system path, or null
    /// when the user cancels.
    /// </summary>
    /// <param name="owner">The host window HWND, or 0.</param>
    /// <param name="title">Dialog title.</param>
    /// <param name="folder">Initial folder (must exist to apply).</param>
    /// <param name="fileName">Default file name.</param>
    /// <param name="filters">(label, extensions) pairs; extensions are bare
    /// like "db" / "*.db"; a "*" (or null) entry acts as All Files.</param>
    public static string? Show(IntPtr owner, string title, string folder, string fileName, (string Name, string[] Extensions)[]? filters)
    {
        // The save dialog must be owned by the top-level window, not a child one.
        // owner is the HWND Photino.NET reports, which can be an embedded WebView2
        // child rather than the top-level host window. Walk GA_ROOT to resolve the
        // real top-level window; a value of 0 leaves the dialog parentless.
        owner = RootOwner(owner);

        // These are declared outside the try so the finally block can release whichever objects
        // were actually obtained.
        IFileSaveDialog? dialog = null;
        IShellItem? folderItem = null;
        IShellItem? result = null;

        try
        {
            // Casting through object makes the runtime query the created COM object for the
            // IFileSaveDialog interface.
            dialog = (IFileSaveDialog)(object)new FileSaveDialogRCW();

            // Reading the current options first keeps the dialog's defaults. The OR adds the
            // overwrite prompt, leaves the process's current directory unchanged, restricts the
            // choice to file system items and requires the path to exist.
            dialog.GetOptions(out uint options);
            dialog.SetOptions(options | FOS_OVERWRITEPROMPT | FOS_NOCHANGEDIR | FOS_FORCEFILESYSTEM | FOS_PATHMUSTEXIST);

            var specs = ToFilters(filters);
            if (specs != null && specs.Length > 0)
            {
                dialog.SetFileTypes((uint)specs.Length, specs);
                // The file type index is one-based, so 1 selects the first filter.
                dialog.SetFileTypeIndex(1);
            }

            // For example, filters [("Database", ["*.db"]), ("All", ["*"])] give "db", which the
            // dialog appends when the typed name has no extension.
            string? defaultExtension = FirstExtension(filters);
            if (!string.IsNullOrEmpty(defaultExtension))
            {
                dialog.SetDefaultExtension(defaultExtension);
            }

            // The folder is applied only when it exists and its shell item is created; otherwise
            // the dialog picks its own starting folder.
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                var iid = typeof(IShellItem).GUID;
                if (SHCreateItemFromParsingName(folder, IntPtr.Zero, ref iid, out folderItem) >= 0 && folderItem != null)
                {
                    dialog.SetFolder(folderItem);
                }
            }

            if (!string.IsNullOrEmpty(fileName))
            {
                dialog.SetFileName(fileName);
            }

            if (!string.IsNullOrEmpty(title))
            {
                dialog.SetTitle(title);
            }

            // This call blocks until the dialog closes. Cancellation returns null, and any other
            // failure HRESULT becomes an exception.
            int hr = dialog.Show(owner);
            if (hr == HRESULT_CANCELLED)
            {
                return null;
            }

            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            dialog.GetResult(out result);
            // A null result item is treated like a cancel.
            if (result == null)
            {
                return null;
            }

            // The shell allocates the path string. It is copied into a managed string and then
            // freed with FreeCoTaskMem in the inner finally, even if the copy throws.
            int nameHr = result.GetDisplayName(SIGDN_FILESYSPATH, out IntPtr pszPath);
            if (nameHr < 0)
            {
                Marshal.ThrowExceptionForHR(nameHr);
            }

            try
            {
                return Marshal.PtrToStringUni(pszPath);
            }
            finally
            {
                if (pszPath != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(pszPath);
                }
            }
        }
        finally
        {
            // This runs on every exit, including the early null returns and thrown exceptions.
            if (result != null)
            {
                Marshal.ReleaseComObject(result);
            }
            if (folderItem != null)
            {
                Marshal.ReleaseComObject(folderItem);
            }
            if (dialog != null)
            {
                Marshal.ReleaseComObject(dialog);
            }
        }
    }

    // GA_ROOT: resolve a (possibly child) window to its top-level window.
    // Returns the root window when there is one; otherwise returns the original
    // handle unchanged.
    private static IntPtr RootOwner(IntPtr hwnd)
    {
        // A zero handle stays zero without calling GetAncestor, so the dialog is shown without an
        // owner.
        if (hwnd == IntPtr.Zero)
        {
            return IntPtr.Zero;
        }

        // The value 2 is GA_ROOT; if GetAncestor returns zero, the original handle is used.
        IntPtr rootOwner = GetAncestor(hwnd, /* GA_ROOT */ 2);
        return rootOwner != IntPtr.Zero ? rootOwner : hwnd;
    }

    private static COMDLG_FILTERSPEC[]? ToFilters((string Name, string[] Extensions)[]? filters)
    {
        // Null or empty input yields null, and Show then sets no file types.
        if (filters == null || filters.Length == 0)
        {
            return null;
        }

        var specs = new COMDLG_FILTERSPEC[filters.Length];
        for (int i = 0; i < filters.Length; i++)
        {
            // A null label becomes an empty string.
            specs[i].pszName = filters[i].Name ?? string.Empty;
            specs[i].pszSpec = ToSpec(filters[i].Extensions);
        }

        return specs;
    }

    /// <summary>
    /// Joins each extension's pattern with semicolons; for example, ["db", ".bak", "*"] gives
    /// "*.db;*.bak;*.*". A null or empty list means all files.
    /// </summary>
    private static string ToSpec(string[]? extensions)
    {
        if (extensions == null || extensions.Length == 0)
        {
            return "*.*";
        }

        string spec = string.Empty;
        foreach (string ext in extensions)
        {
            string pattern = ToPattern(ext);
            if (!string.IsNullOrEmpty(pattern))
            {
                if (spec.Length > 0)
                {
                    spec += ";";
                }

                spec += pattern;
            }
        }

        return string.IsNullOrEmpty(spec) ? "*.*" : spec;
    }

    /// <summary>
    /// Normalises one extension to a wildcard pattern: "db" and ".db" give "*.db", "*.db" is
    /// returned as it is, and an empty entry or "*" gives "*.*".
    /// </summary>
    private static string ToPattern(string extension)
    {
        if (string.IsNullOrEmpty(extension) || extension == "*")
        {
            return "*.*";
        }

        if (extension.StartsWith("*."))
        {
            return extension;
        }

        return extension.StartsWith('.') ? "*" + extension : "*." + extension;
    }

    // The bare extension used when the user's typed name has none.
    private static string? FirstExtension((string Name, string[] Extensions)[]? filters)
    {
        // Scans the filters in order and returns the first entry that is neither empty nor a
        // wildcard, stripped to a bare extension: "*.db", ".db" and "db" all give "db". It returns
        // null when every entry is a wildcard, and Show then sets no default extension.
        if (filters == null)
        {
            return null;
        }

        foreach (var (_, extensions) in filters)
        {
            if (extensions == null)
            {
                continue;
            }

            foreach (string ext in extensions)
            {
                if (string.IsNullOrEmpty(ext) || ext == "*" || ext == "*.*")
                {
                    continue;
                }

                return ext.StartsWith("*.") ? ext[2..] : ext.TrimStart('.');
            }
        }

        return null;
    }
}
