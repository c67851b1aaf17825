/*
 * Drives the arena match HUD on top of the shared backend HUD base. Start registers this object as
 * the base's instance and hooks ClearHUD to run before scene changes. It then fills in the player
 * names, the entry countdown sprites and the team score sprites, which are found once by child
 * name. After that, EnterTimer redraws the countdown from the seconds it is given, and
 * UpdateTeamScore shows each team's score as a single digit sprite. The HUDEnabled override also
 * toggles the countdown root, so hiding the HUD hides the countdown too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Telnolor.Core;
using Telnolor.Helper;
using Telnolor.Network;
using Telnolor.HiddenHeart.Networks;
using Telnolor.HiddenHeart.CustomUI;

namespace Telnolor.HiddenHeart.GameHUD.Backend
{
	public class HHArenaHUD_UI : HHBackendHudBase 
	{
		[SerializeField]
		private UILabel lblUserName;
		[SerializeField]
		private UILabel lblEnemyUserName;

		private GameObject EnterTimerRoot;
		/// <summary>
		/// Holds whichever of EnterTimer0, EnterTimer1 and EnterTimer2 were found with a UISprite,
		/// in that order; EnterTimer picks each sprite's role from its name, not its list position.
		/// </summary>
		protected List<UISprite> sprEnterTimer = new List<UISprite>();

		protected UISprite sprBlueTeamScore;
		protected UISprite sprRedTeamScore;

		protected override MatchType CurrentMatchType
		{
			get
			{
				return MatchType.DeathMatch;
			}
        }

		protected override IEnumerator Start()
		{
            HHBackendHudBase.instance = this;
            HudCtrl.AddCallFuncToSceneChangeBefore(ClearHUD);

			this.InitPawnObjects();
			this.InitEnterTimer();
			this.InitTeamScoreBoard();

            yield break;
		}

		public void EnterTimer(int remainedTime)
		{
			if(EnterTimerRoot == null)
				return;

			// Splits the seconds into two digits, so 27 gives dec 2 and one 7.
			int dec = remainedTime / 10;
			int one = remainedTime % 10;

			for(int i = 0; i < sprEnterTimer.Count; ++i)
			{
				int num = sprEnterTimer[i].name.ToIntegerEx();
				// A sprite whose name parses to 0 is the tens digit, 1 is the ones digit, and any
				// other value except -1 is the sprite that appears only at zero. With 7 seconds
				// left the tens digit hides and the ones digit shows entry 7; at 0 both digits
				// hide and the last sprite's scale tween replays from the start.
				if(num == 0)
				{
					if(dec == 0)
					{
						sprEnterTimer[i].gameObject.SetActive(false);
					}
					else
					{
						sprEnterTimer[i].gameObject.SetActive(true);
						sprEnterTimer[i].spriteName = HHHelper.NumType0_Names[dec];
					}
				}
				else if(num == 1)
				{
					if(one == 0 && dec == 0)
					{
						sprEnterTimer[i].gameObject.SetActive(false);
					}
					else
					{
						sprEnterTimer[i].gameObject.SetActive(true);
						sprEnterTimer[i].spriteName = HHHelper.NumType0_Names[one];
					}
				}
				else if(num != -1)
				{
					GameObject itemObject = sprEnterTimer[i].gameObject;
					if(dec == 0 && one == 0)
					{
						itemObject.SetActive(true);
						TweenScale tween = itemObject.GetComponent<TweenScale>();
						if(tween != null)
						{
							tween.ResetToBeginning();
							tween.PlayForward();
						}
					}
				}
				// Makes the widget match the size of the image just assigned.
				sprEnterTimer[i].MakePixelPerfect();
			}

			// The root is shown on the first call even if it was hidden during setup or by the
			// HUD.
			if(!EnterTimerRoot.activeSelf)
			{
				EnterTimerRoot.SetActive(true);
			}
		}

		private void InitPawnObjects()
		{
			if(lblUserName != null)
			{
				lblUserName.text = NetworkPlayer.PlayerName;
			}

			if(lblEnemyUserName != null)
			{
				lblEnemyUserName.text = NetworkPlayer.gameSuqadInfos[0].PlayerName;
			}
		}

		protected void InitEnterTimer()
		{
			Transform trans = FindObjectByName(transform, "EnterTimerRoot");
			if(trans != null)
			{
				EnterTimerRoot = trans.gameObject;
			}

			trans = FindObjectByName(EnterTimerRoot.transform, "EnterTimer0");
			if(trans != null)
			{
				UISprite spr = trans.GetComponent<UISprite>();
				if(spr != null)
				{
					sprEnterTimer.Add(spr);
				}
			}
			trans = FindObjectByName(EnterTimerRoot.transform, "EnterTimer1");
			if(trans != null)
			{
				UISprite spr = trans.GetComponent<UISprite>();
				if(spr != null)
				{
					sprEnterTimer.Add(spr);
				}
			}
			trans = FindObjectByName(EnterTimerRoot.transform, "EnterTimer2");
			if(trans != null)
			{
				UISprite spr = trans.GetComponent<UISprite>();
				if(spr != null)
				{
					sprEnterTimer.Add(spr);
				}
				// When this tween finishes, OnFinished_EnterTimer hides the sprite again; it
				// starts hidden and appears only when EnterTimer reaches zero.
				TweenScale tween = trans.GetComponent<TweenScale>();
				if(tween != null)
				{
					tween.onFinished.Add(new EventDelegate(this, "OnFinished_EnterTimer"));
				}

				trans.gameObject.SetActive(false);
			}

			// The countdown starts hidden until the first EnterTimer call.
			HUDEnabled_EnterTimer(false);
		}

		protected void OnFinished_EnterTimer()
		{
			UISprite sprLast = sprEnterTimer.Find(
				delegate(UISprite item) { 
					return item.name.Equals("EnterTimer2"); 
				}
			);

			if(sprLast != null)
			{
				sprLast.gameObject.SetActive(false);
			}
		}

		public void HideEnterTimer()
		{
			HUDEnabled_EnterTimer(false);
		}

		protected void InitTeamScoreBoard()
		{
			Transform trans = FindObjectByName(transform, "BlueTeamScore");
			if(trans != null)
			{
				sprBlueTeamScore = trans.GetComponent<UISprite>();
			}

			trans = FindObjectByName(transform, "RedTeamScore");
			if(trans != null)
			{
				sprRedTeamScore = trans.GetComponent<UISprite>();
			}
		}

		public void HideTeamScoreBoard()
		{
			if(sprBlueTeamScore != null)
			{
				// Hides the parent of each score sprite, taking the whole score element with it.
				sprBlueTeamScore.transform.parent.gameObject.SetActive(false);
			}

			if(sprRedTeamScore != null)
			{
				sprRedTeamScore.transform.parent.gameObject.SetActive(false);
			}
		}

		public void UpdateTeamScore(int BlueTeamScore, int RedTeamScore)
		{
			if(sprBlueTeamScore == null || sprRedTeamScore == null)
			{
				return;
			}

			// Clamps each score to 0..9 so it indexes a single digit name; a score of 12 shows as
			// 9 and -1 shows as 0.
			BlueTeamScore = Mathf.Max(0, Mathf.Min(9, BlueTeamScore));
			RedTeamScore = Mathf.Max(0, Mathf.Min(9, RedTeamScore));

			sprBlueTeamScore.spriteName = HHHelper.NumType5_Names[BlueTeamScore];
			sprRedTeamScore.spriteName = HHHelper.NumType5_Names[RedTeamScore];

			sprBlueTeamScore.MakePixelPerfect();
			sprRedTeamScore.MakePixelPerfect();
		}

		public override void HUDEnabled(bool isEnabled)
		{
			base.HUDEnabled(isEnabled);
			HUDEnabled_EnterTimer (isEnabled);
		}

		public void HUDEnabled_EnterTimer(bool isEnabled)
		{
			if(EnterTimerRoot != null)
			{
				EnterTimerRoot.SetActive(isEnabled);
			}
		}
	}
}
