using System;
using System.Collections.Generic;
using System.Linq;
#if DROID
using Android.Util;
#endif
using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.Level;
using AngelXNA.PlacementTool;
using AngelXNA.UI;
using AngelXNA.Messaging;
using AngelXNA.Input;
using AngelXNA.Util;
using AngelXNA.Infrastructure;
using TBS.Properties;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Infrastructure.Storage;
using System.IO;
using Touch = AngelXNA.Input.GestureManager.Touch;
#if DROID
using TBS.Droid;
#endif

namespace TBS
{
	/// <summary>
	/// Base screen for game levels.  Should handle the logic for the main Screen game play loop
	/// </summary>
	public partial class ScreenPlayLevel : Screen, IMessageListener, IGestureListener
	{
		public override bool TouchDoDoubleTap(Touch touch)
		{
			if (!AllowInput())
			{
				return false;
			}

			bool bRet = false;

			Vector2 screenCoordinates = touch.curPos;
			Unit selUnit = GetSelectedUnit();
			bool bTargeting = selUnit != null && selUnit.GetMode() == Unit.Modes.TARGET_SELECT;

			Shrine selShrine = PickSelectable(screenCoordinates) as Shrine;
			if (selShrine != null)
			{
				if (AttemptShrinePurchase(selShrine))
				{
					return true;
				}
				else if (selShrine == GetSelected() as Shrine)
				{
					World.Instance.GameManager.AddDialog(DialogShrineInfo.Create(selShrine, GetCurrentPlayer()));
					return true;
				}
			}

			if (!bTargeting)
			{
				bRet = ConfirmedClick(screenCoordinates, false, true, null);
			}
			else if (selUnit != null && selUnit.IsExecutingOrder && selUnit.GetMode() == Unit.Modes.TARGET_SELECT)
			{
				if (TargetClick(selUnit, touch.origin, true))
				{
					bRet = true;
				}
				else
				{
					Vector2 targetPos = World.Instance.Camera.ScreenToWorld(screenCoordinates);
					float dist = (targetPos - selUnit.Position).Length();
					if (dist > selUnit.GetActionRangeMax(selUnit.GetTargetModeAction()) + 3.0f)
					{
						selUnit.ActionTargetCancel();
						bRet = true;
					}
				}
			}

			return bRet;
		}

        public override bool TouchDoPinch(Touch touch1, Touch touch2)
        {
            bool bRet = false;
            bRet = base.TouchDoPinch(touch1, touch2);
			if (bRet)
			{
				ScreenMoveEnabled = false;
				m_bWasZooming = true;
			}
			else
			{
				m_bWasZooming = false;
			}

            return bRet;
        }

		public override bool TouchDoPinchDone(Touch touch1, Touch touch2)
		{
			ScreenMoveEnabled = false;

			return true;
		}

		public bool TouchUnitMove(Unit u, Touch touch)
		{
			if (u != null && u.Boid.IsMoving)
			{
				u.Boid.PlayerUITarget = null;
				u.AIStop();
			}

			int id = touch.id;
			Vector2 screenCoordinates = touch.curPos;

			Vector2 moveStart;
			if (m_bTabletDrag)
			{
				if (!IsInDragUnitMove)
				{
					DragUnitMoveStart = touch.origin;
				}
				moveStart = DragUnitMoveStart;
			}
			else
			{
				moveStart = touch.origin;
			}

			Vector2 dir = screenCoordinates - moveStart;
			float len = dir.Length();
			DragUnitMoveDir = dir;
			DragUnitMoveDir /= len;

			len = MathUtil.Clamp(len, TOUCHUNITMOVE_ANALOGDISTMIN, TOUCHUNITMOVE_ANALOGDISTMAX);
			len = (len - TOUCHUNITMOVE_ANALOGDISTMIN) / TOUCHUNITMOVE_ANALOGDISTMAX + InputManager.STICK_DEAD_ZONE + 0.001f;
			DragUnitMoveDir *= len;

			DragUnitMoveStart = moveStart;
			DragUnitMoveTouchId = id;
			IsInDragUnitMove = true;

			ScreenMoveEnabled = true;
			ScreenMovePosition = screenCoordinates;

			return true;
		}

		public bool TouchUnitMoveDone()
		{
			IsInDragUnitMove = false;
			DragUnitMoveTouchId = -1;

			DragUnitMoveDir = Vector2.Zero;

			ScreenMoveEnabled = false;

			return true;
		}	

		public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
		{
			if (!World.Instance.Camera.IsUserPanning)
			{
				World.Instance.Camera.SetPanReleased(Vector2.Zero, 0);
			}

			MaybeMovePlayerScroll(screenCoordinates);

			return false;
		}

        private void MaybeMovePlayerScroll(Vector2 screenCoordinates)
        {
        }

		/// <summary>
		/// Attempt to purchase a shrine effect
		/// </summary>
		/// <returns>True if purchase succeeds</returns>
        private bool AttemptShrinePurchase(Shrine selShrine)
        {
			if (selShrine == null)
				return false;
			Unit selUnit = GetSelectedUnit();


            if (selShrine.CanPurchase())
            {
                if (selUnit != null && selUnit.IsExecutingOrder)
                {
                    selUnit.ActionStart(UnitAction.Types.ORDER_CANCEL);
                }
				 
                selShrine.Purchase();
                return true;
            }

            return false;
        }

		/// <summary>
		/// Checks the closest actors to the clicked point to make sure they are Selectable and Commandable and thus Confirmable
		/// </summary>
		/// <returns>True if a confirmable Actor gets clicked</returns>
		private bool ConfirmedClick(Vector2 screenCoordinates, bool bTargetZoom, bool bAllowActivate, ISelectable closestSel = null)
		{
			Unit selUnit = GetSelectedUnit();

			if (closestSel == null)
			{
				closestSel = PickSelectable(screenCoordinates);
			}
			Unit clickUnit = closestSel as Unit;

			if (clickUnit == null)
			{
				return false;
			}

			clickUnit.AIStop();
			if (clickUnit.IsExecutingOrder)
			{
				return false;
			}

			if (CanBeIssuedOrders(clickUnit) && clickUnit.PrimaryActions.Length > 0)
			{
				bool bOtherUnitActive = selUnit != clickUnit && selUnit != null && selUnit.IsExecutingOrder;
				if (!bAllowActivate && bOtherUnitActive)
				{
					return false;	// eg from pinch zoom when unit is active it shouldn't throw another unit into flyout
				}
				if (bOtherUnitActive)
				{
					selUnit.ActionStart(UnitAction.Types.ORDER_CANCEL);
				}
				if (clickUnit.IsExecutingOrder)
				{
					// Highlight the first listed that is valid
					for (int i = 0; i < clickUnit.PrimaryActions.Length; i++)
					{
						if (clickUnit.PrimaryActions[i].IsValid(clickUnit))
						{
							SelectedActor.Instance.SetSelection(clickUnit as ISelectable, false, true);
							if (clickUnit.PrimaryActions[i].TargetType == UnitAction.Targets.NONE)
							{
								clickUnit.ActionStart(clickUnit.PrimaryActions[i].ActionType);
							}
							else
							{
								clickUnit.ActionTargetStart(clickUnit.PrimaryActions[i].ActionType, bTargetZoom);
								clickUnit.UpdateSelectedTarget(true);
							}
							break;
						}
					}
				}
				else
				{
					SelectedActor.Instance.SetSelection(clickUnit, false, true);
					UnitActionStart(clickUnit, clickUnit.TertiaryActions);
				}
				return true;
			}
			else if (!CanBeIssuedOrders(clickUnit))
			{
                ScreenPlayLevel spl = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                if (spl == null || spl.GetCurrentPlayer() == null || spl.GetCurrentPlayer() != clickUnit.GetOwner())
                    return false;

				if (!HasBeenIssuedOrders(clickUnit))
				{
					clickUnit.ErrorMsgNoOrders();
				}
				else if (clickUnit.MoveLeft == 0)
				{
					clickUnit.ErrorMsgNoMove(false);
				}
			}

			return false;
		}

		public void TargetClickPlayerMove(Unit selUnit, ITargetable target)
		{
			if (selUnit == null || !selUnit.IsExecutingOrder || target == null)
				return;
			if (selUnit.GetMode() != Unit.Modes.MOVING && selUnit.GetMode() != Unit.Modes.MOVING_INTO_BLDG)
				return;

			m_pickActions.Clear();

			if (FindActionsForTarget(selUnit, target, m_pickActions) > 0)
			{
				if (m_pickActions.Count > 1 || ((UnitPrimaryActionCount(selUnit, m_pickActions) > 0 && m_pickActions.Count > 0 && selUnit.PrimaryActions.Length > 1 ) ))
				{
					World.Instance.GameManager.AddDialog(DialogSpellSelect.Create(selUnit));
				}
				else if (m_pickActions.Count == 1)
				{
					selUnit.ActionTargetStart(m_pickActions[0].ActionType, false);
					selUnit.ActionTargetSelect(target);
				}
			}
		}

		private bool TargetClick(Unit selUnit, Vector2 screenCoordinates, bool bPreventAllyConfirm)
		{
			UnitAction action = selUnit.GetAction(selUnit.GetTargetModeAction());
			ITargetable target = PickClosestValidTarget(selUnit, action, screenCoordinates);
			if (target != null && action != null)
			{
				if (action.ValidTargets.Contains(target) || target is Skull && ((Skull)target).CorpseUnit != null && action.ValidTargets.Contains(((Skull)target).CorpseUnit))
				{
					bool bTargetIsAlly = action.TargetType == UnitAction.Targets.ALLIES_ALIVE || action.TargetType == UnitAction.Targets.ALL ||
										action.TargetType == UnitAction.Targets.ALLIES_ALL || action.TargetType == UnitAction.Targets.UNITS_ALIVE || 
											action.TargetType == UnitAction.Targets.ALLIES_DEAD;
					if (!bPreventAllyConfirm && bTargetIsAlly)
					{
						bPreventAllyConfirm = true;
					}

					if (target is Unit && ((Unit)target).GetOwner() == selUnit.GetOwner() && !bPreventAllyConfirm)
					{
						ConfirmedClick(screenCoordinates, false, true, target as ISelectable);
					}
					else if (target == selUnit.GetRawTarget() || (target is Skull && ((Skull)target).CorpseUnit == selUnit.GetRawTarget()))
					{
						selUnit.ActionStart(selUnit.GetTargetModeAction());
					}
					else
					{
						selUnit.ActionTargetSelect(target);
					}
					return true;
				}
			}

			return false;
		}

		protected bool LoadAPTFile(string fileName, bool bFromSaveGame)
		{
            ScreenPlayLevel.IsLoadingMap = true;
			m_bLoadError = false;
			Stream filestream = null;
			m_selPlayerIndex = 0;
			m_APTdata = null;
			string path = fileName;
			try
			{
				if (!bFromSaveGame)
				{
					path = System.IO.Path.Combine(World.Instance.ContentDirectory, "Maps\\" + fileName + ".apt");
					filestream = FileUtil.OpenStream(path);
					LoadAPTStream(filestream, null);
				}
				else
				{
                    if (World.Instance.IsNetGame && !World.Instance.NetGameManager.IsHost && NetPkt_StartMap.Instance.SaveData != null)
                    {
                        // load map from host - but we don't follow it up with any platform-specific load
                        LoadAPTStream(new MemoryStream(NetPkt_StartMap.Instance.SaveData), null);
                    }
					else if (TryCloudSave && IsCloudLoadReady())
					{
						World.Instance.GameManager.CloudSaveDevice.Load(World.Instance.GameManager.SavePath, fileName, LoadAPTCloudStream, null);
					}
					else
					{
						// host, non-host, cloud save not available so use normal save
						ISaveDevice device = TBSGameManager.GetSaveDevice();
						if (device != null)
						{
							device.Load(World.Instance.GameManager.SavePath, fileName, LoadAPTStream, null);
						}
					}
				}
				return true;
			}
			catch (System.Threading.ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.ToString());
				m_bLoadError = true;
			}
			return false;
		}


		private bool IsCloudLoadReady()
		{
			if (World.Instance.GameManager.CloudSaveDevice == null)
				return false;
			return World.Instance.GameManager.CloudSaveDevice.IsReady;
		}


		private void LoadAPTCloudStream(Stream str, object userData)
		{
			bool bSuccess = false;
			TryCloudSave = false;

			// if cloud save succeeds and equals or exceeds regular save, load that instead.
			// this supports when host fails to save to cloud and client is catching it up from regular save
			// (though that broken scenario will be addressed by client passing in bFromCloud false, but left as
			// a fallback)
			try
			{
				if (str != null && str.Length > 0)
				{
					LoadAPTStream(str, userData);
					bSuccess = m_APTdata != null;
				}
			}
			catch
			{
			}

			IsCloudSave = bSuccess;

			if (!bSuccess)
			{
				try
				{
					// remove any page we already loaded
					if (m_map != null)
					{
						Map.Instance.RemovePage(m_map);
						m_map = null;
						m_players.Clear();
						Skull.EndGame();
						IcePuddle.StaticEndGame();
						Physics.DestroyPhysicsObjects();
					}
				}
				catch
				{
					// oh well, keep going and hope the map reloads correctly..
				}
				try
				{
					ISaveDevice device = TBSGameManager.GetSaveDevice();
					if (device != null)
					{
						device.Load(World.Instance.GameManager.SavePath, MapFileName, LoadAPTStream, null);
					}
				}
				catch (Exception e)
				{
					System.Console.WriteLine(e.ToString());
					m_bLoadError = true;
				}
			}
		}

		private void LoadAPTStream(Stream str, object userData)
		{
			try
			{
				Actor.DefaultContentSlot = TBSGameManager.LevelContentSlot;
				m_APTdata = null;
                m_APTdata = FileUtil.DeserializeBinarySizeOptimized(str) as APTFileData;
				
			}
			catch (System.Threading.ThreadAbortException e)
			{
				throw e;
			}
			finally
			{
				Actor.DefaultContentSlot = 0;
                ScreenPlayLevel.IsLoadingMap = false;

				if (str != null)
				{
					str.Close();
				}
			}

			// load in Layer information (by setting up World)
			foreach (APTFileData.LayerData data in m_APTdata.Layers)
			{
                if (!data.Name.StartsWith("PHONE_", StringComparison.OrdinalIgnoreCase))
                {
				    World.Instance.CreateLayer(data.DrawOrder, data.Name);
                }
			}

			bool bP1 = false; bool bP2 = false; bool bP3 = false; bool bP4 = false;
			m_map = null;
			foreach (Actor actor in m_APTdata.Actors)
			{
                TerritoryMap map = actor as TerritoryMap;
                if ( map != null )
                {
                    if (m_map == null)
                    {
                        m_map = map;
                        SaveGameStartRoundNum = m_map.RoundNumber;
                    }
                    Map.Instance.AddPage(map);
                }
                else
                {
                    Unit unit = actor as Unit;
                    if (unit != null)
                    {
                        if (!bP1 && unit.GetArchetype().Name.StartsWith("P1"))
                        {
                            bP1 = true;
                        }
                        else if (!bP2 && unit.GetArchetype().Name.StartsWith("P2"))
                        {
                            bP2 = true;
                        }
                        else if (!bP3 && unit.GetArchetype().Name.StartsWith("P3"))
                        {
                            bP3 = true;
                        }
                        else if (!bP4 && unit.GetArchetype().Name.StartsWith("P4"))
                        {
                            bP4 = true;
                        }
                    }
                }
			}

			NumArmies = (bP1?1:0) + (bP2?1:0) + (bP3?1:0) + (bP4?1:0);

			if (m_map != null)
			{
				if (m_map.ScriptFileName != null && m_map.ScriptFileName.Length > 0)
				{
					MapScript = ScreenWorldMap.SetMapScript(m_map.ScriptFileName); 
				}

                if ( IsAsyncGame )
                {
                    int iApprovedRoundNbr = AsyncTurnLog.Instance.GetPlayerRound();
                    if ( iApprovedRoundNbr >= 0 )
                    {
                        if ( m_map.RoundNumber < iApprovedRoundNbr )
                        {
                            // file we loaded appears out of date, something failed
                            throw new Exception("Async round number out of date due to cloud storage failure");
                        }

                        if ( m_map.RoundNumber > iApprovedRoundNbr )
                        {
                            // allow this session to continue, but don't ride the log
                            AsyncTurnLog.Instance.ErrorMapSaveNoSessionUpdate = true;
                        }
                    }
                }
			}

			LoadPlayers();

			if (m_map != null)
			{
				foreach (Actor actor in m_APTdata.Actors)
				{
                    if (!actor.LayerName.StartsWith("PHONE_", StringComparison.OrdinalIgnoreCase))
                    {
                        if (World.Instance.NetGameManager != null && actor is AngelXNA.Net.INetGameObject)
                        {
                            ((AngelXNA.Net.INetGameObject)actor).NetID = World.Instance.NetGameManager.GetNextNetID();
                        }
                        Unit unit = actor as Unit;
                        if (unit != null)
                        {
                            if (unit.GetArchetype() != null && unit.GetArchetype().m_mapPos >= 0)
                            {
                                if (unit.GetArchetype().m_mapPos < m_players.Count)
                                {
                                    m_players[unit.GetArchetype().m_mapPos].AddUnit(unit);
                                    m_map.Add(actor);
                                }
                                else if (unit.GetArchetype() as UnitArchetype_Oni != null)
                                {
                                    UnitOwner_Oni oniOwner = GetOrCreateOniPlayer(true);
                                    if (oniOwner != null)
                                    {
                                        oniOwner.AddUnit(unit);
                                        m_map.Add(actor);
                                    }
                                }
                            }
                        }
                        else if (!(actor is TerritoryMap)) //Add everything but territory maps..
                        {
                            m_map.Add(actor);
                        }
                    }
				}
                FilterActorsOnGraphicsQuality();

				if (m_map.RoundNumber > 0)
				{
					m_numRounds = m_map.RoundNumber;
				}

				m_roundNumLabel.Clear();
				m_roundNumLabel.AddText(AllResources.HUD_ROUND_NUM + " " + m_numRounds.ToString());

				if (IsSaveGame && m_map.CurrentTurnPlacement >= 0 && m_map.CurrentTurnPlacement < m_players.Count)
				{
					m_selPlayerIndex = m_map.CurrentTurnPlacement;
				}

				if (m_APTdata.CollisionShapes.Count > 0)
				{
					m_map.CollisionShapes = PhysicsUtil.GenericToFarseer(m_APTdata.CollisionShapes);
					m_map.CollisionFlags = new List<int>(m_APTdata.CollisionFlags);
				}
			}

			UnitArchetype.TeamColor[] teamColors = new UnitArchetype.TeamColor[4];
			for (int i = 0; i < 4; i++)
			{
				if (i < m_players.Count)
				{
					teamColors[i] = m_players[i].TeamColor;
				}
				else
				{
					teamColors[i] = UnitArchetype.TeamColor.Max;
				}
			}

			// force Buildings to start with whatever is in APT file, since they init to clan 1
			for (int i = 0; i < m_map.AllBuildings.Count; i++)
			{
				Building b = m_map.AllBuildings[i];
				if (b != null && b.OwningTeam != UnitArchetype.TeamColor.Max)
				{
					for (int j = 0; j < 4; j++)
					{
						if (b.OwningTeam == m_map.TeamColors[j])
						{
							b.OwningTeam = teamColors[j];
							break;
						}
					}
				}
			}

			m_map.TeamColors = teamColors;
            Map.Instance.ChangePage(m_map);
			Map.Instance.UseExtentsForActorVisibility = false;
			Physics.CreatePhysicsObjects();

            Vector2 navGridDensity = new Vector2(Unit.COLLISION_ELLIPSE_SIZE.X * 0.33f, Unit.COLLISION_ELLIPSE_SIZE.X * 0.33f);
            int x = ((int)(m_map.WorldWidth / navGridDensity.X)) + 1;
            int y = ((int)(m_map.WorldHeight / navGridDensity.Y)) + 1;

            NavGraph = new AngelXNA.AI.NavigationGrid(m_map, UnitArchetypes.P1Infantry, x, y, navGridDensity, m_map.Position);
            NavQuadTree = new AngelXNA.AI.NavigationQuadTree(NavGraph);

            m_map.DefaultNavGraph = NavGraph;

            for (int i = 0; i < m_map.AllUnits.Count; i++)
            {
                m_map.AllUnits[i].AINavGridInit();
            }

			TutorialTipManager.Instance.TipsCompleted = m_map.TutorialProgress;
			if (InCampaignMode && m_map != null && m_map.SaveProgress && !IsSaveGame)
			{
				TBSOptionsCampaign.Instance.LoadProgress(m_map.ScriptFileName != null ? m_map.ScriptFileName : MapFileName, m_players[0]);
			}

			World.Instance.SetLayerSort("TargetHighlights", false);
			IsCloudSave = false;
		}


        public void FilterActorsOnGraphicsQuality()
        {
            bool bRemoveDecals = PerformanceManager.Instance.Requires(RenderReqs.MIN_DECORATIONS);
            bool bRemoveGrass = PerformanceManager.Instance.Requires(RenderReqs.NO_BEACHGRASS);
            bool bReduceWeather = PerformanceManager.Instance.Requires(RenderReqs.MIN_OVERLAYS);
            bool bNoOverlays = PerformanceManager.Instance.Requires(RenderReqs.ZERO_OVERLAYS);

            if (bNoOverlays)
            {
                OverlayActor.SetMaxOverlays(0);
            }
            else
            {
                OverlayActor.SetMaxOverlays(bReduceWeather ? 1 : 100);
            }

            if (m_map == null)
                return;

            string levelName = string.IsNullOrEmpty(m_map.ScriptFileName) ? ScreenPlayLevel.MapFileName : m_map.ScriptFileName;

            MapSeason season = MapSeason.NotFound;
            if (levelName != null)
            {
                if (levelName.IndexOf("beach", StringComparison.OrdinalIgnoreCase) >= 0) season = MapSeason.Beach;
                else if (levelName.IndexOf("spring", StringComparison.OrdinalIgnoreCase) >= 0) season = MapSeason.Spring;
                else if (levelName.IndexOf("summer", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    season = MapSeason.Summer;

                    if (bNoOverlays)
                    {
                        if (levelName.IndexOf("summer_3", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            levelName.IndexOf("summer3", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            OverlayActor.SetMaxOverlays(2);
                        }
                        else
                        {
                            OverlayActor.SetMaxOverlays(1);
                        }
                    }
                    else if (bReduceWeather && 
                        (levelName.IndexOf("summer_3", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        levelName.IndexOf("summer3", StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        OverlayActor.SetMaxOverlays(2);
                    }
                }
                else if (levelName.IndexOf("fall", StringComparison.OrdinalIgnoreCase) >= 0) season = MapSeason.Fall;
                else if (levelName.IndexOf("winter", StringComparison.OrdinalIgnoreCase) >= 0) season = MapSeason.Winter;
            }

            // Iterate all of the actors in the world... filter them
            foreach (Actor actor in m_map.AllActors)
            {
                string sprite = actor.Sprite;

                if (!string.IsNullOrEmpty(sprite))
                {
                    if (sprite.Contains("blossoms_rock") || sprite.Contains("Sakura_Rock_Petals"))
                    {
                        actor.Visible = !bRemoveDecals;
                        actor.Enabled = !bRemoveDecals;

                        continue;
                    }
                }

                Decoration dec = actor as Decoration;
                if (dec != null && !string.IsNullOrEmpty(dec.AnimFile))
                {
					// doing filter here because "gray rain" version was being used for all players
					if (season != ScreenPlayLevel.MapSeason.Summer && dec.AnimFile.Contains("Raindrops_Splashing"))
					{
						actor.Visible = !bRemoveDecals;
						actor.Enabled = !bRemoveDecals;
						continue;
					}

                    if (dec.AnimFile.Contains("God_Ray"))
                    {
                        actor.Visible = !bRemoveDecals;
                        actor.Enabled = !bRemoveDecals;
						continue;
                    }
                }

                if (actor is Daffodils)
                {
                    actor.Visible = !bRemoveDecals;
                    actor.Enabled = !bRemoveDecals;
                    continue;
                }
                else if (actor is BeachGrass)
                {
                    actor.Visible = !bRemoveGrass;
                    actor.Enabled = !bRemoveGrass;
                    continue;
                }
                else if (season == MapSeason.Summer)
                {
                    if (levelName.IndexOf("summer_1", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        levelName.IndexOf("summer1", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        if (actor is SummerLeaves || actor is SpikeGrass)
                        {
                            actor.Visible = !bRemoveDecals;
                            actor.Enabled = !bRemoveDecals;
                            continue;
                        }
                    }
                    else if ((levelName.IndexOf("summer_3", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        levelName.IndexOf("summer3", StringComparison.OrdinalIgnoreCase) >= 0) && actor is SummerLeaves)
                    {
                        actor.Visible = !bRemoveDecals;
                        actor.Enabled = !bRemoveDecals;
                        continue;
                    }
                }
                else if (season == MapSeason.Fall)
                {
                    if (levelName.IndexOf("fall_4", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        levelName.IndexOf("fall4", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        if (actor.LayerName.StartsWith("PARALLAX CLIFF", StringComparison.OrdinalIgnoreCase))
                        {
                            actor.Visible = !bRemoveDecals;
                            actor.Enabled = !bRemoveDecals;
                            continue;
                        }
                    }
                    else if(levelName.IndexOf("MP3fall_1", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        if (actor.LayerName.StartsWith("BG trees") || actor.LayerName.StartsWith("Live trees Level close"))
                        {
                            actor.Visible = !bRemoveDecals;
                            actor.Enabled = !bRemoveDecals;
                            continue;
                        }
                    }
                }
                else if (season == MapSeason.Spring)
                {
                    if (actor.LayerName.StartsWith("Background Rocks") && actor is BigRock)
                    {
                        if (levelName.IndexOf("spring1", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            levelName.IndexOf("spring_1", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            levelName.IndexOf("spring3", StringComparison.OrdinalIgnoreCase) >= 0 ||
                            levelName.IndexOf("spring_3", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            actor.Visible = !bRemoveDecals;
                            actor.Enabled = !bRemoveDecals;
                            continue;
                        }
                    }
                }

                bool bNoOverlay = bReduceWeather || bNoOverlays;

                if (!string.IsNullOrEmpty(sprite))
                {
                    if (actor.Sprite.Contains("spring_overlay") || actor.Sprite.Contains("beach_overlay"))
                    {
                        actor.Visible = !bNoOverlay;
                        actor.Enabled = !bNoOverlay;
                        continue;
                    }
                }
                OverlayActor oa = actor as OverlayActor;
                if (oa != null && !string.IsNullOrEmpty(sprite))
                {
                    oa.LowPerfEligible = false;
                    if (season == MapSeason.Summer)
                    {
                        if (!sprite.Contains("rain")) continue;
                    }
                    else if (season == MapSeason.Winter)
                    {
                        if (!sprite.Contains("snow")) continue;
                    }
                    else
                    {
                        if (!sprite.Contains("CLOUDS")) continue;
                    }
                    oa.LowPerfEligible = true;
                }
            }
        }
	}
}
