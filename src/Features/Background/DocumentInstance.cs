using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;

namespace LorsaLio.LocalMoney.Features.Background;

// Keeps track of which account files are open in a running copy of LocalMoney so that the same
// file is never loaded by two copies at once.
//
//  - A lock file is held open exclusively by its owner for as long as the account file is open.
//    The OS releases the lock when the owning process exits, even after a crash.
//    Lock files live in the temp folder on Windows; elsewhere in $XDG_RUNTIME_DIR/lorsalio
//    when it exists, falling back to $XDG_STATE_HOME or ~/.local/state under
//    lorsalio/localmoney/locks. The key hashes the full path, not just the file name, so two
//    files with the same name in different folders take separate locks.
//  - A process that finds the lock taken asks the owner over a named pipe to bring its window
//    to the front.
//  - The owner keeps listening for that request for as long as it holds the lock.
public static class DocumentInstance
{
    private const int ConnectTimeoutMs = 3000;

    private static readonly object _lock = new();
    /// <summary>
    /// _lock guards _held. Ordinal comparison is enough because KeyFor already upper-cases where
    /// the file system ignores case.
    /// </summary>
    private static readonly Dictionary<string, Holder> _held = new(StringComparer.Ordinal);

    // Called when another process asks this one to present itself.
    private static Action<string?>? _activated;

    /// <summary>
    /// One handler only; a later call replaces the earlier one. It is invoked on a thread-pool
    /// thread from the pipe listener.
    /// </summary>
    public static void OnActivated(Action<string?> activated)
    {
        _activated = activated;
    }

    // Returns false only when the file is already in use by another instance. Otherwise it takes
    // the lock itself and stays listening for that instance to ask it to be brought forward later.
    //
    // A lock file that cannot be opened for lack of access is not treated as a conflict.
    public static bool TryHold(string path)
    {
        var key = KeyFor(path);
        lock (_lock)
        {
            // Already held here. Opening again would fail against this process's own
            // FileShare.None handle and be reported as a conflict.
            if (_held.ContainsKey(key))
                return true;

            FileStream file;
            try
            {
                // None refuses a second open by anyone. Write and Read on the same stream would not.
                file = new FileStream(LockFilePath(key), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                // Any IOException, a sharing violation included, counts as the file being in use
                // elsewhere.
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }

            var holder = new Holder(key, file);
            _held[key] = holder;
            // Registered before listening, so Keep can always find and dispose the listener.
            holder.Listen();
            return true;
        }
    }

    // True when another running instance already has the file open. Takes no lock of its own.
    public static bool IsHeldElsewhere(string path)
    {
        var key = KeyFor(path);
        lock (_lock)
        {
            // A lock held by this process is not held elsewhere.
            if (_held.ContainsKey(key))
                return false;

            try
            {
                // The probe takes the lock only until it is disposed on return.
                using var probe = new FileStream(LockFilePath(key), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }

    // Give up every file this process holds but the one it settled on.
    public static void Keep(string? path)
    {
        // A null or empty path keeps nothing, so every lock is released.
        var keep = string.IsNullOrEmpty(path) ? null : KeyFor(path);
        lock (_lock)
        {
            // Iterates over a copy of the keys, because entries are removed inside the loop.
            foreach (var key in new List<string>(_held.Keys))
            {
                if (key == keep)
                    continue;
                // Stops the listener and closes the lock file, which frees it for other processes.
                _held[key].Dispose();
                _held.Remove(key);
            }
        }
    }

    // Ask the copy that owns a file to present itself, passing on the startup ID of the process
    // that asked.
    public static bool TryActivate(string path, string startupId)
    {
        try
        {
            // CurrentUserOnly and the per-user pipe name mean only the same user's copy can be
            // reached.
            using var client = new NamedPipeClientStream(".", PipeName(KeyFor(path)), PipeDirection.Out, PipeOptions.CurrentUserOnly);
            // Waits up to 3 seconds for the owner's listener; a timeout returns false.
            client.Connect(ConnectTimeoutMs);
            using var writer = new StreamWriter(client, new UTF8Encoding(false));
            // Disposing the writer flushes and closes the pipe. The owner reads to the end, so the
            // close marks the end of the message.
            writer.Write(startupId ?? "");
            return true;
        }
        catch (Exception e) when (e is TimeoutException or IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    // Keyed by the full path rather than the file name, which two different accounts can share.
    // Compared case-insensitively only where the file system is case-insensitive.
    private static string KeyFor(string path)
    {
        var normalized = Path.GetFullPath(path);
        if (OperatingSystem.IsWindows() || OperatingSystem.IsMacOS())
            normalized = normalized.ToUpperInvariant();
        // The first 12 bytes of SHA-256 as hex give a 24-character key, the same length for any
        // path.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(normalized)), 0, 12);
    }

    private static string LockFilePath(string key)
    {
        var directory = LockDirectory();
        // Created on every call, so a folder cleared while the app runs does not make locking
        // fail.
        Directory.CreateDirectory(directory);

        // Per user, or one user's instance would find - and report - another user's running copy.
        return Path.Combine(directory, $"LorsaLio.LocalMoney.{Environment.UserName}.{key}.lock");
    }

    // The per-user temp folder on Windows; elsewhere XDG_RUNTIME_DIR where one exists, otherwise
    // the XDG state folder. Never the account file's own folder: it is often a network share or
    // cloud-synced.
    private static string LockDirectory()
    {
        if (OperatingSystem.IsWindows())
            return Path.GetTempPath();

        // Only an absolute XDG_RUNTIME_DIR that exists is used; anything else falls through to the
        // state folder.
        if (Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR") is { Length: > 0 } runtime && Path.IsPathRooted(runtime) && Directory.Exists(runtime))
            return Path.Combine(runtime, "lorsalio");

        return Path.Combine(
            Environment.GetEnvironmentVariable("XDG_STATE_HOME") is { Length: > 0 } state && Path.IsPathRooted(state)
                ? state
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "state"),
            "lorsalio", "localmoney", "locks");
    }

    /// <summary>
    /// Uses the same per-user naming as the lock file, so copies only reach others run by the same
    /// user.
    /// </summary>
    private static string PipeName(string key) => $"LorsaLio.LocalMoney.{Environment.UserName}.{key}";

    private sealed class Holder : IDisposable
    {
        private readonly CancellationTokenSource _stop = new();
        private readonly string _key;
        private readonly FileStream _file;

        public Holder(string key, FileStream file)
        {
            _key = key;
            _file = file;
        }

        public void Listen()
        {
            var token = _stop.Token;
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Allows one server instance at a time. A fresh server is created for each
                        // request after the previous one is disposed.
                        using var server = new NamedPipeServerStream(PipeName(_key),
                            PipeDirection.In, 1,
                            PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                        await server.WaitForConnectionAsync(token);
                        using var reader = new StreamReader(server, Encoding.UTF8);
                        // Reads until the client closes. Whitespace-only input is passed on as
                        // null.
                        var startupId = (await reader.ReadToEndAsync(token)).Trim();
                        _activated?.Invoke(startupId.Length == 0 ? null : startupId);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation from Dispose is the only way this listener ends.
                        return;
                    }
                    catch (IOException)
                    {
                        // The pipe could not be created or the connection broke; wait before
                        // trying again.
                        await Task.Delay(1000, token).ContinueWith(_ => { });
                    }
                }
            });
        }

        public void Dispose()
        {
            // Cancels first so the listener stops before the lock file is released.
            _stop.Cancel();
            _file.Dispose();
        }
    }
}
