/*
 * Builds a playable unit and derives its combat numbers from an archetype. The constructor lazily
 * creates static radius, bubble and curve helpers shared by all units, and only outside the
 * editor. It also makes this unit's own helpers and registers the unit with physics. CreatePhysics
 * builds three bodies: a static collision body, a larger-radius sensor body for avoidance, and a
 * disabled anchor body joined to the collision body by a slider joint. DestroyPhysics removes what
 * CreatePhysics made. Setting ArchetypeName loads stats, action arrays, the sprite and extra
 * animation states; the stat properties combine archetype values with terrain, items, effects and
 * skulls on every read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Messaging;
using AngelXNA.PlacementTool;
using AngelXNA.Anim;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Joints;
using AngelXNA.UI;
using TBS.ScriptCommands;
using AngelXNA.Net;
using AngelXNA.Level;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using Curve = Microsoft.Xna.Framework.Curve;
using CurveKey = Microsoft.Xna.Framework.CurveKey;
using PolenterAttribute = Polenter.Serialization;
using World = AngelXNA.Infrastructure.World;

namespace TBS
{
    /// <summary>
    /// Unit is a character sprite able to be manipulated by a player
    /// </summary>
    public partial class Unit : SpriteActor, INetGameObject, ISelectable, IMessageListener, ITargetable, IEffectOwner, IOrderExecutor, IUsePhysics
    {
        // skulls eaten. used to finalize a spell cast
        private List<Skull> m_consumedSkulls = new List<Skull>();

        // the names of the skulls eaten
        private List<string> m_consumedSkullSaveNames = new List<string>();

        // spawned Oni names for anima demon skull
        private List<string> m_spawnedOniNames = new List<string>();

        // list of Onis that were spawned by a skull
        private List<Unit> m_spawnedOniList = new List<Unit>(3);

        // cache display strings to gain some performance
        private string m_healthString = "";
        /// <summary>
        /// Cached max-health text, written by the ArchetypeName setter (base maximum only) and by
        /// the HealthAddMax setter (full HealthMax), so UI reads avoid a ToString each frame.
        /// </summary>
        private string m_healthMaxString = "";

        // for keeping track of all the effects on a unit
        private List<UnitFX> m_effects = new List<UnitFX>();
        private List<UnitFX.FXType> m_savedEffectTypes = new List<UnitFX.FXType>();

        // any items this unit has
        private List<UnitItem.ItemType> m_items = new List<UnitItem.ItemType>();

        // did this unit already do this tasks
        private List<AIObjective> m_objectives = new List<AIObjective>();

        // list of previous targets used
        private List<ITargetable> m_prevTargets = new List<ITargetable>();

        // distance to target
        private List<AITargetData> m_AITargetDists = new List<AITargetData>();

        private bool m_bAllowAIObjMove = true;  // move to get in range of the objective

        // the table of cached results from DoesCharacterStopAttack to speedup some sluggish computing
        private Dictionary<ITargetable, int> m_canAttackThruCollisionCache = new Dictionary<ITargetable, int>(8);

        // Obscuring Bounding Box (for obscuring "onscreen" units from view)
        protected BoundingBox2D m_obscuringBB = new BoundingBox2D();

        private int NUM_OUTLINES_PERF_THRESHOLD = 15;

        // Some classes need to be able to prevent us from updating phys body
        protected bool m_bSyncPhysics = true;

        // colors for time or unit activation
        private Color m_activeColor = s_brightnessFull;

        /// <summary>
        /// Unit controls whether this skull is used this round. It's
        /// possible that multiple skulls may be available to be consumed
        /// in one round.
        /// </summary>
        [Browsable(false)]
        public bool SkullConsumed
        {
            get { return m_bSkullConsumed; }
            set { m_bSkullConsumed = value; }
        }


        /// <summary>
        /// Hands a fresh UnitAnimSM to the SpriteActor base; the ArchetypeName setter later adds
        /// archetype-specific states to m_animSM and binds it to the loaded sprite.
        /// </summary>
        public Unit()
            : base(new UnitAnimSM())
        {
            // ContentSlot is the slot the ArchetypeName setter passes to LoadContent when it gives
            // sprite parts their own textures.
            ContentSlot = 0;
            // When ForceUniqueNames is false, the name is built from the type name plus "1" and
            // passed through GetUniqueName, e.g. a plain Unit starts from "Unit1".
            if (!ForceUniqueNames)
                Name = GetUniqueName(GetType().Name + "1");

            // don't allocate these resources in the editor (be more efficient!)
            if (!World.Instance.IsEditor)
            {
                // Each static helper below is guarded by a null check, so the first non-editor
                // Unit creates it and every later Unit shares that same instance.
                if (s_circleActionRadiusActor == null)
                {
                    s_circleActionRadiusActor = new RadiusActor(
                        Color.White, "Units\\radiusedge", "white");
                    s_circleActionRadiusActor.Visible = false;
                    s_circleActionRadiusActor.RotateSpeed = -0.7f;
                }

                if (s_donutActionRadiusActor == null)
                {
                    // Built like the circle actor but with an extra 1.0f argument; both spin at
                    // -0.7 and start hidden.
                    s_donutActionRadiusActor = new RadiusActor(Color.White, "Units\\radiusedge", "white", 1.0f);
                    s_donutActionRadiusActor.Visible = false;
                    s_donutActionRadiusActor.RotateSpeed = -0.7f;
                }


               
                // This runs on every construction, not only the first, so the shared action radius
                // is pointed back at the circle actor whenever a new unit is made.
                s_actionRadiusActor = s_circleActionRadiusActor;

                if (s_missableActionRadiusActor == null)
                {
                    s_missableActionRadiusActor = new RadiusActor(Color.DarkOrange, "Units\\radiusedge", "white");
                    s_missableActionRadiusActor.Visible = false;
                    s_missableActionRadiusActor.RotateSpeed = -0.7f;
                    s_missableActionRadiusActor.DrawInnerEdge = false;
                }

                if (s_actionRadiusProxy == null)
                {
                    s_actionRadiusProxy = new RadiusProxy();
                    // The proxy takes whatever s_actionRadiusActor holds when the proxy is first
                    // created, which is the circle actor; reassigning the static later does not
                    // change SourceActor here.
                    s_actionRadiusProxy.SourceActor = s_actionRadiusActor;
                    s_actionRadiusProxy.ProxyAlpha = 0.13f;
                }

                // hook up the movement radius
                if (s_moveRadiusActor == null)
                {
                    s_moveRadiusActor = new RadiusActor(Color.White, "Units\\radiusedge", "Units\\radiusfill");
                    s_moveRadiusActor.FillColor = Color.Multiply(Color.White, 0.25f);  // will make fainter (due to multiplicative drawing)
                    s_moveRadiusActor.Visible = false;
                }

                if (s_moveRadiusProxy == null)
                {
                    s_moveRadiusProxy = new RadiusProxy();
                    s_moveRadiusProxy.SourceActor = s_moveRadiusActor;
                    s_moveRadiusProxy.ProxyAlpha = 0.1f;
                }

                if (s_moveRadiusLeftActor == null)
                {
                    // Edge-only ring drawn with white scaled to 0.35 and no fill texture; its fill
                    // is also set transparent below.
                    s_moveRadiusLeftActor = new RadiusActor(Color.Multiply(Color.White, 0.35f), "Units\\radiusedge", null);
                    s_moveRadiusLeftActor.Visible = false;
                    s_moveRadiusLeftActor.HalfRingWidth = COLOR_CHANGE_TIME;
                    s_moveRadiusLeftActor.FillColor = Color.Transparent;
                }
                if (s_moveRadiusLeftProxy == null)
                {
                    s_moveRadiusLeftProxy = new RadiusProxy();
                    s_moveRadiusLeftProxy.SourceActor = s_moveRadiusLeftActor;
                    s_moveRadiusLeftProxy.ProxyAlpha = 0.1f;
                }

                if (s_moveRadiusPreviewActor == null)
                {
                   
                    // Half-alpha grey ring that uses the dotted edge texture and no fill texture,
                    // hidden until needed.
                    s_moveRadiusPreviewActor = new RadiusActor(new Color(128,128,128,128), "Units\\radius_dotted", null, 0, 4);
                    
                    
                    s_moveRadiusPreviewActor.Visible = false;
                    s_moveRadiusPreviewActor.FillColor = Color.Transparent;
                }

                if (s_moveRadiusPreviewProxy == null)
                {
                    s_moveRadiusPreviewProxy = new RadiusProxy();
                    s_moveRadiusPreviewProxy.SourceActor = s_moveRadiusPreviewActor;
                    // This proxy uses alpha 0.5, stronger than the 0.1 and 0.13 of the other
                    // proxies.
                    s_moveRadiusPreviewProxy.ProxyAlpha = 0.5f;
                   
                }

                // Error Message box for alerting the player to messages
                if (s_errorMsgBubble == null)
                {
                    // Shared hint bubble with no owner actor; it starts hidden with its tail
                    // hidden, and its visibility is set from outside rather than by the bubble
                    // itself.
                    s_errorMsgBubble = new SpeechBubbleActor(null, null, false, SpeechBubble.BubbleType.ENVIRO_HINT, false, SpeechBubbleActor.TailDir.UP);
                    s_errorMsgBubble.ExternalVisibilityManagement = true;
                    s_errorMsgBubble.Visible = false;
                    s_errorMsgBubble.HideTail = true;
                }
                // counter attacking helper

                m_counterAttackAnimHandler = new CounterAttackAnimHandler(this);

                m_shadow = new UnitShadow();


                m_flag = new UnitFlag(this);

                // let's create a boid for even local uses -- makes for better FX and boid reuse from remote to local.
                m_boid = new TBSSteeringBoid(this);

                // Keys 0→0, 0.3→1, 0.6→0, 1.4→0 with Cycle looping on both ends give a pulse that
                // repeats every 1.4: it peaks at 0.3 and stays at zero from 0.6 to 1.4. Evaluating
                // at 1.7 wraps to 0.3 and gives 1.0.
                if (s_missCurve == null)
                {
                    s_missCurve = new Curve();
                    s_missCurve.Keys.Add(new CurveKey(0.0f, 0.0f));
                    s_missCurve.Keys.Add(new CurveKey(0.3f, 1.0f));
                    s_missCurve.Keys.Add(new CurveKey(0.6f,0.0f));
                    s_missCurve.Keys.Add(new CurveKey(1.4f, 0.0f));
                    s_missCurve.PreLoop = CurveLoopType.Cycle;
                    s_missCurve.PostLoop = CurveLoopType.Cycle;
                }

                // SelectedFX.Init is outside any null guard, so it runs once per constructed unit.
                SelectedFX.Init();
                // Per-unit bubble with a small font and 50 by 5 padding; unlike the shared bubbles
                // it is not created hidden here.
                m_APLeftBubble = new SpeechBubbleActor(null, null, true, SpeechBubble.BubbleType.ENVIRO_HINT, false, true);
                m_APLeftBubble.TextLabel.FontName = "CustardSmall";
                m_APLeftBubble.TextLabel.ScreenSizePadding = new Vector2(50f, 5f);

                // The spell-unlock bubble is shared like the error bubble and uses the same small
                // font as the per-unit bubbles.
                if (s_spellUnlockBubble == null)
                {
                    s_spellUnlockBubble = new SpeechBubbleActor(null, null, false, SpeechBubble.BubbleType.ENVIRO_HINT, false, true);
                    s_errorMsgBubble.ExternalVisibilityManagement = true;
                    s_spellUnlockBubble.TextLabel.FontName = "CustardSmall";
                }

                // Pop-in size curve: it starts at 1.2, overshoots to 1.7 at 0.1 and settles at 1.0
                // by 0.3. No loop type is set, so the XNA default Constant holds 1.0 after the
                // last key.
                if (s_missAppearCurve == null)
                {
                    s_missAppearCurve = new Curve();
                    s_missAppearCurve.Keys.Add(new CurveKey(0.0f, 1.2f));
                    s_missAppearCurve.Keys.Add(new CurveKey(0.1f, 1.7f));
                    s_missAppearCurve.Keys.Add(new CurveKey(0.3f, 1.0f));
                }

                // Anchored to this unit, unlike the shared bubbles that pass null. It shows in
                // dark orange with its tail down and grows in using s_missAppearCurve.
                m_missPctBubble = new SpeechBubbleActor(this, null, true, SpeechBubble.BubbleType.ENVIRO_HINT, false, SpeechBubbleActor.TailDir.DOWN);
                m_missPctBubble.TextLabel.FontName = "CustardSmall";
                m_missPctBubble.TextLabel.ScreenSizePadding = new Vector2(20f, 5f);
                m_missPctBubble.TextLabel.Color = Color.DarkOrange;
                
                m_missPctBubble.SizeCurve = s_missAppearCurve;
            }

            if (!World.Instance.IsEditor)
            {
                // Physics registration uses its own editor check, so editor-placed units never
                // join the physics system even though they still run the name and content setup
                // above.
                Physics.RegisterPhysicsObject(this);
            }
        }

        /// <summary>
        /// Expects Physics.World and Map.Instance to exist. It leaves m_physBody,
        /// m_avoidSensorBody, m_startPosBody and m_moveRadiusJoint set, and DestroyPhysics clears
        /// the same four fields.
        /// </summary>
        public void CreatePhysics()
        {
            // One polygon shape is shared by all units: a 12-vertex ellipse whose radii are half
            // of COLLISION_ELLIPSE_SIZE, with density 0.5.
            if (s_srcPhysShape == null)
            {
                // create ellipse shape ~ man shaped
                Vertices verts = PolygonTools.CreateEllipse(0.5f * COLLISION_ELLIPSE_SIZE.X, 0.5f * COLLISION_ELLIPSE_SIZE.Y, 12);
                s_srcPhysShape = new FarseerPhysics.Collision.Shapes.PolygonShape(verts, 0.5f);
            }
            
            // bodies are lightweight, disposable structures, so the physics engine does NOT copy the shapes
            m_physBody = FarseerPhysics.Factories.BodyFactory.CreateBody(Physics.World);

            // we put the physics shape in its own structure (fixture) that attaches the shape to the body
            Fixture fixture = m_physBody.CreateFixture(s_srcPhysShape);

            // The body sits at Position plus CollisionOffset, so the collision ellipse can be
            // placed away from the sprite origin, for example at the feet.
            m_physBody.Position = Position + CollisionOffset;
            m_physBody.IgnoreGravity = true;
            m_physBody.LinearDamping = 5f;
            // UserData on both the body and the fixture points back at this Unit, so collision
            // callbacks can get the unit from either object.
            m_physBody.UserData = this;
            fixture.UserData = this;

            // how it will interact with other objects in the world
            if (s_characterCollisionCat == 0)
                s_characterCollisionCat = Map.Instance.CollisionCategory("Character");

            // The "Character" category is looked up once and cached in a static, where 0 means not
            // fetched yet; the avoid fixture below looks up "Trigger" on every call.
            fixture.CollisionFilter.CollisionCategories = s_characterCollisionCat;
            fixture.Friction = 0.2f;
            fixture.Restitution = 0.025f;

            // Fixed rotation keeps contacts from spinning the ellipse, which would tilt the
            // collision shape away from the sprite.
            m_physBody.FixedRotation = true;

            // static bodies
            m_physBody.BodyType = BodyType.Static;

            // Avoid Circle -- gives other units early avoid code and avoidance of unit overlaps
            if (s_srcAvoidShape == null)
            {
                // The avoid ellipse uses 0.38 of COLLISION_ELLIPSE_SIZE against 0.5 for the
                // collision shape, so its radii are 76% of the collision ellipse's. Its density is
                // 0.08.
                Vertices avoidverts = PolygonTools.CreateEllipse(0.38f * COLLISION_ELLIPSE_SIZE.X, 0.38f * COLLISION_ELLIPSE_SIZE.Y, 12);
                s_srcAvoidShape = new FarseerPhysics.Collision.Shapes.PolygonShape(avoidverts, 0.08f);
            }
            m_avoidSensorBody = FarseerPhysics.Factories.BodyFactory.CreateBody(Physics.World);

            Fixture avoidFixture = m_avoidSensorBody.CreateFixture(s_srcAvoidShape);
            // As a sensor it reports overlaps through OnCollision and OnSeparation without pushing
            // bodies apart.
            avoidFixture.IsSensor = true;
            avoidFixture.UserData = this;
            avoidFixture.CollisionFilter.CollisionCategories = Map.Instance.CollisionCategory("Trigger"); 

            // Static like the collision body and placed at the same offset point, so both shapes
            // share one centre.
            m_avoidSensorBody.BodyType = BodyType.Static;

            m_avoidSensorBody.Position = Position + CollisionOffset;
            m_avoidSensorBody.IgnoreGravity = true;
            m_avoidSensorBody.UserData = this;

            avoidFixture.OnCollision += new OnCollisionEventHandler(OnAvoidSensorCollision);
            avoidFixture.OnSeparation += new OnSeparationEventHandler(this.OnAvoidSensorSeparation);

            // movement radius joint
            m_startPosBody = FarseerPhysics.Factories.BodyFactory.CreateBody(Physics.World, Position);
            m_startPosBody.Enabled = false;
            // The anchor body sits at Position without CollisionOffset and is disabled. The slider
            // joint links it to the collision body with zero local anchors and a length range of 0
            // to 14, which limits how far the body can move from the start point. Frequency 30
            // sets the joint's spring stiffness.
            m_moveRadiusJoint = new SliderJoint(m_startPosBody, m_physBody, Vector2.Zero, Vector2.Zero, 0, 14f);
            m_moveRadiusJoint.Frequency = 30;
            m_physBody.Enabled = !IsDead(); // depends on the unit's state. (This way it doesn't run into live soldiers.)
            // The avoid sensor follows the same dead/alive rule, so dead units do not trigger
            // avoidance in others.
            m_avoidSensorBody.Enabled = !IsDead();
        }

        public void DestroyPhysics()
        {
            // Joints are removed before their bodies. The null checks let this run when bodies
            // were never made; the fields are then nulled so a repeat call removes nothing
            // further.
            RemoveMoveRadiusJoints();
            if (m_physBody != null)
                Physics.World.RemoveBody(m_physBody);
            if (m_avoidSensorBody != null)
                Physics.World.RemoveBody(m_avoidSensorBody);
            if (m_startPosBody != null)
                Physics.World.RemoveBody(m_startPosBody);

            m_physBody = null;
            m_avoidSensorBody = null;
            m_startPosBody = null;
            m_moveRadiusJoint = null;
        }

        [Browsable(false)]
        public int ActionCount
        {
            get { return m_actionCount; }
            set { m_actionCount = value; }
        }

        public override string ArchetypeName
        {
            get
            {
                // Returns an empty string, never null, when no archetype is assigned.
                if (m_archetype != null)
                {
                    return m_archetype.Name;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                // clear it?
                if (value == null || value.Length == 0)
                {
                    // A null or empty name only drops the archetype; health, actions and sprite
                    // keep their current values.
                    m_archetype = null;
                    return;
                }

                // An unknown name is ignored and the current archetype stays as it was.
                if (!ActorArchetype.AllArchetypes.ContainsKey(value)) 
                    return; // DO NOT do any preprocessing !

                // If the registered archetype is not a UnitArchetype, the cast yields null and the
                // rest of the setup is skipped, which leaves the unit with no archetype.
                m_archetype = ActorArchetype.AllArchetypes[value] as UnitArchetype;
                if (m_archetype != null)
                {
                    // Assigns the archetype base maximum through the Health setter, so the
                    // map-loading rule there still applies. The max string shows only the base
                    // value, without skulls or items.
                    Health = m_archetype.m_healthMax;
                    m_healthMaxString = m_archetype.m_healthMax.ToString();
                    // When a save game is loading, the saved move-left value is kept instead of
                    // being reset to the archetype move range.
                    if (!ScreenPlayLevel.IsSaveGame)
                        m_moveLeft = m_archetype.m_moveRange;  // set up the move from the archetype movement

                    UpdateObscuringBB();

                    // now initialize the actions
                    m_priActions = m_archetype.GetPrimaryActions();
                    m_secActions = m_archetype.GetSecondaryActions();
                    m_terActions = m_archetype.GetTertiaryActions();
                    m_cancelActions = m_archetype.GetCancelActions();
                    // Counted before any skull actions are appended, so it holds only the
                    // archetype's own primary actions.
                    m_basePrimaryActionCount = m_priActions.Length;
                    
                    if (s_bUnlockSpells && m_archetype is UnitArchetype_Monk)
                    {
                        // main code should turn off s_bUnlockSpells after the last skull animates in
                        UnitAction[] actions = m_priActions;
                        // Copies the primary actions into an array three longer and appends skull
                        // actions 1 to 3. For example, 4 base actions become 7, with indices 4 to
                        // 6 filled from GetNewSkullAction(1), (2) and (3).
                        int nSize = actions.Length + 3;
                        m_priActions = new UnitAction[nSize];
                        for (int i = 0; i < actions.Length; i++)
                            m_priActions[i] = actions[i];
                        for (int i = 0; i < 3; i++)
                            m_priActions[actions.Length + i] = m_archetype.GetNewSkullAction(1 + i);
                    }

                    // preserve the animation state
                    bool bFlag = Size.X < 0;
                    // A negative width means the sprite is mirrored; its sign is reapplied after
                    // loading so the unit keeps facing the same way.
                    LoadASEFile(m_archetype.GetSpriteName(), true);
                    if (bFlag)
                        Size = new Vector2(-Size.X, Size.Y);


                    if (SpriteObject != null)
                    {
                        // Both scales come from the loaded sprite's original width, and DemonScale
                        // adds SELECT_SIZE_TIME to it.
                        m_archetype.DefaultScale = SpriteObject.OriginalSize.X;
                        m_archetype.DemonScale = SpriteObject.OriginalSize.X + SELECT_SIZE_TIME;

                        if (!s_bLoadedGeneralASE && m_archetype is UnitArchetype_Shogun)
                        {
                            // The flag is set before the Requires check, so this pass runs at most
                            // once per process, on the first Shogun loaded, even if the
                            // requirement is false then.
                            s_bLoadedGeneralASE = true;
                            if (PerformanceManager.Instance.Requires(RenderReqs.INC_INSECT))
                            {
                                for (int i = 0; i < SpriteObject.Parts.Count; ++ i )
                                {
                                    SpritePart part = SpriteObject.Parts[i];
                                    // Parts whose file name contains "Meditating_eyes" are taken
                                    // off the sprite sheet and given their own texture, loaded in
                                    // this unit's ContentSlot.
                                    if (part != null
                                        && part.Data != null
                                        && !string.IsNullOrEmpty(part.Data.FileName)
                                        && part.Data.FileName.Contains("Meditating_eyes"))
                                    {
                                        part.Data.SpriteSheetInclude = false;
                                        part.Data.Texture = World.Instance.LoadContent<Texture2D>(part.Data.FileName, ContentSlot, true);
                                    }
                                }
                            }
                        }

                    }

                    if (m_archetype is UnitArchetype_Shogun)
                    {
                        SetupGeneralAnimStateMachine();
                    }
                    else if (m_archetype is UnitArchetype_Oni)
                    {
                        // Adds three Oni states: "eyes" loops and leads to "exit_cave", which
                        // plays Exit_Cave once and then goes to "idle". "summoned_phantom" loops
                        // and then leads to "idle".
                        AnimState_PlayCustom anim = null;

                        // oni cave soul mode
                        anim = new AnimState_OnlyExitForNext("Exit_Cave");
                        anim.NextStateName = "idle";
                        anim.BlendEnable = false;
                        m_animSM.AddState("exit_cave", anim);

                        anim = new AnimState_PlayCustom("Eyes");
                        anim.Looping = true;
                        anim.NextStateName = "exit_cave";
                        anim.BlendEnable = false;
                        m_animSM.AddState("eyes", anim);


                        anim = new AnimState_PlayCustom("Summoned_Phantom");
                        anim.Looping = true;
                        anim.NextStateName = "idle";
                        m_animSM.AddState("summoned_phantom", anim);

                    }

                    // The state machine is bound to the new sprite and reset only after all states
                    // are added, so it enters its default state with the full set of states.
                    m_animSM.Sprite = SpriteObject;
                    m_animSM.GoToDefaultState();

                }
            }
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        public float AttackRangeMin
        {
            // Archetype minimum scaled by the terrain under the unit; for example a minimum of 2
            // with a 1.5 modifier gives 3. Returns 0 with no archetype.
            get
            {
                if (m_archetype != null)
                    return m_archetype.m_attackRangeMin * Terrain.GetAttackRangeMod(m_terType);
                else
                    return 0f;
            }
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        public float AttackRangeMax
        {
            get
            {
                // Same scaling as AttackRangeMin, applied to the archetype maximum, and also 0
                // with no archetype.
                float fAd = 0f;
                if (m_archetype != null)
                {
                    fAd = m_archetype.m_attackRangeMax * Terrain.GetAttackRangeMod(m_terType);
                }

                return fAd;
            }
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        public float DefendRange
        {
            // A fixed 8, the same for every archetype and terrain.
            get { return 8f; }
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [BrowsableAttribute(false)]
        [XmlIgnore]
        public int OffenseStat
        {
            get
            {
                // Reads m_archetype without a null check, so an archetype must be assigned first.
                // Example: offense 5, terrain +1, health 3 (the -1 below) and an item worth +2
                // give 7.
                int nStat = m_archetype.m_offense;
                nStat += Terrain.GetOffenseBonus(m_terType);
                // At 3 health or less the unit loses 1 offense.
                if (m_healthLeft <= 3)
                    nStat--;

                // check items
                for (int i = 0; i < m_items.Count; i++)
                    nStat += UnitItem.ItemDB[(int)m_items[i]].Offense;

                return nStat;
            }
        }

        // "stat" indicates that this is a non-volatile stat that we sometimes query.
        // that value will not change during battle
        [XmlIgnore]
        [BrowsableAttribute(false)]
        [PolenterAttribute.ExcludeFromSerialization]
        public int DefenseStat
        {
            get
            {
                // Also requires an archetype. Bless adds 2 and StoneForm adds 1 and they stack;
                // for example defense 4, terrain +1, one +1 item and both effects give 9.
                int nStat = m_archetype.m_defense;
                nStat += Terrain.GetDefenseBonus(m_terType);

                // check items
                for (int i = 0; i < m_items.Count; i++)
                    nStat += UnitItem.ItemDB[(int)m_items[i]].Defense;

                if (UnitFX.HasFX(UnitFX.FXType.Bless, this))
                    nStat += 2;
                if (UnitFX.HasFX(UnitFX.FXType.StoneForm, this))
                    nStat += 1;

                return nStat;
            }
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        public int HealthMax
        {
            get
            {
                int nStat = 0;

                // Max health a general can achive is 18.
                
                if (m_archetype != null)
                    nStat = m_archetype.m_healthMax;

                // increase max health depending on pickup state
                int nConsumedSkulls = Math.Min(NumSkulls, MAX_SKULLS);
                // The demon override counts the unit as having MAX_SKULLS, whatever NumSkulls
                // holds.
                if (m_bDemonOverride)
                    nConsumedSkulls = MAX_SKULLS;   // force this, player is demon
                nStat += 2 * nConsumedSkulls;

                // check items
                for (int i = 0; i < m_items.Count; i++)
                    nStat += UnitItem.ItemDB[(int)m_items[i]].MaxHealth;

                // add in the health bonus
                nStat += m_healthAddMax;

                // Example: base 10, 2 skulls (+4), one +1 item and HealthAddMax 2 give 17, then
                // the result is clamped to 0..MAX_HEALTH.
                return MathUtil.Clamp(nStat, 0, MAX_HEALTH);
            }
        }

        [BrowsableAttribute(false)]
        [XmlIgnore]
        [PolenterAttribute.ExcludeFromSerialization]
        public int HealStat
        {
            get { return 3; }  // Mercy does not have multiple versions of this spell
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        [Browsable(false)]
        public int ActionsPerRound
        {
            // The order of checks matters. Collection mode returns 10000 before any other check,
            // even when stunned, and Stun returns 1 before the archetype or demon bonus is read.
            // The one-sword general gets 1 before the demon +1, so a demon in that state gets 2.
            // With no archetype the result is 0, or 1 for a demon.
            get
            {
                if (InCollectionMode)
                    return 10000;   // tends to crash the game if you have only walk style actions and no attack

                // stun FX kills rounds left
                if (UnitFX.HasFX(UnitFX.FXType.Stun, this))
                    return 1;

                int nActionsAvailable = 0;
                if (m_bGeneralAndOneSword)
                {
                    nActionsAvailable = 1;
                }
                else if (m_archetype != null)
                {
                    nActionsAvailable = m_archetype.m_attacksPerTurn;
                }

                if (IsDemon())
                    nActionsAvailable += 1;

                return nActionsAvailable;
            }
        }

        // action relay functions (forward or backward error checking relay)
        [Browsable(false)]
        [XmlIgnore]
        [PolenterAttribute.ExcludeFromSerialization]
        public UnitAction[] PrimaryActions
        {
            // These getters return the stored arrays themselves, so every caller sees the same
            // array instances.
            get { return m_priActions; }
        }

        [Browsable(false)]
        [XmlIgnore]
        [PolenterAttribute.ExcludeFromSerialization]
        public UnitAction[] SecondaryActions
        {
            get { return m_secActions; }
        }

        [XmlIgnore]
        [PolenterAttribute.ExcludeFromSerialization]
        [Browsable(false)]
        public UnitAction[] TertiaryActions
        {
            get { return m_terActions; }
        }

        [XmlIgnore]
        [PolenterAttribute.ExcludeFromSerialization]
        [Browsable(false)]
        public UnitAction[] CancelActions
        {
            get { return m_cancelActions; }
        }

        [BrowsableAttribute(false)]
        [XmlIgnore]
        [PolenterAttribute.ExcludeFromSerialization]
        public bool ScriptSkullNoEat { get; set; }  // script flag to keep skull from incrementing skull count

        [BrowsableAttribute(false)]
        public int NumSkulls
        {
            get { return m_numSkulls; }
        }


        // [TBS1] - networking property and misc helpers

        [BrowsableAttribute(false)]
        public int Health
        {
            get { return m_healthLeft; }
            set
            {
                // Only a changed value is written, so the cached string is rebuilt only on change.
                // While a map is loading and it is not a save game, any value becomes 6; for
                // example archetype health 10 applied during a fresh map load leaves Health at 6.
                if (m_healthLeft != value)
                {
                    if (ScreenPlayLevel.IsSaveGame || !ScreenPlayLevel.IsLoadingMap)
                    {
                        m_healthLeft = value;
                    }
                    else
                    {
                        m_healthLeft = 6;
                    }

                    m_healthString = m_healthLeft.ToString();
                }
            }
        }

        [BrowsableAttribute(false)]
        public int HealthAddMax
        {
            get
            {
                return m_healthAddMax;
            }
            set
            {
                // Unlike the ArchetypeName setter, this rebuilds the text from the full HealthMax,
                // including skulls, items and the clamp.
                m_healthAddMax = value;
                m_healthMaxString = HealthMax.ToString();
            }
        }

        // the max amount of health damage per round
        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        [BrowsableAttribute(false)]
        public int HealthDamageLimit { get; set; }

        [BrowsableAttribute(false)]
        [XmlIgnore]
        [PolenterAttribute.ExcludeFromSerialization]
        public string HealthString
        {
            get { return m_healthString; }
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        [BrowsableAttribute(false)]
        public string HealthMaxString
        {
            get { return m_healthMaxString; }
        }

        
        [BrowsableAttribute(false)]
        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        public UnitFlag Flag
        {
            get { return m_flag; }
        }

        [BrowsableAttribute(false)]
        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        public int NetID
        {
            get { return m_netID; }
            set { m_netID = value; }
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        [BrowsableAttribute(false)]
        public bool IsRemote
        {
            // False when no owner is set; it is true only when the owner reports itself as remote.
            get { return m_owner != null && m_owner.IsRemote; }
        }

        [PolenterAttribute.ExcludeFromSerialization]
        [XmlIgnore]
        [BrowsableAttribute(false)]
        public NetworkGamer NetworkOwner
        {
            get
            {
                // Null when the unit has no owner.
                if (m_owner != null)
                    return m_owner.NetGamer;
                else
                    return null;
            }
        }

        public void SetOwner(UnitOwner o)
        {
            m_owner = o;
            // Changing the owner always clears m_bNetMoving.
            m_bNetMoving = false;
        }

        public UnitOwner GetOwner()
        {
            return m_owner;
        }
        // [TBS1] - end network

        public UnitArchetype GetArchetype()
        {
            // Null until a valid UnitArchetype name is set, or after the archetype is cleared.
            return m_archetype;
        }
    }
}
