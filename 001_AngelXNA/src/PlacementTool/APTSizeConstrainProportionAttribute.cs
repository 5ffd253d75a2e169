using System;

namespace AngelXNA.PlacementTool
{
    /// <summary>
    /// Attribute to determine whether the user should be notified if they attempt to resize a placeable
    /// along one axis, but not the other.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class APTSizeConstrainProportionAttribute : Attribute
    {
        /// <summary>
        /// Inherited by subclasses, so a derived placeable follows its base's setting unless it
        /// declares its own.
        /// </summary>
        public bool Constrain { get; set; }
        public APTSizeConstrainProportionAttribute(bool bConstrain) { Constrain = bConstrain; }
    }
}
