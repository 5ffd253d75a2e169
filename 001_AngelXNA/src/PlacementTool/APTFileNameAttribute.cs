using System;

namespace AngelXNA.PlacementTool
{
    /// <summary>
    /// Marks a string property of a placeable as holding a file name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class APTFileNameAttribute : Attribute
    {
    }
}
