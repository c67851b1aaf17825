/*
 * Event-notice popup that fetches a list of event images for AppID and shows them one at a time,
 * letting the player hide each one for the rest of the day. Only one instance survives Awake.
 * Start loads today's hide record from PlayerPrefs, sets label texts and fonts, downloads the feed
 * with a 3-second timeout and keeps the Event entries not yet hidden. Each close drops the current
 * entry, records it when the toggle is on, and loads the next one. When no entries remain the
 * object is destroyed, and OnDestroy saves the record and calls ClosePopupDelegate.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telnolor.UnityCommon
{
	public class FBEventPopup : MonoBehaviour
	{
                /// <summary>
                /// Static hooks: LoadCompleteDelegate fires when the popup first becomes visible,
                /// and EventLinkDelegate receives the link of a clicked image.
                /// </summary>
                public static FBEventPopupDelegate ClosePopupDelegate = null;
                public static FBEventPopupDelegate LoadCompleteDelegate = null;
                public static FBEventPopupDelegate2 EventLinkDelegate = null;

                public UILabel lblDoNotShow;
                public UILabel lblClose;
                public GameObject EventUIRoot;
                public UITexture EventImage;
                public UIToggle toggle;
                private int ViewEventCount;

                public string AppID;
                /// <summary>
                /// When true the hide toggle is removed and the hide record is neither checked nor
                /// extended, so every event is shown.
                /// </summary>
                public bool isForcedView = false;
                static FBEventPopup instance;
                /// <summary>
                /// Static texts assigned by callers; Start copies them into the labels.
                /// </summary>
                public static string LocalText_DoNotShowToday;
                public static string LocalText_Close;

                public Font DynamicFont;
                public UIFont BitmapFont;

                /// <summary>
                /// Today's date in yyyy-MM-dd, followed by ' //// url' for each event hidden today;
                /// it is saved under the DoNotShowEventInfo key.
                /// </summary>
                private string DoNotShowTodayInfo;
                private List<UrlData> UrlDatas = new List<UrlData>();
                protected string TelnoLorDataUrl = "http://apps.promo-notice.example/app/notice/";

                void Awake()
		{
			if (instance != null)
			{
				Destroy( this.gameObject );
			}
			else
			{
				instance = this;
			}
		}

		void OnDestroy()
		{
                        // Saved on every destruction, so the record persists even when the popup
                        // closes by timeout or error.
                        PlayerPrefs.SetString("DoNotShowEventInfo", DoNotShowTodayInfo);

                        if(ClosePopupDelegate != null)
                            ClosePopupDelegate();

                        if( instance == this )
				instance = null;
		}

                IEnumerator Start()
                {
                    // The hide toggle is offered only when the view is not forced.
                    toggle.gameObject.SetActive(!isForcedView);

                    // A stored record without today's date is replaced by the date alone, so
                    // events hidden on an earlier day appear again; a missing key defaults to
                    // today's date.
                    DoNotShowTodayInfo = PlayerPrefs.GetString( "DoNotShowEventInfo", DateTime.Now.ToString( "yyyy-MM-dd" ) );
                    if( !DoNotShowTodayInfo.Contains( DateTime.Now.ToString( "yyyy-MM-dd" ) ) )
                        DoNotShowTodayInfo = DateTime.Now.ToString( "yyyy-MM-dd" );

                    if(BitmapFont != null) {
                        lblClose.bitmapFont = BitmapFont;
                        lblDoNotShow.bitmapFont = BitmapFont;
                    }
                    else {
                        lblClose.trueTypeFont = DynamicFont;
                        lblDoNotShow.trueTypeFont = DynamicFont;
                    }
                    lblClose.text = LocalText_Close;
                    lblDoNotShow.text = LocalText_DoNotShowToday;

                    WWW www = new WWW( TelnoLorDataUrl + AppID );
                    float timeout = 0f;
                    // Polls the request each frame instead of yielding on it, so it can give up.
                    // After 3 seconds of frame time the popup closes, which destroys it because no
                    // entries exist yet.
                    while( !www.isDone ) {
                        timeout += Time.deltaTime;
                        if(timeout >= 3f) {
                            OnClicked_ClosePopup();
                            yield break;
                        }
                        yield return null;
                    };
                    string IncomingData = string.Empty;
                    if( string.IsNullOrEmpty( www.error ) ) {
                        IncomingData = www.text;
                    }
                    else {
                        // On error the object is scheduled for destruction, and because
                        // IncomingData stays empty the coroutine ends just below.
                        Debug.LogError( www.error );
                        Destroy( this.gameObject );
                    }
                    www.Dispose();

                    if(string.IsNullOrEmpty( IncomingData ))
                        yield break;

                    // Events already hidden today are left out while parsing.
                    UrlDataParsing( IncomingData, "Event" );
                    // Nothing to show: closing with an empty list destroys the popup.
                    if(UrlDatas == null || UrlDatas.Count == 0) {
                        OnClicked_ClosePopup();
                        yield break;
                    }

                    if(EventImage == null)
                        yield break;

                    EventImage.mainTexture = null;
                    WWW wwwEvent = new WWW( UrlDatas[0].ImageUrl );
                    yield return wwwEvent;
                    if( string.IsNullOrEmpty( wwwEvent.error ) ) {
                        EventImage.mainTexture = wwwEvent.texture;
                        EventImage.gameObject.SetActive( true );
                        // The delegate fires only for the first image that loads, because
                        // EventUIRoot is checked before it is activated.
                        if( !EventUIRoot.activeSelf && LoadCompleteDelegate != null )
                            LoadCompleteDelegate();
                        EventUIRoot.SetActive(true);
                    }
                    else {
                        Debug.LogError( wwwEvent.error );
                        // A failed first image is treated like a close: that entry is dropped and
                        // the next one is tried.
                        OnClicked_ClosePopup();
                    }
                    wwwEvent.Dispose();
                }

                /// <summary>
                /// Repeats the display steps Start uses for the first image, for each following
                /// entry after a close; it waits one frame before starting.
                /// </summary>
                IEnumerator LoadPromotionImage( UITexture targetImg, string url )
                {
                    yield return null;

                    if(targetImg == null)
                        yield break;
                    targetImg.mainTexture = null;
                    WWW www = new WWW( url );
                    yield return www;
                    if( string.IsNullOrEmpty( www.error ) ) {
                        targetImg.mainTexture = www.texture;
                        targetImg.gameObject.SetActive( true );
                        if( !EventUIRoot.activeSelf && LoadCompleteDelegate != null )
                            LoadCompleteDelegate();
                        EventUIRoot.SetActive(true);
                   }
                    else {
                        Debug.LogError( www.error );
                        OnClicked_ClosePopup();
                    }
                    www.Dispose();
                }


                /// <summary>
                /// Same text scanner as in FBAppQuitPopup, with the addition of the hide-record
                /// filter.
                /// </summary>
                private void UrlDataParsing( string IncomingData, string urlDataKey )
                {
                    int Index = IncomingData.IndexOf( urlDataKey, 0 );
                    if( Index >= 0 ) {
                        int LastIndex = IncomingData.IndexOf( "]", Index );
                        while( LastIndex > Index ) {
                            string ImageUrl = GetStringValue( IncomingData, "\"ImageUrl", Index );
                            if(!string.IsNullOrEmpty( ImageUrl ) && !GetDoNotShowEventInfo( ImageUrl )) {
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
                /// Searches from StartIndex for Key and returns the first quoted string after its
                /// next ':', or an empty string when Key is not found.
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

                /// <summary>
                /// Drops the current entry, first appending its image URL to the hide record when
                /// the toggle is on and the view is not forced. If entries remain, it clears the
                /// toggle, hides the image and loads the next one; for example, three events and
                /// two closes leave the third showing. Otherwise the popup is destroyed.
                /// </summary>
                public void OnClicked_ClosePopup()
		{
                    if(UrlDatas != null && UrlDatas.Count > 0) {
                        if(!isForcedView && this.toggle.value)
                            SetDoNotShowEventInfo( UrlDatas[0].ImageUrl );
                        UrlDatas.RemoveAt(0);
                    }

                    if(UrlDatas == null || UrlDatas.Count == 0) {
                        Destroy(gameObject);
                    }
                    else {
                        this.toggle.value = false;
                        EventImage.gameObject.SetActive(false);
                        StartCoroutine( LoadPromotionImage( EventImage, UrlDatas[0].ImageUrl ) );
                    }
                }

                /// <summary>
                /// Acts on the entry now shown at index 0; the delegate receives its link even when
                /// that link is empty.
                /// </summary>
                public void OnClicked_EventImage()
                {
                    if(!string.IsNullOrEmpty( UrlDatas[0].LinkUrl )) {
                        Application.OpenURL( UrlDatas[0].LinkUrl );
                    }
                    if(EventLinkDelegate != null)
                        EventLinkDelegate(UrlDatas[0].LinkUrl);
                }

                private void SetDoNotShowEventInfo( string url )
                {
                    // Appends ' //// ' and the URL; within the same day, entries are never
                    // removed.
                    DoNotShowTodayInfo = string.Format( "{0} //// {1}", DoNotShowTodayInfo, url );
                }

                /// <summary>
                /// Matches by substring, so any URL contained anywhere in the record counts as
                /// hidden.
                /// </summary>
                private bool GetDoNotShowEventInfo( string url )
                {
                    if(!isForcedView && DoNotShowTodayInfo.Contains( url ))
                        return true;

                    return false;
                }


                public delegate void FBEventPopupDelegate();
                public delegate void FBEventPopupDelegate2( string value );

                private class UrlData
                {
                    /// <summary>
                    /// Both fields default to empty strings.
                    /// </summary>
                    public string ImageUrl = string.Empty;
                    public string LinkUrl = string.Empty;
                }
        }
}
