using System;


namespace AngelXNA
{
    /// <summary>
    /// Marks whether a member is browsable.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public class BrowsableAttribute : System.Attribute
    {
        /// <summary>
        /// The flag is accepted so the attribute compiles on this platform; nothing is stored.
        /// </summary>
        public BrowsableAttribute( bool bEnable )
        {
        }
    }
}
