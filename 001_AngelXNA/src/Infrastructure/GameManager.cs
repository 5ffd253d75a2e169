using System;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace AngelXNA.Infrastructure
{
    /// <summary>
    /// Class that defines a collection of screens, including which screen is 
    /// rendered at any given time, and also the stack of dialogs shown over it
    /// </summary>
    public class GameManager : Renderable, Messaging.IMessageListener
    {
        protected bool m_bLockDialogs;
        protected List<UI.Screen> m_screens = new List<UI.Screen>();
        protected Stack<UI.Dialog> m_dialogs = new Stack<UI.Dialog>(5);
        protected Storage.ISaveDevice m_saveDevice;
        protected Storage.CloudSaveDevice m_cloudSaveDevice;
        protected SignedInGamer m_activatedGamer;
        protected List<UI.Dialog> m_deferredAddDialogs = new List<UI.Dialog>(2);

        /// <summary>
        /// The currently displayed screen
        /// </summary>
        protected int m_curScreen = -1;

        /// <summary>
        /// The next screen
        /// </summary>
        protected int m_nextScreen = -1;

        /// <summary>
        /// The previously displayed screen
        /// </summary>
        protected int m_prevScreen = -1;

        /// <summary>
        /// Gets the save device currently associated with this game.
        /// </summary>
        public Storage.ISaveDevice SaveDevice { get { return m_saveDevice; } }

        /// <summary>
        /// Gets the cloud drive associated with this game.
        /// </summary>
        public Storage.CloudSaveDevice CloudSaveDevice 
        { 
            get
            {
                if (m_cloudSaveDevice == null)
                    m_cloudSaveDevice = new Storage.CloudSaveDevice();
                return m_cloudSaveDevice;
            }
        }

        /// <summary>
        /// Gets or sets the location on the disk where we store save games.
        /// </summary>
        public string SavePath { get; set; }

        /// <summary>
        /// Gets whether the gamer service has been initialized.
        /// </summary>
        public bool IsGamerServiceInitialized
        {
            get { return GamerServicesDispatcher.IsInitialized; }
        }

        protected List<SignedInGamer> m_signingOutGamers = new List<SignedInGamer>();

        protected Storage.ISaveDevice[] m_playerSaveDevices = new Storage.ISaveDevice[ 4 ];

        /// <summary>
        /// Constructor
        /// </summary>
        public GameManager()
        {
            Messaging.Switchboard.Instance.Subscribe(typeof(AngelXNA.UI.Message_ScreenChange), this);
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(PlayerSignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(PlayerSignedOut);
        }

        /// <summary>
        /// Initializes the gamer service on Steam
        /// </summary>
        public void InitGamerService()
        {
            if (GamerServicesDispatcher.IsInitialized)
                return;

            GamerServicesDispatcher.WindowHandle = World.Instance.Game.Window.Handle;
            InitGamerServiceHelper(this);
        }

        private bool m_initGamerServiceStarted = false;

        private static bool m_bUpdateErrorLogged;

        private void InitGamerServiceHelper(object state)
        {
            try
            {
                lock (this)
                {
                    m_initGamerServiceStarted = true;
                    GamerServicesDispatcher.Initialize(World.Instance.Game.Services);
                    m_initGamerServiceStarted = false;
                }
            }
            catch (GameUpdateRequiredException)
            {
                ((AngelGame)World.Instance.Game).TitleUpdate();
            }
            catch
            {
                // This exception is taken from gamer services dispatcher. 
                // This is raised when Steam isn't used. It should probably be more specific,
                // but there doesn't seem to be any way to know it wasn't raised because settings are
                // incorrect without knowing it was raised because Steam isn't up.
            }
        }

        /// <summary>
        /// Gets the signed in gamer for the given player index.
        /// </summary>
        /// <param name="index"></param>
        public static SignedInGamer GetSignedInGamer(PlayerIndex index)
        {
            return Gamer.SignedInGamers[index];
        }

        /// <summary>
        /// Basic update, just gives time to the current dialog
        /// </summary>
        /// <param name="aTime"></param>
        public override void Update(GameTime aTime)
        {
            try
            {
                if (GamerServicesDispatcher.IsInitialized)
                {
                    // Steam app id goes here
                    if (ManagedSteam.Steam.RestartAppIfNeeded(0u))
                    {
                        Exit();
                        World.Instance.Game.Exit();
                    }

                    if (ManagedSteam.Steam.Instance == null)
                    {
                        if (!m_bUpdateErrorLogged)
                        {
                            Util.SteamUtil.LogSteamError("WARNING: Steam client may have crashed, possible undefined steam behavior");
                            m_bUpdateErrorLogged = true;
                        }
                    }
                    else
                    {
                        Util.SteamUtil.Update();
                        GamerServicesDispatcher.Update();
                    }
                }
            }
            catch (GameUpdateRequiredException)
            {
                ((AngelGame)World.Instance.Game).TitleUpdate();
            }
            catch
            {
                // If steam crashes, this method will probably be alright, but the GamerWorks update will fail.
                // Unfortunately it also throws an undocumented exception if it isn't registered to steam, which
                // is not that unrealistic a scenario.
            }

            UpdateSigningOutGamers();
            
            UI.Dialog d = m_dialogs.Count > 0 ? m_dialogs.Peek() : null;
            if (d != null)
            {
                d.Update(aTime);
                m_bLockDialogs = true;
                while (d != null && d.IsDone())
                    d = RemoveDialog(d);
                m_bLockDialogs = false;
            }

            while (m_deferredAddDialogs.Count > 0)
            {
                UI.Dialog newDlg = m_deferredAddDialogs[ 0 ];
                m_deferredAddDialogs.RemoveAt(0);
                AddDialog(newDlg);
            }
        }

        private UI.Dialog RemoveDialog(UI.Dialog curDialog)
        {
            UI.Dialog newCurDialog = m_dialogs.Count > 0 ? m_dialogs.Peek() : null;
            if (curDialog == null || curDialog != newCurDialog)
                return null;

            curDialog.Stop();
            lock (m_dialogs)
            {
                m_dialogs.Pop();
            }

            if (m_dialogs.Count == 0 && m_curScreen >= 0 && m_curScreen < m_screens.Count)
            {
                m_screens[m_curScreen].Enabled = true;
                m_screens[m_curScreen].Unpause();
                curDialog = null;
            }
            else if (m_dialogs.Count > 0)
            {
                curDialog = m_dialogs.Peek();
                curDialog.Enabled = true;
#if NETFX_CORE
			    curDialog.Visible = true;
#else
                curDialog.Visible = true;
#endif
                curDialog.Unpause();
            }
            else
                curDialog = null;
            return curDialog;
        }

        private void UpdateSigningOutGamers()
        {
            lock (m_signingOutGamers)
            {
                for (int i = 0; i < m_signingOutGamers.Count; i++)
                {
                    if (m_signingOutGamers[i] == null)
                        continue;
                    SignedInGamer newGamer = null;
                    for (int t = 0; t < Gamer.SignedInGamers.Count; t++)
                    {
                        if (Gamer.SignedInGamers[t] == null)
                            continue;
                        if (Gamer.SignedInGamers[t].Gamertag == m_signingOutGamers[i].Gamertag)
                        {
                            newGamer = Gamer.SignedInGamers[t];
                            break;
                        }
                    }
                    if (newGamer == null)
                    {
                        HandleSignOut(m_signingOutGamers[i]);
                    }
                    else
                    {
                        // if the new signed in gamer is the activated gamer (which should generally be the case)
                        // update it
                        if (m_activatedGamer != null && m_activatedGamer.Gamertag == newGamer.Gamertag)
                            m_activatedGamer = newGamer;
                    }
                }
                m_signingOutGamers.Clear();
            }
        }

        private void HandleSignOut(SignedInGamer g)
        {
            if (g == null)
                return;
            // if the signed out gamer is the activated gamer, we need to deactivate it
            if (m_activatedGamer == g)
            {
                SetActivatedGamer(null);
            }
            // Release the player's save device
            int index = (int)g.PlayerIndex;
            if (index < 0 || index >= m_playerSaveDevices.Length)
                return;

            m_playerSaveDevices[index] = null;
        }

        /// <summary>
        /// Renders the current dialog
        /// </summary>
        /// <param name="aCamera"></param>
        /// <param name="aDevice"></param>
        public override void Render(Camera aCamera, GraphicsDevice aDevice)
        {
            UI.Dialog d = m_dialogs.Count > 0 ? m_dialogs.Peek() : null;
            if (d != null)
                d.Render(aCamera, aDevice);
        }

        /// <summary>
        /// Returns the current screen
        /// </summary>
        public UI.Screen GetCurrentScreen()
        {
            if (m_curScreen >= 0 && m_curScreen < m_screens.Count)
                return m_screens[m_curScreen];
            return null;
        }

        /// <summary>
        /// Returns the next screen
        /// </summary>
        public UI.Screen GetNextScreen()
        {
            if (m_nextScreen >= 0 && m_nextScreen < m_screens.Count)
                return m_screens[m_nextScreen];
            return null;
        }

        /// <summary>
        /// Returns the previous screen
        /// </summary>
        public UI.Screen GetPreviousScreen()
        {
            if (m_prevScreen >= 0 && m_prevScreen < m_screens.Count)
                return m_screens[m_prevScreen];
            return null;
        }

        public UI.Dialog GetCurrentDialog()
        {
            if (m_dialogs.Count > 0)
                return m_dialogs.Peek();
            else
                return null;
        }

        public virtual void ReceiveMessage(Messaging.Message message)
        {
            if (message is AngelXNA.UI.Message_ScreenChange)
                MoveTo((message as AngelXNA.UI.Message_ScreenChange).ScreenName);
        }

        /// <summary>
        /// Clears all dialogs - does NOT actually close them
        /// </summary>
        public void ClearAllDialogs()
        {
            foreach (UI.Dialog d in m_dialogs)
            {
                if (d != null)
                    d.Clear();
            }
        }

        /// <summary>
        /// Closes all dialogs
        /// </summary>
        public void CloseAllDialogs()
        {
            UI.Dialog d = m_dialogs.Count > 0 ? m_dialogs.Peek() : null;
            while (d != null)
                d = RemoveDialog(d);
        }

        /// <summary>
        /// Closes all dialogs until the restoreDialog is closed
        /// </summary>
        public void CloseDialogs(UI.Dialog restoreDialog)
        {
            UI.Dialog d = m_dialogs.Count > 0 ? m_dialogs.Peek() : null;
            bool bClosedDialog = false;
            while (d != null && !bClosedDialog)
            {
                bClosedDialog = restoreDialog == d;
                d = RemoveDialog(d);
            }
        }

        /// <summary>
        /// Moves to the screen with the given name
        /// </summary>
        /// <param name="input"></param>
        [AngelXNA.Infrastructure.Console.ConsoleMethod]
        public void MoveTo(string input)
        {
            int i = GetScreenIndex(input);
            MoveTo(i);
        }

        /// <summary>
        /// Moves to the next screen
        /// </summary>
        [AngelXNA.Infrastructure.Console.ConsoleMethod]
        public void MoveForwards()
        {
            if (m_curScreen >= 0 && m_curScreen < m_screens.Count - 1)
                MoveTo(m_curScreen + 1);
        }

        /// <summary>
        /// Moves to the previous screen
        /// </summary>
        [AngelXNA.Infrastructure.Console.ConsoleMethod]
        public void MoveBackwards()
        {
            if (m_curScreen > 0)
                MoveTo(m_curScreen - 1);
        }

        /// <summary>
        /// Moves to any page
        /// </summary>
        /// <param name="iPage"></param>
        public virtual void MoveTo(int iPage)
        {
            if (iPage >= 0 && iPage < m_screens.Count)
            {
                CloseAllDialogs();

                m_bLockDialogs = true;

                m_prevScreen = m_curScreen;
                m_nextScreen = iPage;

                // Clears out the current screen
                if (m_curScreen >= 0 && m_curScreen < m_screens.Count)
                {
                    m_screens[m_curScreen].Stop();
                    World.Instance.Remove(m_screens[m_curScreen]);
                }

                // Starts the next screen
                m_screens[iPage].Enabled = true;
#if NETFX_CORE
				m_screens[iPage].Visible = true;
#else
                m_screens[iPage].Visible = true;
#endif
                m_curScreen = iPage;
                m_screens[iPage].Start();
                World.Instance.Add(m_screens[iPage]);

                if (m_dialogs.Count > 0)
                {
                    m_screens[iPage].Enabled = false;
                    m_screens[iPage].Pause();
                }

                m_nextScreen = -1;
                m_prevScreen = -1;

                m_bLockDialogs = false;
            }
        }

        /// <summary>
        /// Restarts the current screen
        /// </summary>
        [AngelXNA.Infrastructure.Console.ConsoleMethod]
        public void Restart()
        {
            if (m_curScreen >= 0 && m_curScreen < m_screens.Count)
            {
                CloseAllDialogs();
                m_screens[m_curScreen].Stop();
                World.Instance.Remove(m_screens[m_curScreen]);
                m_screens[m_curScreen].Start();
                World.Instance.Add(m_screens[m_curScreen]);
            }
        }

        /// <summary>
        /// Moves the world's game manager to the screen with the given name
        /// </summary>
        [AngelXNA.Infrastructure.Console.ConsoleMethod]
        public static void Screen(string input)
        {
            if (World.Instance.GameManager != null)
                World.Instance.GameManager.MoveTo(input);
        }

        /// <summary>
        /// Gets a screen by name.
        /// </summary>
        public UI.Screen GetScreen(string screenName)
        {
	        for (int i = 0; i < m_screens.Count; ++i)
	        {
		        UI.Screen screen = m_screens[i];
		        if (screen != null && screen.Name == screenName)
			        return screen;
	        }
	        return null;
        }

        /// <summary>
        /// Gets a screen's index by name.
        /// </summary>
        protected int GetScreenIndex(string screenName)
        {
	        for (int i = 0; i < m_screens.Count; ++i)
	        {
		        UI.Screen screen = m_screens[i];
		        if (screen != null && screen.Name == screenName)
			        return i;
	        }
	        return -1;
        }

        /// <summary>
        /// Shuts down the screens
        /// </summary>
        public virtual void Exit()
        {
            if (m_curScreen >= 0 && m_curScreen < m_screens.Count)
            {
                CloseAllDialogs();
                m_screens[m_curScreen].Stop();
                m_curScreen = -1;
            }
        }

        /// <summary>
        /// Adds a dialog to the dialogs and ensures that it starts immediately
        /// </summary>
        /// <param name="d"></param>
        public void AddDialog(UI.Dialog d)
        {
            if (d == null)
                return;

            // If dialogs are locked (can't add a dialog during an update)
            if (m_bLockDialogs)
            {
                m_deferredAddDialogs.Add(d);
                return;
            }

            bool bShowScreen = false;

            lock (m_dialogs)
            {
                // Remove any dialogs scheduled to be removed
                UI.Dialog curDialog = m_dialogs.Count > 0 ? m_dialogs.Peek() : null;
                while (curDialog != null && curDialog.IsDone())
                {
                    curDialog.Stop();
                    lock (m_dialogs)
                    {
                        m_dialogs.Pop();
                    }
                    if (m_dialogs.Count == 0 && m_curScreen >= 0 && m_curScreen < m_screens.Count)
                    {
                        bShowScreen = true;
                        curDialog = null;
                    }
                    else if (m_dialogs.Count > 0)
                        curDialog = m_dialogs.Peek();
                    else
                        curDialog = null;
                }

                UI.Dialog prevDialog = m_dialogs.Count > 0 ? m_dialogs.Peek() : null;
                if (prevDialog != null)
                {
                    prevDialog.Enabled = false;
                    if (!d.DisplayExistingDialogs)
					    prevDialog.Visible = false;
                    prevDialog.Pause();
                }
                else if (m_curScreen >= 0 && m_curScreen < m_screens.Count && !bShowScreen)
                {
                    m_screens[m_curScreen].Enabled = false;
                    m_screens[m_curScreen].Pause();
                }

                m_dialogs.Push(d);
            }

            d.Enabled = true;
#if NETFX_CORE
			d.Visible = true;
#else
            d.Visible = true;
#endif
            d.Start();
        }

        public void AddDialogDeferred(UI.Dialog d)
        {
            if (d == null)
                return;

            m_deferredAddDialogs.Add(d);
        }

        public bool HasDialog(Type dlgType)
        {
            for (int i = 0; i < m_dialogs.Count; i++)
                if (dlgType.IsInstanceOfType(m_dialogs.ElementAt(i)))
                    return true;

            for (int j = 0; j < m_deferredAddDialogs.Count; j++)
                if (dlgType.IsInstanceOfType(m_deferredAddDialogs.ElementAt(j)))
                    return true;

            return false;
        }

        public UI.Dialog GetDialog(Type dlgType)
        {
            for (int i = 0; i < m_dialogs.Count; i++)
                if (dlgType.IsInstanceOfType(m_dialogs.ElementAt(i)))
                    return m_dialogs.ElementAt(i);
            return null;
        }

        /// <summary>
        /// Connect to a generic save device.
        /// </summary>
        public void RequestSaveDevice()
        {
            if (m_saveDevice != null)
                return;
            
            m_saveDevice = new Storage.PCSaveDevice(SavePath);
            OnSaveDeviceConnected(m_saveDevice, EventArgs.Empty);
        }

        public Storage.ISaveDevice GetPlayerSaveDevice(PlayerIndex player)
        {
            return m_saveDevice;
        }


        /// <summary>
        /// Connect to a player-specific save device on the specified player.
        /// If the player's save device is already connected, this has no effect.
        /// </summary>
        public void RequestPlayerSaveDevice(PlayerIndex player)
        {
            RequestPlayerSaveDevice(player, false);
        }

        public void RequestPlayerSaveDevice(PlayerIndex player, bool bForceNew)
        {
            if (bForceNew)
                m_saveDevice = null;
            RequestSaveDevice();
        }

        #region SaveDevice Event Handlers
        /// <summary>
        /// Save device connected event handler.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnSaveDeviceConnected(object sender, EventArgs e)
        {
        }

        protected virtual void OnSaveDeviceSelectorCanceled(object sender, Storage.SaveDeviceEventArgs e)
        {
        }

        protected virtual void OnSaveDeviceReselectorClosed(object sender, Storage.SaveDevicePromptEventArgs e)
        {
        }

        /// <summary>
        /// Save device disconnected event handler.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnSaveDeviceDisconnected(object sender, Storage.SaveDeviceEventArgs e)
        {
        }

        /// <summary>
        /// Player save device disconnected event handler.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnPlayerSaveDeviceDisconnected(object sender, Storage.SaveDeviceEventArgs e)
        {
        }
        #endregion

        private void SetupSaveDeviceEvents(Storage.SaveDevice sd)
        {
            if (sd == null)
                return;

            sd.DeviceSelected += new EventHandler<EventArgs>(OnSaveDeviceConnected);
            sd.DeviceSelectorCanceled += new EventHandler<Storage.SaveDeviceEventArgs>(OnSaveDeviceSelectorCanceled);
            sd.DeviceReselectPromptClosed += new EventHandler<Storage.SaveDevicePromptEventArgs>(OnSaveDeviceReselectorClosed);

            // We can further specify what happens when the device is disconnected
            if (sd is Storage.PlayerSaveDevice)
                sd.DeviceDisconnected += new EventHandler<Storage.SaveDeviceEventArgs>(OnPlayerSaveDeviceDisconnected);
            else
                sd.DeviceDisconnected += new EventHandler<Storage.SaveDeviceEventArgs>(OnSaveDeviceDisconnected);
        }

        private void PlayerSignedIn(object sender, SignedInEventArgs e)
        {
            if (e == null || e.Gamer == null)
                return;

            lock (m_signingOutGamers)
            {
                for (int i = 0; i < m_signingOutGamers.Count; i++)
                {
                    if (m_signingOutGamers[i] != null && m_signingOutGamers[i].Gamertag == e.Gamer.Gamertag)
                    {
                        // Update activated gamer
                        if (m_activatedGamer != null && m_activatedGamer.Gamertag == e.Gamer.Gamertag)
                            m_activatedGamer = e.Gamer;
                        m_signingOutGamers.RemoveAt(i--);
                    }
                }
            }
        }

        private void PlayerSignedOut(object sender, SignedOutEventArgs e)
        {
            if (e == null || e.Gamer == null)
                return;

            lock (m_signingOutGamers)
            {
                m_signingOutGamers.Add(e.Gamer);
            }
        }

        /// <summary>
        /// Signs the first player in; returns true if the player is already signed in.
        /// </summary>
        /// <returns></returns>
        public virtual bool SignIn()
        {
            if (IsProfileSignedIn())
                return true;

            Util.Platform.Instance.ShowSignIn(1, false);

            return IsProfileSignedIn();
        }

        /// <summary>
        /// Gets whether profiles are signed in locally.
        /// </summary>
        /// <returns></returns>
        public bool IsProfileSignedIn()
        {
            return Gamer.SignedInGamers.Count > 0;
        }

        /// <summary>
        /// Gets the first signed in gamer.
        /// Warning: This may not be particularly robust - should probably use the "signed in gamers" methods instead to verify smth, but this works for max 1 gamer.
        /// </summary>
        /// <returns></returns>
        public SignedInGamer GetFirstSignedInGamer()
        {
            if (m_activatedGamer != null && !m_activatedGamer.IsDisposed)
                return m_activatedGamer;
            else
            {
                foreach (SignedInGamer sg in Gamer.SignedInGamers)
                    if (sg != null)
                        return sg;
            }
            return null;
        }

        public SignedInGamer GetActivatedGamer()
        {
            return m_activatedGamer;
        }

        public void SetActivatedGamer(SignedInGamer sg)
        {
            if (m_activatedGamer != sg)
            {
                m_activatedGamer = sg;
                OnGamerActivated(sg);
            }
        }

        public virtual void OnGamerActivated(SignedInGamer sg)
        {

        }

        /// <summary>
        /// Gets whether players are signed into to Live.
        /// </summary>
        /// <returns></returns>
        public bool IsProfileSignedInOnline()
        {
            if (m_activatedGamer != null)
                return m_activatedGamer.IsSignedInToLive && m_activatedGamer.Privileges.AllowOnlineSessions && !m_activatedGamer.IsGuest;
            else
            {
                foreach (SignedInGamer sg in Gamer.SignedInGamers)
                    if (sg != null && sg.IsSignedInToLive && sg.Privileges.AllowOnlineSessions)
                        return true;
                return false;
            }
        }

        public GamerServicesComponent GetGamerServicesComponent()
        {
            if (World.Instance.Game == null)
                return null;

            for (int i = 0; i < World.Instance.Game.Components.Count; i++)
            {
                if (World.Instance.Game.Components[i] is GamerServicesComponent)
                    return World.Instance.Game.Components[i] as GamerServicesComponent;
            }
            return null;
        }

        public virtual void MoveToMainScreen()
        {
        }

        public virtual string GetPartnerToken()
        {
            return null;
        }

        public override void OnGraphicsDeviceReset()
        {
            base.OnGraphicsDeviceReset();

            foreach (UI.Dialog dlg in m_dialogs)
	        {
                if (dlg != null && !dlg.IsDone())
                    dlg.OnGraphicsDeviceReset();
	        }
        }
    }
}
