/*
 * Keeps one open AssetBundle per name in bundles, opening it from its file on first use. After
 * each load the UnloadLevel decides what happens next: UnloadIfNotUsed leaves the bundle open for
 * later loads, any other level unloads it at once, and ReleaseInstance also unloads the objects
 * loaded from it. Load runs synchronously and returns an already finished Task.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Resource
{
    // Loads assets from bundle files: the cache root's hot-updated copy when there is one, else the streaming assets'
    // copy. Bundles flagged as encrypted are read as stored.
    public class ResourceLoader : ResourceLoaderBase
    {
        // The bundles kept by UnloadLevel.UnloadIfNotUsed, by bundle name.
        protected Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

        public override Task<T> Load<T>(string bundleName, string assetName, UnloadLevel unloadLevel, bool isEncrypted)
        {
            return Task.FromResult(LoadFromBundle<T>(bundleName, assetName, unloadLevel));
        }

        public override async Task<GameObject> Instantiate(string bundleName, string assetName, UnloadLevel unloadLevel, bool isEncrypted)
        {
            // The prefab is always loaded with UnloadIfNotUsed so its bundle stays open while the
            // clone is made; only then is the caller's level applied.
            GameObject prefab = await Load<GameObject>(bundleName, assetName, UnloadLevel.UnloadIfNotUsed, isEncrypted);
            GameObject instance = Object.Instantiate(prefab);
            if (unloadLevel != UnloadLevel.UnloadIfNotUsed)
            {
                Unload(bundleName, unloadLevel == UnloadLevel.ReleaseInstance);
            }
            return instance;
        }

        public override void Unload(string keyName, bool allObjects)
        {
            AssetBundle bundle;
            if (bundles.TryGetValue(keyName, out bundle))
            {
                // The entry is removed before unloading; an unknown name does nothing.
                bundles.Remove(keyName);
                bundle.Unload(allObjects);
            }
        }

        public override void UnloadAll()
        {
            foreach (AssetBundle bundle in bundles.Values)
            {
                // False is passed, so objects already loaded from the bundles stay alive.
                bundle.Unload(false);
            }
            bundles.Clear();
        }

        protected internal T LoadFromBundle<T>(string bundleName, string assetName, UnloadLevel unloadLevel) where T : Object
        {
            AssetBundle bundle;
            if (!bundles.TryGetValue(bundleName, out bundle))
            {
                bundle = AssetBundle.LoadFromFile(BundlePath(bundleName));
                bundles.Add(bundleName, bundle);
            }
            T asset = bundle.LoadAsset<T>(assetName);
            if (unloadLevel != UnloadLevel.UnloadIfNotUsed)
            {
                Unload(bundleName, unloadLevel == UnloadLevel.ReleaseInstance);
            }
            return asset;
        }

        static string BundlePath(string bundleName)
        {
            string file = bundleName + ResourceManager.bundleExtension;
            string cached = Path.Combine(ResourceConstant.AssetBundleCacheRoot, file);
            // A directory at that path also counts as the cached copy.
            if (File.Exists(cached) || Directory.Exists(cached))
            {
                return cached;
            }
            return Path.Combine(ResourceConstant.AssetBundleRoot, file);
        }
    }
}
