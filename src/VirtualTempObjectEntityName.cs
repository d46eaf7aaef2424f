// The kind of a virtual temporary object (VirtualTempObject.EntityName); no kinds are named by the code yet.
public enum VirtualTempObjectEntityName
{
}
