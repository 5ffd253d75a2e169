/*
 * Lays out and draws a label made of text runs and inline images, each tagged with a line number,
 * kept in m_parts. CalcDisplay turns these parts into screen positions, and Render then draws
 * them. AddText splits input at linefeeds and at case-insensitive color tags looked up in three
 * parallel tables. AddImage, NewLine and the override-color methods add or restyle parts directly.
 * Changes to content, position, size, font or alignment set m_bDirtyDisplay, and the Size,
 * ScreenSize and ScreenBoundingBox getters and Render rebuild the layout on demand, so parts can
 * be added in any order before the first draw. Most part changes, the layout pass and drawing lock
 * on the label itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;

namespace AngelXNA.UI
{
    // Label made of text and image parts, with handling for linefeeds and color tags.
    public class UILabel : UIWidget
    {
        // Used to scale text height down a bit at startup looks better. Just temporary until artwork updated
        public static bool LocScaleTextHeight = false;

        /// <summary>
        /// One run of the label: either a string or a texture, plus its line, its measured or fixed
        /// size, its laid-out position and optional per-part colors. When m_string is non-empty and
        /// m_image is also set, CalcDisplay and Render treat the part as text.
        /// </summary>
        protected class LabelPart
        {
            public string m_string; // not needed for imagery - null out
            public Texture2D m_image;
            /// <summary>
            /// When true, CalcDisplay resizes the image on every pass so its height equals
            /// m_lineHeight and its width keeps the texture's aspect ratio; when false,
            /// m_screenSize is kept as given.
            /// </summary>
            public bool m_bImageAutoSize;
            public Vector2 m_screenSize; // if this is a texture it will be set to the height of the font*scale and the width determined on value of parts changed
            public Vector2 m_screenPos; // calc'd

            /// <summary>
            /// Copied from m_addLineNum when the part is added. CalcDisplay uses it as the index
            /// into m_lineSizes and starts a new row whenever it rises above the previous part's
            /// line.
            /// </summary>
            public int m_lineNum;

            /// <summary>
            /// When set, Render uses m_overrideColor instead of the widget Color, and
            /// m_overrideShadowColor instead of the label's drop-shadow color.
            /// </summary>
            public bool m_bOverrideColor;
            public Color m_overrideColor;
            public Color m_overrideShadowColor;
        }
        /// <summary>
        /// Parts in drawing order, left to right within a line. CalcDisplay only moves to a new row
        /// when a part's line number is higher than the current one, so a part with a lower number
        /// is laid out on the current row.
        /// </summary>
        protected List<LabelPart> m_parts = new List<LabelPart>();

        /// <summary>
        /// Says where ScreenPosition sits on the label's box: Top puts it on the top edge, Center
        /// in the vertical middle and Bottom on the bottom edge.
        /// </summary>
        public enum VerticalAlignmentType : byte
        {
            Top = 0,
            Center,
            Bottom
        };

        /// <summary>
        /// Tint for the frame widget. It is copied only when UseFrame(true) runs, so setting it
        /// afterwards does not recolor an existing frame until UseFrame is called again.
        /// </summary>
        public Color FrameColor { get; set; }

        /// <summary>
        /// Optional widget drawn behind the text by Render; null when no frame is used.
        /// </summary>
        protected UIWidget m_frame;

        /// <summary>
        /// CalcDisplay does nothing while this is false, and clears it once the layout is rebuilt.
        /// </summary>
        protected bool m_bDirtyDisplay;
        /// <summary>
        /// Line number given to the next added part. NewLine and each linefeed in AddText raise it;
        /// Clear resets it to zero.
        /// </summary>
        protected int m_addLineNum;
        /// <summary>
        /// Unscaled width and height of each line, indexed by line number and rebuilt by
        /// CalcDisplay; lines with no parts hold zero.
        /// </summary>
        protected List<Vector2> m_lineSizes = new List<Vector2>();

        /// <summary>
        /// Font scale passed to DrawString. It is set from the font cache when the font changes
        /// and, when base-resolution adjustment is on, multiplied by the resolution factor in
        /// CalcDisplay.
        /// </summary>
        protected float m_fontScale = 1.0f;
        /// <summary>
        /// Height of the string "A" in the current font, used as the height of auto-sized images;
        /// 20 when no font is set.
        /// </summary>
        protected float m_lineHeight = 20.0f;
        protected int m_lineSpacing = 5; // extra padding between lines

        protected Vector2 m_screenSizePadding = Vector2.Zero;
        protected Color m_bkgdColor = Color.Transparent;
        protected Color m_dropShadowColor = Color.Transparent;

        /// <summary>
        /// Moving the label invalidates every part position, so the setter marks the layout dirty.
        /// </summary>
        public override Vector2 ScreenPosition
        {
            get => base.ScreenPosition;
            set
            {
                base.ScreenPosition = value;
                m_bDirtyDisplay = true;
            }
        }

        /// <summary>
        /// The getter rebuilds the layout first, so the size reflects parts added since the last
        /// calculation.
        /// </summary>
        public override Vector2 ScreenSize
        {
            get
            {
                if (m_bDirtyDisplay) CalcDisplay();
                return base.ScreenSize;
            }
            set
            {
                base.ScreenSize = value;
                m_bDirtyDisplay = true;
            }
        }

        /// <summary>
        /// Changing it invalidates the layout because CalcDisplay adds it to the measured size
        /// before resolution scaling.
        /// </summary>
        public Vector2 ScreenSizePadding
        {
            get => m_screenSizePadding;
            set
            {
                m_screenSizePadding = value;
                m_bDirtyDisplay = true;
            }
        }

        public override Vector2 Position
        {
            get => base.Position;
            set
            {
                base.Position = value;
                m_bDirtyDisplay = true;
            }
        }
        /// <summary>
        /// Like ScreenSize, reading Size forces any pending layout rebuild.
        /// </summary>
        public override Vector2 Size
        {
            get
            {
                if (m_bDirtyDisplay)
                    CalcDisplay();

                return base.Size;
            }
            set
            {
                base.Size = value;
                m_bDirtyDisplay = true;
            }
        }
        /// <summary>
        /// Runs a pending CalcDisplay before deferring to the base getter, since CalcDisplay writes
        /// m_cachedScreenBB and clears m_bDirtyScreenBB.
        /// </summary>
        public override Infrastructure.BoundingBox2D ScreenBoundingBox
        {
            get
            {
                if (m_bDirtyDisplay)
                    CalcDisplay();

                return base.ScreenBoundingBox;
            }
        }

        /// <summary>
        /// Builds the box from the resolution-adjusted position and size, putting the position on
        /// the edge or center chosen by the alignments. It does not run CalcDisplay, so it reflects
        /// the last completed layout. Example: with Center alignment, X at 400 and width 100, the
        /// box spans X from 350 to 450.
        /// </summary>
        public override Infrastructure.BoundingBox2D ResolutionAdjustedScreenBoundingBox
        {
            get
            {
                // Offsets from the anchor to the box's min and max corners; Y uses yAdjPos for the
                // minimum and yAdjSiz for the maximum.
                float yAdjPos = 0f, yAdjSiz = 0f, xAdjMin = 0f, xAdjMax = 0f;

                // Any alignment other than Left or Center falls to the last branch, which treats
                // the position as the right edge.
                if (m_hAlign == Actors.TextActor.Alignment.Left)
                    xAdjMax = m_screenSizeAdjustRes.X;
                else if (m_hAlign == Actors.TextActor.Alignment.Center)
                {
                    xAdjMin = m_screenSizeAdjustRes.X * -0.5f;
                    xAdjMax = m_screenSizeAdjustRes.X * 0.5f;
                }
                else
                    xAdjMin = -m_screenSizeAdjustRes.X;

                // Any vertical alignment other than Top or Center is treated as Bottom, with the
                // position on the lower edge.
                if (m_vAlign == VerticalAlignmentType.Top)
                    yAdjSiz = m_screenSizeAdjustRes.Y;
                else if (m_vAlign == VerticalAlignmentType.Center)
                {
                    yAdjPos = m_screenSizeAdjustRes.Y * -0.5f;
                    yAdjSiz = m_screenSizeAdjustRes.Y * 0.5f;
                }
                else
                    yAdjPos = -m_screenSizeAdjustRes.Y;

                return new Infrastructure.BoundingBox2D(
                    new Vector2(m_screenPosAdjustRes.X + xAdjMin, m_screenPosAdjustRes.Y + yAdjPos),
                    new Vector2(m_screenPosAdjustRes.X + xAdjMax, m_screenPosAdjustRes.Y + yAdjSiz));
            }
        }

        /// <summary>
        /// Setting the same name again does nothing, so font metrics are fetched only on an actual
        /// change.
        /// </summary>
        public override string FontName
        {
            get => base.FontName;
            set
            {
                if (value != base.FontName)
                {
                    base.FontName = value;

                    // redo font base size
                    m_bDirtyDisplay = true;

                    if (FontName != null && FontName.Length > 0)
                    {
                        m_fontScale = FontCache.Instance.GetScale(FontName);
                        // Image auto-sizing follows this height, so a font change also resizes
                        // auto-sized images at the next layout pass.
                        m_lineHeight = FontCache.Instance.GetTextExtents("A", FontName).Y;
                    }
                    else
                    {
                        m_fontScale = 1.0f;
                        m_lineHeight = 20.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Render draws it as a filled rectangle over the resolution-adjusted box when its alpha is
        /// above zero; changing it does not affect layout.
        /// </summary>
        public Color BackgroundColor
        {
            get => m_bkgdColor;
            set
            {
                m_bkgdColor = value;
            }
        }

        /// <summary>
        /// Used for text parts without a color override; a zero alpha turns the shadow off.
        /// </summary>
        public override Color DropShadowColor
        {
            get => m_dropShadowColor;
            set
            {
                m_dropShadowColor = value;
            }
        }

        /// <summary>
        /// Changing spacing does not set m_bDirtyDisplay, so the new value takes effect at the next
        /// CalcDisplay triggered by another change.
        /// </summary>
        public int LineSpacing
        {
            get => m_lineSpacing;
            set
            {
                m_lineSpacing = value;
            }
        }

        public float LineHeight => m_lineHeight;

        /// <summary>
        /// Horizontal anchor for the label; Center also centers each line on its own width.
        /// </summary>
        private Actors.TextActor.Alignment m_hAlign = Actors.TextActor.Alignment.Left;
        public Actors.TextActor.Alignment HorizontalAlignment
        {
            get => m_hAlign;
            set
            {
                if (m_hAlign != value)
                {
                    m_hAlign = value;
                    m_bDirtyDisplay = true;
                }
            }
        }

        private VerticalAlignmentType m_vAlign = VerticalAlignmentType.Top;
        public VerticalAlignmentType VerticalAlignment
        {
            get => m_vAlign;
            set
            {
                if (m_vAlign != value)
                {
                    m_vAlign = value;
                    m_bDirtyDisplay = true;
                }
            }
        }

        public UILabel() { }

        /// <summary>
        /// Passing true creates the frame on first use and reapplies its sprite, slot, position
        /// mode and FrameColor every time. Passing false drops the frame, so Render skips it.
        /// </summary>
        public void UseFrame(bool useFrame)
        {
            if (useFrame)
            {
                if (m_frame == null)
                    m_frame = new UIWidget();

                lock (m_frame)
                {
                    if (m_frame != null)
                    {
                        m_frame.ContentSlot = UISlots.BackgroundContent;
                        m_frame.SetSprite("FX\\SpeechBubble");
                        m_frame.BaseResolutionAdjustPosition = BaseResolutionAdjust.None;
                        m_frame.Color = FrameColor;
                    }
                }
            }
            else if (m_frame != null)
            {
                lock (m_frame)
                {
                    m_frame = null;
                }
            }
        }

        /// <summary>
        /// Stores the color first because UseFrame(true) copies FrameColor into the frame.
        /// </summary>
        public void UseFrame(Color frameColor)
        {
            FrameColor = frameColor;
            UseFrame(true);
        }

        /// <summary>
        /// After emptying the parts and line sizes, it forces a layout pass so the size and bounds
        /// shrink to just the padding at once rather than at the next read.
        /// </summary>
        public virtual void Clear()
        {
            lock (this)
            {
                m_parts.Clear();
                m_lineSizes.Clear();

                m_addLineNum = 0;
            }
            m_bDirtyDisplay = true;
            CalcDisplay();
        }

        /// <summary>
        /// Returns the input unchanged.
        /// </summary>
        public static string Xbox(string text)
        {
            return text;
        }

        /// <summary>
        /// Tag colors kept in step with s_delimiterBegins and s_delimiterEnds: the tag at index i
        /// in both tag tables uses s_colors[i], so entries must be added or removed at the same
        /// position in all three arrays.
        /// </summary>
        private static Color[] s_colors = new Color[]
        {
            new Color(229, 32, 32, 255),
            new Color(54, 50, 203, 255),

            Color.Green,

            new Color(100, 100, 100, 255),
            new Color(100, 100, 100, 255),
            new Color(170, 170, 170, 255),

            Color.DarkOrange,

            new Color(133, 177, 64),
            new Color(90, 107, 164),
            new Color(173, 84, 106),

            new Color(132, 94, 0, 255),
            new Color(255, 75, 13, 255)
        };

        /// <summary>
        /// Opening tags, matched case-insensitively in array order. Each one ends with its closing
        /// bracket, so a shorter name cannot match inside a longer one, as with the orange and
        /// orange_red pair.
        /// </summary>
        private static string[] s_delimiterBegins = new string[]
        {
            "<red>",
            "<blue>",

            "<green>",

            "<grey>",
            "<gray>",
            "<lightgray>",

            "<orange>",

            "<rarity_green>",
            "<rarity_blue>",
            "<rarity_purple>",

            "<yellow>",

            "<orange_red>"
        };

        private static string[] s_delimiterEnds = new string[]
        {
            "</red>",
            "</blue>",

            "</green>",

            "</grey>",
            "</gray>",
            "</lightgray>",

            "</orange>",

            "</rarity_green>",
            "</rarity_blue>",
            "</rarity_purple>",

            "</yellow>",

            "</orange_red>"
        };

        /// <summary>
        /// The only character at which AddText tries to match a tag; every other character except a
        /// linefeed is copied into the current run.
        /// </summary>
        private static char s_delimiterStartKey = '<';

        /// <summary>
        /// Scans the text once: j marks the start of the pending run, i the current character, and
        /// cID the index of an open color tag or -1. A linefeed ends the run as its own part,
        /// keeping the open color, and starts a new line. An opening tag flushes any plain text
        /// before it, and the matching closing tag emits the colored run. While a color is open
        /// only its own closing tag is recognized, so tags do not nest. A null string adds nothing.
        /// </summary>
        public virtual void AddText(string text)
        {
            if (text == null)
                return;

            // need to parse out any formatting/images/etc
            lock (this)
            {
                int i = 0, j = 0, cID = -1;
                while (i < text.Length)
                {
                    // Only '<' can begin a tag. Linefeed handling sits inside this branch, so it
                    // works the same inside and outside a color.
                    if (text[i] != s_delimiterStartKey)
                    {
                        if (text[i] != '\n')
                        {
                            i++;
                            continue;
                        }

                        // drop a carriage return that precedes the linefeed
                        var lineEnd = i;
                        // For "ab\r\n" the part holds "ab": the linefeed at index 3 gives lineEnd
                        // 2 after stepping back over the carriage return.
                        if (lineEnd > 0 && text[lineEnd - 1] == '\r')
                            lineEnd--;

                        // An empty line still yields a part, with an empty string. That part keeps
                        // a zero size, so in CalcDisplay the line adds only m_lineSpacing to the
                        // height.
                        var lp = new LabelPart
                        {
                            m_lineNum = m_addLineNum,
                            m_string = text.Substring(j, lineEnd - j)
                        };

                        // A linefeed inside an open tag keeps the color on the text before it. cID
                        // stays set, so the color carries onto the next line.
                        if (cID >= 0)
                        {
                            lp.m_bOverrideColor = true;
                            lp.m_overrideColor = s_colors[cID];
                            lp.m_overrideShadowColor = Color.Black;
                        }

                        m_parts.Add(lp);

                        // Raises m_addLineNum so every part added after this one lands on the next
                        // line.
                        NewLine();

                        // Moves the run start past the linefeed so it is not included in the next
                        // part.
                        j = i + 1;
                        i++;
                        continue;
                    }

                    // While a color is open, any '<' that does not start that color's closing tag
                    // is kept as ordinary text.
                    if (cID >= 0)
                    {
                        if (string.Compare(text, i, s_delimiterEnds[cID], 0, s_delimiterEnds[cID].Length,
                                StringComparison.OrdinalIgnoreCase) != 0)
                        {
                            i++;
                            continue;
                        }

                        // If the closing tag directly follows the opening tag or a linefeed, this
                        // adds a colored part with an empty string.
                        var colorLP = new LabelPart
                        {
                            m_lineNum = m_addLineNum,
                            m_string = text.Substring(j, i - j),
                            m_bOverrideColor = true,
                            m_overrideColor = s_colors[cID],
                            m_overrideShadowColor = Color.Black
                        };

                        m_parts.Add(colorLP);

                        // Skips past the closing tag so it is not drawn and the next run starts
                        // after it.
                        i += s_delimiterEnds[cID].Length;
                        j = i;
                        cID = -1;

                        continue;
                    }

                    // IsDelimiter sets cID to the matched index, or to -1 when nothing matches; in
                    // that case the '<' is kept as text.
                    if (IsDelimiter(s_delimiterBegins, text, i, out cID))
                    {
                        // Plain text before the tag becomes an uncolored part; nothing is added
                        // when the tag starts the run.
                        if (j != i)
                            m_parts.Add(new LabelPart {m_lineNum = m_addLineNum, m_string = text.Substring(j, i - j)});

                        i += s_delimiterBegins[cID].Length;
                        j = i;

                        continue;
                    }

                    i++;
                }

                // Flushes the trailing run. It is added without a color override even if a tag was
                // opened and never closed.
                if (j < i)
                {
                    m_parts.Add(new LabelPart {m_lineNum = m_addLineNum, m_string = text.Substring(j, i - j)});
                }

                m_bDirtyDisplay = true;
            }
        }

        // this returns true if the starting string matches a delimiter, and gets the index into the provided
        // delimiters
        private bool IsDelimiter(string[] delimiters, string text, int startIndex, out int delimiterIndex)
        {
            // Returns the first matching entry, so table order decides any overlap; with no match
            // the out value stays -1.
            delimiterIndex = -1;
            for (int i = 0; i < delimiters.Length; i++)
            {
                if (string.Compare(text, startIndex, delimiters[i], 0, delimiters[i].Length,
                        StringComparison.OrdinalIgnoreCase) != 0)
                    continue;

                delimiterIndex = i;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The parts added by this call get color c, replacing any tag colors, but their shadow
        /// color is left as it was. Tag parts keep black; other parts keep the zero-alpha default,
        /// for which Render draws no shadow.
        /// </summary>
        public void AddText(string text, Color c)
        {
            // Remembers where the new parts start so that only they are recolored.
            int index = m_parts.Count;

            AddText(text);

            lock (this)
            {
                for (int i = index; i < m_parts.Count; i++)
                {
                    m_parts[i].m_bOverrideColor = true;
                    m_parts[i].m_overrideColor = c;
                }
            }
        }

        /// <summary>
        /// Overwrites the first part's string in place, without parsing it for tags or linefeeds.
        /// If that part is an image, the non-empty string makes CalcDisplay and Render treat it as
        /// text. With no parts it falls back to AddText, which does parse.
        /// </summary>
        public void ReplaceFirstText(string newStr)
        {
            if (m_parts.Count > 0)
            {
                lock (this)
                {
                    m_parts[0].m_string = newStr;
                    m_bDirtyDisplay = true;
                }
            }
            else
            {
                AddText(newStr);
            }
        }

        /// <summary>
        /// Replaces the string of the first part whose text equals oldStr and returns true, or
        /// returns false when no part matches. The new text is not parsed for tags.
        /// </summary>
        public bool ReplaceText(string oldStr, string newStr)
        {
            lock (this)
            {
                for (var i = 0; i < m_parts.Count; i++)
                {
                    if (string.Compare(m_parts[i].m_string, oldStr) != 0)
                        continue;

                    m_parts[i].m_string = newStr;
                    m_bDirtyDisplay = true;
                    return true;
                }
            }

            return false;
        }

        public void AddImage(string textureName, Vector2 screenSize)
        {
            AddImage(textureName, Color.White, screenSize);
        }

        public void AddImage(string textureName)
        {
            AddImage(textureName, Color.White);
        }

        /// <summary>
        /// Loads the texture through the World content loader and returns silently if that yields
        /// null. The image is auto-sized to the current line height and tinted with c. Example:
        /// with m_lineHeight 20 and a 64 by 32 texture, f is 0.625 and the part is 40 by 20.
        /// </summary>
        public void AddImage(string textureName, Color c)
        {
            var text = World.Instance.LoadContent<Texture2D>(textureName);

            if (text == null)
                return;

            lock (this)
            {
                var lp = new LabelPart
                {
                    m_lineNum = m_addLineNum, m_image = text, m_bImageAutoSize = true, m_bOverrideColor = true,
                    m_overrideColor = c
                };
                var f = m_lineHeight / text.Height;
                lp.m_screenSize = new Vector2(f * text.Width, m_lineHeight);

                m_parts.Add(lp);

                m_bDirtyDisplay = true;
            }
        }

        /// <summary>
        /// Works like the colored overload but keeps screenSize as given; CalcDisplay never resizes
        /// such a part.
        /// </summary>
        public void AddImage(string textureName, Color c, Vector2 screenSize)
        {
            var text = World.Instance.LoadContent<Texture2D>(textureName);

            if (text == null)
                return;

            lock (this)
            {
                var lp = new LabelPart
                {
                    m_lineNum = m_addLineNum, m_image = text, m_bImageAutoSize = false, m_bOverrideColor = true,
                    m_overrideColor = c
                };
                lp.m_screenSize = screenSize;
                m_parts.Add(lp);

                m_bDirtyDisplay = true;
            }
        }

        /// <summary>
        /// Turns off auto-sizing for every image part and gives each the same size; text parts are
        /// untouched.
        /// </summary>
        public void SetImagesScreenSize(Vector2 newScreenSize)
        {
            for (int i = 0; i < m_parts.Count; i++)
            {
                if (m_parts[i].m_image != null)
                {
                    m_parts[i].m_bImageAutoSize = false;
                    m_parts[i].m_screenSize = newScreenSize;
                }
            }

            m_bDirtyDisplay = true;
        }

        /// <summary>
        /// Only image parts get the new tint; text parts keep their colors.
        /// </summary>
        public void SetImagesPartsColor(Color newColor)
        {
            for (var i = 0; i < m_parts.Count; i++)
            {
                if (m_parts[i].m_image != null)
                {
                    m_parts[i].m_bOverrideColor = true;
                    m_parts[i].m_overrideColor = newColor;
                }
            }

            m_bDirtyDisplay = true;
        }

        /// <summary>
        /// Parts added afterwards start a new row. An empty line made only by NewLine has no part,
        /// so CalcDisplay gives it a zero entry in m_lineSizes and it adds no height.
        /// </summary>
        public void NewLine()
        {
            lock (this)
                m_addLineNum++;
        }

        /// <summary>
        /// Counts the line currently being added to, so an empty label reports 1 and trailing
        /// NewLine calls are counted even with no parts on them.
        /// </summary>
        public int GetLineCount()
        {
            return m_addLineNum + 1;
        }

        public int GetNumParts()
        {
            return m_parts.Count;
        }

        /// <summary>
        /// Out-of-range indexes are ignored. Unlike AddText(text, c), this also sets the shadow
        /// color.
        /// </summary>
        public void SetPartOverrideColor(int part, Color c, Color dropShadow)
        {
            lock (this)
            {
                if (part >= 0 && part < m_parts.Count)
                {
                    m_parts[part].m_bOverrideColor = true;
                    m_parts[part].m_overrideColor = c;
                    m_parts[part].m_overrideShadowColor = dropShadow;
                }
            }
        }

        /// <summary>
        /// Returns every part, including tag-colored text and tinted images, to the widget Color
        /// and the label's drop-shadow color.
        /// </summary>
        public void ClearPartOverrideColors()
        {
            lock (this)
            {
                for (int i = 0; i < m_parts.Count; i++)
                {
                    m_parts[i].m_bOverrideColor = false;
                    m_parts[i].m_overrideColor = Color.Transparent;
                    m_parts[i].m_overrideShadowColor = Color.Transparent;
                }
            }
        }

        /// <summary>
        /// Ratio between the current window and the base window along the configured axis; ByXY
        /// uses the width only. Example: ByX with a 1920-pixel window and a base width of 1280
        /// gives 1.5; None gives 1.
        /// </summary>
        public float GetBaseResolutionScaleFactor()
        {
            if (BaseResolutionAdjustSize == BaseResolutionAdjust.ByX ||
                BaseResolutionAdjustSize == BaseResolutionAdjust.ByXY)
                return World.Instance.Camera.WindowWidth / (float) BaseWindowWidth;

            return BaseResolutionAdjustSize == BaseResolutionAdjust.ByY
                ? World.Instance.Camera.WindowHeight / (float) BaseWindowHeight
                : 1f;
        }

        /// <summary>
        /// Makes two passes over m_parts. The first measures each part and sums the per-line widths
        /// and the overall size; the second places each part from the alignment-shifted origin.
        /// Sizes stay unscaled in the parts and lines, and the resolution factor f is applied to
        /// the positions and the final size. Afterwards it caches the screen box and makes child
        /// labels recalculate and other children update their resolution display.
        /// </summary>
        public void CalcDisplay()
        {
            if (!m_bDirtyDisplay)
                return;

            lock (this)
            {
                // reset the font to be base res adjusted if need be
                var f = GetBaseResolutionScaleFactor();

                // Rebuilt from the cache each time rather than multiplied in place, so repeated
                // passes do not compound the factor.
                if (BaseResolutionAdjustSize != BaseResolutionAdjust.None)
                    m_fontScale = FontCache.Instance.GetScale(FontName) * f;

                // we need to compute the total bounds of the label
                // we also need to compute the line heights and initial total size
                // but we need to wait until we have the position to fine tune up/down positions
                m_lineSizes.Clear();
                var newMaxSize = Vector2.Zero;
                m_lineSizes.Add(Vector2.Zero);
                var curLine = 0;
                for (int i = 0; i < m_parts.Count; i++)
                {
                    // Text is remeasured on every pass so font or string changes are picked up;
                    // fixed-size images keep their stored size.
                    if (m_parts[i].m_string is {Length: > 0})
                        m_parts[i].m_screenSize =
                            FontCache.Instance.GetTextExtents(m_parts[i].m_string, FontName);
                    else if (m_parts[i].m_image != null)
                    {
                        if (m_parts[i].m_bImageAutoSize)
                        {
                            var scale = m_lineHeight / m_parts[i].m_image.Height;
                            m_parts[i].m_screenSize =
                                new Vector2(scale * m_parts[i].m_image.Width, m_lineHeight);
                        }
                    }

                    if (m_parts[i].m_lineNum > curLine)
                    {
                        while (m_parts[i].m_lineNum > m_lineSizes.Count)
                        {
                            m_lineSizes.Add(Vector2.Zero);
                        }

                        m_lineSizes.Add(m_parts[i].m_screenSize);

                        curLine = m_parts[i].m_lineNum;
                        newMaxSize.X = Math.Max(newMaxSize.X, m_lineSizes[curLine].X);
                        newMaxSize.Y += m_lineSizes[curLine].Y + m_lineSpacing;
                    }
                    else
                    {
                        // Parts on the same line add up their widths and keep the taller height.
                        m_lineSizes[curLine] = new Vector2(m_lineSizes[curLine].X + m_parts[i].m_screenSize.X,
                            Math.Max(m_lineSizes[curLine].Y, m_parts[i].m_screenSize.Y));

                        newMaxSize.X = Math.Max(newMaxSize.X, m_lineSizes[curLine].X);
                        newMaxSize.Y = Math.Max(newMaxSize.Y, m_lineSizes[curLine].Y);
                    }
                }

                // add the size padding
                newMaxSize.X += m_screenSizePadding.X;
                newMaxSize.Y += m_screenSizePadding.Y;

                // account for fonts being base res adjusted. We wait to actually change the lines
                // heights just yet because we need the un-adjusted heights when moving the text around
                newMaxSize *= f;


                // adjust X/Y position based on alignment settings
                var newPos = m_screenPosAdjustRes;

                if (m_hAlign == Actors.TextActor.Alignment.Center)
                {
                    if (m_lineSizes.Count > 0)
                        newPos.X -= m_lineSizes[0].X * 0.5f * f;
                    else
                        newPos.X -= newMaxSize.X * 0.5f;
                }
                else if (m_hAlign == Actors.TextActor.Alignment.Right)
                {
                    // Shifts by the widest line plus padding, and every row starts at the same X,
                    // so shorter lines stay left-aligned within that span.
                    newPos.X -= newMaxSize.X;
                }

                if (m_vAlign == VerticalAlignmentType.Center)
                {
                    newPos.Y -= newMaxSize.Y * 0.5f;
                    // Adds back half the scaled Y padding, so the text rows are centered on the
                    // position and the padding sits below them.
                    newPos.Y += 0.5f * m_screenSizePadding.Y * f;
                }
                else if (m_vAlign == VerticalAlignmentType.Bottom)
                {
                    newPos.Y -= newMaxSize.Y;
                }

                // Running pen position: it starts at the aligned origin and moves right by each
                // part's scaled width.
                var tempP = newPos;
                curLine = 0;
                for (int i = 0; i < m_parts.Count; i++)
                {
                    if (m_parts[i].m_lineNum > curLine)
                    {
                        // A new row moves down by the height of its own first part plus the
                        // spacing, both scaled by f. Example: a first part 18 high, spacing 5 and
                        // f 1.5 move it down 34.5.
                        tempP.Y += (m_parts[i].m_screenSize.Y + m_lineSpacing) * f;
                        curLine = m_parts[i].m_lineNum;
                        // Center places each row around the anchor by half its own width; other
                        // alignments restart each row at the origin's X.
                        if (m_hAlign == Actors.TextActor.Alignment.Center)
                            tempP.X = m_screenPosAdjustRes.X - m_lineSizes[curLine].X * 0.5f * f;
                        else
                            tempP.X = newPos.X;
                    }

                    // Parts with neither a string nor an image, such as empty lines from AddText,
                    // get no position and do not move the pen.
                    if (m_parts[i].m_string is {Length: > 0})
                    {
                        m_parts[i].m_screenPos = tempP;
                        tempP.X += m_parts[i].m_screenSize.X * f;
                    }
                    else if (m_parts[i].m_image != null)
                    {
                        m_parts[i].m_screenPos = tempP;
                        tempP.X += m_parts[i].m_screenSize.X * f;
                    }
                }


                // The base and adjusted sizes both take the scaled size.
                m_screenSizeBaseRes = m_screenSizeAdjustRes = newMaxSize;
                m_bDirtyScreenBB = false;
                // Clearing the flag before the box below is built matters: while the flag is set,
                // the ScreenSize getter calls CalcDisplay, so reading it here would recurse into
                // this method.
                m_bDirtyDisplay = false;


                // The nine alignment pairs put ScreenPosition at the matching edge or center of
                // the cached box, using the ScreenPosition and ScreenSize properties instead of
                // the resolution-adjusted fields.
                if (m_hAlign == Actors.TextActor.Alignment.Left && m_vAlign == VerticalAlignmentType.Top)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(ScreenPosition, ScreenPosition + ScreenSize);
                else if (m_hAlign == Actors.TextActor.Alignment.Left && m_vAlign == VerticalAlignmentType.Center)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(
                        new Vector2(ScreenPosition.X, ScreenPosition.Y - ScreenSize.Y * 0.5f),
                        new Vector2(ScreenPosition.X + ScreenSize.X, ScreenPosition.Y + ScreenSize.Y * 0.5f));
                else if (m_hAlign == Actors.TextActor.Alignment.Left && m_vAlign == VerticalAlignmentType.Bottom)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(
                        new Vector2(ScreenPosition.X, ScreenPosition.Y - ScreenSize.Y),
                        new Vector2(ScreenPosition.X + ScreenSize.X, ScreenPosition.Y));

                else if (m_hAlign == Actors.TextActor.Alignment.Center && m_vAlign == VerticalAlignmentType.Top)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(
                        new Vector2(ScreenPosition.X - ScreenSize.X * 0.5f, ScreenPosition.Y),
                        new Vector2(ScreenPosition.X + ScreenSize.X * 0.5f, ScreenPosition.Y + ScreenSize.Y));
                else if (m_hAlign == Actors.TextActor.Alignment.Center && m_vAlign == VerticalAlignmentType.Center)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(
                        new Vector2(ScreenPosition.X - ScreenSize.X * 0.5f, ScreenPosition.Y - ScreenSize.Y * 0.5f),
                        new Vector2(ScreenPosition.X + ScreenSize.X * 0.5f, ScreenPosition.Y + ScreenSize.Y * 0.5f));
                else if (m_hAlign == Actors.TextActor.Alignment.Center && m_vAlign == VerticalAlignmentType.Bottom)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(
                        new Vector2(ScreenPosition.X - ScreenSize.X * 0.5f, ScreenPosition.Y - ScreenSize.Y),
                        new Vector2(ScreenPosition.X + ScreenSize.X * 0.5f, ScreenPosition.Y));

                else if (m_hAlign == Actors.TextActor.Alignment.Right && m_vAlign == VerticalAlignmentType.Top)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(
                        new Vector2(ScreenPosition.X - ScreenSize.X, ScreenPosition.Y),
                        new Vector2(ScreenPosition.X, ScreenPosition.Y + ScreenSize.Y));
                else if (m_hAlign == Actors.TextActor.Alignment.Right && m_vAlign == VerticalAlignmentType.Center)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(
                        new Vector2(ScreenPosition.X - ScreenSize.X, ScreenPosition.Y - ScreenSize.Y * 0.5f),
                        new Vector2(ScreenPosition.X, ScreenPosition.Y + ScreenSize.Y * 0.5f));
                else if (m_hAlign == Actors.TextActor.Alignment.Right && m_vAlign == VerticalAlignmentType.Bottom)
                    m_cachedScreenBB = new Infrastructure.BoundingBox2D(
                        new Vector2(ScreenPosition.X - ScreenSize.X, ScreenPosition.Y - ScreenSize.Y),
                        new Vector2(ScreenPosition.X, ScreenPosition.Y));

                // if we have child widgets, we need to tell them to dirty and update recalc display
                for (int i = 0; i < m_childWidgets.Count; i++)
                {
                    // Child labels get their flag set first so that their CalcDisplay does not
                    // return early.
                    if (m_childWidgets[i] is UILabel ww)
                    {
                        ww.m_bDirtyDisplay = true;
                        ww.CalcDisplay();
                    }
                    else
                        m_childWidgets[i].UpdateResolutionDisplay();
                }
            }
        }

        /// <summary>
        /// Marks the layout dirty so the first size read or Render after being added recalculates
        /// it.
        /// </summary>
        public override void AddedToWorld()
        {
            base.AddedToWorld();
            m_bDirtyDisplay = true;
        }

        /// <summary>
        /// Likewise, after a graphics device reset the layout is rebuilt at the next read or draw.
        /// </summary>
        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();

            m_bDirtyDisplay = true;
        }

        /// <summary>
        /// Draws nothing, not even the frame or background, when there are no parts. Otherwise it
        /// brings the layout up to date, draws the frame, then the background rectangle, then each
        /// part with the bounce scale applied around its own center. Text gets an optional shadow
        /// drawn first.
        /// </summary>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (m_parts.Count <= 0)
                return;

            if (m_bDirtyDisplay)
                CalcDisplay();

            // Draw the whole label here
            var font = FontCache.Instance[FontName];

            // Used only for images; text is scaled through m_fontScale, which CalcDisplay has
            // already multiplied by this factor.
            var baseResScale = GetBaseResolutionScaleFactor();

            // draw frame first because we want the frame behind the text
            if (m_frame != null)
            {
                // The frame extends past the label box by extraWidth on the left and right and by
                // extraHeight on the top and bottom.
                var extraWidth = 10;
                var extraHeight = 3;

                lock (m_frame)
                {
                    if (m_frame != null)
                    {
                        m_frame.ScreenPosition = ResolutionAdjustedScreenBoundingBox.Min -
                                                 new Vector2(extraWidth, extraHeight);
                        m_frame.ScreenSize = (ResolutionAdjustedScreenBoundingBox.Max -
                                              ResolutionAdjustedScreenBoundingBox.Min) +
                                             new Vector2(extraWidth * 2, extraHeight * 2);
                        m_frame.Render(aCamera, aDevice);
                    }
                }
            }

            // Starts a screen-space batch for the background and the parts; the frame is drawn by
            // its own Render before this.
            World.Instance.RenderStateManager.Begin(ObjectSpace.SCREEN_SPACE);

            if (m_bkgdColor.A > 0)
            {
                var bb = ResolutionAdjustedScreenBoundingBox;
                var rect = new Rectangle((int) bb.Min.X, (int) bb.Min.Y, (int) (bb.Max.X - bb.Min.X),
                    (int) (bb.Max.Y - bb.Min.Y));

                // The background uses the widget's current sprite, stretched over the box and
                // tinted with m_bkgdColor.
                World.Instance.RenderStateManager.Draw(GetCurrentSprite(), rect, null, m_bkgdColor);
            }

            var offsetXY = Vector2.One;
            lock (this)
            {
                for (int i = 0; i < m_parts.Count; i++)
                {
                    var pos = m_parts[i].m_screenPos;

                    // Offsets the position by half the extra size from bouncing, so a part grows
                    // about its center. Example: bounce X of 1.2 on a part 50 wide moves it 5 to
                    // the left.
                    pos.X -= (m_bounceScale.X - 1.0f) * m_parts[i].m_screenSize.X * 0.5f;
                    pos.Y -= (m_bounceScale.Y - 1.0f) * m_parts[i].m_screenSize.Y * 0.5f;

                    if (m_parts[i].m_string is {Length: > 0})
                    {
                        if (font != null)
                        {
                            // When the static switch is on, each text part is raised by the font's
                            // Y-adjust scale times its height.
                            if (LocScaleTextHeight)
                            {
                                pos.Y -= FontCache.Instance.GetYPosAdjustScale(FontName) * m_parts[i].m_screenSize.Y;
                            }

                            // Scale both the font and location up by the combined scale factor
                            var scaleXY = new Vector2(m_fontScale * m_bounceScale.X, m_fontScale * m_bounceScale.Y);

                            // Parts with an override color use their own shadow color, which can
                            // be zero alpha and so suppress the shadow.
                            var dropShadowColor = m_parts[i].m_bOverrideColor
                                ? m_parts[i].m_overrideShadowColor
                                : m_dropShadowColor;

                            if (dropShadowColor.A > 0)
                            {
                                var currColor = Color;
                                // A translucent widget fades its shadow in proportion. Example:
                                // shadow alpha 200 with widget alpha 128 gives 100.
                                if (currColor.A < 255)
                                    dropShadowColor.A = (byte)(dropShadowColor.A * (Color.A / 255.0f));

                                // The shadow is drawn first, offset one unit right and down, so
                                // the text is drawn over it.
                                World.Instance.RenderStateManager.DrawString(font, m_parts[i].m_string, pos + offsetXY,
                                    dropShadowColor, 0f, Vector2.Zero, scaleXY,
                                    SpriteEffects.None, 0f);
                            }

                            World.Instance.RenderStateManager.DrawString(font, m_parts[i].m_string, pos,
                                m_parts[i].m_bOverrideColor ? m_parts[i].m_overrideColor : Color, 0f, Vector2.Zero,
                                scaleXY, SpriteEffects.None, 0f);
                        }
                    }
                    else if (m_parts[i].m_image != null)
                    {
                        // Converts the part's unscaled screen size into a texture scale. Example:
                        // a 40 by 20 part from a 64 by 32 texture, at factor 1.5 with no bounce,
                        // scales by 0.9375 on both axes.
                        var scale = new Vector2((baseResScale * m_bounceScale.X * m_parts[i].m_screenSize.X) /
                                                m_parts[i].m_image.Width,
                            (baseResScale * m_bounceScale.Y * m_parts[i].m_screenSize.Y) /
                            m_parts[i].m_image.Height);
                        World.Instance.RenderStateManager.Draw(m_parts[i].m_image, pos, null,
                            m_parts[i].m_bOverrideColor ? m_parts[i].m_overrideColor : Color, 0f, Vector2.Zero,
                            scale, SpriteEffects.None, 0f);
                    }
                }
            }
        }

        public bool HasParts()
        {
            return m_parts.Count > 0;
        }

        /// <summary>
        /// True if any part, text or image, has its override color flag set.
        /// </summary>
        public bool HasOverrideColorParts()
        {
            for (int i = 0; i < m_parts.Count; i++)
                if (m_parts[i].m_bOverrideColor)
                    return true;

            return false;
        }
    }
}
