/*
 * Lets the app ask the user for a file to open or a path to save to, through GTK 3 dialogs called
 * over P/Invoke. ShowOpen and Show each create a dialog with no parent window, point it at the
 * given folder when that folder exists, attach filters built by AddFilters and ToPattern, and run
 * it. They return the chosen filename as a managed string, or null when the dialog can't be
 * created, isn't accepted or yields no filename. Native memory is released in finally blocks: the
 * filename with g_free and the dialog with gtk_widget_destroy, on every return path.
 */
using System.Runtime.InteropServices;

namespace LorsaLio.LocalMoney.Features.Background;

// Native GTK 3 file choosers for opening and saving files.
//
// gtk_dialog_run blocks until the dialog is answered.
static class GtkFileDialog
{
    const int GtkFileChooserActionOpen = 0;
    const int GtkFileChooserActionSave = 1;
    /// <summary>
    /// Response IDs bound to the Cancel and accept buttons; only Accept counts as a choice.
    /// </summary>
    const int GtkResponseCancel = -6;
    const int GtkResponseAccept = -3;
    /// <summary>
    /// Passed in place of a null title or filter label.
    /// </summary>
    const string None = "";
    const string Gtk = "libgtk-3.so.0";
    const string GLib = "libglib-2.0.so.0";

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static IntPtr gtk_file_chooser_dialog_new(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string title, IntPtr parent, int action,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string firstButtonText, int firstResponseId,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string secondButtonText, int secondResponseId, IntPtr end);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static bool gtk_file_chooser_set_current_folder(IntPtr chooser,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string filename);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static void gtk_file_chooser_set_current_name(IntPtr chooser,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static void gtk_file_chooser_set_do_overwrite_confirmation(IntPtr chooser, bool doOverwriteConfirmation);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static IntPtr gtk_file_filter_new();

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static void gtk_file_filter_set_name(IntPtr filter, [MarshalAs(UnmanagedType.LPUTF8Str)] string name);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static void gtk_file_filter_add_pattern(IntPtr filter, [MarshalAs(UnmanagedType.LPUTF8Str)] string pattern);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static void gtk_file_chooser_add_filter(IntPtr chooser, IntPtr filter);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static int gtk_dialog_run(IntPtr dialog);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static IntPtr gtk_file_chooser_get_filename(IntPtr chooser);

    [DllImport(Gtk, CallingConvention = CallingConvention.Cdecl)]
    extern static void gtk_widget_destroy(IntPtr widget);

    [DllImport(GLib, CallingConvention = CallingConvention.Cdecl)]
    extern static void g_free(IntPtr mem);

    public static string? ShowOpen(string title, string folder, (string Label, string[] Extensions)[] filters)
    {
        // IntPtr.Zero after the two button pairs ends GTK's button list.
        var dialog = gtk_file_chooser_dialog_new(title ?? None, IntPtr.Zero, GtkFileChooserActionOpen,
            "_Cancel", GtkResponseCancel, "_Open", GtkResponseAccept, IntPtr.Zero);
        if (dialog == IntPtr.Zero)
            return null;
        try
        {
            // A missing or nonexistent folder is skipped, leaving GTK's own starting folder.
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                _ = gtk_file_chooser_set_current_folder(dialog, folder);
            AddFilters(dialog, filters);

            // Any other response, including Cancel or closing the window, gives null.
            if (gtk_dialog_run(dialog) != GtkResponseAccept)
                return null;
            var chosen = gtk_file_chooser_get_filename(dialog);
            if (chosen == IntPtr.Zero)
                return null;
            // The native string is copied first and then freed with g_free, even if the copy
            // throws.
            try { return Marshal.PtrToStringUTF8(chosen); }
            finally { g_free(chosen); }
        }
        finally
        {
            gtk_widget_destroy(dialog);
        }
    }

    public static string? Show(string title, string folder, string fileName, (string Label, string[] Extensions)[] filters)
    {
        var dialog = gtk_file_chooser_dialog_new(title ?? None, IntPtr.Zero, GtkFileChooserActionSave,
            "_Cancel", GtkResponseCancel, "_Save", GtkResponseAccept, IntPtr.Zero);
        if (dialog == IntPtr.Zero)
            return null;
        try
        {
            if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                _ = gtk_file_chooser_set_current_folder(dialog, folder);
            // Only a suggested name is set here; the folder comes from the step above.
            if (!string.IsNullOrEmpty(fileName))
                gtk_file_chooser_set_current_name(dialog, fileName);
            // GTK asks the user before replacing a file that already exists.
            gtk_file_chooser_set_do_overwrite_confirmation(dialog, true);
            AddFilters(dialog, filters);

            if (gtk_dialog_run(dialog) != GtkResponseAccept)
                return null;
            var chosen = gtk_file_chooser_get_filename(dialog);
            if (chosen == IntPtr.Zero)
                return null;
            try { return Marshal.PtrToStringUTF8(chosen); }
            finally { g_free(chosen); }
        }
        finally
        {
            gtk_widget_destroy(dialog);
        }
    }

    static void AddFilters(IntPtr dialog, (string Label, string[] Extensions)[] filters)
    {
        // A null filter array adds nothing, so every file is shown.
        if (filters is null) return;
        foreach (var filter in filters)
        {
            var widget = gtk_file_filter_new();
            gtk_file_filter_set_name(widget, filter.Label ?? None);
            // A filter with null extensions is still added under its label, with no patterns.
            if (filter.Extensions is not null)
                foreach (var extension in filter.Extensions)
                    gtk_file_filter_add_pattern(widget, ToPattern(extension));
            gtk_file_chooser_add_filter(dialog, widget);
        }
    }

    // Bare extensions become "*.ext" patterns. The filter's own "*" pattern is passed through
    // as a wild card, which it is.
    static string ToPattern(string extension)
    {
        // Examples: "" or "*" gives "*", "*.csv" stays, ".csv" gives "*.csv", and "csv" gives
        // "*.csv".
        if (string.IsNullOrEmpty(extension) || extension == "*") return "*";
        if (extension.StartsWith("*.")) return extension;
        if (extension.StartsWith('.')) return "*" + extension;
        return "*." + extension;
    }
}
