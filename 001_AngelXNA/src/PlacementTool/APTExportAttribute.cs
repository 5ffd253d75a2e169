using System;

namespace AngelXNA.PlacementTool
{
    /// <summary>
    /// Marks an actor class as one the placement tool offers for placing in levels. Subclasses
    /// do not inherit the mark.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class APTExportAttribute : Attribute
    {
    }
}
