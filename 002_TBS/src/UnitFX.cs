/*
 * Attaches timed visual effects to an owner that exposes an Effects list and a SavedEffectTypes
 * collection. The static helpers keep the two in step: they record or remove the effect's type
 * along with the effect, call OnAdd or OnRemove, and add the effect actor to or remove it from the
 * world. The game drives the countdown through the static StartTurn, WaitTurnStart and StartRound
 * passes, which tick each effect and drop any whose turn count has reached zero. At render time
 * each effect moves to its owner's position and sorts just in front of or just behind it.
 */
using System.Collections.Generic;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TBS
{
    // A visual effect that goes with a unit -- says magic shield, showing that the unit has those attributes
    public class UnitFX : SpriteActor
    {
        public enum FXType
        {
            Bless,
            Bind,
            LightningShield,
            MissChance,
            Taunt,
            StoneForm,
            Stun
        }

        /// <summary>
        /// Set by each subclass. The helpers use it to find, remove and record effects by kind.
        /// </summary>
        public FXType Type { get; set; }

        protected Actor m_owner;
        protected bool m_bIncludeOtherPlayerTurns;
        /// <summary>
        /// Turns remaining. The effect counts as done once this reaches zero or below.
        /// </summary>
        protected int m_turnsLeft;

        public Vector2 PositionOffset { get; set; }
        public bool DrawBehindUnit { get; set; }

        /// <summary>
        /// The constructors chain inward: the owner and turn settings are stored first, then Size
        /// is scaled, then the sprite is set. For example, a scaleFactor of 1.5 gives a size of 1.5
        /// × Unit.DEFAULT_SIZE.
        /// </summary>
        public UnitFX(Actor owner, string imgName, float scaleFactor, bool bBehindUnit,
                          int numTurns, bool bIncludeOtherPlayerTurns)
            : this(owner, scaleFactor, bBehindUnit, numTurns, bIncludeOtherPlayerTurns)
        {
            SetSprite(imgName);
        }

        public UnitFX(Actor owner, float scaleFactor, bool bBehindUnit,
                          int numTurns, bool bIncludeOtherPlayerTurns)
            : this(owner, bBehindUnit, numTurns, bIncludeOtherPlayerTurns)
        {
            Size = Unit.DEFAULT_SIZE * scaleFactor;
        }

        public UnitFX(Actor owner, bool bBehindUnit,
                          int numTurns, bool bIncludeOtherPlayerTurns)
            : base(new AnimStateMachine())
        {
            m_owner = owner;
            m_bIncludeOtherPlayerTurns = bIncludeOtherPlayerTurns;
            m_turnsLeft = numTurns;
            DrawBehindUnit = bBehindUnit;
        }

        // Called on new round from the game
        public virtual void StartRound()
        {
        }

        // Called on turn start from the game
        public virtual void StartTurn()
        {
            --m_turnsLeft;
        }

        // Called when a player does not get his turn (the other one does).
        // This is really only called when CoPlayerMove != None AND CoMoveNumRemainingTurns is not 0. 
        public virtual void WaitTurn()
        {
            // Only effects created with other players' turns included lose a turn here. All other
            // effects count down on their owner's own turns only.
            if (m_bIncludeOtherPlayerTurns)
            {
                --m_turnsLeft;
            }
        }

        public override float SortOrder
        {
            get
            {
                // Effects sit 0.02 away from the owner's sort order: subtracted normally, and
                // added when the effect is drawn behind the unit.
                if (!DrawBehindUnit)
                {
                    return m_owner.SortOrder - 0.02f;
                }
                else
                {
                    return m_owner.SortOrder + 0.02f;
                }
            }
        }

        public bool IsDone()
        {
            return m_turnsLeft <= 0;
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // Moves to the owner's position plus the offset on each frame. The transforms are
            // marked dirty so the sprite uses the new position before drawing.
            Position = m_owner.Position + PositionOffset;
            if (m_sprite != null) m_sprite.DirtyTransforms();
            base.Render(aCamera, aDevice);
        }

        protected virtual void OnAdd(IEffectOwner effectOwner)
        {
        }

        protected virtual void OnRemove(IEffectOwner effectOwner)
        {
        }

        protected virtual string GetLayer()
        {
            return "Units";
        }

        /// <summary>
        /// The effect is recorded in both collections, and OnAdd runs, before the actor joins the
        /// world. It joins in the layer chosen by GetLayer, which is Units unless a subclass
        /// overrides it.
        /// </summary>
        public static void AddEffect(IEffectOwner effectOwner, UnitFX effect)
        {
            effectOwner.Effects.Add(effect);
            effectOwner.SavedEffectTypes.Add(effect.Type);
            effect.OnAdd(effectOwner);
            World.Instance.Add(effect, effect.GetLayer());
        }

        public static void RemoveEffects(IEffectOwner effectOwner, FXType fxType)
        {
            List<UnitFX> effects = effectOwner.Effects;

            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // element into slot i. Every effect of the given type is removed, not just the first
            // one.
            for (int i = 0; i < effects.Count; )
            {
                UnitFX e = effects[i];
                if (e != null && e.Type == fxType)
                {
                    e.OnRemove(effectOwner);
                    World.Instance.Remove(e);

                    effects.RemoveAt(i);

                    effectOwner.SavedEffectTypes.Remove(e.Type);
                }
                else
                {
                    ++i;
                }
            }
        }

        public static void RemoveAllEffects(IEffectOwner effectOwner)
        {
            List<UnitFX> effects = effectOwner.Effects;

            // Entries are removed at index 0 until the list is empty. Null entries are dropped
            // without any callback.
            for (int i = 0; i < effects.Count;)
            {
                UnitFX e = effects[i];
                if (e != null)
                {
                    e.OnRemove(effectOwner);
                    World.Instance.Remove(e);
                    effectOwner.SavedEffectTypes.Remove(e.Type);
                }

                effects.RemoveAt(i);
            }
        }

        public static void StartTurn(IEffectOwner effectOwner)
        {
            List<UnitFX> effects = effectOwner.Effects;

            for (int i = 0; i < effects.Count; )
            {
                UnitFX e = effects[i];
                // Each effect is ticked and then checked. An effect created with 1 turn drops to 0
                // on the next pass and is removed in that same pass.
                e.StartTurn();

                if (e.IsDone())
                {
                    e.OnRemove(effectOwner);
                    World.Instance.Remove(e);

                    effects.RemoveAt(i);

                    effectOwner.SavedEffectTypes.Remove(e.Type);
                }
                else
                {
                    ++i;
                }
            }
        }

        public static void WaitTurnStart(IEffectOwner effectOwner)
        {
            List<UnitFX> effects = effectOwner.Effects;

            for (int i = 0; i < effects.Count; )
            {
                UnitFX e = effects[i];
                e.WaitTurn();

                if (e.IsDone())
                {
                    e.OnRemove(effectOwner);
                    World.Instance.Remove(e);

                    effects.RemoveAt(i);

                    effectOwner.SavedEffectTypes.Remove(e.Type);
                }
                else
                {
                    ++i;
                }
            }
        }

        public static void StartRound(IEffectOwner effectOwner)
        {
            List<UnitFX> effects = effectOwner.Effects;

            for (int i = 0; i < effects.Count; )
            {
                UnitFX e = effects[i];
                // The base StartRound changes nothing, so this pass removes only effects that are
                // already done or whose subclass changes their count.
                e.StartRound();

                if (e.IsDone())
                {
                    e.OnRemove(effectOwner);
                    World.Instance.Remove(e);

                    effects.RemoveAt(i);

                    effectOwner.SavedEffectTypes.Remove(e.Type);
                }
                else
                {
                    ++i;
                }
            }
        }

        public static bool HasFX(FXType fxType, IEffectOwner effectOwner)
        {
            List<UnitFX> effects = effectOwner.Effects;

            for (int i = 0; i < effects.Count; i++)
            {
                // An effect at zero turns or below is not counted, even if it is still in the
                // list.
                if (effects[i].Type == fxType && !effects[i].IsDone())
                {
                    return true;
                }
            }
            return false;
        }

        public static void ClearEffects(IEffectOwner effectOwner)
        {
            // Unlike RemoveAllEffects, this clears SavedEffectTypes all at once instead of
            // removing one entry per effect.
            for (int i = 0; i < effectOwner.Effects.Count; i++)
            {
                effectOwner.Effects[i].OnRemove(effectOwner);
                World.Instance.Remove(effectOwner.Effects[i]);
            }
            effectOwner.Effects.Clear();
            effectOwner.SavedEffectTypes.Clear();
        }
    }

}
