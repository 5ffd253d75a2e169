using System;

namespace AngelXNA.PlacementTool
{
    /// <summary>
    /// Names the placement tool category (e.g. "Units", "FX") an exported class is listed
    /// under. Subclasses inherit it unless they declare their own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class APTCategoryAttribute : Attribute
    {
        public string Category { get; set; }

        public APTCategoryAttribute(string category)
        {
            Category = category;
        }
    }
}
