/*
 * Declares the state of a game-services demo on an NPDisabledFeatureDemo base: a leaderboard time
 * scope, a score result limit, and the current leaderboard and achievement with their identifier
 * lists and selected positions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VoxelBusters.NativePlugins.Demo
{
    /// <summary>
    /// Testing game services.
    /// </summary>
    public class GameServicesDemo : NPDisabledFeatureDemo
    {
        #region Fields

        /// <summary>
        /// Only this field and m_maxScoreResults are marked SerializeField, so only they appear in
        /// the Inspector, under the Leaderboard Properties header.
        /// </summary>
        [SerializeField]
        [Header("Leaderboard Properties")]
        private     eLeaderboardTimeScope   m_timeScope;

        private     Leaderboard             m_curLeaderboard;

        [SerializeField]
        private     int                     m_maxScoreResults           = 20;
        
        /// <summary>
        /// Starts at -1, which is below every valid position in m_leaderboardGIDList.
        /// </summary>
        private     int                     m_curLeaderboardGIDIndex    = -1;
        
        private     string                  m_curLeaderboardGID;
        
        /// <summary>
        /// Starts as an empty array rather than null, so its length can be read before any
        /// identifiers are set.
        /// </summary>
        private     string[]                m_leaderboardGIDList        = new string[0];
        
        /// <summary>
        /// Starts at -1, which is below every valid position in m_achievementGIDList.
        /// </summary>
        private     int                     m_curAchievementGIDIndex    = -1;
        
        private     string                  m_curAchievementGID;
        
        private     string[]                m_achievementGIDList        = new string[0];

        #endregion
    }
}
