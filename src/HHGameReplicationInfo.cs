/*
 * Extends the replication timer to broadcast countdown messages while a timed match runs. On each
 * tick the remaining time is mapped to a message tag, and any nonzero tag is broadcast through the
 * game info as an HHTimerMessage.
 */
using Telnolor.Core;
using Telnolor.Engine.Controller;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Message;
using Telnolor.Network;
using UnityEngine;

namespace Telnolor.HiddenHeart
{
    public class HHGameReplicationInfo : NxGameReplicationInfo
    {
        public int earnedTreasureBoxCount = 0;

        public void AddTreasureBoxCount()
        {
            ++earnedTreasureBoxCount;
        }

        protected override void OnTimer()
        {
            if (WorldInfo == null || WorldInfo.GameInfo == null)
            {
                return;
            }
            // The base timer runs before the TimeLimit check, so its work still happens in untimed
            // games.
            base.OnTimer();
            if (TimeLimit == 0)
            {
                //TimeLimit 이 0인 이유는
                //PVE에서 Counter를 이용하지 않기에 0이다.
                //이때는 Timer 계산을 하지 않음.
                return;
            }
            int TimerTag = 0;
            // Example: RemainingTime 60 maps to the one-minute tag, 5 passes the number 5 itself
            // as the tag, and 45 leaves the tag at 0, so nothing is broadcast.
            if (bMatchHasBegun && !bStopCountDown && !bMatchIsOver)
            {
                switch (RemainingTime)
                {
                    case 180: TimerTag = (int)EHHGameMessage.Common_TimeRemain_3Minutes; break;
                    case 120: TimerTag = (int)EHHGameMessage.Common_TimeRemain_2Minutes; break;
                    case 60: TimerTag = (int)EHHGameMessage.Common_TimeRemain_1Minute; break;
                    case 30: TimerTag = (int)EHHGameMessage.Common_TimeRemain_30Seconds; break;
                    case 10:
                    case 9:
                    case 8:
                    case 7:
                    case 6:
                    case 5:
                    case 4:
                    case 3:
                    case 2:
                    case 1:
                        TimerTag = RemainingTime;
                        break;
                }

                if (TimerTag != 0)
                {
                    WorldInfo.GameInfo.BroadcastLocalized("Telnolor.HiddenHeart.Message.HHTimerMessage", TimerTag, null, null, string.Empty);
                }
            }
        }
    }
}
