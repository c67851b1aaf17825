/*
 * Singleton loading indicator that is shown by activating its GameObject and hidden by
 * deactivating it. The instance getter reuses an indicator already in the scene, or instantiates
 * the FBLoadingIndicator prefab from Resources, and keeps it across scene loads while playing.
 * Stop rewinds the child sprite animation before hiding, so the next Play starts from the first
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telnolor.UnityCommon
{
	public class FBLoadingIndicator : MonoBehaviour
	{
                #region protected 멤버 변수
                protected bool isInitializedPos = false;
                private UISpriteAnimation imgAnim;
                #endregion

		#region 싱글톤/수명주기 관련 기능
		private static FBLoadingIndicator s_Instance = null;
		public static FBLoadingIndicator instance
		{
			get
			{
				if ( s_Instance == null )
				{
                                        // FindObjectOfType skips inactive objects, so once hidden,
                                        // the indicator stays reachable only through the cached
                                        // s_Instance.
                                        s_Instance = FindObjectOfType( typeof( FBLoadingIndicator ) ) as FBLoadingIndicator;

					if ( null != s_Instance ) 
					{
						// DontDestroyOnLoad is skipped in edit mode, where it is not allowed.
						if( !Application.isEditor || Application.isPlaying )
							DontDestroyOnLoad( s_Instance.gameObject );
					}
				}

				if ( s_Instance == null )
				{
					GameObject originalPrefab = Resources.Load<GameObject>( "FBLoadingIndicator" );

					if ( originalPrefab != null )
					{
						var go = (GameObject)Instantiate( originalPrefab );

						// Drops the "(Clone)" suffix that Unity adds to instantiated copies.
						go.name = originalPrefab.name;

						s_Instance = go.GetComponent<FBLoadingIndicator>();

						if ( null != s_Instance ) 
						{
							if( !Application.isEditor || Application.isPlaying )
								DontDestroyOnLoad( go );
						}
						else
						{
							// A prefab without this component is discarded, and the getter returns
							// null.
							DestroyImmediate( go );
						}
					}
				}

				return s_Instance;
			}
		}
		#endregion

		#region 일반 함수
		public bool isActive
		{
			get { return gameObject.activeSelf; }
			protected set { gameObject.SetActive( value ); }
		}

		public void Play()
		{
			isActive = true;
		}

		public void Stop()
		{
                    if( imgAnim == null ) {
                        imgAnim = GetComponentInChildren<UISpriteAnimation>();
                    }
                    if(imgAnim != null) {
                        imgAnim.ResetToBeginning();
                    }
                    isActive = false;
                }
		#endregion
	}
}
