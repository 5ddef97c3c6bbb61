using System.Runtime.InteropServices;

namespace LorsaLio.LocalMoney.Features.Background;

// Brings this process's own GTK window forward when another copy asks it to.
public static class GtkActivation
{
    /// <summary>
    /// Bound by soname. On a system without GTK 3, the first call throws DllNotFoundException.
    /// </summary>
    const string Gtk = "libgtk-3.so.0";
    const string GLib = "libglib-2.0.so.0";

    [DllImport(Gtk)] static extern nint gtk_window_list_toplevels();
    [DllImport(Gtk)] static extern int gtk_widget_get_visible(nint widget);
    [DllImport(Gtk)] static extern nint gtk_window_get_transient_for(nint window);
    [DllImport(Gtk)] static extern void gtk_window_present(nint window);
    [DllImport(Gtk, CharSet = CharSet.Ansi)] static extern void gtk_window_set_startup_id(nint window, [MarshalAs(UnmanagedType.LPUTF8Str)] string startupId);
    [DllImport(GLib)] static extern void g_list_free(nint list);

    // The startup ID the launcher passed to this process, if any: DESKTOP_STARTUP_ID, or else
    // XDG_ACTIVATION_TOKEN.
    public static string? LaunchStartupId()
    {
        var id = Environment.GetEnvironmentVariable("DESKTOP_STARTUP_ID");
        // A whitespace-only variable counts as absent.
        if (string.IsNullOrWhiteSpace(id))
            id = Environment.GetEnvironmentVariable("XDG_ACTIVATION_TOKEN");
        return string.IsNullOrWhiteSpace(id) ? null : id.Trim();
    }

    // Acts on the first visible top-level window that is not transient for another one: it is
    // handed the startup ID, when one is given, and presented.
    public static bool Present(string? startupId)
    {
        // The returned list must be freed with g_list_free. The finally block does so on every
        // path.
        var list = gtk_window_list_toplevels();
        try
        {
            // Reads the GList node layout: the data pointer at offset 0, and next at one pointer
            // size.
            for (var node = list; node != nint.Zero; node = Marshal.ReadIntPtr(node, IntPtr.Size))
            {
                var window = Marshal.ReadIntPtr(node);
                // Skips hidden windows and windows transient for another, such as dialogs.
                if (window == nint.Zero || gtk_widget_get_visible(window) == 0
                    || gtk_window_get_transient_for(window) != nint.Zero)
                    continue;

                // A real launcher ID only completes the startup notification on a mapped window,
                // so the window is presented in either case.
                if (!string.IsNullOrEmpty(startupId))
                {
                    gtk_window_set_startup_id(window, startupId);
                }
                gtk_window_present(window);
                return true;
            }
            return false;
        }
        finally
        {
            if (list != nint.Zero) g_list_free(list);
        }
    }
}
