/*
 * Holds the state of a game-map unit and the accessors around it: fixed tuning values, per-unit
 * fields for movement, combat, building occupancy, networking and physics, and static radius and
 * outline helpers that every unit shares. Several setters do more than store a value. Position and
 * Visible raise dirty flags only when the value really changes. InsideBuilding swaps the occupier
 * on the old and new building and, in a net game, tells other machines. Reference properties such
 * as Shrine, HauntingBuilding and LastAttackedByUnit keep a name string in step, because only the
 * names are serialized. Console methods flip static flags that change every alive unit at once,
 * such as movement budgets and the monk's primary action list.
 */
using System;
using System.Collections.Generic;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.AI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Messaging;
using AngelXNA.Net;
using AngelXNA.PlacementTool;

using FarseerPhysics;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using VectorType = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Polenter.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;
using World = AngelXNA.Infrastructure.World;


namespace TBS
{
    /// <summary>
    /// Units on the Game Map
    /// </summary>
    [APTExportAttribute]
    [APTCategoryAttribute("Units")]
    [APTSizable(false)]
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        #region RE-USED GLOBALS
        /// <summary>
        /// Health values in whole points; both the starting value of 6 and the injured threshold of
        /// 3 sit well under the cap of 18.
        /// </summary>
        public const int MAX_HEALTH = 18;
        public const int STARTING_HEALTH = 6;
        public const int INJURED_HEALTH = 3;

        /// <summary>
        /// Bonuses and heal amounts in the same whole health points as the limits above; a demon
        /// skull heal of 6 is twice the plain skull heal of 3.
        /// </summary>
        public const int SKULL_ADD_MAX_HEALTH = 2;
        public const int HEAL_INSIDE_BLDG = 2;
        public const int HEAL_SKULL = 3;
        public const int HEAL_DEMON_SKULL = 6;
        public const int HEAL_RESURRECT = 3;

        /// <summary>
        /// Damage amounts from effects, also in whole health points.
        /// </summary>
        public const int DMG_LIGHTNINGSHIELD = 2;
        public const int DMG_BLESS = 2;
        public const int DMG_THORNS = 1;

        /// <summary>
        /// Size of the collision ellipse on each axis, in the same units as Position; it is wider
        /// (4.5) than it is tall (3.75).
        /// </summary>
        public const float COLLISION_ELLIPSE_SIZE_X = 4.5f;
        public const float COLLISION_ELLIPSE_SIZE_Y = 3.75f;

        public const float NAVGRAPH_PATH_ATTACK_TOLERANCE = 1f;

        /// <summary>
        /// A multiplier of 3 makes the cost it scales three times its base value.
        /// </summary>
        public const float NAVGRAPH_RESERVE_COST_MULT = 3f;

        /// <summary>
        /// Duration paired with the colour mode fields m_colorMode and m_lastColorMode further
        /// down.
        /// </summary>
        public const float COLOR_CHANGE_TIME = 0.3f;
        public const float MOVE_RADIUS_INTERP_SPEED = 0.6f; // percent per second

        /// <summary>
        /// Scale factor paired with SELECT_SIZE_TIME; applied to a size of 10 it gives 16.3.
        /// </summary>
        public const float SELECT_SIZE_MULT = 1.63f;
        private const float SELECT_SIZE_TIME = 0.1f;
        #endregion

        /// <summary>
        /// Bit flags for one cached boolean. CACHE_VALID says the cache is filled and
        /// CACHE_RESULT_TRUE holds the answer. A stored value of 0x0003 reads as valid and true,
        /// 0x0001 as valid and false, and any value without bit 0x0001 has to be worked out again.
        /// </summary>
        private const int CACHE_VALID = 0x0001;
        private const int CACHE_RESULT_TRUE = 0x0002; //cached result if valid

        #region VARS

        #region PROPERTIES
        /// <summary>
        /// Read back through GetTerrainType.
        /// </summary>
        protected Terrain.Types m_terType;

        protected UnitArchetype m_archetype;
        protected NavigationGrid m_navGrid;
        /// <summary>
        /// Navigation grid reservation: the bool says whether a reservation is held, and the
        /// position, size, flag and group describe it.
        /// </summary>
        protected bool m_bRsrvdNavGrid;
        protected Vector2 m_rsrvdNavGridPos;
        protected Vector2 m_rsrvdNavSize;
        protected ushort m_rsrvdNavGridFlag;
        protected ushort m_rsrvdNavGridGroup;
        protected TBSSteeringBoid m_boid;
        protected UnitOwner m_owner;

        /// <summary>
        /// Read-only here and kept apart from m_actionCount, so the base count of primary actions
        /// survives any change to the live action count.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public int BasePrimaryActionCount
        {
            get { return m_basePrimaryActionCount; }
        }

        /// <summary>
        /// Console toggle. Each call inverts the static flag, and it leaves the movement budgets of
        /// existing units alone, unlike CollectionMode.
        /// </summary>
        [AngelXNA.Infrastructure.Console.ConsoleMethodAttribute]
        public static void TestMode()
        {
            // s_testMode is static, so one flip affects every unit's InCollectionMode at once.
            s_testMode = !s_testMode;
        }

        /// <summary>
        /// Clears the flag without touching any unit. CollectionMode(false, true) is the variant
        /// that also restores MoveLeft.
        /// </summary>
        public static void CollectionModeReset()
        {
            s_testMode = false;
        }

        /// <summary>
        /// Sets the static flag. When bSetMovement is true and a player sits at map position 0, it
        /// also rewrites MoveLeft for each of that player's alive units: 10000 while the mode is
        /// on, otherwise the archetype's full move range.
        /// </summary>
        public static void CollectionMode(bool value, bool bSetMovement)
        {
            s_testMode = value;

            // If no player is found at map position 0, only the flag changes and no unit is
            // touched.
            UnitOwner player = ScriptCommands.Util.GetPlayerByMapPos(0);

            if (bSetMovement && player != null)
            {


                for (int i = 0; i < player.AliveUnits.Count; i++)
                {
                    if (s_testMode)
                    {
                        // A budget of 10000 lets the unit move far past any normal range while
                        // collection mode is on.
                        player.AliveUnits[i].MoveLeft = 10000;
                        // An order that is already running is stopped and then started again, in
                        // that order, so the restart happens after the larger MoveLeft is in
                        // place.
                        if (player.AliveUnits[i].IsExecutingOrder)
                        {
                            player.AliveUnits[i].OrderExecuteStop();
                            player.AliveUnits[i].OrderExecuteStart();
                        }
                    }
                    else
                    {
                        // Leaving the mode resets MoveLeft to the full archetype range, not to
                        // whatever was left before the mode was entered. A unit that had spent
                        // part of its move gets all of it back.
                        player.AliveUnits[i].MoveLeft = player.AliveUnits[i].GetArchetype().m_moveRange;
                    }
                    // Runs in both branches, so every alive unit of that player is put back to its
                    // default animation state.
                    player.AliveUnits[i].AnimSM.GoToDefaultState();
                }
            }
        }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public bool InCollectionMode
        {
            // True only when the static flag is set and the owner is a UnitOwner_Player; a unit
            // with no owner or any other owner type is never in collection mode.
            get
            {
                return s_testMode && (GetOwner() != null) && (GetOwner() is UnitOwner_Player);
            }
        }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public bool CounterEnabled
        {
            // Passes straight through to m_counterAttackAnimHandler, so the handler must already
            // exist before either property is read or written.
            get { return m_counterAttackAnimHandler.CounterEnabled; }
            set
            {
                m_counterAttackAnimHandler.CounterEnabled = value;
            }
        }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public bool WinceEnabled
        {
            get { return m_counterAttackAnimHandler.WinceEnabled; }
            set
            {
                m_counterAttackAnimHandler.WinceEnabled = value;
            }
        }

        /// <summary>
        /// Sync and Clear below only forward to the counter-attack handler and keep no state in
        /// Unit itself.
        /// </summary>
        public void SyncCounterAttackAnimHandler()
        {
            m_counterAttackAnimHandler.Sync();
        }
        public void ClearCounterAttackAnimHandler()
        {
            m_counterAttackAnimHandler.Clear();
        }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Vector2 StartActionPosition
        {
            // The setter is internal, so only code in the same assembly can record the position
            // where an action started.
            get;
            internal set;
        }

        /// <summary>
        /// Console toggle that rebuilds the primary action list of every alive monk. The new array
        /// holds the archetype's base actions followed by skull actions, three of them while spells
        /// are unlocked, otherwise one per skull counted in m_numSkulls. Example: with 2 base
        /// actions and unlock on, the array has 5 entries and indices 2 to 4 get
        /// GetNewSkullAction(1) to GetNewSkullAction(3). With unlock off and m_numSkulls at 1, it
        /// has 3 entries.
        /// </summary>
        [AngelXNA.Infrastructure.Console.ConsoleMethodAttribute]
        public static void UnlockSpells()
        {
            s_bUnlockSpells = !s_bUnlockSpells;

            // Walks a fixed 8 player slots and skips any empty slot.
            for (int playerNum = 0; playerNum < 8; playerNum++)
            {
                if (UnitOwner.Players[playerNum] != null)
                {
                    for (int unitNum = 0; unitNum < UnitOwner.Players[playerNum].AliveUnits.Count; unitNum++)
                    {
                        Unit unit = UnitOwner.Players[playerNum].AliveUnits[unitNum];

                        // Only units whose archetype is a UnitArchetype_Monk are rebuilt; the
                        // actions of every other unit are left as they were.
                        if (unit.GetArchetype() is UnitArchetype_Monk)
                        {
                            UnitAction[] baseActions = unit.GetArchetype().GetPrimaryActions();
                            int primActionCount = baseActions.Length + (s_bUnlockSpells ? 3 : unit.m_numSkulls);

                            // A fresh array replaces the old one, so any primary action not
                            // rebuilt below is dropped.
                            unit.m_priActions = new UnitAction[primActionCount];

                            for (int actionNum = 0; actionNum < baseActions.Length; actionNum++)
                            {
                                unit.m_priActions[actionNum] = baseActions[actionNum];
                            }
                            // Skull numbers passed to GetNewSkullAction start at 1, not 0.
                            for (int skullNum = 0; skullNum < primActionCount - baseActions.Length; skullNum++)
                            {
                                unit.m_priActions[baseActions.Length + skullNum] =
                                    unit.GetArchetype().GetNewSkullAction(skullNum + 1);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always answers false, so any caller that checks it never sees the raycast cache as
        /// needing an update.
        /// </summary>
        public bool RaycastCacheNeedsUpdate()
        {
            return false;
        }

        protected bool m_bTargetableAndMissable;

        protected float m_targetedStartTime;

        protected bool m_bDisableTargetOutlineTooManyUnits;

        /// <summary>
        /// Static, so one curve is shared by every unit.
        /// </summary>
        protected static Curve s_missCurve;

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public bool CanCancelOrderLogical
        {
            get
            {
                return m_bCanCancelOrder;
            }
            set
            {
                m_bCanCancelOrder = value;
            }
        }

        /// <summary>
        /// Read-only here; m_bHasMovedIntentionally is written elsewhere.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public bool HasMovedIntentionally
        {
            get
            {
                return m_bHasMovedIntentionally;
            }
        }

        public bool IsGeneralAndTalksAfterDeath { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public bool ScriptNonOrderable
        {
            get
            {
                return m_bScriptNonOrderable;
            }
            set
            {
                m_bScriptNonOrderable = value;
            }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public bool ScriptCutsceneNoWeapon
        {
            get
            {
                return m_bScriptCutsceneNoWeapon;
            }
            set
            {
                m_bScriptCutsceneNoWeapon = value;
            }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public bool SpiritWallPosDirty
        {
            get { return m_bSpiritWallPosDirty; }
            set { m_bSpiritWallPosDirty = value; }
        }

        protected bool m_bScriptNonOrderable;
        protected bool m_bScriptCutsceneNoWeapon;
        protected bool m_bGeneralAndOneSword;

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public bool IsGeneralAndOneSword
        {
            get { return m_bGeneralAndOneSword; }
            set { m_bGeneralAndOneSword = value; }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public TargetingState TargetingState
        {
            get
            {
                return m_targetingState;
            }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public Actor KilledByActor
        {
            get { return m_killedByActor; }
        }

        /// <summary>
        /// Serialized name that goes with KilledByActor. KilledByActor has no setter, so this name
        /// is not kept in step by any property here.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        public string KilledByActorName { get; set; }


        /// <summary>
        /// The reference is left out of serialization but the name is not. The setter writes the
        /// name whenever the reference changes and sets it to null when the reference is cleared.
        /// Writing LastAttackedByUnitName directly does not change the reference.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Unit LastAttackedByUnit
        {
            get { return m_lastAttackedByUnit; }
            set
            {
                m_lastAttackedByUnit = value;
                this.LastAttackedByUnitName = (m_lastAttackedByUnit != null) ? m_lastAttackedByUnit.Name : null;
            }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        public string LastAttackedByUnitName { get; set; }

        /// <summary>
        /// Returns the live list itself, so callers that add to it or remove from it change this
        /// unit's effects. SavedEffectTypes is the separate, serializable list of effect types.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public List<UnitFX> Effects
        {
            get
            {
                return m_effects;
            }
        }

        public List<UnitFX.FXType> SavedEffectTypes
        {
            get { return m_savedEffectTypes; }
            set { m_savedEffectTypes = value; }
        }

        #endregion

        public Terrain.Types GetTerrainType()
        {
            return m_terType;
        }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        public Actor ShadowActor
        {
            get
            {
                return m_shadow;
            }
        }

        /// <summary>
        /// May be null. CollisionPosition and LinearVelocity check for that and fall back.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Body Body
        {
            get { return m_physBody; }
        }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Body AvoidSensorBody
        {
            get { return m_avoidSensorBody; }
        }

        /// <summary>
        /// Fields used while this unit avoids or bumps into another unit.
        /// </summary>
        protected Unit m_avoidUnit;
        protected Vector2 m_avoideeStartPos;
        protected bool m_bMoveIntoBldgCollision;

        protected float m_cancelMoveLeft;

        /// <summary>
        /// Live skull objects are kept out of serialization; ConsumedSkullSaveNames holds the names
        /// that are saved in their place.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public List<Skull> ConsumedSkulls
        {
            get { return m_consumedSkulls; }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public bool IsSkullTargeted { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        public bool IsOniWaitingForTurn { get; set; }

        /// <summary>
        /// If this Unit is owned by the Player, but is neither a demon nor dead, and is spawned into multiplayer where the player doesn't
        /// have a commander, it will become controlled by neither player when it is moved onto the map.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public bool ScriptUnowned { get; set; }

        /// <summary>
        /// Read by SortOrder; any value above 0 moves the unit earlier in the sort.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        public int DiedOnBldgOffset { get; set; }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public bool IsInWall { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        public bool IsFrozen { get; set; }

        /// <summary>
        /// Converts the avoid sensor's position back into actor space by subtracting
        /// CollisionOffset. Example: a sensor at (10, 20) with an offset of (0, 3) gives (10, 17).
        /// Because CollisionOffset is zero for a dead unit, the sensor position is returned
        /// unchanged then. With no sensor body, Position is returned.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public Vector2 AvoidStartPos
        {
            get
            {
                if (m_avoidSensorBody != null)
                    return m_avoidSensorBody.Position - CollisionOffset;
                else
                    return Position;
            }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        public List<string> ConsumedSkullSaveNames
        {
            get { return m_consumedSkullSaveNames; }
            set { m_consumedSkullSaveNames = value; }
        }

        /// <summary>
        /// For use during save: the names of all the demon units this monk has summoned.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        public List<string> SpawnedOniNames
        {
            get { return m_spawnedOniNames; }
            set { m_spawnedOniNames = value; }
        }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public List<Unit> SpawnedOniList
        {
            get { return m_spawnedOniList; }
        }

        /// <summary>
        /// The Shrine setter keeps m_shrineName in step with m_shrine.
        /// </summary>
        protected Building m_shrine;
        private string m_shrineName;

        /// <summary>
        /// A null value clears the saved name to null as well.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Building Shrine
        {
            get { return m_shrine; }
            set
            {
                m_shrine = value;
                if (m_shrine != null)
                    m_shrineName = m_shrine.Name;
                else
                    m_shrineName = null;
            }
        }

        /// <summary>
        /// Writes only the name, as used when loading; the m_shrine reference is not looked up or
        /// changed here.
        /// </summary>
        public string ShrineName
        {
            get { return m_shrineName; }
            set { m_shrineName = value; }
        }

        /// <summary>
        /// Does nothing when the same building is assigned again. Otherwise it works in this order:
        /// it marks a building change if an order is running, tells the old building it has no
        /// occupier (sending a leave packet first in a net game), stores the new value, and then
        /// occupies the new building and sends an occupy packet. Remote units never send these
        /// packets, so only the local copy of a unit reports changes.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Building InsideBuilding
        {
            get { return m_insideBldg; }
            set
            {
                if (m_insideBldg != value)
                {
                    if (IsExecutingOrder)
                    {
                        // m_bBldgChanged is only set here and only while an order runs; a building
                        // change outside an order leaves it untouched.
                        m_bBldgChanged = true;
                    }

                    if (m_insideBldg != null)
                    {
                        if (!IsRemote && World.Instance.IsNetGame)
                        {
                            World.Instance.NetGameManager.SendMachines(
                                NetPkt_BuildingOccupied.CreatePacket(this, m_insideBldg, false));
                        }

                        // The old building is released before m_insideBldg is overwritten, so both
                        // buildings never list this unit as occupier at the same time.
                        m_insideBldg.SetOccupier(null);
                    }

                    m_insideBldg = value;
                    if (m_insideBldg != null)
                    {
                        m_insideBldg.SetOccupier(this);
                        // m_touchingBldg is only updated on entry. Setting InsideBuilding to null
                        // leaves it pointing at the building just left.
                        m_touchingBldg = m_insideBldg;

                        if (!IsRemote && World.Instance.IsNetGame)
                        {
                            World.Instance.NetGameManager.SendMachines(
                                NetPkt_BuildingOccupied.CreatePacket(this, m_insideBldg, true));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// A null value stores "" as the name, where Shrine stores null. A non-null building is
        /// also assigned to InsideBuilding, which triggers the occupancy handling above. Setting
        /// null does not take the unit out of the building it is inside.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public Building HauntingBuilding
        {
            get { return m_hauntingBldg; }
            set
            {
                m_hauntingBldg = value;
                m_hauntingBldgName = (m_hauntingBldg != null) ? m_hauntingBldg.Name : "";

                if (value != null)
                {
                    InsideBuilding = m_hauntingBldg;
                }
            }
        }

        /// <summary>
        /// Serialized name only; writing it does not resolve or change m_hauntingBldg.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        public string HauntingBuildingSaveName
        {
            get { return m_hauntingBldgName; }
            set { m_hauntingBldgName = value; }
        }

        /// <summary>
        /// AI bookkeeping lists and counters, all kept out of serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public List<AIObjective> AIObjectives
        {
            get { return m_objectives; }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public int AIAvailObjectiveCount { get; set; }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public int AITargetPathFailCount { get; set; }

        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public List<AITargetData> AITargets
        {
            get { return m_AITargetDists; }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public bool AIAllowMovement
        {
            get { return m_bAllowAIObjMove; }
            set { m_bAllowAIObjMove = value; }
        }

        /// <summary>
        /// Plain accessor over m_moveLeft; CollectionMode and UnlockSpells-era code rewrite it
        /// directly with no range check.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        public float MoveLeft
        {
            get { return m_moveLeft; }
            set { m_moveLeft = value; }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        public Vector2 StartMovePosition
        {
            get { return m_startMovePos; }
            set { m_startMovePos = value; }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public Vector2 CancelMovePosition
        {
            get { return m_cancelMovePos; }
            set { m_cancelMovePos = value; }
        }

        bool m_bHasMovedIntentionally;
        bool m_bCanCancelOrder;
        bool m_bSpiritWallPosDirty;

        /// <summary>
        /// Always stores the value. In the editor it also sets the sign of Size.X: LEFT forces a
        /// positive width and RIGHT a negative one, so a Size of (-2, 3) set to LEFT becomes (2,
        /// 3). Any other direction leaves Size unchanged. Outside the editor only the stored value
        /// changes.
        /// </summary>
        public MoveToPoint.FacingDir AuthoredFacingDir
        {
            get
            {
                return m_authoredFacingDir;
            }
            set
            {
                m_authoredFacingDir = value;
                if (World.Instance.IsEditor)
                {
                    if (m_authoredFacingDir == MoveToPoint.FacingDir.LEFT)
                    {
                        Size = new Vector2((float)Math.Abs(Size.X), Size.Y);
                    }
                    else if (m_authoredFacingDir == MoveToPoint.FacingDir.RIGHT)
                    {
                        Size = new Vector2(-(float)Math.Abs(Size.X), Size.Y);
                    }
                }
            }
        }
        protected MoveToPoint.FacingDir m_authoredFacingDir;
        protected bool m_bWantsToMoveCached;

        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public RadiusActor MoveRadiusPreviewActor
        {
            // Returns the static preview actor, so every unit hands back the same object.
            get
            {
                return s_moveRadiusPreviewActor;
            }
        }

        public List<UnitItem.ItemType> Items
        {
            get { return m_items; }
            set { m_items = value; }
        }

        /// <summary>
        /// Acts only when the value really changes. It raises the spirit wall, attack and network
        /// dirty flags before storing the new position, so assigning the current position again
        /// raises none of them.
        /// </summary>
        public override Vector2 Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                if (base.Position != value)
                {
                    m_bSpiritWallPosDirty = true;
                    m_bPosDirtyForAttack = true;
                    m_bNetPosDirty = true;

                    base.Position = value;

                    // Runs after base.Position is written, so the obscuring box is computed from
                    // the new position.
                    UpdateObscuringBB();
                }
            }
        }

        /// <summary>
        /// The spirit wall flag is raised only on a real change of visibility, as with Position.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                if (base.Visible != value)
                {
                    base.Visible = value;
                    m_bSpiritWallPosDirty = true;
                }
            }
        }

        /// <summary>
        /// Zero for a dead unit, otherwise DEFAULT_COLLISION_OFFSET. AvoidStartPos depends on this
        /// to map sensor positions back.
        /// </summary>
        [System.ComponentModel.BrowsableAttribute(false)]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Vector2 CollisionOffset
        {
            get
            {
                if (IsDead())
                    return Vector2.Zero;
                return DEFAULT_COLLISION_OFFSET;
            }
        }

        /// <summary>
        /// With a physics body this is the body's position; without one it falls back to
        /// base.Position with no offset added.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Vector2 CollisionPosition
        {
            get
            {
                if (m_physBody != null)
                    return m_physBody.Position;
                return base.Position;
            }
        }

        /// <summary>
        /// Zero whenever there is no physics body.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        public Vector2 LinearVelocity
        {
            get
            {
                if (m_physBody != null)
                    return m_physBody.LinearVelocity;
                return Vector2.Zero;
            }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        public bool SelectDisabled
        {
            get { return m_bSelectDisabled; }
            set { m_bSelectDisabled = value; }
        }

        /// <summary>
        /// The cases are checked in order of precedence. A skull-targeted unit sorts at Y minus 10.
        /// A positive DiedOnBldgOffset sorts at Y minus offset times 0.05, so an offset of 4 gives
        /// Y minus 0.2. Otherwise the unit sorts at Y plus the default collision offset's Y.
        /// </summary>
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public override float SortOrder
        {

            get
            {
                if (IsSkullTargeted)
                {
                    return Position.Y - 10;
                }

                if (DiedOnBldgOffset > 0) return Position.Y - (float)DiedOnBldgOffset * 0.05f;

                return Position.Y + DEFAULT_COLLISION_OFFSET.Y;
            }
        }

        #endregion

        #region CACHE GLOBALS

        #endregion  // CACHE GLOBALS

        #region RADIUS GLOBALS
        /// <summary>
        /// Static radius actors and proxies: one set is shared by all units, not one per unit.
        /// </summary>
        protected static RadiusActor s_circleActionRadiusActor;
        protected static RadiusActor s_donutActionRadiusActor;
        protected static RadiusActor s_missableActionRadiusActor;
        protected static RadiusActor s_actionRadiusActor;
        protected static RadiusProxy s_actionRadiusProxy;

        protected static RadiusActor s_moveRadiusActor;
        protected static RadiusProxy s_moveRadiusProxy;

        protected static RadiusActor s_moveRadiusPreviewActor;
        protected static RadiusProxy s_moveRadiusPreviewProxy;

        protected static RadiusActor s_moveRadiusLeftActor;
        protected static RadiusProxy s_moveRadiusLeftProxy;

        protected static ScriptCommands.SpeechBubbleActor s_errorMsgBubble;

        /// <summary>
        /// Static delay shared by all units, starting at zero.
        /// </summary>
        protected static float s_actionRadiusColorRemainingDelay = 0f;

        /// <summary>
        /// Public static flags that any code can set; they apply to every unit at once.
        /// </summary>
        public static bool s_bMoveRadiusPause;

        public static bool s_bTargetZoom;

        #endregion  // RADIUS GLOBALS

        #region STENCIL OUTLINE GLOBALS
        /// <summary>
        /// Static outline state, shared across all units.
        /// </summary>
        private static bool s_bLoadedGeneralASE = false;

        private static OutlineStencilUtil s_outlineProxy1;
        private static OutlineStencilUtil s_outlineProxy2;
        #endregion  // STENCIL OUTLINE GLOBALS

        #region FLAG GLOBALS
        protected UnitFlag m_flag;
        /// <summary>
        /// Backs CounterEnabled, WinceEnabled, SyncCounterAttackAnimHandler and
        /// ClearCounterAttackAnimHandler.
        /// </summary>
        protected CounterAttackAnimHandler m_counterAttackAnimHandler;
        #endregion  // FLAG GLOBALS

        #region MOVE GLOBALS
        protected Vector2 m_lastMoveDir;
        /// <summary>
        /// Used to move a unit a certain distance beyond where it hits/bumps into another Actor.
        /// </summary>
        protected Vector2 m_bumpStartPos;
        protected Vector2 m_bumperStartPos;

        /// <summary>
        /// Effectively the last attack position and/or move end position. Used for drawing paths.
        /// </summary>
        protected Vector2 m_startMovePos; //last start position on map before attacking, unless move order is cancelled (in which case, this changes to cancel pos)

        /// <summary>
        /// Returning from move mode - return this position instead of start pos for some calcs.
        /// </summary>
        protected Vector2 m_cancelMovePos;

        protected float m_moveThruBldgPushTime;

        protected Body m_avoidSensorBody;
        protected bool m_bAvoidContact;
        protected Vector2 m_lastValidEnvironmentPosition;
        protected bool m_bInBlockingCollision;
        #endregion

        #region MODE VARS
        /// <summary>
        /// Mode and targeting state; s_bWasChangingTargets is static and shared.
        /// </summary>
        protected Modes m_mode;

        private static bool s_bWasChangingTargets = false;

        protected ITargetable m_target;

        protected float m_targetPrevCamZoom;

        protected Vector2 m_targetPrevCamOffset;

        private bool m_bSelected;
        protected TargetingState m_targetingState;
        protected bool m_bSelectDisabled;
        #endregion  // MODE VARS

        #region UNIT ACTIONS / COMBAT VARS
        /// <summary>
        /// Action arrays by tier. UnlockSpells replaces m_priActions wholesale for monks.
        /// </summary>
        UnitAction.Types m_actionType;
        UnitAction[] m_priActions;      //primary actions
        UnitAction[] m_secActions;      //in this game, spell actions
        UnitAction[] m_terActions;      //tertiary actions
        UnitAction[] m_cancelActions;   //cancel action

        /// <summary>
        /// m_basePrimaryActionCount is exposed read-only through BasePrimaryActionCount.
        /// </summary>
        int m_actionCount;
        int m_basePrimaryActionCount;

        /// <summary>
        /// m_moveLeft backs MoveLeft. When spells are not unlocked, m_numSkulls sets how many skull
        /// actions UnlockSpells appends.
        /// </summary>
        float m_moveLeft;
        int m_healthLeft;
        int m_healthAddMax;
        int m_numSkulls;
        #endregion

        #region MISC. VARIABLES
        float m_drawMsgTimer;
        bool m_bSkullConsumed;
        bool m_bDead;
        Actor m_killedByActor;
        Unit m_lastAttackedByUnit;

        ScriptCommands.SpeechBubbleActor m_APLeftBubble;
        ScriptCommands.SpeechBubbleActor m_missPctBubble;
        /// <summary>
        /// Declared without static, so despite its prefix each unit holds its own curve.
        /// </summary>
        Curve s_missAppearCurve;
        static ScriptCommands.SpeechBubbleActor s_spellUnlockBubble;

        [System.Xml.Serialization.XmlIgnoreAttribute]
        [System.ComponentModel.BrowsableAttribute(false)]
        [Polenter.Serialization.ExcludeFromSerializationAttribute]
        public bool DisableMovementAnims { get; set; }

        bool m_bHasImpulse;

        /// <summary>
        /// Remote controlled unit is currently handling a move that's fallen off a cliff.
        /// </summary>
        bool m_bFellToDeath;
        Vector2 m_fallReturnPos;
        bool m_hasThornDamageApplied;

        /// <summary>
        /// Whether or not a demon general has been captured by a player and can be controlled by that player.
        /// </summary>
        bool m_bDemonOverride;
        #endregion  // MISC. VARIABLES

        #region PLACEMENT TOOL VARIABLES
        /// <summary>
        /// m_hauntingBldgName starts as null, but the HauntingBuilding setter stores "" for a null
        /// building, so both values can mean no building.
        /// </summary>
        private Building m_hauntingBldg = null;
        private string m_hauntingBldgName = null;

        private Building m_insideBldg = null;

        private Building m_touchingBldg = null;
        #endregion

        #region RENDER VARIABLES
        private List<UnitParticleFX> m_particles;

        Vector2 m_bbMin;
        Vector2 m_bbMax;
        #endregion

        #region NETWORK VARIABLES
        /// <summary>
        /// Network state; m_bNetPosDirty is raised by the Position setter whenever the position
        /// changes.
        /// </summary>
        int m_netID;

        Vector2 m_netMovePos;

        float m_netKnockbackSpeed;

        bool m_bIsPhysMoving;

        bool m_bNetMoving;

        bool m_bBlockRemoteMove;

        bool m_bNetPosDirty;

        bool m_bNetActive;
        #endregion

        #region COLOR MODE
        private ColorMode m_colorMode;
        private ColorMode m_lastColorMode;

        /// <summary>
        /// Raised by the Position setter on any real position change.
        /// </summary>
        protected bool m_bPosDirtyForAttack;
        #endregion

        #region PHYSICS VARIABLES
        protected Body m_physBody;
        /// <summary>
        /// Declared without static, so each unit has its own pair of source shapes.
        /// </summary>
        protected Shape s_srcPhysShape;
        protected Shape s_srcAvoidShape;

        private bool m_bWasMoving = false;
        protected bool m_bWaitForUnitSeparation;

        /// <summary>
        /// Move radius joint, with the body anchored at the start position that it works against.
        /// </summary>
        protected bool m_bMoveRadiusJointAdded;
        protected SliderJoint m_moveRadiusJoint;
        protected Body m_startPosBody;

        protected UnitShadow m_shadow;

        /// <summary>
        /// Set by the InsideBuilding setter only while an order is executing.
        /// </summary>
        bool m_bBldgChanged;
        #endregion
    }
}
