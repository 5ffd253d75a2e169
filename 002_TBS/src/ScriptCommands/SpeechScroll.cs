/*
 * Shows one line of dialogue as a cutscene script command. Enter finds the speaking actor, lays
 * out a scroll, a text label and a continue-button icon, plays a dialogue cue and adds a portrait
 * widget chosen by the actor's kind. Update and the input handlers then wait for the player to
 * dismiss the line, and Exit undoes everything Enter did. The scroll widgets, unit portraits, prop
 * cache and sound-alternation state are static, so every instance draws into the same widgets and
 * continues the same voice pattern. LoadAnims fills the unit portraits and UnloadPropSprites
 * empties the prop cache.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Input;
using AngelXNA.UI;
using AngelXNA.Util;

namespace TBS.ScriptCommands
{
    public class SpeechScroll : Command, ITouchListener, IMouseListener
    {
        /// <summary>
        /// Name of the speaker. It is set by the constructor, or in Enter from the found actor when
        /// a finder is given.
        /// </summary>
        private string m_actorName;
        private string m_text;
        private string m_customTalkAnim;
        private string m_customSoundCue;
        private Actor m_actor;
        /// <summary>
        /// Optional finder called in Enter. When it returns an actor, that actor's Name replaces
        /// m_actorName before the by-name lookup.
        /// </summary>
        private Util.FindActor m_findFunc;
        /// <summary>
        /// Portrait shown for this line. It is one of the shared static widgets or a cached prop
        /// widget, so Exit removes it from the world but keeps it for later use.
        /// </summary>
        private UISpriteWidget m_unit;
        /// <summary>
        /// The speaker's animation time scale, saved in Enter because Enter forces 1.0 while the
        /// line is shown; Exit writes it back.
        /// </summary>
        private float m_oldAnimSpeed;
        /// <summary>
        /// Set by any continue input; IsComplete reports true once it is set.
        /// </summary>
        private bool m_bDone;
        private static bool s_bActive = false;
        /// <summary>
        /// True while Enter is waiting for a blocking tutorial tip to close; Update runs Enter
        /// again when the tip goes away.
        /// </summary>
        private bool m_bNeedsInitialization = false;

        // static for all speech scrolls
        private static bool s_bFaceRight = false;
        private static UIWidget s_scroll;
        private static UILabel s_textLabel;
        private static UIWidget s_btnLabel;
        /// <summary>
        /// Speaker of the previous scroll, compared in Enter to decide whether to flip sides.
        /// </summary>
        private static string s_lastActorName = null;
        /// <summary>
        /// Shared buffer for building cue names. PlaySound clears it at the start of each call, so
        /// it holds only the current name.
        /// </summary>
        private static StringBuilder s_dlgStrBldr = new StringBuilder();
        /// <summary>
        /// Preloaded unit portraits filled by LoadAnims. Until that runs they are null, and
        /// GetUnitActor returns null for those archetypes, so no portrait is shown.
        /// </summary>
        private static UISpriteWidget s_archer;
        private static UISpriteWidget s_infantry;
        private static UISpriteWidget s_cavalry;
        private static UISpriteWidget s_general;
        private static UISpriteWidget s_fox;
        private static UISpriteWidget s_crow;
        private static UISpriteWidget s_salamander;
        private static UISpriteWidget s_yuki;

        /// <summary>
        /// Portrait cache for other sprite actors, keyed by ASE or sprite file name, so each file
        /// is loaded once until UnloadPropSprites runs.
        /// </summary>
        private static Dictionary<string, UISpriteWidget> s_props = new Dictionary<string, UISpriteWidget>();

        /// <summary>
        /// Alternation state used only for category values outside the array's range.
        /// </summary>
        private static int s_lastSnd = 0; // 0 = wrd, 1 = shrt
        /// <summary>
        /// Indexed by the category numbers 0 to 16 that PlaySound assigns. Every entry starts at 0,
        /// so the first cue in each category ends in Shrt.
        /// </summary>
        private static int[] s_lastSnds = new int[17]; // list of s_lastSnd for each speaker category

        /// <summary>
        /// Static, so it reports whether any scroll is showing. Enter sets it and Exit clears it.
        /// </summary>
        public static bool IsActive
        {
            get
            {
                return s_bActive;
            }
        }

        /// <summary>
        /// Creates the shared scroll, text label and button icon the first time any instance is
        /// built. Later instances reuse them, so the settings made here apply to every scroll.
        /// </summary>
        public SpeechScroll()
        {
            if (s_scroll == null)
            {
                s_scroll = new UIWidget();
                s_scroll.ContentSlot = 0;
                s_scroll.SetSprite("UI\\speech_scroll");
                s_scroll.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            }

            if (s_textLabel == null)
            {
                s_textLabel = new UILabel();
                s_textLabel.HorizontalAlignment = TextActor.Alignment.Left;
                s_textLabel.VerticalAlignment = UILabel.VerticalAlignmentType.Top;
                s_textLabel.FontName = "SpeechScroll";
                s_textLabel.Color = Color.Black;
                s_textLabel.LineSpacing = -6;
                s_textLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByX;
            }

            if (s_btnLabel == null)
            {
                s_btnLabel = new UIWidget();
                s_btnLabel.ContentSlot = 0;
                s_btnLabel.SetSprite(Screen.GetButtonImageName(InputManager.GamePadButton.A));
                s_btnLabel.BaseResolutionAdjustPosition = UIWidget.BaseResolutionAdjust.ByX;
                s_btnLabel.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                s_btnLabel.ScreenSize = new Vector2(40, 40);
            }
        }

        public SpeechScroll(string actor, string text)
            : this()
        {
            m_actorName = actor;
            m_text = text;
            m_customTalkAnim = null;
        }

        /// <summary>
        /// Lets the speaker be found when the line starts rather than named up front.
        /// </summary>
        public SpeechScroll(Util.FindActor findFunc, string text)
            : this()
        {
            m_findFunc = findFunc;
            m_text = text;
            m_customTalkAnim = null;
        }

        /// <summary>
        /// Chains through the three-argument and two-argument constructors, so name, text and
        /// animation are set before the sound cue.
        /// </summary>
        public SpeechScroll(string actor, string text, string customAnim, string customSoundCue) :
            this(actor, text, customAnim)
        {
            m_customSoundCue = customSoundCue;
        }

        public SpeechScroll(string actor, string text, string customAnim)
            : this(actor, text)
        {
            m_customTalkAnim = customAnim;
        }

        public override void Enter()
        {
            // The active flag and listeners are set before the tutorial check, so they are already
            // in place during a deferred start.
            s_bActive = true;
            InputManager.Instance.RegisterTouchListener(this);
            InputManager.Instance.RegisterMouseListener(this);

            if (m_findFunc != null)
            {
                m_actor = m_findFunc();
                if (m_actor != null)
                {
                    m_actorName = m_actor.Name;
                }
            }

            // Example: lines from A, A and B give left, left, right, if the side was right before
            // A.
            if (m_actorName != s_lastActorName)
            {
                s_lastActorName = m_actorName;
                s_bFaceRight = !s_bFaceRight;
            }
            // The actor is always fetched again by name; with a finder this goes through the found
            // actor's Name. A null result makes IsComplete true at once, so the line is passed
            // over.
            m_actor = Actor.GetNamed(m_actorName);
            m_bDone = false;

			// A tutorial tip other than a command wrapper holds the scroll back: layout, sound and
			// input delegates wait, and Update calls Enter again later. On that second call
			// s_lastActorName already equals this name, so the side does not flip twice.
			if (TutorialTipManager.Instance.IsTipActive () && !(TutorialTipManager.Instance.GetActiveTip () is TT_CommandWrapper)) {
				m_bNeedsInitialization = true;
				return;
			}

            // Subtracted from every vertical position: the scroll sits at y 510, the text at 536,
            // and the button and portrait at 635.
            float yOffset = 10.0f;

            s_scroll.ScreenPosition = new Vector2(100, 520 - yOffset);
            s_scroll.ScreenSize = new Vector2(1080, 200);

            TextUtil.SetupTextLabel(s_textLabel, m_text, 30);

            string strDummy;
            if (m_actor != null)
            {
                // A custom cue is played with the actor as its owner. Otherwise PlaySound picks a
                // cue from the actor's kind and uses this command as the owner.
                if (!string.IsNullOrEmpty(m_customSoundCue))
                {
                    World.Instance.SoundManager.PlayDialogue(m_customSoundCue, m_actor);
                }
                else
                {
                    PlaySound(m_text.Length, m_actor, out strDummy);
                }
            }

            // The text starts at x 400, leaving the left part of the scroll for the portrait.
            s_textLabel.ScreenPosition = new Vector2(400, 546 - yOffset);
            s_btnLabel.ScreenPosition = new Vector2(1060, 645 - yOffset);

            World.Instance.Add(s_scroll, "UI");
            World.Instance.Add(s_textLabel, "UI");
            World.Instance.Add(s_btnLabel, "UI");

            // Talk animations run at normal speed whatever scale the actor had; the old scale is
            // saved for Exit.
            if (m_actor is SpriteActor)
            {
                m_oldAnimSpeed = ((SpriteActor)m_actor).AnimTimeScale;
                ((SpriteActor)m_actor).AnimTimeScale = 1.0f;
            }

            m_unit = null;
            Unit unit = m_actor as Unit;
            if (unit != null)
            {
                m_unit = GetUnitActor(unit);
                if (m_unit != null)
                {
                    World.Instance.Add(m_unit, "UI");
                    // The neutral animation is played first and then replaced by the talk
                    // animation that GetScrollAnim chooses.
                    m_unit.PlayAnim("neutral_non_playable", true);
                    m_unit.PlayAnim(GetScrollAnim(m_actor), true);
                    // x is 270 facing left and 300 facing right. The width is 15 or -15 (150 times
                    // 0.1), with the negative value used for right-facing speakers.
                    m_unit.ScreenPosition = new Vector2(270 + (s_bFaceRight ? 30 : 0), 645 - yOffset);
                    m_unit.ScreenSize = new Vector2(s_bFaceRight ? -150 : 150, 150) * 0.1f;

                    unit.StartTalk();
                }
            }
            else if (m_actor is UnitDecorative)
            {
                UnitDecorative unitDeco = m_actor as UnitDecorative;
                m_unit = GetUnitDecoActor(unitDeco);
                if (m_unit != null)
                {
                    World.Instance.Add(m_unit, "UI");
                    m_unit.PlayAnim("neutral_non_playable", true);
                    m_unit.PlayAnim(GetScrollAnim(m_actor), true);
                    // Same layout as for units, but 5 further right: x is 275 or 305.
                    m_unit.ScreenPosition = new Vector2(275 + (s_bFaceRight ? 30 : 0), 645 - yOffset);
                    m_unit.ScreenSize = new Vector2(s_bFaceRight ? -150 : 150, 150) * 0.1f;

                    unitDeco.StartTalk();
                }
            }
            else
            {
                // since units are derived from SpriteActor we have to do Units and Building Deco's first
                SpriteActor spriteActor = m_actor as SpriteActor;
                if (spriteActor != null)
                {
                    m_unit = GetSpriteActor(spriteActor);
                    if (m_unit != null)
                    {
                        World.Instance.Add(m_unit, "UI");
                        // Prop portraits play their first animation before the talk animation,
                        // since they have no named neutral animation here.
                        m_unit.PlayAnim(0, true);
                        m_unit.PlayAnim(GetScrollAnim(m_actor), true);
                        m_unit.ScreenPosition = new Vector2(275 + (s_bFaceRight ? 30 : 0), 645 - yOffset);
                        Vector2 size = new Vector2(s_bFaceRight ? -15 : 15, 15);
                        // quick fix for showing buildings, adjust the size for that
                        if ((m_unit.SpriteObject == null))
                        {
                            // A prop with no SpriteObject is drawn as a plain image, 90 by 90 and
                            // never mirrored. It is moved up and left by half its width and three
                            // quarters of its height, for example from (275, 635) to (230, 567.5).
                            size = new Vector2(90, 90);
                            m_unit.ScreenPosition -= new Vector2(size.X * 0.5f, size.Y * .75f);
                        }
                        m_unit.ScreenSize = size;

                        if (m_actor is BuildingDecorative)
                        {
                            ((BuildingDecorative)m_actor).StartTalk();
                        }

						// The custom animation plays on the world actor, not on the portrait
						// widget, and only in this prop branch.
						if (!string.IsNullOrEmpty (m_customTalkAnim)) {
							spriteActor.PlayAnim(m_customTalkAnim, true);
                        }
                    }
                }
            }

            // Gamepad A or B, Space or Enter all dismiss the line. Exit removes these delegates
            // with the same arguments.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnContinueButtonDown, this, true);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnContinueButtonDown, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnContinueKeyDown, this, true);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnContinueKeyDown, this, true);
        }

        /// <summary>
        /// Chooses the talk animation. It returns an empty name for no actor and a skull animation
        /// for dead units. For the winter goddess it picks a level-specific name, and for
        /// everything else the default. winter_3 is tested before winter because any map name
        /// containing winter_3 also contains winter. A winter goddess on a map with neither falls
        /// through to CUTSCENE_talk.
        /// </summary>
        private string GetScrollAnim(Actor a)
        {
            if (a == null)
            {
                return "";
            }

            Unit u = a as Unit;
            if ((u != null) && u.IsDead())
            {
                return "CUTSCENE_skull_talk";
            }

            if (((u != null) && (u.GetArchetype() is UnitArchetype_WinterGoddess))
                || (a is WinterGoddess))
            {
                if (ScreenPlayLevel.MapFileName.IndexOf("winter_3", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "CUTSCENE_talk lvl3";
                }
                else if (ScreenPlayLevel.MapFileName.IndexOf("winter", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return "CUTSCENE_talk lvl2";
                }
            }

            return "CUTSCENE_talk";
        }

		/// <summary>
		/// Passes this command as the sound owner, so the Stop call in Exit ends the cue.
		/// </summary>
		private bool PlaySound(int textLen, Actor a, out string cueName)
        {
			return PlaySound (textLen, a, this, out cueName);
		}
		
		/// <summary>
		/// Builds and plays a dialogue cue. The name is a prefix chosen from the actor's archetype,
		/// decorative unit type or god class, followed by a Shrt or Wrd suffix from
		/// AddSoundLengthDesignator. It returns the sound manager's result, or false with a null
		/// cueName when no prefix applies. Music and ambient fade to 80 percent of the music option
		/// at the start of every call, whether or not a cue is found.
		/// </summary>
		public static bool PlaySound(int textLen, Actor a, object sndOwner, out string cueName)
        {
            Unit unit = a as Unit;
            UnitDecorative deco = a as UnitDecorative;

            World.Instance.SoundManager.FadeVolume("Music", World.Instance.SoundManager.GetVolume("Music"), TBSOptionsLocalDevice.Instance.MusicVolume * 0.8f, 0.5f);
            World.Instance.SoundManager.FadeVolume("Ambient", World.Instance.SoundManager.GetVolume("Ambient"), TBSOptionsLocalDevice.Instance.MusicVolume * 0.8f, 0.5f);
            s_dlgStrBldr.Length = 0;

            // The category indexes s_lastSnds, so each speaker kind alternates its own suffix.
            // Skull reuses 6 and the sprite fallback reuses 9, so they share their alternation
            // with cavalry and fox.
            int category = -1;
            if ((unit != null && (unit.GetArchetype() is UnitArchetype_CrowMonk)) || (deco != null && deco.UnitType == SpawnPoint.ArchetypeType.CROWMONK))
            {
                // Crow monks play one fixed in-game sound with no suffix, and return before the
                // alternation state is touched.
                cueName = "Activate_CrowMonk";
                return World.Instance.SoundManager.PlayInGameSound(cueName, sndOwner);
            }
            else if ((unit != null && (unit.GetArchetype() is UnitArchetype_Shogun)) || (deco != null && deco.UnitType == SpawnPoint.ArchetypeType.GENERAL))
            {
                // A decorative general has no unit, so it fails every inner test that needs one
                // and ends in category 5 with Dia_SumGen_.
                if (unit != null && (unit.GetArchetype() is UnitArchetype_ShogunYoko))
                {
                    category = 16;
                    // The Yoko prefix depends on a static flag set by the Island4 script.
                    if (Script_Island4.s_bPostReveal)
                    {
                        s_dlgStrBldr.Append("Dia_YokoLady_");
                    }
                    else
                    {
                        s_dlgStrBldr.Append("Dia_YokoMan_");
                    }
                }
                else if ((unit != null) && (unit.ArchetypeName.StartsWith("P1")
                                            || (unit.GetArchetype() is UnitArchetype_ShogunOfTheDeadIsland)))
                {
                    category = 0;
                    s_dlgStrBldr.Append("Dia_Gen_");
                }
                else if ((unit != null) && (unit.GetArchetype() is UnitArchetype_ShogunOfTheDead))
                {
                    category = 1;
                    s_dlgStrBldr.Append("Dia_SOTD_");
                }
                else if ((unit != null) && unit.GetOwner().TeamColor == UnitArchetype.TeamColor.Blue)
                {
                    category = 2;
                    s_dlgStrBldr.Append("Dia_EnGen_");
                }
                else if ((unit != null) && unit.GetOwner().TeamColor == UnitArchetype.TeamColor.Yellow)
                {
                    category = 3;
                    s_dlgStrBldr.Append("Dia_FalGen_");
                }
                else if ((unit != null) && unit.GetOwner().TeamColor == UnitArchetype.TeamColor.Purple)
                {
                    category = 4;
                    s_dlgStrBldr.Append("Dia_SprGen_");
                }
                else
                {
                    category = 5;
                    s_dlgStrBldr.Append("Dia_SumGen_");
                }
            }
            else if ((unit != null && (unit.GetArchetype() is UnitArchetype_Cavalry)) || (deco != null && deco.UnitType == SpawnPoint.ArchetypeType.CAVALRY))
            {
                category = 6;
                s_dlgStrBldr.Append("Dia_Cal_");
            }
            else if ((unit != null && (unit.GetArchetype() is UnitArchetype_Infantry)) || (deco != null && deco.UnitType == SpawnPoint.ArchetypeType.INFANTRY))
            {
                category = 7;
                s_dlgStrBldr.Append("Dia_Inf_");
            }
            else if ((unit != null && (unit.GetArchetype() is UnitArchetype_Archer)) || (deco != null && deco.UnitType == SpawnPoint.ArchetypeType.ARCHER))
            {
                category = 8;
                s_dlgStrBldr.Append("Dia_Arc_");
            }
            else if ((unit != null && (unit.GetArchetype() is UnitArchetype_FoxMonk)) || (deco != null && deco.UnitType == SpawnPoint.ArchetypeType.FOXMONK))
            {
                category = 9;
                s_dlgStrBldr.Append("Dia_Fox_");
            }
            else if ((unit != null && (unit.GetArchetype() is UnitArchetype_SalamanderMonk)) || (deco != null && deco.UnitType == SpawnPoint.ArchetypeType.SALMONK))
            {
                category = 10;
                s_dlgStrBldr.Append("Dia_Sal_");
            }
            else if ((unit != null && (unit.GetArchetype() is UnitArchetype_TanukiMonk)) || (deco != null && deco.UnitType == SpawnPoint.ArchetypeType.TANUKIMONK))
            {
                category = 15;
                s_dlgStrBldr.Append("Dia_Tan_");
            }
            else if (a is SpringGoddess)
            {
                category = 11;
                s_dlgStrBldr.Append("Dia_SG_");
            }
            else if (a is FallGod)
            {
                category = 12;
                s_dlgStrBldr.Append("Dia_Fujin_");
            }
            else if (a is SummerGod)
            {
                category = 13;
                s_dlgStrBldr.Append("Dia_Raid_");
            }
            else if (a is WinterGoddess || (unit != null && (unit.GetArchetype() is UnitArchetype_WinterGoddess)))
            {
                category = 14;
                s_dlgStrBldr.Append("Dia_WG_");
            }
            else if (a is Skull)
            {
                category = 6;
                s_dlgStrBldr.Append("Dia_Cal_");
            }
            else
            {
                // Any other sprite actor with an animation object gets the fox voice. One without
                // an animation object, or an actor that is not a sprite, gets no cue.
                SpriteActor sa = a as SpriteActor;
                if (sa != null && sa.SpriteObject != null)
                {
                    category = 9;
                    s_dlgStrBldr.Append("Dia_Fox_");
                }
            }

            // Example: for an infantry unit with no earlier infantry line, this plays
            // Dia_Inf_Shrt; the next infantry line plays Dia_Inf_Wrd.
            if (s_dlgStrBldr.Length > 0)
            {
                AddSoundLengthDesignator(textLen, s_dlgStrBldr, category);
                cueName = s_dlgStrBldr.ToString();
                return World.Instance.SoundManager.PlayDialogue(cueName, sndOwner);
            }

            cueName = null;
            return false;
        }

        /// <summary>
        /// Appends Wrd or Shrt, alternating per category. A stored 1 gives Wrd and stores 0; a
        /// stored 0 gives Shrt and stores 1. Categories outside 0 to 16, including -1, share the
        /// single s_lastSnd instead of an array slot.
        /// </summary>
        public static void AddSoundLengthDesignator(int textLen, StringBuilder strBldr, int cat)
        {
            // use different sound categories unless they are off
            int lastSound = (cat >= 0 && cat < s_lastSnds.Length) ? s_lastSnds[cat] : s_lastSnd;
            if (lastSound != 0)
            {
                strBldr.Append("Wrd");
                lastSound = 0;
            }
            else
            {
                strBldr.Append("Shrt");
                lastSound = 1;
            }

            if (cat >= 0 && cat < s_lastSnds.Length)
            {
                s_lastSnds[cat] = lastSound;
            }
            else
            {
                s_lastSnd = lastSound;
            }
        }

        /// <summary>
        /// Picks the shared portrait for a unit's archetype, or null for archetypes without one.
        /// The same widget serves every unit of that kind, so it is retinted for this unit on every
        /// call. Script-unowned units get the Oni tint with a white multiply blend, other units get
        /// their owner's team color, and demons also go through TintDemonMask.
        /// </summary>
        private UISpriteWidget GetUnitActor(Unit u)
        {
            UISpriteWidget actor = null;
            if (u.GetArchetype() is UnitArchetype_Archer)
            {
                actor = s_archer;
            }
            else if (u.GetArchetype() is UnitArchetype_Infantry)
            {
                actor = s_infantry;
            }
            else if (u.GetArchetype() is UnitArchetype_Cavalry)
            {
                actor = s_cavalry;
            }
            else if (u.GetArchetype() is UnitArchetype_Shogun)
            {
                actor = s_general;
            }
            else if (u.GetArchetype() is UnitArchetype_FoxMonk)
            {
                actor = s_fox;
            }
            else if (u.GetArchetype() is UnitArchetype_CrowMonk)
            {
                actor = s_crow;
            }
            else if (u.GetArchetype() is UnitArchetype_SalamanderMonk)
            {
                actor = s_salamander;
            }
            else if (u.GetArchetype() is UnitArchetype_WinterGoddess)
            {
                actor = s_yuki;
            }

            if (actor != null)
            {
                if (u.ScriptUnowned)
                {
                    u.GetArchetype().TintUnit(actor.SpriteObject, UnitArchetype.TeamColor.Oni);
                    actor.TintColorBlendMode(Color.White, SpritePart.ColorBlendMode.Multiply);
                }
                else
                {
                    u.GetArchetype().TintUnit(actor.SpriteObject, u.GetOwner().TeamColor);
                }

                if (u.IsDemon())
                {
                    TintDemonMask(u, actor);
                }
            }

            return actor;
        }

        /// <summary>
        /// Applies the demon tint in the owner's color. For every team except Shogun it also
        /// multiplies the demon mask by that team's entry in s_teamTints, indexed by the team
        /// color's integer value.
        /// </summary>
        private void TintDemonMask(Unit u, UISpriteWidget widget)
        {
            u.GetArchetype().TintDemon(widget.SpriteObject, u.GetOwner().TeamColor);
            if (u.GetOwner().TeamColor != UnitArchetype.TeamColor.Shogun)
            {
                // multiply fire with color mask
                u.GetArchetype().AddDemonMask(widget.SpriteObject, UnitArchetype.s_teamTints[(int)u.GetOwner().TeamColor]);
            }
        }

        /// <summary>
        /// Returns a cached portrait for a prop, keyed by file name. An actor with a SpriteObject
        /// uses its ASE file, loaded as an animated widget with blending off. One without a
        /// SpriteObject uses its plain Sprite path. The first request for a name creates and caches
        /// the widget, and later requests reuse it, so all actors that share a file share one
        /// widget.
        /// </summary>
        private UISpriteWidget GetSpriteActor(SpriteActor sprite)
        {
            if (sprite == null)
            {
                return null;
            }

            UISpriteWidget widget = null;
            string spriteFileName = null;
            bool bIsPlainSprite = false;
            // check if there is an anim. if there is an anim, use it, else this is a sprite, so just return the sprite
            // unselected gameart is a ase, while selected gameart is a png
            if (sprite.SpriteObject != null)
            {
                spriteFileName = sprite.SpriteObject.FileName;
            }
            else
            {
                bIsPlainSprite = true;
                spriteFileName = sprite.Sprite;
            }

            if (s_props.ContainsKey(spriteFileName) == false)
            {
                UISpriteWidget spr = new UISpriteWidget();
                spr.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
                if (bIsPlainSprite)
                {
                    spr.SetSprite(spriteFileName);
                }
                else
                {
                    spr.LoadASEFile(spriteFileName, true);
                    if (spr.SpriteObject != null)
                    {
                        spr.SpriteObject.BlendEnable = false;
                    }
                }

                s_props.Add(spriteFileName, spr);
                widget = spr;
            }
            else
            {
                widget = s_props[spriteFileName];
            }

            return widget;
        }

        /// <summary>
        /// Releases the cached sprite of each prop widget that has one and empties the cache, so
        /// the next GetSpriteActor call loads from file again.
        /// </summary>
        public static void UnloadPropSprites()
        {
            foreach (UISpriteWidget w in s_props.Values)
            {
                if ((w != null) && (w.SpriteObject != null))
                {
                    Sprite.UnloadCachedSprite(w.SpriteObject);
                }
            }
            s_props.Clear();
        }

        /// <summary>
        /// Maps a decorative unit's type to the shared portrait, or null for types without one. The
        /// general's face is updated for the owning team. An OwningTeam of Max gets the Oni tint
        /// with a white multiply blend; any other team gets its own tint and a multiply blend with
        /// its s_teamTints color.
        /// </summary>
        private UISpriteWidget GetUnitDecoActor(UnitDecorative unitDeco)
        {
            UISpriteWidget actor = null;
            if (unitDeco.UnitType == SpawnPoint.ArchetypeType.ARCHER)
            {
                actor = s_archer;
            }
            else if (unitDeco.UnitType == SpawnPoint.ArchetypeType.INFANTRY)
            {
                actor = s_infantry;
            }
            else if (unitDeco.UnitType == SpawnPoint.ArchetypeType.CAVALRY)
            {
                actor = s_cavalry;
            }
            else if (unitDeco.UnitType == SpawnPoint.ArchetypeType.GENERAL)
            {
                actor = s_general;
                UnitArchetype_Shogun.UpdateFace(actor.SpriteObject, unitDeco.OwningTeam, false);
            }
            else if (unitDeco.UnitType == SpawnPoint.ArchetypeType.FOXMONK)
            {
                actor = s_fox;
            }
            else if (unitDeco.UnitType == SpawnPoint.ArchetypeType.CROWMONK)
            {
                actor = s_crow;
            }
            else if (unitDeco.UnitType == SpawnPoint.ArchetypeType.SALMONK)
            {
                actor = s_salamander;
            }

            if (actor == null)
            {
                return null;
            }

            //get the new team color to use
            if (unitDeco.OwningTeam == UnitArchetype.TeamColor.Max)
            {
                unitDeco.GetArchetype().TintUnit(actor.SpriteObject, UnitArchetype.TeamColor.Oni);
                actor.TintColorBlendMode(Color.White, SpritePart.ColorBlendMode.Multiply);
            }
            else
            {
                unitDeco.GetArchetype().TintUnit(actor.SpriteObject, unitDeco.OwningTeam);
                actor.TintColorBlendMode(UnitArchetype.s_teamTints[(int)unitDeco.OwningTeam], SpritePart.ColorBlendMode.Multiply);
            }

            return actor;
        }

        /// <summary>
        /// Runs a deferred Enter once no blocking tutorial tip is showing. It then hides the button
        /// icon while the camera is a TransitionCamera, during which the continue handlers also
        /// ignore input.
        /// </summary>
        public override void Update(float dt)
        {
			if (m_bNeedsInitialization) {
				if (!TutorialTipManager.Instance.IsTipActive () || (TutorialTipManager.Instance.GetActiveTip() is TT_CommandWrapper)) {
					Enter ();
					m_bNeedsInitialization = false;
				}
			}

            bool camTransisionInProgress = (World.Instance.Camera is TransitionCamera);
            s_btnLabel.Visible = !camTransisionInProgress;
        }

        /// <summary>
        /// Done when the player dismisses the line, or at once when Enter found no actor.
        /// </summary>
        public override bool IsComplete()
        {
            return m_actor == null || m_bDone;
        }

        /// <summary>
        /// Restores the animation speed and stops the talk animation before Reset clears m_actor,
        /// because both steps need the actor. The shared widgets are removed from the world but
        /// kept for the next scroll. Volumes fade back to the full music option over the same 0.5
        /// used in PlaySound, and sounds owned by this command stop.
        /// </summary>
        public override void Exit(bool bIsLevelExiting)
        {
            InputManager.Instance.UnregisterTouchListener(this);
            InputManager.Instance.UnregisterMouseListener(this);

            if (m_actor is SpriteActor)
            {
                ((SpriteActor)m_actor).AnimTimeScale = m_oldAnimSpeed;
            }

            if (m_actor is Unit)
            {
                ((Unit)m_actor).StopTalk();
            }
            else if (m_actor is UnitDecorative)
            {
                ((UnitDecorative)m_actor).StopTalk();
            }
            else if (m_actor is BuildingDecorative)
            {
                ((BuildingDecorative)m_actor).StopTalk();
            }

            s_bActive = false;
            Reset();

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnContinueButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnContinueButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnContinueKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnContinueKeyDown, this);

            World.Instance.Remove(s_btnLabel);
            World.Instance.Remove(s_textLabel);
            World.Instance.Remove(s_scroll);
            if (m_unit != null)
            {
                World.Instance.Remove(m_unit);
                m_unit = null;
            }

            World.Instance.SoundManager.FadeVolume("Music", World.Instance.SoundManager.GetVolume("Music"), TBSOptionsLocalDevice.Instance.MusicVolume, 0.5f);
            World.Instance.SoundManager.FadeVolume("Ambient", World.Instance.SoundManager.GetVolume("Ambient"), TBSOptionsLocalDevice.Instance.MusicVolume, 0.5f);
            World.Instance.SoundManager.Stop(this, AngelXNA.Infrastructure.SoundManager.AudioStopOptions.AsAuthored);
        }

        /// <summary>
        /// Clears the per-line state so Enter can run again. The name, text and finder are kept.
        /// </summary>
        public override void Reset()
        {
            m_actor = null;
            m_bDone = false;
            m_bNeedsInitialization = false;
        }

        /// <summary>
        /// Ignored while the camera is in transition, so a press during a camera move does not end
        /// the line.
        /// </summary>
        public void OnContinueButtonDown(object o, InputManager.GamePadButton button, int controllerIndex)
        {
            bool camTransisionInProgress = (World.Instance.Camera is TransitionCamera);
            if (camTransisionInProgress == false)
            {
                m_bDone = true;
            }
        }

        /// <summary>
        /// Keyboard version with the same camera check.
        /// </summary>
        public void OnContinueKeyDown(object o, Keys k)
        {
            bool camTransisionInProgress = (World.Instance.Camera is TransitionCamera);
            if (camTransisionInProgress == false)
            {
                m_bDone = true;
            }
        }

        /// <summary>
        /// Loads an ASE portrait, turns blending off, starts its looping IDLE animation and sets it
        /// to scale in both axes.
        /// </summary>
        static UISpriteWidget LoadSprite(string name)
        {
            UISpriteWidget actor = new UISpriteWidget();
            actor.LoadASEFile(name, true);
            actor.SpriteObject.BlendEnable = false;
            actor.SpriteObject.PlayAnim("IDLE", true);
            actor.BaseResolutionAdjustSize = UIWidget.BaseResolutionAdjust.ByXY;
            return actor;
        }
        /// <summary>
        /// Loads each unit portrait only while it is still null, so repeated calls load nothing
        /// new.
        /// </summary>
        public static void LoadAnims()
        {
            // Load units
            if (s_archer == null)
            {
                s_archer = LoadSprite("Anims\\Units\\Archer.ase");
            }

            if (s_infantry == null)
            {
                s_infantry = LoadSprite("Anims\\Units\\Infantry.ase");
            }

            if (s_cavalry == null)
            {
                s_cavalry = LoadSprite("Anims\\Units\\Cavalry.ase");
            }

            if (s_general == null)
            {
                s_general = LoadSprite("Anims\\Units\\General.ase");
            }

            if (s_fox == null)
            {
                s_fox = LoadSprite("Anims\\Units\\Fox.ase");
            }

            if (s_crow == null)
            {
                s_crow = LoadSprite("Anims\\Units\\Crow.ase");
            }

            if (s_salamander == null)
            {
                s_salamander = LoadSprite("Anims\\Units\\Salamander.ase");
            }

            if (s_yuki == null)
            {
                s_yuki = LoadSprite("Anims\\Units\\WinterGoddess.ase");
            }
        }

        #region ITouchListener members

        public void TouchReset()
        {
        }

        public bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        /// <summary>
        /// Lifting a touch inside the scroll's resolution-adjusted bounds ends the line and returns
        /// true. Unlike the button handlers, there is no camera-transition check here.
        /// </summary>
        public bool TouchUpEvent(int id, Vector2 screenCoordinates)
        {
            if (s_scroll.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                m_bDone = true;
                return true;
            }

            return false;
        }

        public bool TouchMotionEvent(int id, Vector2 screenCoordinates)
        {
            return false;
        }

        public bool TouchGesture(InputManager.TouchGesture gesture, Vector2 pos1, Vector2 pos2, Vector2 delta1, Vector2 delta2)
        {
            return false;
        }

        #endregion

        #region IMouseListener members
        public bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }

        /// <summary>
        /// A mouse release inside the scroll ends the line the same way; presses, motion, wheel and
        /// double clicks are left unhandled.
        /// </summary>
        public bool MouseUpEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            if (s_scroll.ResolutionAdjustedScreenBoundingBox.Contains(screenCoordinates))
            {
                m_bDone = true;
                return true;
            }
            return false;
        }

        public bool MouseMotionEvent(Vector2 screenCoordinates)
        {
            return false;
        }

        public bool MouseWheelEvent(int scrollValue, int delta)
        {
            return false;
        }

        public bool MouseDoubleClickEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            return false;
        }
        #endregion

        /// <summary>
        /// Skip and Restore do nothing for this command.
        /// </summary>
        public override void Skip()
        {
        }

        public override void Restore()
        {
        }
    }
}
