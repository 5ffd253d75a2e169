using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.Util;
using AngelXNA.Net;
using AngelXNA.UI;
using AngelXNA.Input;

namespace TBS
{
    /// <summary>
    /// Screen used to display the logo at the start of the game.
    /// </summary>
    public class ScreenLogo : Screen
    {
        /// <summary>
        /// The animated logo.
        /// </summary>
        private LogoActor m_logoAnim;

        /// <summary>
        /// Set once the first logo animation has finished and the second one with the fading label
        /// is playing; it only goes from false to true.
        /// </summary>
        private bool m_bPhase2 = false;
        /// <summary>
        /// Set on the first frame where the music is already playing, so PlayMusic is not called
        /// again after that.
        /// </summary>
        private bool m_bMusicStarted = false;
        private UILabel m_inAssociationWith;

        /// <summary>
        /// Constructor
        /// </summary>
        public ScreenLogo()
            : base()
        {
            m_logoAnim = new LogoActor();
            m_inAssociationWith = new UILabel();
        }

        /// <summary>
        /// This is invoked when we push this screen.
        /// </summary>
        public override void Start()
        {
            // The gamer service is started here, before base.Start, so it is already running while
            // the logo plays.
            World.Instance.GameManager.InitGamerService();

            base.Start();

            World.Instance.Camera.Position = new Vector3(0.0f, 0.0f, 50.0f);

            m_inAssociationWith.Color = Color.Gray;
            m_inAssociationWith.FontName = "ShowcardGothicUIBigger";
            m_inAssociationWith.HorizontalAlignment = TextActor.Alignment.Center;
            m_inAssociationWith.ClientDock = UIWidget.ClientDockType.TopCenter;
            m_inAssociationWith.AddText(Properties.AllResources.UI_LOGO_ASSOCIATION);

            // The logo goes into the "UI" layer, and Stop removes it again. The label is added
            // later, only once phase 2 begins.
            World.Instance.Add(m_logoAnim, "UI");
            m_logoAnim.BlendEnable = false;

            // Any of A, X or B, or any of Escape, Enter or Space, skips the logo. Stop must remove
            // each of these with the same handler and owner.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.A, OnButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.X, OnButtonDown, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.B, OnButtonDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnKeyDown, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnKeyDown, this);

            // Animation 0 is the first logo pass. Update starts animation 1 once it has finished.
            m_logoAnim.PlayAnim(0, false);
        }

        /// <summary>
        /// This is invoked when we pop the screen off the screen stack.
        /// </summary>
        public override void Stop()
        {
            World.Instance.Remove(m_logoAnim);
            World.Instance.Remove(m_inAssociationWith);

            // make sure to stop the music (so that it doesn't keep playing after the logo sequence)
            World.Instance.SoundManager.Stop("LogoMusic", this, SoundManager.AudioStopOptions.Immediate);

            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.A, OnButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.X, OnButtonDown, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.B, OnButtonDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Escape, OnKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Enter, OnKeyDown, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Microsoft.Xna.Framework.Input.Keys.Space, OnKeyDown, this);

            // The texture and sprite references are cleared before the cutscene content slot is
            // unloaded further down. Nothing should touch m_logoAnim after this point, because
            // Update checks it for null.
            m_logoAnim.SpriteObject.SpriteSheetTexture = null;
            m_logoAnim.SpriteObject = null;
            m_logoAnim = null;
            m_inAssociationWith = null;

            // Make sure that this content slot is cleared. Next screen may need all of the ram that
            // we are wasting right now.
            World.Instance.UnloadContentSlot(TBSGameManager.CutsceneContentSlot);

            base.Stop();
        }

        /// <summary>
        /// See IGroupMotion.Update
        /// </summary>
        /// <param name="aTime">
        /// A <see cref="GameTime"/>
        /// </param>
        public override void Update(GameTime aTime)
        {
            // base.Update runs first. The music check then runs before the animation checks on
            // every frame.
            base.Update(aTime);

            // NOTE: This should be checked before the Pss2, or the Pss1 animations to prevent lag.
            if (!m_bMusicStarted &&
                !World.Instance.SoundManager.IsPlaying( "LogoMusic", this ))
            {
                World.Instance.SoundManager.PlayMusic("LogoMusic", this);
            }
            else
            {
                m_bMusicStarted = true;
            }

            // The animated logo MUST not be null before continuing!
            if( m_logoAnim!=null && m_logoAnim.SpriteObject!=null)
            {
                // UpdateGameCamera is called every frame as long as the sprite has a camera.
                // LogoActor.Update does the same.
                if (m_logoAnim.SpriteObject.Camera != null)
                {
                    m_logoAnim.SpriteObject.Camera.UpdateGameCamera();
                }


                if( !m_bPhase2 )
                {
                    if (m_logoAnim.IsAtEndOfAnim())
                    {
                        m_bPhase2 = true;
                        // The label sits 100 units below the top-centre dock. It starts fully
                        // transparent and fades to white over 0.333 seconds.
                        m_inAssociationWith.ClientPosition = new Vector2(0, 100.0f);
                        World.Instance.Add(m_inAssociationWith, "UI");
                        m_inAssociationWith.Visible = true;
                        m_inAssociationWith.Color = new Color(0, 0, 0, 0);
                        m_inAssociationWith.ChangeColorTo(Color.White, 0.333f, true);
                        m_logoAnim.PlayAnim(1, false);
                    }
                }
                else
                {
                    // The frame number of animation 1 controls when the label is hidden. From
                    // frame 80 on it stays invisible.
                    int nFrame = m_logoAnim.SpriteObject.GetCurrentAnim().GetFrame();
                    
                    // should the Text "In Association Wih" Fade out?
                    if (nFrame >= 80)
                    {
                        m_inAssociationWith.Visible = false;
                    }

                    if (m_logoAnim.IsAtEndOfAnim())
                    {
                        // When animation 1 ends it moves to the main screen by the same path that
                        // skipping uses.
                        Continue(false);
                    }
                }                
            }
        }

        /// <summary>
        /// Called when we want to stop the logo, and head to the started screen.
        /// </summary>
        /// <param name="bSkip">
        /// True if we should skip the logo animation.
        /// </param>
        private void Continue(bool bSkip)
        {
            // bSkip is ignored, so finishing the logo and skipping it lead to the same result.
            World.Instance.GameManager.MoveToMainScreen();
        }

        /// <summary>
        /// Called when the player pushes a button on a gamepad.
        /// </summary>
        /// <param name="b">
        /// The button that was pushed down.
        /// </param>
        /// <param name="controllerIndex">
        /// The player indec of the controller.
        /// </param>
        private void OnButtonDown(object sender, InputManager.GamePadButton b, int controllerIndex)
        {
            Continue(true);
        }

        /// <summary>
        /// Called when a keyboard key is pressed ( if we are not deleting the
        /// keyhandler for is screen ).
        /// </summary>
        /// <param name="k">
        /// The key.
        /// </param>
        private void OnKeyDown(object sender, Microsoft.Xna.Framework.Input.Keys k)
        {
            Continue(true);
        }

        /// <summary>
        /// Called when a mouse button is pressed. This will only be called if
        /// you call World.Instance.EnableMouseCallbacks().
        /// </summary>
        /// <param name="screenCoordinates">
        /// The cordinates of the mouse cursor on the screen.
        /// </param>
        /// <param name="mouseButton">
        /// The button that was pushed.
        /// </param>
        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // skip the logo screen
            Continue(true);
            // Returning true marks the mouse press as handled.
            return true;
        }

        /// <summary>
        /// Called when a touch screen is pressed. This will only be called if you have called
        /// World.Instance.EnableTouchCallbacks().
        /// </summary>
        /// <param name="id">
        /// The id of the finger that touched the screen. This is used for tracking the finger.
        /// </param>
        /// <param name="screenCoordinates">
        /// The screen coordinates that the person touched.
        /// </param>
        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // skip the logo screen
            Continue(true);
            return true;
        }

        /// <summary>
        /// Derieved class of Sprite Actor used to play the logo.
        /// </summary>
        private class LogoActor : SpriteActor
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public LogoActor()
                : base()
            {
                // The logo animation is loaded into the cutscene content slot, and ScreenLogo.Stop
                // unloads that slot.
                LoadUncachedASEFile( @"Anims\CUTSCENES\SELREVEX_Logo.ase", TBSGameManager.CutsceneContentSlot );
                BlendEnable = false;
            }

            /// <summary>
            /// See IGroupMotion.AddedToWorld
            /// </summary>
            public override void AddedToWorld()
            {
                base.AddedToWorld();

                if (SpriteObject != null)
                {
                    // We have to Advance anime by zero so that the camera will be updated!!!
                    // This is a bug in the Camera move.
                    SpriteObject.AdvanceAnim(0.0f);

                    // Safety
                    if (SpriteObject.Camera != null)
                    {
                        SpriteObject.Camera.UpdateGameCamera();
                    }
                }
            }

            /// <summary>
            /// See IGroupMotion.Update
            /// </summary>
            /// <param name="aTime">
            /// A <see cref="GameTime"/>
            /// </param>
            public override void Update(GameTime aTime)
            {
                base.Update(aTime);

                // The animated logo MUST not be null before continuing!
                if (SpriteObject != null)
                {
                    if (SpriteObject.Camera != null)
                    {
                        SpriteObject.Camera.UpdateGameCamera();
                    }
                }
            }
        }

    }
}
