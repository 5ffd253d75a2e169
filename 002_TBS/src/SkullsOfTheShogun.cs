/*
 * Hosts the game inside a XAML Windows app and drives it frame by frame. Launch or protocol
 * activation builds the main page, runs the game on it, and starts a zero-interval dispatcher
 * timer whose tick steps the game once. Window size and activation events decide two things:
 * whether rendering is suspended and music muted, and whether a pause dialog is added when the
 * window loses focus. The settings charm adds commands, one of which opens a reusable popup
 * flyout. For the share contract, the share request hides the cursor and current dialog, and a
 * deferred provider saves the back buffer as a JPEG. Any of three paths then sets
 * m_bScreenshotComplete: the provider, reactivation, or a timeout; the tick then restores what was
 * hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Infrastructure.Storage;
using AngelXNA.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using TBS.Properties;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI.ApplicationSettings;
using Windows.UI.Core;
using Windows.UI.Notifications;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media.Animation;

namespace TBS
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public sealed partial class SkullsOfTheShogun : Windows.UI.Xaml.Application
    {
        /// <summary>
        /// Created in CommonLaunch; ScreenShot, OnWinSizeChanged and the timer tick all dereference
        /// it, so they rely on launch having run first.
        /// </summary>
        private ClientGame m_game;
        /// <summary>
        /// Fires as often as the dispatcher allows, because its interval is zero; each tick is one
        /// game step.
        /// </summary>
        private Windows.UI.Xaml.DispatcherTimer dispatcherTimer;

        /// <summary>
        /// -1 means the share timeout is not counting. Each share request sets it to 0, and the
        /// tick then adds World.Instance.GetDT() to it while sharing.
        /// </summary>
        private float m_deactiveTimer = -1;
        /// <summary>
        /// Created on the first settings command and reused afterwards, so its Closed handler is
        /// attached only once.
        /// </summary>
        private Popup m_settingsPopup;
        private Win8SettingsFlyout m_settingsPane;
        /// <summary>
        /// True while the window is too narrow or taller than wide. The tick then skips game steps.
        /// </summary>
        private bool m_bSuspendRendering;

        /// <summary>
        /// Records that a deactivation has already been handled, so repeated deactivations add at
        /// most one pause dialog until reactivation clears it.
        /// </summary>
        private bool m_bPaused;

        /// <summary>
        /// Set by the share request. Together with m_bScreenshotComplete it tells the tick when to
        /// restore the hidden cursor and dialog.
        /// </summary>
        private bool m_bSharing;
        private bool m_bScreenshotComplete;
        /// <summary>
        /// Visibility values saved just before sharing hides the dialog and cursor; the tick writes
        /// them back.
        /// </summary>
        private bool m_bOldDlgVis;
        private bool m_bOldMouseVis;

        /// <summary>
        /// Initializes the singleton application object.  This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public SkullsOfTheShogun()
        {
            // Loads the XAML-defined application resources before any handlers are attached.
            InitializeComponent();
            this.Suspending += new SuspendingEventHandler(OnSuspending);
        }

       

        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used when the application is launched to open a specific file, to display
        /// search results, and so forth.
        /// </summary>
        /// <param name="args">Details about the launch request and process.</param>
        protected override void OnLaunched(Windows.ApplicationModel.Activation.LaunchActivatedEventArgs args)
        {           
            // Launch arguments are passed on so a multiplayer session id in them can be picked up.
            this.CommonLaunch(args, args.Arguments);
        }

        protected override void OnActivated(IActivatedEventArgs args)
        {
            // Only protocol activation is handled; every other activation kind is ignored.
            switch (args.Kind)
            {
                case ActivationKind.Protocol:

                    // If the app was running or suspended, the window and game already exist and
                    // CommonLaunch would build a second ClientGame. Only cold starts launch here,
                    // and they pass no arguments, so no session id is parsed.
                    if (args.PreviousExecutionState != ApplicationExecutionState.Running
                        && args.PreviousExecutionState != ApplicationExecutionState.Suspended)
                    { 
                        CommonLaunch(args, null);
                    }
                    break;
            }
        }

        private void CommonLaunch(IActivatedEventArgs args, string strArgs)
        {
            // Restricts rotation to the two landscape orientations.
            DisplayProperties.AutoRotationPreferences = (Windows.Graphics.Display.DisplayOrientations.Landscape | Windows.Graphics.Display.DisplayOrientations.LandscapeFlipped);
            
            ApplicationExecutionState previousExecutionState = args.PreviousExecutionState;

            try
            {
                // Clearing the live tile is best effort; a failure is swallowed so it cannot stop
                // the launch.
                TileUpdateManager.CreateTileUpdaterForApplication().Clear();
            }
            catch { }

            // The page becomes the window content before anything below runs, because MuteSound
            // and the size checks cast Window.Current.Content to MainPage.
            MainPage rootFrame = new MainPage();

            Window.Current.Content = rootFrame;

            Window.Current.Activate();

            // Uses the same rule as OnWinSizeChanged. A 700-wide window, or a 768x1024 portrait
            // one, starts suspended with the pause overlay shown and music muted. A 1366x768
            // window runs normally.
            if ((Window.Current.Bounds.Width <= 716.8f) || (Window.Current.Bounds.Width < Window.Current.Bounds.Height))
            {
                m_bSuspendRendering = true;

                ((MainPage)Window.Current.Content).PauseImage.Visibility = Windows.UI.Xaml.Visibility.Visible;
                ((MainPage)Window.Current.Content).PauseBackgroundRect.Visibility = Windows.UI.Xaml.Visibility.Visible;

                MuteSound(true);
            }

            // Register an event handler for the window activated event
            Window.Current.Activated += OnWinActivated;

            // Register an event handler for the window size-changed event
            Window.Current.SizeChanged += OnWinSizeChanged;

            // Register an event handler for app settings requested
            try
            {
                // Each contract registration is in its own try, so one failing does not skip the
                // others or abort the launch.
                SettingsPane.GetForCurrentView().CommandsRequested += SettingsRequested;
            }
            catch { }

            // Register an event handler for the Share contract
            try
            {
                DataTransferManager.GetForCurrentView().DataRequested += new 
                    TypedEventHandler<DataTransferManager, DataRequestedEventArgs>(this.SkullsOfTheShogun_DataRequested);
            }
            catch { }

            // The dispatcher is handed to the framework before the game is created and run.
            Microsoft.Xna.Framework.Game.UIDispatcher = Window.Current.Dispatcher;

            // Song is given the page's media elements before the game starts, so music plays
            // through them.
            Song.MediaElements = rootFrame.MusicMediaElements;
            
            m_game = new ClientGame();
            // The Exiting handler is attached before Run, so an exit request is never missed.
            m_game.Exiting += m_game_Exiting;
            m_game.Run(rootFrame);

            // Runs after m_game.Run and writes into World.Instance.GameManager. Any failure there
            // is swallowed.
            this.InitAsyncGameLaunchParam(strArgs);


            this.dispatcherTimer = new Windows.UI.Xaml.DispatcherTimer();
            // A zero interval makes ticks as frequent as the dispatcher permits, giving the game
            // loop its frame rate.
            this.dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 0);
            this.dispatcherTimer.Tick += new EventHandler<object>(this.dispatcherTimer_Tick);
            this.dispatcherTimer.Start();

            DisplayProperties.LogicalDpiChanged += DisplayProperties_LogicalDpiChanged;
        }

        /// <summary>
        /// Pulls a session id out of a launch string. For "a?multiplayersession?id={abc}&amp;b=1",
        /// the search is case-insensitive, idx lands just after "id=", idx2 is at the '&amp;', and
        /// the id "{abc}" becomes "abc". Null or empty input, or no match, leaves the game manager
        /// untouched.
        /// </summary>
        private void InitAsyncGameLaunchParam(string args)
        {
            if (string.IsNullOrEmpty(args)) return;

            try
            {
                string startSearch = "multiplayersession?id=";
                int idx = args.IndexOf(startSearch, 0, args.Length, System.StringComparison.OrdinalIgnoreCase);
                if (idx >= 0)
                {
                    idx += startSearch.Length;
                    int idx2 = args.IndexOf("&", idx);
                    // With no following '&', the id runs to the end of the string.
                    if (idx2 < 0)
                        idx2 = args.Length;
                    string sessionId = args.Substring(idx, idx2 - idx);
                    // Braces are stripped only when both are present and the id has at least two
                    // characters, so "{}" becomes empty and "{x" is kept as is.
                    if (sessionId.Length >= 2 && sessionId[0] == '{' && sessionId[sessionId.Length - 1] == '}')
                        sessionId = sessionId.Substring(1, sessionId.Length - 2);

                    ((TBSGameManager)World.Instance.GameManager).AsyncLaunchSessionId = sessionId;
                }
                
            }
            catch {
                
            }
        }

       
        private void OnTermsOfUse(IUICommand command)
        {
            // Opens the page in the default handler; the launch is not awaited.
            Launcher.LaunchUriAsync(new Uri("http://go.microsoft.com/fwlink/?LinkID=257590"));
        }


        private void OnPrivacy(IUICommand command)
        {
            Launcher.LaunchUriAsync(new Uri("http://go.microsoft.com/fwlink/?LinkID=256618"));
        }

        /// <summary>
        /// Shows the settings flyout as a popup 500 wide and as tall as the window, on the same
        /// edge as the system settings pane. It is reused after the first call and its options are
        /// reread on each opening.
        /// </summary>
        private void OnSettingsCharm(IUICommand command)
        {
            try
            {
                // Find size of Window
                Rect tmp = Window.Current.Bounds;

                if (m_settingsPopup == null)
                {
                    // Create Popup
                    m_settingsPopup = new Popup();
                    m_settingsPopup.Closed += OnSettingsCharmClosed;

                    // Create Flyout
                    m_settingsPane = new Win8SettingsFlyout();
                }

                // Size Popup
                m_settingsPopup.Width = 500;
                m_settingsPopup.Height = tmp.Height;
                // Light dismiss is off, so tapping outside the popup does not close it.
                m_settingsPopup.IsLightDismissEnabled = false;

                // Animate Flyout
                m_settingsPopup.ChildTransitions = new TransitionCollection();

                PaneThemeTransition t = new PaneThemeTransition();
                // The slide-in transition comes from the same edge the popup is placed on.
                t.Edge = (SettingsPane.Edge == SettingsEdgeLocation.Right) ? EdgeTransitionLocation.Right : EdgeTransitionLocation.Left;

                m_settingsPopup.ChildTransitions.Add(t);

                // Create Content
                m_settingsPane.Width = m_settingsPopup.Width;
                m_settingsPane.Height = m_settingsPopup.Height;
                m_settingsPopup.Child = m_settingsPane;

                // Position popup on left/right
                m_settingsPopup.SetValue(Canvas.LeftProperty, (SettingsPane.Edge == SettingsEdgeLocation.Right) ? tmp.Width - m_settingsPopup.Width : 0);
                m_settingsPopup.SetValue(Canvas.TopProperty, 0);

                // Set IsOpen to true to open the popup
                m_settingsPopup.IsOpen = true;

                // Load settings
                m_settingsPane.ReadOptions();

                // Guide.IsVisible stays true while the flyout is open; OnSettingsCharmClosed sets
                // it back to false.
                Guide.IsVisible = true;
            }
            catch { }
        }

        private void OnSettingsCharmClosed(object sender, object e)
        {
            try
            {
                Guide.IsVisible = false;
            }
            catch { }
        }
        /// <summary>
        /// Runs each time the pane asks for commands and adds three entries. The first two labels
        /// go through UILabel.Xbox, while the settings label is used directly.
        /// </summary>
        private void SettingsRequested(SettingsPane s, SettingsPaneCommandsRequestedEventArgs e)
        {
            try
            {
                // Add Terms Of Use
                UICommandInvokedHandler cHandler = new UICommandInvokedHandler(OnTermsOfUse);
                SettingsCommand settingsCommand = new SettingsCommand("termsOfUseId", UILabel.Xbox(AllResources.UI_TERMSOFUSE), cHandler);
                e.Request.ApplicationCommands.Add(settingsCommand);

                // Add Privacy
                cHandler = new UICommandInvokedHandler(OnPrivacy);
                SettingsCommand settingsCommand2 = new SettingsCommand("privacyId", UILabel.Xbox(AllResources.UI_PRIVACY), cHandler);
                e.Request.ApplicationCommands.Add(settingsCommand2);

                // Add settings pane
                cHandler = new UICommandInvokedHandler(OnSettingsCharm);
                SettingsCommand settingsCommand3 = new SettingsCommand("settingsId", AllResources.UI_HELP_SETTINGS, cHandler);
                e.Request.ApplicationCommands.Add(settingsCommand3);
            }
            catch { }
        }

        /// <summary>
        /// Share requests are ignored while loading, so nothing is offered then. Otherwise the
        /// cursor and current dialog are hidden, their old visibility is saved, and the timeout
        /// counter starts from 0.
        /// </summary>
        private void SkullsOfTheShogun_DataRequested(Windows.ApplicationModel.DataTransfer.DataTransferManager sender, Windows.ApplicationModel.DataTransfer.DataRequestedEventArgs args)
        {
            if (LoadingDisplay.Instance.IsLoading) return;

            m_bSharing = true;
            m_bScreenshotComplete = false;

            m_bOldMouseVis = TBSMouseCursor.Instance.Visible;
            TBSMouseCursor.Instance.Visible = false;

            if (World.Instance.GameManager != null && World.Instance.GameManager.GetCurrentDialog() != null)
            {
                m_bOldDlgVis = World.Instance.GameManager.GetCurrentDialog().Visible;
                World.Instance.GameManager.GetCurrentDialog().Visible = false;
            }

            m_deactiveTimer = 0;

            try
            {
                args.Request.Data.Properties.Title = "Skulls of the Shogun!";
                args.Request.Data.Properties.Description = "http://www.game-site.example";
                args.Request.Data.SetText("Skulls of the Shogun!");
                args.Request.Data.Properties.FileTypes.Add("*.jpg");
                // The image is supplied lazily: DataProviderHandler runs only when a share target
                // asks for storage items.
                args.Request.Data.SetDataProvider(StandardDataFormats.StorageItems, DataProviderHandler);
            }
            catch
            {
                // If filling the request throws, the request is failed and sharing ends at once.
                args.Request.FailWithDisplayText("Failed");
                m_bSharing = false;
            }
        }

        /// <summary>
        /// The deferral keeps the share request open across the awaits below. It is completed on
        /// every path, including early return and swallowed exceptions.
        /// </summary>
        private async void DataProviderHandler(DataProviderRequest request)
        {
            DataProviderDeferral deferral = request.GetDeferral();

            try
            {
                byte[] bytes;
                int width, height;

                if (this.ScreenShot(out bytes, out width, out height))
                {
                    m_bScreenshotComplete = true;

                    ISaveDevice saveDevice = TBSGameManager.GetSaveDevice();
                    Windows.Storage.StorageFolder sharingFolder = Windows.Storage.ApplicationData.Current.LocalFolder;

                    // With no ready save device or less than 50000 bytes free, no data is given;
                    // the screenshot step has already counted as complete, so the timer restores
                    // visibility and ends sharing.
                    if(saveDevice == null || !saveDevice.IsReady || saveDevice.FreeSpace < 50000)
                    {
                        deferral.Complete();
                        return;
                    }

                    InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream();
                    stream.Seek(0);

                    BitmapEncoder encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, stream);

                    // Wide captures are scaled to 1366 wide with the aspect ratio kept. For
                    // example, 1920x1080 gives (1366/1920)*1080 = 768.375, which the cast
                    // truncates to 768.
                    if (width > 1366 && height > 0)
                    {
                        encoder.BitmapTransform.ScaledWidth = 1366;
                        encoder.BitmapTransform.ScaledHeight = (uint)((1366.0f / width) * height);
                        encoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Cubic;
                    }

                    // The pixel data is ScreenShot's tightly packed rows, four bytes per pixel,
                    // declared as Bgra8 with alpha ignored, at the current logical DPI.
                    encoder.SetPixelData(
                        BitmapPixelFormat.Bgra8,                    
                        BitmapAlphaMode.Ignore, 
                        (uint)width, (uint)height,
                        DisplayProperties.LogicalDpi, DisplayProperties.LogicalDpi, bytes);

                    await encoder.FlushAsync();

                    // Rewinds after encoding so the whole JPEG is read back into buffer2.
                    stream.Seek(0);
                    byte[] buffer2 = new byte[stream.Size];

                    await stream.AsStreamForRead((int)stream.Size).ReadAsync(buffer2, 0, (int)stream.Size);

                    // Wraps the encoded bytes as an IBuffer for WriteAsync.
                    Windows.Storage.Streams.IBuffer buf = WindowsRuntimeBuffer.Create(buffer2, 0, buffer2.Length, buffer2.Length);
                    
                    
                    // Every share overwrites the same file in local app data.
                    StorageFile file = await sharingFolder.CreateFileAsync("SkullsOfTheShogun.jpg", CreationCollisionOption.ReplaceExisting);

                    IRandomAccessStream fileStream = await file.OpenAsync(FileAccessMode.ReadWrite);
                    await fileStream.GetOutputStreamAt(0).WriteAsync(buf);
                    await fileStream.FlushAsync();

                    fileStream.Dispose();

                    // The file is fetched again by name and offered as the only storage item.
                    StorageFile file2 = await sharingFolder.GetFileAsync("SkullsOfTheShogun.jpg");

                    List<IStorageItem> bitmapItems = new List<IStorageItem>();

                    bitmapItems.Add(file2);

                    request.SetData(bitmapItems);
                }
            }
            catch { }

            // Reached after success and after any exception swallowed above; marking the
            // screenshot step complete lets the timer restore visibility and end sharing.
            m_bScreenshotComplete = true;
            deferral.Complete();
        }

        /// <summary>
        /// Copies the swap chain's first back buffer into a byte array. It returns false, with null
        /// bytes and zero size, when the device or swap chain is missing or when anything throws.
        /// </summary>
        private bool ScreenShot(out byte[] bytes, out int width, out int height)
        {
            GraphicsDevice graphicsDevice = this.m_game.GraphicsDevice;

            if (graphicsDevice == null || graphicsDevice.NativeDevice == null || graphicsDevice.NativeDevice.SwapChain == null)
            {
                bytes = null;
                width = 0;
                height = 0;
                return false;
            }
            
            try
            {
                // The copy and map run under a lock on World.Instance.Game.GraphicsDevice.
                lock (World.Instance.Game.GraphicsDevice)
                {
                    SharpDX.Direct3D11.Texture2D texture2D = graphicsDevice.NativeDevice.SwapChain.GetBackBuffer<SharpDX.Direct3D11.Texture2D>(0);
                    if (texture2D != null)
                    {
                        Texture2DDescription copyTextureDescription = texture2D.Description;
                        // A staging texture with CPU read access is made because Direct3D allows
                        // mapping for reading only on such resources, not on the back buffer
                        // itself.
                        copyTextureDescription.Usage = ResourceUsage.Staging;
                        copyTextureDescription.BindFlags = BindFlags.None;
                        copyTextureDescription.CpuAccessFlags = CpuAccessFlags.Read;

                        SharpDX.Direct3D11.Texture2D sourceTexture = new SharpDX.Direct3D11.Texture2D(graphicsDevice.NativeDevice.D3DDevice, copyTextureDescription);
                        if (sourceTexture != null)
                        {
                            graphicsDevice.D3DContext.CopyResource(texture2D, sourceTexture);

                            SharpDX.DataStream stream;
                            SharpDX.DataBox box = graphicsDevice.D3DContext.MapSubresource(sourceTexture, 0, 0, MapMode.Read, MapFlags.None, out stream);

                            width = sourceTexture.Description.Width;
                            height = sourceTexture.Description.Height;
                            // Assumes four bytes per pixel: a 1366-wide image gives 5464-byte
                            // rows, and any extra bytes in box.RowPitch are skipped.
                            int rowBytes = width * 4;
                            bytes = new byte[rowBytes * height];

                            // Each row is read from its pitch offset in the mapped data, so any
                            // row padding is skipped and the bytes are tightly packed.
                            for (int y = 0; y < height; y++)
                            {
                                stream.Position = (long)y * box.RowPitch;
                                stream.Read(bytes, y * rowBytes, rowBytes);
                            }

                            // The texture is unmapped before the staging copy is disposed.
                            graphicsDevice.D3DContext.UnmapSubresource(sourceTexture, 0);
                            sourceTexture.Dispose();
                            texture2D.Dispose();
                            return true;
                        }
                    }
                }
            }
            catch { }
          

            bytes = null;
            width = 0;
            height = 0;

            return false;
        }

        /// <summary>
        /// Pauses a running level when the window loses focus. With no game manager, during
        /// loading, or off the play screen, the flag is just cleared. The first deactivation adds a
        /// pause menu unless the level is already paused. Reactivation clears the flag but leaves
        /// any dialog in place.
        /// </summary>
        public void OnWinActivated(object sender, Windows.UI.Core.WindowActivatedEventArgs e)
        {
            if (World.Instance == null || World.Instance.GameManager == null)
            {
                m_bPaused = false;
                return;
            }

            ScreenPlayLevel playLevelScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;
            
            if (LoadingDisplay.Instance.IsActive || playLevelScreen == null) m_bPaused = false;
            else
            {
                if (e.WindowActivationState == CoreWindowActivationState.Deactivated)
                {
                    if (!m_bPaused)
                    {
                        if (!playLevelScreen.IsPaused())
                        {
                            // The pause menu gets a null player when there is no current player.
                            TBSPlayer player = playLevelScreen.GetCurrentPlayer() != null ? playLevelScreen.GetCurrentPlayer().TBSPlayer : null;

                            World.Instance.GameManager.AddDialog(DialogPauseMenu.Create(player, ScreenPlayLevel.InCampaignMode));
                        }
                        m_bPaused = true;
                    }
                }
                else if (m_bPaused) m_bPaused = false;
            }

            // Any activation other than deactivation, such as focus returning after the share UI,
            // marks the screenshot step done. This lets the tick restore the cursor and dialog
            // even if the provider never ran.
            if (e.WindowActivationState != CoreWindowActivationState.Deactivated) m_bScreenshotComplete = true;

        }

        /// <summary>
        /// Suspends rendering for narrow or portrait sizes and returns without touching the back
        /// buffer. Otherwise it resumes, unmutes, and resets the device with a back buffer no
        /// smaller than 1024x768. A 1280x720 window, for example, gets 1280x768.
        /// </summary>
        private void OnWinSizeChanged(object sender, Windows.UI.Core.WindowSizeChangedEventArgs e)
        {
            // These parameters are edited in place and handed back through Reset.
            PresentationParameters pp = m_game.GraphicsDevice.PresentationParameters;


            if ((e.Size.Width <= 716.8f) || (e.Size.Width < e.Size.Height))
            {
                m_bSuspendRendering = true;

                ((MainPage)Window.Current.Content).PauseImage.Visibility = Windows.UI.Xaml.Visibility.Visible;
                ((MainPage)Window.Current.Content).PauseBackgroundRect.Visibility = Windows.UI.Xaml.Visibility.Visible;

                MuteSound(true);
                return;
            }
            else
            {
                m_bSuspendRendering = false;

                ((MainPage)Window.Current.Content).PauseImage.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                ((MainPage)Window.Current.Content).PauseBackgroundRect.Visibility = Windows.UI.Xaml.Visibility.Collapsed;

                MuteSound(false);
            }
            
            
            // If we are on a screen smaller than 1024x768 then keep the back buffer at least that size.
            if (e.Size.Width <= 1024) pp.BackBufferWidth = 1024;
            else pp.BackBufferWidth = (int)e.Size.Width;

            if (e.Size.Height <= 768) pp.BackBufferHeight = 768;
            else pp.BackBufferHeight = (int)e.Size.Height;


            m_game.GraphicsDevice.Reset(pp);
        }

        /// <summary>
        /// Only the page's music media elements are muted or unmuted.
        /// </summary>
        private void MuteSound(bool muteVal)
        {
            List<MediaElement> musicElements = ((MainPage)Window.Current.Content).MusicMediaElements;

            for (int i = 0; i < musicElements.Count; i++) musicElements[i].IsMuted = muteVal;
        }

        /// <summary>
        /// While not suspended, each tick steps the game and then drains pending window events. It
        /// also finishes a share once the screenshot step is marked complete.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, object e)
        {
            if (!m_bSuspendRendering)
            {
                this.m_game.DoStep();
                // ProcessAllIfPresent handles whatever is queued and returns without waiting for
                // more.
                Window.Current.Dispatcher.ProcessEvents(Windows.UI.Core.CoreProcessEventsOption.ProcessAllIfPresent);

                // The system arrow cursor is shown only while the settings popup is open;
                // otherwise PointerCursor is null, which hides the system pointer.
                if (m_settingsPopup != null && m_settingsPopup.IsOpen)
                {
                    if (Window.Current.CoreWindow.PointerCursor == null)
                        Window.Current.CoreWindow.PointerCursor = new CoreCursor(CoreCursorType.Arrow, 0);
                }
                else
                    Window.Current.CoreWindow.PointerCursor = null;
            }
            else
            {
                // While suspended, the arrow cursor is kept so the pause overlay can still be
                // pointed at.
                if (Window.Current.CoreWindow.PointerCursor == null)
                    Window.Current.CoreWindow.PointerCursor = new CoreCursor(CoreCursorType.Arrow, 0); 
            }


            // Check if we are sharing and about to suspend,
            // so that sharing mode does not stay stuck.
            if (m_deactiveTimer >= 0 && m_bSharing)
            {
                // Once the counter passes 30 in GetDT units, sharing is forced to finish, but only
                // if a play level is paused and no loading is active.
                m_deactiveTimer += World.Instance.GetDT();

                if (m_deactiveTimer > 30)
                {
                    ScreenPlayLevel gameScreen = World.Instance.GameManager.GetCurrentScreen() as ScreenPlayLevel;

                    if (gameScreen != null && gameScreen.IsPaused() && !LoadingDisplay.Instance.IsActive)
                    {
                        m_bScreenshotComplete = true;
                    }
                }
            }

            // Restores the saved visibility onto whatever dialog is current at this moment, then
            // clears both flags so the restore happens once per share.
            if (m_bSharing && m_bScreenshotComplete)
            {
                if (World.Instance.GameManager != null && World.Instance.GameManager.GetCurrentDialog() != null)
                {
                    World.Instance.GameManager.GetCurrentDialog().Visible = m_bOldDlgVis;
                }

                TBSMouseCursor.Instance.Visible = m_bOldMouseVis;

                m_bScreenshotComplete = false;
                m_bSharing = false;
            }
        }

        private void m_game_Exiting(object sender, EventArgs e)
        {
            // Stopping the timer first means no further DoStep runs during exit.
            this.dispatcherTimer.Stop();
            Application.Current.Exit();
        }

        /// <summary>
        /// A DPI change takes no action.
        /// </summary>
        private void DisplayProperties_LogicalDpiChanged(object sender)
        {
        }

        private void CompositionTarget_Rendering(object sender, object e)
        {
        }

        /// <summary>
        /// Suspending takes no action; no state is saved here.
        /// </summary>
        private void OnSuspending(object sender, SuspendingEventArgs e)
        {
           
        }

    }
}
