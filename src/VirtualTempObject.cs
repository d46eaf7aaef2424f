/*
 * Component that holds an id, a type, string parameters and an entity name, plus a static
 * MaxTempID shared by all instances.
 */
using UnityEngine;


public class VirtualTempObject : MonoBehaviour
{
    public long ID;
    public long Type;
    public string[] Params;
    public VirtualTempObjectEntityName EntityName;//虚拟对象的类型

    public static long MaxTempID = long.MinValue;//初始ID

}
