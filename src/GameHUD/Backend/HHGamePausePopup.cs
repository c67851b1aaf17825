/*
 * Pause menu popup that allows only one copy, since a second instance destroys itself in Awake. In
 * tournament matches it relabels itself as a give-up dialog and does not pause the game. Otherwise
 * Start stores the game speed, sets it to zero, marks the game paused, records the pause start
 * time and pauses Everyplay recording when that is enabled and running. Buttons are wired by name,
 * and Play undoes the pause before the popup is destroyed.
 */
using System;
using UnityEngine;
using Telnolor.Helper.MiniJson;
using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.CustomUI;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
	public class HHGamePausePopup : HHBackendBase 
	{
		/// <summary>
		/// Game speed before pausing; onClickedPlay restores it.
		/// </summary>
		protected float GameSpeed;
		private DateTime HoldStartTime;

		private static HHGamePausePopup _instance = null;

		private void Awake()
		{
			if(_instance == null)
			{
				_instance = this;
			}
			else
			{
				Destroy(gameObject); 
			}
		}

		private void OnDestroy()
		{
			// Clears the static slot so a later popup can open.
			_instance = null;
		}

		private void Start()
		{
			if(NetworkPlayer.CurrentStage.StageInfo.MatchType == (int)MatchType.Tournament)
			{
				InitGiveUp();
			}
			else
			{
				if(WorldInfo.GameInfo != null)
				{
					GameSpeed = WorldInfo.GameInfo.GameSpeed;
					WorldInfo.GameInfo.SetGameSpeed(0.0f);
					WorldInfo.GameInfo.gamePaused = true;
					HoldStartTime = DateTime.UtcNow;
					if(HHPlayerSetting.instance.bRecordEveryplay && Everyplay.IsRecording())
					{
						Everyplay.PauseRecording ();
					}
				}
			}

			InitButton();
		}

		protected void InitGiveUp()
		{
			HHUILabel[] lBtn = GetComponentsInChildren<HHUILabel>();
			foreach(HHUILabel l in lBtn)
			{
				// Each label is matched by its parent object's name, and the first matching
				// substring wins.
				if(l.transform.parent.name.Contains("Title"))
				{
					l.LocalizedTextKey = "GAME_GIVEUP";
				}else if(l.transform.parent.name.Contains("btnPlay")){
					l.LocalizedTextKey = "BACKEND_RETURN_GAME";
				}else if(l.transform.parent.name.Contains("btnSetting")){
					l.LocalizedTextKey = "BACKEND_SETTING";
				}else if(l.transform.parent.name.Contains("btnSurrender")){
					l.LocalizedTextKey = "GAME_GIVEUP";
				}
				l.SetLocalizedText();
			}
		}

		protected void InitButton()
		{
			UIButton[] lBtn = GetComponentsInChildren<UIButton>();
			for(int i = 0; i<lBtn.Length; ++i)
			{
				// Checks run in order, so a name containing both Surrender and Play is wired only
				// to surrender.
				if(lBtn[i].name.Contains("Surrender"))
				{
					lBtn[i].onClick.Add(new EventDelegate(this, "onClickedSurrender"));
				}else if(lBtn[i].name.Contains("Setting")){
					lBtn[i].onClick.Add(new EventDelegate(this, "onClickedSetting"));
				}else if(lBtn[i].name.Contains("Play")){
					lBtn[i].onClick.Add(new EventDelegate(this, "onClickedPlay"));
				}
			}
		}

		public void onClickedPlay()
		{
			if(NetworkPlayer.CurrentStage.StageInfo.MatchType != (int)MatchType.Tournament && WorldInfo.GameInfo != null)
			{
				TimeSpan ts = DateTime.UtcNow - HoldStartTime;
				// Adds the whole seconds spent paused to the controller's hold total, so 12.8
				// seconds adds 12.
				BackendHUDCtrl.HoldTime += (int)ts.TotalSeconds;

				WorldInfo.GameInfo.SetGameSpeed(GameSpeed);
				WorldInfo.GameInfo.gamePaused = false;
				if(HHPlayerSetting.instance.bRecordEveryplay && HHEveryplayHelper.instance != null && HHEveryplayHelper.instance.isPaused)
				{
					Everyplay.ResumeRecording ();
				}
			}
			Destroy(gameObject);
		}

		public void onClickedSurrender()
		{
			// Clears the paused flag before ending the game with the surrender reason.
			WorldInfo.GameInfo.gamePaused = false;
			WorldInfo.GameInfo.EndGame(null, "Surrender");
			Destroy(gameObject);
		}

		public void onClickedSetting()
		{
			BackendHUDCtrl.InGameSetting();
		}
	}
}
