/*
 * Relays game events to PlayMaker state machines. Each Notify method, and the MatchStarting
 * instance method, builds an FsmEventData payload from its arguments or from the world's GameInfo;
 * the in-progress notice sends no payload. It then sends one named event to each GameObject found
 * in PlayMakerFSM.FsmList. Start must have run and set IsReady before anything goes out. Most
 * methods share the static FsmListObjects list to skip objects already reached in the current call
 * and empty it at the end, while the pawn spawned and pawn dead methods use a local list instead.
 */
namespace Telnolor.HiddenHeart.PlayMaker
{
	#region ---- Using ----
	using System.Collections.Generic;
	using HutongGames.PlayMaker;
	using UnityEngine;

	using Telnolor.Core;
	using Telnolor.HiddenHeart.Level;
	using Telnolor.Engine;
	using Telnolor.Engine.Controller;
	#endregion

	public sealed class playMakerEventBroadcaster : NxMonoSingleton<playMakerEventBroadcaster>
	{
		/// <summary>
		/// Scratch set of GameObjects already sent the current event. It is filled during a
		/// broadcast and cleared at its end, so it is empty between calls. Example: an object with
		/// two FSMs is added while handling its first FSM, and its second FSM is then skipped.
		/// </summary>
		private static List<GameObject> FsmListObjects = new List<GameObject>();
		#region ---- Base Method ----

		/// <summary>
		/// 계층창과 인스펙터에서 숨긴다.
		/// </summary>
		void OnEnable()
		{
			gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
		}

		/// <summary>
		/// Awake 함수가 호출된후 한번만 실행
		/// </summary>
		void Start()
		{
			// The notify methods check IsReady, so events raised before this point are dropped
			// rather than queued.
			base.IsReady = true;
		}

		#endregion

		#region ---- public ----
		/// <summary>
		/// 경기가 시작되면 경기정보를 전달한다.
		/// </summary>
		public void MatchStarting()
		{
			// Returns silently when the singleton is missing or Start has not run yet; every
			// broadcast method below begins with the same guard.
			if (instance == null || instance.IsReady == false) return;

			NxWorldInfo WorldInfo = NxWorldInfo.instance;
			// The receiving FSM reads the payload from the event data; here ObjectData carries the
			// world's GameInfo.
			var fsm = new FsmEventData();
			fsm.ObjectData = WorldInfo.GameInfo;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			// Count is read once, so only the FSMs in the list when the loop starts are visited.
			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				// SendEventToGameObject addresses the whole GameObject, so this check keeps an
				// object with several FSMs from getting the event once per FSM.
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY MATCH STARTED", fsm);
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			// Emptying the shared list here lets the next broadcast reach every object again;
			// without it, objects reached in this call would be filtered out of later ones.
			FsmListObjects.Clear();
		}

		/// <summary>
		/// 경기가 끝나면 경기종료메세지를 전달한다.
		/// </summary>
		/// <param name="EndGameReason">경기종료이유</param>
		public static void NotifyMatchOver(string EndGameReason)
		{
			if (instance == null || instance.IsReady == false) return;

			NxWorldInfo WorldInfo = NxWorldInfo.instance;
			var fsm = new FsmEventData();
			fsm.ObjectData = WorldInfo.GameInfo;
			// The caller's end reason rides in StringData, next to GameInfo in ObjectData.
			fsm.StringData = EndGameReason;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY MATCH OVER", fsm);
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			FsmListObjects.Clear();
		}

		/// <summary>
		/// 보스 스폰 씬이 완료됨을 알림
		/// </summary>
		/// <param name="GameInfo">게임정보</param>
		public static void NotifyCompleteBossSpawnScene(HHGame GameInfo)
		{
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			var fsm = new FsmEventData();
			// Unlike the match events, the game comes from the caller rather than from
			// NxWorldInfo.
			fsm.ObjectData = GameInfo;

			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY COMPLETE BOSSSPAWNSCENE", fsm);
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			FsmListObjects.Clear();
		}

		/// <summary>
		/// 다음에 히든된 배틀존 인덱스를 사용자에게 알림
		/// </summary>
		/// <param name="BattleZoneIndex">다음에 히든된 배틀존 인덱스</param>
		public static void NotifyNextBattleZoneIndex(int BattleZoneIndex)
		{
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			var fsm = new FsmEventData();
			// Only IntData is set, so the zone index is the whole payload.
			fsm.IntData = BattleZoneIndex;

			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY NEXT BATTLEZONEINDEX", fsm);
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			FsmListObjects.Clear();
		}

		/// <summary>
		///	배틀존변경이 완료됨을 알림
		/// </summary>
		/// <param name="Pawn">플레이어폰</param>
		/// <param name="BattleZoneIndex">다음에 히든된 배틀존 인덱스</param>
		public static void NotifyCompleteBattleZoneChange(HHGamePawn Pawn, int BattleZoneIndex)
		{
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			var fsm = new FsmEventData();
			// The pawn goes in ObjectData and the zone index in IntData.
			fsm.ObjectData = Pawn;
			fsm.IntData = BattleZoneIndex;

			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY COMPLETE BATTLEZONECHANGE", fsm);
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			FsmListObjects.Clear();
		}

		/// <summary>
		/// 경기 진행중 임을 알림
		/// </summary>
		public static void NotifyMatchInProgress()
		{
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					// Sent through the overload that takes no event data.
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY MATCH IN PROGRESS");
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			FsmListObjects.Clear();
		}

		/// <summary>
		/// 폰이 스폰되었음을 알림
		/// </summary>
		/// <param name="C">이벤트를 받을 컨트롤</param>
		/// <param name="Pawn">폰</param>
		public static void NotifyPawnSpawned(NxController C, NxGamePawn Pawn)
		{
			// A null pawn sends nothing, but a null controller still sends, with GameObjectData
			// left null.
			if (Pawn == null) return;
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			// This local list hides the static one, so this broadcast neither reads nor changes
			// the shared set.
			List<GameObject> FsmListObjects = new List<GameObject>();
			var fsm = new FsmEventData();
			fsm.GameObjectData = (C != null) ? C.gameObject : null;
			fsm.ObjectData = Pawn;
			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY PAWN SPAWNED", fsm);
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			FsmListObjects.Clear();
		}

		/// <summary>
		/// 폰이 사망했음을 알림
		/// </summary>
		/// <param name="C">이벤트를 받을 컨트롤</param>
		/// <param name="DamageType">죽을때 데미지가 해당하는 이벤트 쿼리</param>
		public static void NotifyPawnDead(NxController C, string DamageType)
		{
			// A null controller sends nothing, since its GameObject and Pawn make up the payload;
			// DamageType goes into StringData as given.
			if (C == null) return;
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			List<GameObject> FsmListObjects = new List<GameObject>();
			var fsm = new FsmEventData();
			fsm.GameObjectData = C.gameObject;
			fsm.ObjectData = C.Pawn;
			fsm.StringData = DamageType;
			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY PAWN DEAD", fsm);
					// When C is a boss controller, each object gets a second event right after the
					// generic death event, with the same payload, so FSMs can listen for either
					// one.
					if (C as HHAIBossController)
					{
						PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY BOSS PAWN DEAD", fsm);
					}
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			FsmListObjects.Clear();
		}

		/// <summary>
		/// 보스 폰이 스폰되었음을 알림
		/// </summary>
		/// <param name="C">이벤트를 받을 컨트롤</param>
		public static void NotifyBossSpawned(NxController C)
		{
			// Needs both the controller and its pawn, because both go into the payload.
			if (C == null || C.Pawn == null) return;
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			var fsm = new FsmEventData();
			fsm.GameObjectData = C.gameObject;
			fsm.ObjectData = C.Pawn;
			for (int i = 0, iend = thisFsmList.Count; i < iend; ++i)
			{
				if (FsmListObjects.Contains(thisFsmList[i].gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsmList[i], thisFsmList[i].gameObject, "NOTIFY BOSS SPAWNED", fsm);
					FsmListObjects.Add(thisFsmList[i].gameObject);
				}
			}
			FsmListObjects.Clear();
		}


		/// <summary>
		/// 플레이어캐릭터가 배틀존에 들어왔음을 알림
		/// </summary>
		/// <param name="BattleZone">배틀존</param>
		public static void NotifyPCBattleZoneEnter(HHLevelZoneCreator BattleZone)
		{
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			var fsm = new FsmEventData();
			// The zone creator itself is the payload; enter and leave differ only in the event
			// name.
			fsm.ObjectData = BattleZone;

			foreach (var thisFsm in thisFsmList)
			{
				if (FsmListObjects.Contains(thisFsm.gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsm, thisFsm.gameObject, "NOTIFY PC BATTLEZONE ENTER", fsm);
					FsmListObjects.Add(thisFsm.gameObject);
				}
			}
			FsmListObjects.Clear();
		}

		/// <summary>
		/// 플레이어캐릭터가 배틀존에서 나갔음을 알림
		/// </summary>
		/// <param name="BattleZone">배틀존</param>
		public static void NotifyPCBattleZoneLeave(HHLevelZoneCreator BattleZone)
		{
			if (instance == null || instance.IsReady == false) return;

			List<PlayMakerFSM> thisFsmList = PlayMakerFSM.FsmList;
			var fsm = new FsmEventData();
			fsm.ObjectData = BattleZone;

			foreach (var thisFsm in thisFsmList)
			{
				if (FsmListObjects.Contains(thisFsm.gameObject) == false)
				{
					PlayMakerUtils.SendEventToGameObject(thisFsm, thisFsm.gameObject, "NOTIFY PC BATTLEZONE LEAVE", fsm);
					FsmListObjects.Add(thisFsm.gameObject);
				}
			}
			FsmListObjects.Clear();
		}
		#endregion
	}
}
