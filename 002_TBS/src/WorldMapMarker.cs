/*
 * Defines the world-map actors: a marker sprite, a camera with fixed zoom and follow settings, and
 * an animated cloud decoration. The marker's logical state (locked, unlocked, selected or secret)
 * drives a small animation state machine. The constructor registers one animation state per visual
 * case, and SetState maps each StateType onto one of them. For unlocking, SetState chooses between
 * an appear animation and a direct unlocked loop depending on the previous state. The first
 * SetState call after construction that finds a sprite snaps its animation in without blending.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using AngelXNA.PlacementTool;
using AngelXNA;
using System.ComponentModel;
using Polenter.Serialization;

namespace TBS
{
    #region WorldMapMarker
    [APTSizeConstrainProportion(true)]
    [APTExport()]
    [APTCategory("Script")]
    public class WorldMapMarker : SpriteActor
    {
        public enum StateType { Locked = 0, Unlocked, Selected, Secret, };
        private StateType m_state;
        /// <summary>
        /// This is set true only at the end of the constructor, so the constructor's own SetState
        /// call does not consume it. The next SetState that finds a sprite does.
        /// </summary>
        private bool m_bPlayFirstNoBlend;
        /// <summary>
        /// State is kept out of XML and SharpSerializer output and hidden from the property
        /// browser, so it is not persisted and must be set in code after loading.
        /// </summary>
        [XmlIgnore()]
        [ExcludeFromSerialization()]
        [Browsable(false)]
        public StateType State
        {
            get { return m_state; }
            // Setting the property counts as a non-initializing change with the level treated as
            // played. So going from Locked to Unlocked this way plays the appear animation.
            set { SetState(value, false, true); }
        }

        /// <summary>
        /// One entry per objective, three in all, each INVALID until set.
        /// </summary>
        public ScreenWorldMap.GoldSkullType[] m_objectives = new ScreenWorldMap.GoldSkullType[] { ScreenWorldMap.GoldSkullType.INVALID, ScreenWorldMap.GoldSkullType.INVALID, ScreenWorldMap.GoldSkullType.INVALID};

        public WorldMapMarker()
        {
            LoadASEFile("Anims\\UI\\worldmap_marker.ase", true);
            m_animSM = new AnimStateMachine();
            m_animSM.Owner = this;
            m_animSM.Sprite = SpriteObject;

            // Locked
            AnimState state;
            state = new AnimState_PlayCustom("marker_locked");
            ((AnimState_PlayCustom)state).BlendEnable = false;
            m_animSM.AddDefaultState("locked", state);   // default state

            // Unlocked_Appear
            state = new AnimState_PlayCustom("marker_appear");
            // When the appear animation ends, the machine moves to the unplayed loop, not the
            // plain unlocked one.
            state.NextStateName = "unlocked_unplayed";
            m_animSM.AddState("appear", state);

            // Unlocked
            state = new AnimState_PlayCustom("marker_unlocked");
            state.Looping = true;
            m_animSM.AddState("unlocked", state);
            
            // Unlocked Appear But Unplayed
            state = new AnimState_PlayCustom("marker_unlocked_unplayed");
            state.Looping = true;
            m_animSM.AddState("unlocked_unplayed", state);

            // Selected
            state = new AnimState_PlayCustom("marker_selected");
            state.Looping = true;
            m_animSM.AddState("selected", state);

            // Secret
            state = new AnimState_PlayCustom("marker_secret");
            state.Looping = true;
            m_animSM.AddState("secret", state);

            m_animSM.GoToState("locked");
            State = StateType.Locked;

            m_bPlayFirstNoBlend = true;
        }



        public void SetState(StateType newState, bool isInitializing, bool bPlayed)
        {
            StateType oldState = m_state;
            // The new state is stored even when there is no sprite; only the animation switch is
            // skipped in that case.
            m_state = newState;
            
            if (m_sprite != null)
            {
                switch (m_state)
                {
                    case StateType.Locked:
                        m_animSM.GoToState("locked");
                        break;
                    case StateType.Unlocked:
                        // The appear animation plays only on a live change from Locked to
                        // Unlocked. When initializing, or when coming from Selected or Secret,
                        // bPlayed alone picks the loop.
                        if (isInitializing || oldState != StateType.Locked)
                            if (bPlayed)
                                m_animSM.GoToState("unlocked");
                            else
                                m_animSM.GoToState("unlocked_unplayed");
                        else
                            m_animSM.GoToState("appear");
                        break;
                    case StateType.Selected:
                        m_animSM.GoToState("selected");
                        break;
                    case StateType.Secret:
                        m_animSM.GoToState("secret");
                        break;
                    default:
                        m_animSM.GoToState("locked");
                        break;
                }

                // Hack: Make sure first animation is not played w/ any blend
                if (m_bPlayFirstNoBlend)
                {
                    m_bPlayFirstNoBlend = false;

                    // Copies the actor Size onto the sprite, then plays the current state's
                    // animation with no blend and advances it by 1.0. The first animation
                    // therefore starts without blending from whatever the sprite showed before.
                    m_sprite.Size = Size;
                    AnimState_PlayCustom animState = m_animSM.GetCurrentState() as AnimState_PlayCustom;
                    if (animState != null)
                    {
                        m_sprite.PlayAnimNoBlend(animState.AnimName, animState.Looping);
                        m_sprite.AdvanceAnim(1.0f);
                    }
                }
            }
        }

        public override void Render(AngelXNA.Infrastructure.Camera aCamera, GraphicsDevice aDevice)
        {
            if (SpriteObject == null)
            {
                base.Render(aCamera, aDevice);
                return;
            }

            // Passes Vector2.One rather than the actor Size, and skips the base rendering whenever
            // a sprite object exists.
            SpriteObject.Render(aCamera, aDevice, Position, Vector2.One);
        }

        public bool IsUnlocked()
        {
            // Secret counts as not unlocked, the same as Locked.
            return (m_state == StateType.Unlocked || m_state == StateType.Selected);
        }
    };
    #endregion

    #region WorldMapCamera
    public class WorldMapCamera : ScenarioCamera
    {
        public WorldMapCamera(ScenarioCameraData data)
            : base(data, World.Instance.Camera, true) 
        {
            ZoomEnabled            = true;
            ZoomMinDist            = 1.75f;
            // The maximum zoom distance is the Z position left by the base constructor, so it
            // depends on the camera data passed in.
            ZoomMaxDist            = Position.Z;
            Acceleration           = 20;
            Deceleration           = 30;
            Speed                  = 50.0f;
            
            FollowMass             = 0.5f;
            FollowDamping          = 0.0f;
            FollowStiffness        = 10.0f;
            FollowStartScreenBufferPct = 0.5f;
            FollowMoveScreenBufferPct  = 0.5f;
        }
    };
    #endregion

    [APTSizeConstrainProportion(false)]
    [APTCategory("Script")]
    [APTExport()]
    public class WorldMapClouds : Decoration
    {
        public WorldMapClouds()
        {
            ContentSlot = 0;   
            LoadASEFile("Anims\\EFX\\Overworld_Clouds.ase", true);
            AnimIndex = 0;
        }
    }
}
