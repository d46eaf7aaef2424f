namespace GameModel
{
    /// <summary>
    /// A cell of a 2D grid; HotFixILRunTime names it only as a type argument.
    /// </summary>
    public struct IntVector2
    {
    }
}
