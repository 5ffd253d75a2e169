using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

using AngelXNA.Infrastructure;
using AngelXNA.Util;

namespace TBS
{
    /// <summary>
    /// Awards achievements to the local players' gamers. A trial cannot earn achievements:
    /// they are kept until the game is bought and awarded then.
    /// </summary>
    public class AchievementManager
    {
        private static AchievementManager s_instance;

        public static AchievementManager Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new AchievementManager();
                return s_instance;
            }
        }

        /// <summary>
        /// Achievement key of each achievement on the signed-in gamer's achievement service.
        /// </summary>
        public static Dictionary<AchievementType, string> googleplayAchievementMap = CreateMap();

        private static Dictionary<AchievementType, string> CreateMap()
        {
            Dictionary<AchievementType, string> map = new Dictionary<AchievementType, string>();
            foreach (AchievementType t in Enum.GetValues(typeof(AchievementType)))
                map[t] = t.ToString();
            return map;
        }

        private List<AchievementType> m_pendingTrialAchievements = new List<AchievementType>();
        private List<AchievementType> m_awarded = new List<AchievementType>();

        /// <summary>
        /// Achievements earned during the trial, not yet awarded.
        /// </summary>
        public IList<AchievementType> PendingTrialAchievements
        {
            get { return m_pendingTrialAchievements; }
        }

        /// <summary>
        /// Awards to the activated gamer.
        /// </summary>
        public void AwardAchievement(AchievementType type)
        {
            AwardAchievement(type, (SignedInGamer)null);
        }

        /// <summary>
        /// Awards to a player; only local players with their own gamer earn achievements.
        /// </summary>
        public void AwardAchievement(AchievementType type, TBSPlayer player)
        {
            if (player == null || player.IsGuest || player.IsHotseat)
                return;
            if (player.NetGamer != null && !player.NetGamer.IsLocal)
                return;
            AwardAchievement(type, player.GetSignedInGamer());
        }

        private void AwardAchievement(AchievementType type, SignedInGamer gamer)
        {
            if (m_awarded.Contains(type))
                return;

            if (Platform.Instance.IsTrialMode)
            {
                if (!m_pendingTrialAchievements.Contains(type))
                    m_pendingTrialAchievements.Add(type);
                return;
            }

            if (gamer == null && World.Instance.GameManager != null)
                gamer = World.Instance.GameManager.GetActivatedGamer() ?? World.Instance.GameManager.GetFirstSignedInGamer();
            if (gamer == null)
                return;

            try
            {
                gamer.BeginAwardAchievement(googleplayAchievementMap[type], OnAwarded, gamer);
                m_awarded.Add(type);
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void OnAwarded(IAsyncResult result)
        {
            try
            {
                ((SignedInGamer)result.AsyncState).EndAwardAchievement(result);
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void ProcessTrialAchievements()
        {
            ProcessTrialAchievements(Platform.Instance.IsTrialMode);
        }

        /// <summary>
        /// Once the game is no longer a trial, the achievements earned in the trial are awarded.
        /// </summary>
        public void ProcessTrialAchievements(bool bIsTrial)
        {
            if (bIsTrial || m_pendingTrialAchievements.Count == 0)
                return;
            List<AchievementType> pending = new List<AchievementType>(m_pendingTrialAchievements);
            m_pendingTrialAchievements.Clear();
            foreach (AchievementType t in pending)
                AwardAchievement(t);
        }
    }
}
