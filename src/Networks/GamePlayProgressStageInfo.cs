using UnityEngine;

namespace Telnolor.HiddenHeart.Networks
{
    /// <summary>
    /// Holds only the current position in progress and checks neither value.
    /// </summary>
    public class GamePlayProgressStageInfo
    {
        public int ProgressStageType { get; set; }   //-- 현재 진행 중인 스테이지 타입
        public int ProgressStageSeq { get; set; }    //-- 현재 진행 중인 스테이지 SEQ
    }
}
