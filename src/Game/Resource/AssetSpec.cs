using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Resource
{
    public enum AssetSource
    {
        Remote,
        Cache,
        StreamingAssets
    }

    // One line of the remote resource list (name,md5,length). A bundle's Name is its file name less
    // ResourceManager.bundleExtension.
    public class AssetSpec
    {
        public string Name { get; private set; }
        public string FileName { get; private set; }
        public string MD5 { get; private set; }
        public long Length { get; private set; }
        // Where a copy with the listed MD5 is: the cache root, the streaming assets, or only the server.
        public AssetSource Source { get; set; }
        // The running request while the spec downloads, else null.
        public UnityEngine.Networking.UnityWebRequest DownloadRequest { get; set; }

        public bool IsCached
        {
            get { return Source != AssetSource.Remote; }
        }

        public AssetSpec(string line)
        {
            string[] parts = line.Split(',');
            FileName = parts[0].Trim();
            Name = FileName.EndsWith(ResourceManager.bundleExtension) ? FileName.Substring(0, FileName.Length - ResourceManager.bundleExtension.Length) : FileName;
            MD5 = parts[1].Trim();
            Length = long.Parse(parts[2]);
            if (HasListedCopy(ResourceConstant.AssetBundleCacheRoot))
            {
                Source = AssetSource.Cache;
            }
            else if (HasListedCopy(ResourceConstant.AssetBundleRoot))
            {
                Source = AssetSource.StreamingAssets;
            }
        }

        bool HasListedCopy(string root)
        {
            string path = Path.Combine(root, FileName);
            if (!File.Exists(path))
            {
                return false;
            }
            using (Stream stream = File.OpenRead(path))
            {
                return CryptoHelp.MD5(stream) == MD5;
            }
        }

        public Task Download()
        {
            return ResourceMap.Instance.Download(this);
        }

        // Downloads the bundle first when no copy is there; null when that download failed.
        public async Task<T> Load<T>(string assetName, UnloadLevel unloadLevel) where T : Object
        {
            await Download();
            return IsCached ? ResourceMap.Instance.LoadFromBundle<T>(Name, assetName, unloadLevel) : null;
        }
    }
}
