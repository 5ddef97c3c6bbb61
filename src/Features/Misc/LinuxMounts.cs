using System.Runtime.InteropServices;
using System.Text;

namespace LorsaLio.LocalMoney.Features.Misc
{
    /// <summary>One mount from /proc/mounts.</summary>
    public sealed class LinuxMount
    {
        public string Source { get; init; }            // device or remote endpoint, e.g. "//nas.example/share"
        public string MountPoint { get; init; }        // path on this machine, e.g. "/mnt/home"
        public string Type { get; init; }              // filesystem type, e.g. "cifs", "nfs4", "ext4"
        public string Options { get; init; }           // mount options as the kernel reports them
    }

    /// <summary>
    /// Reads /proc/mounts - the kernel's own list of what is mounted on this machine and how - so that a
    /// filesystem can be recognized as a network share.
    /// </summary>
    public static class LinuxMounts
    {
        private static readonly HashSet<string> NetworkTypes = new(StringComparer.Ordinal)
        {
            "cifs", "smb3", "smbfs",     // SMB/CIFS
            "nfs", "nfs4",               // NFS
            "fuse.sshfs",                // SFTP
        };

        /// <summary>Every mount on the system. Empty on non-Linux platforms and on any read failure.</summary>
        public static List<LinuxMount> Read()
        {
            var mounts = new List<LinuxMount>();
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                return mounts;
            try
            {
                // A failure while reading is swallowed, and the mounts read so far are returned.
                foreach (var line in File.ReadLines("/proc/mounts"))
                {
                    var fields = line.Split(' ');  // fsname, dir, type, opts, freq, passno
                    // Shorter lines are skipped. Only source and mount point are unescaped, since
                    // the type and options fields are used as the kernel gives them.
                    if (fields.Length >= 4)
                        mounts.Add(new LinuxMount
                        {
                            Source = Unescape(fields[0]),
                            MountPoint = Unescape(fields[1]),
                            Type = fields[2],
                            Options = fields[3],
                        });
                }
            }
            catch (Exception)
            {
            }
            return mounts;
        }

        /// <summary>Index by mountpoint for lookup while walking up a path.</summary>
        public static Dictionary<string, LinuxMount> ByMountPoint()
        {
            var map = new Dictionary<string, LinuxMount>(StringComparer.Ordinal);
            foreach (var mount in Read())
                map[mount.MountPoint] = mount; // a later duplicate mount hides the earlier one, as it does kernel-side
            return map;
        }

        /// <summary>
        /// The type is compared exactly and case-sensitively, so a type not listed, such as
        /// "fuse.rclone", counts as local.
        /// </summary>
        public static bool IsNetwork(LinuxMount? mount) => mount != null && NetworkTypes.Contains(mount.Type);

        /// <summary>
        /// The kernel escapes whitespace in these fields as octal: "\040" is a space, "\011" a tab, "\012" a
        /// newline. A backslash not followed by three octal digits is kept as it is.
        /// </summary>
        public static string Unescape(string value)
        {
            if (string.IsNullOrEmpty(value) || value.IndexOf('\\') < 0)
                return value;

            var result = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                // A backslash is decoded only when exactly three octal digits follow it. i + 3 <
                // Length keeps the lookahead inside the string.
                if (value[i] == '\\' && i + 3 < value.Length
                    && IsOctal(value[i + 1]) && IsOctal(value[i + 2]) && IsOctal(value[i + 3]))
                {
                    // The digits are combined in base 8. For example, "\040" is 0*64+4*8+0 = 32, a
                    // space.
                    var code = (value[i + 1] - '0') << 6 | (value[i + 2] - '0') << 3 | (value[i + 3] - '0');
                    result.Append((char)code);
                    i += 3;
                }
                else
                {
                    result.Append(value[i]);
                }
            }
            return result.ToString();
        }

        private static bool IsOctal(char character) => character >= '0' && character <= '7';
    }
}
