using System.IO;
using System.IO.Compression;

namespace GameUtility
{
    public static class CompressExtension
    {
        // The bytes of the first entry of the zip archive held in data[offset, offset + count).
        public static byte[] DeCompress(this byte[] data, int offset, int count)
        {
            using (var archive = new ZipArchive(new MemoryStream(data, offset, count), ZipArchiveMode.Read))
            using (var entry = archive.Entries[0].Open())
            {
                var result = new MemoryStream();
                entry.CopyTo(result);
                return result.ToArray();
            }
        }
    }
}
