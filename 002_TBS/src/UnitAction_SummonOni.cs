/*
 * Implements an action that summons an Oni unit near an enemy target, with at most three living
 * summoned Onis per caster. IsValid prunes dead Onis from the caster's parallel SpawnedOniList and
 * SpawnedOniNames before checking that cap. Enter sends its own network packet, finds a clear spot
 * near the target and summons the Oni through the play screen. It then records the Oni on the
 * caster, credits the caster as the Oni player's last attacker and plays a shared poof effect.
 * IsComplete waits for that effect and Exit stops it, while NetSetup repeats the last-attacker
 * bookkeeping for actions received over the network.
 */
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Messaging;
using AngelXNA.Util;
using Color = Microsoft.Xna.Framework.Color;
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using System.Linq;

using Microsoft.Xna.Framework;
using World = AngelXNA.Infrastructure.World;
using AngelXNA.Level;

namespace TBS
{
    public class UnitAction_SummonOni : UnitAction
    {
        /// <summary>
        /// Never created in the editor, so the static effect helpers below check it for null before
        /// use.
        /// </summary>
        static SpriteActor s_fxActor = null;

        public override Targets TargetType
        {
            get { return Targets.ENEMIES_ALIVE; }
        }

        public override bool AutoSendNetPacket
        {
            // Returns false because Enter calls SendNetPacket itself, after any async log entry is
            // started.
            get { return false; }
        }

        public UnitAction_SummonOni()
        {
            m_type = Types.SUMMON_ONI;
            m_name = TBS.Properties.AllResources.ACTION_SUMMONONI;
            m_desc = TBS.Properties.AllResources.DLG_SPELLINFO_SUMMONONI;
            m_actionCost = 1;

            if (!World.Instance.IsEditor && s_fxActor == null)
            {
                s_fxActor = new SpriteActor();
                s_fxActor.Enabled = false;
                s_fxActor.ContentSlot = ContentSlotCategories.CATEGORY_ANIMATIONS;
                s_fxActor.LoadASEFile("Anims/EFX/new_poof.ase", true);
            }
        }

        public override bool IsValid(Unit u)
        {
            if (base.IsValid(u))
            {
                // Both lists share indices, so a dead Oni is removed from each at the same index,
                // and i is decremented so the element shifted into that slot is checked next.
                for (int i = 0; i < u.SpawnedOniList.Count; i++)
                {
                    if (u.SpawnedOniList[i].IsDead())
                    {
                        u.SpawnedOniList.RemoveAt(i);
                        u.SpawnedOniNames.RemoveAt(i);
                        i--;
                    }
                }

                return u.SpawnedOniList.Count < 3; // At most three summoned Onis may be alive at once.
            }
            return false;
        }

        protected override void Enter()
        {
            if (ScreenPlayLevel.IsAsyncGame)
                AsyncTurnLog.Instance.StartAction(this);
            
            SendNetPacket();

            ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            TerritoryMap map = Map.Instance.CurrentPage as TerritoryMap;

            Vector2 pos = TargetUnit.Position;

            // Tries ever smaller clearances: the full collision radius, then 75%, 50% and 25% of
            // it. If all four fail, pos is reset to the target's own position.
            if (! map.FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD))
            {
                if (!map.FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD * 0.75f))
                {
                    if (!map.FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD * 0.5f))
                    {
                        if (!map.FindSafePosition(ref pos, null, Unit.COLLISION_RADIUS_WORLD * 0.25f))
                            pos = TargetUnit.Position;
                    }
                }
            }

            // SummonOni may return null; then nothing is tracked and no effect plays, but the
            // action is still counted and the animation and sound still play.
            Unit oni = screen.SummonOni(pos);
            if (oni != null)
            {
                // Track the unit in the instigator's list of spawned Onis
                Instigator.SpawnedOniList.Add(oni);
                Instigator.SpawnedOniNames.Add(oni.Name);

                UnitOwner_Oni onis = screen.GetOniPlayer();
                if(onis != null){
                    // Marks the caster's team and unit as the last to hit the Oni player, the same
                    // bookkeeping NetSetup does on receiving machines.
                    onis.LastHitTeam = Instigator.GetOwner().MapPlacement;
                    onis.LastHitUnit = Instigator;
                }

                PlaySpawnFX(pos, Instigator.GetOwner().TeamColor);
            }

            Instigator.ActionCount++;
            Instigator.PlayAnim("Magic", false);


            World.Instance.SoundManager.PlayInGameSound("Spell_Fox_Heal", Instigator);
        }

        protected override void Exit()
        {
            Instigator.ActionStop(ActionType);
            StopSpawnFX();
        }

        public override bool IsFailed()
        {
            return false;
        }

        public override bool IsComplete()
        {
            return !IsSpawnFXPlaying();
        }

        public override bool IsTargetValid(Unit instigator, ITargetable target)
        {
            return target != null;
        }

        public override void NetSetup(NetPkt_UnitAction pkt)
        {
            ScreenPlayLevel screen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

            if(screen != null && Instigator != null){

                UnitOwner_Oni onis = screen.GetOniPlayer();
                if(onis != null){
                    onis.LastHitTeam = Instigator.GetOwner().MapPlacement;
                    onis.LastHitUnit = Instigator;
                }
            }

        }
        // Play "new_poof" tinted in the Oni color at the given position, on the flames layer.

        public static void PlaySpawnFX(Vector2 pos, UnitArchetype.TeamColor team)
        {
            if (s_fxActor == null)
                return;

            s_fxActor.Enabled = true;
            s_fxActor.Position = pos;

            Shrine.TintPoof(s_fxActor, UnitArchetype.TeamColor.Oni);
            s_fxActor.PlayAnim("Summoned Unit", false);
            World.Instance.Add(s_fxActor, WorldLayers.FLAMES);
        }

        // Disable SummonOni spawning FX.  Cleanup.
        public static void StopSpawnFX()
        {
            if (s_fxActor != null)
            {
                World.Instance.Remove(s_fxActor);
                s_fxActor.Enabled = false;
            }
        }

        public static bool IsSpawnFXPlaying ()
        {
            // False when the effect was never created, as in the editor, or after StopSpawnFX, so
            // IsComplete does not block in those cases.
            return s_fxActor != null && s_fxActor.Enabled && s_fxActor.SpriteObject.IsPlaying;
        }
    }
}
