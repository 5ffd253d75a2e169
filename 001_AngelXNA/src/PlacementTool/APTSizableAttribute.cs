/*
 * Marks a class, and through inheritance its subclasses, with a single flag saying whether it can
 * be resized.
 */
using System;

namespace AngelXNA.PlacementTool
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class APTSizableAttribute : Attribute
    {
        public bool IsSizable { get; set; }

        public APTSizableAttribute(bool bSizable)
        {
            IsSizable = bSizable;
        }
    }
}
