/*
 * Hierarchy helpers on GameObject: a name search among descendants, and destroying every direct
 * child.
 */
using UnityEngine;

public static partial class GameExtension
{
    // The first descendant of that name, depth first; inactive ones only when includeInactive.
    public static GameObject FindChildByName(this GameObject go, string name, bool includeInactive = false)
    {
        foreach (Transform child in go.GetComponentsInChildren<Transform>(includeInactive))
        {
            // GetComponentsInChildren includes go's own transform, so it is excluded here.
            if (child != go.transform && child.name == name)
            {
                return child.gameObject;
            }
        }
        return null;
    }

    public static void DeleteAllChildren(this GameObject go)
    {
        for (int i = go.transform.childCount - 1; i >= 0; i--)
        {
            // Destroy takes effect at the end of the frame, so the children still exist and are
            // counted until then.
            Object.Destroy(go.transform.GetChild(i).gameObject);
        }
    }
}
