/*
 * Replaces a file's text by writing path + ".tmp", flushing it to disk, then moving it over the
 * target in one step instead of rewriting the target in place.
 */
namespace LorsaLio.LocalMoney.Features.Misc
{
    public static class FileHelper
    {
        public static void WriteAllTextAtomic(string path, string contents)
        {
            var temporaryFilePath = path + ".tmp";

            using (var fileStream = new FileStream(
                temporaryFilePath,
                FileMode.Create,
                FileAccess.Write,
                FileShare.None))
            using (var streamWriter = new StreamWriter(fileStream))
            {
                streamWriter.Write(contents);
                streamWriter.Flush();
                // Flush(true) also flushes operating system buffers before the move.
                fileStream.Flush(true);
            }

            File.Move(temporaryFilePath, path, overwrite: true);
        }
    }
}
