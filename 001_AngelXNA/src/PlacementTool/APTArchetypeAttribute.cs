namespace AngelXNA.PlacementTool
{
    // A custom Attribute added to all game Archetypes that specifies how
    //   to instantiate one of the Archetype's Instances.
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class APTArchetypeAttribute : System.Attribute
    {
        /// <summary>
        /// Inherited is true, so a derived archetype without its own attribute reports its base's
        /// instance class name.
        /// </summary>
        public string InstanceClassName { get; set; }

        // The constructor defines one required argument, plus you can add named properties.
        public APTArchetypeAttribute(string instanceClassName)
        {
            InstanceClassName = instanceClassName;
        }
    }
}
