using Unity.Entities;

/// <summary>Marks a rendered block that a DestroyTag entity at its Position removes.</summary>
public struct BlockTag : IComponentData
{
}

/// <summary>Marks an entity that MoveParent destroys; at a block's Position it also removes that block.</summary>
public struct DestroyTag : IComponentData
{
}

/// <summary>Marks a block that MoveParent moves by the axes.</summary>
public struct ParentTag : IComponentData
{
}
