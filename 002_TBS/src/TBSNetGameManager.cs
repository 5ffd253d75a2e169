using AngelXNA.Net;
using Microsoft.Xna.Framework.Net;

namespace TBS
{
    /// <summary>
    /// The game's part of the network game managers: the session properties a network game is
    /// matched on, the players the gamers of a network session stand for, and the custom data
    /// each async game session carries.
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

        /// <summary>
        /// Every gamer of a created or joined session becomes a player as it joins.
        /// </summary>
        public override void HookUpNetworkSessionEvents(NetworkSession session)
        {
            if (session == null)
                return;
            session.GamerJoined -= OnGamerJoined;
            session.GamerJoined += OnGamerJoined;
        }

        /// <summary>
        /// A gamer of this machine is bound to the local player signed in as it; a gamer of
        /// another machine is added as a remote player, whose choices come in its packets.
        /// </summary>
        private void OnGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            NetworkSession session = sender as NetworkSession;
            if (e.Gamer.IsLocal)
            {
                TBSPlayerList.Instance.SetNetGamersJoined(session.LocalGamers);
            }
            else if (TBSPlayerList.Instance.GetPlayerByNetID(e.Gamer.Id) == null)
            {
                TBSPlayer player = new TBSPlayer();
                player.NetGamer = e.Gamer;
                e.Gamer.Tag = player;
                TBSPlayerList.Instance.AddPlayer(player);
            }
        }
    }
}
