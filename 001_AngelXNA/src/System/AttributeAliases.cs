// Files that import both AngelXNA and System.ComponentModel see two BrowsableAttribute and two
// CategoryAttribute classes. These aliases settle every such [Browsable(...)] and
// [Category(...)] on the engine's own attributes.
global using BrowsableAttribute = AngelXNA.BrowsableAttribute;
global using CategoryAttribute = AngelXNA.CategoryAttribute;
