/*
 * Tracks which arena AI controllers have joined a team and whether any of them is still alive,
 * next to the team's goal score.
 */
using Telnolor.Helper;
using UnityEngine;
using Telnolor.QuariTra;

namespace Telnolor.HiddenHeart
{
    public class HHArenaTeamInfo : HHTeamInfo
    {
        public int GoalScore { get; set; }

        NxLinkedList<HHAIArenaPlayerController> participateMembers;

        public int ParticipateMemberCount()
        { return participateMembers == null ? 0 : participateMembers.Count; }

        public void Participate(HHAIArenaPlayerController Controller)
        {
            participateMembers = participateMembers.AddUnique(Controller);
        }

        /// <summary>
        /// Returns true when nobody has joined, because the loop never runs on a null list.
        /// </summary>
        public bool NoOneAlive()
        {
            for (NxLinkedList<HHAIArenaPlayerController> Iter = participateMembers; Iter != null; Iter = Iter.Next)
            {
                if (!Iter.Node.IsDead())
                {
                    return false;
                }
            }
            return true;
        }
    }
}
