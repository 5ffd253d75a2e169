/*
 * Drives the animations of battle units and defines the custom animation states they use. The
 * UnitAnimSM constructor registers every state under a logical key and links some of them through
 * NextStateName. GetDefaultState picks the fallback state from the unit's condition, in priority
 * order. Update reads the IsMoving flag set from outside, mirrors the sprite by the sign of
 * Owner.Size.X, starts or stops the staged locomotion states when movement begins or ends, sets
 * the animation time scale, and then hands over to the base machine. The small AnimState
 * subclasses mainly override CanExitFor to decide which states may interrupt them.
 */
using System;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using Microsoft.Xna.Framework;

namespace TBS
{
	/// <summary>
	/// Can be left only for the state named in NextStateName, compared without regard to case.
	/// GetDefaultState keeps returning it while it is current, so the fallback logic does not
	/// replace it either.
	/// </summary>
	public class AnimState_OnlyExitForNext : AnimState_PlayCustom
	{
		public AnimState_OnlyExitForNext(string animName)
			: base(animName)
		{
		}

		public override bool CanExitFor(AnimState newState)
		{
			return 0 == String.Compare(newState.Name, NextStateName, StringComparison.OrdinalIgnoreCase);
		}
	}

	public class UnitAnimSM : AnimStateMachine
	{
		/// <summary>
		/// Stays false until a facing is set by InitSaveDirection, InitAuthoredDirection or the
		/// first Update with dt &gt; 0. Until then, Update derives the facing from the owning
		/// player's scroll side.
		/// </summary>
		private bool m_bInitFacing;
		/// <summary>
		/// Facing left corresponds to a positive Size.X and facing right to a negative one, so the
		/// default matches an unflipped sprite.
		/// </summary>
		private bool m_bFacingLeft = true;

		// For custom behaviors
		private AnimState_PlayStagedLoop m_locoStateAP;
		private AnimState_PlayStagedLoop m_locoStateNoAP;
		private AnimState_PlayStagedLoop m_locoStateGeneralSleep;
		/// <summary>
		/// Filled only through SetGeneralLocoAPStates and may be null, which is why Update
		/// null-checks these two fields before setting IsStopping.
		/// </summary>
		private AnimState_PlayStagedLoop m_locoStateAP_General1Sword;
		private AnimState_PlayStagedLoop m_locoStateAP_General2Sword;

		public UnitAnimSM()
		{
			// In each pair, the constructor argument is the clip to play and the AddState key is
			// the name used by GoToState, GetState and NextStateName. For example, "death" plays
			// DEATH and then chains to "skull_idle".
			AnimState ast = null;

			ast = new AnimState_Idle("IDLE");
			AddDefaultState("idle", ast);

			ast = new AnimState_Idle("ACTIVATED_AP");
			AddState("idle_activated_AP", ast);

			ast = new AnimState_Idle("ACTIVATED_no_AP");
			AddState("idle_activated_noAP", ast);

			ast = new AnimState_Idle("neutral_non_playable");
			AddDefaultState("non_playable", ast);

			ast = new AnimState_PlayCustom("Select_bump_idle");
			AddState("select_idle", ast);

			ast = new AnimState_PlayCustom("Select_bump_neutral");
			AddState("select_neutral", ast);

			ast = new AnimState_PlayCustom("Select_bump_no_AP");
			AddState("select_noAP", ast);

			ast = new AnimState_PlayCustom("ATTACK_targeting");
			AddState("select_activated", ast);

			ast = new AnimState_PlayCustom("Select_bump_sleeping");
			AddState("select_sleeping", ast);

			ast = new AnimState_AttackRush("ATTACK_rush");
			AddState("attack_rush", ast);

			ast = new AnimState_PlayCustom("ATTACK_hit");
			ast.NextStateName = "targeting_loop";
			AddState("attack_hit", ast);

			ast = new AnimState_PlayCustom("ATTACK_targeting");
			ast.NextStateName = "targeting_loop";
			AddState("targeting", ast);

			ast = new AnimState_Idle("targeting_LOOP");
			AddState("targeting_loop", ast);

			ast = new AnimState_PlayCustom("ATTACK_targeting");
			ast.NextStateName = "targeting_loop";
			AddState("target_counter_attack", ast);

			// The exit clip is empty, so this staged loop has only an enter clip and a loop clip.
			ast = new AnimState_PlayStagedLoop("Haunt_Enter", "Haunt_Loop", "");
			AddState("haunt", ast);

			ast = new AnimState_Idle("Haunt_Loop");
			AddState("haunt_idle", ast);

			ast = new AnimState_PlayCustom("HIT_unprotected");
			AddState("hit", ast);

			ast = new AnimState_PlayCustom("HIT_1");
			ast.NextStateName = "targeting_loop";
			AddState("hit_counter", ast);

			ast = new AnimState_Falling("HIT_falling");
			AddState("falling", ast);

			ast = new AnimState_PlayCustom("put_away_weapon");
			ast.NextStateName = "idle_activated_noAP";
			AddState("put_away_weapon", ast);

			ast = new AnimState_PlayCustom("DEATH");
			ast.NextStateName = "skull_idle";
			AddState("death", ast);

			ast = new AnimState_PlayCustom("Eat_Skull");
			AddState("eat_skull", ast);

			ast = new AnimState_PlayCustom("Potion_Drink");
			AddState("drink_potion", ast);

			ast = new AnimState_PlayCustom("SKULL_idle");
			ast.Looping = true;
			AddState("skull_idle", ast);

			ast = new AnimState_Helmet("SKULL_helmet_idle");
			ast.Looping = true;
			AddState("helmet_idle", ast);

			ast = new AnimState_PlayStagedLoop("SKULL_selected_entry", "SKULL_selected_loop", "SKULL_selected_drop");
			AddState("skull_selected", ast);

			ast = new AnimState_PlayCustomHold("SKULL_selected_eat");
			AddState("skull_eaten", ast);

			ast = new AnimState_PlayCustom("SKULL_jumpy");
			ast.Looping = true;
			AddState("skull_jumpy", ast);

			ast = new AnimState_PlayCustom("SLEEPING");
			AddState("sleeping", ast);

			m_locoStateAP = new AnimState_PlayStagedLoop("Move_Enter_AP", "Move_Loop_AP", "Move_Exit_AP");
			AddState("loco_AP", m_locoStateAP);

			m_locoStateNoAP = new AnimState_PlayStagedLoop("Move_Enter_no_AP", "Move_Loop_no_AP", "Move_Exit_no_AP");
			AddState("loco_noAP", m_locoStateNoAP);

			m_locoStateGeneralSleep = new AnimState_PlayStagedLoop("Move_Enter_sleeping", "Move_Loop_sleeping", "Move_Exit_sleeping");
			AddState("loco_sleeping", m_locoStateGeneralSleep);

			ast = new AnimState_PlayCustomSynced("CUTSCENE_talking_unit");
			ast.Looping = true;
			AddState("talk", ast);

			ast = new AnimState_PlayCustomSynced("No_weapon_talking");
			ast.Looping = true;
			AddState("talk_no_weapon", ast);

			ast = new AnimState_PlayCustomSynced("CUTSCENE_skull_talk");
			ast.Looping = true;
			AddState("talk_dead", ast);

			ast = new AnimState_PlayStagedLoop("intoWINCE", "WINCE", "");
			AddState("wince", ast);

			ast = new AnimState_NoInterrupt("Cheer");
			AddState("cheer", ast);

			// Takes an empty clip name; this state plays nothing itself and forwards its lifecycle
			// to the "non_playable" state.
			ast = new AnimState_Frozen();
			AddState("frozen", ast);

			ast = new AnimState_Idle("dizzy");
			AddState("dizzy", ast);
		}

		/// <summary>
		/// Derives the facing from the sign the saved Size already has: X &gt; 0 means left, and X
		/// = 0 counts as right.
		/// </summary>
		public void InitSaveDirection()
		{
			m_bInitFacing = true;
			m_bFacingLeft = Owner.Size.X > 0.0f;
		}

		/// <summary>
		/// Has no effect when the owner is not a Unit or has no authored direction. Otherwise it
		/// rewrites the sign of Size.X to match the authored direction and marks the facing as
		/// initialised.
		/// </summary>
		public void InitAuthoredDirection()
		{
			Unit unit = Owner as Unit;
			if (unit != null && unit.AuthoredFacingDir != MoveToPoint.FacingDir.NONE)
			{
				m_bInitFacing = true;
				m_bFacingLeft = (unit.AuthoredFacingDir == MoveToPoint.FacingDir.LEFT);

				if (m_bFacingLeft)
					Owner.Size = new Vector2(Math.Abs(Owner.Size.X), Owner.Size.Y);
				else
					Owner.Size = new Vector2(-Math.Abs(Owner.Size.X), Owner.Size.Y);
			}
		}

		/// <summary>
		/// The checks run in priority order and the first match wins. In the editor the dead check
		/// is skipped. Example: a unit of the current player with ActionCount 2 and ActionsPerRound
		/// 2, in a normal round and not stunned, reaches idle_activated_noAP.
		/// </summary>
		public override AnimState GetDefaultState()
		{
			Unit owner = Owner as Unit;
			if (!World.Instance.IsEditor && owner.IsDead())
			{
				if (owner.SkullConsumed)
					return GetState("helmet_idle");
				else
					return GetState("skull_idle");
			}
			if (owner.HauntingBuilding != null)
			{
				// While the unit haunts a building, an already running "haunt" state is kept;
				// otherwise the fallback is the looping haunt idle.
				if (IsInState("haunt"))
					return GetState("haunt");
				else
					return GetState("haunt_idle");
			}
			if (ShogunSleeping())
				return GetState("sleeping");

			if (owner.AnimSM.GetCurrentState() is AnimState_OnlyExitForNext)
				return owner.AnimSM.GetCurrentState();

			if (owner.IsOniWaitingForTurn)
				return GetState("summoned_phantom");

			if (ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY
				 && !ScreenPlayLevel.IsStoppingScript)
			{
				if (owner.ScriptCutsceneNoWeapon)
					return this.GetState("non_playable");
				else
					return this.GetState("idle");
			}
			else if (UnitFX.HasFX(UnitFX.FXType.Stun, owner))
			{
				// Falls back to non_playable if no dizzy state is registered.
				AnimState state = this.GetState("dizzy");
				return (state != null) ? state : GetState("non_playable");
			}
			else if (ScreenPlayLevel.GetPlayer() != null && ScreenPlayLevel.GetPlayer() != owner.GetOwner())
				return this.GetState("non_playable");
			else if (owner.ActionCount >= owner.ActionsPerRound || owner.IsFrozen)
				return this.GetState("idle_activated_noAP");
			else if (owner.IsExecutingOrder)
				return this.GetState("idle_activated_AP");
			else if (!ScreenPlayLevel.HasBeenIssuedOrders(owner))
				return this.GetState("non_playable");
			else
				return this.GetState("idle");
		}

		/// <summary>
		/// True while the current state is any of these death or falling keys.
		/// </summary>
		public bool IsGeneralDeathAnim()
		{
			return IsInState("death") || IsInState("death_keep_head") || IsInState("death_ledge_keep_head")
				 || IsInState("death_ledge") || IsInState("falling"); 
		}

		public override void Update(float dt)
		{
			Unit owner = m_owner as Unit;
			Vector2 dir = Direction;
			// On the first update with time passing and no facing set yet, the movement direction
			// is replaced by the player's scroll side.
			if (!m_bInitFacing && dt > 0.0f)
			{
				if (owner.GetOwner().IsScrollOnRight)
					dir = Vector2.UnitX;
				else
					dir = -Vector2.UnitX;
				m_bInitFacing = true;
			}
			// The 0.00001 dead zone means a near-zero X keeps the current facing. The size is
			// rewritten only when the facing actually flips.
			if (dir.X > 0.00001f)
			{
				if (m_bFacingLeft)
				{
					Owner.Size = new Vector2(-Math.Abs(Owner.Size.X), Owner.Size.Y);
					m_bFacingLeft = false;
				}
			}
			else if (dir.X < -0.00001f)
			{
				if (!m_bFacingLeft)
				{
					Owner.Size = new Vector2(Math.Abs(Owner.Size.X), Owner.Size.Y);
					m_bFacingLeft = true;
				}
			}

			// While Owner.InChangeSizeTo() reports true, the facing sign is applied again to
			// whatever X the size change produced.
			if (Owner.InChangeSizeTo())
			{
				Owner.Size = new Vector2((m_bFacingLeft ? Math.Abs(Owner.Size.X) : -Math.Abs(Owner.Size.X)), Owner.Size.Y);
			}

			if (IsShogun())
			{
				var unit = Owner as Unit;
				// Example: with ActionsPerRound 2 and ActionCount 1, the one-sword state is
				// chosen; any other count selects the two-sword state.
				if (unit.ActionCount == unit.ActionsPerRound - 1)
					m_locoStateAP = m_locoStateAP_General1Sword;
				else
					m_locoStateAP = m_locoStateAP_General2Sword;
			}

			// detect change direction, need to either start or stop states
			if (m_bIsMoving && !m_bWasMoving)
			{
				// start moving
				if (ShogunSleeping())
				{
					// The second argument is true when the staged state is already in its LOOP or
					// FINISH stage. The same rule is used for all three locomotion branches.
					GoToState(m_locoStateGeneralSleep.Name, m_locoStateGeneralSleep.Stage == AnimState_PlayStagedLoop.StageType.LOOP || m_locoStateGeneralSleep.Stage == AnimState_PlayStagedLoop.StageType.FINISH);
				}
				else if (owner.ActionCount >= owner.ActionsPerRound || owner.ScriptCutsceneNoWeapon)
				{
					GoToState(m_locoStateNoAP.Name, m_locoStateNoAP.Stage == AnimState_PlayStagedLoop.StageType.LOOP || m_locoStateNoAP.Stage == AnimState_PlayStagedLoop.StageType.FINISH);
				}
				else
				{
					GoToState(m_locoStateAP.Name, m_locoStateAP.Stage == AnimState_PlayStagedLoop.StageType.LOOP || m_locoStateAP.Stage == AnimState_PlayStagedLoop.StageType.FINISH);
				}
			}
			else if (!m_bIsMoving && m_bWasMoving)
			{
				// stop moving
				m_locoStateAP.IsStopping = true;
				// Which locomotion state is playing is not tracked, so every one of them is
				// flagged to stop.
				m_locoStateNoAP.IsStopping = true;
				m_locoStateGeneralSleep.IsStopping = true;
				if (m_locoStateAP_General1Sword != null)
					m_locoStateAP_General1Sword.IsStopping = true;
				if (m_locoStateAP_General2Sword != null)
					m_locoStateAP_General2Sword.IsStopping = true;
			}

			// Own units of the local player run at 1.75x when ShouldUseFastSpeed is true, except
			// for the WinterGoddess archetype. Outside ACTION mode the scale is otherwise reset to
			// 1; in ACTION mode it is left as it is.
			if (owner.ShouldUseFastSpeed() && !owner.IsRemote && ScreenPlayLevel.GetPlayer() == owner.GetOwner() &&
				!(owner.GetArchetype() is UnitArchetype_WinterGoddess))
			{
				owner.AnimTimeScale = 1.75f;
			}
			else if (owner.GetMode() != Unit.Modes.ACTION)
			{
				owner.AnimTimeScale = 1.0f;
			}

			// Stored so the next Update can detect the start or end of movement by comparing with
			// the new value of IsMoving.
			m_bWasMoving = m_bIsMoving;

			base.Update(dt);
		}

		/// <summary>
		/// Always false in script-only rounds. Otherwise it looks up PlayerShogunActive on the
		/// current territory map page, indexed by the owner's MapPlacement, and returns its
		/// negation.
		/// </summary>
		private bool ShogunSleeping()
		{
			if (ScreenPlayLevel.RoundMode() == ScreenPlayLevel.Mode.ROUND_SCRIPT_ONLY)
				return false;

			var unit = m_owner as Unit;

			if (unit != null && 
				unit.GetArchetype() is UnitArchetype_Shogun && 
				unit.GetOwner() != null && 
				Map.Instance.CurrentPage != null)
			{
				return !((TerritoryMap)Map.Instance.CurrentPage).PlayerShogunActive[unit.GetOwner().MapPlacement];
			}

			return false;
		}


		/// <summary>
		/// Uses the same unit, archetype, owner and page conditions as ShogunSleeping, without the
		/// round-mode check or the active lookup.
		/// </summary>
		private bool IsShogun()
		{
			var unit = m_owner as Unit;

			return unit != null &&
				unit.GetArchetype() is UnitArchetype_Shogun &&
				unit.GetOwner() != null &&
				Map.Instance.CurrentPage != null;
		}

		bool m_bWasMoving;
		bool m_bIsMoving;
		/// <summary>
		/// Set from outside; Update compares it with its value from the previous update to start or
		/// stop locomotion.
		/// </summary>
		public bool IsMoving
		{
			get { return m_bIsMoving; }
			set { m_bIsMoving = value; }
		}

		/// <summary>
		/// Both states may be null. In that case a shogun's Update assigns null to m_locoStateAP.
		/// </summary>
		public void SetGeneralLocoAPStates(AnimState_PlayStagedLoop state1sword, AnimState_PlayStagedLoop state2sword)
		{
			m_locoStateAP_General1Sword = state1sword;
			m_locoStateAP_General2Sword = state2sword;
		}
	}

	/// <summary>
	/// A falling unit can only be taken over by the death states, the skull idle, or "win".
	/// </summary>
	internal class AnimState_Falling : AnimState_PlayCustom
	{
		public AnimState_Falling(string animName)
			: base(animName)
		{
		}

		public override bool CanExitFor(AnimState newState)
		{
			return newState != null && 
				(newState.Name == "death" || newState.Name == "skull_idle"
				|| newState.Name == "death_keep_head"
				|| newState.Name == "death_ledge"
				|| newState.Name == "death_ledge_keep_head"
				|| newState.Name == "win"); 
		}
	}

	/// <summary>
	/// Refuses every transition through CanExitFor.
	/// </summary>
	internal class AnimState_GeneralVictory : AnimState_PlayCustomHold
	{
		public AnimState_GeneralVictory(string animName)
			: base(animName)
		{
		}

		public override bool CanExitFor(AnimState newState)
		{
			return false;
		}
	}

	/// <summary>
	/// Units whose archetype has m_bRangedAttack can be interrupted by any state. Melee rushes
	/// yield only to death, hit, a new rush, or the skull and helmet idles.
	/// </summary>
	internal class AnimState_AttackRush : AnimState_PlayCustomHold
	{
		public AnimState_AttackRush(string animName)
			: base(animName)
		{
		}

		public override bool CanExitFor(AnimState newState)
		{
			Unit unit = m_owner.Owner as Unit;
			if (unit != null && unit.GetArchetype().m_bRangedAttack)
				return true;

			return newState != null &&
				(newState.Name == "death" || newState.Name == "attack_hit" ||
				newState.Name == "attack_rush" || newState.Name == "death_keep_head" ||
				newState.Name == "death_ledge" || newState.Name == "death_ledge_keep_head" ||
				newState.Name == "skull_idle" || newState.Name == "helmet_idle");
		}
	}

	/// <summary>
	/// Once entered, CanExitFor refuses every new state.
	/// </summary>
	internal class AnimState_Helmet : AnimState_PlayCustom
	{
		public AnimState_Helmet(string animName)
			: base(animName)
		{
		}

		public override bool CanExitFor(AnimState newState)
		{
			return false;
		}

	}

	/// <summary>
	/// Wraps a one-sword, a two-sword and an optional sleeping state under the two-sword state's
	/// name, looping flag and next state. The real state is chosen in OnEnter, and every other call
	/// is forwarded to it. m_activeState is null before OnEnter, after OnExit, and when the owner
	/// is not a Unit.
	/// </summary>
	internal class AnimState_GeneralSwordChooser : AnimState
	{
		private AnimState m_oneSwordState;
		private AnimState m_twoSwordState;
		private AnimState m_sleepingState;
		private AnimState m_activeState;

		public AnimState ActiveState { get { return m_activeState; } }

		public AnimState_GeneralSwordChooser(AnimState animState1, AnimState animState2)
			: this(animState1, animState2, null)
		{
		}

		public AnimState_GeneralSwordChooser(AnimState animState1, AnimState animState2, AnimState sleepingState)
		{
			m_oneSwordState = animState1;
			m_twoSwordState = animState2;
			m_sleepingState = sleepingState;
			m_name = animState2.Name;
			m_bLooping = m_twoSwordState.Looping;
			m_nextStateName = m_twoSwordState.NextStateName;
		}

		public override bool IsFinished()
		{
			return m_activeState.IsFinished();
		}

		public override bool CanExitFor(AnimState newState)
		{
			return m_activeState.CanExitFor(newState);
		}

		public override void OnEnter()
		{
			Unit owner = m_owner.Owner as Unit;
			if(owner != null)
			{
				// A sleeping shogun takes precedence over the sword count, but only if a sleeping
				// state was supplied.
				if(m_sleepingState != null && owner.IsSleepingShogun())
					m_activeState = m_sleepingState;
				else if(owner.IsGeneralAndOneSword)
					m_activeState = m_oneSwordState;
				else
					m_activeState = m_twoSwordState;
				m_activeState.OnEnter();
			}
		}

		public override void OnUpdate( float dt )
		{
			m_activeState.OnUpdate(dt);
		}

		public override void OnExit()
		{
			m_activeState.OnExit();
			// Cleared so the next OnEnter chooses again from the unit's current condition.
			m_activeState = null;
		}

		public override void AddVelocity( Vector2 vel )
		{
			m_activeState.AddVelocity(vel);
		}

		public override bool AllowMoveInput()
		{
			return m_activeState.AllowMoveInput();
		}

		public override void DebugDisplay( Vector2 pos )
		{
			m_activeState.DebugDisplay(pos);
		}

		/// <summary>
		/// Forwards only when the active state is an AnimState_NoInterrupt and otherwise does
		/// nothing.
		/// </summary>
		public void Override()
		{
			if(m_activeState as AnimState_NoInterrupt != null)
				((AnimState_NoInterrupt)m_activeState).Override();
		}
	}

	internal class AnimState_Frozen : AnimState_NoInterrupt
	{
		public AnimState_Frozen()
			: base("")
		{
			Looping = true;
		}

		public override void OnEnter()
		{
			AnimState state = m_owner.GetState("non_playable");
			if (state != null)
				state.OnEnter();
		}

		public override void OnExit()
		{
			AnimState state = m_owner.GetState("non_playable");
			if (state != null)
				state.OnExit();
		}

		public override void OnUpdate(float dt)
		{
			AnimState state = m_owner.GetState("non_playable");
			if (state != null)
				state.OnUpdate(dt);
		}

		/// <summary>
		/// Leaves freely once the unit is dead or no longer frozen. Otherwise the
		/// AnimState_NoInterrupt rule decides.
		/// </summary>
		public override bool CanExitFor(AnimState newState)
		{
			var unit = m_owner.Owner as Unit;
			if (unit != null && (unit.IsDead() || !unit.IsFrozen))
				return true;
			return base.CanExitFor(newState);
		}
	}
}
