/*
 * Implements a map pickup (a sake item). It stays hidden until the player's selected unit comes
 * within 10 world units, and it can be pushed by Farseer physics. The Item setter copies stats
 * from the static ItemDB table and builds the animation states for that type. Each Update keeps
 * the actor and its physics body in step: a disabled body follows the actor, and an enabled body
 * drives it. Local position changes are sent as move packets in network games, while remote or
 * replayed moves glide toward targets set by HandleNetMove. The static DoStartGame, StaticEndGame
 * and SendItemNetState methods walk every item on the current TerritoryMap, and DoStartGame leaves
 * one visible item per random group.
 */
using System;
using System.Linq;
using AngelXNA.Actors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA.PlacementTool;
using Polenter.Serialization;
using AngelXNA;
using System.ComponentModel;
using AngelXNA.Net;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.UI;
using System.Xml.Serialization;
using AngelXNA.Util;
using TBS.Properties;

namespace TBS
{
    [APTCategory("Units"), APTSizable(false), APTExport]
    public class UnitItem : SpriteActor, ITargetable, INetGameObject, IUsePhysics
    {
        public enum EquipSlot
        {
            Spear = 0,
            Sword,
            Bow,
            DoubleSwords,
            Armor,
            Helmet
        };

        public bool AIDisablePickUp { get; set; }

        /// <summary>
        /// Values double as indices into ItemDB. MaxItems equals ItemDB.Length, so assigning it
        /// skips stat lookup and animation setup in the Item setter.
        /// </summary>
        public enum ItemType
        {
            AttackSake = 0,
            RechargeSake,
            MaxItems
        };

        /// <summary>
        /// Stat block taken from ItemDB; any field an entry does not set stays zero.
        /// </summary>
        public struct Properties
        {
            public int Offense;
            public int Defense;
            public int MaxHealth;
            public int RegenHealth;
        }

        /// <summary>
        /// Selecting the item grows it to 1.75 times DefaultSize over 0.1 seconds, and deselecting
        /// shrinks it back over the same time.
        /// </summary>
        const float SELECT_SIZE_TIME = 0.1f;
        const float SELECT_SIZE_MULT = 1.75f;

        /// <summary>
        /// Compared against a squared distance, so the discovery range is 10 world units.
        /// </summary>
        public static readonly float ITEM_DISCOVER_RADIUS_SQR = 100.0f;

        [ExcludeFromSerialization]
        [XmlIgnore]
        [Browsable(false)]
        public int NetID { get { return m_netID; } set { m_netID = value; } }

        bool m_bDiscovered;
        /// <summary>
        /// Set by DoStartGame on every member of a random group, so the group is resolved only
        /// once, from its first undiscovered enabled member.
        /// </summary>
        bool m_bRandomized;
        ItemType m_item;
        int m_netID;
        /// <summary>
        /// Set by the Position setter and cleared once Update has sent a move packet in a network
        /// game.
        /// </summary>
        bool m_bNetPosDirty = false;
        /// <summary>
        /// True while UpdateRemoteMovement is gliding the actor toward m_netMovePos; cleared when
        /// the target is reached or by ResetDynamics.
        /// </summary>
        bool m_bNetMoving = false;
        Vector2 m_netMovePos;

        [ExcludeFromSerialization]
        [XmlIgnore]
        [Browsable(false)]
        public bool IsRemote
        {
            get
            {
                // True only while an async game replays its turn log, so discovery and physics
                // pushes come from recorded data rather than local simulation.
                return (TBS.ScreenPlayLevel.IsAsyncGame && TBS.AsyncTurnLog.Instance.IsPlaying);
            }
        }

        [Browsable(false)]
        [ExcludeFromSerialization]
        [XmlIgnore]
        public Microsoft.Xna.Framework.Net.NetworkGamer NetworkOwner
        {
            get
            {
                // The network host is reported as the owner of every item.
                return AngelXNA.Infrastructure.World.Instance.NetGameManager.GetHost();
            }
        }

        // FARSEER physics -------------------------------------------------
        protected FarseerPhysics.Collision.Shapes.Shape s_srcPhysShape = null;
        /// <summary>
        /// Null until CreatePhysics runs and again after DestroyPhysics, so every physics step here
        /// checks it first.
        /// </summary>
        protected FarseerPhysics.Dynamics.Body m_physBody = null;
        /// <summary>
        /// Set when an impulse or force is applied; Update clears it once the body has come to
        /// rest.
        /// </summary>
        bool m_bHasImpulse = false;

        public FarseerPhysics.Dynamics.Body Body { get { return m_physBody; } }

        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Only real changes mark the network and raycast-cache flags. Update copies the
                // body position every frame, and without this check each frame would trigger a
                // move packet.
                if (value != Position)
                {
                    base.Position = value;
                    m_bNetPosDirty = true;
                    m_bPosDirtyForCache = true;
                }
            }
        }
        
        [Category("Item")]
        public ItemType Item
        {
            get
            {
                return m_item;
            }
            set
            {
                m_item = value;
        
                int itemID = (int)value;
                // Range check against the table; MaxItems or any out-of-range cast leaves Stats
                // and the animation states untouched.
                if (itemID >= 0 && itemID < ItemDB.Length)
                {
                    Stats = ItemDB[itemID];
        
                    // In the editor, an item that already has states gets a fresh state machine,
                    // so the previous type's animations are dropped before the new type's states
                    // are added.
                    if (AngelXNA.Infrastructure.World.Instance.IsEditor && AnimSM.GetDefaultState() != null)
                    {
                        this.m_animSM = new AngelXNA.Actors.AnimStateMachine();
                        this.m_animSM.Owner = this;
                        this.m_playCustomState = new AnimState_PlayCustom();
                        this.m_animSM.AddState("PlayCustom", this.m_playCustomState);
                    }
        
                    SetupStateMachine(value);
                }
            }
        }

        public bool IsDiscovered
        {
            get
            {
                return m_bDiscovered;
            }
            set
            {
                m_bDiscovered = value;
                // Only the default state changes here; Discover plays the reveal animation.
                // Setting false does not restore the undiscovered default.
                if (m_bDiscovered)
                    AnimSM.SetDefaultState("idle_discovered");
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        [ExcludeFromSerialization]
        public Properties Stats { get; set; }

        [Category("Item")]
        public int RandomGroupID { get; set; }

        /// <summary>
        /// In the game the item registers with physics. In the editor it builds AttackSake states
        /// at once so it has something to show before a type is chosen.
        /// </summary>
        public UnitItem()
            : base(new AngelXNA.Actors.AnimStateMachine())
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\PROPS\\SAKE.ase", true);
            if (!AngelXNA.Infrastructure.World.Instance.IsEditor)
                AngelXNA.Physics.RegisterPhysicsObject(this);
            else
                SetupStateMachine(ItemType.AttackSake);
        }

        /// <summary>
        /// Adds an undiscovered idle state as default, then per type an idle_discovered state, a
        /// one-shot discovered animation that falls back to idle_discovered, and a drink animation.
        /// For MaxItems only the undiscovered state exists. The editor shows the discovered look so
        /// designers can tell the types apart.
        /// </summary>
        public void SetupStateMachine(ItemType item)
        {
            // begins undiscovered
            AngelXNA.Actors.AnimState undiscState = new AngelXNA.Actors.AnimState_Idle("ITEM_idle_undiscovered");
            AnimSM.AddDefaultState("idle_undiscovered", undiscState);

            if (item == ItemType.AttackSake)
            {
                AngelXNA.Actors.AnimState idle = new AngelXNA.Actors.AnimState_Idle("ATTACK_idle_discovered");
                AnimSM.AddState("idle_discovered", idle);
                AngelXNA.Actors.AnimState custom = new AngelXNA.Actors.AnimState_PlayCustom("ATTACK_discovered");
                custom.NextStateName = "idle_discovered";
                AnimSM.AddState("discovered", custom);

                custom = new AngelXNA.Actors.AnimState_PlayCustom("ATTACK_drink");
                AnimSM.AddState("drink", custom);
            }
            else if (item == ItemType.RechargeSake)
            {
                AngelXNA.Actors.AnimState idle = new AngelXNA.Actors.AnimState_Idle("RECHARGE_idle_discovered");
                AnimSM.AddState("idle_discovered", idle);
                AngelXNA.Actors.AnimState custom = new AngelXNA.Actors.AnimState_PlayCustom("RECHARGE_discovered");
                custom.NextStateName = "idle_discovered";
                AnimSM.AddState("discovered", custom);

                custom = new AngelXNA.Actors.AnimState_PlayCustom("RECHARGE_drink");
                AnimSM.AddState("drink", custom);
            }

            if (AngelXNA.Infrastructure.World.Instance.IsEditor)
                AnimSM.SetDefaultState("idle_discovered");

            // The state machine is attached to the sprite before it enters the default state.
            m_animSM.Sprite = SpriteObject;
            AnimSM.GoToState(AnimSM.GetDefaultState().Name);
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
            }
        }

        /// <summary>
        /// The ellipse shape is built once per item and reused if physics is created again. It is
        /// 35 percent of a unit's collision ellipse, with 8 vertices and density 1.
        /// </summary>
        public void CreatePhysics()
        {
            if (s_srcPhysShape == null)
            {
                FarseerPhysics.Common.Vertices verts = FarseerPhysics.Common.PolygonTools.CreateEllipse(0.35f * Unit.COLLISION_ELLIPSE_SIZE.X, 0.35f * Unit.COLLISION_ELLIPSE_SIZE.Y, 8);
                s_srcPhysShape = new FarseerPhysics.Collision.Shapes.PolygonShape(verts, 1.0f);
            }
            // The body starts disabled, with no gravity or rotation, and damping of 5 so pushes
            // fade out. UserData points back to the item so collision code can recover it.
            m_physBody = FarseerPhysics.Factories.BodyFactory.CreateBody(AngelXNA.Physics.World, null);
            FarseerPhysics.Dynamics.Fixture shape = m_physBody.CreateFixture(s_srcPhysShape);
            m_physBody = shape.Body;
            m_physBody.Position = Position;
            m_physBody.IgnoreGravity = true;
            m_physBody.LinearDamping = 5.0f;
            m_physBody.UserData = this;
            m_physBody.FixedRotation = true;
            m_physBody.Enabled = false;
            m_physBody.Position = Position;
            shape.UserData = this;
            shape.Friction = 0;
        }

        /// <summary>
        /// Does nothing when there is no body, so repeated calls are harmless.
        /// </summary>
        public void DestroyPhysics()
        {
            if (m_physBody != null)
            {
                AngelXNA.Physics.World.RemoveBody(m_physBody);
                m_physBody = null;
            }
        }

        /// <summary>
        /// Order per frame: skip during loading, then base update, move the cached box, settle
        /// finished pushes, check discovery, sync over the network, and finally sync the actor with
        /// the body.
        /// </summary>
        public override void Update(GameTime aTime)
        {
            if (AngelXNA.UI.LoadingDisplay.Instance.IsActive)
                return;

            base.Update(aTime);

            // m_bbMin and m_bbMax are offsets from UpdateCachedBB; adding Position keeps the
            // cached box on the item as it moves.
            m_bb.Min.X = Position.X + m_bbMin.X;
            m_bb.Min.Y = Position.Y + m_bbMin.Y;
            m_bb.Max.X = Position.X + m_bbMax.X;
            m_bb.Max.Y = Position.Y + m_bbMax.Y;

            if(m_physBody != null && m_bHasImpulse)
            {
                Vector2 vel = m_physBody.LinearVelocity;
                // A push ends when speed drops to 0.01 or below, or when the body has been made
                // static or disabled. Velocity is then zeroed so no drift remains.
                if (vel.Length() <= 0.01f || m_physBody.BodyType != FarseerPhysics.Dynamics.BodyType.Dynamic || !m_physBody.Enabled)
                {
                    m_physBody.LinearVelocity = Vector2.Zero;
                    m_bHasImpulse = false;
                }
            }

            if (!IsDiscovered)
            {
                Unit playerUnit = TBS.ScreenPlayLevel.GetPlayerSelectedUnit();
                if (playerUnit != null)
                {
                    // Example: a unit offset by (6, 8) gives 36 + 64 = 100, which passes the <=
                    // check. Replays skip this because the recorded state packet reveals the item
                    // instead.
                    if (((playerUnit.Position - Position).LengthSquared() <= ITEM_DISCOVER_RADIUS_SQR) && !IsRemote)
                    {
                        Discover();
                        // Network games broadcast the new state. Async games record it so the
                        // replay reproduces the discovery.
                        if (AngelXNA.Infrastructure.World.Instance.IsNetGame)
                        {
                            AngelXNA.Infrastructure.World.Instance.NetGameManager.SendMachines(NetPkt_ItemState.CreatePacket(this));
                        }
                        else if(TBS.ScreenPlayLevel.IsAsyncGame)
                        {
                            AsyncTurnLog.Instance.RecordPacket(NetPkt_ItemState.CreatePacket(this));
                        }
                    }
                }
            }

            if (AngelXNA.Infrastructure.World.Instance.IsNetGame)
            {
                // In a network game a remote item glides toward received positions, while a local
                // one sends a move packet only after its position has changed.
                if (IsRemote)
                    UpdateRemoteMovement((float)aTime.ElapsedGameTime.TotalSeconds);
                else if (m_bNetPosDirty == true)
                {
                    AngelXNA.Infrastructure.World.Instance.NetGameManager.SendMachines(NetPkt_UnitMove.Create(this));
                    m_bNetPosDirty = false;
                }
            }
            else if (TBS.ScreenPlayLevel.IsAsyncGame)
            {
                // During async replay the item glides toward the positions handed to
                // HandleNetMove.
                if (AsyncTurnLog.Instance.IsPlaying)
                {
                    UpdateRemoteMovement((float)aTime.ElapsedGameTime.TotalSeconds);
                }
            }

            // read data
            if(m_physBody != null)
            {
                // A disabled body is moved to the actor, for example after a direct placement. An
                // enabled body is the authority and drives the actor's position.
                if (m_physBody.Enabled == false)
                {
                    // user may have moved the position of the item directly
                    if (m_physBody.Position != Position)
                        m_physBody.Position = Position;
                }
                else
                    Position = m_physBody.Position;
            }
        }

        /// <summary>
        /// Moves toward m_netMovePos at 50 units per second without overshooting. Example: with dt
        /// 0.1 the step is 5; a target 3 away is reached in one frame, and the next frame sees
        /// distance 0 and clears m_bNetMoving. The body is moved with the actor.
        /// </summary>
        private void UpdateRemoteMovement(float dt)
        {
            if (m_bNetMoving == true)
            {
                Vector2 d = m_netMovePos - Position;
                float netMoveDist = d.Length();

                const float MOVE_SPD = 50.0f;
                float moveDist = MOVE_SPD * dt;
                if (netMoveDist > 0)
                {
                    if (netMoveDist < moveDist)
                        moveDist = netMoveDist;
                    Position = Position + d * (moveDist / netMoveDist);
                    if (m_physBody != null)
                        m_physBody.Position = Position;
                }
                else
                {
                    m_bNetMoving = false;
                }
            }
        }

        /// <summary>
        /// Stops all motion and leaves the body static and disabled. Any glide in progress snaps
        /// straight to its target.
        /// </summary>
        public void ResetDynamics()
        {
            m_bHasImpulse = false;
            if (m_physBody != null)
            {
                m_physBody.LinearVelocity = Vector2.Zero;
                m_physBody.ResetDynamics();
                m_physBody.BodyType = FarseerPhysics.Dynamics.BodyType.Static;
                m_physBody.Enabled = false;
            }
            if (m_bNetMoving)
            {
                m_bNetMoving = false;
                Position = m_netMovePos;
                if (m_physBody != null)
                    m_physBody.Position = Position;
            }
        }

        /// <summary>
        /// Size captured by Spawn or DoStartGame; DefaultSize returns it as the base for selection
        /// scaling.
        /// </summary>
        protected Vector2 m_origSize;


        // Go undiscovered to discovered state
        public void Discover()
        {
            // Effects run only on the false-to-true transition: the reveal animation, a cached box
            // refresh, and a sound unless a map is loading. Further calls change nothing.
            bool oldValue = m_bDiscovered;
            IsDiscovered = true;
            if(oldValue == false && m_bDiscovered == true)
            {
                AnimSM.GoToState("discovered");
                UpdateCachedBB();

                if (TBS.ScreenPlayLevel.IsLoadingMap == false)
                {
                    AngelXNA.Infrastructure.World.Instance.SoundManager.PlayInGameSound("ItemDiscovered", this);
                }
            }
        }

        /// <summary>
        /// Forces the item discovered, enabled and visible. Going to the default state afterward
        /// shows the idle discovered look in place of the reveal animation that Discover started.
        /// </summary>
        public void Spawn()
        {
            m_origSize = Size;
            Discover();
            Enabled = true;
            this.Visible = true;
            AnimSM.GoToState(AnimSM.GetDefaultState().Name);
            UpdateCachedBB();
        }

        /// <summary>
        /// The first pass records each item's size and enables every item unless a saved game is
        /// loading. The second pass shows discovered items and resolves each random group.
        /// </summary>
        public static void DoStartGame()
        {
            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
                return;

            for (int i = 0; i < map.AllItems.Count; i++)
            {
                UnitItem uitem = map.AllItems[i];
                uitem.m_origSize = uitem.Size;
                if (TBS.ScreenPlayLevel.IsSaveGame == false)
                    uitem.Enabled = true;
            }
                // pick an item to unhide
                for (int i = 0; i < map.AllItems.Count; i++)
                {
                    UnitItem uitem = map.AllItems[i];

                    if(uitem != null)
                    {
                        if (uitem.IsDiscovered)
                        {
                            uitem.Enabled = true;
                            uitem.Visible = true;
                            uitem.AnimSM.GoToState(uitem.AnimSM.GetDefaultState().Name);
                            uitem.UpdateCachedBB();
                        }
                        else if (uitem != null && uitem.Enabled == true && uitem.RandomGroupID > 0 && uitem.m_bRandomized == false)
                        {

                            // Counts members of this group from this item to the end of the list,
                            // matching on group ID alone.
                            int setSize = 1;
                            int groupid = uitem.RandomGroupID;

                            // first go through items in this random group and get how many there are
                            for (int j = i + 1; j < map.AllItems.Count; ++j)
                            {
                                if (groupid == map.AllItems[j].RandomGroupID)
                                {
                                    setSize++;
                                }
                            }

                            // val chooses which member, counted in list order from index i, stays.
                            // Example: with three members and val 1, the second stays and the
                            // first and third are hidden and disabled.
                            int val = AngelXNA.Util.MathUtil.RandomInt(0, setSize);
                            setSize = 0;
                            // go through the items and make all but one undiscovered
                            for (int j = i; j < map.AllItems.Count; ++j)
                            {
                                if (groupid == map.AllItems[j].RandomGroupID)
                                {
                                    map.AllItems[j].m_bRandomized = true;// so we know its already randomized
                                    if (setSize == val)
                                    {
                                        map.AllItems[j].AnimSM.GoToState(map.AllItems[j].AnimSM.GetDefaultState().Name);
                                        map.AllItems[j].UpdateCachedBB();
                                    }
                                    else
                                    {
                                        map.AllItems[j].Visible = false;
                                        map.AllItems[j].Enabled = false;
                                    }
                                    setSize++;
                                }
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// Detaches every item's sprite from its actor and restores the sprite's original size.
        /// </summary>
        public static void StaticEndGame()
        {
            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
                return;

            for (int i = 0; i < map.AllItems.Count; i++)
            {
                if (map.AllItems[i].SpriteObject != null)
                {
                    map.AllItems[i].SpriteObject.Actor = null;
                    map.AllItems[i].SpriteObject.Size = map.AllItems[i].SpriteObject.OriginalSize;
                }
            }
        }

        /// <summary>
        /// Broadcasts a state packet for every item on the current map; it does nothing outside
        /// network games.
        /// </summary>
        public static void SendItemNetState()
        {
            if (AngelXNA.Infrastructure.World.Instance.IsNetGame == false)
                return;

            TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
            if (map == null)
                return;

            for (int i = 0; i < map.AllItems.Count; i++)
            {
                UnitItem uitem = map.AllItems[i];
                AngelXNA.Infrastructure.World.Instance.NetGameManager.SendMachines(TBS.NetPkt_ItemState.CreatePacket(uitem));
            }
        }

        Vector2 m_bbMin;
        Vector2 m_bbMax;

        /// <summary>
        /// Switches the actor to its cached bounding box. The sprite's box is padded by 0.3 on both
        /// sides in X, 0.2 below Min and 0.8 above Max in Y. If there is no sprite or box, the
        /// previous offsets are kept.
        /// </summary>
        private void UpdateCachedBB()
        {
            m_bUsesCachedBoundingBox = true;

            if (this.m_sprite != null)
            {
                AngelXNA.Infrastructure.BoundingBox2D? bb = m_sprite.GetBB();
                if (bb != null)
                {
                    AngelXNA.Infrastructure.BoundingBox2D bb2d = (AngelXNA.Infrastructure.BoundingBox2D)bb;
                    m_bbMin = ((Vector2)bb2d.Min) - new Vector2(0.3f, 0.2f);
                    m_bbMax = ((Vector2)bb2d.Max) + new Vector2(0.3f, 0.8f);
                }
            }
        }

        /// <summary>
        /// Localized name; MaxItems gets an empty string.
        /// </summary>
        public String GetDisplayName()
        {
            switch (m_item)
            {
                case ItemType.AttackSake:
                    return TBS.Properties.AllResources.ITEM_ATTACKSAKE;
                case ItemType.RechargeSake:
                    return TBS.Properties.AllResources.ITEM_RECHARGESAKE;
            }
            return "";
        }

        #region TARGETING
        protected TargetingState m_targetingState;

        [Browsable(false)]
        [ExcludeFromSerialization]
        [XmlIgnore]
        public Vector2 DefaultSize { get { return m_origSize; } }
        public TargetingState GetTargetingState() { return m_targetingState; }

        [Browsable(false)]
        [ExcludeFromSerialization]
        [XmlIgnore]
        public override float SortOrder
        {
            get
            {
                // Selected items and items playing the reveal animation sort as if 10 units lower
                // in Y.
                if (m_targetingState == TargetingState.SELECTED || AnimSM.IsInState("discovered"))
                    return Position.Y - 10;
                return Position.Y;
            }
        }
        /// <summary>
        /// Only discovered items can be targeted, and only for pickup and gust actions.
        /// </summary>
        public bool IsPossibleTarget(UnitAction.Types actionType, Unit targeter)
        {
            return IsDiscovered && (actionType == UnitAction.Types.PICKUP_ITEM || actionType == UnitAction.Types.PICKUP_SKULL || actionType == UnitAction.Types.GUST);
        }
        /// <summary>
        /// Size animates only when entering or leaving SELECTED, while the tint follows the new
        /// state over 0.3 seconds. Example: NOTSELECTED to SELECTED grows the item to 1.75 times
        /// DefaultSize and fades it to white. States not listed keep their current color.
        /// </summary>
        public void SetTargetingState(TargetingState value, Unit targeter, UnitAction.Types actionType, bool allowOutline)
        {
            if (m_targetingState != value)
            {
                if (value == TargetingState.SELECTED)
                {
                    ChangeSizeTo(this.DefaultSize * SELECT_SIZE_MULT, SELECT_SIZE_TIME, true);
                }
                else if (m_targetingState == TargetingState.SELECTED)
                {
                    ChangeSizeTo(this.DefaultSize, SELECT_SIZE_TIME, true);
                }

                m_targetingState = value;

                if (m_targetingState == TargetingState.SELECTED ||
                     m_targetingState == TargetingState.GLEAM)
                {
                    ChangeColorTo(s_brightnessFull, 0.3f, true);
                }
                else if (m_targetingState == TargetingState.NOTSELECTED ||
                            m_targetingState == TargetingState.NOTACTING)
                {
                    ChangeColorTo(s_brightnessMid, 0.3f, true);
                }
                else if (m_targetingState == TargetingState.NOTVALID)
                {
                    ChangeColorTo(s_brightnessLow, 0.3f, true);
                }
            }
        }
        public Vector2 GetPos()
        {
            return Position;
        }

        /// <summary>
        /// Tint targets for invalid, unselected or non-acting, and selected or gleaming states.
        /// </summary>
        static Color s_brightnessLow = new Color(64, 64, 64);
        static Color s_brightnessMid = new Color(160, 160, 160);
        static Color s_brightnessFull = Color.White;

        /// <summary>
        /// Draws the bare sprite, without the outline or gleam that Render adds.
        /// </summary>
        public virtual void RenderShapeForHint(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            base.Render(aCamera, aDevice);
        }
        /// <summary>
        /// The outline is drawn before the sprite so the sprite sits on top, and the gleam after
        /// it. Both are skipped while PlayerScroll is rendering.
        /// </summary>
        public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            // Don't render the gleam/selection effects accompanying this
            // while the post effects are active.
            if (!PlayerScroll.Instance.IsRendering)
            {
                // Render this unit with a different outline color to
                // help player distinguish it from a different unit.
                if (m_targetingState == TargetingState.NOTSELECTED
                    || m_targetingState == TargetingState.SELECTED)
                {
                    bool selected = (m_targetingState == TargetingState.SELECTED);

                    Unit.RenderOutline(this, selected, aCamera, aDevice);
                }
            }

            base.Render(aCamera, aDevice);

            if (!PlayerScroll.Instance.IsRendering)
            {
                if (GetTargetingState() == TargetingState.GLEAM)
                    UnitGleamUtil.Instance.RenderGleamFor(this, false, aCamera, aDevice);
            }
        }
        public String GetHUDText(UnitAction.Types actionType, Unit instigator)
        {
            if(actionType == UnitAction.Types.PICKUP_ITEM || actionType == UnitAction.Types.PICKUP_SKULL)
                return TBS.Properties.AllResources.HUD_TARGET_PICKUP;
            else if(actionType == UnitAction.Types.GUST)
                return TBS.Properties.AllResources.HUD_TARGET_GUST;
            return "";
        }

        public string GetInfoString()
        {
            return "";
        }
        #endregion

        /// <summary>
        /// Hit test against the actor's bounding box, which is the padded cached box once
        /// UpdateCachedBB has run.
        /// </summary>
        public bool TargetPick(Vector2 worldPos)
        {
            if (BoundingBox.Contains(worldPos))
            {
                return true;
            }

            return false;
        }
        bool m_bPosDirtyForCache = false;
        /// <summary>
        /// Read-and-clear: returns true once after each real position change, then false until the
        /// item moves again.
        /// </summary>
        public bool RaycastCacheNeedsUpdate()
        {
            bool bPos = m_bPosDirtyForCache;
            m_bPosDirtyForCache = false;
            return bPos;
        }

        #region ITEM DATABASE
        /// <summary>
        /// Indexed by ItemType, so entry order must match the enum: AttackSake gives Offense 2 and
        /// RechargeSake gives RegenHealth 1.
        /// </summary>
        public static Properties[] ItemDB =
        {
            // AttackSake
            new Properties()
            {
                Offense = 2,
            },
            // RechargeSake
             new Properties()
             {
                 RegenHealth = 1,
             }
        };
        #endregion

        #region NETGAME
        /// <summary>
        /// The body jumps to the target at once, while the visible actor glides there through
        /// UpdateRemoteMovement.
        /// </summary>
        public void HandleNetMove(Vector2 pos)
        {
            m_bNetMoving = true;
            m_netMovePos = pos;
            if (m_physBody != null)
                m_physBody.Position = pos;
        }
        #endregion

        /// <summary>
        /// Does nothing without a body. During replay the impulse is ignored and the item glides to
        /// its recorded end position. Otherwise the body becomes dynamic and enabled, and the
        /// impulse is scaled by the terrain under the item.
        /// </summary>
        public void AddImpulse(Vector2 impulse)
        {
            if (m_physBody == null)
                return;
            if (TBS.ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.IsPlaying)
            {
                Vector2 endPos = AsyncTurnLog.Instance.GetRecordedActionEndPos(this);
                HandleNetMove(endPos);
            }
            else if (IsRemote == false)
            {
                m_physBody.Enabled = true;
                m_physBody.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;

                Microsoft.Xna.Framework.Color mask;
                // The direct cast throws if the current page is not a TerritoryMap.
                Terrain.Types terrain = ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).TestTerrain(Position, out mask);
                impulse *= Terrain.GetImpulseMultiplier(terrain);

                m_physBody.ApplyLinearImpulse(impulse, m_physBody.Position);
                m_bHasImpulse = true;
            }
        }

        /// <summary>
        /// Same pattern as AddImpulse, but it applies a continuous force scaled by the terrain's
        /// force multiplier.
        /// </summary>
        public void ApplyForce(Vector2 force)
        {
            if (m_physBody == null)
                return;
            if (TBS.ScreenPlayLevel.IsAsyncGame && AsyncTurnLog.Instance.IsPlaying)
            {
                Vector2 endPos = AsyncTurnLog.Instance.GetRecordedActionEndPos(this);
                HandleNetMove(endPos);
            }
            else if (IsRemote == false)
            {
                m_physBody.Enabled = true;
                m_physBody.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;

                Microsoft.Xna.Framework.Color mask;
                Terrain.Types terrain = ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).TestTerrain(Position, out mask);
                force *= Terrain.GetForceMultiplier(terrain);

                m_physBody.ApplyForce(force);
                m_bHasImpulse = true;
            }
        }
    }
}
