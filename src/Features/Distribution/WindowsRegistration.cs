/*
 * Writes and removes the current user's registry entries that tie the accounts file extension to
 * the program. These are a ProgID with an icon and open command, the extension pointing at that
 * ProgID, and a Capabilities key listed under RegisteredApplications. Register and Unregister both
 * end by telling the shell that file associations changed, so the change shows without a restart.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using LorsaLio.LocalMoney.Features.Data;
using Microsoft.Win32;

namespace LorsaLio.LocalMoney.Features.Distribution;

/// <summary>
/// Registers and removes the program for the current user on Windows.
/// </summary>
[SupportedOSPlatform("windows")]
public static class WindowsRegistration
{
    private const string Classes = @"Software\Classes\";
    private const string ProgId = "LorsaLio.LocalMoney.Accounts";
    private const string CapabilitiesPath = @"Software\LorsaLio\LocalMoney\Capabilities";
    private const string RegisteredApplicationsPath = @"Software\RegisteredApplications";
    private const string RegisteredName = "LocalMoney";
    /// <summary>
    /// The shell's associations-changed event, sent by NotifyShell with no items.
    /// </summary>
    private const int ShcneAssocChanged = 0x08000000;

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, uint flags,
        nint item1, nint item2);

    public static void Register(string exePath)
    {
        // Icon index 0 of the executable; the quotes keep a path with spaces intact.
        var icon = '"' + exePath + "\",0";

        using (var progId = Registry.CurrentUser.CreateSubKey(Classes + ProgId)!)
        {
            progId.SetValue("", "LocalMoney accounts");
            using (var defaultIcon = progId.CreateSubKey("DefaultIcon")!)
                defaultIcon.SetValue("", icon);
            // The shell replaces %1 with the path of the opened file; both parts are quoted to
            // allow spaces.
            using (var command = progId.CreateSubKey(@"shell\open\command")!)
                command.SetValue("", '"' + exePath + "\" \"%1\"");
        }

        using (var extension = Registry.CurrentUser.CreateSubKey(Classes + FinanceStore.FileExtension)!)
        {
            // The extension's default value names the ProgID, and Unregister checks exactly this
            // value before deleting the extension key.
            extension.SetValue("", ProgId);
            using var openWith = extension.CreateSubKey("OpenWithProgids")!;
            // An empty value of kind None is enough to list the ProgID under Open with; no data is
            // needed.
            openWith.SetValue(ProgId, Array.Empty<byte>(), RegistryValueKind.None);
        }

        using (var capabilities = Registry.CurrentUser.CreateSubKey(CapabilitiesPath)!)
        {
            capabilities.SetValue("ApplicationName", RegisteredName);
            capabilities.SetValue("ApplicationDescription", "Local bookkeeping");
            capabilities.SetValue("ApplicationIcon", icon);
            using var fileAssociations = capabilities.CreateSubKey("FileAssociations")!;
            fileAssociations.SetValue(FinanceStore.FileExtension, ProgId);
        }

        using var registeredApplications =
            Registry.CurrentUser.CreateSubKey(RegisteredApplicationsPath)!;
        // The value points at the Capabilities key, which is how the program's file associations
        // become visible to the system.
        registeredApplications.SetValue(RegisteredName, CapabilitiesPath);

        NotifyShell();
    }

    public static void Unregister()
    {
        Registry.CurrentUser.DeleteSubKeyTree(Classes + ProgId, throwOnMissingSubKey: false);
        // This removes the program's whole key, including the Capabilities subkey beneath it.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\LorsaLio\LocalMoney", throwOnMissingSubKey: false);

        using (var registeredApplications =
            Registry.CurrentUser.OpenSubKey(RegisteredApplicationsPath, writable: true))
            registeredApplications?.DeleteValue(RegisteredName, throwOnMissingValue: false);

        // The extension key is deleted only while its default still names this ProgID, compared
        // exactly. An association another program has since taken over is left in place.
        bool ownsExtension;
        using (var extension = Registry.CurrentUser.OpenSubKey(Classes + FinanceStore.FileExtension))
            ownsExtension = string.Equals(extension?.GetValue("") as string, ProgId,
                StringComparison.Ordinal);
        if (ownsExtension)
            Registry.CurrentUser.DeleteSubKeyTree(Classes + FinanceStore.FileExtension, throwOnMissingSubKey: false);

        NotifyShell();
    }

    private static void NotifyShell() =>
        SHChangeNotify(ShcneAssocChanged, 0, 0, 0);
}
