/*
 * Runs rain weather as a cycle of three stages (None, LightRain, HeavyRain) that advances on round
 * counts. Each stage change fades the actors in two named render layers and sets the "Ambient"
 * sound variable. StartGame records each layer actor's alpha so later fades can restore it.
 * StartRound advances the stage only on the host or in a local game. During heavy rain, StartTurn
 * picks one of the current player's units. DamageUnit then either queues sound, animation and
 * damage steps or runs them at once on a net client, and LightningDamage flags the map's
 * TurnStatus so a unit is struck at most once per turn. CreateNetPacket sends the stage, remaining
 * rounds, target NetID and damage.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Messaging;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.Level;

namespace TBS
{
	public class Weather_Rain : Weather
	{
        public enum Stage
        {
            None,
            LightRain,
            HeavyRain
        }

        /// <summary>
        /// LIGHTNING_DMG is used twice: it is the base strike damage, and any unit whose health is
        /// at or below it is left out of PickRandomUnit.
        /// </summary>
        private const int NUM_PARTICLES = 40;
        public const int WAIT_ROUNDS = 1;
        public const int WAIT_ROUNDS_RAND = 2;
        public const int START_WAIT_ROUNDS = 1;
        public const int LIGHTNING_ROUNDS = 1;
        public const int LIGHTNING_ROUNDS_RAND = 0;
        public const int LIGHTNING_DMG = 2;
        public const int LIGHTNING_DMG_RAND = 0;
        private const string LightRainLayerName = "LIGHT RAIN";
        private const string HeavyRainLayerName = "HEAVY RAIN";
        private const float LAYER_FADE_TIME = 3.0f;
        
        private SpriteActor m_lightning;
        private Stage m_stage;
        private int m_waitRounds;

        private Unit m_dmgUnit;

        private int m_randDmg;

        public bool ReduceMovement
        {
            get
            {
                // Movement is reduced only during the HeavyRain stage.
                return m_stage == Stage.HeavyRain;
            }
        }
        /// <summary>
        /// Maps each actor in the rain layers to the alpha it had at StartGame, so a fade-in
        /// restores it. Each actor may appear only once across the two layers, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<Actor, byte> m_actorOriginalAlphas = new Dictionary<Actor, byte>(10);
        /// <summary>
        /// Scratch list that PickRandomUnit reuses to avoid allocating; it is cleared before and
        /// after each pick.
        /// </summary>
        private List<Unit> m_pickUnitList = new List<Unit>(10);

        public Weather_Rain()
        {
            m_lightning = new SpriteActor();
            m_lightning.LoadASEFile("Anims\\EFX\\lightning.ase", true);
            m_lightning.SpriteObject.BlendEnable = false;
        }

        public override void Update(GameTime aTime)
        {
            if (Map.Instance.CurrentPage == null)
            {
                return;
            }

            // Once the one-shot lightning animation stops playing, the sprite is hidden and
            // disabled again.
            if (m_lightning.Visible)
            {
                if (m_lightning.SpriteObject.IsPlaying == false)
                {
                    m_lightning.Visible = false;
                    m_lightning.Enabled = false;
                }
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
        }

		public override void StartGame()
		{
            base.StartGame();

            m_stage = Stage.None;

            // Remember the alphas of all the actors in the rain layer
            RenderLayer layer = World.Instance.GetLayer(LightRainLayerName);
            if (layer != null)
            {
                for (int i = 0; i < layer.Renderables.Count; ++i)
                {
                    Actor actor = layer.Renderables[i] as Actor;
                    if (actor != null)
                    {
                        m_actorOriginalAlphas.Add(actor, actor.Color.A);
                    }
                }
            }
            layer = World.Instance.GetLayer(HeavyRainLayerName);
            if (layer != null)
            {
                for (int i = 0; i < layer.Renderables.Count; ++i)
                {
                    Actor actor = layer.Renderables[i] as Actor;
                    if (actor != null)
                    {
                        m_actorOriginalAlphas.Add(actor, actor.Color.A);
                    }
                }
            }

            // A negative duration makes FadeLayerActors set alpha 0 at once, so the heavy-rain
            // layer starts invisible.
            FadeLayerActors(HeavyRainLayerName, true, -1.0f);

            // The first countdown is 2 rounds: round 1 brings it to 1, and round 2 reaches 0 and
            // leaves the None stage.
            m_waitRounds = WAIT_ROUNDS_RAND;

            m_lightning.Visible = false;
            m_lightning.Enabled = false;

            World.Instance.Add(m_lightning, "Flames");
        }

		public override void StartRound()
		{
            base.StartRound();

            // Net clients do not count rounds here; only the host or a local game advances the
            // weather.
            if (World.Instance.IsNetGame && !World.Instance.NetGameManager.IsHost)
            {
                return;
            }

            m_waitRounds--;
            if (m_waitRounds <= 0)
            {
                if (m_stage == Stage.None)
                {
                    // Leaving None fades the heavy-rain layer in to its recorded alphas and fades
                    // the light-rain layer out over 3 seconds, then enters LightRain for one
                    // round.
                    FadeLayerActors(HeavyRainLayerName, false, LAYER_FADE_TIME);
                    FadeLayerActors(LightRainLayerName, true, LAYER_FADE_TIME);
                    GoToStage(Stage.LightRain, WAIT_ROUNDS);
                }
                else if (m_stage == Stage.LightRain)
                {
                    // If RandomInt has the exclusive upper bound that PickRandomUnit's indexing
                    // relies on, this gives 0 + 1, so heavy rain lasts one round. The dry spell
                    // after it lasts RandomInt(0, 3) + 1, from 1 to 3 rounds.
                    GoToStage(Stage.HeavyRain, MathUtil.RandomInt(0, LIGHTNING_ROUNDS_RAND + 1) + LIGHTNING_ROUNDS);
                }
                else if (m_stage == Stage.HeavyRain)
                {
                    GoToStage(Stage.None, MathUtil.RandomInt(0, WAIT_ROUNDS_RAND + 1) + WAIT_ROUNDS);
                }
            }
		}

        public void GoToStage(Stage s, int waitRounds)
        {
            m_stage = s;
            m_waitRounds = waitRounds;
            // These Ambient values (0.75 for heavy rain, 0.25 for light rain, 0 otherwise) match
            // what AmbientOverride returns for each stage.
            if (s == Stage.HeavyRain)
            {
                World.Instance.SoundManager.SetGlobalVariable("Ambient", 0.75f);
            }
            else if (s == Stage.LightRain)
            {
                World.Instance.SoundManager.SetGlobalVariable("Ambient", 0.25f);
            }
            else
            {
                World.Instance.SoundManager.SetGlobalVariable("Ambient", 0.0f);
            }
        }

        public override TBSNetPacket CreateNetPacket()
        {
            // A NetID of 0 is sent when no strike is pending.
            int dmgID = 0;

            if (m_dmgUnit != null)
            {
                dmgID = m_dmgUnit.NetID;
            }
            return NetPkt_WeatherRain.CreatePacket(m_stage, m_waitRounds, dmgID, m_randDmg);
        }

        public override void StartTurn()
        {
            base.StartTurn();

            if (m_stage != Stage.HeavyRain)
            {
                return;
            }

            // If we've already zapped someone this turn, then bail
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
            // A WeatherLightning bit already set in the map's TurnStatus means a strike has
            // happened this turn, so none is picked again.
            if (map != null && ((map.TurnStatus & TerritoryMap.TurnStatusFlags.WeatherLightning) == TerritoryMap.TurnStatusFlags.WeatherLightning))
            {
                return;
            }

            // Only strike units
            UnitOwner player = ScreenPlayLevel.GetPlayer();
            if (player == null)
            {
                return;
            }

            m_dmgUnit = null;

            // PickRandomUnit returns -1 when no unit qualifies; the range check also rejects any
            // index outside AliveUnits.
            int lightningIndex = PickRandomUnit(player);
            if (lightningIndex >= 0 && lightningIndex < player.AliveUnits.Count)
            {
                // RandomInt(0, 1) + 2 gives 2 damage with the current constants.
                int randDmg = MathUtil.RandomInt(LIGHTNING_DMG_RAND, LIGHTNING_DMG_RAND + 1) + LIGHTNING_DMG;
                DamageUnit(player.AliveUnits[lightningIndex], randDmg);
            }
        }

        public override void EndTurn()
        {
            base.EndTurn();
            m_dmgUnit = null;
        }

        public override void EndRound()
        {
            // If last round of heavy rain
            if (m_stage == Stage.HeavyRain && (m_waitRounds - 1) <= 0)
            {
                // end heavy rain and star light rain
                FadeLayerActors(HeavyRainLayerName, true, LAYER_FADE_TIME);
                FadeLayerActors(LightRainLayerName, false, LAYER_FADE_TIME);
            }

        	base.EndRound();
        }

        public override void EndGame()
        {
            if (m_lightning != null && m_lightning.SpriteObject != null)
            {
                // Detaches the lightning sprite from its actor and drops any pending target when
                // the game ends.
                m_lightning.SpriteObject.Actor = null;
            }

            m_dmgUnit = null;

        	base.EndGame();
        }

        private void PlayLightning()
        {
            if (m_dmgUnit != null)
            {
                //Set the lightning position to the tip of the unit
                Vector2 size = Map.Instance.CurrentPage.Size;
                Vector2 center = Map.Instance.CurrentPage.Position;

                // Calibrate the dimensions and position of the lightning for the current camera
                BoundingBox2D? extents = World.Instance.Camera.GetExtents();
                if (extents.HasValue)
                {
                    center = extents.Value.Centroid();
                    size = extents.Value.Max - extents.Value.Min;
                }

                m_lightning.Visible = true;
                m_lightning.Enabled = true;
                m_lightning.PlayAnim(0, false);
                m_lightning.Position = m_dmgUnit.Position;
                // The bolt spans from the unit up to the top edge of the view. For example, a view
                // centred at Y 0 with height 30 and a unit at Y -5 gives 15 + 5 = 20, so the
                // sprite height is 20 / 15 ≈ 1.33.
                float ypos = ((center.Y + size.Y * 0.5f - m_dmgUnit.Position.Y));

                m_lightning.Size = new Vector2(1.0f, ypos / (15.0f));
            }
        }

        public void DamageUnit(Unit u, int dmg)
        {
            m_dmgUnit = u;
            m_randDmg = dmg;

            if (m_dmgUnit != null)
            {
                // Play lightning sound
                if (World.Instance.IsNetGame && !World.Instance.NetGameManager.IsHost)
                {
                    StartTurnLightningSound(m_dmgUnit);
                    StartTurnLightningAnim(m_dmgUnit);
                    StartTurnLightningDamage(m_dmgUnit);
                }
                else
                {
                    DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.LightningSound, m_dmgUnit,
                        StartTurnLightningSound, 0.3f);
                    DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.LightningAnim, m_dmgUnit,
                        StartTurnLightningAnim, 0.6f);
                    DelegateSequencer.AddStartTurn(DelegateSequencer.StartTurnDelegateCategory.LightningDamage, m_dmgUnit,
                        StartTurnLightningDamage, 0.4f);
                }
            }
        }

        private void StartTurnLightningSound(Actor source)
        {
            World.Instance.SoundManager.PlayInGameSound("Weather_Lightning", this);
        }

        private void StartTurnLightningAnim(Actor source)
        {
            PlayLightning();
        }

        private void StartTurnLightningDamage(Actor source)
        {
            LightningDamage();
        }

        /// <summary>
        /// Damages a unit and adds a lightning shield FX to the unit
        /// </summary>
        private void LightningDamage()
        {
            if (m_dmgUnit != null)
            {
                m_dmgUnit.Damage(m_randDmg, this);

                UnitFX.AddEffect(m_dmgUnit, new UnitFX_LightningShield(m_dmgUnit));

                Switchboard.Instance.Broadcast(Messages.Weather_LightningHit);

                // Mark the map's status as having been struck by lightning
                m_dmgUnit = null;
                TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;
                if (map != null)
                {
                    map.TurnStatus |= TerritoryMap.TurnStatusFlags.WeatherLightning;
                }
            }
        }

        private void FadeLayerActors(string layerName, bool bFadeOut, float duration)
        {
            RenderLayer layer = World.Instance.GetLayer(layerName);
            if (layer == null)
            {
                return;
            }
            for (int i = 0; i < layer.Renderables.Count; ++i)
            {
                Actor actor = layer.Renderables[i] as Actor;
                if (actor != null)
                {
                    // Fading out always aims for alpha 0. Fading in restores the recorded alpha,
                    // or 255 for an actor added after StartGame. RGB is kept in both cases.
                    byte alpha = 0;
                    if (bFadeOut == false)
                    {
                        if (m_actorOriginalAlphas.ContainsKey(actor))
                        {
                            alpha = m_actorOriginalAlphas[actor];
                        }
                        else
                        {
                            alpha = 255;
                        }
                    }

                    // A duration of zero or less sets the colour at once; otherwise ChangeColorTo
                    // fades it over the given time.
                    if (duration <= 0)
                    {
                        actor.Color = new Color(actor.Color.R, actor.Color.G, actor.Color.B, alpha);
                    }
                    else
                    {
                        actor.ChangeColorTo(new Color(actor.Color.R, actor.Color.G, actor.Color.B, alpha), duration, true);
                    }
                }
            }
        }

        private int PickRandomUnit(UnitOwner player)
        {
            if (player == null)
            {
                return -1;
            }
            m_pickUnitList.Clear();

            // Sort the strikable units in descending order of health
            for (int i = 0; i < player.AliveUnits.Count; ++i)
            {
                Unit unit = player.AliveUnits[i];

                // Units that the strike could kill, Shogun units and hidden units are never
                // picked.
                if ((unit.Health <= LIGHTNING_DMG)
                    || (unit.GetArchetype() is UnitArchetype_Shogun)
                    || (unit.Visible == false))
                {
                    continue;
                }

                bool bInserted = false;
                for (int j = 0; j < m_pickUnitList.Count; ++j)
                {
                    // Each unit goes in front of the first unit with lower health, so the list
                    // runs from highest health down, and units with equal health keep their
                    // AliveUnits order.
                    if (m_pickUnitList[j].Health < unit.Health)
                    {
                        m_pickUnitList.Insert(j, unit);
                        bInserted = true;
                        break;
                    }
                }
                if (bInserted == false)
                {
                    m_pickUnitList.Add(unit);
                }
            }

            if (m_pickUnitList.Count <= 0)
            {
                return -1;
            }

            // Find all the units that share the leading health value
            int numSmallestUnits = 0;
            int smallestHealth = -1;
            for (int i = 0; i < m_pickUnitList.Count; ++i)
            {
                if (smallestHealth != -1 && m_pickUnitList[i].Health != smallestHealth)
                {
                    break;
                }

                smallestHealth = m_pickUnitList[i].Health;
                numSmallestUnits++;
            }

            // Pick one of those units at random
            int index = MathUtil.RandomInt(0, numSmallestUnits);
            // The chosen unit is turned back into its index in AliveUnits, which is what StartTurn
            // uses.
            index = player.AliveUnits.IndexOf(m_pickUnitList[index]);

            m_pickUnitList.Clear();

            return index;
        }

		public override float AmbientOverride()
		{
			// -1 is returned when there is no rain; the rain stages return the same levels that
			// GoToStage gives the Ambient variable.
			return m_stage == Stage.LightRain ? 0.25f : m_stage == Stage.HeavyRain ? 0.75f : -1;
		}
    }
}
