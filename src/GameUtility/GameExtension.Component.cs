/*
 * Returns the GameObject's T component, adding one only when GetComponent finds none.
 */
using UnityEngine;

public static partial class GameExtension
{
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        return component != null ? component : gameObject.AddComponent<T>();
    }
}
