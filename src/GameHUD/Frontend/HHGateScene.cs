/*
 * Runs the startup network handshake as a per-frame state machine: Start checks for the archetype
 * data manager and begins at GAME_INFO, then Update dispatches on _state each frame. Each request
 * step sets _state to NONE, registers a coroutine callback on the shared HTTP client and sends the
 * request, so nothing else runs until the callback moves the state on. The constant-data response
 * goes to the static delegate and then leads to USER_INFO. The user-info response is stored on the
 * network player and leads to SUCCESS, which changes to the NOTICE scene. A failed fault check in
 * either response leads to APP_QUIT.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using Telnolor.Helper.MiniJson;
using Telnolor.UnityCommon;
using Telnolor.Core;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.GameHUD.Frontend
{
	public class HHGateScene : HHPreFrontendBase
	{
		public delegate void SetupGameInfoData(JSON resConstDataAPI);
		/// <summary>
		/// Static, so any code can decide how the constant-data response is applied; when it is
		/// null the response is only checked for a fault.
		/// </summary>
		public static SetupGameInfoData delegateSetupGameInfoData = null;

		private enum eGateState
		{
			NONE = 0,
			INVENTORY_QUERY,
			GAME_INFO,
			USER_INFO,
			SUCCESS,
			IDLE,
			APP_QUIT
		}
		/// <summary>
		/// NONE means a response is pending or the flow has finished, and Update does nothing then
		/// because no case matches it.
		/// </summary>
		private eGateState _state;
		/// <summary>
		/// Read only by updateInventoryQuery, which stays in INVENTORY_QUERY until this becomes
		/// true.
		/// </summary>
		public bool _inventoryQueryComplete;

		void Start()
		{
			if(ArchetypeDataMgr == null)
			{
				throw new NullReferenceException("HHArchetypeDataManager is null.");
			}

			_state = eGateState.GAME_INFO;
		}

		void Update()
		{
			switch(_state)
			{
				case eGateState.INVENTORY_QUERY:	updateInventoryQuery();	break;
				case eGateState.GAME_INFO:			updateGameInfo();		break;
				case eGateState.USER_INFO:			updateUserInfo();		break;
				case eGateState.SUCCESS:			updateSuccess();		break;
				case eGateState.IDLE:				updateIdle();			break;
				case eGateState.APP_QUIT:			updateAppQuit();		break;
			}
		}

		private void updateInventoryQuery()
		{
			if(!_inventoryQueryComplete)
			{
				return;
			}

			_state = eGateState.GAME_INFO;		
		}

		private void updateGameInfo()
		{
			// Cleared before sending so that later frames do not send the request again while the
			// response is pending.
			_state = eGateState.NONE;

			// The callback has to be registered before the request, because the client hands the
			// response body to whatever delegate is set.
			HttpClient.IEnumeratorResponseDelegate = ConstDataDelegate;
			HttpClient.ReqConstData();
		}

		private void updateUserInfo()
		{
			_state = eGateState.NONE;

			HttpClient.IEnumeratorResponseDelegate = UserInfoDelegate;
			HttpClient.ReqUserInfo();
		}

		private void updateSuccess()
		{
			_state = eGateState.NONE;

			PreFrontend.sceneChange(GAMEHUD_SCENE.NOTICE);
		}

		private void updateIdle()
		{
			if(Input.GetMouseButtonDown(0))
			{
				PreFrontend.sceneChange(GAMEHUD_SCENE.NOTICE);
				_state = eGateState.NONE;
			}
		}

		private void updateAppQuit()
		{
			FBLoadingIndicator.instance.Stop();

			// The exit popup is created only when none exists, so it is not opened twice.
			if(FBAppQuitPopup.instance == null)
			{
				HudCtrl.GameExitPopup(false);
			}

			_state = eGateState.NONE;
		}

		private IEnumerator ConstDataDelegate(StringBuilder IncomingData)
		{
			// Unregisters itself first so that a later response is not routed back into this
			// handler.
			HttpClient.IEnumeratorResponseDelegate = null;

			JSON response = new JSON(IncomingData.ToString());	

			// A false result means the response carried a fault, so the rest of the setup is
			// skipped and the app goes to the quit flow.
			if(!PreFrontend.HttpResponseErrorCheck(response["Fault"] as JSON))
			{
				_state = eGateState.APP_QUIT;
				yield break;
			}

			if (delegateSetupGameInfoData != null)
			{
				delegateSetupGameInfoData(response);
			}

			// Waits one frame after applying the game info before the user-info request is sent.
			yield return null;

			_state = eGateState.USER_INFO;
		}

		private IEnumerator UserInfoDelegate(StringBuilder IncomingData)
		{
			HttpClient.IEnumeratorResponseDelegate = null;

			JSON response = new JSON(IncomingData.ToString());	

			if(!PreFrontend.HttpResponseErrorCheck(response["Fault"] as JSON))
			{
				_state = eGateState.APP_QUIT;
				yield break;
			}

			NetworkPlayer.SetUserInfo(response);

			_state = eGateState.SUCCESS;
		}
	}
}
