using UnityEngine;

// Where bundles live: the remote server layout under WebRoot, the shipped copies in the streaming assets and the hot-
// updated or downloaded copies in the cache root.
public static class ResourceConstant
{
    public static string WebRoot = "";
    public static bool CacheAsset = true;
    public static string IOSSuffix = "";
    public static string CryptoKey = "";
    public static string gameResourceName = "gamemodel";
    public static string gameSymbolName = "gamemodelsymbol";

    // Holds ResourceListMD5.txt, RemoteResourceList.zip and the files that the list names.
    public static string RemoteAssetBundleUrl
    {
        get { return WebRoot + "AssetBundles/"; }
    }

    public static string AssetBundleRoot
    {
        get { return Application.streamingAssetsPath; }
    }

    public static string AssetBundleCacheRoot
    {
        get { return Application.persistentDataPath + "/AssetBundles"; }
    }
}
