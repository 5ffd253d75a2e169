/*
 * Plays a unit's death effect from two fixed pools of reusable actors: smoke sprites (DeathFX) and
 * bone pieces (BoneShrapnel). DeathFX.Init must fill the pools and load the bone textures before
 * Play is used. Play then claims one idle smoke instance and up to seven idle bones, places each
 * at the unit and adds it to the world's "Units" layer. Each actor returns itself to its pool by
 * removing itself from the world and clearing Enabled, which is the flag Play scans for free
 * slots. StopAll returns every active instance at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.UI;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.Util;
using Console = System.Console;

namespace TBS
{
    /// <summary>
    /// Short-lived bone piece that either drifts outward in a straight line or bounces through an
    /// animation state, then fades out and frees its pool slot. The state runs FALL or BOUNCE, then
    /// PRE_EVAPORATE (0.05 s), then EVAPORATE (a 0.2 s fade), then DONE.
    /// </summary>
    class BoneShrapnel: Actor
    {
        protected enum State
        {
            FALL,
            BOUNCE,
            PRE_EVAPORATE,
            EVAPORATE,
            DONE,
        }
        protected State m_state = State.FALL;
        /// <summary>
        /// Seconds left in the current timed state. It counts down on every Update, but only FALL,
        /// PRE_EVAPORATE and EVAPORATE read it.
        /// </summary>
        protected float m_stateTime = 0;
        protected AnimStateMachine m_animSM;
        protected Unit m_spawnedFrom;
        /// <summary>
        /// Drift in world units per second, applied each Update. It is zero for bouncing bones, so
        /// only the bounce animation moves them.
        /// </summary>
        protected Vector2 m_fallVel;

        /// <summary>
        /// Console command that forces a full garbage collection, waits for pending finalizers and
        /// then reports on the console.
        /// </summary>
        [AngelXNA.Infrastructure.Console.ConsoleMethod]
        public static void TestGC()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            Console.WriteLine("Collected Garbage");
        }

        public BoneShrapnel()
            : base()
        {
            ContentSlot = 0;
            m_animSM = new AnimStateMachine();
            m_animSM.Owner = this;
            // The bounce parameters are randomised once here rather than in Init, so each pooled
            // bone keeps its own rate, velocity and height every time it is reused. Collisions go
            // through CheckCollision, which uses the unit the bone came from.
            AnimState anms = new AnimState_BounceTo();
            ((AnimState_BounceTo)anms).MinRate = 5f;
            ((AnimState_BounceTo)anms).MaxRate = 10f;
            ((AnimState_BounceTo)anms).InitBounceVelocity = MathUtil.RandomFloatInRange(0.5f, 0.9f);
            ((AnimState_BounceTo)anms).InitHeight = MathUtil.RandomFloatInRange(3f, 4.5f);
            ((AnimState_BounceTo)anms).CollisionFunc = new AnimState_BounceTo.collisionFunc(CheckCollision);
            m_animSM.AddDefaultState("bounce", anms);

            // Starts disabled so that DeathFX.Play treats the new instance as a free slot.
            Enabled = false;
            Visible = false;
        }

        public void Init(Unit spawnedFrom, bool bFall)
        {
            if (bFall)
            {
                m_state = State.FALL;
                m_stateTime = 0.3f;
                // Each component is a random value shifted down by 1.5 and scaled by 25, so a raw
                // 0 gives -37.5 and a raw 3 gives 37.5 units per second. The bone drifts for 0.3
                // s.
                m_fallVel = new Vector2(MathUtil.RandomFloat(3f) - 1.5f, MathUtil.RandomFloat(3f) - 1.5f);
                m_fallVel *= 25f;
            }
            else
            {
                m_fallVel = Vector2.Zero;
                m_state = State.BOUNCE;
                // Bouncing bones are moved by the animation state machine, and Update advances it
                // only while the state is BOUNCE.
                m_animSM.GoToState("bounce", true);
            }
            m_spawnedFrom = spawnedFrom;
            Position = spawnedFrom.Position;
            // Resets alpha to fully opaque while keeping RGB. A reused bone's last EVAPORATE left
            // it faded to transparent white.
            Color = new Color(Color.R, Color.G, Color.B, (byte)255);

            Enabled = true;
            Visible = true;

            World.Instance.Add(this, "Units");
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            if (m_state == State.BOUNCE && m_animSM != null)
            {
                m_animSM.Update((float)aTime.ElapsedGameTime.TotalSeconds);
            }

            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
            m_stateTime -= dt;

            // Skips the move for bouncing bones, whose velocity is zero.
            if (m_fallVel.Length() > 0.00001f)
            {
                Position = Position + ((m_fallVel * dt));
            }

            // A falling bone flies for 0.3 s, pauses for 0.05 s and fades for 0.2 s, about 0.55 s
            // in all before removal. The last branch handles only the timed states after FALL or
            // BOUNCE; DONE matches neither of its inner tests, so it does nothing.
            if (m_state == State.FALL && m_stateTime <= 0)
            {
                m_state = State.PRE_EVAPORATE;
                m_stateTime = 0.05f;
            }
            else if (m_state == State.BOUNCE)
            {
                // A bounce ends when the state machine has no current state left. The bone then
                // gets the same short pause and fade as a falling one.
                if (m_animSM == null || m_animSM.GetCurrentState() == null)
                {
                    m_state = State.PRE_EVAPORATE;
                    m_stateTime = 0.05f;
                }
            }
            else if (m_stateTime <= 0)
            {
                if (m_state == State.PRE_EVAPORATE)
                {
                    m_state = State.EVAPORATE;
                    float t = 0.2f;
                    m_stateTime = t;
                    // The fade to zero-alpha white lasts the same 0.2 s as EVAPORATE, so removal
                    // comes as the fade finishes.
                    ChangeColorTo(new Color(1f, 1f, 1f, 0), t, false);
                }
                else if (m_state == State.EVAPORATE)
                {
                    m_state = State.DONE;
                    // Removing the bone from the world and clearing Enabled hands the slot back to
                    // the pool. Dropping the unit reference makes CheckCollision return false from
                    // then on.
                    World.Instance.Remove(this);

                    Enabled = false;
                    Visible = false;
                    m_spawnedFrom = null;
                }
            }
        }

        /// <summary>
        /// Collision callback for the bounce animation. It returns the spawning unit's own
        /// collision check for the new position and discards that check's out flag; with no unit
        /// attached it returns false.
        /// </summary>
        public bool CheckCollision(Vector2 newPos, bool bIgnoreCharacterCollision)
        {
            if (m_spawnedFrom != null)
            {
                bool bColliding;
                return m_spawnedFrom.CheckCollision(newPos, bIgnoreCharacterCollision, out bColliding);
            }
            return false;
        }
    }
    
    /// <summary>
    /// Pooled smoke effect; the class's static members also own the bone pool and the bone textures
    /// that Play uses.
    /// </summary>
    public class DeathFX : SpriteActor
    {
        const int FX_POOL_SIZE = 10;
        static List<DeathFX> s_fxInstances = new List<DeathFX>(FX_POOL_SIZE);

        static string[] s_boneNames = { "Units\\bone_rib", "Units\\bone_shoulder", "Units\\bone_thigh", "Units\\bone_vertebrae" };
        /// <summary>
        /// Parallel to s_boneNames, so one index picks both a texture and its square size; for
        /// example, index 3 gives a 0.9 by 0.9 bone.
        /// </summary>
        static float[] s_boneSizes = { 1.9f, 1.2f, 1.9f, 0.9f };
        static Texture2D[] s_boneImages = null;
        const int BONE_POOL_SIZE = 21;
        static List<BoneShrapnel> s_boneInstances = new List<BoneShrapnel>(BONE_POOL_SIZE);
        
        /// <summary>
        /// Repeated calls do nothing further, because each pool is filled only while it is empty
        /// and the textures load only once.
        /// </summary>
        public static void Init()
        {
            if (s_fxInstances.Count == 0)
            {
                for (int vi = 0; vi < FX_POOL_SIZE; ++vi)
                    s_fxInstances.Add(new DeathFX());
            }
            if (s_boneImages == null)
            {
                s_boneImages = new Texture2D[s_boneNames.Length];
                for (int i = 0; i < s_boneNames.Length; ++i)
                    s_boneImages[i] = World.Instance.LoadContent<Texture2D>(s_boneNames[i]);
            }
            if (s_boneInstances.Count == 0)
            {
                for (int vi = 0; vi < BONE_POOL_SIZE; ++vi)
                    s_boneInstances.Add(new BoneShrapnel());
            }
        }
        public static void Play(Unit u, bool bFall)
        {
            Play(u, bFall, true);
        }

        public static void Play(Unit u, bool bFall, bool useBones)
        {
            if (u == null)
                return;

            // Claims only the first idle smoke slot. If all ten are busy, no smoke appears, but
            // bones are still spawned.
            for (int iSlot = 0; iSlot < s_fxInstances.Count; ++iSlot)
            {
                if (s_fxInstances[iSlot].Enabled == false)
                {
                    s_fxInstances[iSlot].Enabled = true;
                    s_fxInstances[iSlot].Visible = true;
                    s_fxInstances[iSlot].Position = u.Position;
                    s_fxInstances[iSlot].PlayAnim(MathUtil.RandomInt(0, s_fxInstances[iSlot].SpriteObject.Anims.Count), false);
                    World.Instance.Add(s_fxInstances[iSlot], "Units");
                    break;
                }
            }
            if (useBones)
            {
                int bonesSpawned = 0;
                // Spawns at most seven bones per death, so the 21-bone pool covers three
                // overlapping deaths; later deaths get whatever idle bones remain, possibly none.
                for (int iSlot = 0; iSlot < s_boneInstances.Count && bonesSpawned<7; ++iSlot)
                {
                    if (s_boneInstances[iSlot].Enabled == false)
                    {
                        bonesSpawned++;
                        int iImg = MathUtil.RandomInt(0, s_boneImages.Length);
                        s_boneInstances[iSlot].SetSpriteTexture(s_boneImages[iImg]);
                        s_boneInstances[iSlot].Size = new Vector2(s_boneSizes[iImg], s_boneSizes[iImg]);
                        s_boneInstances[iSlot].Enabled = true;
                        s_boneInstances[iSlot].Visible = true;
                        // Init places the bone at the unit, sets it to fall or bounce and adds it
                        // to the world.
                        s_boneInstances[iSlot].Init(u, bFall);
                    }
                }
            }
        }

        /// <summary>
        /// Returns every active smoke and bone actor to its pool immediately. Bone states are not
        /// reset here; Init sets them again on the next Play.
        /// </summary>
        public static void StopAll()
        {
            for (int i = 0; i < s_fxInstances.Count; ++i)
            {
                if (s_fxInstances[i].Enabled)
                {
                    World.Instance.Remove(s_fxInstances[i]);
                    s_fxInstances[i].Enabled = false;
                    s_fxInstances[i].Visible = false;
                }
            }
            for (int i = 0; i < s_boneInstances.Count; ++i)
            {
                if (s_boneInstances[i].Enabled)
                {
                    World.Instance.Remove(s_boneInstances[i]);
                    s_boneInstances[i].Enabled = false;
                    s_boneInstances[i].Visible = false;
                }
            }
        }

        /// <summary>
        /// Only Init creates instances. Each one loads the smoke animation file and waits hidden
        /// and disabled until Play claims it.
        /// </summary>
        protected DeathFX()
        {
            ContentSlot = 0;
            LoadASEFile("Anims\\EFX\\DEATH_smoke.ase", true);

            Enabled = false;
            Visible = false;
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);
            
            // Once the sprite is missing or no longer playing, the instance disables itself and
            // leaves the world, which frees its pool slot.
            if (SpriteObject == null || !SpriteObject.IsPlaying)
            {
                Enabled = false;
                Visible = false;
                World.Instance.Remove(this);
            }
        }
    }
}
