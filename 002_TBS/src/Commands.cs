/*
 * Defines the script commands a map script runs in sequence. Each class derives from Command or
 * InstantCommand and overrides only the hooks it needs among Enter, Update, Exit, IsComplete,
 * Skip, Restore and Reset. Most commands act on the current ScreenPlayLevel, the World, or a
 * player found with Util.GetPlayerByMapPos. Four classes wrap other commands and pass hooks
 * through to them: Conditional, SkipOnlyCommand, CommandNoRestore and NonSkipOnlyCommand. Their
 * constructors call MapScript.s_internalDefaultScript.internalRemove with the number of inner
 * commands they were handed. State is shared in two places: WaitForRoundSpacing.s_lastValidRound
 * is read by both round-spacing waits, and TintUnit keeps one static effect actor for every
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Timers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Level;
using AngelXNA.Input;
using AngelXNA.UI;


namespace TBS
{
    namespace ScriptCommands
    {
        /// <summary>
        /// Turns the spirit walls of one player on or off when entered. If no player is found at
        /// the map position, nothing happens.
        /// </summary>
        public class SpiritWallEnable : InstantCommand
        {
            private bool m_bEnable;
            private int m_mapPos;            

            public SpiritWallEnable(bool bEnable, int mapPos)
            {
                m_bEnable = bEnable;
                m_mapPos = mapPos;
            }

            public override void Enter()
            {
                UnitOwner owner = Util.GetPlayerByMapPos(m_mapPos);
                if (owner != null)
                {
                    owner.SpiritWallMgr.WallsEnabled = m_bEnable;
                }
            }
        }

        /// <summary>
        /// Blocks the script until the level's count of used actions reaches a target number.
        /// </summary>
        public class WaitForNumActionsUsed : Command
        {
            private int m_numActions;
            private bool m_bExact;

            /// <summary>
            /// The one-argument form uses the non-exact test.
            /// </summary>
            public WaitForNumActionsUsed(int num)
                : this(num, false)
            {
            }

            public WaitForNumActionsUsed(int num, bool exact)
            {
                m_numActions = num;
                m_bExact = exact;
            }

            /// <summary>
            /// In non-exact mode, num 3 is satisfied by a count of 3, 4 or more. In exact mode only
            /// a count of exactly 3 satisfies it, so a count that jumps past the target to 4 does
            /// not complete the command.
            /// </summary>
            public override bool IsComplete()
            {
                if (!m_bExact)
                {
                    return (m_numActions <= ScreenPlayLevel.GetActionsUsed());
                }
                else
                {
                    return (m_numActions == ScreenPlayLevel.GetActionsUsed());
                }
            }
        }


        /// <summary>
        /// Sets IsGeneralAndOneSword on the general of the player at mapPos. The arguments come in
        /// the order (mapPos, enable), the reverse of SpiritWallEnable.
        /// </summary>
        public class SetGeneralOneSword : InstantCommand
        {
            private bool m_enable;
            private int m_mapPos;

            public SetGeneralOneSword(int mapPos, bool enable)
            {
                m_mapPos = mapPos;
                m_enable = enable;
            }

            public override void Enter()
            {
                UnitOwner owner = Util.GetPlayerByMapPos(m_mapPos);
                if (owner != null)
                {
                    // A player with no general is skipped silently.
                    if (owner.General != null)
                    {
                        owner.General.IsGeneralAndOneSword = m_enable;
                    }
                }
            }
        }


        /// <summary>
        /// Starts a camera shake with the given amount and duration on Enter. Skip and Restore are
        /// overridden to do nothing, so neither of them starts a shake.
        /// </summary>
        public class CameraShake : InstantCommand
        {
            float m_amount;
            float m_duration;
            public override void Restore()
            {
            }
            public CameraShake(float amount, float duration) 
            {
                m_amount = amount;
                m_duration = duration;
            }

            public override void Enter()
            {
                World.Instance.Camera.Shake(m_amount, m_duration);
            }

            public override void Skip()
            {
            }
        }

        /// <summary>
        /// Takes a named actor out of the level. If the actor is a Unit, it is also removed from
        /// its owner's units.
        /// </summary>
        public class RemoveActor : InstantCommand
        {
            private string m_actorName;

            public RemoveActor(string actorName)
            {
                m_actorName = actorName;
            }

            public override void Enter()
            {
                Actor actor = Actor.GetNamed(m_actorName);
                if (actor != null)
                {
                    // This requires the current screen to be a ScreenPlayLevel, because the result
                    // of the cast is used without a null check.
                    ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
                    screen.RemoveActor(actor);
                    
                    Unit unit = actor as Unit;
                    if (unit != null)
                    {
                        unit.GetOwner().RemoveUnit(unit);
                    }
                }
            }

            public override void Restore()
            {
            }
        }

        /// <summary>
        /// Picks one of two commands when it is entered and then behaves as that command until it
        /// completes.
        /// </summary>
        public class Conditional : Command
        {
            public delegate bool BoolFunc();

            private BoolFunc m_func;
            private Command m_trueCommand;
            private Command m_falseCommand;

            private Command m_activeCommand;

            /// <summary>
            /// The two-argument form has no false branch, so a false result makes the Conditional
            /// complete at once.
            /// </summary>
            public Conditional(Conditional.BoolFunc func, Command commandToExec)
                : this(func, commandToExec, null)
            {
            }

            public Conditional(Conditional.BoolFunc func, Command commandToExecTrue, Command commandToExecFalse)
            {
                m_func = func;
                m_trueCommand = commandToExecTrue;
                m_falseCommand = commandToExecFalse;

                // numCommands counts only the non-null branches. With both branches it is 2, with
                // just a true branch it is 1, and with none internalRemove is not called.
                int numCommands = ((commandToExecTrue != null)?1:0) + ((commandToExecFalse != null)?1:0);
                if (numCommands > 0)
                {
                    MapScript.s_internalDefaultScript.internalRemove(numCommands);
                }
            }

            public override void Restore()
            {
            }

            /// <summary>
            /// The predicate runs here, at Enter time, not at construction. The chosen branch is
            /// kept in m_activeCommand for the other hooks.
            /// </summary>
            public override void Enter()
            {
                if (m_func == null)
                {
                    m_activeCommand = null;
                }
                else if (m_func())
                {
                    m_activeCommand = m_trueCommand;
                }
                else
                {
                    m_activeCommand = m_falseCommand;
                }

                if (m_activeCommand != null)
                {
                    m_activeCommand.Enter();
                }
            }

            public override void Update(float dt)
            {
                if (m_activeCommand != null)
                {
                    m_activeCommand.Update(dt);
                }
            }

            public override void Exit(bool bIsLevelExiting)
            {
                if (m_activeCommand != null)
                {
                    m_activeCommand.Exit(bIsLevelExiting);
                }
            }

            /// <summary>
            /// If there is no predicate or the chosen branch is null, the command counts as
            /// complete right away.
            /// </summary>
            public override bool IsComplete()
            {
                return (m_activeCommand == null || m_activeCommand.IsComplete());
            }

            /// <summary>
            /// Clearing m_activeCommand makes the next Enter evaluate the predicate again rather
            /// than reuse the old branch.
            /// </summary>
            public override void Reset()
            {
                if (m_activeCommand != null)
                {
                    m_activeCommand.Reset();
                    m_activeCommand = null;
                }
            }

            /// <summary>
            /// If Enter has already chosen a branch, that branch is skipped. Otherwise the
            /// predicate is evaluated now and the matching branch is skipped, so the predicate may
            /// be called during skipping as well.
            /// </summary>
            public override void Skip()
            {
                if (m_activeCommand != null)
                {
                    m_activeCommand.Skip();
                }
                else if (m_func != null)
                {
                    if (m_func())
                    {
                        if (m_trueCommand != null)
                        {
                            m_trueCommand.Skip();
                        }
                    }
                    else
                    {
                        if (m_falseCommand != null)
                        {
                            m_falseCommand.Skip();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls the predicate on every IsComplete call and finishes the first time it returns
        /// true.
        /// </summary>
        public class WaitForConditional : Command
        {
            private Conditional.BoolFunc m_func;

            public WaitForConditional(Conditional.BoolFunc func)
            {
                m_func = func;
            }

            public override bool IsComplete()
            {
                return m_func();
            }
        }

        /// <summary>
        /// Does nothing in normal play: it has no Enter or Update, and IsComplete is always true.
        /// Only Skip, Restore and Reset reach the wrapped command, so its effect is applied only
        /// when the script is skipped or restored.
        /// </summary>
        public class SkipOnlyCommand : Command
        {
            private Command m_command;

            public SkipOnlyCommand(Command commandWhenSkipped)
            {
                m_command = commandWhenSkipped;

                // This removes one entry from the default script, matching the one command this
                // wrapper holds.
                TBS.MapScript.s_internalDefaultScript.internalRemove(1);
            }

            public override void Restore()
            {
                if (m_command != null)
                {
                    m_command.Restore();
                }
            }

            public override void Skip()
            {
                if (m_command != null)
                {
                    m_command.Skip();
                }
            }

            public override bool IsComplete()
            {
                return true;
            }

            public override void Reset()
            {
                if (m_command != null)
                {
                    m_command.Reset();
                }
            }
        }

        /// <summary>
        /// Runs the wrapped command in full but ignores Restore, so loading a saved state never
        /// replays it.
        /// </summary>
        public class CommandNoRestore : Command
        {
            private Command m_command;

            public CommandNoRestore(Command command)
            {
                m_command = command;

                // As in the other wrappers, one default-script entry is removed for the single
                // inner command.
                TBS.MapScript.s_internalDefaultScript.internalRemove(1);
            }

            public override void Restore()
            {
                // dont
            }

            public override void Enter()
            {
                if (m_command != null)
                {
                    m_command.Enter();
                }
            }

            public override void Update(float dt)
            {
                if (m_command != null)
                {
                    m_command.Update(dt);
                }
            }

            public override void Exit(bool bIsLevelExiting)
            {
                if (m_command != null)
                {
                    m_command.Exit(bIsLevelExiting);
                }
            }

            public override void Skip()
            {
                if (m_command != null)
                {
                    m_command.Skip();
                }
            }

            public override bool IsComplete()
            {
                // A null inner command completes immediately.
                return (m_command == null || m_command.IsComplete());
            }

            public override void Reset()
            {
                if (m_command != null)
                {
                    m_command.Reset();
                }
            }
        }

        /// <summary>
        /// The reverse of SkipOnlyCommand. The inner command runs fully in play, but Skip and
        /// Restore are empty, so skipping or restoring applies none of its effects.
        /// </summary>
        public class NonSkipOnlyCommand : Command
        {
            private Command m_command;

            public NonSkipOnlyCommand(Command commandWhenNotSkipped)
            {
                m_command = commandWhenNotSkipped;

                // One default-script entry is removed for the wrapped command.
                TBS.MapScript.s_internalDefaultScript.internalRemove(1);
            }

            public override void Restore()
            {
            }

            public override void Skip()
            {
            }

            public override void Enter()
            {
                if (m_command != null)
                {
                    m_command.Enter();
                }
            }

            public override void Exit(bool bIsLevelExiting)
            {
                if (m_command != null)
                {
                    m_command.Exit(bIsLevelExiting);
                }
            }

            public override void Update(float dt)
            {
                if (m_command != null)
                {
                    m_command.Update(dt);
                }
            }

            public override bool IsComplete()
            {
                return (m_command == null || m_command.IsComplete());
            }

            public override void Reset()
            {
                if (m_command != null)
                {
                    m_command.Reset();
                }
            }
        }

        /// <summary>
        /// Retints a named unit to a team colour and can play a poof effect over it. TeamColor.Max
        /// marks the unit as script-unowned and hides and disables its flag.
        /// </summary>
        public class TintUnit : Command
        {
            private string m_unitName;
            private UnitArchetype.TeamColor m_tint;
            private bool m_bPlayFX;
            /// <summary>
            /// There is one effect actor for every TintUnit, created by the first constructor that
            /// runs. Two TintUnits playing their effect at the same time would move and restart the
            /// same actor.
            /// </summary>
            private static SpriteActor s_fxActor = null;

            public TintUnit(string unitName, UnitArchetype.TeamColor team, bool bPlayFX)
            {
                m_unitName = unitName;
                m_tint = team;
                m_bPlayFX = bPlayFX;

                if (s_fxActor == null)
                {
                    s_fxActor = new SpriteActor();
                    s_fxActor.LoadASEFile("Anims/EFX/new_poof.ase", true);
                    if (s_fxActor.SpriteObject != null)
                    {
                        s_fxActor.SpriteObject.BlendEnable = false;
                    }
                }
            }

            public override void Enter()
            {
                Unit unit = Actor.GetNamed(m_unitName) as Unit;
                if (unit != null)
                {
                    if (m_tint == UnitArchetype.TeamColor.Max)
                    {
                        unit.ScriptUnowned = true;
                        unit.Flag.Visible = false;
                        unit.Flag.Enabled = false;
                    }
                    else
                    {
                        unit.ScriptUnowned = false;
                        unit.Flag.Visible = true;
                        unit.Flag.Enabled = true;
                    }

                    // Demon units are tinted only for a real team colour; with Max their sprite
                    // keeps its current tint. Other units are passed to TintUnit even when the
                    // colour is Max.
                    if (unit.IsDemon())
                    {
                        if (m_tint != UnitArchetype.TeamColor.Max)
                        {
                            unit.GetArchetype().TintDemon(unit.SpriteObject, m_tint);
                        }
                    }
                    else
                    {
                        unit.GetArchetype().TintUnit(unit.SpriteObject, m_tint);
                    }
                    

                    // The poof is tinted to match, placed at the unit's position and added to the
                    // "Flames" layer. It plays once without looping.
                    if (m_bPlayFX)
                    {
                        s_fxActor.Position = unit.Position;
                        Shrine.TintPoof(s_fxActor, m_tint);
                        s_fxActor.PlayAnim("POOF", false);
                        World.Instance.Add(s_fxActor, "Flames");
                    }
                }
            }

            public override void Exit(bool bIsLevelExiting)
            {
                if (m_bPlayFX)
                {
                    World.Instance.Remove(s_fxActor);
                }
            }

            /// <summary>
            /// Without the effect the command completes at once. With it, the command waits until
            /// the poof animation stops.
            /// </summary>
            public override bool IsComplete()
            {
                return (!m_bPlayFX || !s_fxActor.SpriteObject.IsPlaying);
            }

            /// <summary>
            /// m_bPlayFX is cleared around the base Skip, so anything that call runs on this
            /// command skips the effect. Enter plays no poof, IsComplete reports done and Exit
            /// leaves the shared actor alone. The flag is then restored so later playback behaves
            /// as constructed.
            /// </summary>
            public override void Skip()
            {
                bool save = m_bPlayFX;
                m_bPlayFX = false;
                base.Skip();
                m_bPlayFX = save;
            }

            /// <summary>
            /// Restore uses the same temporary clearing of m_bPlayFX as Skip.
            /// </summary>
            public override void Restore()
            {
                bool save = m_bPlayFX;
                m_bPlayFX = false;
                base.Restore();
                m_bPlayFX = save;
            }
        }

        /// <summary>
        /// Plays the "Demon_Transformation" animation at a named unit's position. Unlike TintUnit,
        /// each instance loads and owns its own effect actor.
        /// </summary>
        public class DemonFX : Command
        {
            private string m_unitName;
            private SpriteActor m_fxActor;

            public DemonFX(string unitName)
            {
                m_unitName = unitName;
                m_fxActor = new SpriteActor();
                m_fxActor.LoadASEFile("Anims/EFX/new_poof.ase", true);
                if (m_fxActor.SpriteObject != null)
                {
                    m_fxActor.SpriteObject.BlendEnable = false;
                }
            }

            /// <summary>
            /// If the unit is not found, the actor is not added and no animation is started here.
            /// IsComplete then depends only on whether the sprite is playing.
            /// </summary>
            public override void Enter()
            {
                Unit unit = Actor.GetNamed(m_unitName) as Unit;
                if (unit != null)
                {
                    m_fxActor.Position = unit.Position;
                    m_fxActor.PlayAnim("Demon_Transformation", false);
                    World.Instance.Add(m_fxActor, "Flames");
                }
            }

            public override void Exit(bool bIsLevelExiting)
            {
                World.Instance.Remove(m_fxActor);
            }

            public override bool IsComplete()
            {
                return !m_fxActor.SpriteObject.IsPlaying;
            }

            /// <summary>
            /// Skipping only removes the actor, so no transformation effect appears.
            /// </summary>
            public override void Skip()
            {
                World.Instance.Remove(m_fxActor);
            }

            public override void Restore()
            {
            }
        }

        /// <summary>
        /// Waits for a camera move to settle. It requires more than 0.25 seconds since Enter and a
        /// camera that reports it is not moving.
        /// </summary>
        public class WaitForCamera : Command
        {
            private float m_runTime = 0.0f;
            public override void Enter()
            {
                m_runTime = 0.0f;
            }
            public override void Update(float dt)
            {
                m_runTime += dt;
            }
            /// <summary>
            /// With dt at 0.1 the timer reads 0.2 after two updates, which is not enough. It reads
            /// 0.3 after three, so the earliest completion comes after the third update.
            /// </summary>
            public override bool IsComplete()
            {
                return (m_runTime > 0.25f && !World.Instance.Camera.IsMoving);
            }
        }

        /// <summary>
        /// Delays the script until a set number of rounds has passed since the last recorded
        /// spacing round, then records the current round when it exits.
        /// </summary>
        public class WaitForRoundSpacing : Command
        {
            /// <summary>
            /// This is shared with WaitForRoundSpacingNoUpdate. A value of -1 means no round has
            /// been recorded yet.
            /// </summary>
            public static int s_lastValidRound = -1;

            private int m_roundPadding = 0;

            /// <summary>
            /// This always returns true.
            /// </summary>
            public override bool DisallowCaching
            {
                get
                {
                    return true;
                }
            }

            public WaitForRoundSpacing(int rounds)
            {
                m_roundPadding = rounds;
            }

            public override bool IsComplete()
            {
                // Asks ScreenPlayLevel for the current turn number. Will be between 
                // the last recorded turn and the desired turn below. If the
                // current turn number is the same as the specified number or higher
                // than we are done.
                ScreenPlayLevel screen = (World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel);

                // It completes only in ROUND_PLAY mode, once RoundNum is at least s_lastValidRound
                // + m_roundPadding. With a last round of 3 and padding 2 it completes from round
                // 5. From the initial -1 with padding 2 it completes from round 1.
                return (screen != null && screen.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY && !(screen.RoundNum < WaitForRoundSpacing.s_lastValidRound + m_roundPadding));
            }

            /// <summary>
            /// When the level is exiting, the last valid round is left unchanged.
            /// </summary>
            public override void Exit(bool bIsLevelExiting)
            {
                if (bIsLevelExiting == true)
                {
                    return;
                }

                ScreenPlayLevel screen = (World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel);
                if (screen != null)
                {
                    SetLastValidRound(screen.RoundNum);
                }
            }

            /// <summary>
            /// Reset clears the shared round for every spacing command, not only this instance.
            /// </summary>
            public override void Reset()
            {
                WaitForRoundSpacing.s_lastValidRound = -1;
            }

            /// <summary>
            /// Stores the round in the static field and copies it to the current TerritoryMap page,
            /// if there is one, as LastSpacingRoundNum.
            /// </summary>
            public static void SetLastValidRound(int roundNum)
            {
                WaitForRoundSpacing.s_lastValidRound = roundNum;

                TerritoryMap map = AngelXNA.Level.Map.Instance.CurrentPage as TerritoryMap;
                if (map != null)
                {
                    map.LastSpacingRoundNum = WaitForRoundSpacing.s_lastValidRound;
                }
            }

            public override void Restore()
            {
                // dont
            }
        }

        /// <summary>
        /// Uses the same spacing test as WaitForRoundSpacing and reads the same shared round, but
        /// has no Exit, so it never records a new round.
        /// </summary>
        public class WaitForRoundSpacingNoUpdate : Command
        {
            private int m_roundPadding = 0;

            public WaitForRoundSpacingNoUpdate(int rounds)
            {
                m_roundPadding = rounds;
            }

            public override bool IsComplete()
            {
                // Asks ScreenPlayLevel for the current turn number. Will be between 
                // the last recorded turn and the desired turn below. If the
                // current turn number is the same as the specified number or higher
                // than we are done.
                ScreenPlayLevel screen = (World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel);

                return (screen != null && screen.GetMode() == ScreenPlayLevel.Mode.ROUND_PLAY && !(screen.RoundNum < WaitForRoundSpacing.s_lastValidRound + m_roundPadding));
            }
        }

        /// <summary>
        /// Awards the given achievement through AchievementManager when entered.
        /// </summary>
        public class AwardAchievement : InstantCommand
        {
            private AchievementType m_achievementType;

            public AwardAchievement(AchievementType t)
            {
                m_achievementType = t;
            }

            public override void Enter()
            {
                AchievementManager.Instance.AwardAchievement(m_achievementType);
            }
        }

        /// <summary>
        /// Turns the ambient audio in WeatherManager on or off.
        /// </summary>
        public class AmbientAudio : InstantCommand
        {
            public bool m_bEnable;

            public AmbientAudio(bool b)
            {
                m_bEnable = b;
            }

            public override void Enter()
            {
                WeatherManager.Instance.AmbientEnable(m_bEnable);
            }
        }

        /// <summary>
        /// Shows the stored text as the mission text in the orders HUD.
        /// </summary>
        public class SetMissionText : InstantCommand
        {
            public string m_text;

            public SetMissionText(string missionText)
            {
                m_text = missionText;
            }

            public override void Enter()
            {
                OrdersHUD.Instance.SetMissionText(m_text, 10f);
            }
        }

        /// <summary>
        /// Adds rice to the player at mapPos; a negative amount takes rice away.
        /// </summary>
        public class AddRice : InstantCommand
        {
            private int m_mapPos;
            private int m_rice;
            private bool m_bForceScrollUpdate;

            public AddRice(int mapPos, int rice)
                : this(mapPos, rice, false)
            {
            }

            public AddRice(int mapPos, int rice, bool bForceScrollUpdate)
            {
                m_mapPos = mapPos;
                m_rice = rice;
                m_bForceScrollUpdate = bForceScrollUpdate;
            }

            public override void Enter()
            {
                UnitOwner owner = Util.GetPlayerByMapPos(m_mapPos);
                if (owner != null)
                {
                    owner.Rice += m_rice;
                    // Without this flag the player scroll is not synced here.
                    if (m_bForceScrollUpdate == true)
                    {
                        // Force the player scroll to update immediately.
                        PlayerScroll.Instance.SyncRice();
                    }
                }
            }

            /// <summary>
            /// Restore adds nothing.
            /// </summary>
            public override void Restore()
            {
            }
        }

        /// <summary>
        /// Enables or disables a named PhysicsGate. Nothing happens if no actor has that name or it
        /// is not a PhysicsGate.
        /// </summary>
        public class EnablePhysicsGate : InstantCommand
        {
            public string m_actor;
            public bool m_enable;

            public EnablePhysicsGate(string actorName, bool enable)
            {
                m_actor = actorName;
                m_enable = enable;
            }

            public override void Enter()
            {
                PhysicsGate actor = Actor.GetNamed(m_actor) as PhysicsGate;
                if (actor != null)
                {
                    actor.Enable(m_enable);
                }
            }
        }
		
		 /// <summary>
		 /// Only raises the static ScreenPlayLevel.SaveCheckpoint flag; no save is written by this
		 /// command.
		 /// </summary>
		 public class CheckpointSave : InstantCommand
        {
            public CheckpointSave()
            {
            }

            public override void Enter()
            {
                ScreenPlayLevel.SaveCheckpoint = true;
            }
        }

        /// <summary>
        /// Sets ScreenPlayLevel.AutoSaveCheckpoint to the given value.
        /// </summary>
        public class CheckpointAutoSaveEnable : InstantCommand
        {
            private bool m_bEnable = true;

            public CheckpointAutoSaveEnable(bool bEnable)
            {
                m_bEnable = bEnable;
            }

            public override void Enter()
            {
                ScreenPlayLevel.AutoSaveCheckpoint = m_bEnable;
            }
        }
		
        /// <summary>
        /// Switches unit collection mode. Enter always passes true as the second argument, while
        /// Restore passes a value that depends on how the load happens.
        /// </summary>
        public class CollectionModeEnable : InstantCommand
        {
            private bool m_enable;

            public CollectionModeEnable(bool enable)
            {
                m_enable = enable;
            }

            public override void Enter()
            {
                Unit.CollectionMode(m_enable, true);
            }

            public override void Restore()
            {
                // if its not a restore from mid-turn state, then it is a restore to the beginning of level.
                Unit.CollectionMode(m_enable, !ScreenPlayLevel.IsLoadingSaveMidTurn());

                // always exit
                Exit(false);
            }
        }

        /// <summary>
        /// Completes while the level reports more than zero action points remaining.
        /// </summary>
        public class WaitForAP : Command
        {
            public override bool IsComplete()
            {
                return (ScreenPlayLevel.GetAPRemaining() > 0);
            }
        }

        /// <summary>
        /// Waits for a living demon. If a finder was given, the unit it returns must be alive and a
        /// demon. Otherwise any alive unit of the player at teamMapPos may be the demon.
        /// </summary>
        public class WaitForDemon : Command
        {
            private int m_mapPos;
            private Util.FindActor m_findFunc;

            public WaitForDemon(int teamMapPos, Util.FindActor optionalDesiredActor = null)
            {
                m_mapPos = teamMapPos;
                m_findFunc = optionalDesiredActor;
            }

            public override bool IsComplete()
            {
                if (m_findFunc != null)
                {
                    Unit unit = m_findFunc() as Unit;
                    return (unit != null && !unit.IsDead() && unit.IsDemon());
                }
                else
                {
                    // If no player exists at the position, the result is false and the wait
                    // continues.
                    UnitOwner owner = Util.GetPlayerByMapPos(m_mapPos);

                    if (owner != null)
                    {
                        for (int i = 0; i < owner.AliveUnits.Count; ++i)
                        {
                            if (owner.AliveUnits[i].IsDemon())
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Completes when the player's selected unit, which must not be the named unit, is choosing
        /// an attack target and has the named unit as that target.
        /// </summary>
        public class WaitForAttackTargetUnit : Command
        {
            private string m_unitName;
            private Unit m_unit;

            public WaitForAttackTargetUnit(string unitName)
            {
                m_unitName = unitName;
            }

            public override void Enter()
            {
                m_unit = Actor.GetNamed(m_unitName) as Unit;
            }

            public override void Exit(bool bIsLevelExiting)
            {
                m_unit = null;
            }

            public override bool IsComplete()
            {
                Unit selectedUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
                if (selectedUnit != null)
                {
                    // The named unit is looked up again here if Enter found nothing or Exit has
                    // cleared it.
                    if (m_unit == null)
                    {
                        m_unit = Actor.GetNamed(m_unitName) as Unit;
                    }

                    if (selectedUnit != m_unit)
                    {
                        if (selectedUnit.GetMode() == Unit.Modes.TARGET_SELECT && selectedUnit.GetTargetModeAction() == UnitAction.Types.ATTACK)
                        {
                            return (selectedUnit.GetTarget() == m_unit);
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Shows or hides the body, flag and shadow of every alive unit of the player at map
        /// position 0. That player must exist, because the owner is used without a null check.
        /// </summary>
        public class SetUnitsVisible : InstantCommand
        {
            private bool m_value;

            public SetUnitsVisible(bool value)
            {
                m_value = value;
            }

            public override void Enter()
            {
                UnitOwner owner = Util.GetPlayerByMapPos(0);
                for (int i = 0; i < owner.AliveUnits.Count; ++i)
                {
                    Unit unit = owner.AliveUnits[i];
                    unit.Visible = m_value;
                    unit.Flag.Visible = m_value;
                    unit.ShadowActor.Visible = m_value;
                }
            }
        }

        /// <summary>
        /// Waits for the death animation of the general at map position 1. It also completes at
        /// once if there is no such player, no general, or no general death animation playing.
        /// </summary>
        public class WaitForEnemyGeneralDeathAnim : Command
        {
            public override bool IsComplete()
            {
                UnitOwner enemy = Util.GetPlayerByMapPos(1);

                // The cast requires the general's AnimSM to be a UnitAnimSM.
                return enemy == null || enemy.General == null || ((UnitAnimSM)enemy.General.AnimSM).IsGeneralDeathAnim() == false || enemy.General.IsAtEndOfAnim() == true;
            }
        }

        /// <summary>
        /// Passes a commentary cue to WeatherManager. Restore is empty, so restoring does not play
        /// it again.
        /// </summary>
        public class DevCommentary : InstantCommand
        {
            private string m_cue;
            public DevCommentary(string cue)
            {
                m_cue = cue;
            }

            public override void Enter()
            {
                WeatherManager.Instance.DevCommentary(m_cue);
            }

            public override void Restore()
            {
            }
        }
    }
}
