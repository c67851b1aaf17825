/*
 * Draws two buttons that show and hide the loading indicator, whose instance is found or created
 * on first access.
 */
using UnityEngine;

namespace Telnolor.UnityCommon
{
	public class Example_FBLoadingIndicator : MonoBehaviour
	{
		void OnGUI()
		{
                    if(GUI.Button( new Rect( 10, 10, Screen.width * 0.3f , Screen.height * 0.2f ), "Start")) {
                        FBLoadingIndicator.instance.Play();
                    }

                    if(GUI.Button( new Rect( 10, 20+Screen.height * 0.2f, Screen.width * 0.3f , Screen.height * 0.2f ), "End")) {
                        FBLoadingIndicator.instance.Stop();
                    }
		}
        }
}
