using System.IO;
using UnityEngine;

// Files by name: read from the cache root first, then from the streaming assets (empty when in neither); saved to the
// cache root.
public static class FileHelp
{
    public static string ReadString(string fileName)
    {
        foreach (string root in new string[] { ResourceConstant.AssetBundleCacheRoot, Application.streamingAssetsPath })
        {
            string path = Path.Combine(root, fileName);
            if (File.Exists(path))
                return File.ReadAllText(path);
        }
        return "";
    }

    public static void SaveString(string fileName, string text)
    {
        Directory.CreateDirectory(ResourceConstant.AssetBundleCacheRoot);
        File.WriteAllText(Path.Combine(ResourceConstant.AssetBundleCacheRoot, fileName), text);
    }

    public static void SaveByte(string fileName, byte[] bytes, int offset, int count)
    {
        Directory.CreateDirectory(ResourceConstant.AssetBundleCacheRoot);
        using (FileStream stream = File.Create(Path.Combine(ResourceConstant.AssetBundleCacheRoot, fileName)))
            stream.Write(bytes, offset, count);
    }

    public static byte[] Read(string path)
    {
        return File.ReadAllBytes(path);
    }
}
