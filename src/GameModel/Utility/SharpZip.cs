/*
 * Extracts a zip archive with SharpZipLib, creating folders as entries require and overwriting
 * files of the same name.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace GameModel.Utility
{
    public static class SharpZip
    {
        // Unzips the archive into the folder that holds it; an entry whose path leaves that folder is skipped.
        public static void DecompressFile(string zipFileName)
        {
            // The trailing separator stops a sibling folder whose name only starts with the root's
            // name from passing the prefix test.
            string root = Path.GetFullPath(Path.GetDirectoryName(Path.GetFullPath(zipFileName))) + Path.DirectorySeparatorChar;
            using (ZipFile zip = new ZipFile(zipFileName))
            {
                foreach (ZipEntry entry in zip)
                {
                    // GetFullPath resolves '..' segments, so an entry like ../x.txt ends outside
                    // root and fails the check below.
                    string path = Path.GetFullPath(Path.Combine(root, entry.Name));
                    if (!path.StartsWith(root, StringComparison.Ordinal))
                        continue;
                    if (entry.IsDirectory)
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    // Parent folders are created even when the archive has no directory entries
                    // for them.
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (Stream input = zip.GetInputStream(entry))
                    using (FileStream output = File.Create(path))
                        input.CopyTo(output);
                }
            }
        }
    }
}
