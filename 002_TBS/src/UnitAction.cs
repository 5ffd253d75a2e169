/*
 * Defines the shared machinery every unit action builds on: a lifecycle, target discovery, and the
 * network message that mirrors an action to other machines. A caller first runs UpdateTargets for
 * the acting unit. It gathers candidate objects from players, the current map page and skulls
 * according to TargetType, filters them by range, sorts them by distance and keeps those that pass
 * IsTargetValid. After a target is stored through one of the target properties, DoEnter, DoUpdate
 * and DoExit wrap the overridable Enter, Update and Exit hooks. Together they record a stat, save
 * the camera, frame the instigator and target each frame, and restore the camera at the end.
 * SendNetPacket builds the shared packet from the instigator and target, but only for a locally
 * controlled unit in a network game.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Net;
using AngelXNA.Util;
using Microsoft.Xna.Framework;
using TBS.Properties;
using TBS.ScriptCommands;


namespace TBS
{
    /// <summary>
    /// This is the base class for all actions that can be performed by a unit.
    /// </summary>
    public abstract class UnitAction
    {
        /// <summary>
        /// Comparer for our set.
        /// </summary>
        public class TypeEqualityComparer : IEqualityComparer<UnitAction.Types>
        {
            /// <summary>
            /// Created on the first read of Instance and reused after that.
            /// </summary>
            private static TypeEqualityComparer s_instance;
            public static TypeEqualityComparer Instance
            {
                get
                {
                    if (s_instance == null)
                    {
                        s_instance = new TypeEqualityComparer();
                    }
                    return s_instance;
                }
            }

            public bool Equals(UnitAction.Types a, UnitAction.Types b)
            {
                return a == b;
            }

            /// <summary>
            /// Hashes a type by its byte value, so each enum member gets its own hash; equality is
            /// plain enum comparison.
            /// </summary>
            public int GetHashCode(UnitAction.Types obj)
            {
                return (byte)obj;
            }
        }

        /// <summary>
        /// Sorts targets by their distance to the source.
        /// </summary>
        protected class TargetDistSortCompare : IComparer<ITargetable>
        {
            /// <summary>
            /// Point that distances are measured from; GetTargetSortCompare sets it before each
            /// sort.
            /// </summary>
            public ITargetable m_source;

            /// <summary>
            /// Orders targets by squared distance from m_source, nearest first; squared lengths
            /// give the same order as real distances without a square root. If either target is
            /// null, the pair counts as equal.
            /// </summary>
            public int Compare(ITargetable t1, ITargetable t2)
            {
                if (t1 == null || t2 == null)
                {
                    return 0;
                }

                float dist1 = (m_source.GetPos() - t1.GetPos()).LengthSquared();
                float dist2 = (m_source.GetPos() - t2.GetPos()).LengthSquared();

                if (dist1 < dist2 || t2 == m_source)
                {
                    return -1;
                }
                if (dist1 > dist2 || t1 == m_source)
                {
                    return 1;
                }
                return 0;
            }
        }

        public enum Targets : byte
        {
            NONE = 0,
            ENEMIES_ALIVE,
            ENEMIES_ALL,
            ALLIES_ALIVE,
            ALLIES_DEAD,
            ALLIES_ALL,
            BUILDINGS_OWNED,
            BUILDINGS,
            SKULLS_ITEMS_BUILDINGS,
            SKULLS,
            ITEMS,
            UNITS_ALIVE,
            ALL
        }

        public enum SelectMode
        {
            Primary,
            Secondary,
            Tertiary,
            Cancel
        }

        public enum Types : byte
        {
            NONE = 0,

            ATTACK,
            HEAL,
            PURIFYSKULL,
            BIND,
            GUST,
            TYPHOON,
            SPELL_LIGHTNING,
            BLESS_DEFENSE,
            LIGHTNING_SHIELD,
            MISSCHANCE,
            RESURRECT,
            PICKUP_SKULL,
            PICKUP_ITEM,
            HAUNT,
            SUMMON_ONI,
            STEAL_RICE,
            SPELL_WINTERGODDESS,
            ORDER_ISSUE,
            ORDER_CANCEL,
            ORDER_DEACTIVATE,
            AWAKEN_SHOGUN,
            ORDER_UNLOCK,
            CLEANSINGSHRINE_DAMAGE,
            WINTER2_AVALANCHE,
            TELEPORT,
            ICE_PUDDLE,
            TAUNT,
            STONE_FORM,

            MAX,
        }
        protected UnitAction.Types m_type;
        protected int m_riceCost;
        protected int m_actionCost;

        protected string m_name = "";
        protected string m_desc = "";
        protected List<ITargetable> m_possibleTargets = new List<ITargetable>();
        protected List<ITargetable> m_validTargets = new List<ITargetable>();

        /// <summary>
        /// One comparer per action, reused by every sort; each GetTargetSortCompare call overwrites
        /// its source.
        /// </summary>
        TargetDistSortCompare m_sort = new TargetDistSortCompare();
        protected string m_riceStr = null;

        /// <summary>
        /// Camera zoom and offset saved by DoEnter and put back by FrameClear.
        /// </summary>
        protected float m_oldCamZoom;
        protected Vector2 m_oldCamOffset;
        /// <summary>
        /// Snapshot of FrameActors taken in DoEnter, so DoUpdate and DoExit make the same framing
        /// decision for the whole action.
        /// </summary>
        protected bool m_bFrameActors;

        /// <summary>
        /// Single slot behind every Target property. It holds a unit, building, skull or item, and
        /// each typed getter returns null when the slot holds another kind.
        /// </summary>
        private object m_target;

        //
        // Statics
        //

        public static string GetStatDescription(Types value)
        {
            // Only four action types have localized stat labels; any other falls back to the enum
            // member's name, so TELEPORT yields "TELEPORT".
            switch (value)
            {
                case Types.ATTACK:
                    return AllResources.STAT_ATTACKS;
                case Types.HEAL:
                    return AllResources.STAT_HEALS;
                case Types.PICKUP_SKULL:
                    return AllResources.STAT_SKULLS;
                case Types.HAUNT:
                    return AllResources.STAT_HAUNTINGS;
                default:
                    return value.ToString();
            }
        }

        //
        // Properties
        //

        public virtual Targets TargetType
        {
            // The base action targets nothing, which makes UpdateTargets return at once with empty
            // lists; subclasses override this to choose a target group.
            get { return Targets.NONE; }
        }

        public  List<ITargetable> PossibleTargets
        {
            get { return m_possibleTargets; }
        }

        public List<ITargetable> ValidTargets
        {
            get { return m_validTargets; }
        }

        public Types ActionType
        {
            get { return m_type; }
        }

        public int PurchaseRiceCost
        {
            get { return m_riceCost; }
        }

        public virtual bool CheckForOrders
        {
            get { return true; }
        }

        public string PurchaseRiceString 
        {
            get
            {
                // Built once on the first read; if m_riceCost changes later, the cached text keeps
                // the old number. For a cost of 5 the text is the rice label, a colon and 5.
                if (m_riceStr == null)
                    m_riceStr = AllResources.UI_RICE + ":" + m_riceCost;
                return m_riceStr; 
            }
        }

        public int PurchaseActionCost
        {
            get { return m_actionCost; }
        }

        public string PurchaseName
        {
            get { return m_name; }
        }

        public string PurchaseDescription
        {
            get { return m_desc; }
        }

        /// <summary>
        /// Does the action consume movement points?
        /// </summary>
        public virtual bool ConsumeMovement
        {
            get { return true; }
        }

        /// <summary>
        /// Does the action need a directional gleam?
        /// </summary>
        public virtual bool NeedsGleam
        {
            get { return false; }
        }

        public virtual bool AutoSendNetPacket
        {
            get { return true; }
        }

        public virtual bool FrameActors
        {
            get { return true; }
        }

        public virtual float FrameDist
        {
            get { return 15; }
        }

        //
        // Members
        //
        
        public Unit Instigator 
        { 
            get; 
            set; 
        }
        
        public String TargetName
        {
            get
            {
                // Only actors give a name here; any other kind of target, or no target, gives
                // null.
                if (m_target is Actor)
                {
                    Actor a = (Actor)m_target;
                    return a.Name;
                }
                return null;
            }
        }

        public ITargetable RawTarget
        {
            get { return m_target as ITargetable; }
        }

        public Unit TargetUnit
        {
            get { return m_target as Unit; }
            // Assigning any typed target replaces whatever was held, so setting a building drops a
            // previously set unit.
            set { m_target = value; }
        }

        public Building TargetBuilding
        {
            get { return m_target as Building; }
            set { m_target = value; }
        }

        public Skull TargetSkull
        {
            get { return m_target as Skull; }
            set { m_target = value; }
        }

        public UnitItem TargetItem
        {
            get { return m_target as UnitItem; }
            set { m_target = value; }
        }

        //
        // Methods
        //

        public void DoEnter()
        {
            // Every action except HAUNT counts toward the owner's statistics when it starts; a
            // unit without an owner records nothing.
            if (Instigator != null && Instigator.GetOwner() != null && ActionType != Types.HAUNT)
            {
                Instigator.GetOwner().StatManager.Add(ActionType);
            }
 
            // save old camera attributes, so we can restore them later
            m_oldCamZoom = World.Instance.Camera.ZoomLevel;
            m_oldCamOffset = World.Instance.Camera.GetOffset();
            m_bFrameActors = FrameActors;

            // Enter runs after the camera has been saved, so any camera changes it makes are
            // undone by FrameClear when framing is on.
            Enter();
        }

        public void DoUpdate(float dt)
        {
            // Subclass logic runs before framing, so a target set or moved during this update is
            // framed in the same frame.
            Update(dt);

            if (m_bFrameActors)
            {
                FrameCamera(FrameDist);
            }
        }

        public void DoExit()
        {
            // Exit runs before the camera is restored. The restore is skipped when DoEnter found
            // framing off, which leaves the camera where the action left it.
            Exit();

            if (m_bFrameActors)
            {
                // restore camera to previous zoom and offset 
                FrameClear();
            }
        }

        /// <summary>
        /// Overridable hooks that only DoEnter, DoUpdate and DoExit call here; calling the hooks
        /// directly bypasses the stat and camera handling.
        /// </summary>
        protected virtual void Enter()
        {

        }

        protected virtual void Update(float dt)
        {

        }

        protected virtual void Exit()
        {

        }

        public virtual void NetSetup(NetPkt_UnitAction pkt)
        {
        }

        /// <summary>
        /// The base action never reports failure or completion on its own; subclasses override
        /// these to end the action.
        /// </summary>
        public virtual bool IsFailed()
        {
            return false;
        }

        public virtual bool IsComplete()
        {
            return false;
        }  

        public virtual IComparer<ITargetable> GetTargetSortCompare(ITargetable t)
        {
            // Points the shared comparer at t and returns it, so a comparer returned by an earlier
            // call now measures from t as well.
            m_sort.m_source = t;
            return m_sort;
        }

        public virtual TBSNetPacket CreateNetPacket()
        {
            // Fills the single shared packet instance, so its fields are overwritten each time an
            // action builds a packet.
            NetPkt_UnitAction p = NetPkt_UnitAction.Instance;
            p.m_action = (byte)ActionType;
            // AOE targets from the previous use are dropped; actions that send any add them.
            if (p.m_aoeTargets != null)
            {
                p.m_aoeTargets.Clear();
            }

            if (Instigator != null)
            {
                p.m_unit = new TBSAsyncPacket.NetObjDesignator(Instigator);
                // Assumes the instigator has an owner. The cancel position is the recorded
                // pre-move spot when the unit moved on purpose, and otherwise its current
                // position.
                p.m_instigatorOwnerRice = Instigator.GetOwner().Rice;
                p.m_instigatorStartPos = Instigator.StartActionPosition;
                p.m_instigatorCancelMovePos = Instigator.HasMovedIntentionally ? Instigator.CancelMovePosition : Instigator.Position;
            }
            else
            {
                // Without an instigator, the rice and position fields are zeroed and m_unit is not
                // touched.
                p.m_instigatorOwnerRice = 0;
                p.m_instigatorStartPos = Vector2.Zero;
                p.m_instigatorCancelMovePos = Vector2.Zero;
            }
            
            // Only targets that are networked game objects are written into the packet.
            if (m_target is INetGameObject)
            {
                p.m_target = new TBSAsyncPacket.NetObjDesignator((INetGameObject)m_target);
            }

            return p;
        }

        public virtual bool IsValid(Unit u)
        {
            // An action is valid while its cost still fits in the round. With 1 action used, a
            // cost of 1 and 2 allowed per round, 2 > 2 is false, so the action is valid; with 2
            // already used, it is not. A null unit is never valid.
            return (null != u && !(u.ActionCount + m_actionCost > u.ActionsPerRound));
        }

        public virtual bool IsTargetValid(Unit instigator,ITargetable target)
        {
            return true;
        }

        public bool HasValidTargets()
        {
            return (m_validTargets.Count > 0);
        }

        public void UpdateTargets(Unit u)
        {
            // Both lists are emptied first, so every early return leaves them empty and
            // HasValidTargets false.
            m_possibleTargets.Clear();
            m_validTargets.Clear();

            // Don't bother building the list if there's no unit, or if it doesn't have enough rice and action
            if (TargetType == Targets.NONE || u == null || PurchaseRiceCost > u.GetOwner().Rice - u.GetOwner().RicePromisedForAlliance || !IsValid(u))
            {
                // Spendable rice is the owner's rice minus rice promised for an alliance. With 10
                // rice and 4 promised, a cost of 7 exceeds 6 and the lists stay empty.
                return;
            }

            ReadOnlyCollection<Unit> ul1, ul2, ul3, ul4, ul5;
            ReadOnlyCollection<Skull> sl;
            ReadOnlyCollection<Building> bl;
            ReadOnlyCollection<UnitItem> il;
            // Fills up to five unit lists plus skull, building and item lists; slots that the
            // current TargetType does not use stay null and are skipped below.
            GetPossibleTargetLists(u, out ul1, out ul2, out ul3, out ul4, out ul5, out sl, out bl, out il);

            // Candidates are appended in slot order, each kept only if it is in range and passes
            // its own IsPossibleTarget check.
            GetTargetsInternalUnit(u, ul1, m_possibleTargets);
            GetTargetsInternalUnit(u, ul2, m_possibleTargets);
            GetTargetsInternalUnit(u, ul3, m_possibleTargets);
            GetTargetsInternalUnit(u, ul4, m_possibleTargets);
            GetTargetsInternalUnit(u, ul5, m_possibleTargets);
            GetTargetsInternalSkull(u, sl, m_possibleTargets);
            GetTargetsInternalBldg(u, bl, m_possibleTargets);
            GetTargetsInternalItem(u, il, m_possibleTargets);

            try
            {
                // Sorts candidates nearest first from the acting unit. Any exception from the sort
                // is ignored and the list keeps whatever order it has, except a thread abort,
                // which is rethrown.
                SortUtil.InsertionSort(m_possibleTargets, GetTargetSortCompare(u));
            }
            catch (System.Threading.ThreadAbortException e)
            {
                throw e;
            }
            catch (Exception)
            {
            }

            // Valid targets are copied in the order of the possible list, so the sorted order
            // carries over.
            for (int t = 0; t < m_possibleTargets.Count; t++)
            {
                if(IsTargetValid(u, m_possibleTargets[t]))
                {
                    m_validTargets.Add(m_possibleTargets[t]);
                }
            }
        }

        /// <summary>
        /// Picks the source collections for TargetType. Unit slots fill in a fixed order, and any
        /// group beyond the available slots is dropped: at most five opponents, two teammates or
        /// dynamic allies, or five players.
        /// </summary>
        void GetPossibleTargetLists(Unit u, out ReadOnlyCollection<Unit> possibleUnits1, out ReadOnlyCollection<Unit> possibleUnits2, out ReadOnlyCollection<Unit> possibleUnits3, out ReadOnlyCollection<Unit> possibleUnits4, out ReadOnlyCollection<Unit> possibleUnits5, out ReadOnlyCollection<Skull> possibleSkulls, out ReadOnlyCollection<Building> possibleBuildings, out ReadOnlyCollection<UnitItem> possibleItems)
        {
            possibleUnits1 = null;
            possibleUnits2 = null;
            possibleUnits3 = null;
            possibleUnits4 = null;
            possibleUnits5 = null;
            possibleSkulls = null;
            possibleBuildings = null;
            possibleItems = null;

            switch (this.TargetType)
            {
                case UnitAction.Targets.ENEMIES_ALIVE:
                    // Opponents are taken by index, so a sixth or later opponent is never
                    // considered.
                    if (u.GetOwner().Opponents.Count > 0)
                    {
                        possibleUnits1 = u.GetOwner().Opponents[0].AliveUnits;
                    }
                    if (u.GetOwner().Opponents.Count > 1)
                    {
                        possibleUnits2 = u.GetOwner().Opponents[1].AliveUnits;
                    }
                    if (u.GetOwner().Opponents.Count > 2)
                    {
                        possibleUnits3 = u.GetOwner().Opponents[2].AliveUnits;
                    }
                    if (u.GetOwner().Opponents.Count > 3)
                    {
                        possibleUnits4 = u.GetOwner().Opponents[3].AliveUnits;
                    }
                    if (u.GetOwner().Opponents.Count > 4)
                    {
                        possibleUnits5 = u.GetOwner().Opponents[4].AliveUnits;
                    }
                    break;
                case UnitAction.Targets.ENEMIES_ALL:
                    if (u.GetOwner().Opponents.Count > 0)
                    {
                        possibleUnits1 = u.GetOwner().Opponents[0].AllUnits;
                    }
                    if (u.GetOwner().Opponents.Count > 1)
                    {
                        possibleUnits2 = u.GetOwner().Opponents[1].AllUnits;
                    }
                    if (u.GetOwner().Opponents.Count > 2)
                    {
                        possibleUnits3 = u.GetOwner().Opponents[2].AllUnits;
                    }
                    if (u.GetOwner().Opponents.Count > 3)
                    {
                        possibleUnits4 = u.GetOwner().Opponents[3].AllUnits;
                    }
                    if (u.GetOwner().Opponents.Count > 4)
                    {
                        possibleUnits5 = u.GetOwner().Opponents[4].AllUnits;
                    }
                    break;
                case UnitAction.Targets.ALLIES_ALIVE:
                case UnitAction.Targets.ALLIES_ALL:
                    // The unit's own living units go in slot 1. Teammates come before dynamic
                    // allies when filling slots 2 and 3, so with three teammates the third one and
                    // all dynamic allies are left out. ALLIES_ALL also uses living units and adds
                    // skulls.
                    possibleUnits1 = u.GetOwner().AliveUnits;

                    for (int i = 0; i < u.GetOwner().Teammates.Count + u.GetOwner().DynamicAllies.Count; i++)
                    {
                        ReadOnlyCollection<Unit> tempList = null;
                        if (i >= u.GetOwner().Teammates.Count )
                        {
                            tempList = u.GetOwner().DynamicAllies[i - u.GetOwner().Teammates.Count].AliveUnits;
                        }
                        else
                        {
                            tempList = u.GetOwner().Teammates[i].AliveUnits;
                        }

                        if (possibleUnits2 == null)
                        {
                            possibleUnits2 = tempList;
                        }
                        else if (possibleUnits3 == null)
                        {
                            possibleUnits3 = tempList;
                        }
                    }
                    if (this.TargetType == UnitAction.Targets.ALLIES_ALL)
                    {
                        possibleSkulls = Skull.Skulls;
                    }
                    break;
                case UnitAction.Targets.UNITS_ALIVE:
                    // Scans map positions 0 to 4. An empty position 4 falls back to the oni player
                    // of the current screen, if that screen is a play level.
                    for (int j = 0; j < 5; j++)
                    {
                        UnitOwner po = ScriptCommands.Util.GetPlayerByMapPos(j);
                        // Special casing for oni that could be on his own owner
                        if (j == 4 && po == null)
                        {
                            ScreenPlayLevel sl = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                            if (sl != null)
                            {
                                po = sl.GetOniPlayer();
                            }
                        }

                        if (po != null)
                        {
                            if (possibleUnits1 == null)
                            {
                                possibleUnits1 = po.AliveUnits;
                            }
                            else if (possibleUnits2 == null)
                            {
                                possibleUnits2 = po.AliveUnits;
                            }
                            else if (possibleUnits3 == null)
                            {
                                possibleUnits3 = po.AliveUnits;
                            }
                            else if (possibleUnits4 == null)
                            {
                                possibleUnits4 = po.AliveUnits;
                            }
                            else if (possibleUnits5 == null)
                            {
                                possibleUnits5 = po.AliveUnits;
                            }
                        }
                    }
                    break;
                case UnitAction.Targets.ALLIES_DEAD:
                    // Same slot filling as the allied case, but with dead units and without
                    // skulls.
                    possibleUnits1 = u.GetOwner().DeadUnits;
                    for (int i = 0; i < u.GetOwner().Teammates.Count + u.GetOwner().DynamicAllies.Count; i++)
                    {
                        ReadOnlyCollection<Unit> tempList = null;
                        if (i >= u.GetOwner().Teammates.Count)
                        {
                            tempList = u.GetOwner().DynamicAllies[i - u.GetOwner().Teammates.Count].DeadUnits;
                        }
                        else
                        {
                            tempList = u.GetOwner().Teammates[i].DeadUnits;
                        }

                        if (possibleUnits2 == null)
                        {
                            possibleUnits2 = tempList;
                        }
                        else if (possibleUnits3 == null)
                        {
                            possibleUnits3 = tempList;
                        }
                    }
                    break;
                case UnitAction.Targets.BUILDINGS_OWNED:
                    possibleBuildings = u.GetOwner().Buildings;
                    break;
                case UnitAction.Targets.BUILDINGS:
                    // The current map page is cast to TerritoryMap, so a page of another kind
                    // throws here.
                    possibleBuildings = ((TerritoryMap)Map.Instance.CurrentPage).AllBuildings;
                    break;
                case UnitAction.Targets.SKULLS_ITEMS_BUILDINGS:
                    possibleBuildings = ((TerritoryMap)Map.Instance.CurrentPage).AllBuildings;
                    possibleSkulls = Skull.Skulls;
                    possibleItems = ((TerritoryMap)Map.Instance.CurrentPage).AllItems;
                    break;
                case UnitAction.Targets.SKULLS:
                    possibleSkulls = Skull.Skulls;
                    break;
                case UnitAction.Targets.ITEMS:
                    possibleItems = ((TerritoryMap)Map.Instance.CurrentPage).AllItems;
                    break;
                case UnitAction.Targets.ALL:
                    // Each non-null player adds all its units, dead or alive, for up to five
                    // players, and every building, skull and item on the page is added as well.
                    for (int j = 0; j < UnitOwner.Players.Length; j++)
                    {
                        if (UnitOwner.Players[j] != null)
                        {
                            if (possibleUnits1 == null)
                            {
                                possibleUnits1 = UnitOwner.Players[j].AllUnits;
                            }
                            else if (possibleUnits2 == null)
                            {
                                possibleUnits2 = UnitOwner.Players[j].AllUnits;
                            }
                            else if (possibleUnits3 == null)
                            {
                                possibleUnits3 = UnitOwner.Players[j].AllUnits;
                            }
                            else if (possibleUnits4 == null)
                            {
                                possibleUnits4 = UnitOwner.Players[j].AllUnits;
                            }
                            else if (possibleUnits5 == null)
                            {
                                possibleUnits5 = UnitOwner.Players[j].AllUnits;
                            }
                        }
                    }
                    possibleBuildings = ((TerritoryMap)Map.Instance.CurrentPage).AllBuildings;
                    possibleSkulls = Skull.Skulls;
                    possibleItems = ((TerritoryMap)Map.Instance.CurrentPage).AllItems;
                    break;
            }
        }

        /// <summary>
        /// Adds each unit in range to targets and reports whether targets is non-empty, which also
        /// counts entries added by earlier calls. Passing null for targets makes it a yes/no check
        /// that stops at the first unit in range.
        /// </summary>
        private Boolean GetTargetsInternalUnit(Unit u, ReadOnlyCollection<Unit> srcList, List<ITargetable> targets)
        {
            if (srcList == null)
            {
                return false;
            }

            Vector2 center = u.Position;

            // While a target is being selected, range is measured from where the action started,
            // not from where the unit now stands.
            if (u.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                center = u.StartActionPosition;
            }

            float distSq = 0;
            float maxDistSq = u.GetActionRangeMax(m_type);
            // Range limits are squared to match the squared distances. With a minimum of 1 and a
            // maximum of 3, a unit 2 away gives 4, which is inside 1 to 9, so it is kept.
            maxDistSq *= maxDistSq;
            float minDistSq = u.GetActionRangeMin(m_type);
            minDistSq *= minDistSq;
            for (Int32 i = 0; i < srcList.Count; i++)
            {
                Unit unit = srcList[i];
                if (unit != null && unit.IsPossibleTarget(m_type,u))
                {
                    distSq = (unit.GetPos() - center).LengthSquared();
                    if ( (distSq <= maxDistSq)  && (distSq>= minDistSq) )
                    {
                        if (targets == null)
                            return true;
                        targets.Add(unit);
                    }
                }
            }

            if (targets == null)
                return false;
            return (targets.Count > 0);
        }

        /// <summary>
        /// Same range filter and return rule as the unit version, applied to buildings.
        /// </summary>
        private Boolean GetTargetsInternalBldg(Unit u, ReadOnlyCollection<Building> srcList, List<ITargetable> targets)
        {
            if (srcList == null)
            {
                return false;
            }

            Vector2 center = u.Position;

            if (u.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                center = u.StartActionPosition;
            }

            float distSq = 0;
            float maxDistSq = u.GetActionRangeMax(m_type);
            maxDistSq *= maxDistSq;
            float minDistSq = u.GetActionRangeMin(m_type);
            minDistSq *= minDistSq;
            for (Int32 i = 0; i < srcList.Count; i++)
            {
                Building bldg = srcList[i];
                if (bldg != null && bldg.IsPossibleTarget(m_type, u))
                {
                    distSq = (bldg.GetPos() - center).LengthSquared();
                    if ((distSq <= maxDistSq) && (distSq >= minDistSq))
                    {
                        if (targets == null)
                            return true;
                        targets.Add(bldg);
                    }
                }
            }

            if (targets == null)
                return false;
            return (targets.Count > 0);
        }

        /// <summary>
        /// Same range filter and return rule as the unit version, applied to skulls.
        /// </summary>
        private Boolean GetTargetsInternalSkull(Unit u, ReadOnlyCollection<Skull> srcList, List<ITargetable> targets)
        {
            if (srcList == null)
            {
                return false;
            }

            Vector2 center = u.Position;

            if (u.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                center = u.StartActionPosition;
            }

            float distSq = 0;
            float maxDistSq = u.GetActionRangeMax(m_type);
            maxDistSq *= maxDistSq;
            float minDistSq = u.GetActionRangeMin(m_type);
            minDistSq *= minDistSq;
            for (Int32 i = 0; i < srcList.Count; i++)
            {
                Skull skull = srcList[i];
                if (skull != null && skull.IsPossibleTarget(m_type, u))
                {
                    distSq = (skull.GetPos() - center).LengthSquared();
                    if ((distSq <= maxDistSq) && (distSq >= minDistSq))
                    {
                        if (targets == null)
                            return true;
                        targets.Add(skull);
                    }
                }
            }

            if (targets == null)
                return false;
            return (targets.Count > 0);
        }

        /// <summary>
        /// Same range filter and return rule as the unit version, applied to items.
        /// </summary>
        private Boolean GetTargetsInternalItem(Unit u, ReadOnlyCollection<UnitItem> srcList, List<ITargetable> targets)
        {
            if (srcList == null)
            {
                return false;
            }

            Vector2 center = u.Position;

            if (u.GetMode() == Unit.Modes.TARGET_SELECT)
            {
                center = u.StartActionPosition;
            }

            float distSq = 0;
            float maxDistSq = u.GetActionRangeMax(m_type);
            maxDistSq *= maxDistSq;
            float minDistSq = u.GetActionRangeMin(m_type);
            minDistSq *= minDistSq;
            for (Int32 i = 0; i < srcList.Count; i++)
            {
                UnitItem item = srcList[i];
                if (item != null && item.IsPossibleTarget(m_type, u))
                {
                    distSq = (item.GetPos() - center).LengthSquared();
                    if ((distSq <= maxDistSq) && (distSq >= minDistSq))
                    {
                        if (targets == null)
                            return true;
                        targets.Add(item);
                    }
                }
            }

            if (targets == null)
                return false;
            return (targets.Count > 0);
        }

        public void SendNetPacket()
        {
            // Only the machine that controls the instigator broadcasts, and only in a network
            // game, so remote copies of an action are not sent again.
            if (Instigator != null && !Instigator.IsRemote && World.Instance.IsNetGame)
            {
                TBSNetPacket packet = CreateNetPacket();
                // An override that returns no packet causes nothing to be sent.
                if (packet != null)
                {
                    World.Instance.NetGameManager.SendMachines(packet);
                }
            }
           
        }

        /// <summary>
        /// Frames the smallest box holding both the instigator and the target actor, padded by
        /// border; nothing happens when the target is not an actor. Instigator must be set whenever
        /// the target is an actor.
        /// </summary>
        protected void FrameCamera(float border)
        {
            Actor target = m_target as Actor;
            if (target != null)
            {
                Vector2 min = new Vector2(Math.Min(Instigator.BoundingBox.Min.X, target.BoundingBox.Min.X), Math.Min(Instigator.BoundingBox.Min.Y, target.BoundingBox.Min.Y));
                Vector2 max = new Vector2(Math.Max(Instigator.BoundingBox.Max.X, target.BoundingBox.Max.X), Math.Max(Instigator.BoundingBox.Max.Y, target.BoundingBox.Max.Y));
                BoundingBox2D bounds = new BoundingBox2D(min, max);
                World.Instance.Camera.Frame(bounds, border);
            }
        }

        protected void FrameClear()
        {
            // The offset is cleared and then the saved one is added, which leaves the camera at
            // exactly the offset saved in DoEnter.
            World.Instance.Camera.ClearTargetPosition();
            World.Instance.Camera.ZoomLevel = m_oldCamZoom;
            World.Instance.Camera.ClearOffset();
            World.Instance.Camera.AddOffset(m_oldCamOffset);
        }

        /// <summary>
        /// Can be overriden to prevent collisions from occurring between valid targets and instigators.
        /// </summary>
        public virtual Boolean CollisionValid(Unit instigator, ITargetable target)
        {
            return true;
        }

        public virtual void Pause()
        {

        }

        public virtual void Unpause()
        {

        }
    }
}
