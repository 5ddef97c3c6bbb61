/*
 * Shows a modal GTK 3 dialog that asks whether to back up now and lets the user change two backup
 * settings. It builds the dialog through direct libgtk calls: three response buttons, a wrapping
 * message label and two check buttons preset from the caller's flags. It then blocks in
 * gtk_dialog_run until the user responds. The response code and the final check-button states are
 * read into a NativeBackupPromptResult before the dialog is destroyed. GTK must already be
 * initialized on the calling thread before Show is called.
 */
using System.Runtime.InteropServices;

namespace LorsaLio.LocalMoney.Features.Background;

internal static class GtkBackupPrompt
{
    /// <summary>
    /// These values are GTK's GtkDialogFlags and GtkResponseType numbers; the three response ids
    /// are what gtk_dialog_run hands back for the Yes, No and Cancel buttons.
    /// </summary>
    private const int GtkDialogModal = 1;
    private const int GtkResponseCancel = -6;
    private const int GtkResponseYes = -8;
    private const int GtkResponseNo = -9;
    private const int GtkOrientationVertical = 1;

    /// <summary>
    /// Bound with a fixed three-button signature; the final nint argument is the NULL that ends
    /// GTK's variadic label/response list, so it must stay zero.
    /// </summary>
    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint gtk_dialog_new_with_buttons(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string title,
        nint parent,
        int flags,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string firstButton,
        int firstResponse,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string secondButton,
        int secondResponse,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string thirdButton,
        int thirdResponse,
        nint end);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint gtk_dialog_get_content_area(nint dialog);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_container_set_border_width(nint container, uint borderWidth);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_container_add(nint container, nint widget);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint gtk_box_new(int orientation, int spacing);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_box_pack_start(nint box, nint child, bool expand, bool fill, uint padding);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint gtk_label_new([MarshalAs(UnmanagedType.LPUTF8Str)] string text);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_label_set_line_wrap(nint label, bool wrap);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_label_set_xalign(nint label, float xalign);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern nint gtk_check_button_new_with_label([MarshalAs(UnmanagedType.LPUTF8Str)] string label);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_toggle_button_set_active(nint button, bool isActive);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool gtk_toggle_button_get_active(nint button);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_dialog_set_default_response(nint dialog, int response);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_widget_show_all(nint widget);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern int gtk_dialog_run(nint dialog);

    [DllImport("libgtk-3.so.0", CallingConvention = CallingConvention.Cdecl)]
    private static extern void gtk_widget_destroy(nint widget);

    /// <summary>
    /// Returns Shown = true with the chosen button and the check-box states, or a default result
    /// with Shown = false when GTK cannot create the dialog; null strings are shown as empty text.
    /// </summary>
    public static NativeBackupPromptResult Show(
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
        // The parent is nint.Zero, so the dialog is not tied to any window.
        var dialog = gtk_dialog_new_with_buttons(
            title ?? string.Empty,
            nint.Zero,
            GtkDialogModal,
            yesLabel ?? string.Empty,
            GtkResponseYes,
            noLabel ?? string.Empty,
            GtkResponseNo,
            cancelLabel ?? string.Empty,
            GtkResponseCancel,
            nint.Zero);
        // Nothing was allocated, so it returns early without the try/finally that destroys the
        // dialog.
        if (dialog == nint.Zero)
        {
            return default;
        }

        nint always = nint.Zero;
        nint keep = nint.Zero;
        try
        {
            // Our own vertical box with 8 px spacing goes inside the dialog's content area, and
            // the area gets a 12 px border, so the message and both check boxes stack above the
            // button row.
            var content = gtk_dialog_get_content_area(dialog);
            gtk_container_set_border_width(content, 12);

            var box = gtk_box_new(GtkOrientationVertical, 8);
            gtk_container_add(content, box);

            // Wrapping plus an x-alignment of 0 keeps a long message left-aligned and inside the
            // dialog width instead of widening it.
            var label = gtk_label_new(message ?? string.Empty);
            gtk_label_set_line_wrap(label, true);
            gtk_label_set_xalign(label, 0f);
            gtk_box_pack_start(box, label, false, false, 0);

            always = gtk_check_button_new_with_label(alwaysLabel ?? string.Empty);
            keep = gtk_check_button_new_with_label(keepLabel ?? string.Empty);
            // The check boxes start from the caller's current settings, so leaving them untouched
            // reports the same values back.
            gtk_toggle_button_set_active(always, backupOnExit);
            gtk_toggle_button_set_active(keep, keepOldVersions);
            gtk_box_pack_start(box, always, false, false, 0);
            gtk_box_pack_start(box, keep, false, false, 0);

            // Makes Yes the button that Enter activates.
            gtk_dialog_set_default_response(dialog, GtkResponseYes);
            gtk_widget_show_all(dialog);
            // Blocks in a nested main loop until a button is pressed or the window is closed.
            // Closing the window gives a response other than the three button ids, so the choice
            // stays Cancel.
            var response = gtk_dialog_run(dialog);
            var choice = BackupPromptChoice.Cancel;
            if (response == GtkResponseYes)
            {
                choice = BackupPromptChoice.Yes;
            }
            else if (response == GtkResponseNo)
            {
                choice = BackupPromptChoice.No;
            }

            // The check buttons are read inside this initializer, which runs before the finally
            // block destroys the dialog and its child widgets. Reading them after destruction
            // would touch freed widgets.
            return new NativeBackupPromptResult
            {
                Shown = true,
                Choice = choice,
                BackupOnExit = gtk_toggle_button_get_active(always),
                KeepOldVersions = gtk_toggle_button_get_active(keep)
            };
        }
        finally
        {
            // Runs on every exit from the try block, including an exception. It frees the dialog
            // and every widget packed into it.
            gtk_widget_destroy(dialog);
        }
    }
}
