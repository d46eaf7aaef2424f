using System.Collections.Generic;
using UnityEngine;

// Extension methods on engine objects used by the scripts. Partial, so each area adds its own.
public static partial class GameExtension
{
    // Yields, for the transform and then each descendant depth first, its T component or null.
    public static IEnumerable<T> GetEnumeratorComponentsInSelfChildren<T>(this Transform transform) where T : Component
    {
        yield return transform.GetComponent<T>();
        for (int i = 0; i < transform.childCount; i++)
        {
            foreach (T t in transform.GetChild(i).GetEnumeratorComponentsInSelfChildren<T>())
            {
                yield return t;
            }
        }
    }
}
