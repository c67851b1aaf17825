/*
 * Revival popup for team games. It looks up the owned inventory item with a fixed item code, and
 * when there is no such item or its count is zero the game ends at once. Accepting sends a retry
 * request, after a confirmation box when one can be opened. Success records one more use of the
 * item and revives. An error or declining ends the game, and time spent in the popup is added to
 * the controller's hold total.
 */
using System;
using UnityEngine;

using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.Helper.MiniJson;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
	public class HHRevivalPopup : HHBackendBase 
	{
		public HHUILabel RevivalMsg;
		private DateTime HoldStartTime;
		private OwnedInventoryItemInfo OwnedInvItemInfo;
		private HHPopupMessage ConfirmPopup;
		/// <summary>
		/// Set when the request is sent, so further clicks on any button are ignored.
		/// </summary>
		private bool WaitForRequest;

		private void Awake()
		{
			for(int i = 0, end = NetworkPlayer.OwnedInventoryItems.Count; i < end; ++i)
			{
				if(string.Equals("PID2001", NetworkPlayer.OwnedInventoryItems[i].ItemCode))
				{
					OwnedInvItemInfo = NetworkPlayer.OwnedInventoryItems[i];
					break;
				}
			}

			if(OwnedInvItemInfo == null || OwnedInvItemInfo.Count == 0)
			{
				FailedRevival();
			}
		}

		private void Start()
		{
			HoldStartTime = DateTime.UtcNow;
			if(RevivalMsg != null)
			{
				RevivalMsg.SetLocalizedText();
				// Fills the %VALUE% placeholder with the item's count after the localized text is
				// loaded.
				RevivalMsg.text = RevivalMsg.text.Replace("%VALUE%", OwnedInvItemInfo.Count.ToString());
			}
		}

		public void onClickedRevival()
		{
			if(WaitForRequest)
			{
				return;
			}

			ConfirmPopup = HudCtrl.NewMessageBox();
			if(ConfirmPopup != null)
			{
				ConfirmPopup.InitLocalizedText("REVIVAL_CONFIRM_MSG", HHPopupMessage.eMessageType.YesOrNo);
				ConfirmPopup.AddDelegate(HHPopupMessage.eButtonType.OK, this, "OnClicked_RevivalOK");
			}
			else
			{
				// If no message box can be created, the request is sent without asking for
				// confirmation.
				RequestRetryEnterScenarioGame ();
			}
		}

		public void onClickedEnd()
		{
			if(WaitForRequest)
			{
				return;
			}

			FailedRevival ();
		}

		public void OnClicked_RevivalOK()
		{
			if(WaitForRequest)
			{
				return;
			}

			RequestRetryEnterScenarioGame ();
		}

		private void RequestRetryEnterScenarioGame()
		{
			WaitForRequest = true;
			// The response handler is registered before the request is sent.
			HttpClient.ResponseDelegate += RetryEnterScenarioGameDelegate;
			HttpClient.ReqRetryEnterScenarioGame();
		}

		private void RetryEnterScenarioGameDelegate(System.Text.StringBuilder IncomingData)
		{
			JSON jRoot = new JSON(IncomingData.ToString());
			JSON jFault = jRoot["Fault"] as JSON;

			// On a fault the server's message is shown, and its OK button ends the game.
			if(!HHGameHUDControllerBase.ResponseErrorCheck(jFault))
			{
				if(ConfirmPopup == null)
				{
					ConfirmPopup = HudCtrl.NewMessageBox();
				}
				
				if(ConfirmPopup != null)
				{
					ConfirmPopup.Init(jFault.ToString("Message"), HHPopupMessage.eMessageType.Ok);
					ConfirmPopup.AddDelegate(HHPopupMessage.eButtonType.OK, FailedRevival);
				}
				return;
			}

			// Counts the use locally and pushes the updated item record to NetworkPlayer.
			++OwnedInvItemInfo.UsedCount;
			NetworkPlayer.UpdateOwnedInventoryItem(OwnedInvItemInfo);

			SucceedRevival ();
		}

		protected void FailedRevival()
		{
			if(ConfirmPopup != null)
			{
				Destroy(ConfirmPopup.gameObject);
				ConfirmPopup = null;
			}			
			WorldInfo.GameInfo.EndGame(null, "NoOneLives&OutOfLives");
			Destroy(gameObject);
		}

		private void SucceedRevival()
		{
			if(ConfirmPopup != null)
			{
				Destroy(ConfirmPopup.gameObject);
				ConfirmPopup = null;
			}			

			TimeSpan ts = DateTime.UtcNow - HoldStartTime;
			// Adds the whole seconds spent in the popup to the hold total, the same way the pause
			// popup does.
			BackendHUDCtrl.HoldTime += (int)ts.TotalSeconds;
			
			(WorldInfo.GameInfo as HHTeamGame).Revival(true);
			Destroy(gameObject);
		}
	}
}
