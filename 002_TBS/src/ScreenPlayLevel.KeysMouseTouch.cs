/*
 * Turns keyboard, gamepad, mouse and touch input on the play-level screen into unit selection,
 * order targeting, unit moves, camera pan and zoom, and the opening of dialogs. The mouse and
 * touch handlers follow the same pattern. They return early when AllowInput fails, then read the
 * selected unit and branch on its mode: target selection confirms a target, a moving unit looks
 * for actions under the pointer, and otherwise the click selects something. SelectActionTargets
 * fills the shared m_pickTargets and m_pickActions lists, which HasMultipleActions then inspects
 * to choose between the radial action dialog and starting a single action directly. MouseDownEvent
 * records m_bMapScrollGrab and m_mouseGrabPos, and MouseUpEvent reads them to release the camera
 * pan.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.AI;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.Level;
using AngelXNA.Messaging;
using AngelXNA.UI;
using AngelXNA.Util;
using System;

namespace TBS
{
	public partial class ScreenPlayLevel : Screen, IMessageListener, IGestureListener
	{
		#region Input control

		/// <summary>
		/// Gathers the current player's selectable alive units, plus buildings unless bUnitsOnly is
		/// set, and sorts them with the comparer for the chosen direction. It then steps forward
		/// from the current selection, wrapping around, and takes the first entry that is not
		/// already selected and, if it is a unit, can be given orders. Example: with four entries
		/// and the current one at index 2, it tries 3, 0 and 1. With a single entry nothing is
		/// selected.
		/// </summary>
		public void ChangeUnit(CycleDirection dir, bool bUnitsOnly)
		{
			// Does nothing while input is blocked or unit selection is disabled, so the selection
			// stays as it is.
			if (!AllowInput() || DisableUnitSelect) return;
			
			// m_selectables is a shared scratch list. It is cleared here and again at the end so
			// it holds no actor references between calls.
			m_selectables.Clear();
			UnitOwner player = GetCurrentPlayer() as UnitOwner;
			
			for (int i = 0; i < player.AliveUnits.Count; i++) 
            {
				if (player.AliveUnits[i].IsSelectable) {
					m_selectables.Add(player.AliveUnits[i]);
				}
			}
			if (!bUnitsOnly) {
				for (int i = 0; i < player.Buildings.Count; i++) {
					if (player.Buildings[i].IsSelectable) {
						m_selectables.Add(player.Buildings[i]);
					}
				}
			}
			// The direction only picks which comparer orders the list. The walk below always steps
			// forward by one from the current index.
			if (dir == CycleDirection.Right) {
				m_selectables.Sort(ScreenPlayLevel.SelectableComparerNegX.Instance);
			}
			else if (dir == CycleDirection.Up) {
				m_selectables.Sort(ScreenPlayLevel.SelectableComparerNegY.Instance);
			}
			else if (dir == CycleDirection.Left) {
				m_selectables.Sort(ScreenPlayLevel.SelectableComparerPosX.Instance);
			}
			else if (dir == CycleDirection.Down) {
				m_selectables.Sort(ScreenPlayLevel.SelectableComparerPosY.Instance);
			}
			int indexOfCurrent = 0;
			int index = 0;
			int dindex = 1;
			
			ISelectable current = GetSelected();
			if (current != null) {
				// IndexOf gives -1 when the current selection is not in the list, for example a
				// selected building when bUnitsOnly is true. The walk then starts at index 0.
				indexOfCurrent = m_selectables.IndexOf(current);
			}

			// dindex starts at 1 and stops before Count, so at most Count - 1 entries are tried
			// and the current entry is never picked again.
			while (dindex < m_selectables.Count) {
				index = (indexOfCurrent + dindex) % m_selectables.Count;
				++dindex;
				if (index >= 0 && index < m_selectables.Count && m_selectables[index] != m_selectedObj && 
					(!(m_selectables[index] is Unit) || CanBeIssuedOrders(m_selectables[index] as IOrderExecutor)))
				{
					IOrderExecutor selectedExec;
					// A previously selected executor that is still running an order is stopped
					// before the selection moves. A unit cancels its targeting and deactivates its
					// order; any other executor gets OrderExecuteStop.
					if (m_selectedObj is IOrderExecutor && (selectedExec = m_selectedObj as IOrderExecutor).IsExecutingOrder) {
	                    if (((selectedExec) is Unit)) {
	                        ((Unit)selectedExec).ActionTargetCancel();
	                        ((Unit)selectedExec).ActionStart(UnitAction.Types.ORDER_DEACTIVATE);
	                    }
	                    else {
	                        selectedExec.OrderExecuteStop();
	                    }
	                }
					// The first entry that qualifies becomes the selection, and the break ends the
					// walk.
					SelectedActor.Instance.SetSelection(m_selectables[index]);
					break;
				}
			}            
			m_selectables.Clear();
		}

		/// <summary>
		/// Presses from any gamepad other than the current player's are ignored. All four direction
		/// handlers pass true, so buildings are never cycled from the gamepad.
		/// </summary>
		public void OnChangeUnitDownButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
		{
			if (GetPlayerGamePadIndex() != controllerIndex) {
				return;
			}
			ChangeUnit(CycleDirection.Down, true);
		}
		public void OnChangeUnitUpButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
		{
			if (GetPlayerGamePadIndex() != controllerIndex) {
				return;
			}
			ChangeUnit(CycleDirection.Up, true);			
		}
		public void OnChangeUnitLeftButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
		{
			if (GetPlayerGamePadIndex() != controllerIndex) {
				return;
			}
			ChangeUnit(CycleDirection.Left, true);			
		}
		public void OnChangeUnitRightButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
		{
			if (GetPlayerGamePadIndex() != controllerIndex) {
				return;
			}
			ChangeUnit(CycleDirection.Right, true);
		}
		
		/// <summary>
		/// A local player whose turn allows input gets the end-turn dialog. During an AI turn,
		/// holding the key starts the AI speed-up, and OnEndTurnKeyUp stops it.
		/// </summary>
		public void OnEndTurnKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
		{
			if (Enabled == false) {
				return;
			}
			UnitOwner owner = GetCurrentPlayer();
			
			if (this.AllowInputWhileActing() && owner != null && owner.IsRemote == false)
			{
				World.Instance.GameManager.AddDialog(DialogEndTurn.Create(owner));
			}
			else if (owner is UnitOwner_AI && AllowAISpeedUp())
			{
				StartAISpeedUp();
			}
		}
		
		/// <summary>
		/// The speed-up is stopped on every release, even when the screen is disabled.
		/// </summary>
		public void OnEndTurnKeyUp(object o, Microsoft.Xna.Framework.Input.Keys key)
		{
			StopAISpeedUp();
		}

		/// <summary>
		/// This handler is static, so the screen arrives as o. It only checks that the screen is
		/// enabled, that m_selPlayerIndex lies inside m_players and that this player is local.
		/// Unlike OnEndTurnKeyDown, it does not check AllowInputWhileActing.
		/// </summary>
		public static void OnForceEndTurnKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
		{
			ScreenPlayLevel sp = o as ScreenPlayLevel;
			if (sp != null && sp.Enabled)
			{
				if ((sp.m_selPlayerIndex >= 0) && (sp.m_selPlayerIndex < sp.m_players.Count))
				{
					if (sp.m_players[sp.m_selPlayerIndex].IsRemote == false)
					{
						World.Instance.GameManager.AddDialog(DialogEndTurn.Create(sp.m_players[sp.m_selPlayerIndex]));
					}
				}
			}
		}

		/// <summary>
		/// Cycles the round time limit None, 30, 45, 60, 90, 120 and back to None. The new value in
		/// seconds is shown at the camera position for 0.75 seconds, with "0" meaning no limit. The
		/// key does nothing in campaign mode.
		/// </summary>
		public void OnChangeRoundTimerKey(object o, Microsoft.Xna.Framework.Input.Keys key)
		{
			if (InCampaignMode)
				return;

			// The label actor is static and shared, and it is created the first time the key is
			// pressed.
			if (s_timerTextActor == null)
			{
				s_timerTextActor = new TextActor();
				s_timerTextActor.Font = "ShowcardGothic";
			}

			string roundTimeString = string.Empty;

			if (TimeLimit == RoundTime.None)
			{
				TimeLimit = RoundTime.ThirtySeconds;
				TextActor msgActor = new TextActor("ShowcardGothic", "30");
				roundTimeString = "30";
			}
			else if (TimeLimit == RoundTime.ThirtySeconds)
			{
				TimeLimit = RoundTime.FortyFiveSeconds;
				roundTimeString = "45";
			}
			else if (TimeLimit == RoundTime.FortyFiveSeconds)
			{
				TimeLimit = RoundTime.SixtySeconds;
				roundTimeString = "60";
			}
			else if (TimeLimit == RoundTime.SixtySeconds)
			{
				TimeLimit = RoundTime.NinetySeconds;
				roundTimeString = "90";
			}
			else if (TimeLimit == RoundTime.NinetySeconds)
			{
				TimeLimit = RoundTime.OneTwentySeconds;
				roundTimeString = "120";
			}
			else if (TimeLimit == RoundTime.OneTwentySeconds)
			{
				TimeLimit = RoundTime.None;
				roundTimeString = "0";
			}

			s_timerTextActor.DisplayString = roundTimeString;
			s_timerTextActor.Position = new Vector2(World.Instance.Camera.Position.X, World.Instance.Camera.Position.Y);

			// Removing the actor before adding it again keeps a quick second press from adding the
			// same actor to the "UI" layer twice.
			World.Instance.Remove(s_timerTextActor);
			World.Instance.Add(s_timerTextActor, "UI");

			// After 0.75 seconds the label is taken down by RemoveTimerText under the
			// "TimerChange" key.
			DelegateSequencer.Add("TimerChange", new DelegateSequencer.simpleDelegate(this.RemoveTimerText), 0.75f);
		}

		public void RemoveTimerText()
		{
			World.Instance.Remove(s_timerTextActor);
		}

		public void OnPrimaryKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
		{
			if (!AllowInput()) return;
			PlayerAction_Primary();
		}

		/// <summary>
		/// On release, a targeting action that found no targets is cancelled. Otherwise the
		/// selected unit's attack radius is hidden, but only when the unit is idle.
		/// </summary>
		public void OnPrimaryKeyUp(object o, Microsoft.Xna.Framework.Input.Keys key)
		{
			if (!AllowInput()) return;

			if (this.IsTargetingNoTargets) {
				PlayerAction_Cancel();
			} else {
				Unit unit = GetSelectedUnit() as Unit;
				if (unit != null && !unit.IsExecutingOrder) {
					unit.ShowAttackRadius(false);
				}
			}
		}

		/// <summary>
		/// Flips the static BeautyMode flag for every screen, without checking whether input is
		/// allowed.
		/// </summary>
		static public void OnBeautyModeKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
		{
			BeautyMode = !BeautyMode;
		}

		public void OnQuitGameKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
		{
			//prevent this while clicking end round or end turn
			if (AngelXNA.UI.LoadingDisplay.Instance.IsActive == true)
			{
				return;
			}

			if (World.Instance.GameManager.GetCurrentDialog() != null)
			{
				return;
			}

			if (m_roundMode == Mode.ROUND_GAMEOVER)
			{
				return;
			}

			// The pause menu opens only when no loading display is active, no dialog is open, the
			// round is not over, a local player exists and no async data is being sent.
			TBSPlayer firstPlayer = TBSPlayerList.Instance.GetFirstLocalPlayer();
			
			if ( (firstPlayer != null) && (IsSendingAsyncData() == false))
			{
				World.Instance.GameManager.AddDialog(DialogPauseMenu.Create(firstPlayer, InCampaignMode));
			}
		}

		#endregion

		#region Picking game objects with mouse

		/// <summary>
		/// On a left press the checks run in order, and the first match wins. Clicking the selected
		/// shrine again tries a purchase. Clicking the selected idle unit asks ConfirmedClick. A
		/// unit in target selection hands the click to TargetClick. A moving unit stops and looks
		/// for actions under the cursor. Any other selectable under the cursor becomes the
		/// selection. A click that none of these consume starts a map scroll grab.
		/// </summary>
		public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
		{
			if (!AllowInput()) {
				return false;
			}

			if (button == InputManager.MouseButton.Left) {
				World.Instance.Camera.ScreenToWorld(screenCoordinates);

				//disallow picking stuff during AI turn
				if ((GetCurrentPlayer() as UnitOwner_AI) != null) {
					return false;
				}

				Unit selectedUnitObj = GetSelectedUnit();
				Shrine selectedShrine = GetSelectedActor() as Shrine;

				ISelectable selectable = PickSelectable(screenCoordinates);
				if (selectedShrine != null && selectedShrine == selectable && AttemptShrinePurchase(selectedShrine)) {
					return true;
				}

				if (selectedUnitObj != null && selectedUnitObj == selectable && !selectedUnitObj.IsExecutingOrder) {
					if (ConfirmedClick(screenCoordinates, false, true)) {
						return true;
					}
				}
				
				if (selectedUnitObj != null && selectedUnitObj.IsExecutingOrder) {
					if (selectedUnitObj.GetMode() == Unit.Modes.TARGET_SELECT) {
						if (TargetClick(selectedUnitObj, screenCoordinates, false)) {
							return true;
						}
					}
					else if (selectedUnitObj.GetMode() == Unit.Modes.MOVING || selectedUnitObj.GetMode() == Unit.Modes.MOVING_INTO_BLDG) {
						// The current walk is halted before the click is read as a new order.
						selectedUnitObj.AIStop();

						// These fields let MouseMotionEvent keep following the pointer while the
						// button is held. They are cleared as soon as an action is chosen, and
						// again by MouseUpEvent.
						ScreenMoveEnabled = true;
						ScreenMovePosition = screenCoordinates;

						SelectActionTargets(screenCoordinates, m_pickTargets, m_pickActions);
						// Several distinct actions, for example ATTACK plus PICKUP_SKULL, open the
						// radial menu. A single action, or only pickup-type actions, starts
						// targeting with the first entry.
						if (HasMultipleActions(m_pickActions)) {
							ScreenMoveEnabled = false;
							World.Instance.GameManager.AddDialog(DialogRadialActionSelect.Create(screenCoordinates, GetCurrentPlayer(), selectedUnitObj, m_pickActions));
						}
						else if (m_pickActions.Count > 0) {
							ScreenMoveEnabled = false;
							selectedUnitObj.ActionTargetStart(m_pickActions[0].ActionType, false);
							selectedUnitObj.UpdateSelectedTarget(true);
						}

						// True is returned even when no action was found, so a click on a moving
						// unit never starts a map grab.
						return true;
					}
				}
				else {
					if (selectable != null && selectable != selectedUnitObj) {
						SelectedActor.Instance.SetSelection(selectable, false, true);
						return true;
					}
				}

				// Every left click that reaches this point becomes a map drag. m_mouseGrabPos is
				// the origin that MouseUpEvent measures the release against.
				TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.MapScrollActive;
            
				m_bMapScrollGrab = true;
				m_mouseGrabPos = screenCoordinates;
			}
			else if (button == InputManager.MouseButton.Right) {
				// A right click cancels an open target selection, or else deactivates whatever
				// order the selected unit is running.
				Unit selectedUnitObj = GetSelectedUnit();
				if (selectedUnitObj != null) {
					if (selectedUnitObj.IsExecutingOrder && selectedUnitObj.GetMode() == Unit.Modes.TARGET_SELECT)
						selectedUnitObj.ActionTargetCancel();
					else if (selectedUnitObj.IsExecutingOrder)
						selectedUnitObj.ActionStart(UnitAction.Types.ORDER_DEACTIVATE);
				}
			}

			return false;
		}

		/// <summary>
		/// Clears both lists, then gives up unless there is a selected unit with actions left this
		/// round and a map page is loaded. Example: ActionCount 2 with ActionsPerRound 2 returns
		/// false with empty lists. Otherwise every ITargetable actor on the page except the unit
		/// itself is hit-tested at the world point. Its matching actions are collected through
		/// FindActionsForTarget. The return value is true only when targets was given and received
		/// at least one entry.
		/// </summary>
		public bool SelectActionTargets(Vector2 screenPos, List<ITargetable> targets, List<UnitAction> actions)
		{
			if (targets != null) {
				targets.Clear();
			}
			if (actions != null) {
				actions.Clear();
			}
			
			Unit selectedUnit = GetSelectedUnit();
			if (selectedUnit == null || selectedUnit.ActionCount >= selectedUnit.ActionsPerRound || AngelXNA.Level.Map.Instance.CurrentPage == null) {
				return false;
			}
			Vector2 point = World.Instance.Camera.ScreenToWorld(screenPos);
			
			for (int i = 0; i < AngelXNA.Level.Map.Instance.CurrentPage.AllActors.Count; i++) 
            {
				ITargetable target = AngelXNA.Level.Map.Instance.CurrentPage.AllActors[i] as ITargetable;
				
				if (target != null && target != selectedUnit && target.TargetPick(point)) {
					if (targets != null) {
						//Add unique valid targets
						if (!targets.Contains(target) && FindActionsForTarget(selectedUnit, target, actions) > 0) {
							targets.Add(target);
						}
					} else {
						//just add the actions
						FindActionsForTarget(selectedUnit, target, actions);
					}
				}
			}

			return (targets != null && targets.Count > 0);
		}

		/// <summary>
		/// Works like SelectActionTargets, but asks FindActionsForPossibleTarget, which tests each
		/// action's own validity rules instead of reading its prepared ValidTargets list.
		/// </summary>
		public bool SelectPossibleActionTargets(Vector2 screenPos, List<ITargetable> targets, List<UnitAction> actions)
		{
			if (targets != null) {
				targets.Clear();
			}
			if (actions != null) {
				actions.Clear();
			}
			
			Unit selectedUnit = GetSelectedUnit();
			if (selectedUnit == null || selectedUnit.ActionCount >= selectedUnit.ActionsPerRound || AngelXNA.Level.Map.Instance.CurrentPage == null) {
				return false;
			}
			Vector2 point = World.Instance.Camera.ScreenToWorld(screenPos);
			
			for (int i = 0; i < AngelXNA.Level.Map.Instance.CurrentPage.AllActors.Count; i++) {
				ITargetable target = AngelXNA.Level.Map.Instance.CurrentPage.AllActors[i] as ITargetable;
				
				if (target != null && target != selectedUnit && target.TargetPick(point)) {
					if (targets != null) {
						//Add unique valid targets
						if (!targets.Contains(target) && FindActionsForPossibleTarget(selectedUnit, target, actions) > 0) {
							targets.Add(target);
						}
					} else {
						//just add the actions
						FindActionsForPossibleTarget(selectedUnit, target, actions);
					}
				}
			}
			return (targets != null && targets.Count > 0);
		}

		/// <summary>
		/// PICKUP_SKULL, HAUNT and PICKUP_ITEM count as one pickup group. Both halves of the return
		/// expression come down to "more than one action, and at least one outside the group".
		/// Examples: [PICKUP_SKULL, PICKUP_ITEM] gives false; [ATTACK, PICKUP_SKULL] gives true;
		/// [ATTACK] gives false; an empty list gives false.
		/// </summary>
		public bool HasMultipleActions(List<UnitAction> actions)
		{
			bool hasNonSkullActions = false;
			int numberSkullActions = 0;
			
			for (int index = 0; index < actions.Count; index++) {
				if (actions[index].ActionType == UnitAction.Types.PICKUP_SKULL ||
					actions[index].ActionType == UnitAction.Types.HAUNT ||
					actions[index].ActionType == UnitAction.Types.PICKUP_ITEM) {
					numberSkullActions++;
				}
				else {
					hasNonSkullActions = true;
				}
			}
			return (hasNonSkullActions && actions.Count > 1) || (actions.Count > 1 && actions.Count > numberSkullActions);
		}

		/// <summary>
		/// A primary action matches when the target is in its ValidTargets list. It also matches
		/// when the target is a Skull whose CorpseUnit is in that list, so clicking a skull offers
		/// the actions meant for its corpse. The count goes up for every match, even when the
		/// action is already in the list, and actions may be null when only the count is needed.
		/// </summary>
		public int FindActionsForTarget(Unit instigator, ITargetable target, List<UnitAction> actions)
		{
			if (instigator == null || target == null) {
				return 0;
			}

			int actionsFound = 0;
			
			int index;
			for (index = 0; index < instigator.PrimaryActions.Length; index++) {
				if (instigator.PrimaryActions[index].ValidTargets.Contains(target) ||

					(target is Skull && ((Skull)target).CorpseUnit != null && instigator.PrimaryActions[index].ValidTargets.Contains(((Skull)target).CorpseUnit)))
				{
					if (actions != null && !actions.Contains(instigator.PrimaryActions[index])) {
						actions.Add(instigator.PrimaryActions[index]);
					}
					actionsFound++;
				}
			}

			// Also check for skull pickup...
			UnitAction skullAction = instigator.GetAction(UnitAction.Types.PICKUP_SKULL);
			// PICKUP_SKULL is checked on its own against the target itself, because it may not be
			// among the primary actions. If it is also a primary action, it can be counted twice
			// but is added only once.
			if (skullAction != null && skullAction.ValidTargets.Contains(target)) {
				if (actions != null && !actions.Contains(skullAction)) {
					actions.Add(skullAction);
				}
				actionsFound++;
			}

			return actionsFound;
		}

		/// <summary>
		/// Each primary action must pass two checks: IsTargetValid for the target or its skull's
		/// corpse, and IsPossibleTarget on that same target or corpse for the action's type. Only
		/// actions that pass both are added and counted.
		/// </summary>
		public int FindActionsForPossibleTarget(Unit instigator, ITargetable target, List<UnitAction> actions)
		{
			if (instigator == null || target == null) {
				return 0;
			}
			
			int actionsFound = 0;
			
			int index;
			for (index = 0; index < instigator.PrimaryActions.Length; index++) {
				if (	instigator.PrimaryActions[index].IsTargetValid(instigator, target) || 
						(target is Skull && ((Skull)target).CorpseUnit != null && instigator.PrimaryActions[index].IsTargetValid(instigator, ((Skull)target).CorpseUnit))) {
					if (target.IsPossibleTarget(instigator.PrimaryActions[index].ActionType, instigator) || 
						(target is Skull && ((Skull)target).CorpseUnit != null && ((Skull)target).CorpseUnit.IsPossibleTarget(instigator.PrimaryActions[index].ActionType, instigator)))
					{							
						if (actions != null && !actions.Contains(instigator.PrimaryActions[index])) {
							actions.Add(instigator.PrimaryActions[index]);
						}
						actionsFound++;
					}
				}
			}
			UnitAction skullAction = instigator.GetAction(UnitAction.Types.PICKUP_SKULL);
			// For the skull pickup, both checks are made against the skull itself; its corpse is
			// not consulted.
			if (skullAction != null && skullAction.IsTargetValid(instigator, target) && target.IsPossibleTarget(UnitAction.Types.PICKUP_SKULL, instigator)) {
				if (actions != null && !actions.Contains(skullAction)) {
					actions.Add(skullAction);
				}
				actionsFound++;
			}
			return actionsFound;
		}

		public override bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
		{
			if (button == InputManager.MouseButton.Left) {
			    // The drag distance is turned into world size and X is flipped, so the pan release
			    // follows the direction the hand moved. A release that ends no map grab (the grab
			    // position is then stale) stops the pan instead.
			    Vector2 vector = screenCoordinates - m_mouseGrabPos;
			    Vector2 vector2 = World.Instance.Camera.ScreenSizeToWorldSize(vector);
			    vector2.X = -vector2.X;
			    World.Instance.Camera.SetPanReleased(m_bMapScrollGrab ? vector2 : Vector2.Zero, World.Instance.GetDT());
			    // Clearing the grab and move flags ends the drag, so the next motion event shows
			    // the normal cursor set again.
			    m_bMapScrollGrab = false;
			    m_bWasCamMoving = false;
			    ScreenMoveEnabled = false;
			}
	       return false;
		}

        /// <summary>
        /// A shrine under the cursor is bought if possible. Otherwise its info is shown, unless the
        /// selected unit is in the middle of an order. A unit in target selection confirms the
        /// target with TargetClick. Then ConfirmedClick gets a chance. Finally, a moving unit walks
        /// to the nav node nearest the cursor. Once past the first check the method always returns
        /// true.
        /// </summary>
        public override bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            //disallow picking stuff during AI turn
            if (!AllowInput() || button != InputManager.MouseButton.Left) {
				return false;
			}

			Unit selectedUnit = GetSelectedUnit();
            Shrine shrine = PickSelectable(screenCoordinates) as Shrine;
            if (shrine != null)
            {
                if (AttemptShrinePurchase(shrine)) {
					return true;
				}
                
				//show the shrine info
                if (selectedUnit == null || !selectedUnit.IsExecutingOrder) {
                	World.Instance.GameManager.AddDialog(DialogShrineInfo.Create(shrine, GetCurrentPlayer()));
                	return true;
                }
            }

            if (selectedUnit != null && selectedUnit.IsExecutingOrder) {
				
				if (selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT) {
					if (TargetClick(selectedUnit, screenCoordinates, true)) {
						return true;
					}

					if (!TBSMouseCursor.Instance.IsMouseOverUIButtons()) {
						Vector2 worldCoordinates = World.Instance.Camera.ScreenToWorld(screenCoordinates);
						float dist = (worldCoordinates - selectedUnit.Position).Length();

						// Example: with a maximum action range of 5, a double-click 8.5 world
						// units away cancels targeting, while one 7.9 units away leaves it open.
						if (dist > selectedUnit.GetActionRangeMax(selectedUnit.GetTargetModeAction()) + 3.0f){
							selectedUnit.ActionTargetCancel();
							return true;
						}
					}
				}
			}

			if (ConfirmedClick(screenCoordinates, false, true)) {
				return true;
			}
                
			if (selectedUnit != null && selectedUnit.IsExecutingOrder) {
				if (selectedUnit.GetMode() == Unit.Modes.MOVING || selectedUnit.GetMode() == Unit.Modes.MOVING_INTO_BLDG) {
					if ((selectedUnit.MoveLeft > 0.0f) && (NavGraph != null) && !TBSMouseCursor.Instance.IsMouseOverUIButtons()) {
						// The destination snaps to the nearest navigation node. When the unit can
						// still act, the targetable under the cursor is kept as its
						// PlayerUITarget.
						selectedUnit.AIMoveTo(NavGraph.GetNodePosition(NavGraph.FindNearestNode(World.Instance.Camera.ScreenToWorld(screenCoordinates))), true);

						if (selectedUnit.CanAct()) {
							selectedUnit.Boid.PlayerUITarget = PickTargetable(screenCoordinates);
						}
					}
				}
			}
			return true;
        }

		/// <summary>
		/// Picks the cursor for the pointer position. The starting cursor is MapScrollActive during
		/// a grab, MapScrollAvailable when nothing is selected, and Normal otherwise, and it stays
		/// unless the selected unit is running an order. In target mode, the closest valid target
		/// sets Attack, Use or Spell and is selected live. Otherwise, hovering checks the actions
		/// under the pointer, or shows Move when the unit has movement left.
		/// </summary>
		public override bool MouseMotionEvent(Vector2 screenCoordinates)
		{
			//disallow picking stuff during AI turn
			if (!AllowInput()) {
				TBSMouseCursor.Instance.Cursor = TBSMouseCursor.CursorType.Normal;
				return false;
			}

			MaybeMovePlayerScroll(screenCoordinates);

			Unit unit = GetSelectedUnit();
			TBSMouseCursor.CursorType curCursor = TBSMouseCursor.CursorType.Normal;

			if (m_bMapScrollGrab == true) {
				curCursor = TBSMouseCursor.CursorType.MapScrollActive;
			} else if (!TBSMouseCursor.Instance.HasSelection) {
				curCursor = TBSMouseCursor.CursorType.MapScrollAvailable;
			}

			if (unit == null || !unit.IsExecutingOrder) {
				TBSMouseCursor.Instance.Cursor = curCursor;
				return false;
			}

			// While the button stays down after a press on a moving unit, the recorded move
			// position follows the pointer.
			if (ScreenMoveEnabled && InputManager.Instance.IsMouseButtonDown(InputManager.MouseButton.Left))
				ScreenMovePosition = screenCoordinates;

			if (unit.GetTargetModeAction() == UnitAction.Types.NONE) {
				IOrderExecutor unitHit = PickSelectable(screenCoordinates) as IOrderExecutor;

				// Hovering another unit that can take orders shows the normal cursor, since a
				// click there selects that unit rather than moving.
				if (unitHit != null && unitHit != unit && !InputManager.Instance.IsMouseButtonDown(InputManager.MouseButton.Left) && CanBeIssuedOrders(unitHit)) {
					curCursor = TBSMouseCursor.CursorType.Normal;
				} else if (unit.MoveLeft > 0.0f)
				{
					curCursor = TBSMouseCursor.CursorType.Move;
				}
			}

			if (unit.GetTargetModeAction() != UnitAction.Types.NONE) {
				UnitAction action = unit.GetAction(unit.GetTargetModeAction());
				if (action != null) {
					ITargetable target = PickClosestValidTarget(unit, action, screenCoordinates);

					if (target != null) {
						if (action.ActionType == UnitAction.Types.ATTACK) {
							curCursor = TBSMouseCursor.CursorType.Attack;
						} else if (action.ActionType == UnitAction.Types.PICKUP_SKULL || action.ActionType == UnitAction.Types.HAUNT || action.ActionType == UnitAction.Types.PICKUP_ITEM) {
							curCursor = TBSMouseCursor.CursorType.Use;
						} else {
							curCursor = TBSMouseCursor.CursorType.Spell;
						}

						//you don't get to change your mind if it's timed out
						if (TBSMouseCursor.Instance.IsTimedOut == false) {
							unit.ActionTargetSelect(target);
						}
					}
				}
			} else if (unit.ActionCount < unit.ActionsPerRound && !InputManager.Instance.IsMouseButtonDown(InputManager.MouseButton.Left)) {
				SelectActionTargets(screenCoordinates, m_pickTargets, m_pickActions);

				if (HasMultipleActions(m_pickActions)) {
					curCursor = TBSMouseCursor.CursorType.MultipleActions;
				} else if (m_pickActions.Count > 0) {
					if (m_pickActions[0].ActionType == UnitAction.Types.ATTACK) {
						curCursor = TBSMouseCursor.CursorType.Attack;
					} else if (m_pickActions[0].ActionType == UnitAction.Types.PICKUP_SKULL || m_pickActions[0].ActionType == UnitAction.Types.HAUNT || m_pickActions[0].ActionType == UnitAction.Types.PICKUP_ITEM) {
						curCursor = TBSMouseCursor.CursorType.Use;
					} else {
						curCursor = TBSMouseCursor.CursorType.Spell;
					}
				}
			}

			TBSMouseCursor.Instance.Cursor = curCursor;
			return true;
		}

		/// <summary>
		/// The delta is clamped to ±200 and scaled to s_zoomFactor × 0.1 × delta / 200. Example: a
		/// delta of 100 gives 0.05 × s_zoomFactor, and 500 is clamped to 200, giving 0.1 ×
		/// s_zoomFactor. A zero delta clears m_bWasZooming. UpdateZoomVelocity then applies the
		/// result.
		/// </summary>
		public override bool MouseWheelEvent(int scrollValue, int delta)
		{
			if (!AllowInput() ) {
				return false;
			}
			if (delta > 0) {
				m_zoomVelocity = Screen.s_zoomFactor * .1f * MathUtil.Clamp(delta, 0, 200) / 200.0f;
				m_bWasZooming = true;
			} else if (delta < 0) {
				m_zoomVelocity = Screen.s_zoomFactor * .1f * MathUtil.Clamp(delta, -200, 0) / 200.0f;
				m_bWasZooming = true;
			} else {
				m_bWasZooming = false;
			}
			UpdateZoomVelocity();
			return true;
		}

        /// <summary>
        /// The zoom keys reuse the wheel path with a delta of ±100, which is half the largest step
        /// the wheel allows.
        /// </summary>
        public void OnZoomInKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
        {
            this.MouseWheelEvent(100, 100); 
        }

        public void OnZoomOutKeyDown(object o, Microsoft.Xna.Framework.Input.Keys key)
        {
            this.MouseWheelEvent(-100, -100);
        }
		
		#endregion 

		/// <summary>
		/// True when any primary, secondary or tertiary action is valid for the unit right now and
		/// lists the target. Unlike FindActionsForTarget, it checks all three tiers, checks
		/// IsValid, and ignores skull corpses.
		/// </summary>
		private bool IsValidTarget(Unit instigator, ITargetable target)
		{
			if (instigator == null || target == null) {
				return false;
			}
			for (int i = 0; i < instigator.PrimaryActions.Length; i++) {
				UnitAction action = instigator.PrimaryActions[i];
				
				if (action.IsValid(instigator) && action.ValidTargets.Contains(target)) {
					return true;
				}
			}
			for (int i = 0; i < instigator.SecondaryActions.Length; i++) {
				UnitAction action = instigator.SecondaryActions[i];
				if (action.IsValid(instigator) && action.ValidTargets.Contains(target)) {
					return true;
				}
			}
			for (int i = 0; i < instigator.TertiaryActions.Length; i++) {
				UnitAction action = instigator.TertiaryActions[i];
				if (action.IsValid(instigator) && action.ValidTargets.Contains(target)) {
					return true;
				}
			}
			return false;
		}



		/// <summary>
		/// A touch is refused while input is blocked or a dragged unit move is in progress. When
		/// the selected unit is targeting or running an order, the touch is accepted only if
		/// something under it offers an action. As a side effect, the shared pick lists are
		/// refilled.
		/// </summary>
		public override bool TouchGestureDownEvent(GestureManager.Touch touch)
		{
			if (!AllowInput() ) {
				return false;
			}

			if (IsInDragUnitMove) {
				return false;
			}

			Vector2 secondTouch = touch.curPos;

			Unit unit = GetSelectedUnit();
            ISelectable intialTouch = PickSelectable(secondTouch);
			
			bool bTargetting = unit != null && unit.GetMode() == Unit.Modes.TARGET_SELECT;
			bool bExecutingAction = unit != null && unit.IsExecutingOrder;
			if (bTargetting || bExecutingAction) {
				SelectActionTargets(secondTouch, m_pickTargets, m_pickActions);
				if (m_pickTargets.Count <= 0 || m_pickTargets[0] == null) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Dispatches on the type of the first touch. Two-finger gestures need a second touch, or
		/// they return false. DoubleTapFirst acts as a tap only before the double-tap window times
		/// out. Hold and DragStart are not consumed.
		/// </summary>
		public override bool TouchGestureEvent(GestureManager.Touch[] touches)
		{
			if (!AllowInput() ) {
				return false;
			}
			if (touches.Length < 1) {
				return false;
			}
			switch (touches[0].type) {
			case GestureManager.Touch.Type.Hold:
				return false;
			case GestureManager.Touch.Type.DragStart:
				return false;
			case GestureManager.Touch.Type.Drag:
				return this.TouchDoDrag(touches[0]);
			case GestureManager.Touch.Type.DragDone:
				return this.TouchDoDragDone(touches[0]);
			case GestureManager.Touch.Type.TapInstant:
				return this.TouchDoTap(touches[0]);
			case GestureManager.Touch.Type.DoubleTapFirst:
				if (!GestureManager.Instance.DoubleTapDidTimeOut) {
					return this.TouchDoTap(touches[0]);
				}
				break;
			case GestureManager.Touch.Type.DoubleTap:
				return this.TouchDoDoubleTap(touches[0]);
			case GestureManager.Touch.Type.TandemTap:
				if (touches.Length < 2) {
					return false;
				}
				return this.TouchDoTandemTap(touches[0], touches[1]);
			case GestureManager.Touch.Type.Pinch:
				if (touches.Length < 2) {
					return false;
				}
				return this.TouchDoPinch(touches[0], touches[1]);
			case GestureManager.Touch.Type.PinchDone:
				if (touches.Length < 2) {
					return false;
				}
				return this.TouchDoPinchDone(touches[0], touches[1]);
			}
			return false;
		}

		/// <summary>
		/// A drag moves the unit when the player's selected unit is in a move order. Otherwise the
		/// base camera drag runs, and m_bWasCamMoving records whether it moved the camera.
		/// </summary>
		public override bool TouchDoDrag(GestureManager.Touch touch)
		{
			MaybeMovePlayerScroll(touch.curPos);
			
			Unit unit = GetPlayerSelectedUnit();
			bool bIsMoving = unit != null && unit.IsExecutingOrder && 
				(unit.GetMode() == Unit.Modes.MOVING || unit.GetMode() == Unit.Modes.MOVING_INTO_BLDG);
			
			if (bIsMoving) {
				return TouchUnitMove(unit, touch);
			}
			
			if (base.TouchDoDrag(touch)) {
				m_bWasCamMoving = true;
				return true;
			}
			m_bWasCamMoving = false;
			return false;
		}

		/// <summary>
		/// A drag that was moving a unit is finished by TouchUnitMoveDone. Any other drag is left
		/// to the base class.
		/// </summary>
		public override bool TouchDoDragDone(GestureManager.Touch touch)
		{
			if (IsInDragUnitMove) {
				return TouchUnitMoveDone();
			}

			return base.TouchDoDragDone(touch);
		}

		public override bool TouchDoTap(GestureManager.Touch touch)
		{
			return TouchDoTap(touch.curPos);
		}

		/// <summary>
		/// For a unit in target selection, the tap goes to TargetClick and counts as handled
		/// whatever the result. For a moving unit, it opens the radial menu or starts the single
		/// action, or else moves toward the tapped targetable. Tapping the selected idle unit asks
		/// ConfirmedClick, and tapping the selected shrine tries a purchase. Any tap left unhandled
		/// selects whatever was hit.
		/// </summary>
		public bool TouchDoTap(Vector2 screenCoordinates)
		{
			bool handled = false;
			
			Unit unit = GetSelectedUnit();
            ISelectable selectableHit = PickSelectable(screenCoordinates);

			bool bIsExecutingOrder = unit != null && unit.IsExecutingOrder;

			if (!handled) {
				if (bIsExecutingOrder) {
					if (unit.GetMode() == Unit.Modes.TARGET_SELECT) {
						TargetClick(unit, screenCoordinates, false);
						handled = true;
					}
					else if (unit.GetMode() == Unit.Modes.MOVING || unit.GetMode() == Unit.Modes.MOVING_INTO_BLDG) {
						SelectActionTargets(screenCoordinates, m_pickTargets, m_pickActions);
						if (HasMultipleActions(m_pickActions)) {
							World.Instance.GameManager.AddDialog(DialogRadialActionSelect.Create(screenCoordinates, GetCurrentPlayer(), unit, m_pickActions));
						}
						else if (m_pickActions.Count > 0) {
							unit.ActionTargetStart(m_pickActions[0].ActionType, false);
							// When no valid target is close to the tap, UpdateSelectedTarget picks
							// one for the action that was just started.
							ITargetable target = PickClosestValidTarget(unit, m_pickActions[0], screenCoordinates);
							if (target != null) {
								unit.ActionTargetSelect(target);
							} else {
								unit.UpdateSelectedTarget(true);
							}
						} else {
							//move to spot, unless an own unit was tapped
							if (unit.CanAct()) {
								// Tapping a unit with the same owner while moving does nothing.
								// The tap is still marked handled below, so the selection fallback
								// does not run either.
								bool bTappedOwnUnit = selectableHit is Unit && ((Unit)selectableHit).GetOwner() == unit.GetOwner();
								if (!bTappedOwnUnit) {
									ITargetable target = PickTargetable(screenCoordinates);
									if (target != null) {
										// The unit walks to the navigation node nearest the tapped
										// target, and that target is kept as its PlayerUITarget.
										unit.AIMoveTo(NavGraph.GetNodePosition(NavGraph.FindNearestNode(target.GetPos())), true);
										unit.Boid.PlayerUITarget = target;
									}
								}
							}
						}
						handled = true;
					}
				} else if (unit != null && selectableHit == unit) {
					//get confirmation before moving
					handled = ConfirmedClick(screenCoordinates, false, true);
				} else {
					Shrine shrine = GetSelectedActor() as Shrine;
					if (shrine != null && shrine == selectableHit && AttemptShrinePurchase(shrine)) {
						handled = true;
					}
				}
			}

			// The fallback selects the tapped object only when no earlier branch consumed the tap.
			if (!handled && selectableHit != null) {
				SelectedActor.Instance.SetSelection(selectableHit, false, true);
				handled = true;
			}
            return handled;
		}
	}
}
