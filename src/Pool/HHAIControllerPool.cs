/*
 * Pools AI controllers of two kinds, field monsters and turrets, plus a single boss controller.
 * Each kind has an available list and an in-use list, indexed by the EControllerType constants.
 * CreatePool or CreatePoolCoroutine fills the available lists up front and records the controller
 * class and GameInfo. GetAIController and GetAITurretController move a node from available to
 * in-use, creating a controller when none is available, and ReleaseAIController moves it back.
 * Add, AddNode, RemoveNode and PopNode return a list that is written back into the array slot, and
 * a null slot is treated as an empty list.
 */
namespace Telnolor.HiddenHeart.Pool
{
	#region using
	using System;
	using System.Collections;
	using System.Linq;

	using UnityEngine;

	using Telnolor.Core;
	using Telnolor.Helper;
	using Telnolor.Engine.Controller;
	#endregion

	/// <summary>
	/// 몬스터컨트롤 풀
	/// </summary>
	public class HHAIControllerPool : NxSingleton<HHAIControllerPool>
	{
		/// <summary>
		/// Slot indices into availableList and inUseList.
		/// </summary>
		public const int EControllerType_FieldMonster = 0;
		public const int EControllerType_Turret = 1;

		/// <summary>
		/// Turrets always use this fixed type, while the field monster type comes from CreatePool.
		/// </summary>
		private static readonly Type AITurretControllerClass = typeof(HHAITurretController);
		/// <summary>
		/// Set by CreatePool and reused by GetAIController when it must create a controller on
		/// demand.
		/// </summary>
		public Type AIControllerClass { get; set; }
		public NxGameInfo GameInfo { get; set; }

		private HHAIBossController _BossController;
		/// <summary>
		/// 보스컨트롤러
		/// </summary>
		public HHAIBossController BossController { get { return _BossController; } }

		/// <summary>
		/// Each array holds one list per controller kind; slots start null, which means empty.
		/// </summary>
		private NxLinkedList<HHAIController>[] availableList = new NxLinkedList<HHAIController>[2];
		private NxLinkedList<HHAIController>[] inUseList = new NxLinkedList<HHAIController>[2];

		void OnEnable()
		{
			gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
		}

		/// <summary>
		/// InUse and Available count field monster controllers only; the turret lists are not
		/// included.
		/// </summary>
		public int InUse
		{
			get
			{
				return inUseList[EControllerType_FieldMonster].Count();
			}
		}
		public int Available
		{
			get
			{
				return availableList[EControllerType_FieldMonster].Count();
			}
		}

		#region Create Pool
		/// <summary>
		/// False while a pool build runs and true once it finishes or rejects its input, so a
		/// caller can poll it while the coroutine runs.
		/// </summary>
		public bool bCompleteCreatePoolCoroutine { get; set; }
		/// <summary>
		/// Builds the same pool as CreatePool but yields a frame after each controller it creates,
		/// spreading the work out. Example: with poolSize 5 and TurretPoolSize 3 it takes up to
		/// eight frames, and the boss adds none.
		/// </summary>
		public IEnumerator CreatePoolCoroutine(Type InAIControllerClass, int poolSize, int TurretPoolSize, Type InAIBossControllerClass)
		{
			bCompleteCreatePoolCoroutine = false;

			if (InAIControllerClass == null || InAIControllerClass.IsEqualOrSubclass(typeof(HHAIController)) == false)
			{
				// The flag is set even on rejection, so a caller polling it is not left waiting.
				bCompleteCreatePoolCoroutine = true;
				yield break;
			}

			GameInfo = WorldInfo.GameInfo;
			AIControllerClass = InAIControllerClass;
			// At least one field monster controller is made: a poolSize of 0 or -3 becomes 1.
			// TurretPoolSize is not clamped, so 0 or less creates no turrets.
			poolSize = Mathf.Max(1, poolSize);
			for (int Index = 0; Index < poolSize; ++Index)
			{
				HHAIController C = GameInfo.CreateDefaultController(AIControllerClass) as HHAIController;
				if (C != null)
				{
					// Copies the pool component's hideFlags onto each pooled GameObject.
					C.gameObject.hideFlags = base.hideFlags;
					availableList[EControllerType_FieldMonster] = availableList[EControllerType_FieldMonster].Add(C);
					// Only successful creations yield, so a failed one costs no frame.
					yield return null;
				}
			}

			for (int Index = 0; Index < TurretPoolSize; ++Index)
			{
				HHAITurretController C = GameInfo.CreateDefaultController(AITurretControllerClass) as HHAITurretController;
				if (C != null)
				{
					C.gameObject.hideFlags = base.hideFlags;
					// The explicit type argument stores the turret in a list of the base
					// HHAIController type.
					availableList[EControllerType_Turret] = availableList[EControllerType_Turret].Add<HHAIController>(C);
					yield return null;
				}
			}


			// Without a valid boss type, the boss field keeps whatever it held before.
			if (InAIBossControllerClass != null && InAIBossControllerClass.IsEqualOrSubclass(typeof(HHAIBossController)))
			{
				_BossController = GameInfo.CreateDefaultController(InAIBossControllerClass) as HHAIBossController;
				if (_BossController != null)
				{
					_BossController.gameObject.hideFlags = base.hideFlags;
				}
			}

			bCompleteCreatePoolCoroutine = true;

			yield break;
		}

		/// <summary>
		/// 몬스터컨트롤러풀을 생글톤에 추가한다.
		/// </summary>
		/// <param name="InAIControllerClass">몬스터컨트롤러</param>
		/// <param name="poolSize">폰 풀크기</param>
		/// <returns>성공시 True, 실패시 False 리턴</returns>
		public bool CreatePool(Type InAIControllerClass, int poolSize, int TurretPoolSize, Type InAIBossControllerClass)
		{
			bCompleteCreatePoolCoroutine = false;

			if (InAIControllerClass == null || InAIControllerClass.IsEqualOrSubclass(typeof(HHAIController)) == false)
			{
				bCompleteCreatePoolCoroutine = true;
				return false;
			}

			GameInfo = WorldInfo.GameInfo;
			AIControllerClass = InAIControllerClass;
			poolSize = Mathf.Max(1, poolSize);
			for (int Index = 0; Index < poolSize; ++Index)
			{
				HHAIController C = GameInfo.CreateDefaultController(AIControllerClass) as HHAIController;
				if (C != null)
				{
					C.gameObject.hideFlags = base.hideFlags;
					availableList[EControllerType_FieldMonster] = availableList[EControllerType_FieldMonster].Add(C);
				}
			}

			for (int Index = 0; Index < TurretPoolSize; ++Index)
			{
				HHAITurretController C = GameInfo.CreateDefaultController(AITurretControllerClass) as HHAITurretController;
				if (C != null)
				{
					C.gameObject.hideFlags = base.hideFlags;
					availableList[EControllerType_Turret] = availableList[EControllerType_Turret].Add<HHAIController>(C);
				}
			}

			if (InAIBossControllerClass != null && InAIBossControllerClass.IsEqualOrSubclass(typeof(HHAIBossController)))
			{
				_BossController = GameInfo.CreateDefaultController(InAIBossControllerClass) as HHAIBossController;
				if (_BossController != null)
				{
					_BossController.gameObject.hideFlags = base.hideFlags;
				}
			}

			bCompleteCreatePoolCoroutine = true;

			return true;
		}
		#endregion

		#region Clear Pool
		public void Clear()
		{
			// Only the lists are dropped; BossController, AIControllerClass and GameInfo keep
			// their values.
			availableList[EControllerType_FieldMonster] = null;
			availableList[EControllerType_Turret] = null;

			inUseList[EControllerType_FieldMonster] = null;
			inUseList[EControllerType_Turret] = null;
		}

		protected override void OnApplicationQuit()
		{
			Clear();
			base.OnApplicationQuit();
		}
		#endregion

		#region Get / Release
		/// <summary>
		/// send used AIController back to the pool - economy
		/// </summary>
		/// <param name="AIController">사용중인 AIcontroller</param>
		/// <returns>성공시 True, 실패시 False 리턴</returns>
		public bool ReleaseAIController(HHAIController AIController)
		{
			// Null controllers and ones flagged bDeleteMe are refused.
			if (AIController == null || AIController.bDeleteMe == true) return false;

			NxLinkedList<HHAIController> outController = null;
			// The field monster in-use list is searched first. RemoveNode reports the detached
			// node through outController, which stays null when the controller is not in that
			// list.
			inUseList[EControllerType_FieldMonster] = inUseList[EControllerType_FieldMonster].RemoveNode(AIController, ref outController);
			if (outController != null)
			{
				// Parked at NxHelper.outOfTheWay until reused; the removed node itself is moved to
				// the available list rather than a new one being made.
				AIController.transform.position = NxHelper.outOfTheWay;
				AIController.gameObject.hideFlags = base.hideFlags;
				availableList[EControllerType_FieldMonster] = availableList[EControllerType_FieldMonster].AddNode(outController);
				return true;
			}
			else
			{
				// Falls back to the turret lists when the controller was not a field monster in
				// use.
				inUseList[EControllerType_Turret] = inUseList[EControllerType_Turret].RemoveNode(AIController, ref outController);
				if (outController != null)
				{
					AIController.transform.position = NxHelper.outOfTheWay;
					AIController.gameObject.hideFlags = base.hideFlags;
					availableList[EControllerType_Turret] = availableList[EControllerType_Turret].AddNode(outController);
					return true;
				}
			}

			// Reached when the controller is in neither in-use list, for instance on a second
			// release of the same one.
			return false;
		}

		/// <summary>
		/// get a fresh AIcontroller from the pool - may create a new one if pool goes dry
		/// </summary>
		public HHAIController GetAIController()
		{
			HHAIController retValue = null;

			// A null available slot means the pool is empty, so a new controller is made. GameInfo
			// is fetched from WorldInfo if no pool was created yet.
			if (availableList[EControllerType_FieldMonster] == null)
			{
				GameInfo = GameInfo ?? WorldInfo.GameInfo;
				retValue = GameInfo.CreateDefaultController(AIControllerClass) as HHAIController;
				if (retValue != null)
				{
					retValue.gameObject.hideFlags = base.hideFlags;
					inUseList[EControllerType_FieldMonster] = inUseList[EControllerType_FieldMonster].Add(retValue);
				}
			}
			else
			{
				NxLinkedList<HHAIController> availableController = null;
				// PopNode takes one node off the available list and hands it back through
				// availableController; that same node then joins the in-use list.
				availableList[EControllerType_FieldMonster] = availableList[EControllerType_FieldMonster].PopNode(ref availableController);
				retValue = availableController.Node;
				if (retValue != null)
				{
					inUseList[EControllerType_FieldMonster] = inUseList[EControllerType_FieldMonster].AddNode(availableController);
				}
				else
				{
					// If the popped node holds no controller, a new one is created in its place.
					GameInfo = GameInfo ?? WorldInfo.GameInfo;
					retValue = GameInfo.CreateDefaultController(AIControllerClass) as HHAIController;
					if (retValue != null)
					{
						retValue.gameObject.hideFlags = base.hideFlags;
						inUseList[EControllerType_FieldMonster] = inUseList[EControllerType_FieldMonster].Add(retValue);
					}
				}
			}

			return retValue;
		}

		/// <summary>
		/// 터렛컨트롤러를 얻는다.
		/// </summary>
		/// <returns>터렛컨트롤러 리턴</returns>
		public HHAIController GetAITurretController()
		{
			HHAIController retValue = null;

			// Mirrors GetAIController, using the turret slots and the fixed turret type.
			if (availableList[EControllerType_Turret] == null)
			{
				GameInfo = GameInfo ?? WorldInfo.GameInfo;
				retValue = GameInfo.CreateDefaultController(AITurretControllerClass) as HHAIController;
				if (retValue != null)
				{
					retValue.gameObject.hideFlags = base.hideFlags;
					inUseList[EControllerType_Turret] = inUseList[EControllerType_Turret].Add(retValue);
				}
			}
			else
			{
				NxLinkedList<HHAIController> availableController = null;
				availableList[EControllerType_Turret] = availableList[EControllerType_Turret].PopNode(ref availableController);
				retValue = availableController.Node;
				if (retValue != null)
				{
					availableList[EControllerType_Turret].RemoveAt(0);
					inUseList[EControllerType_Turret] = inUseList[EControllerType_Turret].AddNode(availableController);
				}
				else
				{
					GameInfo = GameInfo ?? WorldInfo.GameInfo;
					retValue = GameInfo.CreateDefaultController(AITurretControllerClass) as HHAIController;
					if (retValue != null)
					{
						retValue.gameObject.hideFlags = base.hideFlags;
						inUseList[EControllerType_Turret] = inUseList[EControllerType_Turret].Add(retValue);
					}
				}
			}

			return retValue;
		}
		#endregion
	};
}
