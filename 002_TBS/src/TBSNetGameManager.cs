using AngelXNA.Net;

namespace TBS
{
    /// <summary>
    /// The game's part of the network game managers: the session properties a network game is
    /// matched on, and the custom data each async game session carries.
    /// </summary>
    public class TBSNetGameManager : NetAsyncGameManager
    {
        /// <summary>
        /// Indices into NetworkSession.SessionProperties.
        /// </summary>
        public enum SessionProperties
        {
            GAMETYPE = 0,
            NUM_ARMIES,
            TIMELIMIT,
            RANDOM_MAP,
            MAPTYPE_HASHCODE,
        }

        /// <summary>
        /// Each async game session carries the start data of its game.
        /// </summary>
        public override AsyncDataBlob CreateAsyncCustomData()
        {
            return new TBSAsyncBlob_StartGame();
        }
    }
}
