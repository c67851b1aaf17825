/*
 * Shows configured logo objects one at a time and moves to the login scene after the last; with
 * none configured it goes there at once.
 */
using UnityEngine;

using Telnolor.Helper;


namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
    public class HHLogoScene : HHPreFrontendBase
    {
        public GameObject[] _logoObjects;
        int _curLogoIndex;

        void Start()
        {
            if (_logoObjects == null || _logoObjects.Length == 0)
            {
                PreFrontend.sceneChange(GAMEHUD_SCENE.LOGIN);
                return;
            }

            for (int li = 0; li < _logoObjects.Length; ++li)
            {
                _logoObjects[li].SetActive(false);
            }
            _logoObjects[0].SetActive(true);
        }

        /// <summary>
        /// With three logos, calls one and two show logos 1 and 2. The third call finds index 3 and
        /// changes scene.
        /// </summary>
        public void NextLogo()
        {
            _curLogoIndex++;

            if (_logoObjects.Length <= _curLogoIndex)
            {
                PreFrontend.sceneChange(GAMEHUD_SCENE.LOGIN);
                return;
            }

            _logoObjects[_curLogoIndex - 1].SetActive(false);
            _logoObjects[_curLogoIndex].SetActive(true);
        }
    }
}
