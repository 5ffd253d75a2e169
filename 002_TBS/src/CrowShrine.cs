/*
 * A haunt shrine that players can select. Once a team owns it, it summons a crow monk that matches
 * the owner's map placement, and it offers no purchase list. The constructor loads the shrine
 * animation, enters the idle state and sets the terrain type and the select and flame offsets.
 * Physics setup adds haunt collision after the base physics, and teardown removes it before the
 * base physics goes. Both game start and haunting tint the glow parts with the owning team's
 * effect tint, so a shrine that is owned when play begins glows the same way as one haunted later.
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
    public class CrowShrine : Shrine
    {
        /// <summary>
        /// Is this actor selectable via SelectionTool
        /// </summary>
        public override bool IsSelectable { get { return true; } }

        /// <summary>
        /// Rendering sort order
        /// </summary>
        public override float SortOrder
        {
            // Sorts by vertical position plus half a unit; a shrine at Y = 4 sorts at 4.5.
            get { return Position.Y + 0.5f; }
        }
             
        #region Actor Functions


        public CrowShrine()
        {
            LoadASEFile("Anims\\Buildings\\Crow_Shrine.ase", true);

            m_animSM.GoToState("idle");

            // Tags this building's terrain type so terrain-based lookups can tell it apart from
            // other buildings.
            m_terType = Terrain.Types.CROWSHRINE;
			m_selectOffset = new Vector2() { X = 1.25f, Y = 3 };
            m_flameOffset = new Vector2() { X = -0.75f, Y = 0.0f};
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
                    // Placements 0 to 3 map to the P1 to P4 crow monk in that order. Any other
                    // placement, or a null owner slot, falls through to null.
                    if (owner.MapPlacement == 0)
                        return UnitArchetypes.P1CrowMonk;
                    if (owner.MapPlacement == 1)
                        return UnitArchetypes.P2CrowMonk;
                    if (owner.MapPlacement == 2)
                        return UnitArchetypes.P3CrowMonk;
                    if (owner.MapPlacement == 3)
                        return UnitArchetypes.P4CrowMonk;
                }
            }
            return null;
        }
        public override UnitArchetype[] GetPurchaseArchetypes(UnitOwner player)
        {
            // Returns null instead of a list, so this shrine supplies no purchase archetypes for
            // any player.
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
            return AllResources.DLG_GAMEINFO_CROWSHRINE;
        }

        public override void Select()
        {
            base.Select();
            // The selection sound plays after the base selection logic has run.
            World.Instance.SoundManager.PlayInGameSound("Select_MonkShrine", this);
        }
        public override void OnHaunted()
        {
            base.OnHaunted();
            // Skipped for Max, so the tint table is only indexed with a real team value; the tint
            // applies only to parts whose name matches the crow glow path.
            if (m_owningTeam != UnitArchetype.TeamColor.Max)
                TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], @"Buildings\Crow Shrine\Crow_glow");
        }
        public override Vector2 GetHauntPosition()
        {
            Vector2 ret = Position;
            // The sign of Size.X decides which side the offset goes. At Position (4, 2) the haunt
            // point is (3.25, 1.5) when Size.X is positive and (4.75, 1.5) when it is zero or
            // negative.
            if (Size.X > 0)
                ret = Position + new Vector2(-0.75f, -0.5f);
            else
                ret = Position + new Vector2(0.75f, -0.5f);
            return ret;
        }
        public override void StartGame()
        {
 	        base.StartGame();
            // Repeats the OnHaunted tint so that a shrine which already has an owner at the start
            // of play shows its team glow without being haunted again.
            if(m_owningTeam != UnitArchetype.TeamColor.Max)
                TintPartsMatching(UnitArchetype.s_effectsTints[(int)m_owningTeam], @"Buildings\Crow Shrine\Crow_glow");
        }
        #endregion
    }
}
