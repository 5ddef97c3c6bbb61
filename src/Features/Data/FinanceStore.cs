/*
 * Stores the finance data as one JSON entry inside a zip archive, which is AES-encrypted when a
 * password is given. Path selects the file, and Load and Save both throw until it is set. Both
 * take one static lock, so no read or write through any instance in the process overlaps another.
 * Passwords pass through NormalizePassword first, so a blank or whitespace password means no
 * encryption. Save builds the archive in a sibling ".tmp" file and moves it over the target only
 * once it is finished and flushed. Load reports zip or crypto failures on an encrypted entry as
 * AccountsFilePasswordException, and other zip failures as InvalidDataException.
 */
using System.Security.Cryptography;
using System.Text.Json;
using ICSharpCode.SharpZipLib.Zip;

namespace LorsaLio.LocalMoney.Features.Data;

public class FinanceStore : IFinanceStore
{
    public const string FileExtension = ".lmoney";
    public const string DefaultFileName = "Accounts" + FileExtension;
    public const string ZipEntryName = "accounts.json";

    public string? Path { get; set; }
    /// <summary>
    /// Returns null rather than an empty string when no path is set.
    /// </summary>
    public string? FileName => string.IsNullOrEmpty( Path ) ? null : System.IO.Path.GetFileName( Path );
    public bool Exists => !string.IsNullOrEmpty( Path ) && File.Exists( Path );

    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// Static, so it is shared by every FinanceStore instance rather than held per object.
    /// </summary>
    private static readonly object _fileLock = new();

    public bool IsEncrypted( string? path )
    {
        // A blank or missing path returns false instead of throwing, so callers can probe before
        // any file exists.
        if (string.IsNullOrWhiteSpace( path ) || !File.Exists( path ))
            return false;

        lock (_fileLock)
        {
            try
            {
                using var zip = new ZipFile( path );
                var entry = GetAccountsEntry( zip );
                return entry.IsCrypted;
            }
            catch (AccountsFilePasswordException)
            {
                throw;
            }
            catch (ZipException)
            {
                // A file that is not a readable zip archive counts as not encrypted.
                return false;
            }
            catch (InvalidDataException)
            {
                // An archive with no accounts.json file entry (from GetAccountsEntry) also counts
                // as not encrypted.
                return false;
            }
        }
    }

    public FinanceData Load( string? password )
    {
        if (string.IsNullOrEmpty( Path ))
            throw new InvalidOperationException( "No accounts file is selected." );

        password = NormalizePassword( password );

        lock (_fileLock)
        {
            try
            {
                using var zip = new ZipFile( Path );
                var entry = GetAccountsEntry( zip );
                // A password is used only for an encrypted entry; one supplied for a plain entry
                // is ignored.
                if (entry.IsCrypted)
                {
                    if (password == null)
                        throw new AccountsFilePasswordException( isRequired: true );
                    zip.Password = password;
                }

                try
                {
                    using var input = zip.GetInputStream( entry );
                    using var memory = new MemoryStream();
                    input.CopyTo( memory );
                    memory.Position = 0;
                    // A JSON literal null yields an empty FinanceData rather than a null result.
                    var data = JsonSerializer.Deserialize<FinanceData>( memory, _jsonOptions ) ?? new FinanceData();
                    data.EnsureLists();
                    return data;
                }
                catch (Exception exception) when (IsPasswordFailure( exception, entry ))
                {
                    // A zip or crypto error while reading an encrypted entry is read as a wrong
                    // password (isRequired false). A JsonException is not caught here and
                    // propagates unchanged.
                    throw new AccountsFilePasswordException( isRequired: false );
                }
            }
            catch (AccountsFilePasswordException)
            {
                // Passes password errors through unchanged so they stay apart from the generic
                // invalid-archive error below.
                throw;
            }
            catch (ZipException exception)
            {
                // Other zip errors, including a non-zip file at Path, become InvalidDataException.
                // The InvalidDataException from GetAccountsEntry propagates as-is.
                throw new InvalidDataException( "The accounts file is not a valid LocalMoney archive.", exception );
            }
        }
    }

    public void Save( FinanceData data, string? password )
    {
        if (string.IsNullOrEmpty( Path ))
            throw new InvalidOperationException( "No accounts file is selected." );

        password = NormalizePassword( password );
        // A null payload is saved as an empty FinanceData.
        data ??= new FinanceData();
        data.EnsureLists();

        var folder = System.IO.Path.GetDirectoryName( Path );
        // A bare file name has no directory part, so no folder is created.
        if (!string.IsNullOrEmpty( folder ))
            Directory.CreateDirectory( folder );

        var temp = Path + ".tmp";
        lock (_fileLock)
        {
            try
            {
                // FileShare.None keeps other handles off the temp file while it is written.
                using (var file = new FileStream( temp, FileMode.Create, FileAccess.Write, FileShare.None ))
                using (var zip = new ZipOutputStream( file ) { IsStreamOwner = true })
                {
                    zip.SetLevel( 6 );
                    if (password != null)
                        zip.Password = password;

                    var entry = new ZipEntry( ZipEntryName )
                    {
                        DateTime = DateTime.Now,
                        AESKeySize = password != null ? 256 : 0,
                    };

                    zip.PutNextEntry( entry );
                    var bytes = JsonSerializer.SerializeToUtf8Bytes( data, _jsonOptions );
                    zip.Write( bytes, 0, bytes.Length );
                    zip.CloseEntry();
                    // Finish writes the archive's central directory; the flush to disk follows so
                    // the file that is moved is complete.
                    zip.Finish();
                    file.Flush( flushToDisk: true );
                }

                // Overwrite replaces any existing accounts file in one move.
                File.Move( temp, Path, overwrite: true );
            }
            catch
            {
                // On any failure the partial temp file is removed and the original file is left as
                // it was.
                if (File.Exists( temp ))
                    File.Delete( temp );
                throw;
            }
        }
    }

    /// <summary>
    /// Whitespace-only input maps to null, so "   " can never serve as a password.
    /// </summary>
    public static string? NormalizePassword( string? password ) =>
        string.IsNullOrWhiteSpace( password ) ? null : password;

    /// <summary>Adds the LocalMoney extension when the user leaves it out (e.g. "Accounts" → "Accounts.lmoney").</summary>
    public static string? EnsureFileExtension( string? path )
    {
        if (string.IsNullOrWhiteSpace( path ))
            return path;

        // Only a missing extension is added. "Accounts.txt" and "My.Accounts" already have one
        // (".txt", ".Accounts") and are returned unchanged.
        if (string.IsNullOrEmpty( System.IO.Path.GetExtension( path ) ))
            return path + FileExtension;

        return path;
    }

    private static ZipEntry GetAccountsEntry( ZipFile zipFile )
    {
        var entry = zipFile.GetEntry( ZipEntryName );
        // A directory entry named accounts.json is rejected as well as a missing entry.
        if (entry == null || !entry.IsFile)
            throw new InvalidDataException( "The accounts file does not contain accounts.json." );
        return entry;
    }

    private static bool IsPasswordFailure( Exception exception, ZipEntry? entry )
    {
        // Errors count as password failures only on encrypted entries, so corrupt plain archives
        // are not reported as password problems.
        if (entry == null || !entry.IsCrypted)
            return false;
        return exception is ZipException || exception is CryptographicException;
    }
}
