// What a loader does with a bundle once the asset is loaded from it.
public enum UnloadLevel
{
    // The bundle is unloaded at once; the loaded assets stay.
    UnloadReference,
    // The bundle is kept for later loads until Unload or UnloadAll.
    UnloadIfNotUsed,
    // The bundle is unloaded with all its loaded assets; instances made from them stay.
    ReleaseInstance
}
