namespace AngelXNA.AI
{
    /// <summary>
    /// A node of a BehaviorTree; the tree holds its root.
    /// </summary>
    public abstract class BehaviorNode
    {
    }
}
