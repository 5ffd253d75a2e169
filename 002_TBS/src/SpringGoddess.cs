/*
 * Defines a spring boss built on SeasonGod, plus a particle emitter that follows it. The boss
 * creates its emitter in the constructor. It adds the emitter to the world on the boss's own layer
 * when the boss is added, and removes it when the boss is removed, so the two enter and leave
 * together. The emitter reads its owner's Enabled, Visible, SortOrder and Position each time they
 * are accessed. It therefore shows, hides, sorts and moves with the boss without being updated by
 * hand, and its own stored position acts only as an offset.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using AngelXNA.Actors;
using AngelXNA.PlacementTool;
using AngelXNA.Infrastructure;

namespace TBS
{
   /// <summary>
    /// Class <c SpringGoddess /c> represents the spring goddess boss sprite
    /// and its associated animation information.
    /// </summary>
   [APTExport]
   [APTSizeConstrainProportion(true)]
   [APTCategory("Spring")]
   public class SpringGoddess : SeasonGod
   {
       /// <summary>
       /// Created once per boss in the constructor and reused for every add to and removal from the
       /// world.
       /// </summary>
       private SpringGoddessParticles m_particleFX;

       // -----------------------------------
       // Constructors and Destructor
       // -----------------------------------
       #region Constructors and Destructor

       /// <summary>
       /// Default constructor, sets up the animation and sprite
       /// information for the boss goddess monster.
       /// </summary>
       public SpringGoddess(): base(@"Anims\Units\SpringGoddess.ase")
       {
           m_particleFX = new SpringGoddessParticles(this);
           // The emitter's Position getter adds the owner's position to this stored value, so this
           // is an offset of -3 on the y axis from the boss rather than a world position.
           m_particleFX.Position = new Vector2(0.0f, -3.0f);
       }

       #endregion // Constructors and Destructor

       // -----------------------------------
       // Public methods and functions
       // -----------------------------------
       #region Public methods and functions

       public override void AddedToWorld()
       {
           // Call our base class first
           base.AddedToWorld();

           // Added on the boss's layer so the particles live alongside the boss; the base call
           // runs first so the boss is in the world before its emitter.
           World.Instance.Add(m_particleFX, this.LayerName);
       }

       public override void RemovedFromWorld()
       {
           // Call our base class first
           base.RemovedFromWorld();

           // Without this removal the emitter would stay in the world after the boss leaves, still
           // reading the removed owner's state.
           World.Instance.Remove(m_particleFX);
       }

       public override SpritePart GetTalkSpritePart()
       {
           // The talk portrait is a single part found by its path inside this boss's sprite.
           return SpriteObject.FindPart(@"Units\Cherry Princess\CTP_head");
       }

       public override float GetNormalizedPhaseLength(SpriteAnim anim)
       {
           // Every animation of this boss, idle included, gets a half-length phase, unlike
           // SummerGod, which keeps 1.0 for idle animations.
           return 0.5f;
       }

       #endregion // Public methods and functions
    }

   /// <summary>
   /// Particle emitter that defers its enabled, visible, sort and position state to the actor
   /// passed to its constructor. That owner must not be null, since every overridden getter
   /// dereferences it.
   /// </summary>
   public class SpringGoddessParticles : ParticleActor
   {
       // -----------------------------------
       // Data
       // -----------------------------------
       #region Data

       private Actor m_owner;

       #endregion // Data

       // -----------------------------------
       // Properties
       // -----------------------------------
       #region Properties

       public override bool Enabled
       {
           get { return m_owner.Enabled; }
       }

       public override bool Visible
       {
           get { return m_owner.Visible; }
       }

       public override float SortOrder
       {
           // Adding 0.01 orders the particles just after the owner, so the two never tie on sort
           // order.
           get { return m_owner.SortOrder + 0.01f; }
       }

       public override Vector2 Position
       {
           get
           {
               // Owner position plus stored offset; an owner at (10, 5) with the (0, -3) offset
               // puts the emitter at (10, 2).
               return m_owner.Position + base.Position;
           }
       }

       #endregion // Properties

       // -----------------------------------
       // Constructors and Destructor
       // -----------------------------------
       #region Constructors and Destructor

       public SpringGoddessParticles(Actor owner)
       {
           m_owner = owner;

           this.Size = new Vector2(1.35f, 1.21f);
           this.SetSprite(@"FX\sakura_blurry");

           this.ParticlesPerSecond = 3;
           this.ParticleLifetime = 4;
           this.Spread = 3;

           // A fully transparent end color fades each particle out over its lifetime.
           this.EndColor = new Color(0, 0, 0, 0);
           this.Gravity = Vector2.Zero;
           // Three particles per second, each living 4, gives about 3 × 4 = 12 alive at once,
           // which matches this cap of 12.
           this.MaxParticles = 12;
           this.MinSpeed = 3;
           this.MaxSpeed = 6;
           this.BlendMode = SpriteBlendMode.Additive;
           this.InitialRotationSpread = 359;
           this.AngularVelocity = 8;
           this.AngularVelocitySpread = 9;
           this.InitialVelocity = Vector2.Zero;
           this.EmitBoxRegion = new Vector2(6.0f, 3.0f);
       }

       #endregion // Constructors and Destructor
   }
}
