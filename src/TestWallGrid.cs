/*
 * A component whose Awake does nothing and that has no other members.
 */
using UnityEngine;
using GridMap;

public class TestWallGrid : MonoBehaviour
{
    void Awake()
    {

    }
}
