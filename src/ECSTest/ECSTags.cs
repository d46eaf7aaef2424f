using Unity.Entities;

// Marks a rendered block that a DestroyTag entity at its Position removes.
public struct BlockTag : IComponentData
{
}

// Marks an entity that MoveParent destroys; at a block's Position it also removes that block.
public struct DestroyTag : IComponentData
{
}

// Marks a block that MoveParent moves by the axes.
public struct ParentTag : IComponentData
{
}
