/*
 * A concrete loader component supplies these calls; each load names a bundle and an asset, says
 * whether the bundle is encrypted, and passes the UnloadLevel applied to the bundle afterwards.
 */
using System.Threading.Tasks;
using UnityEngine;

// The loader that ResourceManager hands its calls to.
public abstract class ResourceLoaderBase : MonoBehaviour
{
    public abstract Task<T> Load<T>(string bundleName, string assetName, UnloadLevel unloadLevel, bool isEncrypted) where T : Object;

    public abstract Task<GameObject> Instantiate(string bundleName, string assetName, UnloadLevel unloadLevel, bool isEncrypted);

    public abstract void Unload(string keyName, bool allObjects);

    public abstract void UnloadAll();
}
