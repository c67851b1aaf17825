/*
 * Test harness that opens an FBEventPopup from an on-screen button or the Escape key.
 * OpenExitPopup instantiates the prefab from Resources and sets its AppID; any second copy is
 * removed by FBEventPopup's own Awake.
 */
using UnityEngine;

namespace Telnolor.UnityCommon
{
	public class Example_FBEventPopup : MonoBehaviour
	{
                /// <summary>
                /// A popup is opened only while this is negative, and Update counts it down only
                /// while it is positive.
                /// </summary>
                private float ExitPopupDelay = -1f;

                void Update()
                {
                    if(ExitPopupDelay > 0)
                        ExitPopupDelay -= Time.deltaTime;

                    if(Input.GetKeyUp( KeyCode.Escape ))
                    {
                        OpenExitPopup();
                    }
                }

		void OnGUI()
		{
                    GUIStyle buttonStyle = GUI.skin.button;
                    // Changes the skin's button style object itself, so other buttons drawn with
                    // this skin also use size 25.
                    buttonStyle.fontSize = 25;

                    if(GUI.Button( new Rect( 10, 10, Screen.width * 0.3f , Screen.height * 0.2f ), "Load FBEventPopup", buttonStyle ))
                    {
                        OpenExitPopup();
                    }
		}

                private void OpenExitPopup()
                {
                    if(ExitPopupDelay < 0f) {
                        // Loads the prefab by name from a Resources folder; a missing prefab or
                        // component is silently ignored.
                        GameObject ExitPopupPrefab = Resources.Load( "FBEventPopup" ) as GameObject;
                        if(ExitPopupPrefab != null) {
                            GameObject targetPopup = GameObject.Instantiate( ExitPopupPrefab ) as GameObject;
                            FBEventPopup ExitPopup = targetPopup.GetComponent<FBEventPopup>();
                            if(ExitPopup != null)
                                ExitPopup.AppID = "YOUR_APP_ID";
                        }
                    }
                }
        }
}
