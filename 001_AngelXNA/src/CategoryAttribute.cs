namespace AngelXNA
{
    /// <summary>
    /// Assigns a category to a member.
    /// </summary>
    public class CategoryAttribute : System.Attribute
    {
        /// <summary>
        /// The category text is accepted so the attribute compiles here; nothing is stored.
        /// </summary>
        public CategoryAttribute(string s)
        {
        }
    }
}
