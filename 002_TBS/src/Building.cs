/*
 * Building is a static map obstacle that teams capture by haunting. It is also a selectable,
 * targetable object with a physics body. Static helpers walk every building of the current
 * TerritoryMap to run StartGame, EndGame, StartTurn and EndTurn, and to find the nearest building
 * a unit can haunt or is standing inside. A capture runs StartHaunting, then UpdateHaunting once
 * per round until m_captureRounds is reached, then FinishHaunting, which strips the old owner
 * through OnLost and hands the building, its tint and a haunt stat to the occupier's owner.
 * StartGame must run before selection or targeting, because it records the size and color those
 * effects return to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Logging;
using AngelXNA.Level;
using AngelXNA.Util;
using AngelXNA.Net;
using TBS.Properties;
using Polenter.Serialization;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    public class Building : StaticObstacle, ISelectable, ITargetable, INetGameObject, IUsePhysics
    {
        /// <summary>
        /// TeamColor.Max marks an unowned building; ownership checks in this class compare against
        /// it, and UnitOwner.Players is only indexed with the team value after that check.
        /// </summary>
        protected UnitArchetype.TeamColor m_owningTeam = UnitArchetype.TeamColor.Max; // no team by default
        /// <summary>
        /// Flames spawned by AddFlameActor stay listed here until RemoveFlameActors takes them out
        /// of the world and empties the list, even after FadeOutFlameActors has faded them.
        /// </summary>
        protected List<Actor> m_flameActors = new List<Actor>();    // list of flame actors created
        /// <summary>
        /// Offset from Position to the selection highlight; FlipImage sets the sign of its X so it
        /// mirrors with the sprite.
        /// </summary>
        protected Vector2 m_selectOffset = new Vector2 { X = 2, Y = 2 };
        /// <summary>
        /// Number of UpdateHaunting calls needed to finish a capture; with the default of 1, the
        /// first call after StartHaunting completes it.
        /// </summary>
        protected int m_captureRounds = 1;
        /// <summary>
        /// Stays -1 until assigned; read back through UnblockedNavGridID.
        /// </summary>
        protected int m_navGridID = -1;
        /// <summary>
        /// Scale that mirrors vertices across the Y axis and keeps Y unchanged;
        /// TextureToPhysicsBodies uses it to flip shapes.
        /// </summary>
        protected static Vector2 s_flipX = new Vector2 { X = -1, Y = 1 };
        
        const float SELECT_SIZE_TIME = 0.1f;    // time to enlarge/reduce for select/deselect
        const float SELECT_SIZE_MULT = 1.6f;    // size multiplier relative to the default size
        /// <summary>
        /// Dimmed tints used while targeting; for buildings on the "Units" layer, StartGame
        /// replaces both with 40% and 75% of the building's own color.
        /// </summary>
        protected Color m_brightnessLow = new Microsoft.Xna.Framework.Color(100, 100, 100, 255);
        protected Color m_brightnessMid = new Microsoft.Xna.Framework.Color(190, 190, 190, 255);

        /// <summary>
        /// Returned by GetTerrainType and compared against the unit's terrain in
        /// FindInsideBuilding.
        /// </summary>
        protected Terrain.Types m_terType;
        /// <summary>
        /// The haunting or occupying unit; StartHaunting sets it directly, while SetOccupier also
        /// runs the occupy callbacks.
        /// </summary>
        protected Unit m_occupier;
        protected bool m_bSelected;
        /// <summary>
        /// Set by buildings whose collision stands above the map's own collision (shrines).
        /// </summary>
        protected bool m_bCollisionAboveMap;
        /// <summary>
        /// Added to the "Units" layer when a haunt starts, and removed on cancel, on finish, or
        /// when the occupier is cleared.
        /// </summary>
        protected SpriteActor m_hauntFX;
        /// <summary>
        /// Offset from Position where AddFlameActor places new flames.
        /// </summary>
        protected Vector2 m_flameOffset;
        /// <summary>
        /// Size captured in StartGame; Select, Deselect and SetTargetingState scale relative to it,
        /// so it stays a zero vector until StartGame runs.
        /// </summary>
        protected Vector2 m_origSize;
        /// <summary>
        /// Rounds counted since StartHaunting reset it to 0.
        /// </summary>
        protected int m_numRounds;
        protected Color m_originalColor;
        /// <summary>
        /// Built by CreatePhysics; null when the sprite has no collision shapes and after
        /// DestroyPhysics.
        /// </summary>
        protected Body m_physBody;
        protected TargetingState m_targetingState;
        /*-------------------------------------
        *   Attributes 
        *-------------------------------------*/
        [Browsable(false), XmlIgnore, ExcludeFromSerialization]
        public int AIResourceValue = 80;
        
        [Browsable(false)]
        public int DiedOnCount { get; set; }

        [Browsable(false), XmlIgnore, ExcludeFromSerialization]
        public int AITargetPathFailCount { get; set; }

        /// <summary>
        /// Vertex lists shared across instances and keyed by building type, with initial room for 6
        /// types; a list from here can be passed to TextureToPhysicsBodies, which fills it only
        /// when it is empty.
        /// </summary>
        protected static Dictionary<Type, List<Vertices>> s_typeToVerticesCache = new Dictionary<Type, List<Vertices>>(6);

         /*-------------------------------------
         *   Functions 
         *-------------------------------------*/
        protected Building() 
        {
            // Editor instances skip registration with Physics.
            if (!World.Instance.IsEditor)
                Physics.RegisterPhysicsObject(this);
        }

        protected Building(AnimStateMachine animSM) : base(animSM)
        {
            if (!World.Instance.IsEditor)
                Physics.RegisterPhysicsObject(this);
        }

        public Terrain.Types GetTerrainType()
        {
            return m_terType;
        }

        /// <summary>
        /// Tests each fixture of the body in turn; with no body, no point counts as inside.
        /// </summary>
        public bool IsPointInside(ref Vector2 pos)
        {
            if (m_physBody == null)
                return false;

            for (int i = 0; i < m_physBody.FixtureList.Count; ++i)
                if (m_physBody.FixtureList[i].TestPoint(ref pos))
                    return true;

            return false;
        }

        /// <summary>
        /// Caches color and size, derives the dimmed tints and builds the cached bounding box.
        /// Example: a color of (200,100,50,255) gives low (80,40,20,255) and mid (150,75,37,255),
        /// because the byte cast truncates 37.5.
        /// </summary>
        public virtual void StartGame()
        {
            m_originalColor = Color;
            m_origSize = Size;

            if (LayerName == "Units")
            {
                m_brightnessLow = new Microsoft.Xna.Framework.Color((byte)(Color.R * .4f), (byte)(Color.G * .4f), (byte)(Color.B * .4f), Color.A);
                m_brightnessMid = new Microsoft.Xna.Framework.Color((byte)(Color.R * .75f), (byte)(Color.G * .75f), (byte)(Color.B * .75f), Color.A);
            }

            // Set before either branch, so it also holds on the early-return path below.
            m_bUsesCachedBoundingBox = true;
            if (m_sprite != null)
            {
                BoundingBox2D? bb = m_sprite.GetBB();
                if (!bb.HasValue)
                {
                    m_bb = BoundingBox;
                    return;
                }

                // Sprite bounds are relative to Position and are widened by 1 on every side. For
                // example, Position (10,10) with sprite bounds (-2,-2)..(2,2) gives a box of
                // (7,7)..(13,13).
                m_bb = new BoundingBox2D(Position + bb.Value.Min - Vector2.One, Position + bb.Value.Max + Vector2.One);
            }
            else
            {
                // Without a sprite, the box is Size centered on Position. Math.Abs keeps Min below
                // Max when Size is negative, so Size (-4,2) at the origin yields (-2,-1)..(2,1).
                m_bb.Min.X = Position.X - Math.Abs(Size.X) / 2.0f;
                m_bb.Min.Y = Position.Y - Math.Abs(Size.Y) / 2.0f;
                m_bb.Max.X = Position.X + Math.Abs(Size.X) / 2.0f;
                m_bb.Max.Y = Position.Y + Math.Abs(Size.Y) / 2.0f;
            }
        }

        /// <summary>
        /// Does nothing unless the current map page is a TerritoryMap; StaticEndGame, DoStartTurn,
        /// DoEndTurn and both Find methods use the same guard.
        /// </summary>
        public static void StaticStartGame()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if(map != null)
            {
                for(int i = 0; i < map.AllBuildings.Count; i++)
                {
                    map.AllBuildings[i].StartGame();
                }
            }
        }

        /// <summary>
        /// Detaches the sprite object from this actor and restores its original size, then removes
        /// the haunt effect from the world and detaches that effect's sprite.
        /// </summary>
        public virtual void EndGame()
        {
            if (SpriteObject != null)
            {
                SpriteObject.Actor = null;
                SpriteObject.Size = SpriteObject.OriginalSize;
            }

            if (m_hauntFX != null)
            {
                World.Instance.Remove(m_hauntFX);

                if (m_hauntFX.SpriteObject != null)
                    m_hauntFX.SpriteObject.Actor = null;
            }
        }

        public static void StaticEndGame()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map != null)
            {
                for(int i = 0; i < map.AllBuildings.Count; i++)
                {
                    map.AllBuildings[i].EndGame();
                }
            }
        }

        public virtual void StartTurn() { }

        /// <summary>
        /// Each building's StartTurn is empty unless a subclass overrides it.
        /// </summary>
        public static void DoStartTurn()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map != null)
            {
                for (int i = 0; i < map.AllBuildings.Count; i++)
                {
                    map.AllBuildings[i].StartTurn();
                }
            }
        }

        /// <summary>
        /// Only selectable buildings deselect here; the base IsSelectable reports false.
        /// </summary>
        public virtual void EndTurn()
        {
            if (IsSelectable)
                Deselect();
        }

        public static void DoEndTurn()
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if(map != null)
            {
                for(int i =0; i < map.AllBuildings.Count; i++)
                {
                    map.AllBuildings[i].EndTurn();
                }
            }
        }

        /// <summary>
        /// Returns the nearest building that is within its haunt radius, hauntable, unoccupied and
        /// not owned by the unit's team, measured from the unit's collision point to
        /// GetHauntPosition. Only a strictly smaller distance replaces the current pick, so ties
        /// keep the earlier building. Returns null when no building qualifies.
        /// </summary>
        public static Building FindHauntableBuilding(Unit u)
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
                return null;

            Building outBuilding = null;
            float bestMag = 0;
            for (int i = 0; i < map.AllBuildings.Count; ++i)
            {
                Building building = map.AllBuildings[i];

                float mag = (u.Position + u.CollisionOffset - building.GetHauntPosition()).Length();

                if (building == null || !building.IsHauntable() || building.IsOccupied || mag > building.GetHauntRadius())
                    continue;

                // Unowned buildings pass this check as well, unless the unit's own team color is
                // Max.
                if (building.m_owningTeam != u.GetOwner().TeamColor)
                {
                    if (outBuilding == null || mag < bestMag)
                    {
                        bestMag = mag;
                        outBuilding = building;
                    }
                }
            }

            return outBuilding;
        }

        /// <summary>
        /// Chooses by containment rather than radius: the building's terrain type must equal the
        /// unit's, and its bounding box must contain unitPos plus the collision offset. With
        /// bOnlyMyBuildings set, the building must also be owned by the unit's team. Distance to
        /// the haunt position decides between overlapping buildings. Because unitPos is a
        /// parameter, callers can test a position other than where the unit currently stands.
        /// </summary>
        public static Building FindInsideBuilding(Unit u, Vector2 unitPos, bool bOnlyMyBuildings)
        {
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
                return null;

            Building outBuilding = null;
            float bestMag = 0;
            for (int i = 0; i < map.AllBuildings.Count; ++i)
            {
                Building building = map.AllBuildings[i];

                float mag = (unitPos + u.CollisionOffset - building.GetHauntPosition()).Length();

                if (building == null || building.m_terType != u.GetTerrainType() || !building.BoundingBox.Contains(unitPos + u.CollisionOffset))
                    continue;

                bool bMine = building.m_owningTeam == u.GetOwner().TeamColor;
                if (!bOnlyMyBuildings || bMine)
                {
                    if (outBuilding == null || mag < bestMag)
                    {
                        bestMag = mag;
                        outBuilding = building;
                    }
                }
            }

            return outBuilding;
        }

        /// <summary>
        /// Calls OnUnoccupied when an existing occupier is cleared and OnOccupied when a new one is
        /// set. Passing the current occupier returns early, so neither callback fires twice.
        /// </summary>
        public void SetOccupier(Unit u)
        {
            if (m_occupier == u)
                return;

            // clear old
            if (m_occupier != null)
            {
                // Cleared before OnUnoccupied runs, so overrides already see the building as
                // empty.
                m_occupier = null;
                OnUnoccupied();
            }

            //set new
            m_occupier = u;
            if (m_occupier != null)
            {
                OnOccupied();
            }
            else
            {
                // remove haunting fx
                if(m_hauntFX != null)
                    World.Instance.Remove(m_hauntFX);
            }
        }

        /// <summary>
        /// Ignores units of the owning team. Assigns the occupier directly rather than through
        /// SetOccupier, so OnOccupied is not called, and restarts the round count.
        /// </summary>
        public void StartHaunting(Unit u)
        {
            if (u == null)
                return;

            if (m_owningTeam != u.GetOwner().TeamColor)
            {
                m_occupier = u;
                m_occupier.HauntingBuilding = this;
                m_numRounds = 0;

                if (m_hauntFX != null)
                {
                    // The effect appears on the "Units" layer at the haunter's collision point;
                    // its playback speed and the building sprite's animation time are randomized
                    // for each haunt.
                    World.Instance.Add(m_hauntFX, "Units");
                    m_hauntFX.Position = m_occupier.Position + m_occupier.CollisionOffset;
                    m_hauntFX.AnimTimeScale = MathUtil.RandomFloat(0.4f) + 0.8f;
                    m_hauntFX.PlayAnim(0, true);

                    if (m_sprite.GetCurrentAnim() != null)
                        m_sprite.GetCurrentAnim().SetTime(MathUtil.RandomFloat(1.0f));

                }
            }
        }

        /// <summary>
        /// Call once per round. With m_captureRounds set to 3, the first two calls only count and
        /// the third captures the building. Does nothing when there is no occupier.
        /// </summary>
        public void UpdateHaunting()
        {
            if (m_occupier == null)
                return;

            ++m_numRounds;
            if (m_numRounds >= m_captureRounds)
                FinishHaunting();
        }

        /// <summary>
        /// Removes only the effect; the occupier, the round count and the unit's HauntingBuilding
        /// are left as they are.
        /// </summary>
        public void CancelHaunting()
        {
            if(m_hauntFX != null)
                World.Instance.Remove(m_hauntFX);
        }

        public void FinishHaunting()
        {
            // The new team is the occupier owner's color, or Max when there is no occupier or no
            // owner.
            UnitArchetype.TeamColor newTeamColor = (UnitArchetype.TeamColor)(m_occupier != null && m_occupier.GetOwner() != null ? m_occupier.GetOwner().TeamColor : UnitArchetype.TeamColor.Max);

            // lose to current owner
            if (m_owningTeam != UnitArchetype.TeamColor.Max)
            {
                // For a Shrine, the old owner's RemoveBuilding is called here, ahead of OnLost.
                if (this is Shrine)
                    if (UnitOwner.Players[(int)m_owningTeam] != null)
                        UnitOwner.Players[(int)m_owningTeam].RemoveBuilding(this);

                // OnLost resets m_owningTeam to Max and removes the flames, so the building is
                // neutral before the new owner is applied.
                OnLost(false, newTeamColor);
            }
            
            // Without an occupier the capture ends here and the building stays unowned.
            if (m_occupier == null)
            {
                return;
            }

            // Assigning through the property applies the new team's tint unless the team is Max.
            OwningTeam = newTeamColor;

            //gain new owner
            if (m_occupier.GetOwner() != null)
            {
                // The HAUNT stat is counted only when the owner has a StatManager; AddBuilding
                // registers the building with the new owner.
                if (m_occupier.GetOwner().StatManager != null)
                    m_occupier.GetOwner().StatManager.Add(UnitAction.Types.HAUNT);

                m_occupier.GetOwner().AddBuilding(this);
            }

            // remove haunting fx
            World.Instance.Remove(m_hauntFX);

            //onhaunted callbacks
            OnHaunted();

            // reset occupier
            m_occupier.HauntingBuilding = null;
            // Releases the unit from the building and returns its animation to the default state;
            // m_occupier itself stays set.
            m_occupier.AnimSM.GoToState(m_occupier.AnimSM.GetDefaultState().Name);
        }

        public virtual void OnHaunted() { }

        public void OnLost()
        {
            OnLost(false, UnitArchetype.TeamColor.Max);
        }

        /// <summary>
        /// Removes the building from the current owner's player list, if there is one, marks it
        /// unowned and removes its flame actors, which also tints it white. The base version reads
        /// neither bRemovingFromWorld nor newTeamColor; overrides receive both.
        /// </summary>
        public virtual void OnLost(bool bRemovingFromWorld, UnitArchetype.TeamColor newTeamColor)
        {
            if(m_owningTeam != UnitArchetype.TeamColor.Max)
                if(UnitOwner.Players[(int)m_owningTeam] != null)
                    UnitOwner.Players[(int)m_owningTeam].RemoveBuilding(this);

            m_owningTeam = UnitArchetype.TeamColor.Max;

            RemoveFlameActors();
        }

        public virtual bool IsHauntable()
        {
            return true;
        }

        public virtual void OnOccupied() { }
        public virtual void OnUnoccupied() { }

        /*-------------------------------------
         *   Properties
         *-------------------------------------*/
        public UnitArchetype.TeamColor OwningTeam
        {
            get 
            { 
                return m_owningTeam; 
            }
            // Setting Max stores the value but leaves the previous tint in place; any other team
            // multiplies the sprite by that team's entry in s_teamTints.
            set 
            {
                m_owningTeam = value;
                if (value != UnitArchetype.TeamColor.Max)
                    TintColorBlendMode(UnitArchetype.s_teamTints[(int)value], SpritePart.ColorBlendMode.Multiply);
            }
        }

        [Browsable(false)]
        [ExcludeFromSerialization, XmlIgnore]
        public int UnblockedNavGridID { get { return m_navGridID; } }

        [Browsable(false)]
        [ExcludeFromSerialization, XmlIgnore]
        public Color OriginalColor
        {
            get { return m_originalColor; }
        }
        [XmlIgnore, ExcludeFromSerialization]
        [Browsable(false)]
        public bool IsOccupied
        {
            get { return m_occupier != null; }
        }

        [XmlIgnore, ExcludeFromSerialization]
        [Browsable(false)]
        public Unit Occupier
        {
            get { return m_occupier; }
        }

        [Browsable(false), ExcludeFromSerialization, XmlIgnore]
        public List<Actor> FlameActors { get { return m_flameActors; } }

        /* Hauntable ITF */
        public virtual Vector2 GetHauntPosition()
        {
            return Position;
        }

        /// <summary>
        /// Default radius that FindHauntableBuilding compares against the unit's distance.
        /// </summary>
        public virtual float GetHauntRadius()
        {
            return 10.0f;
        }

        [Category("StaticObstacle")]
        public override bool FlipImage
        {
            get
            {
                return base.FlipImage;
            }
            set
            {
                base.FlipImage = value;

                // hmm, this assumes x is the only thing that needs to
                // be flipped
                m_selectOffset = new Vector2((value ? -1 : 1) * Math.Abs(m_selectOffset.X), m_selectOffset.Y);
                // The flame offset's X is multiplied by -1 whenever the flag is set to true and
                // kept when it is set to false. The select offset above instead takes its sign
                // from the flag through Math.Abs.
                m_flameOffset = new Vector2((value ? -1 : 1) * m_flameOffset.X, m_flameOffset.Y);
            }
        }

        // Create a physics body from the collidable portion of a sprite sheet
        // @param     texture:  the asset id of the spritesheet
        // @param     outBody:  body to be built from the vert data
        public void TextureToPhysicsBodies(string texture, ref List<Vertices> inoutVerticesList, bool flipVertices, ref Body outBody, bool isSensor)
        {
            // Size is the bounding box extent. Vertices are generated from the texture only when
            // the list is empty, so a list that is already filled is reused as it is.
            Vector2 size = new Vector2(BoundingBox.Max.X - BoundingBox.Min.X, BoundingBox.Max.Y - BoundingBox.Min.Y);

            if (inoutVerticesList.Count == 0)
            {
                Texture2D t = World.Instance.LoadContent<Texture2D>(texture);
                PhysicsUtil.GenerateVertices(t, size, ref inoutVerticesList);
            }

            // Mirroring X reverses each polygon's winding order, and Reverse restores it. The
            // caller's list is changed in place, so it holds flipped vertices afterwards.
            if (flipVertices)
            {
                for (int i = 0; i < inoutVerticesList.Count; i++)
                {
                    inoutVerticesList[i].Scale(ref s_flipX);
                    inoutVerticesList[i].Reverse();
                }
            }

            outBody = PhysicsUtil.GenerateBody(ref inoutVerticesList, null);

            // Places the body at a corner of the box. For a box of (0,0)..(4,2), the centroid is
            // (2,1); the offset (-2,-1) gives (0,0), while the flipped offset (2,-1) gives the
            // mirrored corner (4,0).
            Vector2 offset = new Vector2(FlipImage ? .5f * size.X : -.5f * size.X, -.5f * size.Y);
            Vector2 b = BoundingBox.Centroid() + offset;
            outBody.Position = b;

            // Every fixture receives the same isSensor value.
            for (int i = 0; i < outBody.FixtureList.Count; i++)
            {
                outBody.FixtureList[i].IsSensor = isSensor;
            }
        }

        /// <summary>
        /// The flame takes the owning team at construction and sits at Position plus m_flameOffset.
        /// With bFadeIn, it starts as transparent black and changes to white over 1 second. It is
        /// registered with FlameProxy and the "Units" layer, and tracked for RemoveFlameActors.
        /// </summary>
        protected void AddFlameActor(bool bFadeIn)
        {
            // make a flame actor
            FlameActor flameActor = new FlameActor(m_owningTeam);

            flameActor.Position = Position + m_flameOffset;

            if (bFadeIn)
            {
                flameActor.Color = new Color(0, 0, 0, 0);
                flameActor.ChangeColorTo(Color.White, 1.0f, true);
            }

            FlameActor.FlameProxy.Add(flameActor);

            // store it
            World.Instance.Add(flameActor, "Units");
            m_flameActors.Add(flameActor);
        }

        protected void RemoveFlameActors()
        {
            // Removes every tracked flame from the world and from FlameProxy, empties the list,
            // and resets the building's tint to white, which clears any team tint.
            foreach (FlameActor flameActor in m_flameActors)
            {
                World.Instance.Remove(flameActor);
                FlameActor.FlameProxy.Remove(flameActor);
            }
            m_flameActors.Clear();
            Tint(Color.White);
        }

        protected void FadeOutFlameActors()
        {
            // Flames fade to transparent over 1 second and leave FlameProxy, but they stay in the
            // world and in m_flameActors until RemoveFlameActors runs.
            foreach (FlameActor flameActor in m_flameActors)
            {
                flameActor.ChangeColorTo(new Color(0, 0, 0, 0), 1.0f, true);
                FlameActor.FlameProxy.Remove(flameActor);
            }
        }

        /// <summary>
        /// Only units count. The test checks the unit's collision point against the bounding box,
        /// while IsPointInside tests the physics fixtures instead.
        /// </summary>
        public override bool IsInside(Actor a)
        {
            Unit u = a as Unit;
            if (u == null)
                return false;

            Vector2 unitPos = u.Position + u.CollisionOffset;
            return BoundingBox.Contains(unitPos);
        }

        [Browsable(false), ExcludeFromSerialization, XmlIgnore]
        public virtual bool IsSelectable { get { return false; } }

        [Browsable(false), XmlIgnore]
        [ExcludeFromSerialization]
        public bool IsSelected { get { return m_bSelected; } }

        [Browsable(false), XmlIgnore, ExcludeFromSerialization]
        public Vector2 SelectHighlightPosition { get { return Position + m_selectOffset; } }

        [Browsable(false), XmlIgnore, ExcludeFromSerialization]
        public Vector2 DefaultSize { get { return m_origSize; } }

        /// <summary>
        /// Grows to 1.6 times DefaultSize over 0.1 seconds, and Deselect shrinks back over the same
        /// time; both rely on StartGame having set DefaultSize.
        /// </summary>
        public virtual void Select()
        {
            m_bSelected = true;
            ChangeSizeTo(DefaultSize * SELECT_SIZE_MULT, SELECT_SIZE_TIME, true);
        }
        public virtual void Deselect()
        {
            m_bSelected = false;
            ChangeSizeTo(DefaultSize, SELECT_SIZE_TIME, true);
        }


        public virtual void OnSpawn(Unit spawned) { }

        public virtual void CreatePhysics()
        {
            List<Vertices> shapes = null;
            List<int> flags = null;
            // Uses the current animation's collision. If that is missing or empty, animation 0's
            // collision is used, but only when every animation from index 1 onward also has none.
            if (m_sprite != null)
            {
                SpriteCollision coll = null;
                if (m_sprite.GetCurrentAnim() != null)
                    coll = m_sprite.GetCurrentAnim().Data.Collision;

                if (m_sprite.Anims.Count > 0)
                {
                    if (coll == null || coll.Shapes.Count == 0)
                    {
                        bool bAllEmpty = true;
                        for (int i = 1; i < m_sprite.Anims.Count; ++i)
                            bAllEmpty &= m_sprite.Anims[i].Collision == null || m_sprite.Anims[i].Collision.Shapes.Count == 0;

                        if (bAllEmpty)
                            coll = m_sprite.Anims[0].Collision;
                    }
                }
                if (coll != null)
                {
                    shapes = coll.Shapes;
                    flags = coll.Flags;
                }
            }

            // Without any shapes, no body is built and m_physBody keeps its previous value.
            if (shapes != null && shapes.Count > 0)
            {
                Vector2 size; 
                List<Vertices> newShapes;

                // When Size is not (1,1), the scale is Size divided by the sprite's original size
                // if both originals are non-zero, and raw Size otherwise. For example, Size
                // (64,32) with an original size of (32,32) scales by (2,1). Rotation is converted
                // from degrees and baked into the vertices.
                if (Size.X != 1 || Size.Y != 1)
                {
                    size = Size;
                    if (SpriteObject != null && SpriteObject.OriginalSize.X != 0 && SpriteObject.OriginalSize.Y != 0)
                    {
                        size.X = size.X / SpriteObject.OriginalSize.X;
                        size.Y = size.Y / SpriteObject.OriginalSize.Y;
                    }
                    
                    newShapes = PhysicsUtil.RotateAndScaleShapes(shapes, MathHelper.ToRadians(Rotation), size);
                    PhysicsUtil.ConvexPartition(ref newShapes, ref flags);
                    // do this after remaking the convex shapes to keep rotation checks consistent
                    PhysicsUtil.CleanupShapes(ref newShapes);

                    m_physBody = PhysicsUtil.GenerateBody(ref newShapes, flags);
                }
                else
                {
                    // Shapes are checked, and any for which CheckPolygon returns true is logged
                    // while the build continues. A rotation under 0.0001 degrees in magnitude is
                    // ignored and the shapes are used directly.
                    for (int i = 0; i < shapes.Count; ++i)
                    {
                        if (shapes[i].CheckPolygon())
                            Log.Instance.Log("ERROR WITH COLLISION SHAPE at index " + i);
                    }
                    
                    newShapes = shapes;
                    if (Math.Abs(Rotation) >= 0.0001)
                        newShapes = PhysicsUtil.RotateShapes(shapes, MathHelper.ToRadians(Rotation));

                    PhysicsUtil.ConvexPartition(ref newShapes, ref flags);

                    m_physBody = PhysicsUtil.GenerateBody(ref newShapes, flags);
                }

                Vector2 pos = Position;
                // The angle is 0 because rotation is already baked into the vertices.
                m_physBody.SetTransformIgnoreContacts(ref pos, 0);
                m_physBody.UserData = this;

                // Each fixture gets friction 1. Fixtures in the AOE or portal-sensor categories
                // become sensors, so they report overlaps without a collision response.
                for (int j = 0; j < m_physBody.FixtureList.Count; ++j)
                {
                    m_physBody.FixtureList[j].Friction = 1f;

                    // fixtures need the building as user data for OnSeparation
                    m_physBody.FixtureList[j].UserData = this;
                    int catFlags = (int)m_physBody.FixtureList[j].CollisionFilter.CollisionCategories;
                    if ((0 < (catFlags & (int)Settings.AOE_FLAG)) ||
                        0 < (catFlags & (int)Settings.PORTAL_SENSOR_FLAG))
                    {
                        m_physBody.FixtureList[j].IsSensor = true;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the body from Physics.World and clears the field; when there is no body, it only
        /// clears the field.
        /// </summary>
        public virtual void DestroyPhysics()
        {
            if (m_physBody != null)
                Physics.World.RemoveBody(m_physBody);

            m_physBody = null;
        }

        /// <summary>
        /// Drops ownership with bRemovingFromWorld set, then clears the occupier so OnUnoccupied
        /// runs and the haunt effect is removed, before the base cleanup.
        /// </summary>
        public override void RemovedFromWorld()
        {
            OnLost(true, UnitArchetype.TeamColor.Max);

            SetOccupier(null);

            base.RemovedFromWorld();
        }

        public TargetingState GetTargetingState()
        {
            return m_targetingState;
        }

        public void SetTargetingState(TargetingState value, Unit targeter, UnitAction.Types actionType, bool allowOutline)
        {
            // Acts only when the state changes and the building is on the "Units" or "RicePaddies"
            // layer; on other layers the stored state is not updated.
            if (m_targetingState != value)
            {
                if (LayerName == "Units" || LayerName == "RicePaddies")
                {
                    // Grows when entering SELECTED or ACTING, and shrinks back when leaving either
                    // of them for another state.
                    if (value == TargetingState.SELECTED || value == TargetingState.ACTING)
                        ChangeSizeTo(DefaultSize * SELECT_SIZE_MULT, SELECT_SIZE_TIME, true);
                    else if (m_targetingState == TargetingState.SELECTED || m_targetingState == TargetingState.ACTING)
                        ChangeSizeTo(DefaultSize, SELECT_SIZE_TIME, true);

                    m_targetingState = value;
                    // Colors fade over 0.3 seconds: SELECTED and NONE return to the original
                    // color, NOTSELECTED uses the mid tint, and NOTVALID and NOTACTING use the low
                    // tint. ACTING restores the original color only for GUST and otherwise keeps
                    // the current color.
                    if (m_targetingState == TargetingState.SELECTED)
                    {
                        ChangeColorTo(m_originalColor, 0.3f, true);
                    }
                    else if (m_targetingState == TargetingState.NONE)
                    {
                        ChangeColorTo(m_originalColor, 0.3f, true);
                    }
                    else if (m_targetingState == TargetingState.NOTSELECTED)
                    {
                        ChangeColorTo(m_brightnessMid, 0.3f, true);
                    }
                    else if (m_targetingState == TargetingState.NOTVALID || m_targetingState == TargetingState.NOTACTING)
                    {
                        ChangeColorTo(m_brightnessLow, 0.3f, true);
                    }
                    else if (m_targetingState == TargetingState.ACTING)
                    {
                        if (actionType == UnitAction.Types.GUST)
                            ChangeColorTo(m_originalColor, 0.3f, true);
                    }
                }
            }
        }

        /// <summary>
        /// For HAUNT and PICKUP_SKULL, returns false if the building is not hauntable, is occupied
        /// by another unit, or is owned by the targeter's team or a teammate's team. GUST needs a
        /// hauntable building owned by some other team. Every other action returns false, as does a
        /// null targeter.
        /// </summary>
        public virtual bool IsPossibleTarget(UnitAction.Types actionType, Unit targeter)
        {
            if (targeter == null)
                return false;

            // The local state only flags invalidity; NOTVALID falls through to the final false.
            TargetingState state = TargetingState.NOTACTING;
            if (actionType == UnitAction.Types.HAUNT || actionType == UnitAction.Types.PICKUP_SKULL)
            {
                if (!IsHauntable() || (IsOccupied && Occupier != targeter) || targeter.GetOwner().TeamColor == OwningTeam)
                    state = TargetingState.NOTVALID;

                if (state != TargetingState.NOTVALID)
                {
                    // look for allies in targeter teammates
                    bool ally = false;
                    for (int i = 0; i < targeter.GetOwner().Teammates.Count; i++)
                    {
                        if (targeter.GetOwner().Teammates[i].TeamColor == OwningTeam)
                        {
                            ally = true;
                            break;
                        }
                    }

                    return !ally;
                }
            }
            else if (actionType == UnitAction.Types.GUST)
            {
                return IsHauntable() && OwningTeam != UnitArchetype.TeamColor.Max && OwningTeam != targeter.GetOwner().TeamColor;
            }

            return false;
        }

        public Vector2 GetPos()
        {
            return GetHauntPosition();
        }

        /// <summary>
        /// PICKUP_SKULL shares the haunt text; any other action gets an empty string.
        /// </summary>
        public string GetHUDText(UnitAction.Types actionType, Unit instigator)
        {
            switch (actionType)
            {
                case UnitAction.Types.PICKUP_SKULL:
                case UnitAction.Types.HAUNT:
                    return AllResources.HUD_TARGET_HAUNT;
                case UnitAction.Types.GUST:
                    return AllResources.HUD_TARGET_GUST;
                case UnitAction.Types.STEAL_RICE:
                    return AllResources.HUD_TARGET_STEALRICE;
            }

            return "";
        }

        public virtual string GetInfoString()
        {
            return "";
        }

        public virtual bool TargetPick(Vector2 worldPos)
        {
            return false;
        }

        /// <summary>
        /// Healing is allowed when the building is owned by the unit's team, by one of its
        /// teammates, or by one of its dynamic allies.
        /// </summary>
        public bool AllowHeal(Unit u)
        {
            if (m_owningTeam == u.GetOwner().TeamColor)
                return true;
            
            for (int i = 0; i < u.GetOwner().Teammates.Count; i++)
            {
                if (m_owningTeam == u.GetOwner().Teammates[i].TeamColor)
                    return true;
            }
            for (int i = 0; i < u.GetOwner().DynamicAllies.Count; ++i)
            {
                if (m_owningTeam == u.GetOwner().DynamicAllies[i].TeamColor)
                    return true;
            }

            return false;
        }

        public virtual void RenderShapeForHint(Camera aCamera, GraphicsDevice aDevice)
        {
            Render(aCamera, aDevice);
        }

        public virtual bool CanObscureUnits()
        {
            return false;
        }

        /// <summary>
        /// Reports false, so no raycast cache refresh is requested.
        /// </summary>
        public bool RaycastCacheNeedsUpdate()
        {
            return false;
        }

        [Browsable(false), ExcludeFromSerialization, XmlIgnore]
        public int NetID { get; set; }

        /// <summary>
        /// True on every machine that is not the host, consistent with NetworkOwner, which reports
        /// the host gamer.
        /// </summary>
        [Browsable(false), ExcludeFromSerialization, XmlIgnore]
        public bool IsRemote
        {
            get
            {
                return !World.Instance.NetGameManager.IsHost;
            }
        }

        [Browsable(false), ExcludeFromSerialization, XmlIgnore]
        public NetworkGamer NetworkOwner
        {
            get
            {
                return World.Instance.NetGameManager.GetHost();
            }
        }
    }
}
