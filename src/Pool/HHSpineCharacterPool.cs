/*
 * Keeps one object pool of Spine character assets per package name and loads the prefab through
 * the asset loader when a pool is first made. Pools are built or resized by
 * GenerateSpineCharacterPool, or lazily by GetSpineCharacter. Instances go back through
 * ReleaseSpineCharacter, which finds their pool by the instance's object name. Clear drops pools
 * that are invalid or not kept across scene loads and empties the kept ones, while CleanUp
 * destroys every pool. Both first reset the archetype manager's family reference counts.
 */
using Telnolor.AssetBundleHelper;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;
using Telnolor.HiddenHeart.SpineExtends;
using Telnolor.Pool;
using System.Collections.Generic;
using UnityEngine;

namespace Telnolor.HiddenHeart.Pool
{
	public class HHSpineCharacterPool : NxSingleton<HHSpineCharacterPool>
	{
		/// <summary>
		/// Keyed by package name; the prefab is renamed to the same string so ReleaseSpineCharacter
		/// can find a pool from an element's object name.
		/// </summary>
		protected Dictionary<string, NxObjectPool<HHCharacterAsset>> CharacterPools = new Dictionary<string, NxObjectPool<HHCharacterAsset>>();
		/// <summary>
		/// Blend time passed to each prefab's animation setup when its pool is created.
		/// </summary>
		public float CharacterAnimBlendDuration { get; set; }

		private void OnEnable()
		{
			gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
		}

		/// <summary>
		/// Appends the packages and sounds used by the character's animation events to the given
		/// lists. Both paths load the prefab and query it, but only the path with no pool yet
		/// renames the prefab to the package name.
		/// </summary>
		public void GatherAnimEventResoures(string goCharacterPackageName, ref List<string> assetPackages, ref List<string> assetSounds)
		{
			var assetloader = NxSingleton<NxAssetLoader>.instance;
			GameObject characterGO = null;
			NxObjectPool<HHCharacterAsset> characterPool = null;

			if (CharacterPools.TryGetValue(goCharacterPackageName, out characterPool))
			{
				characterGO = assetloader.asset<GameObject>(goCharacterPackageName);

				if (characterGO != null)
				{
					HHCharacterAsset characterAsset = characterGO.GetComponent<HHCharacterAsset>();

					if (characterAsset != null)
					{
						characterAsset.GetAttachedAnimNotifyAssets(ref assetPackages, ref assetSounds);
					}
				}

				return;
			}

			characterGO = assetloader.asset<GameObject>(goCharacterPackageName);

			if (characterGO != null)
			{
				HHCharacterAsset characterAsset = characterGO.GetComponent<HHCharacterAsset>();

				if (characterAsset != null)
				{
					characterAsset.name = goCharacterPackageName;
					characterAsset.GetAttachedAnimNotifyAssets(ref assetPackages, ref assetSounds);
				}
			}
		}

		public bool GenerateSpineCharacterPool(string goCharacterPackageName)
		{
			return GenerateSpineCharacterPool(goCharacterPackageName, 1);
		}

		public bool GenerateSpineCharacterPool(string goCharacterPackageName, int poolInitializeSize)
		{
			// A null or empty name creates nothing and returns false.
			if (string.IsNullOrEmpty(goCharacterPackageName))
			{
				return false;
			}

			EAssetPackageFlag assetPackageFlag = EAssetPackageFlag.APF_Unknown;
			var assetLoader = NxSingleton<NxAssetLoader>.instance;

			NxObjectPool<HHCharacterAsset> characterPool = null;
			CharacterPools.TryGetValue(goCharacterPackageName, out characterPool);

			// A missing or invalid pool is rebuilt from the loaded prefab; false is returned only
			// when the prefab or its HHCharacterAsset cannot be found.
			if (characterPool == null || !characterPool.IsValidPool())
			{
				GameObject characterGO = assetLoader.asset<GameObject>(goCharacterPackageName, ref assetPackageFlag);

				if (characterGO != null)
				{
					HHCharacterAsset characterAsset = characterGO.GetComponent<HHCharacterAsset>();

					if (characterAsset != null)
					{
						characterAsset.name = goCharacterPackageName;
						characterAsset.SetupCharacterAnimation(CharacterAnimBlendDuration);
						characterPool = new NxObjectPool<HHCharacterAsset>(characterAsset.gameObject, poolInitializeSize, true, assetPackageFlag != EAssetPackageFlag.APF_Persistent);

						// Overwrites an invalid pool left under the same key, because Add would
						// throw on a duplicate key.
						if (CharacterPools.ContainsKey(goCharacterPackageName))
						{
							CharacterPools[goCharacterPackageName] = characterPool;
						}
						else
						{
							CharacterPools.Add(goCharacterPackageName, characterPool);
						}

						return true;
					}
				}
			}
			else
			{
				// For an existing pool not yet kept across loads, the asset is fetched again only
				// to read its package flag, and the pool is marked to survive loads unless the
				// package is persistent.
				if (!characterPool.bDontDestroyOnLoad)
				{
					assetLoader.asset<GameObject>(goCharacterPackageName, ref assetPackageFlag);

					if (assetPackageFlag != EAssetPackageFlag.APF_Persistent)
					{
						characterPool.SetDontDestroyOnLoad();
					}
				}

				// Grows the pool by the difference from the requested size, so a pool of 2 asked
				// for 5 gets 3 more. A smaller request passes a negative count, which IncreasePool
				// receives as is.
				characterPool.IncreasePool(poolInitializeSize - characterPool.GetPoolSize());
				return true;
			}

			return false;
		}

		/// <summary>
		/// Same as generating with the new size, so it also creates the pool if none exists.
		/// </summary>
		public void ResizeSpineCharacterPool(string goCharacterPackageName, int newSize)
		{
			GenerateSpineCharacterPool(goCharacterPackageName, newSize);
		}

		public void SetDontDestroyOnLoad(string goCharacterPackageName)
		{
			NxObjectPool<HHCharacterAsset> characterPool = null;

			if (CharacterPools.TryGetValue(goCharacterPackageName, out characterPool) && !characterPool.bDontDestroyOnLoad)
			{
				characterPool.SetDontDestroyOnLoad();
			}
		}

		public NxObjectPool<HHCharacterAsset> GetSpineCharacterPool(string goCharacterPackageName)
		{
			NxObjectPool<HHCharacterAsset> characterPool = null;

			if (CharacterPools.TryGetValue(goCharacterPackageName, out characterPool))
			{
				return characterPool;
			}

			return null;
		}

		public HHCharacterAsset GetSpineCharacter(string goCharacterPackageName)
		{
			HHCharacterAsset characterAsset = null;

			NxObjectPool<HHCharacterAsset> characterPool = null;

			// An existing pool hands out an element directly. Otherwise a one-element pool is
			// built from the loaded prefab and registered before handing one out. Null comes back
			// when the prefab or its component is missing.
			if (CharacterPools.TryGetValue(goCharacterPackageName, out characterPool))
			{
				characterAsset = characterPool.GetElement();
				return characterAsset;
			}
			else
			{
				NxAssetLoader assetloader = NxSingleton<NxAssetLoader>.instance;
				GameObject characterGO = assetloader.asset(goCharacterPackageName) as GameObject;

				if (characterGO != null)
				{
					characterAsset = characterGO.GetComponent<HHCharacterAsset>();

					if (characterAsset != null)
					{
						characterAsset.name = goCharacterPackageName;
						characterAsset.SetupCharacterAnimation(CharacterAnimBlendDuration);
						characterPool = new NxObjectPool<HHCharacterAsset>(characterAsset.gameObject, 1, true);
						CharacterPools.Add(goCharacterPackageName, characterPool);
						characterAsset = characterPool.GetElement();

						return characterAsset;
					}
				}
			}

			return null;
		}

		public void ReleaseSpineCharacter(HHCharacterAsset element)
		{
			NxObjectPool<HHCharacterAsset> characterPool = null;

			// An element whose name matches no pool is neither reset nor released.
			if (CharacterPools.TryGetValue(element.gameObject.name, out characterPool))
			{
				element.Reset();
				characterPool.ReleaseElement(element, true);
			}
		}

		/// <summary>
		/// Passed to ReleaseAllElement as the reset callback for each element; null elements are
		/// skipped.
		/// </summary>
		private void Reset(HHCharacterAsset element)
		{
			if (element != null)
			{
				element.Reset();
			}
		}

		public void Clear()
		{
			if (NxSingleton<HHArchetypeDataManager>.instance != null)
			{
				NxSingleton<HHArchetypeDataManager>.instance.ResetFamilyInfoReferenceCount();
			}

			if (CharacterPools != null)
			{
				// Keys are collected here and removed after the loop, since a Dictionary cannot be
				// changed while it is being enumerated.
				List<string> releasedObjectList = new List<string>();

				foreach (var CharacterPool in CharacterPools)
				{
					if (!CharacterPool.Value.IsValidPool())
					{
						releasedObjectList.Add(CharacterPool.Key);
						continue;
					}
					else if (CharacterPool.Value != null)
					{
						// Pools not kept across scene loads are dropped entirely. Kept pools get
						// all their elements returned and reset, and are dropped only if that
						// leaves them invalid.
						if (!CharacterPool.Value.bDontDestroyOnLoad)
						{
							releasedObjectList.Add(CharacterPool.Key);
							continue;
						}
						else
						{
							CharacterPool.Value.ReleaseAllElement(Reset);

							if (!CharacterPool.Value.IsValidPool())
							{
								releasedObjectList.Add(CharacterPool.Key);
								continue;
							}
						}
					}
					else
					{
						if (!string.IsNullOrEmpty(CharacterPool.Key))
						{
							releasedObjectList.Add(CharacterPool.Key);
							continue;
						}
					}
				}

				// Each collected pool's object is destroyed before its key is removed.
				for (int i = 0, iMax = releasedObjectList.Count; i < iMax; i++)
				{
					if (CharacterPools[releasedObjectList[i]] != null)
					{
						// This will destroy the poolgameobject
						CharacterPools[releasedObjectList[i]].DestroyThis();
					}

					CharacterPools.Remove(releasedObjectList[i]);
				}
			}
		}

		/// <summary>
		/// Unlike Clear, destroys every pool whatever its load-persistence setting.
		/// </summary>
		public void CleanUp()
		{
			if (NxSingleton<HHArchetypeDataManager>.instance != null)
			{
				NxSingleton<HHArchetypeDataManager>.instance.ResetFamilyInfoReferenceCount();
			}

			if (CharacterPools != null)
			{
				foreach (var CharacterPool in CharacterPools)
				{
					if (CharacterPool.Value != null)
					{
						// This will destroy the poolgameobject
						CharacterPool.Value.DestroyThis();
					}
				}

				CharacterPools.Clear();
			}
		}

		/// <summary>
		/// Names with no pool are ignored.
		/// </summary>
		public void ReleasePool(string goCharacterPackageName)
		{
			if (CharacterPools.ContainsKey(goCharacterPackageName))
			{
				if (CharacterPools[goCharacterPackageName] != null)
				{
					// This will destroy the poolgameobject
					CharacterPools[goCharacterPackageName].DestroyThis();
				}

				CharacterPools.Remove(goCharacterPackageName);
			}
		}

		protected override void OnApplicationQuit()
		{
			// All pools are destroyed on quit before the base quit handling runs.
			CleanUp();
			base.OnApplicationQuit();
		}
	}
}
