/*
 * Runs the pre-login patch flow as a chain of coroutines. Start waits until the HTTP client and
 * the pre-frontend are ready, then switches to the login scene. ResAuth handles an auth response:
 * it checks the client version and starts AnalysisAsset. That coroutine may ask the user about a
 * download, run AssetDownload and finally reach LoginState, or quit the app. Each stage calls
 * NotifyPatchStep, which sets the shared currentStep and updates the label, progress bar and
 * popups. The asset loader's progress callbacks re-run it for the same step. AnswerDownloadResult
 * is shared between the popup callbacks and the waiting coroutine, with EMB_MAX meaning not yet
 * answered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Telnolor.Core;
using Telnolor.AssetBundleHelper;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHAssetPatcher : HHPreFrontendBase
	{
		public CustomUI.HHUILabel lblMainProgressbar;
		public CustomUI.HHUILabel lblPatchComment;
		public UIProgressBar MainProgressbar;
		String BundleHost;
		float currentProgressValue;

		int currentFileIdx;
		int totalFileCount;
		private String[] GamePatchMessages = new String[] {
			"GAMEPATCH_00",
			"GAMEPATCH_01",
			"GAMEPATCH_02",
			"GAMEPATCH_03",
			"GAMEPATCH_04",
			"GAMEPATCH_05",
			"GAMEPATCH_06",
			"GAMEPATCH_07",
			"GAMEPATCH_08",
			"GAMEPATCH_09",
			"GAMEPATCH_10"
		};

		public string LatestVersionFile = "LatestVersion.dat";
		private EMBResult AnswerDownloadResult = EMBResult.EMB_MAX;
		private string currentFilename = String.Empty;

		/// <summary>
		/// Lets a caller poll info.done instead of yielding the instruction directly; done turns
		/// true only after the wrapped instruction finishes.
		/// </summary>
		private IEnumerator YieldInstructionCoroutine(CoroutineInfo info)
		{
			info.done = false;
			yield return info.instruction; 
			info.done = true;
		}

		// Use this for initialization
		IEnumerator Start()
		{
			// Both loops poll once per frame until their dependency exists and is ready.
			while( null == HttpClient || HttpClient.IsReady == false )
			{
				yield return null;
			}

			while( null == PreFrontend || false == PreFrontend.isActiveAndEnabled ){
				yield return null;
			}

			StartCoroutine(LoginState());
		}

		void ResAuth( System.Text.StringBuilder IncomingData )
		{
			// On a failed error check the bundle host is cleared and the app quits, so no key or
			// patch URL is taken from the response.
			CYRATIA.Unity.Client.HHProtocol.AuthResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<CYRATIA.Unity.Client.HHProtocol.AuthResponse>( IncomingData.ToString() );
			if(false == PreFrontend.HttpResponseErrorCheck(response))
			{
				BundleHost = string.Empty;
				StartCoroutine(AppQuit());
				return;
			}

			// The key is generated from ServerExp, and the patch URL stored, before the version
			// check, which can still stop the flow.
			CYRATIA.Unity.Client.HHHttpClient.GenerateKey( response.ServerExp );
			BundleHost = response.PatchURL;

			int Major = 0;
			int Minor = 5;
			int Patch = 52;
			// On a version mismatch only the update popup is shown and asset analysis is never
			// started.
			if(false == HHClientVersion.Match(Major, Minor, Patch))
			{
				StartCoroutine(RequireApplicationUpdate("http://apps.example/?"));
				return;
			}

			StartCoroutine(AnalysisAsset());
		}

		private IEnumerator RequireApplicationUpdate(String appURL)
		{
			HHPopupMessage popup = HudCtrl.NewMessageBox();
			if(null != popup){
				popup.InitLocalizedText( GamePatchMessages[10], 1 );
				// The OK button invokes confirmAppUpdate by name, passing the popup and the URL as
				// its two arguments.
				popup.AddDelegate(HHPopupMessage.eButtonType.OK, this, "confirmAppUpdate", popup, appURL );
			}
			yield break;
		}

		// Callback function, 
		private void confirmAppUpdate(HHPopupMessage InPopup, String appURL)
		{
			if(null != InPopup)
			{
				InPopup.onClickedPopupClose();
			}

			if( false == String.IsNullOrEmpty(appURL) )
			{
				Application.OpenURL(appURL);
			}

			// Quit runs even when the URL is empty and nothing was opened.
			Application.Quit();
		}

		private IEnumerator AnalysisAsset()
		{
			currentStep = EPatchStep.None;
			NotifyPatchStep(currentStep);
			
			// Each step change is followed by a frame yield, so its label can render before the
			// next step replaces it.
			yield return null;

			while( false == NxAssetLoader.instance.IsReady )
			{
				yield return null;
			}

			currentStep = EPatchStep.InitAssetLoader;
			NotifyPatchStep(currentStep);

			yield return null;
			currentStep = EPatchStep.LoadLatestVersionFile;
			NotifyPatchStep(currentStep);
			
			yield return null;
			currentStep = EPatchStep.AnalysingAsset;
			NotifyPatchStep(currentStep);

			yield return null;
			// While this runs, DisplayBundleUpdate refreshes the progress bar, because currentStep
			// is already AnalysingAsset.
			YieldInstruction coroutine = StartCoroutine( NxAssetLoader.instance.AnalysisLatestVersion(
				BundleHost,
				LatestVersionFile, 
				DisplayBundleUpdate
				)
			);

			CoroutineInfo ci = new CoroutineInfo ();
			ci.instruction = coroutine;
			StartCoroutine(YieldInstructionCoroutine(ci));
			while (!ci.done) {
				yield return null;
			}
			
			currentStep = EPatchStep.AssetEvaluated;
			NotifyPatchStep(currentStep);
			
			yield return new WaitForSeconds(0.25f);
			if( NxAssetLoader.instance.RequireDownload() )
			{
				// Reset to the waiting state before the AssetInquire notification, which sets YES
				// at once on LAN.
				AnswerDownloadResult = EMBResult.EMB_MAX;
				currentStep = EPatchStep.AssetInquire;
				NotifyPatchStep(currentStep);

				yield return null;

				// Waits until a popup button or the LAN branch of NotifyPatchStep stores an
				// answer. EMB_OK is what the Cancel button sets, so it leads to DownloadCanceled
				// and quitting rather than a download.
				while(EMBResult.EMB_MAX == AnswerDownloadResult){
					yield return null;
				}

				if(EMBResult.EMB_OK == AnswerDownloadResult || EMBResult.EMB_OK == AnswerDownloadResult)
				{
					currentStep = EPatchStep.DownloadCanceled;
					NotifyPatchStep(currentStep);
					
					yield return null;
					StartCoroutine(AppQuit());
					yield break;
				}
				
				// Reaching this point means the answer was EMB_YES.
				StartCoroutine(AssetDownload());
			}
			else
			{
				// If nothing needs downloading, the flow goes straight to login.
				StartCoroutine(LoginState());
			}
		}

		private IEnumerator AssetDownload()
		{
			currentStep = EPatchStep.BeginAssetDownload;
			NotifyPatchStep(currentStep);

			yield return null;
			currentStep = EPatchStep.AssetDownloading;
			NotifyPatchStep(currentStep);

			yield return null;
			// Two callbacks feed the UI: per-file progress with its filename, and the index of the
			// current file out of the total count.
			YieldInstruction coroutine = StartCoroutine( NxAssetLoader.instance.DownloadLatestVersion(
				BundleHost, 
				DisplayBundleDownload,
				DisplayTotalDownloadStatus
				) 
			);

			CoroutineInfo ci = new CoroutineInfo ();
			ci.instruction = coroutine;
			StartCoroutine(YieldInstructionCoroutine(ci));
			while (!ci.done) {
				yield return null;
			}
			
			currentStep = EPatchStep.AssetDownloadCompleted;
			NotifyPatchStep(currentStep);
			
			yield return null;
			currentStep = EPatchStep.AssetLoading;
			NotifyPatchStep(currentStep);

			yield return null;
			StartCoroutine(LoginState());
		}

		/// <summary>
		/// Each loader callback stores its values and re-runs NotifyPatchStep for the unchanged
		/// step. Only the AnalysingAsset and AssetDownloading cases read these values, so updates
		/// at other steps only repeat that step's label.
		/// </summary>
		private void DisplayBundleUpdate(float fProgressValue)
		{
			currentProgressValue = fProgressValue;
			NotifyPatchStep(currentStep);
		}

		private void DisplayBundleDownload(float fProgressValue, string currentFilename)
		{
			currentProgressValue	= fProgressValue;
			this.currentFilename	= currentFilename;
			NotifyPatchStep(currentStep);
		}

		private void DisplayTotalDownloadStatus(int currentFileIdx, int totalFileCount)
		{
			this.currentFileIdx		= currentFileIdx;
			this.totalFileCount		= totalFileCount;
			NotifyPatchStep(currentStep);
		}

		private void DeactivatePatchUIComponent()
		{
			if( null != MainProgressbar )
			{
				MainProgressbar.gameObject.SetActive(false);
			}
			if( null != lblPatchComment )
			{
				lblPatchComment.gameObject.SetActive(false);
			}	
		}

		private EPatchStep currentStep
		{
			get;
			set;
		}

		/// <summary>
		/// Every UI element is null-checked on its own, so a scene missing any of the label,
		/// progress bar or progress text still advances through the steps.
		/// </summary>
		private void NotifyPatchStep(EPatchStep currentStep)
		{
			this.currentStep = currentStep;

			switch(this.currentStep)
			{
			case EPatchStep.None:
				if(null != lblPatchComment)
				{
					lblPatchComment.gameObject.SetActive(true);
					lblPatchComment.SetText(String.Empty);
				}
				break;
			
			case EPatchStep.InitAssetLoader:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[0]); }
				break;

			case EPatchStep.LoadLatestVersionFile:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[1]); }
				break;

			case EPatchStep.AnalysingAsset:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[2]); }
				
				if(null != MainProgressbar)
				{
					MainProgressbar.gameObject.SetActive(true);
					MainProgressbar.value = currentProgressValue;
					
					if(null != lblMainProgressbar)
					{
						// For example, progress 0.456 is shown as "45.6 %".
						lblMainProgressbar.SetText( String.Format("{0} %", (currentProgressValue * 100.0f).ToString("F1")) );
					}
				}
				break;

			case EPatchStep.AssetEvaluated:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[3]); }
				
				if(null != MainProgressbar)
				{
					MainProgressbar.gameObject.SetActive(false);
				}
				break;

			case EPatchStep.AssetInquire:
				// Off a local network the user is asked before downloading. On LAN the answer is
				// set to YES at once with no popup, which is why AnalysisAsset resets the answer
				// before notifying this step.
				if( Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork )
				{
					HHPopupMessage popup = HudCtrl.NewMessageBox();
					if(null != popup)
					{
						popup.InitLocalizedText(GamePatchMessages[4], 3);
						popup.AddDelegate(HHPopupMessage.eButtonType.OK, DownloadInquireOk, popup);
						popup.AddDelegate(HHPopupMessage.eButtonType.Cancel, DownloadInquireCancel, popup);
					}
				}
				else
				{
					AnswerDownloadResult = EMBResult.EMB_YES;
				}
				break;

			case EPatchStep.BeginAssetDownload:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[5]); }
				break;

			case EPatchStep.AssetDownloading:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[6]); }

				if(null != MainProgressbar)
				{
					MainProgressbar.gameObject.SetActive(true);
					// Mathf.Max(1, …) avoids dividing by zero while the total is still 0. For
					// example, file 3 of 12 gives 0.25 and the text "3 / 12 (25.0 %)".
					MainProgressbar.value = (float)currentFileIdx / Mathf.Max(1, totalFileCount);

					if(null != lblMainProgressbar)
					{
						lblMainProgressbar.SetText( String.Format("{0} / {1} ({2} %)", currentFileIdx, totalFileCount, ((float)currentFileIdx / Mathf.Max(1, totalFileCount) * 100.0f).ToString("F1") ) );
					}
				}
				break;

			case EPatchStep.AssetDownloadCompleted:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[7]); }

				if(null != MainProgressbar)
				{
					MainProgressbar.gameObject.SetActive(false);
				}
				break;

			case EPatchStep.AssetLoading:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[8]); }	
				DeactivatePatchUIComponent();
				
				// The loading indicator started here is stopped by updateGamePatch or AppQuit.
				Telnolor.UnityCommon.FBLoadingIndicator.instance.Play();
				break;

			case EPatchStep.DownloadCanceled:
				if(null != lblPatchComment) { lblPatchComment.SetLocalizedText(GamePatchMessages[9]); }
				DeactivatePatchUIComponent();
				break;
			}
		}

		void DownloadInquireOk(object arg)
		{
			HHPopupMessage popup = (HHPopupMessage)arg;
			AnswerDownloadResult = EMBResult.EMB_YES;

			if(null != popup){
				popup.onClickedPopupClose();
			}
		}

		void DownloadInquireCancel(object arg)
		{
			HHPopupMessage popup = (HHPopupMessage)arg;
			// Cancel stores EMB_OK, which AnalysisAsset treats as a cancelled download.
			AnswerDownloadResult = EMBResult.EMB_OK;
			
			if(null != popup){
				popup.onClickedPopupClose();
			}

			DeactivatePatchUIComponent();
		}

		void updateGamePatch()
		{
			Telnolor.UnityCommon.FBLoadingIndicator.instance.Stop();
		}

		IEnumerator LoginState()
		{
			// Waits again because LoginState is reached both from Start and at the end of
			// patching. After the scene change this object is deactivated.
			while( null == PreFrontend || false == PreFrontend.isActiveAndEnabled ){
				yield return null;
			}

			PreFrontend.sceneChange(GAMEHUD_SCENE.LOGIN);
			this.gameObject.SetActive(false);
		}

		IEnumerator AppQuit()
		{
			// Deactivating the object halts its other coroutines. The exit popup is then shown,
			// and the object is destroyed one second later.
			this.gameObject.SetActive(false);
			Telnolor.UnityCommon.FBLoadingIndicator.instance.Stop();

			HudCtrl.GameExitPopup(false);
			GameObject.Destroy(this.gameObject, 1.0f);
			yield break;
		}

		void OnDestroy(){
			StopAllCoroutines();
		}
	}

}
