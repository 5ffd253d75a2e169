/*
 * A haunt shrine that players can select. Once a team owns it, it summons a fox monk that matches
 * the owner's map placement, and it offers no purchase list. The constructor loads the fox shrine
 * animation, enters the idle state and sets the terrain type, the AI resource value and the select
 * offset. Haunt collision is created after the base physics and destroyed before it. Both game
 * start and haunting tint the fox glow parts with the owning team's effect tint, so shrines that
 * are owned at the start of play show the glow too.
 */
#region Using
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;
using AngelXNA.Util;
using TBS.Properties;
using Color = Microsoft.Xna.Framework.Color;
using PointLocal = System.Drawing.Point;
using RectangleLocal = System.Drawing.Rectangle;
using BoxLocal = AngelXNA.Infrastructure.BoundingBox2D;
#endregion


namespace TBS
{
    [global::AngelXNA.PlacementTool.APTCategory("HauntBuildings"), global::AngelXNA.PlacementTool.APTSizeConstrainProportion(false), global::AngelXNA.PlacementTool.APTExport]
    public class FoxShrine : Shrine
    {
        private static UnitArchetype[] s_purchaseArchetypes = new UnitArchetype[] { 
            UnitArchetypes.P1FoxMonk, UnitArchetypes.P2FoxMonk, UnitArchetypes.P3FoxMonk, UnitArchetypes.P4FoxMonk
        };

        /// <summary>
        /// Rendering sort order
        /// </summary>
        public override float SortOrder
        {
            // Sorts by vertical position plus one unit; a shrine at Y = 4 sorts at 5.
            get { return Position.Y + 1.0f; }
        }
        /// <summary>
        /// Is this actor selectable via SelectionTool
        /// </summary>
        public override bool IsSelectable { get { return true; } }

        #region Actor Functions


        public FoxShrine()
        {
            LoadASEFile("Anims\\Buildings\\Fox_Shrine.ase", true);

            m_animSM.GoToState("idle");

            m_terType = Terrain.Types.FOXSHRINE;
            // Value assigned to this building for the AI; it is set only here.
            AIResourceValue = 110;
			m_selectOffset = new Vector2() { X = 2.75f, Y = 3 };
        }

        /// <summary>
        /// The unit to summon when this shrine is haunted
        /// </summary>
        public override UnitArchetype GetSummonArchetype()
        {
            // Max stands for no owning team. It is checked before the team value is used as an
            // index into Players, and an unowned shrine summons nothing.
            if (m_owningTeam != UnitArchetype.TeamColor.Max)
            {
                UnitOwner owner = UnitOwner.Players[(int)m_owningTeam];
                if (owner != null)
                {
                    // Placements 0 to 3 map to the P1 to P4 fox monk in that order. Any other
                    // placement, or a null owner slot, falls through to null.
                    if (owner.MapPlacement == 0)
                        return UnitArchetypes.P1FoxMonk;
                    if (owner.MapPlacement == 1)
                        return UnitArchetypes.P2FoxMonk;
                    if (owner.MapPlacement == 2)
                        return UnitArchetypes.P3FoxMonk;
                    if (owner.MapPlacement == 3)
                        return UnitArchetypes.P4FoxMonk;
                }
            }
            return null;
        }
        public override UnitArchetype[] GetPurchaseArchetypes(UnitOwner player)
        {
            // Returns null instead of a list, so this shrine offers no purchase archetypes to any
            // player.
            return null;
        }
        public override void CreatePhysics()
        {
            base.CreatePhysics();
            // Haunt collision is created after the base physics, and DestroyPhysics removes it
            // before the base, so teardown reverses setup.
            CreateHauntCollision();
        }
        public override void DestroyPhysics()
        {
            DestroyHauntCollision();
            base.DestroyPhysics();
        }
        public override string GetInfoString()
        {
            return AllResources.DLG_GAMEINFO_FOXSHRINE;
        }

        public override void Select()
        {
            base.Select();
            // The selection sound plays after the base selection logic has run.
            World.Instance.SoundManager.PlayInGameSound("Select_MonkShrine", this);
        }
        public override Vector2 GetHauntPosition()
        {
            // The haunt point is always half a unit above centre whatever the facing; at Position
            // (4, 2) it is (4, 1.5).
            return Position + new Vector2(0, -0.5f);
        }
        public override void OnHaunted()
        {
            base.OnHaunted();
            // Skipped for Max, so the tint table is only indexed with a real team value; only
            // parts matching the fox glow path are tinted.
            if (m_owningTeam != UnitArchetype.TeamColor.Max)
                TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], @"Buildings\FOX SHRINE\fox_GLOW");
        }
        public override void StartGame()
        {
 	        base.StartGame();
            // Repeats the OnHaunted tint so that a shrine which already has an owner at the start
            // of play shows its team glow.
            if (m_owningTeam != UnitArchetype.TeamColor.Max)
                TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], @"Buildings\FOX SHRINE\fox_GLOW");
        }
        #endregion
    }
}
