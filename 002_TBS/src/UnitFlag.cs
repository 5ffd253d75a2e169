/*
 * Draws and animates the stacked health flag that rides above a unit. It uses up to three tinted
 * flag sprites, each showing up to six health pips, anchored to one part of the owning unit's
 * sprite. The constructor first does shared one-time setup of sprite sheet rectangles and
 * animation tracks, then per-flag collection of pip parts. StartGame picks the team tint, anchor
 * part, offsets and bounding box. Each Update chooses a display State from selection and from the
 * player's pending attack or heal preview, resyncs the health split through SetHealth, and follows
 * the owner through UpdateRoot. Render draws the flags back to front, then a staggered hit
 * animation for each pip lost since the last health change.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;

namespace TBS
{
    public class UnitFlag : SpriteActor
    {
        public static bool s_bSpriteSheetRender = false;

        public override float SortOrder
        {
            // Sorting 0.001 past the owner keeps the flag next to its unit in the sort order;
            // without an owner the actor's own order is used.
            get { return (m_owner != null ? m_owner.SortOrder + 0.001f : base.SortOrder); }
        }

        private static readonly Vector2 s_flagDefaultSize = new Vector2(0.9f, 0.9f);
        private static readonly Vector2 s_selFlagGoalSize = new Vector2(1.35f, 1.35f);
        /// <summary>
        /// Growth rate in size units per second; going from 0.9 to 1.35 takes 0.45 / 5 = 0.09 s.
        /// </summary>
        private static readonly float s_selFlagScaleSpeed = 5.0f;
        /// <summary>
        /// Per-instance copies of the static sizes, so StartGame can scale them by 1.8 for a
        /// ShogunOfTheDead (0.9 becomes 1.62, goal 1.35 becomes 2.43) without touching other flags.
        /// </summary>
        private Vector2 m_flagDefaultSize = s_flagDefaultSize;
        private Vector2 m_selFlagGoalSize = s_selFlagGoalSize;

        public override Vector2 Size
        {
            get
            {
                return base.Size;
            }
            set
            {
                // Only a real change is pushed on, and it is copied to flag 2 and flag 3 so all
                // three flags share one size, including the sign of X that marks mirroring.
                if (base.Size != value)
                { 
                    base.Size = value; 

                    if (m_flag2 != null) m_flag2.Size = value;
                    if (m_flag3 != null) m_flag3.Size = value;
                }
            }
        }

        public enum State
        {
            None,
            Idle,
            Moving,
            TargetedDmg, 
            TargetedHeal,
            Selected,
            SelectedActive,
            Death,
        }

        /// <summary>
        /// Pivot and pixel-to-world scale for the flag cloth drawn from s_allFlags; 92 and 352
        /// match the full-resolution flagWidth and flag1Height built in the constructor, which
        /// halves the origin and doubles the scale for medium textures.
        /// </summary>
        private static Vector2 s_flagBaseOrigin = new Vector2(46, 176);
        private static Vector2 s_flagBaseTexScale = new Vector2(1.0f / 92.0f, -1.0f / 352.0f);

        /// <summary>
        /// RGB multipliers for flag 2 and flag 3 in UpdateColor, so the flags behind the front one
        /// are drawn darker.
        /// </summary>
        private const float FLAG2_DARKEN = 0.85f;
        private const float FLAG3_DARKEN = 0.7f;

        private const float TO_RAD = 0.0174532925f;

        static bool s_bFlagASELoaded = false;

        /// <summary>
        /// Anchor position and rotation smoothed by UpdateRoot, starting from the snap made at the
        /// end of StartGame.
        /// </summary>
        Unit m_owner;
        Vector2 m_rootPos;
        float m_rootRot;

        /// <summary>
        /// Extra flags for health above 6 and above 12, created on demand by InitFlag from
        /// SetHealth or PrepareToRenderFlag.
        /// </summary>
        AngelXNA.Actors.Sprite m_flag2;
        AngelXNA.Actors.Sprite m_flag3;

        /// <summary>
        /// One hit-animation sprite shared by every flag; Render re-times and re-positions it once
        /// for each lost pip.
        /// </summary>
        static AngelXNA.Actors.Sprite s_flagDamage;

        /// <summary>
        /// Per-flag offsets, multiplied component-wise by the flag size and added to m_rootPos;
        /// rebuilt by UpdatePositionOffsets.
        /// </summary>
        Vector2 m_posOffset1;
        Vector2 m_posOffset2;
        Vector2 m_posOffset3;

        /// <summary>
        /// Per-flag rotation added to the root rotation, set per archetype in StartGame.
        /// </summary>
        float m_rotOffset1;
        float m_rotOffset2;
        float m_rotOffset3;

        /// <summary>
        /// Last health and max passed to SetHealth; -1 means nothing has been shown yet, so the
        /// first health check in Update always calls SetHealth.
        /// </summary>
        int m_oldCurHealth = -1;
        int m_oldMaxHealth = -1;

        /// <summary>
        /// Index into the owner's sprite parts that the flag anchors to, chosen per archetype in
        /// StartGame.
        /// </summary>
        int m_parentIndex;

        /// <summary>
        /// Pips shown on each flag, filled by SetHealth; the matching m_max fields hold each flag's
        /// capacity, where -1 means the flag is not drawn.
        /// </summary>
        int m_health1;
        int m_health2;
        int m_health3;

        int m_max1;
        int m_max2;
        int m_max3;

        /// <summary>
        /// Cloth rectangles in all_flags, indexed by GetRectIdx and built once for all flags.
        /// </summary>
        static Rectangle[] s_flagRects;

        static Texture2D s_allFlags;
        /// <summary>
        /// Columns per sheet row, and default animation indices that the first constructor replaces
        /// by looking up named animations.
        /// </summary>
        static int s_colCount = 11;
        static int s_idleIndex = 0;
        static int s_moveIndex = 1;
        static int s_hitIndex = 2;
        static int s_deathIndex  = 3;
        static int s_targetIndex = 4;
        static int s_healthBarsOverlay = 5;
        static int s_healthBarsStillOverlay = 6;

        /// <summary>
        /// Cloth rectangle and tint that Render uses for each flag.
        /// </summary>
        Rectangle m_curFlag1Rect;
        Rectangle m_curFlag2Rect;
        Rectangle m_curFlag3Rect;
        Vector4 m_flag1Color;
        Vector4 m_flag2Color;
        Vector4 m_flag3Color;

        /// <summary>
        /// Up to six flag_health pip parts per flag, in part order; SetFlagDamage and
        /// SetFlagHealing show each pip as health, damage or healing.
        /// </summary>
        AngelXNA.Actors.SpritePart[] m_targetHPParts1 = new AngelXNA.Actors.SpritePart[6];
        AngelXNA.Actors.SpritePart[] m_targetHPParts2 = new AngelXNA.Actors.SpritePart[6];
        AngelXNA.Actors.SpritePart[] m_targetHPParts3 = new AngelXNA.Actors.SpritePart[6];

        int m_animIndex;

        /// <summary>
        /// Elapsed seconds of the hit animation, or -1 when none is playing; m_hitDamage is the
        /// number of pips it animates, and only a positive count is drawn.
        /// </summary>
        float m_hitAnimTime = -1;
        static float s_hitAnimDuration;
        int m_hitDamage = -1;

        /// <summary>
        /// Current display state; m_dmg is the previewed damage or healing amount, reset to -1 on
        /// each state change, and m_maxHealthRaise is the previewed max health increase from a
        /// heal.
        /// </summary>
        State m_wasInState = State.None;
        int m_dmg;
        int m_maxHealthRaise;

        public State FlagState { get { return m_wasInState; } }

        /// <summary>
        /// Sprite sheet rectangles swapped onto pip parts for full, lost and healed pips; cached
        /// once, after the constructor's rectangle remap.
        /// </summary>
        static Rectangle s_healthBarSSRect;
        static Rectangle s_dmgBarSSRect;
        static Rectangle s_healingBarSSRect;

        public Vector4 m_teamColor;

        /// <summary>
        /// Flag bounding box relative to Position, computed in StartGame and applied in UpdateRoot.
        /// </summary>
        private Vector2 m_bbMin;
        private Vector2 m_bbMax;

        private static readonly string s_flagAnim = @"Anims\Units\flag.ase";

        /// <summary>
        /// Region beside the owner, rebuilt by UpdateRoot and returned by GetObscuringBB.
        /// </summary>
        protected BoundingBox2D m_obscuringBB = new BoundingBox2D();

        /// <summary>
        /// Whether the owner faced positive X last frame; Update compares against it so the flags
        /// are mirrored only when the facing changes.
        /// </summary>
        private bool m_bWasPosSizeX = true;

        public UnitFlag(Unit owner) : base()
        {
            m_owner = owner;
            LoadASEFile(s_flagAnim, true);

            // Each flag points its sprite at the all_flags sheet and takes the sheet size from the
            // texture.
            SpriteObject.SpriteSheetTexture = World.Instance.LoadContent<Texture2D>("Units/all_flags");
            SpriteObject.SpriteSheetWidth = SpriteObject.SpriteSheetTexture.Width;
            SpriteObject.SpriteSheetHeight = SpriteObject.SpriteSheetTexture.Height;
            // Only the first UnitFlag constructed runs this block, so the animation lookups,
            // rectangle remaps and track filtering below happen once, not once per flag.
            if (s_bFlagASELoaded == false)
            {
                s_bFlagASELoaded = true;
                s_idleIndex = SpriteObject.GetAnimIndex("Flag_Targeted");
                s_moveIndex = SpriteObject.GetAnimIndex("Flag_Targeted");
                s_hitIndex = SpriteObject.GetAnimIndex("Flag_Hit");
                s_deathIndex = SpriteObject.GetAnimIndex("Flag_DeathX");
                s_targetIndex = SpriteObject.GetAnimIndex("Flag_Targeted");
                s_healthBarsOverlay = SpriteObject.GetAnimIndex("Flag_BarOverlay");
                s_healthBarsStillOverlay = SpriteObject.GetAnimIndex("Flag_BarOverlay_Still");

                // At medium resolution the cloth texture is half size, so the pivot is halved and
                // the pixel-to-world scale doubled to keep the same on-screen size.
                if (World.Instance.TextureResolution == TextureResolution.Medium)
                {
                    s_flagBaseOrigin = 0.5f * new Vector2(46, 176);
                    s_flagBaseTexScale *= 2.0f;
                }

                // We find all the targetable parts and sort them out
                for (int i = 0; i < SpriteObject.Parts.Count; ++i)
                {
                    // Each part's rectangle is moved into its region of all_flags. Full resolution
                    // adds (512, 560); medium adds 256 to X, doubles Y and height, then adds 280.
                    // A full-resolution part at Y 10 ends at Y 570.
                    var part = SpriteObject.Parts[i]?.Data;
                    if (part != null)
                    {
                        Rectangle r = part.SpriteSheetRectangle;
                        if (World.Instance.TextureResolution == TextureResolution.Medium)
                        {
                            part.SpriteSheetRectangle = new Rectangle(r.X + 256, r.Y * 2 + 280, r.Width, r.Height * 2);
                        }
                        else
                        {
                            part.SpriteSheetRectangle = new Rectangle(r.X + 512, r.Y + 560, r.Width, r.Height);
                        }
                        // flag_healing parts go to a different Y, computed from the same original
                        // rectangle r, which overrides the assignment just made; at full
                        // resolution Y 10 becomes 424.
                        if (part.FileName.Contains("flag_healing"))
                        {
                            if (World.Instance.TextureResolution == TextureResolution.Medium)
                            {
                                part.SpriteSheetRectangle = new Rectangle(r.X + 256, (r.Y * 2) + 207, r.Width, r.Height * 2);
                            }
                            else
                            {
                                part.SpriteSheetRectangle = new Rectangle(r.X + 512, (r.Y) + 414, r.Width, r.Height);
                            }
                        }
                    }
                }
                // Rebuilds each animation's track list without tracks for parts whose file names
                // contain FLAG_HEALTHY, FLAG_TATTERED or ripped_rim; 8 is only the initial list
                // capacity.
                for (int i = 0; i < SpriteObject.Anims.Count; ++i)
                {
                    var anim = SpriteObject.Anims[i];
                    if (anim != null)
                    {
                        var newList = new List<SpriteAnimData.TrackData>(8);
                        for (int j = 0; j < anim.Tracks.Length; ++j)
                        {
                            var track = SpriteObject.Parts[anim.Tracks[j].m_partIndex].Data;
                            if (!track.FileName.Contains("FLAG_HEALTHY") && !track.FileName.Contains("FLAG_TATTERED") && !track.FileName.Contains("ripped_rim"))
                            {
                                newList.Add(anim.Tracks[j]);
                            }
                        }
                        anim.ReplaceTracks(newList.ToArray());
                    }
                }
            }
            {
                // Per-instance setup: the main flag's first six flag_health parts, matched
                // case-insensitively, become the pips of flag 1.
                var refFlag = SpriteObject; refFlag.BlendEnable = false;
                // We find all the targetable parts and sort them out
                int h = 0;
                for (int p = 0; p < refFlag.Parts.Count; ++p)
                {
                    if (String.Compare(refFlag.Parts[p].Data.FileName, @"Units\Flags\SCROLL LESS FLAG\flag_health", StringComparison.OrdinalIgnoreCase) == 0 && m_targetHPParts1.Length > h) m_targetHPParts1[h++] = refFlag.Parts[p];
                }

                // A zero width marks the bar rectangles as not yet cached. They are read after the
                // remap above, so they hold the remapped sheet positions; a part that is not found
                // leaves its rectangle unchanged.
                if (s_healingBarSSRect.Width == 0)
                {
                    Rectangle r;
                    SpritePart p;
                    if ((p = refFlag.FindPart(@"Units\Flags\SCROLL LESS FLAG\flag_health")) != null)
                    {
                        r = p.Data.SpriteSheetRectangle;
                        s_healthBarSSRect = r;
                    }

                    if ((p = refFlag.FindPart(@"Units\Flags\SCROLL LESS FLAG\flag_damage")) != null)
                    {
                        r = p.Data.SpriteSheetRectangle;
                        s_dmgBarSSRect = r;
                    }

                    if ((p = refFlag.FindPart(@"Units\Flags\SCROLL LESS FLAG\flag_healing")) != null)
                    {
                        r = p.Data.SpriteSheetRectangle;
                        s_healingBarSSRect = r;
                    }
                }
                // Length of the Flag_Hit animation, which bounds how long Render plays the
                // staggered hit effect.
                s_hitAnimDuration = refFlag.Anims[s_hitIndex].GetDuration();
            }

            // s_allFlags is the same all_flags asset, kept static for the cloth draws in Render.
            if (s_allFlags == null) s_allFlags = World.Instance.LoadContent<Texture2D>(@"Units/all_flags");
            if (s_flagRects == null) 
            {
                // 28 rectangles: 1 + 2 + ... + 7, with s_colCount - 4 = 7. Row 0 holds 11 cells of
                // flag1Height, row 1 holds 11 cells reaching down to flag2Height, and row 2 holds
                // 5 cells of height 160 (80 at medium). Index 27 is never assigned and stays an
                // empty Rectangle.
                int numRects = 0;
                for (int i = 1; i <= (s_colCount - 4); ++i) numRects += i;
                
                int resolutionScalar = (World.Instance.TextureResolution == TextureResolution.Medium) ? 2 : 1;
                int flagWidth = (int)(92 / resolutionScalar);
                int flag1Height = (int)(352 / resolutionScalar);
                int flag2Height = (int)(640 / resolutionScalar);

                s_flagRects = new Rectangle[numRects];
                for (int i = 0; i < s_colCount; ++i)
                {
                    s_flagRects[i] = new Rectangle(flagWidth * i, 0, flagWidth, flag1Height);
                }
                for (int i = s_colCount; i < 2 * s_colCount; ++i)
                {
                    s_flagRects[i] = new Rectangle(flagWidth * (i - s_colCount), flag1Height, flagWidth, flag2Height - flag1Height);
                    // The last three cells of the second row, indices 19 to 21, are cut to height
                    // 200 (100 at medium).
                    if (i >= 2 * s_colCount - 3) s_flagRects[i].Height = (int)(200 / resolutionScalar);
                }
                for (int i = 2 * s_colCount; i < 2 * s_colCount + (s_colCount - 6); ++i)
                {
                    s_flagRects[i] = new Rectangle(flagWidth * (i - (2 * s_colCount)), flag2Height, flagWidth, (int)(160 / resolutionScalar));
                }
            }

            // The shared hit sprite is created once, set to Flag_Hit and stopped, because Render
            // drives its time directly with SetTime; its Actor is the first flag constructed.
            if (s_flagDamage == null)
            {
                s_flagDamage = AngelXNA.Actors.Sprite.GetCachedSprite(s_flagAnim, true);
                s_flagDamage.SpriteSheetTexture = this.SpriteObject.SpriteSheetTexture;
                s_flagDamage.Actor = this;
                s_flagDamage.BlendEnable = false;

                s_flagDamage.PlayAnimNoBlend("Flag_Hit", false);
                s_flagDamage.Stop();
            }
        }

        /// <summary>
        /// Maps a flag's pip count and capacity to an index in s_flagRects. rectNum starts at -1
        /// and adds every i from 7 down to maxHealth + 1, then health is subtracted. For max 6,
        /// rectNum is 6, so health 6 gives 0 and health 0 gives 6. For max 5, it is -1 + 7 + 6 =
        /// 12, so health 5 gives 7. For max -1 the sum gives 27, and every result is clamped to
        /// 0..27.
        /// </summary>
        private int GetRectIdx(int health, int maxHealth)
        {
            int rectNum = -1;
            for (int i = (s_colCount - 4); i > maxHealth; --i)
            {
                rectNum += i;
            }
            int idx = rectNum - health;
            if (idx >= s_flagRects.Length) idx = s_flagRects.Length - 1;
            else if (idx < 0) idx = 0;
            return idx;
        }

        public override void AddedToWorld()
        {
            base.AddedToWorld();
        }

        public override void RemovedFromWorld()
        {
            base.RemovedFromWorld();
        }

        public override void Update(GameTime aTime)
        {
            // Without an owner the flag hides and disables itself and skips everything below,
            // because those steps read m_owner.
            if (m_owner == null)
            {
                Visible = false;
                Enabled = false;
                return;
            }
            // Don't update if we're offscreen
            if (m_owner.IsOniWaitingForTurn || !m_owner.Visible || IsDyingShogun())
            {
                // Hidden but left enabled, so the flag shows again on the first frame these
                // conditions clear.
                Visible = false;
                return;
            }
            Visible = true;

            UpdateColor();

            // The hit timer runs only after SetHealth starts it at 0; -1 means no hit is playing.
            if (m_hitAnimTime >= 0) m_hitAnimTime += (float)(aTime.ElapsedGameTime.TotalSeconds);

            // Selected flags grow toward m_selFlagGoalSize and unselected ones shrink back to
            // m_flagDefaultSize at 5 units per second, clamped so they never overshoot. X moves by
            // the same amount away from or toward zero and keeps its sign, so a mirrored flag
            // stays mirrored. At 60 fps d is about 0.083.
            bool bSelected = m_owner.IsSelected || m_owner.TargetingState == TargetingState.SELECTED || m_owner.TargetingState == TargetingState.ACTING;
            var s = Size;
            if(bSelected)
            {
                // increase scale
                if (s.Y < m_selFlagGoalSize.Y)
                {
                    float d = s_selFlagScaleSpeed * (float)(aTime.ElapsedGameTime.TotalSeconds);
                    if (d > m_selFlagGoalSize.Y - s.Y) d = m_selFlagGoalSize.Y - s.Y;
                    s.X += s.X < 0 ? -d : d;
                    s.Y += d;
                }
            }
            else
            {
                // decrease scale
                if (s.Y > m_flagDefaultSize.Y)
                {
                    float d = s_selFlagScaleSpeed * (float)(aTime.ElapsedGameTime.TotalSeconds);
                    if (d > (s.Y - m_flagDefaultSize.Y)) d = s.Y - m_flagDefaultSize.Y;
                    s.X -= s.X < 0 ? -d : d;
                    s.Y -= d;
                }

            }
            // Assigning Size also resizes flag 2 and flag 3.
            Size = s;

            Unit playerUnit = ScreenPlayLevel.GetPlayerSelectedUnit();
            ITargetable targeted = null;

            int buffHealthMaxRaise = 0;

            bool bHandledState = false;

            if (!bHandledState)
            {
                // A selected owner that is moving, entering a building or avoiding another unit
                // shows the selected bars; bHandledState then skips the targeting preview and the
                // Idle fallback.
                if (m_owner != null && m_owner.IsSelected)
                {
                    if (m_owner.GetMode() == Unit.Modes.MOVING
                        || m_owner.GetMode() == Unit.Modes.MOVING_INTO_BLDG
                        || m_owner.GetMode() == Unit.Modes.AVOIDING_UNIT /* don't get flag stuck in remove state while dodging enemy unit */)
                    {
                        if (m_owner.IsExecutingOrder)
                        {
                            ChangeState(State.SelectedActive);
                        }
                        else ChangeState(State.Selected);
                        bHandledState = true;
                    }
                }
            }

            if (playerUnit != null)
            {
                targeted = playerUnit.GetRawTarget();
            }

            bool bGiveDamageHealthFlag = false;
            bool bGiveHealFlag = false;
            // While the player's unit is aiming an action, this previews its effect on this flag's
            // owner. Damage applies if the owner is the target (tDmg) or the attacker
            // (intendedTDmg, only when a target unit exists), otherwise splash damage; healing
            // applies to the target or to the instigator.
            if (bHandledState == false && playerUnit != null && playerUnit.GetTargetModeAction() != UnitAction.Types.NONE)
            {
                Unit t = targeted as Unit;
                int dmg, tDmg, intendedTDmg, splashDmg;
                dmg = 0;
                tDmg = 0;
                intendedTDmg = 0;
                splashDmg = 0;
                // An action that is neither damaging nor healing gives no preview, so the flag
                // falls through to Idle.
                UnitActionDamaging damAct = playerUnit.GetAction(playerUnit.GetTargetModeAction()) as UnitActionDamaging;
                if (damAct != null)
                {
                    bool bDamageTest = false;
                    if ((m_owner == t) || (m_owner == playerUnit))
                    {
                        bDamageTest = damAct.CalcTargetDamage(playerUnit, t, out tDmg, out intendedTDmg);
                        if (bDamageTest)
                        {
                            bGiveDamageHealthFlag = true;
                            if (m_owner == t) dmg = tDmg;
                            else if (m_owner == playerUnit && t != null) dmg = intendedTDmg;
                        }
                    }
                    // Splash is tried only when the direct test failed and the owner is not the
                    // attacker.
                    if (!bDamageTest && m_owner != playerUnit && damAct.CalcSplashDamage(playerUnit, t, m_owner, out splashDmg))
                    {
                        bGiveDamageHealthFlag = true;
                        dmg = splashDmg;
                    }
                }
                else
                {

                    UnitActionHealing healAct = playerUnit.GetAction(playerUnit.GetTargetModeAction()) as UnitActionHealing;
                    if (healAct != null)
                    {
                        if ((m_owner == t) && (healAct.CalcTargetHealing(playerUnit, t, out dmg, out buffHealthMaxRaise)))
                        {
                            m_maxHealthRaise = buffHealthMaxRaise;
                            bGiveHealFlag = true;
                        }
                        else if ((m_owner == playerUnit) && healAct.CalcInstigatorHealing(playerUnit, targeted, out dmg, out buffHealthMaxRaise))
                        {
                            m_maxHealthRaise = buffHealthMaxRaise;
                            bGiveHealFlag = true;
                        }
                    }
                }

                // Damage that would reach or exceed current health shows the Death state.
                // Otherwise the state is re-entered only when the amount changed, and an unchanged
                // amount keeps the current state; ChangeState resets m_dmg to -1, so m_dmg is
                // stored after it.
                if (bGiveDamageHealthFlag)
                {
                    if (dmg >= m_owner.Health)
                    {
                        ChangeState(State.Death);
                    }
                    else if (dmg != m_dmg)
                    {
                        ChangeState(State.TargetedDmg);
                        m_dmg = dmg;
                    }
                }
                else if (bGiveHealFlag)
                {
                    if (dmg != m_dmg)
                    {
                        ChangeState(State.TargetedHeal);
                        m_dmg = dmg;
                    }
                }
            }

            // Idle is set only when no rule above applied; a pending preview with an unchanged
            // amount keeps its state because one of the flags is set.
            if (!bHandledState && !bGiveDamageHealthFlag && !bGiveHealFlag)
            {
                // nothing to do, Idle
                ChangeState(State.Idle);
            }
            
            // Health is resynced only in the plain display states; during previews and Death the
            // bars stay as PrepareToRenderFlag and ChangeState set them. The max passed on
            // includes buffHealthMaxRaise.
            if (m_wasInState == State.Idle || m_wasInState == State.Moving
                || m_wasInState == State.Selected || m_wasInState == State.SelectedActive)
            {
                // Check for health updates
                if (m_oldCurHealth != m_owner.Health || 
                    m_oldMaxHealth != (m_owner.HealthMax + buffHealthMaxRaise)) SetHealth(m_owner.Health, m_owner.HealthMax + buffHealthMaxRaise);
            }

            // adjust stop motion
            if (m_flag2 != null && m_flag2.CurrentAnimIndex != SpriteObject.CurrentAnimIndex)
            {
                // Flag 2 and flag 3 are kept on the main flag's animation so all three play the
                // same one; they are advanced by hand after base.Update.
                m_flag2.PlayAnim(SpriteObject.CurrentAnimIndex, true);
            }
            if (m_flag3 != null && m_flag3.CurrentAnimIndex != SpriteObject.CurrentAnimIndex)
            {
                m_flag3.PlayAnim(SpriteObject.CurrentAnimIndex, true);
            }

            UpdateRoot(m_owner.Position, false);

            // Mirrors the size and all three offsets only on the frame the sign of the owner's
            // Size.X changes.
            bool bSizePosX = m_owner.Size.X > 0;
            if (m_bWasPosSizeX != bSizePosX)
            {
                m_bWasPosSizeX = bSizePosX;

                if (bSizePosX)
                {
                    Size = new Vector2(Math.Abs(Size.X), Size.Y);
                    m_posOffset1 = new Vector2(Math.Abs(m_posOffset1.X), m_posOffset1.Y);
                    m_posOffset2 = new Vector2(Math.Abs(m_posOffset2.X), m_posOffset2.Y);
                    m_posOffset3 = new Vector2(Math.Abs(m_posOffset3.X), m_posOffset3.Y);
                }
                else
                {
                    Size = new Vector2(-Math.Abs(Size.X), Size.Y);
                    m_posOffset1 = new Vector2(-Math.Abs(m_posOffset1.X), m_posOffset1.Y);
                    m_posOffset2 = new Vector2(-Math.Abs(m_posOffset2.X), m_posOffset2.Y);
                    m_posOffset3 = new Vector2(-Math.Abs(m_posOffset3.X), m_posOffset3.Y);
                }
            }

            base.Update(aTime);

            // The extra flags are advanced here with the frame's elapsed seconds.
            if (m_flag2 != null)
                m_flag2.AdvanceAnim((float)aTime.ElapsedGameTime.TotalSeconds);
            if (m_flag3 != null)
                m_flag3.AdvanceAnim((float)aTime.ElapsedGameTime.TotalSeconds);
        }

        /// <summary>
        /// A Shogun that is falling or dead makes Update hide the flag.
        /// </summary>
        private bool IsDyingShogun()
        {
            return (m_owner.GetArchetype() is UnitArchetype_Shogun && (m_owner.GetMode() == Unit.Modes.FALLING || m_owner.IsDead()));
        }

        /// <summary>
        /// Follows the owner's anchor part. The target is that part's position plus rootPos; a jump
        /// of more than 2 units (squared length over 4), or bInstant, snaps, while smaller moves
        /// close half the gap each call, so a 1 unit lag becomes 0.5, then 0.25. Rotation follows
        /// the same rule, and each flag's part 0 then gets the root rotation plus that flag's own
        /// offset.
        /// </summary>
        public void UpdateRoot(Vector2 rootPos, bool bInstant)
        {
            UpdatePositionOffsets();

            var target = m_owner.SpriteObject.Parts[m_parentIndex].Position + rootPos;
            // Assume this will be very small, so just snap
            if (bInstant || (target - m_rootPos).LengthSquared() > 4)
            {
                m_rootPos = target; // Otherwise it smooths from the spawn/awake position
                m_rootRot = m_owner.SpriteObject.Parts[m_parentIndex].RotationOffset;
            }
            else
            {
                m_rootPos = Vector2.Lerp(m_rootPos, target, 0.5f);
                m_rootRot = MathHelper.Lerp(m_rootRot, m_owner.SpriteObject.Parts[m_parentIndex].RotationOffset, 0.5f);
            }

            // position the flag towards the top right of the unit, relative to the unit's position
            SpriteObject.Parts[0].RotationOffset = (m_rootRot) + (m_rotOffset1);
            if (m_flag2 != null)
                m_flag2.Parts[0].RotationOffset = (m_rootRot) + (m_rotOffset2);
            if (m_flag3 != null)
                m_flag3.Parts[0].RotationOffset = (m_rootRot) + (m_rotOffset3);
            // m_size * m_posOffset1 is component-wise, so the offset scales with the flag and
            // follows the sign of Size.X.
            this.Position = m_rootPos + (m_size * m_posOffset1);

            // collision check against grid actor
            BoundingBox2D shrunk = m_owner.GetObscuringBB();
            // The obscuring box is a strip beside the owner's own obscuring box. When the owner
            // faces positive X it runs from 0.5 inside to 1.5 outside the right edge, and it is
            // mirrored onto the left edge otherwise. It spans 2 units above and below the owner
            // box's top. m_bb is widened by 3 on the side matching the owner's facing.
            if (m_owner.Size.X >= 0)
            {
                m_obscuringBB.Min.X = shrunk.Max.X - 0.5f;
                m_obscuringBB.Max.X = shrunk.Max.X + 1.5f;
                m_bb.Min.X = Position.X + m_bbMin.X;
                m_bb.Max.X = Position.X + m_bbMax.X + 3.0f;
            }
            else
            {
                m_obscuringBB.Min.X = shrunk.Min.X - 1.5f;
                m_obscuringBB.Max.X = shrunk.Min.X + 0.5f;
                m_bb.Min.X = Position.X - m_bbMax.X - 3.0f;
                m_bb.Max.X = Position.X - m_bbMin.X;
            }

            m_obscuringBB.Min.Y = shrunk.Max.Y - 2.0f;
            m_obscuringBB.Max.Y = shrunk.Max.Y + 2.0f;
            m_bb.Min.Y = Position.Y + m_bbMin.Y;
            m_bb.Max.Y = Position.Y + m_bbMax.Y;
        }

        private void PrepareToRenderFlag(int flagNum)
        {
            // Render calls this before drawing each flag to set that flag's pip parts for the
            // current state. The extra flags are created here if missing, so they always exist
            // after the first render. In Idle and Moving the parts are left as they were.
            if (m_flag2 == null) InitFlag(ref m_flag2, ref m_targetHPParts2, FLAG2_DARKEN);
            if (m_flag3 == null) InitFlag(ref m_flag3, ref m_targetHPParts3, FLAG3_DARKEN);

            if (m_wasInState == State.TargetedDmg)
            {
                // Hurting
                // draw our dmg flag based on the healthDmgFlag
                SetDamageBars(m_owner.Health - m_dmg, m_owner.Health, m_owner.HealthMax, flagNum);
            }
            else if (m_wasInState == State.TargetedHeal)
            {
                // The raised max is applied through SetHealth only for this render; Render
                // restores the real max after drawing.
                SetHealth(m_owner.Health, m_owner.HealthMax + m_maxHealthRaise);

                // Helping
                // draw our heal flag based on the healFlag
                SetHealingBars(m_owner.Health, m_owner.Health + m_dmg, m_owner.HealthMax + m_maxHealthRaise, flagNum);
            }
            else if (m_wasInState == State.SelectedActive || m_wasInState == State.Selected)
            {
                // Selected shows no pending loss: the remaining health equals current health.
                SetDamageBars(m_owner.Health, m_owner.Health, m_owner.HealthMax, flagNum);
                // selected/targeted unit
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // A culled flag draws nothing, including the hit animation.
            if (aCamera.ShouldCull(ref m_bb)) return;

            World.Instance.IsRenderBatchActive = true;
            // Set up graphics to draw the flag ourselves
            int rootIdx = 33;
            // The part at index 33 of each flag sprite places the cloth, and its scale times
            // s_flagBaseTexScale maps the cloth's pixel size to world units.
            Vector2 texScale = SpriteObject.Parts[rootIdx].Scale * s_flagBaseTexScale;
            
            SpriteAnim.SetupEffect(AngelXNA.Actors.Sprite.SpritePartPixelShader, aCamera, false, Matrix.Identity);
            World.Instance.RenderStateManager.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SpriteAnim.s_mipFilterSamplerState,
                    DepthStencilState.None, RasterizerState.CullNone, AngelXNA.Actors.Sprite.SpritePartPixelShader, Matrix.Identity);
            // Flags are drawn back to front: flag 3, flag 2, then flag 1. Each draws its cloth
            // rectangle from s_allFlags with its tint and the rotation of its part 0 passed
            // through ToRadians, then renders its sprite parts over it. Flags 2 and 3 are drawn
            // only when SetHealth gave them a capacity.
            PrepareToRenderFlag(3);
            if (m_max3 >= 0 && m_flag3 != null)
            {
                World.Instance.RenderStateManager.Draw(s_allFlags, m_rootPos + (m_size * m_posOffset3) + m_flag3.Parts[rootIdx].Position,
                    m_curFlag3Rect, new Color(m_flag3Color), MathHelper.ToRadians(m_flag3.Parts[0].Rotation), s_flagBaseOrigin, texScale, SpriteEffects.None, 0.0f);
                m_flag3.Render(aCamera, aDevice, m_rootPos + (m_size * m_posOffset3));
            }
            PrepareToRenderFlag(2);
            if (m_max2 >= 0 && m_flag2 != null)
            {
                World.Instance.RenderStateManager.Draw(s_allFlags, m_rootPos + (m_size * m_posOffset2) + m_flag2.Parts[rootIdx].Position,
                    m_curFlag2Rect, new Color(m_flag2Color), MathHelper.ToRadians(m_flag2.Parts[0].Rotation), s_flagBaseOrigin, texScale, SpriteEffects.None, 0.0f);
                m_flag2.Render(aCamera, aDevice, m_rootPos + (m_size * m_posOffset2));
            }
            PrepareToRenderFlag(1);
            World.Instance.RenderStateManager.Draw(s_allFlags, m_rootPos + (m_size * m_posOffset1) + SpriteObject.Parts[rootIdx].Position,
                m_curFlag1Rect, new Color(m_flag1Color), MathHelper.ToRadians(SpriteObject.Parts[0].Rotation), s_flagBaseOrigin, texScale, SpriteEffects.None, 0.0f);
            this.SpriteObject.Render(aCamera, aDevice, this.Position);
            World.Instance.IsRenderBatchActive = false;

            // Undoes the raised max applied by PrepareToRenderFlag, so the next Update's health
            // check sees the real values.
            if (m_wasInState == State.TargetedHeal)
            {
                // Reset our health data
                SetHealth(m_owner.Health, m_owner.HealthMax);
            }

            // Draw our flag UI animations
            if (m_hitAnimTime >= 0 && m_hitDamage > 0)
            {
                // Hit animation based on damage recieved
                float dt = 0.1f;
                // Plays one staggered copy of the shared hit animation per lost pip, 0.1 s apart.
                // The whole effect lasts s_hitAnimDuration plus 0.1 s per extra pip; for 3 pips
                // that is the duration plus 0.2 s.
                if (m_hitAnimTime <= (s_hitAnimDuration + dt * (m_hitDamage - 1)))
                {
                    // mmmkay, lets do the hit graphic
                    Vector2 offsetPos = m_rootPos + m_posOffset1;

                    var anim = s_flagDamage.GetCurrentAnim();
                    var data = anim.PartCache[0];

                    for (int i = 0; i < m_hitDamage; ++i)
                    {
                        // Copy i starts (m_hitDamage - i) * 0.1 s after the timer starts; with 3
                        // pips the delays are 0.3, 0.2 and 0.1 s, so the last copy starts first.
                        float time = m_hitAnimTime - (m_hitDamage - i) * dt;
                        if (time < 0) continue;

                        int idx = 0;
                        // m_oldCurHealth already holds the new health, so this counts up through
                        // the lost pips: with new health 7 and i 0 it is 8. It is reduced to a
                        // 0-based pip within its six-pip flag, then reversed, so 8 gives 1 and
                        // then 4.
                        int curHealth = m_oldCurHealth + i + 1;
                        if (curHealth > 12)
                        {
                            idx = curHealth - 12 - 1;
                        }
                        else if (curHealth > 6)
                        {
                            idx = curHealth - 6 - 1;
                        }
                        else
                        {
                            idx = curHealth - 1;
                        }
                        idx = 5 - idx;

                        // Check the parent flag for rotation and overide as necessary
                        bool bFlag1 = false;
                        bool bFlag2 = false;

                        // Chooses whose part 0 rotation and scale the hit copy borrows: bFlag2
                        // selects flag 3, bFlag1 selects flag 2, and otherwise the main flag is
                        // used.
                        if (curHealth <= 12)
                        {
                            if (curHealth > 6)
                            {
                                if (m_oldMaxHealth > 12)
                                {
                                    bFlag1 = true;
                                }
                            }
                            else if (curHealth > 12)
                            {
                                bFlag2 = true;
                            }
                            else if (m_oldMaxHealth > 6)
                            {
                                bFlag1 = true;
                            }
                        }

                        // Vertical drift grows with the copy's elapsed time, scaled by its delay
                        // factor.
                        float animTime = (m_hitDamage - i) * time;

                        // 5 - idx undoes the reversal, so pip 8 uses part 1; positions always come
                        // from flag 1's pip parts.
                        var part = m_targetHPParts1[5 - idx];

                        float r =0;

                        if (bFlag2)
                        {
                            r = m_flag3.Parts[0].RotationOffset;
                            // just override the data and position on the first one
                            anim.PartCache[0].RotationOffset = m_flag3.Parts[0].RotationOffset;
                            anim.PartCache[0].ScaleOffset = m_flag3.Parts[0].ScaleOffset;
                        }
                        else if (bFlag1)
                        {
                            r = m_flag2.Parts[0].RotationOffset;
                            // just override the data and position on the first one
                            anim.PartCache[0].RotationOffset = m_flag2.Parts[0].RotationOffset;
                            anim.PartCache[0].ScaleOffset = m_flag2.Parts[0].ScaleOffset;
                        }
                        else
                        {
                            r = SpriteObject.Parts[0].RotationOffset;
                            // just override the data and position on the first one
                            anim.PartCache[0].RotationOffset = SpriteObject.Parts[0].RotationOffset;
                            anim.PartCache[0].ScaleOffset = SpriteObject.Parts[0].ScaleOffset;
                        }

                        // Each part from the pip up to the root is marked dirty before
                        // part.Position is read below.
                        SpritePart c = part;
                        while (c != null)
                        {
                            c.DirtyTransforms();
                            c = c.Parent;
                        }
                        offsetPos.X = this.Position.X + part.Position.X;
                        offsetPos.Y = this.Position.Y + part.Position.Y + animTime;
                        // After the copy's time is set, its rotation and position are written into
                        // part cache 0; when the flag is mirrored, the rotation is negated and the
                        // cached offset is subtracted.
                        anim.SetTime(time);
                        if (Size.X > 0)
                        {
                            data.RotationOffset = r;
                            data.PositionOffset = offsetPos + data.PositionOffset;
                        }
                        else
                        {
                            data.RotationOffset = -r;
                            data.PositionOffset = offsetPos - data.PositionOffset;
                        }

                        anim.Render(aCamera, aDevice, Vector2.Zero, Vector2.One);
                    }
                }
                else
                {
                    // done.. reset
                    m_hitAnimTime = -1;
                    // The timer ran past the end, so both sentinels return to -1.
                    m_hitDamage = -1;
                }
            }
            else
            {
                // No positive hit is pending, so both sentinels are reset; this also clears the
                // negative m_hitDamage left when SetHealth saw health rise.
                m_hitAnimTime = -1;
                m_hitDamage = -1;
            }
        }

        /// <summary>
        /// Alpha is 1 when the owner can act or is in ACTION mode, else 0.5. A unit that can act
        /// and has been issued orders pulses by 0.1 + 0.2 cos(8t), so its alpha swings between 0.9
        /// and 1.3.
        /// </summary>
        protected void UpdateColor()
        {
            var color = m_owner.Color;
            bool bCanAct = m_owner.CanAct();
            float alpha = (bCanAct || m_owner.GetMode() == Unit.Modes.ACTION) ? 1.0f : 0.5f;

            if (m_wasInState != State.Death)
            {
                if (bCanAct && ScreenPlayLevel.HasBeenIssuedOrders(m_owner))
                {
                    alpha += 0.1f + 0.2f * (float)(Math.Cos(8 * World.Instance.GetElapsedSeconds()));
                }

                // RGB is alpha times team tint times owner color scaled from 0-255 to 0-1; the
                // alpha channel uses only team and owner alpha. Flag 2 and flag 3 take the same
                // color darkened, so a red of 1.0 becomes 0.85 and 0.7.
                Vector4 c = new Vector4(alpha * m_teamColor.X * color.R / 255.0f, alpha * m_teamColor.Y * color.G / 255.0f, alpha * m_teamColor.Z * color.B / 255.0f, m_teamColor.W * color.A / 255.0f);
                m_flag1Color = c;
                m_flag2Color.X = c.X * FLAG2_DARKEN;
                m_flag2Color.Y = c.Y * FLAG2_DARKEN;
                m_flag2Color.Z = c.Z * FLAG2_DARKEN;
                m_flag2Color.W = c.W;
                m_flag3Color.X = c.X * FLAG3_DARKEN;
                m_flag3Color.Y = c.Y * FLAG3_DARKEN;
                m_flag3Color.Z = c.Z * FLAG3_DARKEN;
                m_flag3Color.W = c.W;
            }
            else
            {
                // outline flag
                m_flag1Color.X = 0 * 3;
                // Death shows the front flag as opaque black; flag 2 and flag 3 keep their last
                // colors.
                m_flag1Color.Y = 0 * 3;
                m_flag1Color.Z = 0 * 3;
                m_flag1Color.W = 1;
            }
        }

        /// <summary>
        /// Reads the owner's player and archetype to set tint, anchor part, rotation offsets and
        /// bounding box, enters Idle, and finally snaps the flag onto the owner.
        /// </summary>
        public void StartGame()
        {
            // Yellow teams use a fixed tint instead of their entry in s_teamTints.
            if (m_owner.GetOwner().TeamColor == UnitArchetype.TeamColor.Yellow)
            {
                m_teamColor = new Color(200, 190, 50, 255).ToVector4();
            }
            else
            {
                m_teamColor = UnitArchetype.s_teamTints[(int)(m_owner.GetOwner().TeamColor)].ToVector4();
            }

            // Find proper part to anchor on
            m_parentIndex = 0;
            // The anchor part defaults to index 0 and is chosen per archetype. ShogunOfTheDead is
            // tested inside the Shogun branch and also enlarges its flag by 1.8.
            if (m_owner.GetArchetype() is UnitArchetype_Shogun)
            {
                if (m_owner.GetArchetype() is UnitArchetype_ShogunOfTheDead)
                {
                    m_flagDefaultSize *= 1.8f;
                    m_selFlagGoalSize *= 1.8f;
                    this.Size = m_flagDefaultSize;
                }

                m_parentIndex = 8;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_FoxMonk)
            {
                m_parentIndex = 5;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_TanukiMonk)
            {
                m_parentIndex = 5;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Cavalry)
            {
                m_parentIndex = 7;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Archer)
            {
                m_parentIndex = 6;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Infantry || m_owner.GetArchetype() is UnitArchetype_Oni)
            {
                m_parentIndex = 4;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Rifleman)
            {
                m_parentIndex = 4;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_SalamanderMonk)
            {
                m_parentIndex = 5;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_CrowMonk)
            {
                m_parentIndex = 4;
            }

            // These offsets fan the three flags apart, 12 units apart by default (-14, -2 and 10);
            // Archer, SalamanderMonk, Cavalry, Shogun and Oni shift the fan.
            if (m_owner.GetArchetype() is UnitArchetype_Archer)
            {
                m_rotOffset1 = -18.0f;
                m_rotOffset2 = -6.0f;
                m_rotOffset3 = 8.0f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_SalamanderMonk)
            {
                m_rotOffset1 = -14.5f;
                m_rotOffset2 = -2.5f;
                m_rotOffset3 = 9.5f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Cavalry)
            {
                m_rotOffset1 = -17.0f;
                m_rotOffset2 = -5.0f;
                m_rotOffset3 = 7.0f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Shogun)
            {
                m_rotOffset1 = -28.0f;
                m_rotOffset2 = -17.0f;
                m_rotOffset3 = -6.0f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Oni)
            {
                m_rotOffset1 = -28.0f;
                m_rotOffset2 = -17.0f;
                m_rotOffset3 = -6.0f;
            }
            else
            {
                m_rotOffset1 = -14.0f;
                m_rotOffset2 = -2.0f;
                m_rotOffset3 = 10.0f;
            }
            
            UpdatePositionOffsets();
            // A dead owner leaves the flag hidden and disabled.
            if (m_owner == null || m_owner.IsDead())
            {
                Visible = false;
                Enabled = false;
            }

            ChangeState(State.Idle);
            // The cached box is made symmetric in X from the larger of the absolute Min.X and
            // Max.X, so it still covers the flag after mirroring; Y gets 0.5 below and 2 above.
            m_bUsesCachedBoundingBox = true;
            AngelXNA.Actors.Sprite s1 = this.SpriteObject;

            if (s1 != null)
            {
                var tbbb = s1.GetBB();
                if (tbbb != null)
                {
                    // we need to move the bounding box based on the size, as the flag is rotatable around it's origin
                    float f = Math.Max(Math.Abs(tbbb.Value.Min.X), Math.Abs(tbbb.Value.Max.X));
                    m_bbMin = new Vector2(-f, tbbb.Value.Min.Y - 0.5f);
                    m_bbMax = new Vector2(f, tbbb.Value.Max.Y + 2.0f);
                }
            }

            // bInstant snaps the root, so the flag does not slide in from its previous position.
            UpdateRoot(m_owner.Position, true);
        }

        /// <summary>
        /// Rebuilds all three offsets on every call: dy is the height above the anchor, dx spreads
        /// or narrows flag 1 and flag 3 around flag 2, and dx2 shifts all three. The default gives
        /// X values 0.3, 0 and -0.3 at height 0.8; a Shogun gives 1.1, 0.9 and 0.7 at height 2.8.
        /// </summary>
        private void UpdatePositionOffsets()
        {
            float dy = 0.8f;
            float dx = 0.0f;
            float dx2 = 0.0f;
            if (m_owner.GetArchetype() is UnitArchetype_Infantry)
            {
                dy = 1.15f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Cavalry)
            {
                dy = 1.2f;
                dx2 = -0.1f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_CrowMonk)
            {
                dy = FLAG3_DARKEN;
                dx2 = 0.2f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Shogun)
            {
                dy = 2.8f;
                dx2 = 0.9f;
                dx = -0.1f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_SalamanderMonk)
            {
                dy = 0.5f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Archer)
            {
                dy = FLAG3_DARKEN;
                dx = -0.2f;
            }
            else if (m_owner.GetArchetype() is UnitArchetype_Oni)
            {
                dy = 2.8f;
                dx2 = FLAG3_DARKEN;
                dx = -0.1f;
            }

            m_posOffset1 = new Vector2(0.3f + dx + dx2, dy);
            m_posOffset2 = new Vector2(dx2, dy);
            m_posOffset3 = new Vector2(-0.3f - dx + dx2, dy);
        }

        /// <summary>
        /// Clears the sprite's link back to this actor.
        /// </summary>
        public void EndGame()
        {
            if (this.SpriteObject != null)
            {
                this.SpriteObject.Actor = null;
            }
        }

        /// <summary>
        /// Splits health h and max m over the three flags at six pips each, picks each flag's cloth
        /// rectangle, and may start the hit animation. A max above 12 puts the excess on flag 1 and
        /// 6 on each of flags 2 and 3, and current health fills the rearmost used flag first. For h
        /// 9 and m 14 the max split is 2, 6, 6 and the health split is 0, 3, 6.
        /// </summary>
        private void SetHealth(int h, int m)
        {
            // Damage counts when health drops, or on the first call (old value -1) when no health
            // is left.
            bool bDamageTakenFlag = h < m_oldCurHealth || (m_oldCurHealth < 0 && h <= 0);
            m_oldMaxHealth = m;
            if (m_oldMaxHealth > 12)
            {
                m_max1 = m_oldMaxHealth - 12;
                m_max2 = 6;
                m_max3 = 6;
            }
            else if (m_oldMaxHealth > 6)
            {
                m_max1 = m_oldMaxHealth - 6;
                m_max2 = 6;
                m_max3 = -1;
            }
            else
            {
                m_max1 = m_oldMaxHealth;
                m_max2 = -1;
                m_max3 = -1;
            }

            // Pips lost since the last call; negative when health rose or on the first call, which
            // keeps Render from animating.
            m_hitDamage = m_oldCurHealth - h;
            m_oldCurHealth = h;
            if (m_oldCurHealth > 12)
            {
                m_health1 = m_oldCurHealth - 12;
                m_health2 = 6;
                m_health3 = 6;
            }
            else if (m_oldCurHealth > 6)
            {
                if (m_oldMaxHealth > 12)
                {
                    m_health1 = 0;
                    m_health2 = m_oldCurHealth - 6;
                    m_health3 = 6;
                }
                else
                {
                    m_health1 = m_oldCurHealth - 6;
                    m_health2 = 6;
                    m_health3 = 0;
                }
            }
            else
            {
                if (m_oldMaxHealth > 12)
                {
                    m_health1 = 0;
                    m_health2 = 0;
                    m_health3 = m_oldCurHealth;
                }
                else if (m_oldMaxHealth > 6)
                {
                    m_health1 = 0;
                    m_health2 = m_oldCurHealth;
                    m_health3 = 0;
                }
                else
                {
                    m_health1 = m_oldCurHealth;
                    m_health2 = 0;
                    m_health3 = 0;
                }
            }

            m_curFlag1Rect = s_flagRects[GetRectIdx(m_health1, m_max1)];
            m_curFlag2Rect = s_flagRects[GetRectIdx(m_health2, m_max2)];
            m_curFlag3Rect = s_flagRects[GetRectIdx(m_health3, m_max3)];

            // Extra flags are created the first time a capacity needs them.
            if (m_max2 >= 0 && m_flag2 == null) InitFlag(ref m_flag2, ref m_targetHPParts2, FLAG2_DARKEN);
            if (m_max3 >= 0 && m_flag3 == null) InitFlag(ref m_flag3, ref m_targetHPParts3, FLAG2_DARKEN);
            
            // We should not hit for each die stack
            if (bDamageTakenFlag && m_wasInState != State.TargetedHeal && m_wasInState != State.Death)
            {
                // The hit animation starts only outside heal previews and Death, so the values set
                // on entering Death or during a heal preview start no hit. Reaching zero health
                // hides and disables the flag instead.
                if (h > 0)
                {
                    m_hitAnimTime = 0;
                }
                else
                {
                    Visible = false;
                    Enabled = false;

                    m_hitAnimTime = -1;
                    m_hitDamage = -1;
                }
            }
        }

        /// <summary>
        /// Builds an extra flag from the cached flag animation, sharing the main sprite sheet and
        /// this actor. It collects its first six flag_health pips into targetParts, matches the
        /// current size and facing, and starts the current animation.
        /// </summary>
        private void InitFlag(ref AngelXNA.Actors.Sprite s, ref AngelXNA.Actors.SpritePart[] targetParts, float darken)
        {            
            s = AngelXNA.Actors.Sprite.GetCachedSprite(s_flagAnim, true);
            s.SpriteSheetTexture = this.SpriteObject.SpriteSheetTexture;
            s.Actor = this;
            s.BlendEnable = false;
            // We find all the targetable parts and sort them out        
            int h = 0;       
            for(int p = 0; p < s.Parts.Count; ++p)
            {
                if (String.Compare(s.Parts[p].Data.FileName, @"Units\Flags\SCROLL LESS FLAG\flag_health", StringComparison.OrdinalIgnoreCase) == 0 && targetParts.Length > h) targetParts[h++] = s.Parts[p];
            }

            if (m_bWasPosSizeX)
            {
                s.Size = new Vector2(Math.Abs(this.Size.X), this.Size.Y);
            }
            else
            {
                s.Size = new Vector2(-Math.Abs(this.Size.X), this.Size.Y);
            }
            s.PlayAnim(m_animIndex, true);
        }

        /// <summary>
        /// Shows the first max pips and hides the rest; pips below h use the health rectangle and
        /// the others the damage rectangle. For h 2 and max 5, pips 0 and 1 show health, 2 to 4
        /// show damage, and 5 is hidden. Missing parts are skipped.
        /// </summary>
        private void SetFlagDamage(ref AngelXNA.Actors.SpritePart[] hpParts, int h, int max)
        {
            for (int i = 0; i < 6; ++i)
            {
                if (hpParts[i] == null) continue;

                hpParts[i].Visible = i < max;
                if (i < h)
                {
                    hpParts[i].Data.SpriteSheetRectangle = s_healthBarSSRect;
                }
                else
                {
                    hpParts[i].Data.SpriteSheetRectangle = s_dmgBarSSRect;
                }
            }
        }

        /// <summary>
        /// Same layout, using the healing rectangle for pips between h and max; h 4 with max 6
        /// gives four health pips and two healing pips.
        /// </summary>
        private void SetFlagHealing(ref AngelXNA.Actors.SpritePart[] hpParts, int h, int max)
        {
            for (int i = 0; i < 6; ++i)
            {
                if (hpParts[i] == null) continue;

                hpParts[i].Visible = i < max;
                if (i < h)
                {
                    hpParts[i].Data.SpriteSheetRectangle = s_healthBarSSRect;
                }
                else
                {
                    hpParts[i].Data.SpriteSheetRectangle = s_healingBarSSRect;
                }
            }
        }

        /// <summary>
        /// Splits the health left after damage the way SetHealth splits current health, then shows
        /// it on flag flagNum. The flag's current pips (m_health) stay visible, and those above the
        /// remaining count turn to damage. An owner at 5 of 6 taking 2 keeps 3, so flag 1 shows 3
        /// health pips and 2 damage pips, with the sixth hidden.
        /// </summary>
        private void SetDamageBars(int remainingHealth, int curHealth, int maxHealth, int flagNum)
        {
            int health1 = 0;
            int health2 = 0;
            int health3 = 0;

            int m1 = m_health1;
            int m2 = m_health2;
            int m3 = m_health3;

            if (remainingHealth > 12)
            {
                health1 = remainingHealth - 12;
                health2 = 6;
                health3 = 6;
            }
            else if (remainingHealth > 6)
            {
                if (maxHealth > 12)
                {
                    health1 = 0;
                    health2 = remainingHealth - 6;
                    health3 = 6;
                }
                else
                {
                    health1 = remainingHealth - 6;
                    health2 = 6;
                    health3 = 0;
                }
            }
            else
            {
                if (maxHealth > 12)
                {
                    health1 = 0;
                    health2 = 0;
                    health3 = remainingHealth;
                }
                else if (maxHealth > 6)
                {
                    health1 = 0;
                    health2 = remainingHealth;
                    health3 = 0;
                }
                else
                {
                    health1 = remainingHealth;
                    health2 = 0;
                    health3 = 0;
                }
            }

            if (m_health3 > 0)
            {
                m3 = m_health3;
            }

            if (flagNum == 1 && m1 >= 0)
            {
                SetFlagDamage(ref m_targetHPParts1, health1, m_health1);
            }
            else if (flagNum == 2 && m2 >= 0)
            {
                SetFlagDamage(ref m_targetHPParts2, health2, m_health2);
            }
            else if (flagNum == 3 && m3 >= 0)
            {
                SetFlagDamage(ref m_targetHPParts3, health3, m_health3);
            }
        }

        /// <summary>
        /// Splits the healed total curHealth, then passes the current split as h and the healed
        /// split as max, so pips between current and healed health show as healing. At 4 of 6
        /// healed by 2, flag 1 gets h 4 and max 6.
        /// </summary>
        private void SetHealingBars(int remainingHealth, int curHealth, int maxHealth, int flagNum)
        {
            int health1 = 0;
            int health2 = 0;
            int health3 = 0;

            if (curHealth > 12)
            {
                health1 = curHealth - 12;
                health2 = 6;
                health3 = 6;
            }
            else if (curHealth > 6)
            {
                if (maxHealth > 12)
                {
                    health1 = 0;
                    health2 = curHealth - 6;
                    health3 = 6;
                }
                else
                {
                    health1 = curHealth - 6;
                    health2 = 6;
                    health3 = 0;
                }
            }
            else
            {
                if (maxHealth > 12)
                {
                    health1 = 0;
                    health2 = 0;
                    health3 = curHealth;
                }
                else if (maxHealth > 6)
                {
                    health1 = 0;
                    health2 = curHealth;
                    health3 = 0;
                }
                else
                {
                    health1 = curHealth;
                    health2 = 0;
                    health3 = 0;
                }
            }

            if (flagNum == 3 && health3 >= 0)
            {
                SetFlagHealing(ref m_targetHPParts3, m_health3, health3);
            }
            else if (flagNum == 2 && health2 >= 0)
            {
                SetFlagHealing(ref m_targetHPParts2, m_health2, health2);
            }
            else if (flagNum == 1 && health1 >= 0)
            {
                SetFlagHealing(ref m_targetHPParts1, m_health1, health1);
            }
        }

        public BoundingBox2D GetObscuringBB()
        {
            return m_obscuringBB;
        }

        /// <summary>
        /// Ignores repeats. Otherwise it records the state, resets m_dmg to -1 and picks the
        /// animation: the death animation for Death, the moving bar overlay for the targeted and
        /// active states, the still overlay for Selected, and the targeted animation for Idle and
        /// Moving.
        /// </summary>
        private void ChangeState(State newState)
        {
            if (m_wasInState == newState) return;

            State oldState = m_wasInState;

            m_dmg = -1;
            m_wasInState = newState;

            m_animIndex = -1;
            switch (m_wasInState)
            {
                case State.Death:
                    m_animIndex = s_deathIndex;
                    break;
                case State.TargetedDmg:
                case State.TargetedHeal:
                case State.SelectedActive:
                    m_animIndex = s_healthBarsOverlay;
                    break;
                case State.Selected:
                    m_animIndex = s_healthBarsStillOverlay;
                    break;
                case State.Moving:
                    m_animIndex = s_targetIndex;
                    break;
                case State.Idle:
                    m_animIndex = s_targetIndex;
                    break;
            }

            // The health side effects below run only when the animation index actually changes, so
            // switching between states that share an animation skips them.
            if (SpriteObject.CurrentAnimIndex != m_animIndex)
            {
                SpriteObject.PlayAnim(m_animIndex, true); // Fixed the jerky animation issue
                if (m_wasInState == State.Death)
                {
                    // Entering Death shows a single flag of max 6 with m_health1 clamped to 3..6;
                    // m_wasInState is already Death, so SetHealth starts no hit animation.
                    SetHealth(MathHelper.Clamp(m_health1, 3, 6), 6);
                }
                else if (oldState == State.Death)
                {
                    // Leaving Death first clears the old health to -1, so the real values are
                    // reapplied in full and, with positive health, the negative m_hitDamage that
                    // follows replays no hit animation.
                    m_oldCurHealth = -1;
                    SetHealth(m_owner.Health, m_owner.HealthMax);
                }
            }
        }
    }
}
