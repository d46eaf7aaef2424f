/*
 * Static facade that forwards loading, instantiation and unloading to whichever ResourceLoaderBase
 * is assigned to Loader, so callers such as the update UI need no loader reference.
 */
using System.Threading.Tasks;
using UnityEngine;

public static class ResourceManager
{
    public static string bundleExtension = ".ab";
    
    /// <summary>
    /// Must be assigned before any other member is used, because each one calls through it.
    /// </summary>
    public static ResourceLoaderBase Loader
    {
        get;
        set;
    }

    public static async Task<T> Load<T>(string bundleName, string assetName, UnloadLevel unloadLevel = UnloadLevel.UnloadReference, bool isEncrypted=false) where T : Object
    {
        return await Loader.Load<T>(bundleName, assetName, unloadLevel,isEncrypted);
    }
    
    public static async Task<GameObject> Instantiate(string bundleName, string assetName, UnloadLevel unloadLevel =UnloadLevel.UnloadReference,
        bool isEncrypted = false) 
    {
        return await Loader.Instantiate(bundleName, assetName, unloadLevel,isEncrypted);
    }

    public static void Unload(string keyName, bool allObjects)
    {
        Loader.Unload(keyName, allObjects);
    }

    public static void UnloadAll()
    {
        Loader.UnloadAll();
    }
}
