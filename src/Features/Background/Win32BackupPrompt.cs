/*
 * Shows a modal Win32 dialog that asks whether to back up now and lets the user change two backup
 * settings. Show builds an in-memory dialog template, pins it and runs it with
 * DialogBoxIndirectParamW. The dialog is owned by the top-level ancestor of the given window, if
 * there is one. OnDialog seeds the two check boxes from the static _state when the dialog opens.
 * When a button is pressed or the window closes, Finish copies the final check states and the
 * choice back into _state. Show turns _state into the result and clears it, so only one prompt may
 * run at a time.
 */
using System.Runtime.InteropServices;

namespace LorsaLio.LocalMoney.Features.Background;

internal static class Win32BackupPrompt
{
    private const int WM_INITDIALOG = 0x0110;
    private const int WM_COMMAND = 0x0111;
    private const int WM_CLOSE = 0x0010;

    private const int IDOK = 1;
    private const int IDCANCEL = 2;
    private const int IDYES = 6;
    private const int IDNO = 7;
    /// <summary>
    /// These are the control ids of the two check boxes in the template; CheckDlgButton and
    /// IsDlgButtonChecked find the boxes by them.
    /// </summary>
    private const int IdAlways = 101;
    private const int IdKeep = 102;

    private const uint WS_POPUP = 0x80000000;
    private const uint WS_CAPTION = 0x00C00000;
    private const uint WS_SYSMENU = 0x00080000;
    private const uint WS_CHILD = 0x40000000;
    private const uint WS_VISIBLE = 0x10000000;
    private const uint WS_TABSTOP = 0x00010000;
    private const uint DS_SETFONT = 0x00000040;
    private const uint DS_MODALFRAME = 0x00000080;
    private const uint DS_CENTER = 0x00000800;
    private const uint DS_SETFOREGROUND = 0x00000200;
    private const uint SS_NOPREFIX = 0x00000080;
    private const uint BS_DEFPUSHBUTTON = 0x00000001;
    private const uint BS_AUTOCHECKBOX = 0x00000003;
    /// <summary>
    /// These are the predefined window-class atoms for buttons and static text; each template item
    /// writes one after a 0xFFFF marker.
    /// </summary>
    private const ushort ButtonClass = 0x0080;
    private const ushort StaticClass = 0x0082;

    /// <summary>
    /// Held in a static field so the delegate stays reachable while native code calls the function
    /// pointer marshaled from it.
    /// </summary>
    private static readonly DialogProc DialogProcedure = OnDialog;
    /// <summary>
    /// Carries the initial settings into OnDialog and the user's final choices back out to Show. It
    /// is non-null only while Show is running.
    /// </summary>
    private static PromptState? _state;

    private delegate nint DialogProc(nint hwnd, uint msg, nint wParam, nint lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint DialogBoxIndirectParamW(
        nint hInstance,
        nint template,
        nint parent,
        DialogProc dialogFunc,
        nint initParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EndDialog(nint hDlg, nint result);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool CheckDlgButton(nint hDlg, int buttonId, uint check);

    [DllImport("user32.dll")]
    private static extern uint IsDlgButtonChecked(nint hDlg, int buttonId);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern nint GetModuleHandle(string? moduleName);

    [DllImport("user32.dll")]
    private static extern nint GetAncestor(nint hwnd, uint gaFlags);

    public static NativeBackupPromptResult Show(
        nint owner,
        string title,
        string message,
        string alwaysLabel,
        string keepLabel,
        string yesLabel,
        string noLabel,
        string cancelLabel,
        bool backupOnExit,
        bool keepOldVersions)
    {
        // OnDialog copies these seeded flags into the check boxes when the dialog opens.
        _state = new PromptState
        {
            Choice = BackupPromptChoice.Cancel,
            BackupOnExit = backupOnExit,
            KeepOldVersions = keepOldVersions
        };

        var template = BuildTemplate(title, message, alwaysLabel, keepLabel, yesLabel, noLabel, cancelLabel);
        // The template is pinned so its address stays fixed while Windows reads it. The handle is
        // freed once the modal call returns.
        var handle = GCHandle.Alloc(template, GCHandleType.Pinned);
        try
        {
            // The call blocks until Finish calls EndDialog. Its return value is checked only for
            // the failure value; the outcome is read from _state.
            var result = DialogBoxIndirectParamW(
                GetModuleHandle(null),
                handle.AddrOfPinnedObject(),
                RootOwner(owner),
                DialogProcedure,
                nint.Zero);
            // -1 means the dialog could not be created, so the last Win32 error is raised as an
            // exception.
            if (result == -1)
            {
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            }

            return new NativeBackupPromptResult
            {
                Shown = true,
                Choice = _state.Choice,
                BackupOnExit = _state.BackupOnExit,
                KeepOldVersions = _state.KeepOldVersions
            };
        }
        finally
        {
            handle.Free();
            _state = null;
        }
    }

    private sealed class PromptState
    {
        public BackupPromptChoice Choice;
        public bool BackupOnExit;
        public bool KeepOldVersions;
    }

    /// <summary>
    /// Collects template bytes in little-endian order: WriteU32 writes the low 16-bit half first,
    /// then the high half.
    /// </summary>
    private sealed class DialogTemplate
    {
        private readonly List<byte> _bytes = new();

        public void WriteU16(ushort value)
        {
            _bytes.Add((byte)value);
            _bytes.Add((byte)(value >> 8));
        }

        public void WriteU32(uint value)
        {
            WriteU16((ushort)value);
            WriteU16((ushort)(value >> 16));
        }

        public void WriteI16(short value) => WriteU16(unchecked((ushort)value));

        /// <summary>
        /// Writes UTF-16 code units followed by a zero terminator. A null or empty string writes
        /// only the terminator.
        /// </summary>
        public void WriteSz(string? value)
        {
            value ??= string.Empty;
            foreach (var ch in value)
            {
                WriteU16(ch);
            }

            WriteU16(0);
        }

        /// <summary>
        /// Each item template must start on a 4-byte boundary, measured from the start of the
        /// buffer. For example, a buffer of 46 bytes gets 2 zero bytes before the item. After the
        /// style come the extended style (0), position, size and id.
        /// </summary>
        public void Item(uint style, short x, short y, short cx, short cy, ushort id, ushort classAtom, string text)
        {
            while (_bytes.Count % 4 != 0)
            {
                _bytes.Add(0);
            }

            WriteU32(style);
            WriteU32(0);
            WriteI16(x);
            WriteI16(y);
            WriteI16(cx);
            WriteI16(cy);
            WriteU16(id);
            // 0xFFFF tells Windows that the next word is a class atom, not a class-name string.
            // The trailing 0 is the size of the creation data, which is none.
            WriteU16(0xFFFF);
            WriteU16(classAtom);
            WriteSz(text);
            WriteU16(0);
        }

        public byte[] ToArray() => _bytes.ToArray();
    }

    private static byte[] BuildTemplate(
        string title,
        string message,
        string alwaysLabel,
        string keepLabel,
        string yesLabel,
        string noLabel,
        string cancelLabel)
    {
        var t = new DialogTemplate();
        var style = WS_POPUP | WS_CAPTION | WS_SYSMENU | DS_SETFONT | DS_MODALFRAME | DS_CENTER | DS_SETFOREGROUND;
        var extendedStyle = 0u;

        t.WriteU32(style);
        t.WriteU32(extendedStyle);
        // This is the item count and must equal the number of Item calls below, which is six.
        // Adding a control without updating it leaves the control out.
        t.WriteU16(6);
        t.WriteI16(0);
        t.WriteI16(0);
        // Positions and sizes in the template are dialog units, not pixels. The header ends with a
        // zero menu, a zero class (the default dialog class), the title, and then the font point
        // size and face required by DS_SETFONT.
        t.WriteI16(460);
        t.WriteI16(120);
        t.WriteU16(0);
        t.WriteU16(0);
        t.WriteSz(title);
        t.WriteU16(9);
        t.WriteSz("Segoe UI");

        // The message control uses id 0xFFFF because it is never queried.
        t.Item(WS_CHILD | WS_VISIBLE | SS_NOPREFIX, 8, 8, 444, 40, 0xFFFF, StaticClass, message);
        t.Item(WS_CHILD | WS_VISIBLE | BS_AUTOCHECKBOX | WS_TABSTOP, 8, 52, 444, 14, IdAlways, ButtonClass, alwaysLabel);
        t.Item(WS_CHILD | WS_VISIBLE | BS_AUTOCHECKBOX | WS_TABSTOP, 8, 70, 444, 14, IdKeep, ButtonClass, keepLabel);
        // The buttons are 80 units wide with 6-unit gaps: 200+80+6 = 286 and 286+80+6 = 372. The
        // last button ends at 452, leaving the same 8-unit margin as the left edge of the 460-wide
        // dialog.
        t.Item(WS_CHILD | WS_VISIBLE | WS_TABSTOP | BS_DEFPUSHBUTTON, 200, 94, 80, 16, IDYES, ButtonClass, yesLabel);
        t.Item(WS_CHILD | WS_VISIBLE | WS_TABSTOP, 286, 94, 80, 16, IDNO, ButtonClass, noLabel);
        t.Item(WS_CHILD | WS_VISIBLE | WS_TABSTOP, 372, 94, 80, 16, IDCANCEL, ButtonClass, cancelLabel);

        return t.ToArray();
    }

    /// <summary>
    /// Returning 1 marks a message as handled. Returning zero leaves it to the default dialog
    /// handling.
    /// </summary>
    private static nint OnDialog(nint hDlg, uint msg, nint wParam, nint lParam)
    {
        switch (msg)
        {
            case WM_INITDIALOG:
                CheckDlgButton(hDlg, IdAlways, _state?.BackupOnExit == true ? 1u : 0u);
                CheckDlgButton(hDlg, IdKeep, _state?.KeepOldVersions == true ? 1u : 0u);
                return 1;

            case WM_CLOSE:
                Finish(hDlg, BackupPromptChoice.Cancel);
                return 1;

            case WM_COMMAND:
                // The low word of wParam is the id of the control or command that sent the
                // message.
                var command = wParam.ToInt32() & 0xFFFF;
                if (command == IDYES || command == IDOK)
                {
                    Finish(hDlg, BackupPromptChoice.Yes);
                    return 1;
                }

                if (command == IDNO)
                {
                    Finish(hDlg, BackupPromptChoice.No);
                    return 1;
                }

                if (command == IDCANCEL)
                {
                    Finish(hDlg, BackupPromptChoice.Cancel);
                    return 1;
                }

                // Check-box clicks also arrive here with ids 101 and 102. They fall through so the
                // auto-checkbox toggles itself, and their state is read only in Finish.
                break;
        }

        return nint.Zero;
    }

    /// <summary>
    /// A zero owner stays zero, giving an unowned dialog. Otherwise it uses the top-level ancestor,
    /// falling back to the given handle if GetAncestor returns zero.
    /// </summary>
    private static nint RootOwner(nint hwnd)
    {
        if (hwnd == nint.Zero)
        {
            return nint.Zero;
        }

        const uint GA_ROOT = 2;
        var root = GetAncestor(hwnd, GA_ROOT);
        return root == nint.Zero ? hwnd : root;
    }

    /// <summary>
    /// The check states are read before EndDialog while the controls still exist. Only a state of
    /// exactly 1 counts as checked.
    /// </summary>
    private static void Finish(nint hDlg, BackupPromptChoice choice)
    {
        if (_state is not null)
        {
            _state.BackupOnExit = IsDlgButtonChecked(hDlg, IdAlways) == 1u;
            _state.KeepOldVersions = IsDlgButtonChecked(hDlg, IdKeep) == 1u;
            _state.Choice = choice;
        }

        EndDialog(hDlg, (nint)choice);
    }
}
