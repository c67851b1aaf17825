/*
 * Data holder for one stage: boss id, stage table row and type, grid map text, and entry
 * consumable items.
 */
using System.Collections.Generic;
using static CYRATIA.Unity.Client.HHProtocol;
using UnityEngine;

namespace Telnolor.HiddenHeart.Networks
{
    public class HHStageInfo
    {
        public int LevelBossCID = 0;
        public cgt_StageInfo StageInfo = null;
        public StageType CurrentStageType;
        public string GridMapData = string.Empty;
        public List<string> EnterConsumableItem = new List<string>();
    }
}
