/*
 * Drives the post-match result screen. Once the stage-clear response arrives, it shows the win,
 * draw or fail visuals, counts up player and character experience and gold, reveals treasure-box
 * or arena rewards one at a time, sets up the result buttons and a battle-record popup, and plays
 * the result sounds. Start runs the Init methods once in a fixed order. Update then advances three
 * independent timers: the experience count-up (wins only), the reward reveal and the damage bars.
 * The response also feeds back into NetworkPlayer, which receives character stats, inventory
 * items, currencies, crests, scenario progress and finally the server's PlayerInfo. The button
 * handlers return to a frontend scene chosen by the match type.
 */
using static CYRATIA.Unity.Client.HHProtocol;
using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.CustomUI;
using Telnolor.HiddenHeart.Common;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.Level;
using Telnolor.Network;
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{

	public class HHBackendResult : HHBackendBase
	{
		/// <summary>
		/// Animation state for one character card. Experience is held as a level-relative fraction:
		/// CurExpPercent and NewExpPercent are 0..1 within their own levels, and TotalExpPercent
		/// adds the number of levels gained, so going from 0.3 at level 4 to 0.5 at level 6 gives
		/// 2.5.
		/// </summary>
		private class CharacterObject
		{
			public int CurLevel;
			public int NewLevel;
			/// <summary>
			/// Integer part of the previous frame's interpolated experience, which UpdateCharacter
			/// uses to detect each whole level crossed.
			/// </summary>
			public int OldExpValue;
			public int AddExp;

			public Transform root;
			public UILabel lblLevel;
			public UIProgressBar CharExp;
			public UILabel lblAddExp;
			public UILabel lblExpPercent;
			public GameObject goLevelUp;
			
			public float CurExpPercent;
			public float NewExpPercent;
			public float TotalExpPercent;
		}

		private MatchType CurrentMatchType = MatchType.SCENARIO_PLAY;
		private bool		bPlayerWin	= false;
		
		private cgt_StageInfo	CurStageInfo	= null;
		private cgt_StageInfo	NextStageInfo	= null;

		/// <summary>
		/// Reads the same field as ArenaClearReward. Start waits until this cast succeeds, so an
		/// arena result is reached only when its response also casts to LeaveGameResponse.
		/// </summary>
		LeaveGameResponse StageClearInfo { get { return BackendHUDCtrl.StageClearReward as LeaveGameResponse; } }

		/// <summary>
		/// Seconds on a win before the bonus badges appear and the experience count-up starts.
		/// </summary>
		private float UpdateDelayDuration = 0.4f;
		/// <summary>
		/// Counts down from UpdateTime. Update keeps animating while it is at least zero, so the
		/// last step sees a negative value, which the clamped lerps turn into the final values.
		/// </summary>
		private float UpdateDuration = 0.7f;
		private const float UpdateTime = 0.7f;

		//////////////////Object
		public GameObject UIPanel;
		private AudioClip	TreasureBoxObtainSFX = null;
		private const string StageSuccessSFXPath = "Sounds.Sounds.SFX_UI_Stage_Success";
		private const string TreasureBoxPath = "Sounds.Sounds.SFX_UI_Treasure_Obtain";

		public GameObject Result_Success_Stronghold;
		public GameObject Reuslt_Success_GradeSilver;
		public GameObject Reuslt_Success_GradeGold;
		public GameObject Result_Success_Common;
		public GameObject Result_Fail;

		/// <summary>
		/// Player bar state, encoded like CharacterObject: TotalPlayerExp is NewPlayerExp plus the
		/// levels gained, and OldPlayerExp keeps the integer part from the previous frame.
		/// </summary>
		int CurPlayerLevel = 1;
		float CurPlayerExp = 0;
		int NewPlayerLevel = 1;
		float NewPlayerExp = 0;
		float TotalPlayerExp = 0;
		int OldPlayerExp = 0;
		public UILabel	lblLevel;			//Lv.~~~
		int AddGold;
		public UILabel	lblAddGold;			//Add Gold
		public GameObject GoldBonus;

		float AddPlayerExp = 0;
		public UILabel	lblAddExp;			//Add Exp
		public UILabel	lblExpPercent;		//Exp Percentage
		public UIProgressBar UserExp;
		public GameObject ExpBonus;

		public GameObject CharacterRoot;

		private List<CharacterObject> CharacterObjs = new List<CharacterObject>();

		/// <summary>
		/// One treasure-box slot. BoxIcon is the box icon, rewardObjs are the children shown when
		/// UpdateRewardItem opens it, and strTooltip is the text OpenRewardTooltip shows on tap;
		/// empty text means no tooltip.
		/// </summary>
		private class RewardObject
		{
			public Transform root;
			public GameObject BoxIcon;
			public bool isOpen;
			public List<GameObject> rewardObjs = new List<GameObject>();
			public string strTooltip = string.Empty;

			/// <summary>
			/// Reads and renames the root GameObject; SetRewardItem sets it to the box's
			/// TreasureBoxUID.
			/// </summary>
			public string name
			{
				get { return root.name; }
				set { root.name = value; }
			}
			
		}

		/// <summary>
		/// Countdown in seconds to the next reveal step; each step resets it to 0.1.
		/// </summary>
		private float RewardItemDuration = 0f;
		private bool isRewardItemOpenComplete = false;

		public Transform trRewardRoot;
		public UIPanel RewardScrollRoot;
		public HHUILabel lblRewardFailed;
		public GameObject ItemBonus;

		public GameObject ArenaRewardRoot;
		public UILabel lblArenaScore;
		public UILabel lblArenaWin;
		public UILabel lblArenaPoint;

		public TweenAlpha taRewardItemTooltip;
		
		private Transform trRewardItemTooltip = null;
		public UILabel lblRewardItemTooptip;
		private LeaveArenaResponse ArenaClearReward { get { return BackendHUDCtrl.StageClearReward as LeaveArenaResponse; } }

		private List<RewardObject>	RewardObjects = new List<RewardObject>();

		public UIButton btnNextStage;
		public UIButton btnRetry;
		public UIButton btnExit;
		public UIButton btnBattleRecord;

		///////////////////////////////////////////////////
		//BattleRecord
		public class DamageInfo
		{
			public float damage = 0f;
			public UILabel lblDamage = null;
			public UIProgressBar progressbar = null;
			/// <summary>
			/// Set once the bar reaches this slot's damage; OnClicked_BattleRecordOpen clears it so
			/// the bar replays.
			/// </summary>
			public bool isUpdateComplete = false;
		}

		/// <summary>
		/// Highest damage among the slots of every team that was initialized, so the bars of all
		/// teams are scaled against the same maximum.
		/// </summary>
		private float HighDamage = 0f;
		/// <summary>
		/// Starts below zero, so a damage animation already runs right after load, before the popup
		/// is opened; OnClicked_BattleRecordOpen resets it to 0 to replay it.
		/// </summary>
		private float DamageUpdateDuration = -1f;
		private const float DamageUpdateTime = 1f;
		List<DamageInfo> DamageInfos = new List<DamageInfo>();

		public GameObject BattleRecordPopup;
		public GameObject BattleRecordCOOPPopup;
		public GameObject BattleRecordArenaPopup;
		GameObject goBattleRecordPopup = null;

		public GameObject ShareEveryPlayRoot;

		private IEnumerator Start()
		{
			// Waits for the controller to hold a LeaveGameResponse, since every Init below reads
			// from it.
			while (StageClearInfo == null)
				yield return null;

			UIPanel.SetActive(true);

			CurrentMatchType = (WorldInfo.GameInfo as HHTeamGame).CurrentMatchType;
			bPlayerWin = (WorldInfo.GameInfo as HHTeamGame).bPlayerWin;

			// Cached before any Init so that InitStageClearData, GetButtonActiveState and
			// OnClicked_Exit all work from the stage that was played.
			CurStageInfo = NetworkPlayer.CurrentStage.StageInfo;
			// Must run before InitButton, which hides NextStage when this leaves NextStageInfo
			// null.
			InitStageClearData();
			InitResult();
			// Reads the pre-match level and exp from NetworkPlayer.PlayerInfo, so it has to run
			// before that object is replaced below.
			InitUserInfo();
			InitCharacter();
			InitReward();
			InitButton();
			InitBattleRecord();

			// The player info is replaced only after all Init calls. Currency that SetRewardItem
			// added locally went to the object being replaced here whenever the response carries
			// its own PlayerInfo.
			if (StageClearInfo.PlayerInfo != null)
				NetworkPlayer.PlayerInfo = StageClearInfo.PlayerInfo;

			if (HHPlayerSetting.instance.AlertSetting_ScenarioPlayTicket)
				HHLocalNotification.Receive_ScenarioPlayTicketFullCharge();

			if (this.ShareEveryPlayRoot != null)
				this.ShareEveryPlayRoot.SetActive(HHPlayerSetting.instance.bRecordEveryplay);

			// Sounds load alongside the animations; until the chest clip is loaded, boxes open
			// without sound.
			StartCoroutine(LoadSound());
		}

		void OnDestroy()
		{
			// Restores the BGM and ambient volume in case the screen is left before
			// ResetDefaultBGMVolume has run.
			if (HHPlayerSetting.instance != null && HHPlayerSetting.instance.ToggleBGM)
			{
				HHPlayerSetting.instance.SetVolume(HHPlayerSetting.instance.DefaultVolumeBGM);

				HHZoneAmbientSoundPlayer ambientSound = NxSingleton<HHZoneAmbientSoundPlayer>.instance;
				if (ambientSound != null)
				{
					ambientSound.SetVolume(ambientSound.GetDefaultMasterVolume());
				}
			}
		}

		IEnumerator LoadSound()
		{
			// With SFX muted nothing is loaded, so TreasureBoxObtainSFX stays null and box
			// openings play no sound.
			if (HHPlayerSetting.instance.VolumeSFX == 0)
				yield break;

			AudioClip SFX = null;

			NxSoundAssetManager SoundAssetManager = NxSingleton<NxSoundAssetManager>.instance;
			if (SoundAssetManager == null)	yield break;

			if (bPlayerWin)
			{
				SFX = SoundAssetManager.asset(StageSuccessSFXPath);

				// If the clip is not cached, the load is requested, the manager is polled each
				// frame until it reports completion, and the clip is read again; a clip that is
				// still null is skipped.
				if (SFX == null)
				{
					SoundAssetManager.LoadSoundAsset(StageSuccessSFXPath);
					while (SoundAssetManager.IsLoadSoundCompleted == false)
						yield return null;
					SFX = SoundAssetManager.asset(StageSuccessSFXPath);
				}
				
				if (SFX != null)
				{
					NGUITools.PlaySound(SFX, HHPlayerSetting.instance.VolumeSFX);

					if (HHPlayerSetting.instance.ToggleBGM)
					{
						// Ducks BGM and ambient sound to a quarter of their defaults while the
						// success sound plays, and schedules the restore 0.1 s after the clip
						// ends.
						StartCoroutine(ResetDefaultBGMVolume(SFX.length + 0.1f));

						HHPlayerSetting.instance.SetVolume(HHPlayerSetting.instance.DefaultVolumeBGM * 0.25f);

						HHZoneAmbientSoundPlayer ambientSound = NxSingleton<HHZoneAmbientSoundPlayer>.instance;
						if (ambientSound != null)
						{
							ambientSound.SetVolume(ambientSound.GetDefaultMasterVolume() * 0.25f);
						}
					}
				}
			}

			// Loaded on wins and losses alike, because UpdateRewardItem uses it whenever boxes
			// open.
			TreasureBoxObtainSFX = SoundAssetManager.asset(TreasureBoxPath);

			if (TreasureBoxObtainSFX == null)
			{
				SoundAssetManager.LoadSoundAsset(TreasureBoxPath);
				while (SoundAssetManager.IsLoadSoundCompleted == false)
					yield return null;
				TreasureBoxObtainSFX = SoundAssetManager.asset(TreasureBoxPath);
			}
		}

		/// <summary>
		/// Restores the default volumes after the delay, but only if BGM is still enabled.
		/// </summary>
		IEnumerator ResetDefaultBGMVolume(float duration)
		{
			yield return new WaitForSeconds(duration);

			if (HHPlayerSetting.instance != null && HHPlayerSetting.instance.ToggleBGM)
			{
				HHPlayerSetting.instance.SetVolume(HHPlayerSetting.instance.DefaultVolumeBGM);

				HHZoneAmbientSoundPlayer ambientSound = NxSingleton<HHZoneAmbientSoundPlayer>.instance;
				if (ambientSound != null)
				{
					ambientSound.SetVolume(ambientSound.GetDefaultMasterVolume());
				}
			}
		}

		void Update()
		{
			float DeltaTime = Time.deltaTime;
			// The delay and count-up sequence runs only on a win; reward reveals and battle-record
			// bars advance every frame regardless.
			if (bPlayerWin)
			{
				if (UpdateDelayDuration > 0f)
				{
					UpdateDelayDuration -= DeltaTime;
					// Fires once, on the frame the delay crosses zero. Each consumable taken into
					// the stage whose name contains one of the three codes activates the matching
					// bonus badge.
					if (UpdateDelayDuration <= 0f)
					{
						//보너스 표시
						List<string> ConsumableItems = NetworkPlayer.CurrentStage.EnterConsumableItem;
						for(int i=0,range=ConsumableItems.Count; i<range; i++)
						{
							if (ConsumableItems[i].Contains("PID1001") )
							{
								GoldBonus.SetActive(true);
							}
							else if(ConsumableItems[i].Contains("PID1002"))
							{
								ExpBonus.SetActive(true);
							}
							else if (ConsumableItems[i].Contains("PID1003"))
							{
								ItemBonus.SetActive(true);
							}
						}
					}
				}
				else if(UpdateDuration >= 0f)
				{
					// Decrements before updating, so the first frame already shows progress and
					// the last frame, with UpdateDuration below zero, lands exactly on the end
					// values.
					UpdateDuration -= DeltaTime;
					UpdateUserInfo();
					UpdateCharacter();
				}
			}

			UpdateReward(DeltaTime);
			UpdateBattleRecordDamage(DeltaTime);
		}

		private void InitStageClearData()
		{
			// Only normal scenario play records the clear grade and looks up a next stage; for
			// every other mode NextStageInfo stays null.
			if (CurrentMatchType == MatchType.SCENARIO_PLAY)
			{
				// Runs before the next-stage lookup, which checks which stages are opened.
				NetworkPlayer.UpdateScenarioGameInfo(CurStageInfo, StageClearInfo.ClearGrade);
				NextStageInfo = GetNextOpenedStageInfo();
			}
		}

		/// <summary>
		/// Looks up the stage after the one just played, using its type, sequence and difficulty.
		/// </summary>
		public cgt_StageInfo GetNextOpenedStageInfo()
		{
			int StageType = CurStageInfo.StageType;
			int StageSeq = CurStageInfo.StageSeq;
			int Difficulty = CurStageInfo.GameDifficulty;

			return GetNextOpenedStageInfo(StageType, StageSeq, Difficulty);
		}

		/// <summary>
		/// Finds the next opened stage after stageSeq within this stage type and difficulty, and
		/// moves on to the next stage type, starting from its first stage, when none is found here.
		/// It returns null when a stage list is missing or empty, or when the candidate stage is
		/// not opened.
		/// </summary>
		public cgt_StageInfo GetNextOpenedStageInfo(int stageType, int stageSeq, int difficulty)
		{
			List<cgt_StageInfo> stageList = NxSingleton<HHArchetypeDataManager>.instance.GetStageInfo((StageType)stageType, difficulty);
			if (stageList == null || stageList.Count == 0)
				return null;

			// Sequence 0 means entering a stage type from its start: the first stage is returned
			// if it is opened; otherwise the search continues as if it came after sequence 1.
			if (stageSeq == 0)
			{
				if (HHGameHUDHelper.IsOpenedScenarioStage(stageList[0]))
					return stageList[0];
				else
					stageSeq = 1;
			}

			for (int i = 0, range = stageList.Count; i < range; ++i)
			{
				// The last entry has no successor here, so the loop stops and the search falls
				// through to the next stage type.
				if (stageList.Count <= i + 1)
					break;

				if (stageList[i].StageSeq == stageSeq)
				{
					// For difficulties other than 1 only the immediate successor counts. For
					// example, after sequence 3 only the entry that follows it is checked, and if
					// that entry is closed the answer is null, not a later stage.
					if (difficulty != 1)
					{
						if( HHGameHUDHelper.IsOpenedScenarioStage(stageList[i + 1]))
						return stageList[i + 1];
						else
							return null;
					}
					else
					{
						// For difficulty 1 the later entries are scanned. The first opened entry
						// is returned and closed entries are skipped, except an entry with
						// StageDivision 2: if that one is closed, the search ends with null.
						for (int j = 1 ; i + j < range ; ++j)
						{
							if (stageList[i + j].StageDivision == 2)
							{
								if (HHGameHUDHelper.IsOpenedScenarioStage(stageList[i + j]))
									return stageList[i + j];
								else
									return null;
							}
							else
							{
								if (HHGameHUDHelper.IsOpenedScenarioStage(stageList[i + j]))
									return stageList[i + j];
								else
									continue;
							}
						}
					}
				}
			}

			// No match in this type, so the search restarts from the beginning of the next stage
			// type and recurses until a list comes back null or empty.
			return GetNextOpenedStageInfo(stageType + 1 , 0, difficulty);
		}
		///////////////////////////////////////////////////
		//Result
		///////////////////////////////////////////////////

		private void InitResult()
		{
			// A non-win hides the whole success group through its parent and switches the fail
			// panel's label to the draw text key.
			if( bPlayerWin == false )
			{
				Result_Success_Stronghold.transform.parent.gameObject.SetActive(false);
				HHUILabel uiLab = Result_Fail.GetComponentInChildren<HHUILabel>();
				if (uiLab != null)
					uiLab.LocalizedTextKey = "BATTLE_RESULT_DRAW";
			}
			else
			{
				Result_Fail.SetActive(false);

				SetResultClearGrade();

				// Division 1 stages and arena wins use the common success panel; all other wins
				// use the stronghold panel.
				if(NetworkPlayer.CurrentStage.StageInfo.StageDivision == 1 || CurrentMatchType == MatchType.ARENA)
				{
					Result_Success_Stronghold.SetActive(false);
				}
				else
				{
					Result_Success_Common.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Hides the grade icons above the grade reached: grade 1 hides silver and gold, grade 2
		/// hides gold only, and 3 or more keeps both.
		/// </summary>
		private void SetResultClearGrade()
		{
			int ClearGrade = StageClearInfo.ClearGrade;

			if (ClearGrade < 3)
				Reuslt_Success_GradeGold.SetActive(false);

			if(ClearGrade <2)
				Reuslt_Success_GradeSilver.SetActive(false);
		}
		
		///////////////////////////////////////////////////
		//USER INFO
		private void InitUserInfo()
		{
			// Without a UserInfo object nothing is set up, and the experience labels keep their
			// scene values.
			Transform UserInfo = NxActorBase.FindObjectByNameBFS(transform, "UserInfo");
			if (UserInfo == null)
				return;

			CurPlayerLevel = NetworkPlayer.PlayerInfo.PlayerLevel;

			float MaxExp = ArchetypeDataMgr.GetPlayerLevelExp(CurPlayerLevel);
			// A -1 from the level table is shown as a full bar with no level change.
			if (MaxExp == -1 )
			{
				//만렙
				CurPlayerExp = 1.0f;
				NewPlayerLevel = CurPlayerLevel;
				NewPlayerExp = 1f;
				TotalPlayerExp = NewPlayerExp;
			}
			else
			{
				//만렙이 아님
				CurPlayerExp = (float)NetworkPlayer.PlayerInfo.PlayerExp / MaxExp;
				// Without server PlayerInfo the bar stays where it is and no gain is animated on
				// it.
				if (StageClearInfo.PlayerInfo == null)
				{
					NewPlayerLevel = CurPlayerLevel;
					NewPlayerExp = CurPlayerExp;
					TotalPlayerExp = NewPlayerExp;
				}
				else
				{
					NewPlayerLevel = StageClearInfo.PlayerInfo.PlayerLevel;
					if( CurPlayerLevel == NewPlayerLevel )
					{
						// The level is unchanged, so the MaxExp of the current level still
						// applies.
						NewPlayerExp = (float)StageClearInfo.PlayerInfo.PlayerExp / MaxExp;
					}
					else
					{
						MaxExp = ArchetypeDataMgr.GetPlayerLevelExp(NewPlayerLevel);
						NewPlayerExp = (MaxExp == -1) ? 1f : (float)StageClearInfo.PlayerInfo.PlayerExp / MaxExp;

						// Only a level change that ends at 15 or above moves the rating prompt
						// state from None to View.
						if (NewPlayerLevel >= 15 && HHPlayerSetting.instance.RateMyApp == HHPlayerSetting.RateMyAppState.None)
						{
							HHPlayerSetting.instance.RateMyApp = HHPlayerSetting.RateMyAppState.View;
						}
					}
				}

				// Levels gained become the integer part. Example: level 5 with 300 of 1000 exp
				// gives 0.3; a new level 6 with 120 of 1200 gives NewPlayerExp 0.1 and
				// TotalPlayerExp 1.1, so the bar runs from 0.3 past one full level and ends at
				// 0.1.
				TotalPlayerExp = NewPlayerExp + (NewPlayerLevel-CurPlayerLevel);
			}

			AddPlayerExp = StageClearInfo.ClearExp;
			AddGold		= StageClearInfo.ClearGold;

			// The labels start at the pre-match values with +0 gains, and UpdateUserInfo counts
			// them up.
			UserExp.value = CurPlayerExp;

			lblLevel.text = string.Format("Lv.{0:#,##0}", CurPlayerLevel);
			lblAddGold.text = string.Format("+{0:#,##0}", 0);
			lblAddExp.text = string.Format("+{0:#,##0}", 0);
			lblExpPercent.text = string.Format("{0:#,##0}%", (int)(CurPlayerExp * 100));
		}

		private void UpdateUserInfo()
		{
			// Falls from 1 to 0 or below over UpdateTime. Mathf.Lerp clamps, so a ratio at or
			// below 0 yields the target values exactly.
			float updateRatio = UpdateDuration / UpdateTime;
			lblAddExp.text = string.Format("+{0:#,##0}", (int)Mathf.Lerp(AddPlayerExp, 0, updateRatio));
			lblAddGold.text = string.Format("+{0:#,##0}", (int)Mathf.Lerp(AddGold, 0, updateRatio));
			
			float lerpValue = Mathf.Lerp(TotalPlayerExp , CurPlayerExp, updateRatio);
			// Exact equality holds only once the lerp is clamped at its end; at that point the
			// level and the remaining fraction are taken from the response.
			if (lerpValue == TotalPlayerExp)
			{
				lerpValue = NewPlayerExp;
				lblLevel.text = string.Format("Lv.{0:#,##0}", NewPlayerLevel);
			}
			else
			{
				// Each rise in the integer part is a level crossed. With the 0.3 to 1.1 example,
				// the level label changes from 5 to 6 on the frame the value passes 1.0, and the
				// bar shows only the fractional part.
				int Level = (int)lerpValue - OldPlayerExp;
				if( Level != 0)
				{
					CurPlayerLevel += Level;
					lblLevel.text = string.Format("Lv.{0:#,##0}", CurPlayerLevel);
				}

				OldPlayerExp = (int)lerpValue;
				lerpValue = lerpValue % 1;
			}

			UserExp.value = Mathf.Min(1f, Mathf.Max(0f, lerpValue));
			lblExpPercent.text = string.Format("{0:#,##0}%", (int)(lerpValue * 100));
		}

		///////////////////////////////////////////////////
		//Character
		///////////////////////////////////////////////////
		private void InitCharacter()
		{
			// Char0 is the template card; without it no character cards are built.
			Transform originalChar = NxActorBase.FindObjectByNameBFS(CharacterRoot.transform, "Char0");
			if (originalChar == null) return;

			CreateCharacterObject(originalChar);
			RepositionCharacterObj();
		}

		void CreateCharacterObject(Transform originalCharObj)
		{
			// If there are no per-character results, placeholders are built from the expeditions
			// for this match type. They carry only the character index, so they get no exp
			// animation and no stat update.
			List<MatchResultData> MatchResult = StageClearInfo.MatchResult;

			if (MatchResult == null || MatchResult.Count == 0)
			{
				if (MatchResult == null)
					MatchResult = new List<MatchResultData>();

				List<ClientExpeditionInfo> expeditions = NxSingleton<HHNetworkPlayer>.instance.GetExpeditions(CurrentMatchType);
				for(int i = 0; i < expeditions.Count; i++)
				{
					var data = new MatchResultData();
					data.OwnedCharInfoIdx = expeditions[i].OwnedCharInfoIdx;					
					
					MatchResult.Add(data);
				}				
			}

			for (int i = 0 ;  i < MatchResult.Count ; ++i)
			{
				MatchResultData reflectCharInfo = MatchResult[i];
				// Results for characters the player does not own are skipped.
				OwnedCharInfo charInfo = NetworkPlayer.GetOwnedCharacter(reflectCharInfo.OwnedCharInfoIdx);
				if (charInfo == null) continue;

				CharacterObject CharObj = new CharacterObject();
				CharObj.AddExp = reflectCharInfo.PlayRewardExp;

				float MaxExp = ArchetypeDataMgr.GetCharacterLevelExp(charInfo.Level);
				// A -1 from the level table shows the current bar as empty and the new bar as
				// full.
				CharObj.CurExpPercent = (MaxExp == -1) ? 0 : (float)charInfo.EXP / MaxExp;

				CharObj.CurLevel = charInfo.Level;
				MaxExp = ArchetypeDataMgr.GetCharacterLevelExp(reflectCharInfo.ReflectLevel);
				CharObj.NewExpPercent = (MaxExp == -1) ? 1f : (float)reflectCharInfo.ReflectExp / MaxExp;
				CharObj.NewLevel = reflectCharInfo.ReflectLevel;

				// Same encoding as TotalPlayerExp: the new fraction plus the levels gained.
				CharObj.TotalExpPercent = CharObj.NewExpPercent + (CharObj.NewLevel - CharObj.CurLevel);

				// Only a non-zero reflected exp writes the new level and stats into the owned
				// character and pushes it to NetworkPlayer.
				if (reflectCharInfo.ReflectExp != 0)
				{
					charInfo.Level = reflectCharInfo.ReflectLevel;
					charInfo.EXP = reflectCharInfo.ReflectExp;
					charInfo.HP = reflectCharInfo.ReflectHP;
					charInfo.ATK = reflectCharInfo.ReflectATK;
					charInfo.PDEF = reflectCharInfo.ReflectPDEF;
					charInfo.MDEF = reflectCharInfo.ReflectMDEF;

					charInfo.STR = reflectCharInfo.ReflectSTR;
					charInfo.DEX = reflectCharInfo.ReflectDEX;
					charInfo.WIS = reflectCharInfo.ReflectWIS;
					charInfo.CRI = reflectCharInfo.ReflectCRI;
					charInfo.RESI = reflectCharInfo.ReflectRESI;

					NetworkPlayer.UpdateOwnedCharInfo(charInfo);
				}

				Transform trChar = null;
				// The first card reuses the template itself; each later card is a clone under the
				// template's parent, and a failed clone skips that character.
				if (CharacterObjs.Count == 0)
				{
					CharObj.root = originalCharObj;
					trChar = originalCharObj;
				}
				else
				{
					GameObject charObj = NGUITools.AddChild(originalCharObj.parent.gameObject, originalCharObj.gameObject);
					if (charObj == null) continue;

					CharObj.root = charObj.transform;
					trChar = charObj.transform;
				}

				UITexture uiTex = trChar.GetComponent<UITexture>();
				if (uiTex != null)
				{
					NxSingleton<HHGameHUDHelper>.instance.SetPortrait(charInfo.CID, ref uiTex);
				}

				Transform trTemp = null;

				//Char Lv
				trTemp = NxActorBase.FindObjectByNameBFS(trChar, "lblLevel");
				if (trTemp != null)
				{
					CharObj.lblLevel = trTemp.GetComponent<UILabel>();
					CharObj.lblLevel.text = string.Format("Lv.{0:#,##0}", CharObj.CurLevel);
				}

				//Char Level up
				trTemp = NxActorBase.FindObjectByNameBFS(trChar, "LevelUp");
				if (trTemp != null)
				{
					CharObj.goLevelUp = trTemp.gameObject;
					CharObj.goLevelUp.SetActive(false);
				}

				//Char exp
				CharObj.CharExp = trChar.GetComponentInChildren<UIProgressBar>();
				if(CharObj.CharExp != null)
				{
					CharObj.CharExp.value = CharObj.CurExpPercent;

					// The two widgets laid out together: the exp caption and the gain label.
					UIWidget[] lblExp = new UIWidget[2] ;

					trTemp = NxActorBase.FindObjectByNameBFS(trChar, "lblExp");
					if (trTemp != null)
						lblExp[0]= trTemp.GetComponent<UIWidget>();

					trTemp = NxActorBase.FindObjectByNameBFS(trChar, "lblExpValue");
					if (trTemp != null)
					{
						CharObj.lblAddExp = trTemp.GetComponent<UILabel>();
						// The layout call runs while the gain label shows the full amount; the
						// label is then reset to +0 for the count-up.
						CharObj.lblAddExp.text = string.Format("+{0:#,##0}", reflectCharInfo.PlayRewardExp);
						lblExp[1] = CharObj.lblAddExp;
						HHGameHUDHelper.SortingWidgetsLocation(lblExp);
						CharObj.lblAddExp.text = string.Format("+{0:#,##0}", 0);
					}

					trTemp = NxActorBase.FindObjectByNameBFS(trChar, "lblExpPercent");
					if (trTemp != null)
					{
						CharObj.lblExpPercent = trTemp.GetComponent<UILabel>();
						CharObj.lblExpPercent.text = string.Format("{0:#,##0}%", (int)(CharObj.CurExpPercent * 100));						
					}
				}

				//Grade
				trTemp = NxActorBase.FindObjectByNameBFS(trChar, "Rank");
				if(trTemp != null)
				{
					HHGameHUDHelper.SetGradeIcon(trTemp, charInfo.Grade);
				}

				CharacterObjs.Add(CharObj);
			}
		}

		/// <summary>
		/// Centers the cards on the template's position, spaced by the template width plus 35, or
		/// 155 without a widget. For example, three cards 120 wide sit at x-155, x and x+155.
		/// </summary>
		private void RepositionCharacterObj()
		{
			if (CharacterObjs == null || CharacterObjs.Count <= 1)
				return;

			Vector3 position = CharacterObjs[0].root.localPosition;
			float offset = 155f;
			UIWidget UIW = CharacterObjs[0].root.GetComponent<UIWidget>();
			if (UIW != null)
			{
				offset = UIW.width + 35;
			}

			position.x -= offset * ((CharacterObjs.Count - 1) * 0.5f);

			for (int i = 0; i < CharacterObjs.Count; ++i)
			{
				CharacterObjs[i].root.localPosition = position;
				position.x += offset;
			}
		}

		/// <summary>
		/// Applies the same interpolation as UpdateUserInfo to each card that gained exp, and
		/// switches on its level-up badge the first time a level is crossed.
		/// </summary>
		private void UpdateCharacter()
		{
			float updateRatio = Mathf.Max(0f, UpdateDuration / UpdateTime);

			for (int i = 0; i < CharacterObjs.Count; ++i)
			{
				CharacterObject CharObj = CharacterObjs[i];
				// Cards without an exp gain keep their initial labels and are never animated.
				if (CharObj.AddExp == 0) continue;

				float lerpValue = Mathf.Lerp(CharObj.AddExp, 0, updateRatio);
				CharObj.lblAddExp.text =  string.Format("+{0:#,##0}", (int)lerpValue);

				lerpValue = Mathf.Lerp(CharObj.TotalExpPercent, CharObj.CurExpPercent, updateRatio);
				if (lerpValue == CharObj.TotalExpPercent)
				{
					lerpValue = CharObj.NewExpPercent;
					CharObj.lblLevel.text = string.Format("Lv.{0:#,##0}", CharObj.NewLevel);
				}
				else
				{
					int Level = (int)lerpValue - CharObj.OldExpValue;
					if (Level != 0)
					{
						CharObj.CurLevel += Level;
						CharObj.lblLevel.text = string.Format("Lv.{0:#,##0}", CharObj.CurLevel);

						if(!CharObj.goLevelUp.activeSelf)
							CharObj.goLevelUp.SetActive(true);
					}

					CharObj.OldExpValue = (int)lerpValue;
					lerpValue = lerpValue % 1;
				}

				CharObj.CharExp.value = lerpValue;
				CharObj.lblExpPercent.text = string.Format("{0:#,##0}%", (int)(lerpValue * 100));
			}
		}

		///////////////////////////////////////////////////
		// Reward
		///////////////////////////////////////////////////
		private void InitReward()
		{
			// Reward0 is the template slot. It is used only for a non-arena win with at least one
			// treasure-box item; otherwise it is hidden.
			Transform originalCharObj = NxActorBase.FindObjectByNameBFS(trRewardRoot, "Reward0");
			if(originalCharObj != null)
			{
				if (bPlayerWin)
				{
					if (ArenaClearReward == null && StageClearInfo.TreasureBoxRewardItem != null && StageClearInfo.TreasureBoxRewardItem.Count > 0)
					{
						CreateRewardObject(originalCharObj);
						RepositionRewardObj();
					}
					else
						originalCharObj.gameObject.SetActive(false);
				}
				else
					originalCharObj.gameObject.SetActive(false);
			}

			// The first reveal step happens 0.1 s after load.
			isRewardItemOpenComplete = false;
			RewardItemDuration = 0.1f;

			if (ArenaClearReward != null)
			{
				InitArenaReward();
			}
			else
			{
				InitRewardTooltip();
				InitRewardDescription();
				// A non-arena result with no slots is marked complete at once, so UpdateReward
				// does nothing.
				isRewardItemOpenComplete = RewardObjects.Count == 0;
			}
		}

		private void InitArenaReward()
		{
			ArenaRewardRoot.SetActive(true);
			// Negative rank points already carry a minus sign; zero and gains get a leading plus.
			lblArenaScore.text = ArenaClearReward.AcquireRankPoint < 0 ? ArenaClearReward.AcquireRankPoint.ToString() : string.Format("+{0:#,##0}", ArenaClearReward.AcquireRankPoint);
			HHLocalizedTextArchetype consecutiveVictories = ArchetypeDataMgr.GetLocalizedText("NUM_WIN");
			// NUM_WIN is used as a format string with the win count as its argument; without it
			// the count is shown as a plain number.
			lblArenaWin.text = (consecutiveVictories != null) ? string.Format(consecutiveVictories.TextValue, ArenaClearReward.ConsecutiveVictories) : ArenaClearReward.ConsecutiveVictories.ToString("#,##0");
			lblArenaPoint.text = string.Format("+{0:#,##0}", ArenaClearReward.AcquireArenaPoint);
		}

		/// <summary>
		/// CREST, COIN and MONEY entries make one slot each. Every other item type makes one slot
		/// per unit of RewardAmount, so an amount of 3 gives three identical slots, and the entry
		/// is passed to the owned inventory once.
		/// </summary>
		void CreateRewardObject(Transform originalRewardObj)
		{
			List<TreasureBoxRewardItemData> rewardData = StageClearInfo.TreasureBoxRewardItem;

			for (int i = 0, range = rewardData.Count; i < range; i++)
			{
				RewardObject rewardItemObj = null;
				if (rewardData[i].RewardItemType == RewardItemType.CREST
					|| rewardData[i].RewardItemType == RewardItemType.COIN
					|| rewardData[i].RewardItemType == RewardItemType.MONEY)
				{
					rewardItemObj = SetRewardItem(originalRewardObj, rewardData[i]);
					if (rewardItemObj != null)
						RewardObjects.Add(rewardItemObj);
				}
				else
				{
					for (int j = 0; j < rewardData[i].RewardAmount; j++)
					{
						rewardItemObj = SetRewardItem(originalRewardObj, rewardData[i]);
						if (rewardItemObj != null)
							RewardObjects.Add(rewardItemObj);
					}

					NetworkPlayer.UpdateOwnedInventoryItem(rewardData[i]);
				}
			}
		}

		private RewardObject SetRewardItem(Transform trOriginalObj, TreasureBoxRewardItemData RewardItemData)
		{
			// Null or zero-amount entries produce no slot.
			if (RewardItemData == null || RewardItemData.RewardAmount == 0)
				return null;

			RewardObject rewardItem = new RewardObject();

			Transform trTempObj = null;

			// The first slot reuses the template and later slots are clones under the template's
			// parent. The reuse depends on RewardObjects being empty, which holds because the
			// caller adds every slot that is returned.
			if (RewardObjects.Count == 0)
			{
				rewardItem.root = trOriginalObj;
				trTempObj = trOriginalObj;
			}
			else
			{
				GameObject charObj = NGUITools.AddChild(trOriginalObj.parent.gameObject, trOriginalObj.gameObject);
				if (charObj == null) return null;

				rewardItem.root = charObj.transform;
				trTempObj = charObj.transform;
			}

			// All optional parts start hidden; UpdateRewardItem later hides the Box icon and shows
			// only the parts collected in rewardObjs.
			Transform trBG = NxActorBase.FindObjectByNameBFS(trTempObj, "Background");
			if (trBG != null) trBG.gameObject.SetActive(false);
			Transform trTexture = NxActorBase.FindObjectByNameBFS(trTempObj, "Texture");
			if (trTexture != null) trTexture.gameObject.SetActive(false); 
			Transform trBox = NxActorBase.FindObjectByNameBFS(trTempObj, "Box");
			if (trBox != null) trBox.gameObject.SetActive(false);
			Transform trGrade = NxActorBase.FindObjectByNameBFS(trTempObj, "Grade");
			if (trGrade != null) trGrade.gameObject.SetActive(false);
			Transform trGold = NxActorBase.FindObjectByNameBFS(trTempObj, "Gold");
			if (trGold != null) trGold.gameObject.SetActive(false);
			Transform trCrystal = NxActorBase.FindObjectByNameBFS(trTempObj, "Crystal");
			if (trCrystal != null) trCrystal.gameObject.SetActive(false); 

			if (trBox != null)
				rewardItem.BoxIcon = trBox.gameObject;

			// Tapping a slot calls OpenRewardTooltip with the slot's transform as its argument.
			UIEventTrigger reward = trTempObj.GetComponent<UIEventTrigger>();
			if (reward != null)
				reward.onClick.AddDelegateExt(OpenRewardTooltip, trTempObj);

			if (RewardItemData.RewardItemType == RewardItemType.COIN || RewardItemData.RewardItemType == RewardItemType.MONEY)
			{
				if (RewardItemData.RewardItemType == RewardItemType.COIN)
				{
					// Currency is added to the local player info while the slot is built.
					NetworkPlayer.PlayerInfo.GameMoney += RewardItemData.RewardAmount;
					if(trGold != null)
						rewardItem.rewardObjs.Add(trGold.gameObject);

					HHLocalizedTextArchetype goldText = ArchetypeDataMgr.GetLocalizedText("GOLD");
					if (goldText != null)
						rewardItem.strTooltip = string.Format("{0:#,##0}{1}", RewardItemData.RewardAmount , goldText.TextValue);
				}
				else
				{
					NetworkPlayer.PlayerInfo.GameCash += RewardItemData.RewardAmount;
					if(trCrystal != null)
						rewardItem.rewardObjs.Add(trCrystal.gameObject);

					HHLocalizedTextArchetype crystalText = ArchetypeDataMgr.GetLocalizedText("CRYSTAL");
					if (crystalText != null)
						rewardItem.strTooltip = string.Format("{0:#,##0}{1}", RewardItemData.RewardAmount, crystalText.TextValue);
				}
			}
			else if(RewardItemData.RewardItemType == RewardItemType.SCROLL
					|| RewardItemData.RewardItemType == RewardItemType.EQUIP_EXP_INCREASE
					|| RewardItemData.RewardItemType == RewardItemType.USER_EXP_INCREASE
					|| RewardItemData.RewardItemType == RewardItemType.PLAY_TICKET_CHARGE)
			{
				if (trTexture != null)
				{
					// These four item types use their localized name as the tooltip. The icon
					// comes from the consumable table's thumbnail, otherwise from the persistent
					// table's, and otherwise from the item code itself.
					rewardItem.strTooltip = NxSingleton<HHLocalizedTextDataManager>.instance.GetGameDataLocalizedText(RewardItemData.RewardItemCode);

					string itemIconPath = RewardItemData.RewardItemCode;
					cgt_PlayConsumableItemInfo playConsumableItemInfo = ArchetypeDataMgr.GetPlayConsumableItemInfo(RewardItemData.RewardItemCode);
					if (playConsumableItemInfo != null)
					{
						if (!string.IsNullOrEmpty(playConsumableItemInfo.ThumbImg))
							itemIconPath = playConsumableItemInfo.ThumbImg;
					}
					else
					{
						cgt_PlayPersistentItemInfo playPersistentItemInfo = ArchetypeDataMgr.GetPlayPersistentItemInfo(RewardItemData.RewardItemCode);
						if (playPersistentItemInfo != null)
						{
							if (!string.IsNullOrEmpty(playPersistentItemInfo.ThumbImg))
								itemIconPath = playPersistentItemInfo.ThumbImg;
						}
					}

					UITexture uiTex = trTexture.GetComponent<UITexture>();
					if (uiTex != null)
					{
						NxSingleton<HHGameHUDHelper>.instance.SetItemIcon(itemIconPath, ref uiTex);
						rewardItem.rewardObjs.Add(trTexture.gameObject);
					}					
				}
			}
			else if(RewardItemData.RewardItemType == RewardItemType.CREST)
			{
				OwnedCrestItemInfoData ownedCrestItem;
				// Crests are matched to the response's acquired crest data by owned item index;
				// without a match the slot has no visuals and no tooltip.
				if(StageClearInfo.AcquiredCreateItemData != null && StageClearInfo.AcquiredCreateItemData.TryGetValue(RewardItemData.OwnedItemInfoIdx, out ownedCrestItem))
				{
					HHCrestItemInfo CrestItemInfo = HHCrestItemInfo.GetHHOwnedCrestItemInfo(ownedCrestItem);
					NetworkPlayer.OwnedCrestItem.Add(CrestItemInfo);
					rewardItem.strTooltip = HHGameHUDHelper.GetCrestFormName(CrestItemInfo);

					if (trBG != null)
					{
						rewardItem.rewardObjs.Add(trBG.gameObject);
						UISprite uiSp = trBG.GetComponent<UISprite>();
						if(uiSp != null)
						{
							// The frame sprite name is CrestFrame plus the grade as two digits, so
							// grade 3 gives CrestFrame03.
							uiSp.spriteName = string.Format("CrestFrame{0:00}", (int)CrestItemInfo.ItemGrade);
						}
					}

					if (trTexture != null)
					{
						UITexture uiTex = trTexture.GetComponent<UITexture>();
						if (uiTex != null)
						{
							NxSingleton<HHGameHUDHelper>.instance.SetCrestIcon(CrestItemInfo.StatType, CrestItemInfo.ItemGrade, CrestItemInfo.CrestFormType, ref uiTex);
							rewardItem.rewardObjs.Add(trTexture.gameObject);
						}
					}						

					if(trGrade != null)
					{
						HHGameHUDHelper.SetGradeIcon(trGrade, CrestItemInfo.ItemGrade, 5);
						rewardItem.rewardObjs.Add(trGrade.gameObject);
					}
				}
			}

			// Names the slot after its box UID.
			rewardItem.name = RewardItemData.TreasureBoxUID.ToString();
			return rewardItem;
		}


		/// <summary>
		/// Lays the slots out left to right from the template's position, spaced by the template
		/// width plus 7, or 127 without a widget.
		/// </summary>
		private void RepositionRewardObj()
		{
			if (RewardObjects == null || RewardObjects.Count <= 1)
				return;

			Vector3 position = RewardObjects[0].root.localPosition;

			float offset = 127f;
			UIWidget UIW = RewardObjects[0].root.GetComponent<UIWidget>();
			if (UIW != null)
			{
				offset = UIW.width + 7;
			}

			for (int i = 0; i < RewardObjects.Count; ++i)
			{
				RewardObjects[i].root.localPosition = position;
				position.x += offset;
			}
		}

		/// <summary>
		/// Runs every frame until all slots or arena labels are revealed, taking one step each time
		/// RewardItemDuration reaches zero.
		/// </summary>
		private void UpdateReward(float deltaTime)
		{
			if (isRewardItemOpenComplete)
				return;

			RewardItemDuration -= deltaTime;
			if (RewardItemDuration > 0)
				return;

			if (ArenaClearReward != null)
			{
				UpdateRewardArenaPoint();
			}
			else
			{
				UpdateRewardItem();
			}
		}

		/// <summary>
		/// Opens the first unopened slot on each call and plays the chest sound if it is loaded.
		/// After the loop, an index equal to the count means every slot is open.
		/// </summary>
		void UpdateRewardItem()
		{
			int curRewardIdx = 0;
			for (curRewardIdx = 0; curRewardIdx < RewardObjects.Count; curRewardIdx++)
			{
				if (RewardObjects[curRewardIdx].isOpen == true)
					continue;

				RewardObjects[curRewardIdx].BoxIcon.SetActive(false);
				for (int j = 0; j < RewardObjects[curRewardIdx].rewardObjs.Count; j++ )
				{
					RewardObjects[curRewardIdx].rewardObjs[j].SetActive(true);
				}

				RewardObjects[curRewardIdx].isOpen = true;

				if (TreasureBoxObtainSFX != null)
				{
					NGUITools.PlaySound(TreasureBoxObtainSFX, HHPlayerSetting.instance.VolumeSFX);
				}

				break;
			}

			if (RewardObjects.Count == curRewardIdx)
				isRewardItemOpenComplete = true;
			else
				RewardItemDuration = 0.1f;
		}

		void UpdateRewardArenaPoint()
		{
			// Shows the score, win count and point labels one per step, skipping any that are
			// already active, and marks the reveal complete on the following step.
			if (!lblArenaScore.gameObject.activeSelf)
				lblArenaScore.gameObject.SetActive(true);
			else if (!lblArenaWin.gameObject.activeSelf)
				lblArenaWin.gameObject.SetActive(true);
			else if (!lblArenaPoint.gameObject.activeSelf)
				lblArenaPoint.gameObject.SetActive(true);
			else
				isRewardItemOpenComplete = true;

			RewardItemDuration = 0.1f;
		}

		private void InitRewardTooltip()
		{
			trRewardItemTooltip = taRewardItemTooltip.transform;
		}

		/// <summary>
		/// The loop keeps the last slot that matches the tapped transform and has tooltip text;
		/// slots without text show nothing.
		/// </summary>
		private void OpenRewardTooltip(object arg)
		{
			if (lblRewardItemTooptip == null)
				return;

			Transform trTouchReward = (Transform)arg;

			RewardObject curReward = null;
			for (int i = 0, range = RewardObjects.Count; i < range; i++)
			{
				if (RewardObjects[i].root == trTouchReward && string.IsNullOrEmpty(RewardObjects[i].strTooltip) == false)
				{
					curReward = RewardObjects[i];
				}
			}

			if (curReward == null)
				return;

			lblRewardItemTooptip.text = curReward.strTooltip;
			lblRewardItemTooptip.MakePixelPerfect();
			taRewardItemTooltip.ResetToBeginning();
			taRewardItemTooltip.PlayForward();

			if (RewardScrollRoot != null)
			{
				Vector3 newTooltipPosition = trRewardItemTooltip.localPosition;
				// Aligns the tooltip with the tapped slot, subtracting the scroll panel's clip
				// offset so it follows the scrolled content.
				newTooltipPosition.x = curReward.root.localPosition.x - RewardScrollRoot.clipOffset.x;
				trRewardItemTooltip.localPosition = newTooltipPosition;
			}
		}

		private void InitRewardDescription()
		{
			if (bPlayerWin == false)
			{
				string LocalizedTextToken = string.Empty;

				// Surrender (in any case: the pause popup ends the game with "Surrender") and
				// time-limit failures need an exact match. The remaining reasons
				// only need to be contained in the text. With no match, the token stays empty and
				// the label text is kept.
				if (BackendHUDCtrl.EndGameReason.Equals(MatchResultType.SURRENDER.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					LocalizedTextToken = "GAME_END_REASON_SURRENDER";
				}
				else if (BackendHUDCtrl.EndGameReason.Equals(MatchResultType.TIMETOVER_DEFENSE_LIMIT_FAIL.ToString()))
				{
					LocalizedTextToken = "GAME_END_REASON_TIMELIMIT";
				}
				else if (BackendHUDCtrl.EndGameReason.Contains(MatchResultType.TIMETOVER_HP_FAIL.ToString()))
				{
					LocalizedTextToken = "GAME_END_REASON_OUTOFLIVES";
				}
				else if (BackendHUDCtrl.EndGameReason.Contains(MatchResultType.ARENA_HP_LOSE.ToString()))
				{
					LocalizedTextToken = "GAME_END_REASON_OUTOFLIVES";
				}
				else if (BackendHUDCtrl.EndGameReason.Contains(MatchResultType.FAIL_DRAW.ToString()))
				{
					LocalizedTextToken = "GAME_END_REASON_DRAW";
				}

				HHLocalizedTextArchetype localizedText = ArchetypeDataMgr.GetLocalizedText(LocalizedTextToken);
				if (localizedText != null)
				{
					lblRewardFailed.text = localizedText.TextValue;
				}
			}
			else
			{
				// On a win the failure description is hidden instead.
				lblRewardFailed.gameObject.SetActive(false);
			}
		}

		///////////////////////////////////////////////////
		//Button
		private enum eButtonType
		{
			None,
			NextStage,
			Retry,
			Exit,
			BattleRecord
		}

		/// <summary>
		/// Buttons that GetButtonActiveState rejects are hidden. The rest are collected in
		/// declaration order and stacked by ButtonReposition, so hidden buttons leave no gap.
		/// </summary>
		private void InitButton()
		{
			List<Transform> ActiveButtons = new List<Transform>();

			if (btnNextStage != null)
			{
				bool isActive = GetButtonActiveState(eButtonType.NextStage);
				if (isActive)
				{
					ActiveButtons.Add(btnNextStage.transform);
				}
				else
				{
					btnNextStage.gameObject.SetActive(false);
				}
			}

			if (btnRetry != null)
			{
				bool isActive = GetButtonActiveState(eButtonType.Retry);
				if (isActive)
				{
					ActiveButtons.Add(btnRetry.transform);
				}
				else
				{
					btnRetry.gameObject.SetActive(false);
				}
			}

			if (btnExit != null)
			{
				bool isActive = GetButtonActiveState(eButtonType.Exit);
				if (isActive)
				{
					ActiveButtons.Add(btnExit.transform);
				}
				else
				{
					btnExit.gameObject.SetActive(false);
				}
			}

			if (btnBattleRecord != null)
			{
				bool isActive = GetButtonActiveState(eButtonType.BattleRecord);
				if (isActive)
				{
					ActiveButtons.Add(btnBattleRecord.transform);
				}
				else
				{
					btnBattleRecord.gameObject.SetActive(false);
				}
			}

			ButtonReposition(ActiveButtons);
		}

		/// <summary>
		/// In scenario modes a win hides Retry except on division 2 stages, and NextStage needs
		/// NextStageInfo, which only SCENARIO_PLAY fills in. Other modes hide NextStage and Retry.
		/// Exit and BattleRecord are always active.
		/// </summary>
		private bool GetButtonActiveState(eButtonType btnType)
		{
			if (CurrentMatchType == MatchType.SCENARIO_PLAY || CurrentMatchType == MatchType.SCENARIO_EASY)
			{
				if (bPlayerWin == true && btnType == eButtonType.Retry && CurStageInfo.StageDivision != 2)
				{
					return false;
				}

				if (btnType == eButtonType.NextStage && NextStageInfo == null)
				{
					return false;
				}
			}
			else
			{
				if (btnType == eButtonType.NextStage)
				{
					return false;
				}
				else if (btnType == eButtonType.Retry)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Stacks the buttons upward from the local origin. The spacing is the first button's
		/// BoxCollider height plus 20, or 95 without a box, so a height of 60 puts the buttons at y
		/// 0, 80 and 160.
		/// </summary>
		private void ButtonReposition(List<Transform> Buttons)
		{
			Vector3 offset = Vector3.zero;
			float height = 0;

			for (int i = 0; i < Buttons.Count; ++i)
			{
				if (height == 0)
				{
					BoxCollider box = Buttons[i].collider as BoxCollider;
					height = box == null ? 95 : box.size.y + 20;
				}

				Buttons[i].localPosition = offset;
				offset += Vector3.up * height;
			}
		}

		///////////////////////////////////////////////////
		// Battle Record
		///////////////////////////////////////////////////
		private void InitBattleRecord()
		{
			// All three popups start hidden; the one matching the match type is filled in below.
			BattleRecordPopup.gameObject.SetActive(false);
			BattleRecordCOOPPopup.gameObject.SetActive(false);
			BattleRecordArenaPopup.gameObject.SetActive(false);

			if (CurrentMatchType == MatchType.ARENA)
			{
				goBattleRecordPopup = BattleRecordArenaPopup;
			}
			else if (CurrentMatchType == MatchType.COOP)
			{
				goBattleRecordPopup = BattleRecordCOOPPopup;
			}
			else
			{
				goBattleRecordPopup = BattleRecordPopup;
			}

			Transform CharInfoRoot = goBattleRecordPopup.transform;
			// Team numbers follow the roots that are found, not fixed names: if Team1 and Team2
			// are absent, EnemyCrew is filled with team 1.
			int TeamIndex = 0;
			Transform trCharRoot = null;

			//Crew0 0
			trCharRoot = NxActorBase.FindObjectByNameBFS(CharInfoRoot, "MyCrew");
			if (trCharRoot != null)
			{
				InitBattleRecordCharInfo(TeamIndex, trCharRoot);
				TeamIndex++;
			}

			//Crew1 1
			trCharRoot = NxActorBase.FindObjectByNameBFS(CharInfoRoot, "Team1");
			if (trCharRoot != null)
			{
				InitBattleRecordCharInfo(TeamIndex, trCharRoot);
				TeamIndex++;
			}

			//Crew2 2
			trCharRoot = NxActorBase.FindObjectByNameBFS(CharInfoRoot, "Team2");
			if (trCharRoot != null)
			{
				InitBattleRecordCharInfo(TeamIndex, trCharRoot);
				TeamIndex++;
			}

			//Crew3 1
			trCharRoot = NxActorBase.FindObjectByNameBFS(CharInfoRoot, "EnemyCrew");
			if (trCharRoot != null)
			{
				InitBattleRecordCharInfo(TeamIndex, trCharRoot);
			}

			goBattleRecordPopup.SetActive(false);
		}


		/// <summary>
		/// Gathers this team's replication infos that have bBot set and a CID under 1000 from both
		/// the active and inactive lists, without duplicates, then orders them with PRIComparer.
		/// </summary>
		private List<HHPlayerReplicationInfo> GetTeamPlayers(int TeamIndex)
		{
			List<HHPlayerReplicationInfo> list = new List<HHPlayerReplicationInfo>();

			//Search Active Player
			NxPlayerReplicationInfo pPRI = NxPlayerReplicationInfo.ActivePlayerReplicationInfos;
			while (pPRI != null)
			{
				if (pPRI.bBot && pPRI is HHPlayerReplicationInfo && (pPRI as HHPlayerReplicationInfo).CID < 1000)
				{
					if (pPRI.GetTeamNum() == TeamIndex)
						list.AddUnique(pPRI as HHPlayerReplicationInfo);
				}
				pPRI = pPRI.NextPRI;
			}

			//Search InActive Player
			pPRI = NxPlayerReplicationInfo.InactivePlayerReplicationInfos;
			while (pPRI != null)
			{
				if (pPRI.bBot && pPRI is HHPlayerReplicationInfo && (pPRI as HHPlayerReplicationInfo).CID < 1000)
				{
					if (pPRI.GetTeamNum() == TeamIndex)
						list.AddUnique(pPRI as HHPlayerReplicationInfo);
				}
				pPRI = pPRI.NextPRI;
			}

			list.Sort(new PRIComparer());
			return list;
		}

		/// <summary>
		/// Fills every UITexture under the root, in search order, with the next team member. Slots
		/// beyond the team size get the CID 0 portrait and blank labels.
		/// </summary>
		private void InitBattleRecordCharInfo(int TeamIndex, Transform trRoot)
		{
			List<HHPlayerReplicationInfo> team = GetTeamPlayers(TeamIndex);

			int index = 0;
			int TeamCount = team.Count;
			int TeamPower = 0;
			Transform lblTemp = null;

			UITexture[] UITexs = trRoot.gameObject.NxGetComponentsBFS<UITexture>();
			for(int i = 0 , range = UITexs.Length ; i<range ; i++)
			{
				UITexture uiTex = UITexs[i];
				// TeamPower adds CalculateBattlePower for every slot, including empty ones.
				HHPlayerReplicationInfo pri = index < TeamCount ? team[index] : null;
				TeamPower += HHGameHUDHelper.CalculateBattlePower(pri);

				DamageInfo damageInfo = new DamageInfo();

				if (pri != null)
				{
					damageInfo.damage = pri.GetStatName("DamageDealAmount");
					// Only slots with a member get an entry in DamageInfos.
					DamageInfos.Add(damageInfo);
					if (HighDamage < damageInfo.damage)
						HighDamage = damageInfo.damage;
				}

				int charIndex = 0;
				// A slot texture's name must end in a digit, or the slot is hidden. A hidden slot
				// still uses up a team member, because index advances for it too.
				if (int.TryParse(uiTex.name.Substring(uiTex.name.Length - 1, 1), out charIndex))
				{
					UITexture uiTexture = uiTex;
					if (pri != null)
						NxSingleton<HHGameHUDHelper>.instance.SetPortrait(pri.CID, ref uiTexture);
					else
						NxSingleton<HHGameHUDHelper>.instance.SetPortrait(0, ref uiTexture);


					damageInfo.progressbar = uiTex.gameObject.NxGetComponentBFS<UIProgressBar>();
					if(damageInfo.progressbar != null)
					{
						damageInfo.progressbar.value = 0f;
					}

					lblTemp = NxActorBase.FindObjectByName(uiTex.transform, "lblDamage");
					if (lblTemp != null)
					{
						UILabel lblDamage = lblTemp.GetComponent<UILabel>();
						if (lblDamage != null)
						{
							damageInfo.lblDamage = lblDamage;
							if (pri != null)
							{
								lblDamage.text = "0";
							}
							else
							{
								lblDamage.text = string.Empty;
							}
						}
					}

					lblTemp = NxActorBase.FindObjectByName(uiTex.transform, "lblKilled");
					if (lblTemp != null)
					{
						UILabel lblKill = lblTemp.GetComponent<UILabel>();
						if (pri != null)
						{
							lblKill.text = pri.Kills.ToString("#,##0");
						}
						else
						{
							lblKill.text = string.Empty;
						}
					}
				}
				else
				{
					uiTex.gameObject.SetActive(false);
				}

				index++;
			}

			// The team name comes from the first member after sorting, and the battle power is the
			// total collected above.
			lblTemp = NxActorBase.FindObjectByNameBFS(trRoot, "lblName");
			if (lblTemp != null)
			{
				UILabel lblName = lblTemp.GetComponent<UILabel>();
				if (lblName != null && team != null && team.Count != 0 && team[0] != null)
				{
					lblName.text = team[0].OwnerPlayerName;
				}
				else
				{
					lblName.text = string.Empty;
				}
			}

			lblTemp = NxActorBase.FindObjectByNameBFS(trRoot, "lblBattlePower");
			if (lblTemp != null)
			{
				UILabel lblPower = lblTemp.GetComponent<UILabel>();
				if (lblPower != null && team != null && team.Count != 0 && team[0] != null)
				{
					lblPower.text = TeamPower.ToString("#,##0");
				}
				else
				{
					lblPower.text = string.Empty;
				}
			}

			lblTemp = NxActorBase.FindObjectByNameBFS(trRoot, "lblRank");
			if (lblTemp != null)
			{
				UILabel lblRank = lblTemp.GetComponent<UILabel>();
				if (lblRank != null && team != null && team.Count != 0 && team[0] != null)
				{
					lblRank.text = string.Empty;
				}
				else
				{
					lblRank.text = string.Empty;
				}
			}
		}

		/// <summary>
		/// Over DamageUpdateTime the bars grow together and each stops at its own share. With a
		/// high of 1000, a 400-damage bar stops at 0.4 with label 400 after 0.4 s, while a 1000 bar
		/// goes on to 1.0. Once the duration passes DamageUpdateTime the method returns at once.
		/// </summary>
		void UpdateBattleRecordDamage(float deltaTime)
		{
			if (DamageUpdateDuration > DamageUpdateTime)
				return;

			DamageUpdateDuration += deltaTime;
			float updateRatio = Mathf.Min(1f, DamageUpdateDuration / DamageUpdateTime);
			float damage = HighDamage * updateRatio;

			for (int i = 0, range = DamageInfos.Count; i < range; i++)
			{
				DamageInfo setInfo = DamageInfos[i];

				if (setInfo.isUpdateComplete)
					continue;

				if (damage >= setInfo.damage)
				{
					setInfo.lblDamage.text = ((int)setInfo.damage).ToString("#,##0");
					setInfo.progressbar.value = setInfo.damage / HighDamage;
					setInfo.isUpdateComplete = true;
				}
				else
				{
					setInfo.lblDamage.text = ((int)damage).ToString("#,##0");
					setInfo.progressbar.value = updateRatio;
				}
			}
		}

		/// <summary>
		/// Clears the current stage but keeps its stage type, then loads the frontend scene for the
		/// match mode; any other mode loads no scene.
		/// </summary>
		public void OnClicked_Exit()
		{
			NetworkPlayer.SetCurrentStage(null);
			NetworkPlayer.CurrentStage.CurrentStageType = (StageType)CurStageInfo.StageType;

			if (CurrentMatchType == MatchType.SCENARIO_PLAY)
			{
				(HudCtrl as HHBackendController).LoadFrontend(GAMEHUD_SCENE.WORLD_MAP);
			}
			else if (CurrentMatchType == MatchType.COOP || CurrentMatchType == MatchType.COOP_EASY)
			{
				(HudCtrl as HHBackendController).LoadFrontend(GAMEHUD_SCENE.COOP_LIST);
			}
			else if (CurrentMatchType == MatchType.ARENA)
			{
				(HudCtrl as HHBackendController).LoadFrontend(GAMEHUD_SCENE.ARENA_READY);
			}
		}

		/// <summary>
		/// Only SCENARIO_PLAY, the one mode where NextStageInfo is computed, selects the next stage
		/// before returning to the world map.
		/// </summary>
		public void OnClicked_NextStage()
		{
			if(CurrentMatchType == MatchType.SCENARIO_PLAY)
			{
				NetworkPlayer.SetCurrentStage(NextStageInfo);
				(HudCtrl as HHBackendController).LoadFrontend(GAMEHUD_SCENE.WORLD_MAP);
			}
		}

		public void OnClicked_Retry()
		{
			if (CurrentMatchType == MatchType.SCENARIO_PLAY)
			{
				(HudCtrl as HHBackendController).LoadFrontend(GAMEHUD_SCENE.WORLD_MAP);
			}
		}

		/// <summary>
		/// Resets the damage timer and the completion flags so the bars replay each time the popup
		/// opens.
		/// </summary>
		public void OnClicked_BattleRecordOpen()
		{
			if (goBattleRecordPopup == null)
				return;

			DamageUpdateDuration = 0f;
			for (int i = 0, range = DamageInfos.Count; i < range; i++)
			{
				DamageInfos[i].isUpdateComplete = false;
			}

			goBattleRecordPopup.SetActive(true);

		}
		
		public void OnClicked_BattleRecordClose()
		{
			if (goBattleRecordPopup == null)
				return;

			goBattleRecordPopup.SetActive(false);
		}

		/// <summary>
		/// Opens the sharing modal only when recording is enabled and the helper reports that the
		/// recording has finished.
		/// </summary>
		public void OnClicked_ShowEveryplay()
		{
			if (HHPlayerSetting.instance.bRecordEveryplay && HHEveryplayHelper.instance != null && HHEveryplayHelper.instance.isRecordingFinished)
			{
				Everyplay.ShowSharingModal();
			}
		}
	}
}
