using UnityEngine;

namespace Telnolor.UnityCommon
{
    public class Example_FBAppQuitPopup : MonoBehaviour
    {
        float ExitPopupDelay = -1f;
        // Update is called once per frame
        void Update()
        {
            if (ExitPopupDelay > 0)
            {
                ExitPopupDelay -= Time.deltaTime;
            }
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                OpenExitPopup();
            }
        }

        void OnGUI()
        {
            GUIStyle BtnStyle = GUI.skin.button;
            BtnStyle.fontSize = 25;
            if (GUI.Button(new Rect(10, 10, Screen.width * 0.3f, Screen.height * 0.2f), "Load FBExitPopup", BtnStyle))
            {
                OpenExitPopup();
            }
        }

        void OpenExitPopup()
        {
            if (ExitPopupDelay < 0)
            {
                GameObject prefab = Resources.Load("FBAppQuitPopup") as GameObject;
                if (prefab != null)
                {
                    FBAppQuitPopup popup = (Instantiate(prefab) as GameObject).GetComponent<FBAppQuitPopup>();
                    if (popup != null)
                    {
                        popup.AppID = "YOUR_APP_ID";
                    }
                }
            }
        }
    }
}
