/*
 * Plain data holder for a player's scenario and ruin progress: the current stage per scenario
 * difficulty and for ruins, lists of per-stage play state, and a long-to-int map for ruin
 * characters.
 */
using System.Collections.Generic;
using UnityEngine;
using static CYRATIA.Unity.Client.HHProtocol;

namespace Telnolor.HiddenHeart.Networks
{
    public class GamePlayStatusInfo
    {
        //-- 시나리오 난이도별 스테이지 진행 정보
        public GamePlayProgressStageInfo ScenarioNormalStageInfo { get; set; }
        public GamePlayProgressStageInfo ScenarioHardStageInfo { get; set; }
        public GamePlayProgressStageInfo ScenarioMasterStageInfo { get; set; }
        public List<ScenarioGamePlayStateData> ScenarioGamePlayStates { get; set; }

        public GamePlayProgressStageInfo RuinProgressStageInfo { get; set; }
        public List<RuinGamePlayStageInfoData> RuinGamePlayStates { get; set; }
        public Dictionary<long, int> RuinPlayCharStatus { get; set; }
    }
}
