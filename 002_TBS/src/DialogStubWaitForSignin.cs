/*
 * Wait-for-sign-in dialog: Start opens the platform sign-in UI, and Update waits for the overlay
 * to close before deciding whether the stored player may go on. One shared instance is reused, so
 * every Create call overwrites the player index and both options, and Start clears the done flag.
 * If sign-in fails and m_bFailGotoStart is set, the dialog moves the game to the StartMenu screen
 * without marking itself done, except on the splash screen, where it simply finishes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AngelXNA;
using AngelXNA.Infrastructure;
using AngelXNA.Actors;
using AngelXNA.UI;
using AngelXNA.Util;
using Microsoft.Xna.Framework.GamerServices;

namespace TBS
{
    public class DialogStubWaitForSignin : Dialog
    {
        private static DialogStubWaitForSignin s_instance;
        private bool m_bDone = false;
        PlayerIndex m_playerIndex;
        bool m_bSplashScreen = false;
        bool m_bFailGotoStart = false; //go to start menu and not ask after I have already asked for live and failed.
        private bool m_bRequireLive;

        public static DialogStubWaitForSignin Create(PlayerIndex index, bool bFailGotoStart, bool bRequireLive)
        {
            if (s_instance == null)
                s_instance = new DialogStubWaitForSignin();

            s_instance.m_bRequireLive = bRequireLive;

            s_instance.m_playerIndex = index;

            s_instance.m_bFailGotoStart = bFailGotoStart;

            return s_instance;
        }

        public override void Start()
        {
            base.Start();

            // Recorded at Start because the failure path differs when the dialog opens over the
            // splash screen.
            m_bSplashScreen =  (AngelXNA.Infrastructure.World.Instance.GameManager.GetCurrentScreen() is TBS.ScreenSplash);
            if(!AngelXNA.Infrastructure.World.Instance.GameManager.IsGamerServiceInitialized)
                AngelXNA.Infrastructure.World.Instance.GameManager.InitGamerService();
            
          
            if (AngelXNA.Infrastructure.World.Instance.GameManager.IsGamerServiceInitialized)
            {
              
				// Any exception from showing the sign-in UI is ignored. Once the Guide is not
				// visible, Update finds no signed-in gamer and takes the failure path.
				try
				{
					AngelXNA.Util.Platform.Instance.ShowSignIn(1, false);
				}
				catch
				{
				}
				
            }

            this.m_bDone = false;
        }

        public override bool IsDone()
        {
            return m_bDone;
        }

        public override void Update(GameTime aTime)
        {
            // Nothing is decided while the Guide overlay is open.
            if (!Guide.IsVisible)
            {
                SignedInGamer gamer = AngelXNA.Infrastructure.GameManager.GetSignedInGamer(m_playerIndex);
                // With m_bRequireLive false, any locally signed-in gamer is enough; with it true,
                // the gamer must also be signed in to Live.
                if (gamer != null && (!m_bRequireLive || gamer.IsSignedInToLive))
                {
                    this.m_bDone = true;
                }
                else  //I didnt sign in.
                {
                    if (m_bFailGotoStart)
                    {
                        if (m_bSplashScreen)
                        {
                            this.m_bDone = true; //just keep going - just in case by some chance they got past the waitforknownsignedin.
                        }
                        else
                        {
                            AngelXNA.Infrastructure.World.Instance.GameManager.MoveTo("StartMenu");
                        }
                    }
                    else
                    {
                        this.m_bDone = true;
                    }
                }
            }
        }

        
    }
}
