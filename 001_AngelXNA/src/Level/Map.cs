/*
 * A singleton Map keeps a list of Page actors and one current page. Only the current page's actors
 * are in the World. ChangePage calls Exit on the old page, which removes its actors from the
 * World. It then calls Enter on the new page, which adds that page's actors. Each Page holds a
 * collision image as a row-major Color array. It converts page-local positions, with the origin at
 * the page centre and y pointing up, into pixel cells for point, area, line and radius queries.
 * Named collision flags become bit masks and Farseer categories. When UseExtentsForActorVisibility
 * is on, Update shows or hides each page by how it overlaps the camera.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Util;
using System.Xml.Serialization;
using System.ComponentModel;
using Polenter.Serialization;
using AngelXNA.PlacementTool;
using AngelXNA.AI;

namespace AngelXNA.Level
{
    public class Map {
        /// <summary>
        /// Created eagerly when the class loads, so Instance never returns null.
        /// </summary>
        private static Map s_instance = new Map();

        /// <summary>
        /// Every page the map knows about. AddPage and ChangePage check Contains first, so a page
        /// is listed at most once. ChangePage lists a page but does not add the page actor itself
        /// to the World, as AddPage does.
        /// </summary>
        protected List<Page> m_pages = new List<Page>();
        /// <summary>
        /// Null when no page is current. Only ChangePage and RemovePage assign it.
        /// </summary>
        protected Page m_curPage;

        /// 
        /// This controls whether the actor exits without or Pages all together is
        /// toggled on and off when the pages exit and enter
        /// 
        public bool UseExtentsForActorVisibility = false;

        /// <summary>
        /// m_flag is a bit position, not a mask. CollisionMask shifts 1 by it, so "SolidBarrier"
        /// gives 1 &lt;&lt; 1 = 2 and "AITargetBlock" gives 1 &lt;&lt; 8 = 256. Because the array
        /// is a public field, it can be replaced or emptied at run time.
        /// </summary>
        public CollisionFlag[] CollisionFlags = new CollisionFlag[] {
            new CollisionFlag(1, "SolidBarrier", new Color(48, 30, 2, 48) ),
            new CollisionFlag(2, "MoveBarrier", new Color(0, 0, 128, 128) ),
            new CollisionFlag(3, "Ledge", new Color(64, 64, 64, 128) ),
            new CollisionFlag(4, "Character", new Color(128, 0, 0, 128) ),
            new CollisionFlag(5, "Trigger", new Color(128, 128, 128, 128) ),
            new CollisionFlag(6, "Ice", new Color(128, 128, 0, 128) ),
            new CollisionFlag(7, "SpiritWall", new Color(0, 0, 0, 128) ),
            new CollisionFlag(8, "AITargetBlock", new Color(0, 128, 0, 128) )
        };

        /// <summary>
        /// A value type, so elements read from CollisionFlags are copies. Changing a copy's fields
        /// does not change the array.
        /// </summary>
        public struct CollisionFlag {
            public CollisionFlag( int flag, string name, Color toolColor ) {
                m_flag = flag;
                m_name = name;
                m_toolColor = toolColor;
            }
            public int m_flag;
            public string m_name;
            public Color m_toolColor;
        }

        /// 
        /// The first CollisionFlag entry, its mask value is
        /// 
        /// 1 << CollisionFlags[0].m_flag
        /// 
        public CollisionFlag CollisionFlagDefault {
            get {
                // Returns the element at index 0 whatever its name. If CollisionFlags is empty,
                // the index throws IndexOutOfRangeException.
                return CollisionFlags[ 0 ];
            }
        }

        /// 
        /// Given a name and a collision flags array, compute the mask for that flag name
        /// 
        public int CollisionMask( string name ) {
            // CollisionFlags is a public field that may be set to null. In that case every name
            // yields the empty mask.
            if ( CollisionFlags == null ) {
                return 0;
            }
            for ( int i = 0; i < CollisionFlags.Length; ++i ) {
                // The match ignores case, so "ledge" finds "Ledge" and returns 1 << 3 = 8. When
                // two entries share a name, the first one in the array wins.
                if ( CollisionFlags[ i ].m_name.Equals( name, StringComparison.OrdinalIgnoreCase ) ) {
                    return 1 << CollisionFlags[ i ].m_flag;
                }
            }

            // An unknown name gives 0. CollisionCategory treats 0 as a special case.
            return 0;
        }

        /// 
        /// Given a name and a collision flags array, compute the FarseerXNA category
        /// for that flag name
        /// 
        public FarseerPhysics.Dynamics.Category CollisionCategory( string name ) {
            int v = CollisionMask( name );
            // A mask of 0 means the name was not found, and it is widened to Category.All. An
            // unknown flag name therefore produces a category that collides with everything
            // instead of nothing.
            if ( v == 0) {
                return FarseerPhysics.Dynamics.Category.All;
            }
            // The mask's bits are reused as the Farseer category bits without any remapping.
            return (FarseerPhysics.Dynamics.Category)v;
        }

        public static Map Instance {
            get {
                return s_instance;
            }
        }

        /// <summary>
        /// Passing null only exits the current page. Passing the page that is already current makes
        /// it exit and enter again, which removes and re-adds all of its actors.
        /// </summary>
        public void ChangePage( Page p ) {
            if ( m_curPage != null ) {
                m_curPage.Exit();
                // Cleared before the reference is dropped, so later Page.Add and Page.Remove calls
                // on the old page no longer touch the World.
                m_curPage.IsCurrent = false;
                m_curPage = null;
            }

            if ( p != null ) {
                if ( !m_pages.Contains( p ) ) {
                    m_pages.Add( p );
                }
                m_curPage = p;
                // IsCurrent must be true before Enter. Page.Add checks IsCurrent and m_bEntering,
                // and this order lets actors added during Enter be handled by Enter's own loop.
                m_curPage.IsCurrent = true;
                m_curPage.Enter();
            }
        }

        /// <summary>
        /// Registers the page and places the page actor itself into the World on its own layer. It
        /// does not make the page current, so the page's child actors stay out of the World.
        /// </summary>
        public void AddPage( Page p ) {
            // No duplicates allowed
            if ( !m_pages.Contains( p ) ) {
                m_pages.Add( p );

                World.Instance.Add( p, p.LayerName );
            }
        }

        public void RemovePage( Page p ) {
            // The current page exits before it is removed from the World. A non-current page
            // in the list is removed from the World directly.
            if ( m_curPage == p && m_curPage != null ) {
                // Call exit first so that the Actors get removed from the World
                m_curPage.Exit();
                m_curPage.IsCurrent = false;
                // Exit removes only the child actors, so the page actor itself is removed from the
                // World separately here.
                World.Instance.Remove( m_curPage );
                m_curPage = null;
            } else if ( p != null && m_pages.Contains( p ) ) {
                World.Instance.Remove( p );
            }

            // Runs in both branches. List.Remove returns false and changes nothing when the page
            // was never listed.
            m_pages.Remove( p );
        }

        public Page CurrentPage {
            get {
                return m_curPage;
            }
        }

        /// 
        /// Find the page that contains the passed in position
        /// 
        public Page GetPage( Vector2 pos ) {
            return null;
        }

        /// 
        /// Determine if a color is equal to the collision map for all pages loaded
        /// This is not just the current
        /// 
        public virtual bool IsCollisionColor( Color c ) {
            // Virtual so a derived map can decide which colors block. This base version reports no
            // color as a collision, which makes Page.TestPathCollision return false.
            return false;
        }

        /// 
        /// Shows only the pages that overlap the camera's view extents
        /// 
        public void Update( GameTime aTime ) {
            // With the flag off, Update leaves every page's Visible value untouched.
            if ( !UseExtentsForActorVisibility ) {
                return;
            }
            // Half of the camera's world-space size. Example: a camera at (10, 0) seeing 20 by 10
            // units gives an extents box from (0, -5) to (20, 5).
            Vector2 extentsSize = World.Instance.Camera.GetWorldDimensions() * 0.5f;
            Vector2 camPos = new Vector2( World.Instance.Camera.Position.X, World.Instance.Camera.Position.Y );
            BoundingBox2D extents = new BoundingBox2D( camPos - extentsSize, camPos + extentsSize );

            for ( int i = 0; i < m_pages.Count; ++i ) {
                Page p = m_pages[ i ];
                if ( p != null ) {
                    // Any overlap short of Disjoint counts as visible, so a page only partly on
                    // screen stays visible. Setting Page.Visible spreads the value to all of the
                    // page's actors.
                    p.Visible = ( ( p.BoundingBox.Contains( extents ) != BoundingBox2D.ContainmentType.Disjoint ) ? true : false );
                }
            }
        }

        /// 
        /// Find an active Actor by name
        /// 
        public Actor FindActorByName( string name ) {
            // Searches every listed page, not just the current one, in list order. It returns the
            // first actor whose Name equals the given name exactly, or null when none matches.
            for ( int i = 0; i < m_pages.Count; ++i ) {
                for ( int j = 0; j < m_pages[ i ].AllActors.Count; ++j ) {
                    if ( m_pages[ i ].AllActors[ j ].Name == name ) {
                        return m_pages[ i ].AllActors[ j ];
                    }
                }
            }

            return null;
        }

    /// <summary>
    /// A page is itself an Actor. Its child actors are kept in m_allActors and are put into the
    /// World only while the page is current.
    /// </summary>
    public class Page : Actor{
        /// <summary>
        /// True only while Enter's loop runs. During that time Add does not put actors into the
        /// World, which prevents the same actor from being added twice.
        /// </summary>
        private bool m_bEntering;

        protected string m_collName;
        /// <summary>
        /// Collision pixels stored row by row, m_collWidth cells per row. Row 0 is the top of the
        /// page, which is why every y conversion subtracts from m_collHeight. A cell's index is y *
        /// m_collWidth + x.
        /// </summary>
        protected Color[] m_collData;
        protected int m_collWidth;
        protected int m_collHeight;

        protected BoundingBox2D m_worldBox;

        protected INavigationSearchSpace m_defaultNavGraph;
        /// <summary>
        /// Navigation graphs keyed by archetype name. GetArchetypeNavGraph falls back to
        /// m_defaultNavGraph when a name has no entry.
        /// </summary>
        protected Dictionary< string, INavigationSearchSpace> m_archetypeNavGraphs = new Dictionary< string, INavigationSearchSpace >();

        protected List<Actor> m_allActors = new List<Actor>();
        private ReadOnlyCollection<Actor> m_allActorsReadOnly;

        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public override bool Visible {
            get {
                return base.Visible;
            }
            set {
                // The change is pushed only when the page's value actually changes. An actor shown
                // on its own while its page is hidden stays shown until the page's visibility
                // flips again.
                if ( base.Visible != value ) {
                    base.Visible = value;

                    // All Actors should have their visibility turned off to reduce draw calls necessary
                    for ( int i = 0; i < m_allActors.Count; ++i ) {
                        // Every actor of the page is included, whether or not it is currently in
                        // the World.
                        m_allActors[ i ].Visible = value;
                    }
                }
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public bool IsCurrent {
            // Assigned by Map.ChangePage and Map.RemovePage. Add and Remove use it to decide
            // whether to update the World as well.
            get;
            set;
        }

        [Browsable( false )]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public float WorldWidth {
            get {
                // Measured from the BoundingBox, while the pixel conversions divide by Size.
                // GetCollisionCellPosition and GetCollisionNormal use these widths to turn cells
                // back into positions.
                BoundingBox2D box = BoundingBox;
                return (box.Max.X - box.Min.X);
            }
        }
        [Browsable( false )]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public float WorldHeight {
            get {
                BoundingBox2D box = BoundingBox;
                return ( box.Max.Y - box.Min.Y );
            }
        }


        [Category( "Map" )]
        [APTFileName]
        public string CollisionImage {
            get {
                return m_collName;
            }
            set {
                string textureValue = value;
                // An empty name is stored directly with no editor preloading. A null value is not
                // equal to string.Empty, so it takes the other branch.
                if ( textureValue == string.Empty ) {
                    m_collName = textureValue;
                } else {
                    if ( World.Instance.IsEditor ) {
                        // In the editor the preload may replace the name through textureValue. If
                        // it returns false, the setter returns early and the old name is kept.
                        if ( !World.Instance.EditorPreLoadContent( this, value, EditorContentType.Texture, out textureValue ) ) {
                            return;
                        }
                    }
                    m_collName = textureValue;
                }
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public float ImageWidth {
            get {
                // The pixel width of the collision image, returned as a float.
                return m_collWidth;
            }
        }
        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public float ImageHeight {
            get {
                return m_collHeight;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public INavigationSearchSpace DefaultNavGraph {
            get {
                return m_defaultNavGraph;
            }
            set {
                m_defaultNavGraph = value;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public Dictionary<string, INavigationSearchSpace> ArchetypeNavGraphs {
            get {
                return m_archetypeNavGraphs;
            }
        }

        /// 
        /// Get READ-ONLY access to the list of Actors
        /// 
        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public ReadOnlyCollection<Actor> AllActors {
            get {
                // Created on first access. It wraps m_allActors rather than copying it, so actors
                // added or removed later appear through the same instance.
                if ( m_allActorsReadOnly == null ) {
                    m_allActorsReadOnly = new ReadOnlyCollection<Actor>( m_allActors );
                }
                return m_allActorsReadOnly;
            }
        }

        /// <summary>
        /// Maps a page-local position to a cell index. Example: m_collWidth 100, Size.X 50, pos.X
        /// 10 gives 10 * 100 / 50 + 50 = 70. With m_collHeight 100, Size.Y 50 and pos.Y 10, y = 100
        /// - 70 = 30, so the index is 3070. The int cast truncates, while GetColorData rounds, so
        /// the two can pick neighbouring cells.
        /// </summary>
        protected int GetCollisionCellID( Vector2 pos ) {
            // Pixel positions of the x and y based on the position and page width and height
            int x = (int)( ( pos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            int y = m_collHeight - (int)( ( pos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            // Clamping snaps positions outside the page onto the nearest edge cell, so the index
            // always falls inside the array.
            x = MathUtil.Clamp( x, 0, m_collWidth - 1 );
            y = MathUtil.Clamp( y, 0, m_collHeight - 1 );

            return ( y * m_collWidth ) + x;
        }

        /// 
        /// Generic method to test if a there is a collision between the position and the page collision map
        /// 
        public virtual bool TestPathCollision( BoundingBox2D bb ) {
            // Samples the box's area around its centroid and reports a collision as soon as any
            // color found there satisfies Map.Instance.IsCollisionColor.
            Vector2 centroid = bb.Centroid();
            List<Color> colors = GetColorData( centroid, bb.Max.X - bb.Min.X, bb.Max.Y - bb.Min.Y );
            if ( colors.Any( c => Map.Instance.IsCollisionColor( c ) ) ) {
                return true;
            }
            return false;
        }

        public Color GetColorData( Vector2 pos ) {
            // With no collision image loaded, every point reads as White.
            if ( m_collData == null ) {
                return Color.White;
            }

            // Pixel positions of the x and y based on the position and page width and height
            int x = MathUtil.Round( (pos.X * m_collWidth / Size.X) + (m_collWidth * 0.5f) );
            int y = m_collHeight - MathUtil.Round( (pos.Y * m_collHeight / Size.Y) + ( m_collHeight * 0.5f ) );

            x = MathUtil.Clamp( x, 0, m_collWidth - 1 );
            y = MathUtil.Clamp( y, 0, m_collHeight - 1 );

            return m_collData[ ( y * m_collWidth ) + x ];
        }

        /// <summary>
        /// Returns each distinct color once, in the order first seen, from a rectangle of cells
        /// centred on pos.
        /// </summary>
        public List<Color> GetColorData( Vector2 pos, float width, float height ) {
            List<Color> colors = new List<Color>();

            // Pixel positions of the x and y based on the position and page width and height
            int x = MathUtil.Round( ( pos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            int y = m_collHeight - MathUtil.Round( ( pos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            // The half-extents converted to cells. The inclusive loops then cover 2 * cellWidth +
            // 1 columns. Example: width 5 on a page with 2 cells per unit gives cellWidth 5, so 11
            // columns.
            int cellWidth = MathUtil.Round( width * 0.5f * m_collWidth / Size.X );
            int cellHeight = MathUtil.Round( height * 0.5f * m_collHeight / Size.Y );

            for ( int j = y - cellHeight; j <= y + cellHeight; ++j ) {
                // Unlike the single-point version, cells outside the image are skipped rather than
                // clamped. A box partly off the page therefore samples only its on-page part.
                if ( j >= 0 && j < m_collHeight ) {
                    for ( int i = x - cellWidth; i <= x + cellWidth; ++i ) {
                        if ( i >= 0 && i < m_collWidth ) {
                            Color c = m_collData[ ( j * m_collWidth ) + i ];
                            if ( !colors.Contains( c ) ) {
                                colors.Add( c );
                            }
                        }
                    }
                }
            }
            return colors;
        }

        /// <summary>
        /// Walks the cells between two points and collects each distinct color once. The loop stops
        /// on reaching the end coordinate before reading it, so the end cell is never included.
        /// When start and end fall in the same cell, the result is empty.
        /// </summary>
        public List<Color> GetLineColorData( Vector2 startPos, Vector2 endPos ) {
            List<Color> colors = new List<Color>();

            // Pixel positions of the x and y based on the position and page width and height
            int x = (int)( ( startPos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            int y = m_collHeight - (int)( ( startPos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            int endX = (int)( ( endPos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            int endY = m_collHeight - (int)( ( endPos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            x = MathUtil.Clamp( x, 0, m_collWidth - 1 );
            endX = MathUtil.Clamp( endX, 0, m_collWidth - 1 );
            y = MathUtil.Clamp( y, 0, m_collHeight - 1 );
            endY = MathUtil.Clamp( endY, 0, m_collHeight - 1 );

            int pixelPos;

            // Bresenham's line drawing algorithm
            int ydiff = endY - y;
            int xdiff = endX - x;
            int xAdjust = 1;
            int yAdjust = 1;
            if ( ydiff < 0 ) {
                ydiff = -ydiff;
                yAdjust = -1;
            }
            if ( xdiff < 0 ) {
                xdiff = -xdiff;
                xAdjust = -1;
            }
            // Doubling both differences lets the error term, which starts at half a step, stay an
            // integer.
            ydiff <<= 1;
            xdiff <<= 1;
            // Steps one cell at a time along the axis with the larger difference, and moves on the
            // other axis only when error is at least 0. Example: from (0,0) to (4,2), xdiff 8 and
            // ydiff 4 give error 0. The cells read are (0,0), (1,1), (2,1) and (3,2).
            if ( xdiff > ydiff ) {
                int error = ydiff - ( xdiff >> 1 );
                while ( x != endX ) {
                    pixelPos = ( y * m_collWidth ) + x;
                    if ( !colors.Contains( m_collData[ pixelPos ] ) ) {
                        colors.Add( m_collData[ pixelPos ] );
                    }
                    if ( error >= 0 ) {
                        y += yAdjust;
                        error -= xdiff;
                    }
                    x += xAdjust;
                    error += ydiff;
                }
            } else {
                int error = xdiff - ( ydiff >> 1 );
                while ( y != endY ) {
                    pixelPos = ( y * m_collWidth ) + x;
                    if ( !colors.Contains( m_collData[ pixelPos ] ) ) {
                        colors.Add( m_collData[ pixelPos ] );
                    }
                    if ( error >= 0 ) {
                        x += xAdjust;
                        error -= ydiff;
                    }
                    y += yAdjust;
                    error += xdiff;
                }
            }
            return colors;

        }

        /// <summary>
        /// Uses the same cell walk as GetLineColorData, but stops at the first cell whose color the
        /// archetype cannot move through. collPoint receives that cell's centre in page-local
        /// coordinates. A null archetype returns false with collPoint set to zero.
        /// </summary>
        public bool GetLineCollision( ActorArchetype archetype, Vector2 startPos, Vector2 endPos, out Vector2 collPoint) {
            collPoint = Vector2.Zero;
            if ( archetype == null ) {
                return false;
            }

            // Pixel positions of the x and y based on the position and page width and height
            int x = (int)( ( startPos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            // Start and end are converted with truncation and clamped, as in GetLineColorData, so
            // a line leaving the page is cut off at the image edge.
            int y = m_collHeight - (int)( ( startPos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            int endX = (int)( ( endPos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            int endY = m_collHeight - (int)( ( endPos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            x = MathUtil.Clamp( x, 0, m_collWidth - 1 );
            endX = MathUtil.Clamp( endX, 0, m_collWidth - 1 );
            y = MathUtil.Clamp( y, 0, m_collHeight - 1 );
            endY = MathUtil.Clamp( endY, 0, m_collHeight - 1 );

            int pixelPos;

            // Bresenham's line drawing algorithm
            int ydiff = endY - y;
            int xdiff = endX - x;
            int xAdjust = 1;
            int yAdjust = 1;
            if ( ydiff < 0 ) {
                ydiff = -ydiff;
                yAdjust = -1;
            }
            if ( xdiff < 0 ) {
                xdiff = -xdiff;
                xAdjust = -1;
            }
            ydiff <<= 1;
            xdiff <<= 1;
            if ( xdiff > ydiff ) {
                int error = ydiff - ( xdiff >> 1 );
                while ( x != endX ) {
                    pixelPos = ( y * m_collWidth ) + x;
                    if ( !archetype.CanMoveThroughCollisionColor( m_collData[ pixelPos ] ) ) {
                        collPoint = GetCollisionCellPosition( pixelPos );
                        return true;
                    }

                    if ( error >= 0 ) {
                        y += yAdjust;
                        error -= xdiff;
                    }
                    x += xAdjust;
                    error += ydiff;
                }
            } else {
                int error = xdiff - ( ydiff >> 1 );
                while ( y != endY ) {
                    pixelPos = ( y * m_collWidth ) + x;
                    if ( !archetype.CanMoveThroughCollisionColor( m_collData[ pixelPos ] ) ) {
                        collPoint = GetCollisionCellPosition( pixelPos );
                        return true;
                    }

                    if ( error >= 0 ) {
                        x += xAdjust;
                        error -= ydiff;
                    }
                    y += yAdjust;
                    error += xdiff;
                }
            }
            return false;
        }

        /// <summary>
        /// Like the archetype overload, but a cell blocks when its color appears in collideColors,
        /// matched with the LINQ Contains and default Color equality. A null or empty list returns
        /// false at once.
        /// </summary>
        public bool GetLineCollision( Vector2 startPos, Vector2 endPos, out Vector2 collPoint, Color[] collideColors ) {
            collPoint = Vector2.Zero;
            if ( collideColors == null || collideColors.Length == 0) {
                return false;
            }

            // Pixel positions of the x and y based on the position and page width and height
            int x = (int)( ( startPos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            int y = m_collHeight - (int)( ( startPos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            int endX = (int)( ( endPos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            int endY = m_collHeight - (int)( ( endPos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            x = MathUtil.Clamp( x, 0, m_collWidth - 1 );
            endX = MathUtil.Clamp( endX, 0, m_collWidth - 1 );
            y = MathUtil.Clamp( y, 0, m_collHeight - 1 );
            endY = MathUtil.Clamp( endY, 0, m_collHeight - 1 );

            int pixelPos;

            // Bresenham's line drawing algorithm
            int ydiff = endY - y;
            int xdiff = endX - x;
            int xAdjust = 1;
            int yAdjust = 1;
            if ( ydiff < 0 ) {
                ydiff = -ydiff;
                yAdjust = -1;
            }
            if ( xdiff < 0 ) {
                xdiff = -xdiff;
                xAdjust = -1;
            }
            ydiff <<= 1;
            xdiff <<= 1;
            if ( xdiff > ydiff ) {
                int error = ydiff - ( xdiff >> 1 );
                while ( x != endX ) {
                    pixelPos = ( y * m_collWidth ) + x;
                    // The end cell is never tested, because the loop exits when x reaches endX.
                    if ( collideColors.Contains( m_collData[ pixelPos ] ) ) {
                        collPoint = GetCollisionCellPosition( pixelPos );
                        return true;
                    }

                    if ( error >= 0 ) {
                        y += yAdjust;
                        error -= xdiff;
                    }
                    x += xAdjust;
                    error += ydiff;
                }
            } else {
                int error = xdiff - ( ydiff >> 1 );
                while ( y != endY ) {
                    pixelPos = ( y * m_collWidth ) + x;
                    if ( collideColors.Contains( m_collData[ pixelPos ] ) ) {
                        collPoint = GetCollisionCellPosition( pixelPos );
                        return true;
                    }

                    if ( error >= 0 ) {
                        x += xAdjust;
                        error -= ydiff;
                    }
                    y += yAdjust;
                    error += xdiff;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the blocked cells whose centres lie within radius of pos and averages those
        /// centres. The normal is the unit vector from that average toward pos. Example: if the
        /// blocked cells around the origin average to (1, 0), the normal is (-1, 0). It returns
        /// false with a zero normal when nothing nearby blocks.
        /// </summary>
        public bool GetCollisionNormal( ActorArchetype archetype, Vector2 pos, float radius, out Vector2 normal ) {
            float cellSizeX = WorldWidth / m_collWidth;
            float cellSizeY = WorldHeight / m_collHeight;

            // Pixel positions of the x and y based on the position and page width and height
            int x = (int)( ( pos.X * m_collWidth / Size.X ) + ( m_collWidth * 0.5f ) );
            int y = m_collHeight - (int)( ( pos.Y * m_collHeight / Size.Y ) + ( m_collHeight * 0.5f ) );

            // The radius in cells, rounded half up. The loops below run from x - offset up to but
            // not including x + offset, and then filter by true distance.
            int radiusOffsetX = (int)( radius * m_collWidth / Size.X + 0.5f);
            int radiusOffsetY = (int)( radius * m_collHeight / Size.Y + 0.5f);

            int minX = x - radiusOffsetX;
            int minY = y - radiusOffsetY;

            int maxX = x + radiusOffsetX;
            int maxY = y + radiusOffsetY;

            float radiusSquared = radius * radius;

            int numCollisions = 0;
            Vector2 avgNormal = Vector2.Zero;

            for ( int j = minY; j < maxY; ++j ) {
                // Rows and columns outside the image are skipped, so near the page edge only the
                // on-page cells are sampled.
                if ( j >= 0 && j <= m_collHeight - 1 ) {
                    for ( int i = minX; i < maxX; ++i ) {
                        if ( i >= 0 && i <= m_collWidth - 1 ) {

                            int pixelPos = ( j * m_collWidth ) + i;
                            // Computes the cell centre with the same formula as
                            // GetCollisionCellPosition, then shifts it to be relative to pos for
                            // the distance test.
                            float xPos = ( i * cellSizeX ) + ( cellSizeX * 0.5f ) - ( WorldWidth * 0.5f );
                            float yPos = ( WorldHeight * 0.5f ) - ( ( j * cellSizeY ) + ( cellSizeY * 0.5f ) );

                            xPos -= pos.X;
                            yPos -= pos.Y;

                            if ( ( xPos * xPos + yPos * yPos ) > radiusSquared ) {
                                continue;
                            }

                            if ( !archetype.CanMoveThroughCollisionColor( m_collData[ pixelPos ] ) ) {
                                // Adds the blocked cell's centre, not an offset, so the average
                                // below is a position that pos is compared against.
                                avgNormal += GetCollisionCellPosition( pixelPos );
                                numCollisions++;
                            }
                        }
                    }
                }
            }

            if ( numCollisions > 0 ) {
                avgNormal /= (float)numCollisions;
                normal = pos - avgNormal;
                normal.Normalize();
                return true;
            }

            normal = Vector2.Zero;
            return false;
        }

        /// <summary>
        /// Reverses the index built by GetCollisionCellID and returns the cell's centre, with the
        /// origin at the page centre and y up. Example: width 100, WorldWidth 50 and id 3070 give
        /// column 70 and row 30. x = 70 * 0.5 + 0.25 - 25 = 10.25, and with height 100 and
        /// WorldHeight 50, y = 25 - 15.25 = 9.75.
        /// </summary>
        protected Vector2 GetCollisionCellPosition( int nodeID ) {
            int y = nodeID / m_collWidth;
            int x = nodeID % m_collWidth;
            float cellSizeX = WorldWidth / m_collWidth;
            float cellSizeY = WorldHeight / m_collHeight;
            float xPos = ( x * cellSizeX ) + ( cellSizeX * 0.5f ) - ( WorldWidth * 0.5f );
            float yPos = ( WorldHeight * 0.5f ) - ( ( y * cellSizeY ) + ( cellSizeY * 0.5f ) );
            return new Vector2( xPos, yPos );
        }

        /// <summary>
        /// There is no duplicate check, so adding the same actor twice lists it twice. When the
        /// page is not current the actor waits in the list for Enter. During Enter the running loop
        /// picks it up instead.
        /// </summary>
        public virtual void Add( Actor a ) {
            m_allActors.Add( a );

            if ( IsCurrent && !m_bEntering ) {
                World.Instance.Add( a, a.LayerName );
            }
        }

        /// <summary>
        /// Removes only the first occurrence from the list. The World removal runs only while the
        /// page is current.
        /// </summary>
        public virtual void Remove( Actor a ) {
            m_allActors.Remove( a );

            if ( IsCurrent ) {
                World.Instance.Remove( a );
            }
        }

        /// 
        /// This function gets called when this page is the current one
        /// 
        public virtual void Enter() {
            // The loop re-reads Count on each pass. An actor appended by Add during Enter is
            // therefore added to the World once, by this loop.
            m_bEntering = true;
            // Add all actors to the world
            for ( int i = 0; i < m_allActors.Count; ++i ) {
                World.Instance.Add( m_allActors[ i ], m_allActors[ i ].LayerName );
            }
            m_bEntering = false;
        }

        public virtual void Exit() {

            // Craete a duplicate set of references to the Actors so that Actors
            // can be added and removed from the page off the World update
            Actor[] temp = new Actor[m_allActors.Count];
            m_allActors.CopyTo( temp );

            // Remove all actors from the world
            for ( int i = 0; i < temp.Length; ++i ) {
                World.Instance.Remove( temp[i] );
            }
        }

        /// <summary>
        /// Returns the archetype's graph, or DefaultNavGraph when the name has no entry or maps to
        /// null. The result is null when no default is set. A null name makes ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public INavigationSearchSpace GetArchetypeNavGraph( string archetypeName ) {
            INavigationSearchSpace graph = null;
            if ( m_archetypeNavGraphs.ContainsKey( archetypeName ) ) {
                graph = m_archetypeNavGraphs[ archetypeName ];
            }
            if ( graph == null ) {
                graph = DefaultNavGraph;
            }
            return graph;
        }


    }
    }

}
