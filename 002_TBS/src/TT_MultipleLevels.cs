/*
 * Defines tutorial tips that move the actors they refer to into the "TutorialTip" draw layer while
 * the tip is shown, and move them back when it stops. Start looks up the actors and stores them in
 * fields; Stop restores each stored actor and nulls the field, so Stop only undoes what Start
 * actually changed. Most tips save the actor's previous DrawOrder and restore that exact value,
 * while TT_ShowRicePaddy and TT_UnitSpawn restore a fixed layer name instead. HasRequirements
 * checks current game state, and TT_HauntRicePaddy uses HasPerformed to detect a haunting selected
 * unit.
 */
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using TBS.ScriptCommands;
using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Raises the paddies named RicePaddy1 and RicePaddy2. Either one may be missing, and Stop
    /// returns them to the "RicePaddies" layer by name.
    /// </summary>
    public class TT_ShowRicePaddy : TBSTutorialTip
    {
        Actor m_bldgActor1;
        Actor m_bldgActor2;

        public TT_ShowRicePaddy()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            AddText(AllResources.TT_SHOWRICEPADDY);
        }

        public override void Start()
        {
            m_bldgActor1 = AngelXNA.Actors.Actor.GetNamed("RicePaddy1");
            if (m_bldgActor1 != null)
                World.Instance.UpdateLayer(m_bldgActor1, "TutorialTip");

            m_bldgActor2 = AngelXNA.Actors.Actor.GetNamed("RicePaddy2");
            if (m_bldgActor2 != null)
                World.Instance.UpdateLayer(m_bldgActor2, "TutorialTip");

            base.Start();
        }

        public override void Stop()
        {
            if (m_bldgActor1 != null)
            {
                World.Instance.UpdateLayer(m_bldgActor1, "RicePaddies");
                m_bldgActor1 = null;
            }
            if (m_bldgActor2 != null)
            {
                World.Instance.UpdateLayer(m_bldgActor2, "RicePaddies");
                m_bldgActor2 = null;
            }
            base.Stop();
        }


        
    }

    public class TT_HauntRicePaddy : TBSTutorialTip
    {
        public TT_HauntRicePaddy()
        {
            // HasPerformed below reports true once the selected player unit has a
            // HauntingBuilding.
            InitActionRequired();
        }

        public override void Start()
        {
            // The content is cleared and rebuilt on each Start according to the input device. A
            // gamepad shows the A-button image between two strings, touch shows the mobile
            // use-button icon, and otherwise the keyboard text is used.
            this.Clear();
            if (InputManager.Instance.IsGamePadConnected())
            {
                AddText(AllResources.TT_HAUNTRICEPADDY1);
                AddImage(Screen.GetButtonImageName(InputManager.GamePadButton.A));
                AddText(AllResources.TT_HAUNTRICEPADDY2);
            }
            else if (InputManager.Instance.IsTouchConnected())
            {
                AddText(AllResources.TT_HAUNTRICEPADDY1);
                AddImage("Mobile\\usebtn_icon");
                AddText(AllResources.TT_HAUNTRICEPADDY2);
            }
            else
            {
                AddText(AllResources.TT_HAUNTRICEPADDY_KEYBD);
            }             
            base.Start();
        }

        public override bool HasPerformed()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if(unit != null && unit.HauntingBuilding != null)
                return true;

            return false;
        }
    }

    public class TT_HauntCounterAttack : TBSTutorialTip
    {
        Actor m_bldgActor;
        int m_bldgLayer;
        Actor m_occActor;
        int m_occLayer;

        public TT_HauntCounterAttack()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;

            AddText(AllResources.TT_HAUNTCOUNTERATTACK);
        }

        /// <summary>
        /// Returns the first alive player unit that has a HauntingBuilding, or null if there is
        /// none or the player is not a UnitOwner_Player.
        /// </summary>
        Unit GetHauntingUnit()
        {
            UnitOwner_Player player = ScreenPlayLevel.GetPlayer() as UnitOwner_Player;
            if (player != null)
            {
                for (int i = 0; i < player.AliveUnits.Count; ++i)
                {
                    if (player.AliveUnits[i].HauntingBuilding != null)
                        return player.AliveUnits[i];
                }
            }

            return null;
        }


        public override bool HasRequirements()
        {
            Unit unit = GetHauntingUnit();
            // The tip applies only while that unit is playing the Haunt_Loop animation.
            if (unit != null && unit.IsPlayingAnim("Haunt_Loop"))
                return true;

            return false;
        }

        public override void Start()
        {
            Unit unit = GetHauntingUnit();
            if (unit != null)
            {
                m_bldgActor = unit.HauntingBuilding;
                if (m_bldgActor != null)
                {
                    // The draw order is saved before the move so that Stop can put each actor back
                    // in its exact previous layer.
                    m_bldgLayer = m_bldgActor.Layer.DrawOrder;
                    World.Instance.UpdateLayer(m_bldgActor, "TutorialTip");
                }

                m_occActor = unit;
                m_occLayer = m_occActor.Layer.DrawOrder;
                World.Instance.UpdateLayer(m_occActor, "TutorialTip");
            }
            base.Start();
        }

        public override void Stop()
        {
            if (m_bldgActor != null)
            {
                World.Instance.UpdateLayer(m_bldgActor, m_bldgLayer);
                m_bldgActor = null;
            }
            if (m_occActor != null)
            {
                World.Instance.UpdateLayer(m_occActor, m_occLayer);
                m_occActor = null;
            }
            base.Stop();
        }
    }

    /// <summary>
    /// Shared by the two haunted-paddy tips, which differ only in their text. It raises the
    /// player's first owned RicePaddy together with its occupier.
    /// </summary>
    public class TT_RicePaddyHauntedBase : TBSTutorialTip
    {
        Actor m_bldgActor;
        int m_bldgLayer;
        Actor m_occActor;
        int m_occLayer;

        public TT_RicePaddyHauntedBase()
		{
            HighlightSelectedActor = true;
            HighlightTargetActor = false;
		}

        RicePaddy GetRicePaddy()
        {
            UnitOwner_Player player = ScreenPlayLevel.GetPlayer() as UnitOwner_Player;
            if (player != null)
            {
                for (int i = 0; i < player.Buildings.Count; ++i)
                {
                    if (player.Buildings[i] is RicePaddy)
                        return player.Buildings[i] as RicePaddy;
                }
            }

            return null;
        }


        public override bool HasRequirements()
        {
            // The tip applies only once the player owns at least one rice paddy.
            return GetRicePaddy() != null;
        }

        public override void Start()
        {
            RicePaddy ricePaddy = GetRicePaddy();
            if (ricePaddy != null)
            {
                m_bldgActor = ricePaddy;
                m_bldgLayer = ricePaddy.Layer.DrawOrder;
                World.Instance.UpdateLayer(m_bldgActor, "TutorialTip");

                // Occupier can be null; in that case only the paddy is raised and Stop skips the
                // occupier.
                m_occActor = ricePaddy.Occupier;
                if (m_occActor != null)
                {
                    m_occLayer = m_occActor.Layer.DrawOrder;
                    World.Instance.UpdateLayer(m_occActor, "TutorialTip");
                }

            }
            base.Start();
        }

        public override void Stop()
        {
            if (m_bldgActor != null)
            {
                World.Instance.UpdateLayer(m_bldgActor, m_bldgLayer);
                m_bldgActor = null;
            }
            if (m_occActor != null)
            {
                World.Instance.UpdateLayer(m_occActor, m_occLayer);
                m_occActor = null;
            }
            base.Stop();
        }
	}
    
    public class TT_RicePaddyHaunted1 : TT_RicePaddyHauntedBase
    {
        public TT_RicePaddyHaunted1()
		{
			AddText(AllResources.TT_RICEPADDYHAUNTED1);
		}
        
    }

    public class TT_RicePaddyHaunted2 : TT_RicePaddyHauntedBase
    {
        public TT_RicePaddyHaunted2()
		{
			AddText(AllResources.TT_RICEPADDYHAUNTED2);
		}

    }

    public class TT_BuildingHeal : TBSTutorialTip
    {
        Actor m_bldgActor;
        int m_bldgLayer;
        Actor m_flagActor;
        int m_flagLayer;

        public TT_BuildingHeal()
        {
            HighlightSelectedActor = true;
            HighlightTargetActor = false;
            AddText(AllResources.TT_BUILDINGHEAL);
        }

        public override bool HasRequirements()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if(unit != null)
            {
                // The tip applies only while the selected unit's position is inside a building
                // found by FindInsideBuilding.
                Building bldg = Building.FindInsideBuilding(unit, unit.Position, true);
                if(bldg != null)
                    return true;
            }
            return false;
        }

        public override void Start()
        {
            Unit unit = ScreenPlayLevel.GetPlayerSelectedUnit();
            if (unit != null)
            {
                m_bldgActor = Building.FindInsideBuilding(unit, unit.Position, true);
                if (m_bldgActor != null)
                {
                    m_bldgLayer = m_bldgActor.Layer.DrawOrder;
                    World.Instance.UpdateLayer(m_bldgActor, "TutorialTip");
                }

                // The unit's flag is raised along with the building, and its draw order is saved
                // the same way.
                m_flagActor = unit.Flag;
                m_flagLayer = m_flagActor.Layer.DrawOrder;
                World.Instance.UpdateLayer(m_flagActor, "TutorialTip");
            }
            base.Start();
        }

        public override void Stop()
        {
            if (m_bldgActor != null)
            {
                World.Instance.UpdateLayer(m_bldgActor, m_bldgLayer);
                m_bldgActor = null;
            }
            if (m_flagActor != null)
            {
                World.Instance.UpdateLayer(m_flagActor, m_flagLayer);
                m_flagActor = null;
            }
            base.Stop();
        }
    }

    public class TT_UnitSpawn : TBSTutorialTip
    {
        /// <summary>
        /// PlayerSpawned is static and is this tip's only requirement. Start resets it to false, so
        /// the tip needs a fresh spawn before it can apply again.
        /// </summary>
        public static bool PlayerSpawned { get; set; }
        Actor m_unitActor;

        public TT_UnitSpawn()
        {
            HighlightSelectedActor = false;
            HighlightTargetActor = false;
            AddText(AllResources.TT_UNITSPAWN);
        }

        public override bool HasRequirements()
        {
            return PlayerSpawned;
        }

        public override void Start()
        {
            PlayerSpawned = false;
            m_unitActor = null;
            
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if (player != null)
            {                
                const int LastSpawnCount = 5;

                // A unit is raised only when there are more than LastSpawnCount alive units, and
                // then the last one in AliveUnits is used. For example, six units raise index 5
                // and five units raise none.
                if (player.AliveUnits.Count > LastSpawnCount)
                    m_unitActor = player.AliveUnits[player.AliveUnits.Count - 1];
            }

            if (m_unitActor != null)
                World.Instance.UpdateLayer(m_unitActor, "TutorialTip");
            
            base.Start();
        }

        public override void Stop()
        {
            if (m_unitActor != null)
            {
                // The unit goes back to the "Units" layer by name, not to a saved draw order.
                World.Instance.UpdateLayer(m_unitActor, "Units");
                m_unitActor = null;
            }
            base.Stop();
        }
    }
}
