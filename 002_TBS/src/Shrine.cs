/*
 * Runs hauntable shrine buildings: once a team occupies one, it tints its effects to that team,
 * queues turn-start effects through DelegateSequencer and links the units it summons back to
 * itself through Unit.Shrine. OnHaunted sets the auto-summon flags and queues StartTurnSummonFX.
 * Update queues it again whenever a summon is needed but none is queued, and StartTurnSummonFX
 * clears both flags. OnLost kills the units linked to the shrine and credits the team that took it
 * over. CleansingShrine turns off summoning and buying; at each turn start it gathers enemies near
 * its haunt point and queues its damage action, using one radius preview shared by every instance
 * and registered by StaticStartGame.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Polenter.Serialization;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Util;
using AngelXNA.UI;

namespace TBS
{	
	/// <summary>
	/// Shrine is a building that takes orders; it can be ordered only while selected and while
	/// CanPurchase passes.
	/// </summary>
	[APTSizeConstrainProportionAttribute(false)]
	public class Shrine : BuildingHauntable, IOrderExecutor
	{
		/// <summary>
		/// Created only outside the editor, so it can be null. The same actor plays the poof, haunt
		/// and spawn effects, and Update keeps it visible only while its sprite is playing.
		/// </summary>
		protected SpriteActor				m_fxActor;
		/// <summary>
		/// Created lazily in AddedToWorld outside the editor; hidden while a team holds the shrine
		/// and shown again in OnLost.
		/// </summary>
		protected FireflyActor				m_fireflyActor;

		/// <summary>
		/// Set by OnHaunted for a local owner with a summon archetype, and cleared by
		/// StartTurnSummonFX.
		/// </summary>
		private bool						m_bNeedsAutoSummon;
		/// <summary>
		/// True while a StartTurnSummonFX call is queued, so Update does not queue a second one.
		/// </summary>
		private bool						m_bDlgSummonTrig;

		public override bool FlipImage
		{
			get { return base.FlipImage; }
			set
			{
				// Acts only on a change; it keeps the sign of Size.X matched to the flip, so
				// flipping a 23-wide shrine makes Size.X -23.
				if (base.FlipImage != value)
				{
					base.FlipImage = value;
					if (value)
						Size = new Vector2(-Math.Abs(Size.X), Size.Y);
					else
						Size = new Vector2(Math.Abs(Size.X), Size.Y);
				}
			}
		}

		public override Vector2 Size
		{
			get
			{
				// During a save the value reported is m_origSize instead of the live size, whose X
				// sign FlipImage may have changed.
				if (ScreenPlayLevel.IsSaving)
					return m_origSize;
				return base.Size;
			}
			set { base.Size = value; }
		}

		/// <summary>
		/// The base gets a ShrineAnimSM. The size starts at 23 by 23, and the effect actor and
		/// SelectedFX are set up only outside the editor.
		/// </summary>
		public Shrine() : base(new ShrineAnimSM())
		{			
			m_bCollisionAboveMap = true;
			
			Size = new Vector2(23, 23);
			if(World.Instance.IsEditor == false)
			{
				m_fxActor = new SpriteActor();
				m_fxActor.LoadASEFile("Anims/EFX/new_poof.ase", true);
				SelectedFX.Init();
			}
		}
				

		/// <summary>
		/// Scans the owning team's alive units for one whose Shrine is this one. It returns false
		/// when there is no owning team (Max) or no owner in that slot.
		/// </summary>
		public bool HasSummonedMonk()
		{
			if (m_owningTeam == UnitArchetype.TeamColor.Max)
				return false;

			UnitOwner owner = UnitOwner.Players[(int)m_owningTeam];
			if (owner == null)
				return false;
			
			for (int i = 0; i < owner.AliveUnits.Count; i++ )
			{
				Unit checkUnit = owner.AliveUnits[i];
				if (checkUnit != null && checkUnit.Shrine == this)
					return true;
			}
			return false;
		}		
		/// <summary>
		/// TeamColor.Max is treated as no owning team here and yields null; any other colour
		/// indexes UnitOwner.Players.
		/// </summary>
		public UnitOwner GetOwner()
		{
			if (m_owningTeam == UnitArchetype.TeamColor.Max)
				return null;
			return UnitOwner.Players[(int)m_owningTeam];
		}

		[ExcludeFromSerialization]
		[XmlIgnore]
		[Browsable(false)]
		public bool IsOrderable
		{
			get { return m_bSelected && CanPurchase(); }
		}
		[ExcludeFromSerialization]
		[XmlIgnore]
		[Browsable(false)]
		public bool IsExecutingOrder 
		{ 
			get; 
			set; 
		}
		[XmlIgnore]
		[Browsable(false)]
		[ExcludeFromSerialization]
		public bool AcceptsMultipleOrders
		{
			get { return true; }
		}

		public bool NeedsAutoSummon 
		{
			get { return m_bNeedsAutoSummon; }
			set { m_bNeedsAutoSummon = value; }
		}


		/// <summary>
		/// Moves one eighth of the width sideways and a quarter of the height up. For example, an
		/// unflipped 23 by 23 shrine at (100, 50) gives (102.875, 44.25); the flipped branch
		/// subtracts the same width product.
		/// </summary>
		public Vector2 GetSpawnPosition()
		{
			Vector2 vec;
			if (FlipImage)
				vec = new Vector2(Position.X - Size.X * 0.125f, Position.Y - Size.Y * 0.25f);
			else
				vec = new Vector2(Position.X + Size.X * 0.125f, Position.Y - Size.Y * 0.25f);
			return vec;
		}

		/// <summary>
		/// When the shrine starts the game owned, it hides the fireflies, tints the poof and the
		/// body with the team colours, and shows the haunted idle animation.
		/// </summary>
		public override void StartGame()
		{
			base.StartGame();
			if (m_owningTeam != UnitArchetype.TeamColor.Max)
			{
				if (m_fireflyActor != null)
				{
					m_fireflyActor.Visible = false;
					m_fireflyActor.Enabled = false;
				}
				TintPoof(m_fxActor, m_owningTeam);
				TintColorBlendMode(UnitArchetype.s_effectsTints[(int)m_owningTeam], AngelXNA.Actors.SpritePart.ColorBlendMode.Overlay);
				m_animSM.GoToState("haunted_idle");
			}
		}

		/// <summary>
		/// Detaches both effect sprites from their actors and resets the shrine tint to white.
		/// </summary>
		public override void EndGame()
		{
			base.EndGame();
			if (m_fxActor != null && m_fxActor.SpriteObject != null)
				m_fxActor.SpriteObject.Actor = null;
			if (m_fireflyActor != null && m_fireflyActor.SpriteObject != null)
				m_fireflyActor.SpriteObject.Actor = null;
			Tint(Color.White);
		}
		public override void Select()
		{
			base.Select();
			// Points the shared selection effect at this shrine; Deselect clears it with null.
			SelectedFX.Instance.SetShrine(this);
		}
		public override void Deselect()
		{
			base.Deselect();
			SelectedFX.Instance.SetShrine(null);
		}

		/// <summary>
		/// Does nothing without an occupier and an owning team. A local owner whose shrine has a
		/// summon archetype gets the summon effect queued at 0.75; any other case gets the haunt
		/// poof queued at 0.5.
		/// </summary>
		public override void OnHaunted()
		{
			if (m_occupier == null || m_owningTeam == UnitArchetype.TeamColor.Max)
				return;

			TintPoof(m_fxActor, m_owningTeam);
			TintColorBlendMode(UnitArchetype.s_effectsTints[(int)m_owningTeam], AngelXNA.Actors.SpritePart.ColorBlendMode.Overlay);
			m_animSM.GoToState("haunted_idle");

			UnitOwner owner = m_occupier.GetOwner();
			bool bDelaySummon = false;
			// Remote owners never queue the summon here, so only the local side spawns the unit.
			if (owner.IsRemote == false)
			{
				UnitArchetype summonArch = GetSummonArchetype();
				if (summonArch != null)
				{
					m_bNeedsAutoSummon = true;
					bDelaySummon = true;
					// Marks the summon as queued so Update does not add a second delegate.
					m_bDlgSummonTrig = true;
					DelegateSequencer.AddStartTurn(
						DelegateSequencer.StartTurnDelegateCategory.Summon, this,
						StartTurnSummonFX,
						0.75f);
				}
			}
			if (bDelaySummon == false)
			{
				DelegateSequencer.AddStartTurn(
					DelegateSequencer.StartTurnDelegateCategory.Summon, this,
					// Call poof after half a second.
					StartTurnHauntFX,
					0.5f);
			}
			
			if (m_fireflyActor != null)
			{
				m_fireflyActor.Visible = false;
				m_fireflyActor.Enabled = false;
			}
		}

		/// <summary>
		/// Does nothing for a null actor. Every part whose file name contains either poof part name
		/// takes the team's poof colour.
		/// </summary>
		public static void TintPoof(SpriteActor s, UnitArchetype.TeamColor teamColor)
		{
			if (s == null)
				return;

			Color tintColor = GetPoofColor(teamColor);

			s.TintPartsMatching(tintColor, "FX\\flameball_grey");
			s.TintPartsMatching(tintColor, "FX\\smokeball_soft");
		}
		/// <summary>
		/// Returns a fixed colour for each team; Blue and Kurokawa share one blue, and any other
		/// team gets white.
		/// </summary>
		private static Color GetPoofColor(UnitArchetype.TeamColor teamColor)
		{
			Color tintColor = Color.White;
			if (teamColor == UnitArchetype.TeamColor.Shogun)
				tintColor = new Color(47, 47, 47);
			else if (teamColor == UnitArchetype.TeamColor.Red)
				tintColor = new Color(236, 0, 0);
			else if (teamColor == UnitArchetype.TeamColor.Blue || teamColor == UnitArchetype.TeamColor.Kurokawa)
				tintColor = new Color(0, 71, 182);
			else if (teamColor == UnitArchetype.TeamColor.Yellow)
				tintColor = new Color(203, 203, 0);
			else if (teamColor == UnitArchetype.TeamColor.Green)
				tintColor = new Color(0, 231, 0);
			else if (teamColor == UnitArchetype.TeamColor.Oni)
				tintColor = new Color(72, 64, 108);
			else if (teamColor == UnitArchetype.TeamColor.Purple)
				tintColor = new Color(103, 24, 147);
			return tintColor;
		}
		
		/// <summary>
		/// The widget version runs the same substring tint over the widget's sprite.
		/// </summary>
		public static void TintPoof(UISpriteWidget s, UnitArchetype.TeamColor teamColor)
		{
			if (s == null)
				return;

			Color tintColor = GetPoofColor(teamColor);

			TintPartsMatching(s.SpriteObject, tintColor, "FX\\flameball_grey");
			TintPartsMatching(s.SpriteObject, tintColor, "FX\\smokeball_soft");
		}
		/// <summary>
		/// Substring match: every part whose data file name contains partName is tinted, not only
		/// the first; a null sprite is ignored.
		/// </summary>
		private static void TintPartsMatching(Sprite s, Color tintColor, string partName)
		{
			if (s == null)
				return;
			for (int p = 0; p < s.Parts.Count; p++)
			{
				SpritePart part = s.Parts[p];
				if (part.Data.FileName.IndexOf(partName) >= 0)
					part.Tint = tintColor;
			}
		}
		/// <summary>
		/// The effect moves to the flame offset every time, but the poof and the flame actor appear
		/// only while a team owns the shrine.
		/// </summary>
		private void StartTurnHauntFX(Actor source)
		{
			m_fxActor.Position = Position + m_flameOffset;
			if (m_owningTeam != UnitArchetype.TeamColor.Max)
			{
				m_fxActor.PlayAnim("POOF", false);
				AddFlameActor(true);
			}
		}
		
		/// <summary>
		/// With no summon archetype it returns before touching the flags. Otherwise it clears both
		/// flags whether or not SpawnUnit returns a unit, so a failed spawn is not retried by
		/// Update.
		/// </summary>
		private void StartTurnSummonFX(Actor source)
		{
			UnitArchetype summonArch = GetSummonArchetype();
			if (summonArch == null)
				return;
			
			Vector2 pos = GetSpawnPosition();
			// Tries a clear spot at the full unit collision radius, then at half of it. If both
			// fail, pos is reset, since the ref search may have moved it.
			if (((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD) == false
			 && ((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD * 0.5f) == false)
			{
				pos = GetSpawnPosition();
			}
			Unit summoned = m_occupier.GetOwner().SpawnUnit(summonArch, pos, this);
			
			if (summoned != null)
			{
				// This link is what HasSummonedMonk and OnLost look for.
				summoned.Shrine = this;
				OnSpawn(summoned);
			}			

			m_bNeedsAutoSummon = false;  // stop the autosummon process!
			m_bDlgSummonTrig = false;      // reset the delegate trigger
			// restore flame
			AddFlameActor(true);
		}
		/// <summary>
		/// Virtual so derived shrines can change the spawn effect; no team (Max) leaves the effect
		/// positioned but not playing.
		/// </summary>
		protected virtual void PlaySpawnFX(Vector2 pos, UnitArchetype.TeamColor team)
		{
			m_fxActor.Position = pos;
			if (team != UnitArchetype.TeamColor.Max)
				m_fxActor.PlayAnim("Summoned Unit", false);
		}
		/// <summary>
		/// Plays the effect at the unit with the unit's own team colour, then the gong, then the
		/// summon animation.
		/// </summary>
		public override void OnSpawn(Unit spawned)
		{
			PlaySpawnFX(spawned.Position, spawned.GetOwner().TeamColor);
			World.Instance.SoundManager.PlayInGameSound("2D_GongSummonUnit", spawned);
			m_animSM.GoToState("summon");
		}
		/// <summary>
		/// When the shrine is lost without leaving the world and its old team exists, each alive
		/// unit linked to it dies. The new team, if present, gets a Kills stat; if it is a
		/// UnitOwner_Player, it also gets campaign progress, SummonSteals and the achievement. The
		/// fireflies and idle animation then return before the base runs.
		/// </summary>
		public override void OnLost(bool bRemovingFromWorld, UnitArchetype.TeamColor newTeamColor)
		{
			if (bRemovingFromWorld == false && m_owningTeam != UnitArchetype.TeamColor.Max && UnitOwner.Players[(int)m_owningTeam] != null)
			{
				// Kill the summoned unit.
				foreach( Unit u in UnitOwner.Players[(int)m_owningTeam].AliveUnits )
				{
					if (u != null && u.Shrine == this)
					{
						World.Instance.SoundManager.PlayInGameSound("DeathGong", u);
						u.Die(true /* the owner knows */);
						
						// figure out which team caused the take over,
						if (newTeamColor != UnitArchetype.TeamColor.Max && UnitOwner.Players[(int)newTeamColor] != null)
						{
							if (UnitOwner.Players[(int)newTeamColor].StatManager != null)
								UnitOwner.Players[(int)newTeamColor].StatManager.Add("Kills");
							// achievement
							if (UnitOwner.Players[(int)newTeamColor] is UnitOwner_Player)
							{
								if (ScreenPlayLevel.InCampaignMode)
									((TerritoryMap)AngelXNA.Level.Map.Instance.CurrentPage).GoldSkullProgress.OnMonkShrineDeath(u);
								UnitOwner.Players[(int)newTeamColor].StatManager.Add("SummonSteals");
								AchievementManager.Instance.AwardAchievement(AchievementType.KILL_MONK_WITH_SHRINE, UnitOwner.Players[(int)newTeamColor].TBSPlayer);
							}
						}
					}
				}
			}
			if (m_fireflyActor != null)
			{
				m_fireflyActor.Visible = true;
				m_fireflyActor.Enabled = true;
			}
			m_animSM.GoToState("idle");
			base.OnLost(bRemovingFromWorld, newTeamColor);
		}

		/// <summary>
		/// The effect shows only while its animation plays. A summon that is needed but not queued,
		/// for example when NeedsAutoSummon is set through the property, is queued here at 0.75.
		/// </summary>
		public override void Update(GameTime aTime)
		{
			base.Update(aTime);

			if (m_fxActor != null)
				m_fxActor.Visible = m_fxActor.SpriteObject.IsPlaying;
			if (m_bNeedsAutoSummon == true && m_bDlgSummonTrig == false)
			{
				m_bDlgSummonTrig = true;
				DelegateSequencer.AddStartTurn(
					DelegateSequencer.StartTurnDelegateCategory.Summon, this,
					StartTurnSummonFX,
					0.75f);
			}
		}

		/// <summary>
		/// Override to create a shrine whose summoned guys can be changed to a different unit type!
		/// </summary>
		public virtual UnitArchetype	GetSummonArchetype()
		{
			return null;
		}

		// Each player gets a shrine with a different unit.
		public virtual UnitArchetype[] GetPurchaseArchetypes(UnitOwner player)
		{ 
			// Non-team players get null. Others get their row of s_purchaseArchetypes, picked by
			// MapPlacement, so the four rows cover placements 0 to 3.
			if(player == null || IsTeamOwned(player) == false)
				return null; 
			return s_purchaseArchetypes[player.MapPlacement];
		}

		/// <summary>
		/// True when the owning team is the player's own colour, a teammate's colour or a dynamic
		/// ally's colour.
		/// </summary>
		public bool IsTeamOwned(UnitOwner player)
		{
			if (player == null)
				return false;
			if (player.TeamColor == m_owningTeam)
				return true;
			for (int t = 0; t < player.Teammates.Count; t++)
			{
				if (player.Teammates[t].TeamColor == m_owningTeam)
					return true;
			}
			for (int t = 0; t < player.DynamicAllies.Count; t++)
			{
				if (player.DynamicAllies[t].TeamColor == m_owningTeam)
					return true;
			}
			return false;
		}
		public virtual UnitArchetype[] GetSummonArchetypes()
		{
			return null;
		}
		/// <summary>
		/// One row per map placement, each holding that player's infantry, cavalry and archer
		/// archetypes.
		/// </summary>
		private static UnitArchetype[][] s_purchaseArchetypes = new UnitArchetype[][]
		{
			new UnitArchetype[] { UnitArchetypes.P1Infantry, UnitArchetypes.P1Cavalry, UnitArchetypes.P1Archer },
			new UnitArchetype[] { UnitArchetypes.P2Infantry, UnitArchetypes.P2Cavalry, UnitArchetypes.P2Archer },
			new UnitArchetype[] { UnitArchetypes.P3Infantry, UnitArchetypes.P3Cavalry, UnitArchetypes.P3Archer },
			new UnitArchetype[] { UnitArchetypes.P4Infantry, UnitArchetypes.P4Cavalry, UnitArchetypes.P4Archer },
		};
		
		/// <summary>
		/// The firefly is placed here, and CleansingShrine measures its damage radius from this
		/// point.
		/// </summary>
		public override Vector2 GetHauntPosition()
		{
			return Position;
		}
		/// <summary>
		/// Puts the effect on the Flames layer and creates the firefly once outside the editor. The
		/// firefly is added at the shrine's draw order, and its loop starts at a random time so
		/// several shrines do not flicker in step.
		/// </summary>
		public override void AddedToWorld()
		{
			base.AddedToWorld();
			if(m_fxActor != null)
				World.Instance.Add(m_fxActor, "Flames");
			
			if( m_fireflyActor == null && !World.Instance.IsEditor )
			{
				m_fireflyActor	= new FireflyActor(this);				
				m_fireflyActor.LoadASEFile("Anims/Firefly_1.ase", true);
			}
			
			if( m_fireflyActor != null )
			{
				m_fireflyActor.m_owner = this;
				World.Instance.Add( m_fireflyActor, DrawOrder );
				
				m_fireflyActor.Position =
					GetHauntPosition();
				m_fireflyActor.PlayAnim( 0, true );
				m_fireflyActor.SpriteObject.GetCurrentAnim().SetTime( 
					MathUtil.RandomFloat(m_fireflyActor.SpriteObject.Anims[0].GetDuration()));
				BoundingBox2D box = m_fireflyActor.BoundingBox;
			}
		}
		/// <summary>
		/// Removes both actors and unlinks the firefly's owner; the firefly object is kept, so
		/// adding the shrine again reuses it.
		/// </summary>
		public override void RemovedFromWorld()
		{
			base.RemovedFromWorld();
			if(m_fxActor != null)
				World.Instance.Remove(m_fxActor);
			
			if( m_fireflyActor != null )
			{
				World.Instance.Remove( m_fireflyActor );
				m_fireflyActor.m_owner = null;
			}
		}

		/// <summary>
		/// Requires a local player who counts as team owner, at least one order left, and an
		/// archetype with a positive cost within free rice (Rice minus RicePromisedForAlliance).
		/// For example, 150 rice with 60 promised leaves 90, so a cost of 80 passes and 100 fails.
		/// </summary>
		public bool CanPurchase()
		{
			UnitOwner player = ScreenPlayLevel.GetPlayer();
			if (player == null || IsTeamOwned(player) == false ||
				ScreenPlayLevel.GetOrdersRemaining() <= 0)
				return false;

			UnitArchetype[] arches = GetPurchaseArchetypes(player);
			if (arches == null)
				return false;
			for (int u = 0; u < arches.Length; u++)
			{
				if (arches[u].m_purchaseCost > 0 &&
					arches[u].m_purchaseCost <= player.Rice - player.RicePromisedForAlliance)
					return true;
			}
			return false;
		}
		/// <summary>
		/// The base version only plays a sound; derived shrines can override it.
		/// </summary>
		public virtual void Purchase()
		{
			World.Instance.SoundManager.PlayInGameSound("2D_MenuCancel", this);
		}
		public void OnOrderIssue()
		{
		}
		public void OnOrderCancel()
		{
		}


		/// <summary>
		/// Records this shrine as the last ordered and refreshes the button hints before marking
		/// the order as running; OrderExecuteStop clears the mark.
		/// </summary>
		public void OrderExecuteStart()
		{
			ScreenPlayLevel.SetLastOrdered(this);
			ButtonHints.Instance.ForceButtonReBounce();

			IsExecutingOrder = true;
		}
		public void OrderExecuteStop()
		{
			IsExecutingOrder = false;
		}
		/// <summary>
		/// Each action list is null, so the shrine offers no unit actions.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		[ExcludeFromSerialization]
		public UnitAction[] PrimaryActions
		{
			get { return null; }
		}
		[Browsable(false)]
		[ExcludeFromSerialization]
		[XmlIgnore]
		public UnitAction[] SecondaryActions
		{
			get { return null; }
		}
		[Browsable(false)]
		[XmlIgnore]
		[ExcludeFromSerialization]
		public UnitAction[] TertiaryActions
		{
			get { return null; }
		}
		[Browsable(false)]
		[ExcludeFromSerialization]
		[XmlIgnore]
		public UnitAction[] CancelActions
		{
			get { return null; }
		}



		#region ANIMATIONS
		/// <summary>
		/// Holds four states: idle, haunted_idle, summon (a one-off custom play) and summonable.
		/// The keys differ from the animation names they play.
		/// </summary>
		public class ShrineAnimSM : AnimStateMachine
        {
            public ShrineAnimSM()
            {
                AnimState idleState = new AnimState_Idle("Idle");
                AddState("idle", idleState);

				idleState = new AnimState_Idle("Haunted_idle");
				AddState("haunted_idle", idleState);
                
                AnimState_PlayCustom summonState = new AnimState_PlayCustom("SUMMON");
                AddState("summon", summonState);
                AnimState_Idle summonableState = new AnimState_Idle("SUMMONABLE");

                AddState("summonable", summonableState);
            }

            /// <summary>
            /// Chooses summonable only when the local player's own colour owns the shrine, purchase
            /// archetypes exist and free rice is at least 100. Otherwise it picks haunted_idle when
            /// a team owns the shrine, and idle when none does. With 130 rice and 40 promised, 90
            /// is free, so the result is haunted_idle.
            /// </summary>
            public override AnimState GetDefaultState()
            {
                Shrine owner = Owner as Shrine;
                UnitOwner player = ScreenPlayLevel.GetPlayer();
                if (owner.GetPurchaseArchetypes(player) != null &&
					player != null && player.TeamColor == owner.OwningTeam &&
                     player.Rice - player.RicePromisedForAlliance >= 100)
                {
                    return GetState("summonable");
                }
                if (owner.OwningTeam != UnitArchetype.TeamColor.Max)
                    return GetState("haunted_idle");
                
                return GetState("idle");
            }
        }

		#endregion

		/// <summary>
		/// Sorts just before its owner by subtracting 0.01 from the owner's sort order.
		/// </summary>
		public class FireflyActor : SpriteActor
		{
			public Actor m_owner;

			public FireflyActor(Actor owner) : base()
			{
				m_owner = owner;
			}
			
			public override float SortOrder
			{
				get
				 { 
					 return m_owner.SortOrder - 0.01f;
				}
			}
		}
	}

	/// <summary>
	/// A shrine that damages enemies near it each turn and never summons or sells units.
	/// </summary>
	[APTSizeConstrainProportionAttribute(true)]
	[APTExport]
	[APTCategory("HauntBuildings")]
	public class CleansingShrine : Shrine
	{
		/// <summary>
		/// Measured from the haunt position in world units; the preview circle is 2 * 30 = 60
		/// across.
		/// </summary>
		public const float DAMAGE_RADIUS	= 30;
		public const int DAMAGE				= 1;

		/// <summary>
		/// Queued at turn start when targets exist; its Shrine is set in the constructor.
		/// </summary>
		private UnitAction_CleansingShrineDmg	m_action = new UnitAction_CleansingShrineDmg();
		/// <summary>
		/// Rebuilt from empty on every StartTurn and exposed as the action's target list through
		/// Enemies.
		/// </summary>
		private List<Unit>						m_enemies = new List<Unit>(10);

		/// <summary>
		/// Shared by every CleansingShrine and created by the first constructor run outside the
		/// editor.
		/// </summary>
		private static RadiusActor				s_targetRadiusPreviewActor;
		private static RadiusProxy				s_targetRadiusPreviewProxy;

		private AngelXNA.Actors.SpritePart		m_crystalBallPart = null;

		public override bool					IsSelectable { get { return true; } }

		public List<Unit> Enemies
		{
			get { return m_enemies; }
		}
		public UnitAction_CleansingShrineDmg Action
		{
			get { return m_action; }
		}
		public override float SortOrder
		{
			get { return Position.Y + 1.5f; }
		}
		/// <summary>
		/// StartTurn sets this to true when it queues the damage action.
		/// </summary>
		public bool DamageThisTurn { get; set; }

		public CleansingShrine()
		{
			m_action.Shrine = this;
			AIResourceValue = 140;
			LoadASEFile("Anims\\Buildings\\Cleansing_Shrine.ase", true);
			PlayAnim("Idle", true);
			// Registers the attack state under the key attack, playing ATTACK_rush.
			AnimState attackAnim = new AnimState_Idle("ATTACK_rush");
			m_animSM.AddState("attack", attackAnim);
			m_terType = Terrain.Types.CLEANSINGSHRINE;
			// Overriden default
			m_selectOffset = new Vector2() { X = 2.5f, Y = 3.25f };

			if (World.Instance.IsEditor == false)
			{
				if (s_targetRadiusPreviewActor == null)
				{
					s_targetRadiusPreviewActor = new RadiusActor(
						Unit.GetActionRadiusColor(UnitAction.Types.ATTACK), // color
						"Units\\radius_dotted",
						"white",
						0, 
						4, // frequency - higher num means slower speed
						32);
					s_targetRadiusPreviewActor.RotateSpeed = -0.13f;
					s_targetRadiusPreviewActor.Visible = false;
				}
				if (s_targetRadiusPreviewProxy == null)
				{
					s_targetRadiusPreviewProxy = new RadiusProxy();
					s_targetRadiusPreviewProxy.SourceActor = s_targetRadiusPreviewActor;
					s_targetRadiusPreviewProxy.ProxyAlpha = 0.5f;
				}
			}
		}

		/// <summary>
		/// Returning null here and for purchases means CanPurchase and IsOrderable stay false and
		/// the default animation never becomes summonable.
		/// </summary>
		public override UnitArchetype GetSummonArchetype()
		{
			return null;
		}

		public override UnitArchetype[] GetPurchaseArchetypes(UnitOwner player)
		{
			return null;
		}
		/// <summary>
		/// Clears last turn's targets, then scans only when the local player's team owns the shrine
		/// and no mid-turn save is loading. Opponents who are also dynamic allies are skipped.
		/// </summary>
		public override void StartTurn()
		{
			base.StartTurn();

			m_enemies.Clear();
			UnitOwner owner = ScreenPlayLevel.GetPlayer();
			// Don't scan enemies if we're loading in the middle of the player's turn.
			if (OwningTeam != UnitArchetype.TeamColor.Max && owner != null && 
				owner.TeamColor == OwningTeam &&
				ScreenPlayLevel.IsLoadingSaveMidTurn() == false)
			{
				for (int i = 0; i < owner.Opponents.Count; i++)
				{
					if (owner.DynamicAllies.Contains(owner.Opponents[i]))
						continue;
					for (int j = 0; j < owner.Opponents[i].AliveUnits.Count; j++)
					{
						Unit enemy = owner.Opponents[i].AliveUnits[j];

						// The test is inclusive: with the haunt point at (0, 0), an enemy at (18,
						// 24) is exactly 30 away and still counts.
						if (enemy != null &&
							(enemy.Position - GetHauntPosition()).Length() <= DAMAGE_RADIUS)
						{
							// A unit standing exactly on the haunt point is taken without a
							// line-of-attack test. Otherwise, the owner's first alive unit stands
							// in as the attacker; with no alive unit, there is no attacker and only
							// the level line is tested.
							if (GetHauntPosition() == enemy.Position + enemy.CollisionOffset ||
								Unit.TestAttackCollision(
									Position, owner.AliveUnits.Count > 0 ? owner.AliveUnits[0] : null, enemy, true, this,
									out Vector2 unused))
							{
								m_enemies.Add(enemy);
							}
						}
					}
				}			
			}
			// An empty list queues nothing and leaves DamageThisTurn as it was.
			if (m_enemies.Count > 0)
			{
				DamageThisTurn = true;
				DelegateSequencer.AddStartTurn(
					DelegateSequencer.StartTurnActionCategory.CleansingShrine, this, m_action);
			}
		}

		/// <summary>
		/// Sizes the shared preview to 60 by 60 at this shrine. The outline is the attack colour at
		/// half strength and the fill is half of that again, a quarter in all.
		/// </summary>
		public override void Select()
		{
			base.Select();
			s_targetRadiusPreviewActor.Size				= new Vector2(DAMAGE_RADIUS * 2, DAMAGE_RADIUS * 2);
			s_targetRadiusPreviewActor.Position			= Position;
			s_targetRadiusPreviewActor.Color			= Color.Multiply(Unit.GetActionRadiusColor(UnitAction.Types.ATTACK), 0.5f);
			s_targetRadiusPreviewActor.FillColor		= Color.Multiply(s_targetRadiusPreviewActor.Color, 0.5f);
			s_targetRadiusPreviewActor.Visible			= true;
			s_targetRadiusPreviewActor.SkipColorChange();
            World.Instance.SoundManager.PlayInGameSound("Select_CleansingShrine", this);
		}
		/// <summary>
		/// Hides the shared preview, even though another shrine may have shown it.
		/// </summary>
		public override void Deselect()
		{
			base.Deselect();
			s_targetRadiusPreviewActor.Visible			= false;
		}

		/// <summary>
		/// Haunt collision is built after the base physics and torn down before it, in mirrored
		/// order.
		/// </summary>
		public override void CreatePhysics()
		{
			base.CreatePhysics();		
			CreateHauntCollision();
		}
		public override void DestroyPhysics()
		{
			DestroyHauntCollision();
			base.DestroyPhysics();
		}

		public override string GetInfoString()
		{
			return Properties.AllResources.DLG_GAMEINFO_CLEANSINGSHRINE;
		}
		/// <summary>
		/// A null Layer marks the preview as not yet in the world, so it is added only once per
		/// game.
		/// </summary>
		public static void StaticStartGame()
		{
			if (s_targetRadiusPreviewActor != null && s_targetRadiusPreviewActor.Layer == null)
			{
				s_targetRadiusPreviewActor.Visible			= false;
				World.Instance.Add(s_targetRadiusPreviewActor, "TargetHighlights");
				World.Instance.Add(s_targetRadiusPreviewProxy, "Flames");
			}
		}
		/// <summary>
		/// Resets Layer to null after removal so the next StaticStartGame adds the preview again.
		/// </summary>
		public static void StaticEndGame()
		{
			if (s_targetRadiusPreviewActor != null && s_targetRadiusPreviewActor.Layer != null)
			{
				World.Instance.Remove(s_targetRadiusPreviewActor);
				s_targetRadiusPreviewActor.Layer = null;
				World.Instance.Remove(s_targetRadiusPreviewProxy);
			}
		}

		/// <summary>
		/// After the base haunt handling, tints the glow part with the owning team's effect colour.
		/// </summary>
		public override void OnHaunted()
		{
			base.OnHaunted();
			if (m_owningTeam == UnitArchetype.TeamColor.Max)
				return;

			TintPartsMatching(
				UnitArchetype.s_effectsTints[(int)m_owningTeam],
				"Buildings\\Cleansing Shrine\\Shisaa_glow");
		}
		/// <summary>
		/// Applies the same glow tint for a shrine that starts owned, and caches the crystal ball
		/// part for lightning.
		/// </summary>
		public override void StartGame()
		{
			base.StartGame();
			if (m_owningTeam != UnitArchetype.TeamColor.Max)
			{
				TintPartsMatching(
					UnitArchetype.s_effectsTints[(int)m_owningTeam],
					"Buildings\\Cleansing Shrine\\Shisaa_glow");
			}
			if (m_crystalBallPart == null)
			{
				m_crystalBallPart = SpriteObject.FindPart("Buildings\\Cleansing Shrine\\crystalball");
			}
        }
		/// <summary>
		/// Returns the crystal ball's part offset from the shrine position; before StartGame caches
		/// it, or when the part is missing, it falls back to the haunt position.
		/// </summary>
		public Vector2 GetLightningAttackPos()
		{
			if (m_crystalBallPart != null)
			{
				return m_crystalBallPart.Position + Position;
			}
			return GetHauntPosition();
		}
		/// <summary>
		/// Drops the cached part so the next StartGame looks it up again.
		/// </summary>
		public override void EndGame()
		{
			base.EndGame();
			m_crystalBallPart = null;
		}
	}
}
