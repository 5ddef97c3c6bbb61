/*
 * Copies the accounts file to a backup path and can also write a timestamped version beside that
 * backup. ProposePath and SuggestPath choose the target, and Copy then checks it, creates its
 * folder and writes each copy through a temporary file moved into place. TryCreateDirectory and
 * DeleteDirectoryIfEmpty work as a pair: the flag the first returns is the created argument of the
 * second. So a folder is removed only if that call created it and it is still empty.
 */
using System;
using System.Globalization;
using System.IO;

namespace LorsaLio.LocalMoney.Features.Data;

public static class AccountsFileBackup
{
    public const string FolderName = "Backups";

    /// <summary>
    /// For a path folder\home.x this gives folder\Backups\home-backup.x. An empty file name falls
    /// back to the store's default name, a missing extension to the store's extension, and a path
    /// with no folder to the user folder.
    /// </summary>
    public static string ProposePath(string accountsPath)
    {
        var directory = Path.GetDirectoryName(accountsPath);
        var fileName = Path.GetFileName(accountsPath);
        if (string.IsNullOrEmpty(fileName)) fileName = FinanceStore.DefaultFileName;
        var extension = Path.GetExtension(fileName);
        if (string.IsNullOrEmpty(extension)) extension = FinanceStore.FileExtension;
        fileName = Path.GetFileNameWithoutExtension(fileName) + "-backup" + extension;
        if (string.IsNullOrEmpty(directory))
            directory = Features.UserSettings.UserSettingsService.GetUserFolder();
        return Path.Combine(directory, FolderName, fileName);
    }

    /// <summary>
    /// The stored backup path when one is set, otherwise the proposed one
    /// beside the accounts file.
    /// </summary>
    public static string SuggestPath(string accountsPath, string? storedPath) =>
        !string.IsNullOrWhiteSpace(storedPath)
            ? storedPath.Trim()
            : ProposePath(accountsPath);

    /// <summary>
    /// Null or blank input on either side, or a path that cannot be resolved, gives false rather
    /// than an exception; resolved paths are compared ignoring case.
    /// </summary>
    public static bool IsSameFile(string? left, string? right)
    {
        try
        {
            return !string.IsNullOrWhiteSpace(left) && !string.IsNullOrWhiteSpace(right) &&
                string.Equals(Path.GetFullPath(left), Path.GetFullPath(right),
                    StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or IOException)
        {
            return false;
        }
    }

    /// <summary>Creates the folder if it does not exist yet, and tells whether it did.</summary>
    public static bool TryCreateDirectory(string directory)
    {
        // False covers both an empty argument and an existing folder, so false always means
        // nothing was created here.
        if (string.IsNullOrEmpty(directory) || Directory.Exists(directory)) return false;
        Directory.CreateDirectory(directory);
        return true;
    }

    /// <summary>Undoes the folder only when this operation created it, and only when no backup joined it since.</summary>
    public static void DeleteDirectoryIfEmpty(string directory, bool created)
    {
        if (!created || string.IsNullOrEmpty(directory) || !Directory.Exists(directory)) return;
        try
        {
            // Only the first entry is fetched: any single file or subfolder is enough to keep the
            // folder.
            using (var entries = Directory.EnumerateFileSystemEntries(directory).GetEnumerator())
                if (entries.MoveNext()) return;
            Directory.Delete(directory);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    public static void Copy(string sourcePath, string destinationPath, bool keepOldVersions, out string? versionPath)
    {
        versionPath = null;
        sourcePath = Path.GetFullPath(sourcePath);
        // The extension is added before the same-file test, so a target typed without one is
        // compared as the file that will really be written.
        destinationPath = FinanceStore.EnsureFileExtension(Path.GetFullPath(destinationPath));
        if (IsSameFile(sourcePath, destinationPath))
            throw new InvalidOperationException("The backup path is the accounts file.");
        if (!File.Exists(sourcePath))
            throw new FileNotFoundException("The accounts file could not be found.");
        var directory = Path.GetDirectoryName(destinationPath);
        if (string.IsNullOrEmpty(directory))
            throw new InvalidOperationException("The backup folder is missing.");
        Directory.CreateDirectory(directory);
        CopyAtomic(sourcePath, destinationPath);
        if (!keepOldVersions) return;
        // The version name comes from local time and is only chosen after the main backup copy has
        // succeeded.
        versionPath = NextVersionPath(destinationPath, DateTime.Now);
        CopyAtomic(sourcePath, versionPath);
    }

    private static void CopyAtomic(string sourcePath, string destinationPath)
    {
        // The copy lands in target.tmp and is then moved over the target, so the target is
        // replaced whole. On any failure the temporary file is deleted and the exception is
        // rethrown.
        var temporaryPath = destinationPath + ".tmp";
        try
        {
            File.Copy(sourcePath, temporaryPath, overwrite: true);
            File.Move(temporaryPath, destinationPath, overwrite: true);
        }
        catch
        {
            if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
            throw;
        }
    }

    /// <summary>
    /// Names take the form base-yyyyMMdd-HHmmss.ext, then base-stamp-2 and so on. If every name up
    /// to -1000 is taken, an IOException is thrown.
    /// </summary>
    private static string NextVersionPath(string destinationPath, DateTime timestamp)
    {
        var directory = Path.GetDirectoryName(destinationPath)!;
        var baseName = Path.GetFileNameWithoutExtension(destinationPath);
        var extension = Path.GetExtension(destinationPath);
        var stamp = timestamp.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
        var path = Path.Combine(directory, $"{baseName}-{stamp}{extension}");
        for (var n = 2; File.Exists(path); n++)
        {
            if (n > 1000)
                throw new IOException("Could not choose a backup version name.");
            path = Path.Combine(directory, $"{baseName}-{stamp}-{n}{extension}");
        }
        return path;
    }
}
