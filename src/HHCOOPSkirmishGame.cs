/*
 * Declares the skirmish variant of the co-op game, which adds nothing of its own; its constructor
 * only calls the base constructor, so all of its behaviour comes from HHCOOPGame.
 */
using UnityEngine;

using Telnolor.Core;
using Telnolor.Network;
using Telnolor.Helper;
using Telnolor.Helper.MiniJson;
using Telnolor.Engine.Controller;
using Telnolor.Engine;

using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

using Telnolor.HiddenHeart.GameHUD;
using Telnolor.HiddenHeart.GameHUD.Frontend;
using Telnolor.HiddenHeart.GameHUD.Backend;

using CYRATIA.Unity.Client;

namespace Telnolor.HiddenHeart
{
    public class HHCOOPSkirmishGame : HHCOOPGame
    {
        public HHCOOPSkirmishGame() : base()
        {
        }
    }
}
