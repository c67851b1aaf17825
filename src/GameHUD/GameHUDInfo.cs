/*
 * Serializable data that pairs a HUD prefab with an alignment value, and groups such pairs under a
 * scene value.
 */
using UnityEngine;
using System;

namespace Telnolor.HiddenHeart.GameHUD {
    [Serializable]
    public class GameHudPrefab {

        public GameObject _prefabObject; // Origianl Prefab
        public ALIGN_TYPE _alignType;

    }

    [Serializable]
    public class GameHudSceneInfo {

        public GAMEHUD_SCENE _scene;
        public GameHudPrefab[] _prefabs;

    }

}
