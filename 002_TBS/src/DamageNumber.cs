/*
 * Pops short-lived text labels (signed amounts, a miss label, rice and miss-percent strings, and
 * an attack label with an icon) that rise, flash through color curves and fade out. Every label
 * comes from a fixed pool of fifteen hidden actors. The static entry points take a free one
 * through GetPoolActor, set its text and type (the type picks its color curves), center it on a
 * point or an owner actor, and add it to the world. Each frame Update advances the lifetime,
 * recolors the label, floats it upward and follows its owner; once lifetime passes MAX_LIFETIME it
 * removes and hides the label, which returns it to the pool. Text must be set before SetPosition,
 * because centering measures the current string.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Colors = Microsoft.Xna.Framework.Color;
using Curve = Microsoft.Xna.Framework.Curve;
using CurveKey = Microsoft.Xna.Framework.CurveKey;

using AngelXNA.Actors;
using AngelXNA.Anim;
using AngelXNA.Infrastructure;
using AngelXNA.Util;

using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Instances exist only inside the static pool, and Visible doubles as the pool's in-use flag:
    /// a visible instance is taken and a hidden one is free.
    /// </summary>
    public class DamageNumber : Actor
    {
        /// <summary>
        /// Seconds a label lives once its lifetime is non-negative. It equals the last key time of
        /// every color curve, so labels are retired just as their curves reach zero.
        /// </summary>
        public const float MAX_LIFETIME = 2;

        /// <summary>
        /// Owner-relative X offsets in world units, chosen by the sign of the owner's Size.X: 1.8
        /// when Size.X is zero or positive, -4.5 when it is negative.
        /// </summary>
        private const float FLAG_OFFSET_LEFT  =  1.8f;
        private const float FLAG_OFFSET_RIGHT = -4.5f;
        /// <summary>
        /// Lift above the owner's position, applied together with either X offset.
        /// </summary>
        private const float FLAG_OFFSET_UP = 4.5f;

        /// <summary>
        /// Font key used both to measure text in SetPosition and to draw it in Render, so centering
        /// and drawing agree on width.
        /// </summary>
        private static string DAMAGENUMBER_FONTNAME = "DamageNumbers";

        // whether to display any numbers
        public static bool DisplayEnabled = true;

        /// <summary>
        /// Layer used whenever no non-empty override is given.
        /// </summary>
        private static readonly string   s_layerName = "GleamLayer";

        /// <summary>
        /// Fixed capacity: when all fifteen are visible, new labels are dropped rather than queued.
        /// </summary>
        private static readonly int      POOL_SIZE   = 15;
        private static         DamageNumber[] s_dmgNumPool = null;

        /// <summary>
        /// Rise speed in world units per second. Y grows as labels rise, so older labels sit higher
        /// than newer ones.
        /// </summary>
        private static         Vector2   s_upVel = new Vector2(0, 4);
        /// <summary>
        /// Added by SetPosition to every spawn point, so labels start 7 units above the point they
        /// are given.
        /// </summary>
        private static         Vector2   s_offset = new Vector2(0, 7);
        /// <summary>
        /// Vertical gap used by the stacking rule in the owner overloads of Damage and Heal.
        /// </summary>
        private static         float     s_dmgOverlapY = 3;
        // red/green icon on black outline, 1.35/0.6 == 2.25
        private static         float     s_textScaleAtMinZoom = 1.35f;
        private static         float     s_textScaleAtMaxZoom = 2.25f;
        /// <summary>
        /// Indexed first by NumberType, then by channel 0-3 as R, G, B, A; each curve maps lifetime
        /// seconds to a 0-255 channel value.
        /// </summary>
        private static         Curve[][] s_colorCurves = new Curve[6][];

        /// <summary>
        /// Precomputed strings for magnitudes 0 through 18, so s_healStrs[5] is "+5". Amounts are
        /// clamped into this range before lookup.
        /// </summary>
        private static string[] s_healStrs = null;
        private static string[] s_dmgStrs = null;
        /// <summary>
        /// Three fixed labels for 25, 50 and 75; SetRice maps amounts onto them.
        /// </summary>
        private static string[] s_riceStrs = null;
        /// <summary>
        /// Entries 0-4 are increases for 20, 40, 50, 70 and 90, and entries 5-9 are the matching
        /// decreases, so each decrease sits five slots after its increase.
        /// </summary>
        private static string[] s_missPctStrs  = null;
        private static string   s_attackBonusAddStr  = "+1";
        private static string   s_attackBonusRemoveStr = "-1";
        private static string   s_missStr = null;

        /// <summary>
        /// Values double as indexes into s_colorCurves, whose outer array has six slots, one per
        /// member. A new member needs both a new slot and its own curves.
        /// </summary>
        private enum NumberType
        {
            Damage=0,
            Miss,
            MissPct,
            Heal,
            Rice,
            AttackStat
        }

        /// <summary>
        /// Loaded by Init; Render draws the icon only while this is non-null.
        /// </summary>
        private static Texture2D s_attackIcon = null;

        private string     m_str;
        /// <summary>
        /// Seconds since the label was taken from the pool. A negative value is a delay during
        /// which the label is transparent and does not move.
        /// </summary>
        private float      m_lifetime;
        /// <summary>
        /// Actor the label follows, or null for point-based labels; cleared whenever the label is
        /// retired.
        /// </summary>
        private Actor      m_owner;
        /// <summary>
        /// Owner position seen last frame; Update adds the change since then so the label moves
        /// with its owner.
        /// </summary>
        private Vector2    m_ownerLastPos;
        /// <summary>
        /// Owner-relative offset that is already included in Position, so Update can swap it out
        /// when the owner flips.
        /// </summary>
        private Vector2    m_ownerOffset;
        private NumberType m_type;

        /// <summary>
        /// Runs once before any static member is used, so the curves and string tables exist before
        /// Init or any label is taken.
        /// </summary>
        static DamageNumber()
        {
            // set up the colors
            s_colorCurves[(int)NumberType.Damage] = new Curve[4];
            s_colorCurves[(int)NumberType.Damage][0] = new Curve();
            s_colorCurves[(int)NumberType.Damage][1] = new Curve();
            s_colorCurves[(int)NumberType.Damage][2] = new Curve();
            s_colorCurves[(int)NumberType.Damage][3] = new Curve();
            // Damage starts red (255, 0, 0), flashes toward white at 0.2 s and 0.433 s, is red
            // again at 0.333 s, holds red from 0.8 s to 1.2 s, and then all four channels, alpha
            // included, fall to zero by 2.0 s.
            s_colorCurves[(int)NumberType.Damage][0].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Damage][1].Keys.Add(new CurveKey(0.0f,   0));
            s_colorCurves[(int)NumberType.Damage][2].Keys.Add(new CurveKey(0.0f,   0));
            s_colorCurves[(int)NumberType.Damage][3].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Damage][0].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Damage][1].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Damage][2].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Damage][3].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Damage][0].Keys.Add(new CurveKey(0.333f, 255));
            s_colorCurves[(int)NumberType.Damage][1].Keys.Add(new CurveKey(0.333f,   0));
            s_colorCurves[(int)NumberType.Damage][2].Keys.Add(new CurveKey(0.333f,   0));
            s_colorCurves[(int)NumberType.Damage][3].Keys.Add(new CurveKey(0.333f, 255));
            s_colorCurves[(int)NumberType.Damage][0].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Damage][1].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Damage][2].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Damage][3].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Damage][0].Keys.Add(new CurveKey(0.8f, 255));
            s_colorCurves[(int)NumberType.Damage][1].Keys.Add(new CurveKey(0.8f,   0));
            s_colorCurves[(int)NumberType.Damage][2].Keys.Add(new CurveKey(0.8f,   0));
            s_colorCurves[(int)NumberType.Damage][3].Keys.Add(new CurveKey(0.8f, 255));
            s_colorCurves[(int)NumberType.Damage][0].Keys.Add(new CurveKey(1.2f, 255));
            s_colorCurves[(int)NumberType.Damage][1].Keys.Add(new CurveKey(1.2f,   0));
            s_colorCurves[(int)NumberType.Damage][2].Keys.Add(new CurveKey(1.2f,   0));
            s_colorCurves[(int)NumberType.Damage][3].Keys.Add(new CurveKey(1.2f, 255));
            s_colorCurves[(int)NumberType.Damage][0].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Damage][1].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Damage][2].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Damage][3].Keys.Add(new CurveKey(2.0f,   0));

            s_colorCurves[(int)NumberType.Miss] = new Curve[4];
            s_colorCurves[(int)NumberType.Miss][0] = new Curve();
            s_colorCurves[(int)NumberType.Miss][1] = new Curve();
            s_colorCurves[(int)NumberType.Miss][2] = new Curve();
            s_colorCurves[(int)NumberType.Miss][3] = new Curve();
            // Miss uses the same key times as Damage, with a base color of (255, 188, 100) instead
            // of red.
            s_colorCurves[(int)NumberType.Miss][0].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Miss][1].Keys.Add(new CurveKey(0.0f, 188));
            s_colorCurves[(int)NumberType.Miss][2].Keys.Add(new CurveKey(0.0f, 100));
            s_colorCurves[(int)NumberType.Miss][3].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Miss][0].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Miss][1].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Miss][2].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Miss][3].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Miss][0].Keys.Add(new CurveKey(0.333f, 255));
            s_colorCurves[(int)NumberType.Miss][1].Keys.Add(new CurveKey(0.333f, 188));
            s_colorCurves[(int)NumberType.Miss][2].Keys.Add(new CurveKey(0.333f, 100));
            s_colorCurves[(int)NumberType.Miss][3].Keys.Add(new CurveKey(0.333f, 255));
            s_colorCurves[(int)NumberType.Miss][0].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Miss][1].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Miss][2].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Miss][3].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Miss][0].Keys.Add(new CurveKey(0.8f, 255));
            s_colorCurves[(int)NumberType.Miss][1].Keys.Add(new CurveKey(0.8f, 188));
            s_colorCurves[(int)NumberType.Miss][2].Keys.Add(new CurveKey(0.8f, 100));
            s_colorCurves[(int)NumberType.Miss][3].Keys.Add(new CurveKey(0.8f, 255));
            s_colorCurves[(int)NumberType.Miss][0].Keys.Add(new CurveKey(1.2f, 255));
            s_colorCurves[(int)NumberType.Miss][1].Keys.Add(new CurveKey(1.2f, 188));
            s_colorCurves[(int)NumberType.Miss][2].Keys.Add(new CurveKey(1.2f, 100));
            s_colorCurves[(int)NumberType.Miss][3].Keys.Add(new CurveKey(1.2f, 255));
            s_colorCurves[(int)NumberType.Miss][0].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Miss][1].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Miss][2].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Miss][3].Keys.Add(new CurveKey(2.0f,   0));

            s_colorCurves[(int)NumberType.Heal] = new Curve[4];
            s_colorCurves[(int)NumberType.Heal][0] = new Curve();
            s_colorCurves[(int)NumberType.Heal][1] = new Curve();
            s_colorCurves[(int)NumberType.Heal][2] = new Curve();
            s_colorCurves[(int)NumberType.Heal][3] = new Curve();
            // Heal uses the same flash timing with a base color of (93, 195, 112).
            s_colorCurves[(int)NumberType.Heal][0].Keys.Add(new CurveKey(0.0f,  93));
            s_colorCurves[(int)NumberType.Heal][1].Keys.Add(new CurveKey(0.0f, 195));
            s_colorCurves[(int)NumberType.Heal][2].Keys.Add(new CurveKey(0.0f, 112));
            s_colorCurves[(int)NumberType.Heal][3].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Heal][0].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Heal][1].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Heal][2].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Heal][3].Keys.Add(new CurveKey(0.2f, 255));
            s_colorCurves[(int)NumberType.Heal][0].Keys.Add(new CurveKey(0.333f,  93));
            s_colorCurves[(int)NumberType.Heal][1].Keys.Add(new CurveKey(0.333f, 195));
            s_colorCurves[(int)NumberType.Heal][2].Keys.Add(new CurveKey(0.333f, 112));
            s_colorCurves[(int)NumberType.Heal][3].Keys.Add(new CurveKey(0.333f, 255));
            s_colorCurves[(int)NumberType.Heal][0].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Heal][1].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Heal][2].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Heal][3].Keys.Add(new CurveKey(0.433f, 255));
            s_colorCurves[(int)NumberType.Heal][0].Keys.Add(new CurveKey(0.8f,  93));
            s_colorCurves[(int)NumberType.Heal][1].Keys.Add(new CurveKey(0.8f, 195));
            s_colorCurves[(int)NumberType.Heal][2].Keys.Add(new CurveKey(0.8f, 112));
            s_colorCurves[(int)NumberType.Heal][3].Keys.Add(new CurveKey(0.8f, 255));
            s_colorCurves[(int)NumberType.Heal][0].Keys.Add(new CurveKey(1.2f, 93));
            s_colorCurves[(int)NumberType.Heal][1].Keys.Add(new CurveKey(1.2f, 195));
            s_colorCurves[(int)NumberType.Heal][2].Keys.Add(new CurveKey(1.2f, 112));
            s_colorCurves[(int)NumberType.Heal][3].Keys.Add(new CurveKey(1.2f, 255));
            s_colorCurves[(int)NumberType.Heal][0].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Heal][1].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Heal][2].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.Heal][3].Keys.Add(new CurveKey(2.0f,   0));

            // these have no color
            s_colorCurves[(int)NumberType.Rice] = new Curve[4];
            s_colorCurves[(int)NumberType.Rice][0] = new Curve();
            s_colorCurves[(int)NumberType.Rice][1] = new Curve();
            s_colorCurves[(int)NumberType.Rice][2] = new Curve();
            s_colorCurves[(int)NumberType.Rice][3] = new Curve();
            // Rice goes from white straight down to zero across the full 2 s, with no flashes.
            s_colorCurves[(int)NumberType.Rice][0].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Rice][1].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Rice][2].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Rice][3].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.Rice][0].Keys.Add(new CurveKey(2.0f, 0));
            s_colorCurves[(int)NumberType.Rice][1].Keys.Add(new CurveKey(2.0f, 0));
            s_colorCurves[(int)NumberType.Rice][2].Keys.Add(new CurveKey(2.0f, 0));
            s_colorCurves[(int)NumberType.Rice][3].Keys.Add(new CurveKey(2.0f, 0));

            s_colorCurves[(int)NumberType.MissPct] = new Curve[4];
            s_colorCurves[(int)NumberType.MissPct][0] = new Curve();
            s_colorCurves[(int)NumberType.MissPct][1] = new Curve();
            s_colorCurves[(int)NumberType.MissPct][2] = new Curve();
            s_colorCurves[(int)NumberType.MissPct][3] = new Curve();
            // MissPct starts at (255, 188, 100) and fades straight to zero with no flashes.
            s_colorCurves[(int)NumberType.MissPct][0].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.MissPct][1].Keys.Add(new CurveKey(0.0f, 188));
            s_colorCurves[(int)NumberType.MissPct][2].Keys.Add(new CurveKey(0.0f, 100));
            s_colorCurves[(int)NumberType.MissPct][3].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.MissPct][0].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.MissPct][1].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.MissPct][2].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.MissPct][3].Keys.Add(new CurveKey(2.0f,   0));

            s_colorCurves[(int)NumberType.AttackStat] = new Curve[4];
            s_colorCurves[(int)NumberType.AttackStat][0] = new Curve();
            s_colorCurves[(int)NumberType.AttackStat][1] = new Curve();
            s_colorCurves[(int)NumberType.AttackStat][2] = new Curve();
            s_colorCurves[(int)NumberType.AttackStat][3] = new Curve();
            // AttackStat fades from white. Because its label starts at lifetime -0.75, it stays
            // transparent until lifetime reaches 0 and then fades over the next 2 s.
            s_colorCurves[(int)NumberType.AttackStat][0].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.AttackStat][1].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.AttackStat][2].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.AttackStat][3].Keys.Add(new CurveKey(0.0f, 255));
            s_colorCurves[(int)NumberType.AttackStat][0].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.AttackStat][1].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.AttackStat][2].Keys.Add(new CurveKey(2.0f,   0));
            s_colorCurves[(int)NumberType.AttackStat][3].Keys.Add(new CurveKey(2.0f,   0));

            if (s_healStrs == null)
            {
                s_healStrs = new string[19];
                for (int ii=0; ii <= 18; ++ii)
                    s_healStrs[ii] = "+" + ii.ToString();
            }
            if (s_dmgStrs == null)
            {
                s_dmgStrs = new string[19];
                for (int ii=0; ii <= 18; ++ii)
                    s_dmgStrs[ii] = "-" + ii.ToString();
            }
            if (s_riceStrs == null)
            {
                s_riceStrs = new string[3];
                // Built from a resource string, so the wording after the amount follows the active
                // resource set.
                s_riceStrs[0] = "+25 " + AllResources.UI_RICE;
                s_riceStrs[1] = "+50 " + AllResources.UI_RICE;
                s_riceStrs[2] = "+75 " + AllResources.UI_RICE;
            }
            if (s_missPctStrs == null)
            {
                s_missPctStrs = new string[10];
                s_missPctStrs[0] = "+20" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[1] = "+40" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[2] = "+50" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[3] = "+70" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[4] = "+90" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[5] = "-20" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[6] = "-40" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[7] = "-50" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[8] = "-70" + AllResources.HUD_NUM_MISSPCT;
                s_missPctStrs[9] = "-90" + AllResources.HUD_NUM_MISSPCT;
            }
            if (s_missStr == null)
                s_missStr = AllResources.HUD_NUM_MISS;
        }

        // cached off texture
        public static void Init()
        {
            // The pool is allocated only once, with every instance starting hidden, meaning free.
            // GetPoolActor calls Init every time, and this guard keeps those calls from replacing
            // labels that are still on screen.
            if (s_dmgNumPool == null)
            {
                s_dmgNumPool = new DamageNumber[POOL_SIZE];
                for (int ii = 0; ii < s_dmgNumPool.Length; ++ii)
                {
                    s_dmgNumPool[ii] = new DamageNumber();
                    s_dmgNumPool[ii].Visible = false;
                }
            }

            // The icon load sits outside the guard, so it runs on every Init call, including each
            // pool acquisition.
            s_attackIcon = World.Instance.LoadContent<Texture2D>("UI\\scroll_attack");
        }

        //--------------------------------------------------
        // Pool Methods
        //--------------------------------------------------

        private static DamageNumber GetPoolActor()
        {
            // Makes sure the pool exists even if Init was never called explicitly.
            Init();
            // The first free slot wins. Setting Visible here claims the slot before the caller
            // configures it, and lifetime restarts at 0. When all fifteen are visible this returns
            // null, and every caller then skips the label.
            for (int ii = 0; ii < s_dmgNumPool.Length; ++ii)
            {
                DamageNumber dn = s_dmgNumPool[ii];
                if (!dn.Visible)
                {
                    dn.Visible = true;
                    dn.m_lifetime = 0;
                    return dn;
                }
            }
            return null;
        }

        /// <summary>
        /// Point-based damage label with no owner, so it rises in place. This overload has no
        /// DisplayEnabled check. An amount of -1 shows the miss text (see SetDamage).
        /// </summary>
        public static void Damage(int amt, Vector2 pos, string renderLayerOverride="")
        {
            DamageNumber dn = GetPoolActor();
            if (dn != null)
            {
                dn.SetDamage(amt);
                dn.SetPosition(pos);
                // An empty override selects the default layer; the override must be non-null
                // because its Length is read.
                World.Instance.Add(dn, (renderLayerOverride.Length > 0 ? renderLayerOverride : s_layerName));
            }
        }

        /// <summary>
        /// Owner-following damage label that starts lower when an earlier damage label on the same
        /// owner has not yet risen clear of the spawn height.
        /// </summary>
        public static void Damage(int amt, Actor owner, string renderLayerOverride="")
        {
            if (!DisplayEnabled)
                return;
            if (owner == null)
                return;

            float y = 0;
            bool found = false;
            if (s_dmgNumPool != null && owner != null)
            {
                // Finds the lowest (smallest Y) visible Damage label already attached to this
                // owner. Since labels rise, that is the most recent one still near the spawn
                // height.
                for (int ii = 0; ii < POOL_SIZE; ++ii)
                    if ((s_dmgNumPool[ii].m_owner == owner) && s_dmgNumPool[ii].Visible && s_dmgNumPool[ii].m_type == NumberType.Damage)
                        if (!found || s_dmgNumPool[ii].Position.Y < y)
                        {
                            y = s_dmgNumPool[ii].Position.Y;
                            found = true;
                        }
            }

            DamageNumber dn = GetPoolActor();
            if (dn != null)
            {
                dn.m_owner = owner;
                dn.m_ownerLastPos = owner.Position;
                // The offset side follows the owner's facing: negative Size.X puts the label at
                // -4.5, otherwise at 1.8, always 4.5 up.
                dn.m_ownerOffset = new Vector2((owner.Size.X < 0 ? FLAG_OFFSET_RIGHT : FLAG_OFFSET_LEFT), FLAG_OFFSET_UP);
                // Text is set before SetPosition because centering measures it.
                dn.SetDamage(amt);
                // Example: an owner at Y 20 gives a normal spawn at 20 + 4.5 + 7 = 31.5 and a
                // threshold of 34.5. An existing label at Y 32 is under the threshold, so the new
                // one starts 3 lower, at 28.5. The shift is measured from the owner, not from the
                // existing label.
                if (found && y < owner.Position.Y + dn.m_ownerOffset.Y + s_offset.Y + s_dmgOverlapY)
                    dn.SetPosition(new Vector2(owner.Position.X, owner.Position.Y-s_dmgOverlapY) + dn.m_ownerOffset);
                else
                    dn.SetPosition(owner.Position + dn.m_ownerOffset);
                World.Instance.Add(dn, (renderLayerOverride.Length > 0 ? renderLayerOverride : s_layerName));
            }
        }

        /// <summary>
        /// Point-based heal label; the sign of amt is dropped, so a negative amount still shows as
        /// "+".
        /// </summary>
        public static void Heal(int amt, Vector2 pos, string renderLayerOverride="")
        {
            DamageNumber dn = GetPoolActor();
            if (dn != null)
            {
                dn.SetHeal(amt);
                dn.SetPosition(pos);
                World.Instance.Add(dn, (renderLayerOverride.Length > 0 ? renderLayerOverride : s_layerName));
            }
        }

        /// <summary>
        /// Heal counterpart of Damage(int, Actor) with the same stacking rule. Like Damage, a
        /// null owner is rejected before the owner's Position is read.
        /// </summary>
        public static void Heal(int amt, Actor owner, string renderLayerOverride="")
        {
            if (!DisplayEnabled)
                return;
            if (owner == null)
                return;

            float y = 0;
            bool found = false;
            if (s_dmgNumPool != null && owner != null)
            {
                // Same search as in Damage, but only among Heal labels, so heals and damage on one
                // owner stack independently.
                for (int ii = 0; ii < POOL_SIZE; ++ii)
                    if ((s_dmgNumPool[ii].m_owner == owner) && s_dmgNumPool[ii].Visible && s_dmgNumPool[ii].m_type == NumberType.Heal)
                        if (!found || s_dmgNumPool[ii].Position.Y < y)
                        {
                            y = s_dmgNumPool[ii].Position.Y;
                            found = true;
                        }
            }

            DamageNumber dn = GetPoolActor();
            if (dn != null)
            {
                dn.m_owner = owner;
                dn.m_ownerLastPos = owner.Position;
                dn.m_ownerOffset = new Vector2((owner.Size.X < 0 ? FLAG_OFFSET_RIGHT : FLAG_OFFSET_LEFT), FLAG_OFFSET_UP);
                dn.SetHeal(amt);
                // Same stacking threshold and 3-unit drop as the Damage overload.
                if (found && y < owner.Position.Y + dn.m_ownerOffset.Y + s_offset.Y + s_dmgOverlapY)
                    dn.SetPosition(new Vector2(owner.Position.X, owner.Position.Y-s_dmgOverlapY) + dn.m_ownerOffset);
                else
                    dn.SetPosition(owner.Position + dn.m_ownerOffset);
                World.Instance.Add(dn, (renderLayerOverride.Length > 0 ? renderLayerOverride : s_layerName));
            }
        }

        /// <summary>
        /// Uses SetDamage's -1 sentinel to get the miss text and the Miss curves. It always uses
        /// the default layer and has no DisplayEnabled check.
        /// </summary>
        public static void Miss(Vector2 pos)
        {
            DamageNumber dn = GetPoolActor();
            if (dn != null)
            {
                dn.SetDamage(-1);
                dn.SetPosition(pos);
                World.Instance.Add(dn, s_layerName);
            }
        }

        /// <summary>
        /// Rice label at a fixed point; the amount only selects one of the three prebuilt strings.
        /// </summary>
        public static void Rice(int amt, Vector2 pos)
        {
            if (!DisplayEnabled) return;

            DamageNumber dn = GetPoolActor();
            if (dn != null)
            {
                dn.SetRice(amt);
                dn.SetPosition(pos);
                World.Instance.Add(dn, s_layerName);
            }
        }

        /// <summary>
        /// The owner is tracked for movement and for death during the delay. Its offset is zero, so
        /// the flip handling in Update never changes it, and pos rather than the owner's position
        /// sets the start point.
        /// </summary>
        public static void AttackStat(Actor owner, int amt, Vector2 pos)
        {
            if (!DisplayEnabled) return;

            DamageNumber dn = GetPoolActor();
            if (dn != null)
            {
                dn.m_owner = owner;
                dn.m_ownerLastPos = owner.Position;
                dn.m_ownerOffset = Vector2.Zero;
                // Sets a 0.75 s delay after GetPoolActor has reset lifetime to 0. Calling these in
                // the other order would erase the delay.
                dn.SetAttackStat(amt);
                dn.SetPosition(pos);
                World.Instance.Add(dn, s_layerName);
            }
        }

        /// <summary>
        /// Rewrites a visible label already on this owner, whatever its type, instead of spawning a
        /// second one. When several match, the last one in pool order is used.
        /// </summary>
        public static void MissPercent(Actor owner, int pct, Vector2 pos)
        {
            if (!DisplayEnabled) return;

            DamageNumber dn = null;
            bool newDn = true;
            // use the same number here, so it displays at the same amt (or does its own)
            if (s_dmgNumPool != null)
            {
                for (int ii = 0; ii < POOL_SIZE; ++ii)
                    if ((s_dmgNumPool[ii].m_owner == owner) && s_dmgNumPool[ii].Visible)
                    {
                        dn = s_dmgNumPool[ii];
                        newDn = false;
                    }
            }
            // A fresh label is taken only when no visible label on this owner matches.
            if (dn == null)
                dn = GetPoolActor();

            if (dn != null)
            {
                dn.m_owner = owner;
                dn.m_ownerLastPos = owner.Position;
                dn.m_ownerOffset = Vector2.Zero;
                // A reused label keeps its lifetime, so only its remaining time (or remaining
                // delay) is left. It is already in the world, so it is not added again.
                dn.SetMissPercent(pct);
                dn.SetPosition(pos);
                if (newDn)
                    World.Instance.Add(dn, s_layerName);
            }
        }

        /// <summary>
        /// Retires every in-use label at once, the same way Update does at expiry. The pool itself
        /// stays allocated for reuse.
        /// </summary>
        public static void EndGame()
        {
            if (s_dmgNumPool != null)
            {
                for (int ii = 0; ii < s_dmgNumPool.Length; ++ii)
                    if (s_dmgNumPool[ii].Visible)
                    {
                        World.Instance.Remove(s_dmgNumPool[ii]);
                        s_dmgNumPool[ii].m_owner = null;
                        s_dmgNumPool[ii].Visible = false;
                    }
            }
        }

        // don't make instances
        private DamageNumber()
        {
        }

        private void SetPosition(Vector2 pos)
        {
            // Half the text's pixel width, truncated to whole pixels before halving, is converted
            // to world units and subtracted from X to center the label on pos. Example: text 21.6
            // px wide becomes 21, giving 10.5 px before conversion.
            float xOffset = (int)FontCache.Instance.GetTextExtents(m_str, DAMAGENUMBER_FONTNAME).X * 0.5f;
            xOffset = World.Instance.Camera.ScreenSizeToWorldSize(xOffset, 0).X;
            this.Position = new Vector2(pos.X - xOffset + s_offset.X, pos.Y + s_offset.Y);
        }

        private void SetRice(int amt)
        {
            // Only exactly 25 and 50 have their own labels; any other amount, including 0 or a
            // negative, shows the +75 text.
            if (amt == 25) m_str = s_riceStrs[0];
            else if (amt == 50) m_str = s_riceStrs[1];
            else m_str = s_riceStrs[2];

            m_type = NumberType.Rice;
            SetColor(0);

            ClearSpriteInfo();
        }

        private void SetAttackStat(int amt)
        {
            // A negative lifetime makes the label wait 0.75 s, transparent, before its fade
            // starts.
            m_lifetime = -0.75f;
            if (amt < 0) m_str = s_attackBonusRemoveStr;
            else if (amt > 0) m_str = s_attackBonusAddStr;
            
            m_type = NumberType.AttackStat;
            SetColor(m_lifetime);

            ClearSpriteInfo();
        }

        /// <summary>
        /// Returns the increase string for exactly 20, 40, 50, 70 or 90 and null for anything else,
        /// negatives included; SetMissPercent passes the magnitude.
        /// </summary>
        public static string GetMissPercentString(int amt)
        {
            if (amt == 20) return s_missPctStrs[0];
            else if (amt == 40) return s_missPctStrs[1];
            else if (amt == 50) return s_missPctStrs[2];
            else if (amt == 70) return s_missPctStrs[3];
            else if (amt == 90) return s_missPctStrs[4];
            return null;
        }

        private void SetMissPercent(int amt)
        {
            // Listed amounts show their own entry, decreases from the second half. Any other
            // positive amount shows entry 0 and any other amount shows entry 2.
            int idx = Array.IndexOf(s_missPctStrs, GetMissPercentString(amt < 0 ? -amt : amt));
            if (idx >= 0) m_str = s_missPctStrs[amt < 0 ? idx + 5 : idx];
            else if (amt > 0) m_str = s_missPctStrs[0];
            else m_str = s_missPctStrs[2];

            m_type = NumberType.MissPct;
            SetColor(0);

            ClearSpriteInfo();
        }

        private void SetHeal(int amt)
        {
            // The sign is dropped and the magnitude capped: -7 shows "+7" and 25 shows "+18".
            m_str = s_healStrs[MathUtil.Clamp(Math.Abs(amt), 0, 18)];
            m_type = NumberType.Heal;
            SetColor(0);

            ClearSpriteInfo();
        }

        private void SetDamage(int amt)
        {
            // -1 is the miss sentinel. Other negatives show their magnitude, so -5 shows "-5" just
            // as 5 does, and 30 is capped to "-18".
            if (amt == -1)
            {
                m_str = s_missStr;
                m_type = NumberType.Miss;
            }
            else
            {
                m_str = s_dmgStrs[MathUtil.Clamp(Math.Abs(amt), 0, 18)];
                m_type = NumberType.Damage;
            }
            // The color for lifetime 0 is applied immediately, so the label has its starting color
            // before its first Update.
            SetColor(0);

            ClearSpriteInfo();
        }

        private void SetColor(float curvePos)
        {
            // A negative lifetime means the label is delayed and is drawn fully transparent.
            // Otherwise each channel curve is sampled at the lifetime, and the byte cast truncates
            // fractions, so 187.9 becomes 187.
            if (curvePos < 0)
                this.Color = Colors.Transparent;
            else
                this.Color = new Colors((int)(byte)s_colorCurves[(int)m_type][0].Evaluate(curvePos),
                                          (int)(byte)s_colorCurves[(int)m_type][1].Evaluate(curvePos),
                                          (int)(byte)s_colorCurves[(int)m_type][2].Evaluate(curvePos),
                                          (int)(byte)s_colorCurves[(int)m_type][3].Evaluate(curvePos));
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            float dt = (float)aTime.ElapsedGameTime.TotalSeconds;
            // Lifetime advances in game-time seconds, so a delayed label reaches 0 once its delay
            // has elapsed.
            m_lifetime += dt;
            SetColor(m_lifetime);

            // While delayed, the label neither rises nor follows. It only checks whether its Unit
            // owner is dead or falling, and if so it retires before ever becoming visible.
            if (m_lifetime < 0) // "delayed"
            {
                // remove if there's an m_owner and the owner is dead
                if (m_owner is Unit)
                    if (((Unit)m_owner).IsDead() || ((Unit)m_owner).GetMode() == Unit.Modes.FALLING)
                    {
                        World.Instance.Remove(this);
                        m_owner = null;
                        Visible = false;
                    }
                return;
            }
            // Rises 4 units per second; at dt 0.0167 that adds about 0.067 to Y in one frame.
            Position += s_upVel * dt;
            if (m_owner != null)
            {
                // Owner movement since last frame is added on top of the rise, so the label keeps
                // its place relative to the owner.
                Vector2 diff = m_owner.Position - m_ownerLastPos;
                // update the ownerOffset horizontally so flags don't get obscured
                if ((m_owner.Size.X < 0 && m_ownerOffset.X > 0) ||
                    (m_owner.Size.X > 0 && m_ownerOffset.X < 0))
                {
                    Position -= m_ownerOffset;
                    m_ownerOffset = new Vector2((m_owner.Size.X < 0 ? FLAG_OFFSET_RIGHT : FLAG_OFFSET_LEFT), FLAG_OFFSET_UP);
                    Position += m_ownerOffset;
                }
                Position += diff;
                m_ownerLastPos = m_owner.Position;
            }

            // Expiry retires the label: removing it from the world, clearing the owner and setting
            // Visible to false together return it to the pool.
            if (m_lifetime > MAX_LIFETIME)
            {
                World.Instance.Remove(this);
                m_owner = null;
                Visible = false;
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            World.Instance.RenderStateManager.Begin(ObjectSpace.WORLD_SPACE);

            // With zoom disabled, the min-zoom scale is used. Otherwise txtScale blends linearly,
            // so a ZoomLevel of 0.5 gives 1.35 * 0.5 + 2.25 * 0.5 = 1.8.
            float zoom = aCamera.ZoomEnabled ? aCamera.ZoomLevel : 0;
            float scale = FontCache.Instance.GetScale(DAMAGENUMBER_FONTNAME);
            float txtScale = s_textScaleAtMinZoom * (1 - zoom) + s_textScaleAtMaxZoom * zoom;

            Vector2 txtExtents = (FontCache.Instance.GetTextExtents(m_str, DAMAGENUMBER_FONTNAME));
            Vector2 posScreen = aCamera.WorldToScreen(this.Position);
            // Pixel offset of the drop shadow on screen.
            Vector2 offset = new Vector2(2, 2);

            // The shadow keeps the label's alpha, so it fades in step with the text.
            Colors blackColor = Colors.FromNonPremultiplied( 0, 0, 0, Color.A);

            // The shadow is drawn first, so the colored text lands on top of it.
            World.Instance.RenderStateManager.DrawString(FontCache.Instance[DAMAGENUMBER_FONTNAME], m_str, posScreen + offset, blackColor,  0.0f, Vector2.Zero, scale * txtScale, SpriteEffects.None, 0.0f);

            // FromNonPremultiplied converts the curve color to premultiplied form, so RGB shrinks
            // together with alpha as the label fades.
            Colors color = Colors.FromNonPremultiplied(this.Color.ToVector4());
            World.Instance.RenderStateManager.DrawString(FontCache.Instance[DAMAGENUMBER_FONTNAME], m_str, posScreen, color, 0.0f, Vector2.Zero, scale * txtScale, SpriteEffects.None, 0.0f);

            // the attack icon
            if (m_type == NumberType.AttackStat && s_attackIcon != null)
            {
                // size becomes a scale factor of 24 * txtScale divided by the texture's dimension,
                // so the icon is drawn 24 * txtScale pixels square whatever its texture size; at
                // txtScale 1.35 that is 32.4 px.
                Vector2 size = new Vector2(24, 24);
                // The icon sits right of and below the text origin, by 30 and 10 pixels at scale
                // 1, growing with txtScale.
                Vector2 iconOffset = new Vector2(30*txtScale, 10*txtScale);
                size.X *= (txtScale / s_attackIcon.Width);
                size.Y *= (txtScale / s_attackIcon.Height);
                // As with the text, the shadow icon is drawn first, offset by the same 2 pixels,
                // and the colored icon is drawn over it.
                World.Instance.RenderStateManager.Draw(s_attackIcon, posScreen + iconOffset + offset, null, blackColor, 0.0f, Vector2.Zero, size, SpriteEffects.None, 0.0f);
                World.Instance.RenderStateManager.Draw(s_attackIcon, posScreen + iconOffset, null, color, 0.0f, Vector2.Zero, size, SpriteEffects.None, 0.0f);
            }
        }
    }
}
