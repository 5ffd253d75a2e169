/*
 * Shows a waiting message with a looping save icon while the cloud save device lists the files
 * under the game's save path. Create reconfigures one shared instance with the caller's slot-state
 * array and a timeout. Start resets the flags and sizes the background around the message and the
 * icon. Update starts the listing once the device is ready and idle, and closes the dialog once
 * Finished has been called and half a second has passed, or once the timeout runs out. Stop
 * removes the icon and drops the array.
 */
using AngelXNA.Actors;
using AngelXNA.Infrastructure;
using AngelXNA.UI;

using Microsoft.Xna.Framework;
using TBS.Properties;

namespace TBS
{
    public class DialogLoadCloudSaveList : DialogMessage
    {
        /// <summary>
        /// The array belongs to the caller; DialogSaveMenu passes its static slot-state array here.
        /// The entries this dialog marks Requested are the ones that menu's completion handler
        /// later fills in.
        /// </summary>
        private CloudFileState[] m_cloudFileStates;
        private const float TIMEOUT = 15.0f;
        private static DialogLoadCloudSaveList s_instance = null;
        public static DialogLoadCloudSaveList Create(CloudFileState[] cloudFileStates)
        {
            return Create(cloudFileStates, TIMEOUT);
        }
        /// <summary>
        /// Every call returns the same instance. Calling it again overwrites the array and the
        /// timeout in place, and the constructor's styling runs only once.
        /// </summary>
        public static DialogLoadCloudSaveList Create(CloudFileState[] cloudFileStates, float timeout)
        {
            if (s_instance == null)
                s_instance = new DialogLoadCloudSaveList();

            s_instance.m_cloudFileStates = cloudFileStates;
            s_instance.m_timeout = timeout;

            return s_instance;
        }
        /// <summary>
        /// Time in seconds before Done.
        /// </summary>
        private float m_timer, m_timeout = TIMEOUT;
        /// <summary>
        /// m_webOpStarted is set after GetFilesAsync has been issued. m_webOpDone is set only
        /// through Finished, which the save menu calls from its completion handler.
        /// </summary>
        private bool m_webOpStarted, m_webOpDone;
        private DialogLoadCloudSaveList()
            : base(AllResources.DLG_LOAD_WAITCLOUDSAVELIST, AllResources.DLG_CONFIRM)
        {
            SetBackground("UI\\dialogue_confirm", (int)85, (int)65);

            TextColor_Highlight = TBSGameManager.DlgText_Selected;
            TextColor_Normal = TBSGameManager.DlgText_Normal;

            DropShadow_Highlight = TBSGameManager.DlgDrpShdw_Highlight;
            DropShadow_Normal = TBSGameManager.DlgDrpShdw_Normal;

            // The OK label stays hidden, and OnConfirm below keeps m_bDone false, so the player
            // cannot dismiss this dialog; only the timer logic in Update closes it.
            m_okLabel.Visible = false;

            FontName = "ShowcardGothicTitle";
        }

        public void Finished()
        {
            m_webOpDone = true;
        }

        public override void Start()
        {
            m_webOpStarted = false;
            m_webOpDone = false;

            base.Start();
            m_msgLabel.ClientPosition = new Vector2(0, -135.0f);
            
            // Scales the icon offset to the window. For example, a window height of 1440 against a
            // base height of 720 gives 2, which places the icon 60 pixels from the centre.
            float resY = (float)World.Instance.Camera.WindowHeight / (float)BaseWindowHeight;

            DialogSaveIconNotify.Icon.ClientPosition = new Vector2(0, 30 * resY);
            m_okLabel.Visible = false;

            World.Instance.Add(DialogSaveIconNotify.Icon, "UI");
            DialogSaveIconNotify.Icon.PlayAnim(0, true);

            m_timer = 0.0f;

            // Grows the icon's box by 20 on every side so that the merged background leaves
            // padding around the icon.
            BoundingBox2D iconBB = new BoundingBox2D(DialogSaveIconNotify.Icon.ScreenBoundingBox.Min - Vector2.One * 20.0f, DialogSaveIconNotify.Icon.ScreenBoundingBox.Max + Vector2.One * 20.0f);
            BoundingBox2D merged = BoundingBox2D.CreateMerged(m_msgLabel.ScreenBoundingBox, iconBB);
            
            UpdateBackground(merged);
        }

        public override void Update(GameTime aTime)
        {
            base.Update(aTime);

            #region Wait for proper task to complete
            
            if (!m_webOpStarted)
            {
                // While the device is not ready or is busy, the timer still counts. A device that
                // never becomes usable therefore closes the dialog after m_timeout seconds, for
                // example 4 when opened from the save menu.
                if (World.Instance.GameManager.CloudSaveDevice.IsReady && !World.Instance.GameManager.CloudSaveDevice.IsBusy)
                {
                    for (int i = 0; i < m_cloudFileStates.Length; ++i)
                    {
                        // Only NeedsRequest entries change. Entries left as None are skipped by
                        // the completion handler.
                        if (m_cloudFileStates[i] == CloudFileState.NeedsRequest)
                            m_cloudFileStates[i] = CloudFileState.Requested;
                    }

                    World.Instance.GameManager.CloudSaveDevice.GetFilesAsync(World.Instance.GameManager.SavePath);

                    m_webOpStarted = true;
				}
                else
                {
                    m_timer += (float)aTime.ElapsedGameTime.TotalSeconds;

                    m_bDone = m_timer > m_timeout;
                }
			}
            else
            {
				// The timer is not reset when the request starts, so the timeout counts from
				// Start. With a 4 second timeout, a request issued at 1 second that gets no reply
				// still closes the dialog at 4 seconds.
				m_timer += (float)aTime.ElapsedGameTime.TotalSeconds;
				
                // The 0.5 second minimum keeps the message on screen briefly even if the listing
                // returns at once.
                m_bDone = (m_webOpDone && m_timer > 0.5f) || m_timer > m_timeout;
            }
            #endregion
        }

        public override void Stop()
        {
            base.Stop();
            World.Instance.Remove(DialogSaveIconNotify.Icon);
            // Releases the caller's array, so the next Create must supply one before Update runs
            // again.
            m_cloudFileStates = null;
        }

        protected override void OnConfirm()
        {
            // Confirming never closes this dialog.
            m_bDone = false;
        }
    }
}
