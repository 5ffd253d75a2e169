/*
 * Plays a cutscene on a screen that first runs a loading pass and then plays a single sprite
 * animation. Start fades the music out and hands control to LoadingDisplay. BkgdLoadWork runs as
 * the load step, and BkgdLoadCompleted finishes starting the screen, resets the volume, plays the
 * animation and binds the skip keys and buttons. While loading, Update and Render do nothing. Stop
 * aborts a pending load, unbinds the same inputs, unloads the cutscene content slot and drops the
 * animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AngelXNA;
using AngelXNA.Actors;
using AngelXNA.Input;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

using TBS.ScriptCommands;

using TBS.Properties;

namespace TBS
{
    /// <summary>
    /// Draws its sprite directly at unit scale, bypassing the base actor's rendering whenever a
    /// sprite exists.
    /// </summary>
    public class CutsceneSpriteActor : SpriteActor
    {
        public CutsceneSpriteActor()
            : base()
        {
        }

        public CutsceneSpriteActor(AnimStateMachine animSM)
            : base(animSM)
        {
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            // no shader effects
            if (SpriteObject == null)
            {
                base.Render(aCamera, aDevice);
            }
            else
            {
                SpriteObject.Render(aCamera, aDevice, Position, new Vector2(1, 1));
            }
        }
    }

    public class ScreenCutscene : Screen
    {
        /// <summary>
        /// One skip dialog shared by every cutscene screen.
        /// </summary>
        internal static DialogSkipCutscene s_skipDlg = new DialogSkipCutscene();

        protected CutsceneSpriteActor m_anim;

        public CutsceneSpriteActor Anim
        {
            get { return m_anim; }
        }

        public ScreenCutscene()
        {

        }

        public override void Start()
        {
            float vol = World.Instance.SoundManager.GetVolume("Music");
            // Fades music from its current volume to 0 over 0.3 seconds while loading.
            World.Instance.SoundManager.FadeVolume("Music", vol, 0, 0.3f);

            TBSGameManager.SetLoadingText();
            LoadingDisplay.Instance.ClearDisplay = true;
            LoadingDisplay.Instance.BackgroundImageName = null;
            // base.Start is held back until the load completes, in BkgdLoadCompleted.
            LoadingDisplay.Instance.DoLoad += BkgdLoadWork;
            LoadingDisplay.Instance.OnLoadCompleted += BkgdLoadCompleted;
            LoadingDisplay.Instance.StartLoad();
        }

        /// <summary>
        /// Load-step hook for subclasses; it does nothing here.
        /// </summary>
        protected virtual void BkgdLoadWork( Object sender, EventArgs e )
        {

        }

        protected virtual void BkgdLoadCompleted(object sender, EventArgs e)
        {
            base.Start();

            // All sound is cut and music volume is reset to the user's option, undoing the fade
            // from Start.
            World.Instance.SoundManager.StopAll(SoundManager.AudioStopOptions.Immediate);
            World.Instance.SoundManager.SetVolume("Music", TBSOptionsLocalDevice.Instance.MusicVolume);

            if (m_anim != null)
            {
                // m_anim stays null unless a subclass sets it; Update and Render then skip it.
                m_anim.PlayAnim(0, false);
            }

            World.Instance.Camera.Position = new Vector3(0, 0, 50);
            // Start, Back, Space, Escape and Enter all open the skip dialog; Stop removes these
            // same five bindings.
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Start, OnButton, this);
            InputManager.Instance.AssignOnButtonDownDelegate(InputManager.GamePadButton.Back, OnButton, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Space, OnKey, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Escape, OnKey, this);
            InputManager.Instance.AssignOnKeyDownDelegate(Keys.Enter, OnKey, this);
        }

        public override void Stop()
        {
            // Stopping during the load aborts it.
            if (LoadingDisplay.Instance.IsActive)
            {
                LoadingDisplay.Instance.AbortLoad();
            }
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Start, OnButton, this);
            InputManager.Instance.RemoveOnButtonDownDelegate(InputManager.GamePadButton.Back, OnButton, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Space, OnKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Escape, OnKey, this);
            InputManager.Instance.RemoveOnKeyDownDelegate(Keys.Enter, OnKey, this);

            base.Stop();

            World.Instance.Camera.Position = new Vector3(0, 0, 50);

            // Content loaded for the cutscene is released here, and the animation reference is
            // dropped.
            World.Instance.UnloadContentSlot(TBSGameManager.CutsceneContentSlot);

            m_anim = null;
        }

        protected virtual void OnButton(Object o, InputManager.GamePadButton b, int controllerIndex)
        {
            // we shouldn't be here... we're not enabled
            if ( !Enabled )
            {
                return;
            }
            World.Instance.GameManager.AddDialog(s_skipDlg);
        }

        protected virtual void OnKey(Object o, Keys k)
        {
            if (!Enabled)
            {
                return;
            }
            World.Instance.GameManager.AddDialog(s_skipDlg);
        }

        public override void Update(GameTime aTime)
        {
            // Nothing updates while loading. After that the animation updates only while the
            // screen is enabled, and the sprite's own camera, if it has one, is refreshed each
            // frame.
            if (LoadingDisplay.Instance.IsActive)
            {
                return;
            }
            base.Update(aTime);

            if (!Enabled || m_anim == null || m_anim.SpriteObject == null)
            {
                return;
            }
            m_anim.Update(aTime);
            // m_anim is checked again after its Update before its sprite camera is used.
            if (m_anim != null && m_anim.SpriteObject != null && m_anim.SpriteObject.Camera != null)
            {
                m_anim.SpriteObject.Camera.UpdateGameCamera();
            }
        }

        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            if (LoadingDisplay.Instance.IsActive)
            {
                return;
            }
 	        if (m_anim != null)
            {
                m_anim.Render(aCamera,aDevice);
            }
        }

        public override bool TouchDownEvent(int id, Vector2 screenCoordinates)
        {
            // can only tap out of enabled slides
            if (Enabled)
            {
                World.Instance.GameManager.AddDialog(s_skipDlg);
                return true;
            }

            return base.TouchDownEvent(id, screenCoordinates);
        }


        public override bool MouseDownEvent(Vector2 screenCoordinates, InputManager.MouseButton button)
        {
            // right click skips if we're enabled
            if (Enabled && 
                  button == InputManager.MouseButton.Right)
            {
                // Other mouse buttons, and any click while disabled, fall through to the base
                // screen.
                World.Instance.GameManager.AddDialog(s_skipDlg);
                return true;
            }

            return base.MouseDownEvent( screenCoordinates, button);
        }

    }
}
