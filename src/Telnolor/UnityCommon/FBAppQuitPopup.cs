/*
 * Quit-confirmation popup that also shows up to two promotional images fetched from a remote
 * notice feed. Only one live instance is kept, because later copies destroy themselves in Awake.
 * Start sets the label texts and fonts, downloads the feed for AppID and pulls out the Promotion
 * entries and one link URL with a small string scanner. It then loads one or two images and trims
 * the entry list so that indexes 0 and 1 match the image buttons. The click handlers open those
 * links, call the static delegates, and quit or close; closing destroys the object, and OnDestroy
 * reports it through ClosePopupDelegate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telnolor.UnityCommon
{
	public class FBAppQuitPopup : MonoBehaviour
	{
                /// <summary>
                /// Static hooks shared by every instance and kept from one popup to the next;
                /// callers assign them before the popup opens.
                /// </summary>
                public static FBAppQuitPopupDelegate ClosePopupDelegate = null;
                public static FBAppQuitPopupDelegate ViewFBAppListDelegate = null;
                public static FBAppQuitPopupDelegate2 PromotionAppDelegate = null;

                public UIButton btnClosePopup;
                public UIButton btnPromotionApp;
                public UIButton btnPromotionAppDual0;
                public UIButton btnPromotionAppDual1;
                public UIButton btnViewFBApp;
                public UIButton btnAppQuit;
                public UILabel textAppQuitMsg;
                public Font DynamicFont;
                public UIFont BitmapFont;
                public string LocalText_AppQuitDescription;
                public string LocalText_AppQuitButton;
                public string LocalText_OtherAppButton;

                private List<UrlData> UrlDatas = new List<UrlData>();
                private string ViewFBAppButtonLinkUrl;
                protected string TelnoLorDataUrl = "http://apps.promo-notice.example/app/notice/";
                public string AppID;

                /// <summary>
                /// Shows or hides the close button's parent object, not the button alone.
                /// </summary>
                public bool isEnabledCloseButton
                {
                    get { return btnClosePopup.transform.parent.gameObject.activeSelf; }
                    set { btnClosePopup.transform.parent.gameObject.SetActive(value); }
                }

                private static FBAppQuitPopup _instance;
                public static FBAppQuitPopup instance
                {
                    get { return _instance; }
                }

                void Awake()
		{
			if (_instance != null)
			{
				Destroy( this.gameObject );
			}
			else
			{
				_instance = this;
			}
		}

		void OnDestroy()
		{
                        // Runs for every destroyed copy, including a duplicate rejected in Awake.
                        if(ClosePopupDelegate != null)
                            ClosePopupDelegate();

                        // Clears the registration only when this object owns it, so destroying a
                        // duplicate leaves the live popup reachable.
                        if( _instance == this )
				_instance = null;
		}

                IEnumerator Start()
                {
                    textAppQuitMsg.text = LocalText_AppQuitDescription;
                    // A bitmap font, when one is set, takes precedence over the dynamic font for
                    // every label here.
                    if(BitmapFont != null) {
                        textAppQuitMsg.bitmapFont = BitmapFont;
                        textAppQuitMsg.material = BitmapFont.material;
                    }
                    else {
                        textAppQuitMsg.trueTypeFont = DynamicFont;
                        textAppQuitMsg.material = DynamicFont.material;
                    }

                    // Button captions are optional: a button with no child label keeps its own
                    // content.
                    UILabel localText = btnViewFBApp.GetComponentInChildren<UILabel>();
                    if (localText != null) {
                        localText.text = LocalText_OtherAppButton;
                        if(BitmapFont != null) {
                            localText.bitmapFont = BitmapFont;
                            localText.material = BitmapFont.material;
                        }
                        else {
                            localText.trueTypeFont = DynamicFont;
                            localText.material = DynamicFont.material;
                        }
                    }

                    localText = btnAppQuit.GetComponentInChildren<UILabel>();
                    if (localText != null) {
                        localText.text = LocalText_AppQuitButton;
                        if(BitmapFont != null) {
                            localText.bitmapFont = BitmapFont;
                            localText.material = BitmapFont.material;
                        }
                        else {
                            localText.trueTypeFont = DynamicFont;
                            localText.material = DynamicFont.material;
                        }
                    }

                    // The feed is requested by appending AppID to the base URL. A network error or
                    // an empty reply ends the coroutine, which leaves the popup usable but with no
                    // promotion images.
                    WWW www = new WWW( TelnoLorDataUrl + AppID );
                    yield return www;
                    string IncomingData = string.Empty;
                    if( string.IsNullOrEmpty( www.error ) ) {
                        IncomingData = www.text;
                    }
                    www.Dispose();

                    if(string.IsNullOrEmpty( IncomingData ))
                        yield break;

                    // Fills UrlDatas from the Promotion section; the ViewFBAppLinkUrl value is
                    // searched from the start of the whole reply.
                    UrlDataParsing( IncomingData, "Promotion" );

                    ViewFBAppButtonLinkUrl = GetStringValue( IncomingData, "ViewFBAppLinkUrl", 0 );

                    if(UrlDatas == null || UrlDatas.Count == 0)
                        yield break;

                    // With exactly one entry, its image goes on the single promotion button; if
                    // that button has no UITexture, loading stops there.
                    if(UrlDatas.Count == 1) {
                        UITexture targetImg = btnPromotionApp.GetComponent<UITexture>();
                        if(targetImg == null)
                            yield break;
                        WWW wwwImageUrl = new WWW( UrlDatas[0].ImageUrl );
                        yield return wwwImageUrl;
                        if( string.IsNullOrEmpty( wwwImageUrl.error ) ) {
                            targetImg.mainTexture = wwwImageUrl.texture;
                            targetImg.gameObject.SetActive(true);
                        }
                       wwwImageUrl.Dispose();
                    }
                    else if (UrlDatas.Count >= 2) {
                        // Picks the first image from the first half of the list and starts loading
                        // it in parallel, then drops the earlier entries so the pick sits at index
                        // 0. For example, with 6 entries the pick is 0, 1 or 2, and choosing 2
                        // removes entries 0 and 1, which leaves 4.
                        int index = UnityEngine.Random.Range( 0, UrlDatas.Count >> 1 );
                        StartCoroutine( LoadPromotionImage( btnPromotionAppDual0.GetComponent<UITexture>(), UrlDatas[index].ImageUrl ) );
                        if( index > 0 )
                            UrlDatas.RemoveRange( 0, index );

                        // The second pick runs from 1 up to but not including Count-1; with Count
                        // 2, Unity's integer Range returns the minimum, 1. Continuing the example,
                        // Count 4 gives 1 or 2.
                        index = UnityEngine.Random.Range( 1, UrlDatas.Count-1 );

                        UITexture targetImg = btnPromotionAppDual1.GetComponent<UITexture>();
                        if(targetImg != null) {
                            WWW wwwImageUrl = new WWW( UrlDatas[index].ImageUrl );
                            yield return wwwImageUrl;
                            if( string.IsNullOrEmpty( wwwImageUrl.error ) ) {
                                targetImg.mainTexture = wwwImageUrl.texture;
                                targetImg.gameObject.SetActive(true);
                            }
                            wwwImageUrl.Dispose();
                        }
                        // Removes the entries between index 0 and the second pick, then everything
                        // after it, which leaves exactly the two shown entries for the click
                        // handlers. In the example, picking 2 removes entry 1 and then the last
                        // entry.
                        if( index > 1 )
                            UrlDatas.RemoveRange( 1, index-1 );
                        if( UrlDatas.Count > 2 )
                            UrlDatas.RemoveRange( 2, UrlDatas.Count-2 );
                    }

                    yield break;
                }

                /// <summary>
                /// Scans the reply as text rather than parsing JSON. From the first occurrence of
                /// urlDataKey to the first ']' after it, it reads one ImageUrl and its LinkUrl per
                /// object, skipping objects without an ImageUrl. After each object, Index moves two
                /// characters past the next '}', stepping over the brace and the comma after it,
                /// and the loop stops once Index passes the ']'. For example,
                /// [{"ImageUrl":"a","LinkUrl":"b"},{...}] yields one UrlData per object.
                /// </summary>
                private void UrlDataParsing( string IncomingData, string urlDataKey )
                {
                    int Index = IncomingData.IndexOf( urlDataKey, 0 );
                    if( Index >= 0 ) {
                        int LastIndex = IncomingData.IndexOf( "]", Index );
                        while( LastIndex > Index ) {
                            string ImageUrl = GetStringValue( IncomingData, "\"ImageUrl", Index );
                            if(!string.IsNullOrEmpty( ImageUrl )) {
                                UrlData _data = new UrlData();
                                _data.ImageUrl = ImageUrl;
                                _data.LinkUrl = GetStringValue( IncomingData, "\"LinkUrl", Index );
                                UrlDatas.Add( _data );
                            }
                            Index = IncomingData.IndexOf( "}", Index )+2;
                        }
                    }
                }

                /// <summary>
                /// Loads one image into targetImg and activates it only on success; a missing
                /// UITexture or a failed download leaves its active state unchanged.
                /// </summary>
                IEnumerator LoadPromotionImage( UITexture targetImg, string url )
                {
                    if(targetImg == null)
                        yield break;
                    WWW wwwImageUrl = new WWW( url );
                    yield return wwwImageUrl;
                    if( string.IsNullOrEmpty( wwwImageUrl.error ) ) {
                        targetImg.mainTexture = wwwImageUrl.texture;
                        targetImg.gameObject.SetActive(true);
                    }
                    wwwImageUrl.Dispose();
                }

                /// <summary>
                /// Searches from StartIndex for Key, then returns the first double-quoted string
                /// after the following ':', or an empty string when Key is not found. For Key
                /// "\"LinkUrl" and the text "LinkUrl":"x", the result is x; a value ends at its
                /// first quote character, even an escaped one.
                /// </summary>
                private string GetStringValue( string JsonData, string Key, int StartIndex )
                {
                    string RetString = string.Empty;
                    int index = JsonData.IndexOf( Key, StartIndex );
                    if( index >= StartIndex ) {
                        index = JsonData.IndexOf( ":", index );
                        int StartIndexString = JsonData.IndexOf( "\"", index )+1;
                        int LastIndexString = JsonData.IndexOf( "\"", StartIndexString );
                        RetString = JsonData.Substring( StartIndexString, LastIndexString-StartIndexString );
                    }

                    return RetString;
                }

                private void SetLocalizedText( Transform target, string JsonData, string Key )
                {
                    if(target == null || string.IsNullOrEmpty( JsonData ) || string.IsNullOrEmpty( Key ))
                        return;

                    string LocalText = GetStringValue( JsonData, Key, 0 );

                    UILabel[] labels = target.GetComponentsInChildren<UILabel>();
                    for(int i = 0; i < labels.Length; i++) {
                        if(!string.IsNullOrEmpty( LocalText ))
                            labels[i].text = LocalText;
                        if(DynamicFont != null)
                            labels[i].trueTypeFont = DynamicFont;
                        else if(BitmapFont != null)
                            labels[i].bitmapFont = BitmapFont;
                    }
                }

                /// <summary>
                /// Destroying triggers OnDestroy, which calls ClosePopupDelegate.
                /// </summary>
                public void OnClicked_ClosePopup()
		{
			Destroy(gameObject);
		}

                /// <summary>
                /// Index 0 is the image on the single button, or on the first dual button once
                /// Start has trimmed the list; the link opens before the delegate is told which URL
                /// was used.
                /// </summary>
                public void OnClicked_PromotionApp()
                {
                    if(UrlDatas != null && UrlDatas.Count > 0 && !string.IsNullOrEmpty( UrlDatas[0].LinkUrl )) {
                        Application.OpenURL( UrlDatas[0].LinkUrl );
                        if(PromotionAppDelegate != null)
                            PromotionAppDelegate(UrlDatas[0].LinkUrl);
                    }
                }

                /// <summary>
                /// Needs a second entry, which exists only in the dual layout.
                /// </summary>
                public void OnClicked_PromotionApp2nd()
                {
                    if(UrlDatas != null && UrlDatas.Count >= 2 && !string.IsNullOrEmpty( UrlDatas[1].LinkUrl )) {
                        Application.OpenURL( UrlDatas[1].LinkUrl );
                        if(PromotionAppDelegate != null)
                            PromotionAppDelegate(UrlDatas[1].LinkUrl);
                    }
                }

                /// <summary>
                /// The delegate runs even when no link was read from the feed.
                /// </summary>
                public void OnClicked_ViewFBApp()
                {
                    if(ViewFBAppListDelegate != null) {
                        ViewFBAppListDelegate();
                    }

                    if(!string.IsNullOrEmpty( ViewFBAppButtonLinkUrl )) {
                        Application.OpenURL( ViewFBAppButtonLinkUrl );
                    }
                }

                /// <summary>
                /// Application.Quit has no effect in the Editor.
                /// </summary>
                public void OnClicked_AppQuit()
                {
                    Application.Quit();
                }

                /// <summary>
                /// Signatures for the static hooks: one without data, and one receiving the link
                /// URL that was opened.
                /// </summary>
                public delegate void FBAppQuitPopupDelegate();
                public delegate void FBAppQuitPopupDelegate2( string value );

                private class UrlData
                {
                    public string LinkUrl;
                    public string ImageUrl;
                }
        }
}
