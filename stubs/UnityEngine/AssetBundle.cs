// Stand-in for UnityEngine.AssetBundle and Texture2D.LoadImage: a bundle is a zip archive (or a folder) whose entries are its assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public sealed partial class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        readonly List<Object> loaded = new List<Object>();

        /// <summary>
        /// A zip archive or a folder is read instead of Unity's bundle format, and entries are
        /// keyed by file name alone, so files with the same name in different subfolders overwrite
        /// one another.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    bundle.entries[Path.GetFileName(file)] = File.ReadAllBytes(file);
                }
            }
            else if (File.Exists(path))
            {
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        var data = new MemoryStream();
                        using (Stream s = entry.Open())
                        {
                            s.CopyTo(data);
                        }
                        bundle.entries[entry.Name] = data.ToArray();
                    }
                }
            }
            else
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            foreach (KeyValuePair<string, byte[]> entry in entries)
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(entry.Key), name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                string extension = Path.GetExtension(entry.Key).ToLowerInvariant();
                Object asset = null;
                if (typeof(T) == typeof(GameObject) && extension == ".prefab")
                {
                    asset = View.Build(System.Text.Encoding.UTF8.GetString(entry.Value), name);
                }
                else if (typeof(Texture2D).IsAssignableFrom(typeof(T)) && (extension == ".png" || extension == ".jpg"))
                {
                    var texture = new Texture2D(2, 2);
                    texture.LoadImage(entry.Value);
                    asset = texture;
                }
                else if (typeof(T).IsAssignableFrom(typeof(TextAsset)))
                {
                    asset = new TextAsset(entry.Value);
                }
                if (asset != null)
                {
                    asset.name = name;
                    loaded.Add(asset);
                    return (T)asset;
                }
            }
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in loaded)
                {
                    DestroyImmediate(asset);
                }
            }
            loaded.Clear();
            entries.Clear();
        }
    }

    public sealed partial class Texture2D
    {
        /// <summary>
        /// Only the width and height are read from the PNG or JPEG header and no pixels are
        /// decoded; Unity's LoadImage loads the full image into the texture.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }
            for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 8 < data.Length; i += 2 + BigEndian(data, i + 2, 2))
            {
                byte marker = data[i + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = BigEndian(data, i + 5, 2);
                    width = BigEndian(data, i + 7, 2);
                    return true;
                }
            }
            return false;
        }

        static int BigEndian(byte[] data, int index, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[index + i];
            }
            return value;
        }
    }
}
