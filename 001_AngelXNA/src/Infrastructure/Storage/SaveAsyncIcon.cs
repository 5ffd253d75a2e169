namespace AngelXNA.UI
{
    /// <summary>
    /// State of the "saving" indicator: active while a save runs, with the text it shows. Visible
    /// lets a screen that already tells of the save hide the indicator; it comes back with the
    /// next save.
    /// </summary>
    public class SaveAsyncIcon
    {
        private static readonly SaveAsyncIcon s_instance = new SaveAsyncIcon();

        private volatile bool m_bActive;
        private volatile bool m_bVisible = true;

        public static SaveAsyncIcon Instance
        {
            get { return s_instance; }
        }

        public string Text { get; set; }

        /// <summary>
        /// Set while a save is under way; setting it again shows the indicator again.
        /// </summary>
        public bool IsActive
        {
            get { return m_bActive; }
            set
            {
                m_bActive = value;
                if (value)
                    m_bVisible = true;
            }
        }

        public bool Visible
        {
            get { return m_bVisible; }
            set { m_bVisible = value; }
        }
    }
}
