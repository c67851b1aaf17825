/*
 * Loads HUD objects out of asset bundles in two queued stages, run by two coroutines that Start
 * launches once NxAssetLoader is ready. LoadPrefab puts a null placeholder for the bundle name in
 * loadedGameHudPackages and queues a bundle request, then adds an empty GameHudPackage for the
 * asset name and queues the asset. PackageLoader reads each queued bundle from the data content
 * path or from streaming assets, and GameHudPackageLoadedHandler stores it. LoadPrefabFromPackage
 * takes assets in order, waits while their bundle is pending, loads the object and passes it to
 * GameHudPrefabLoadedHandler, while two counters track outstanding requests.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using Telnolor;
using Telnolor.Helper;
using Telnolor.Core;
using Telnolor.Engine;
using Telnolor.Engine.Configurations;
using Telnolor.AssetBundleHelper;

namespace Telnolor.HiddenHeart.GameHUD
{
    public class HHGameHUDAssetManager : NxMonoSingleton<HHGameHUDAssetManager>
    {
        /// <summary>
        /// Holds the loaded object for one asset name, together with a count of how often it has
        /// been read.
        /// </summary>
        [Serializable]
        sealed class GameHudPackage {
            [SerializeField]
            UnityEngine.Object _prefab;
            [SerializeField]
            int _ReferenceCount;

            /// <summary>
            /// Every read increments ReferenceCount, so null checks count as reads too; assigning a
            /// non-null object resets the count to 1, and assigning null leaves the count
            /// unchanged.
            /// </summary>
            public UnityEngine.Object prefab {
                get{ ReferenceCount++; return _prefab; }
                set { _prefab = value; if(_prefab != null) ReferenceCount = 1; }
            }


            public int ReferenceCount {
                get { return _ReferenceCount; }
                private set { _ReferenceCount = value; }
            }
        }

        [Serializable]
        private struct PrefabFromPackageInfo
        {
            public string assetName;
            public bool bUseAsyncLoader;
        }

        /// <summary>
        /// Asset requests queued by LoadPrefab and not yet reported to GameHudPrefabLoadedHandler;
        /// IsLoadCompleted is true at zero, including before anything is requested.
        /// </summary>
        private int TryLoadAssetCount;
        /// <summary>
        /// Bundle requests accepted by PackageLoader and not yet answered through
        /// GameHudPackageLoadedHandler.
        /// </summary>
        private int TryLoadGameHudPackageCount;
        /// <summary>
        /// OnDestroy sets these so both coroutine loops end at their next check; Start clears them
        /// before launching.
        /// </summary>
        private bool bStopPackageAssetLoaderCoroutine;
        private bool bStopLoadPrefabFromPackageCoroutine;

        /// <summary>
        /// Keyed by full asset name; the entry exists from the moment the asset is queued and holds
        /// a null object until a load succeeds.
        /// </summary>
        Dictionary<string, GameHudPackage> loadedAssets = 
	        new Dictionary<string, GameHudPackage>();

        string dataContentPath = string.Empty;
        string streamingAssetContentPath = string.Empty;
        public int loadedAssetsCount
        {
            get { return loadedAssets.Keys.Count; }
        }

        /// <summary>
        /// Keyed by the package name extracted from an asset name; a null value means the bundle
        /// was requested but has not arrived, or failed to load.
        /// </summary>
        Dictionary<string, AssetBundle> loadedGameHudPackages = new Dictionary<string, AssetBundle>();
        Queue<KeyValuePair<string, Action<AssetBundle, string>>> LoadPackagenames = new Queue<KeyValuePair<string, Action<AssetBundle, string>>>();
        /// <summary>
        /// Consumed in FIFO order by LoadPrefabFromPackage; a head item that is waiting for its
        /// bundle holds back every item behind it.
        /// </summary>
        Queue<PrefabFromPackageInfo> TrySequencialloadedAssets = new Queue<PrefabFromPackageInfo>();

        public bool IsLoadCompleted {
            get { return TryLoadAssetCount == 0; }
        }

        public bool IsLoadGameHudPackageCompleted {
            get { return TryLoadGameHudPackageCount == 0; }
        }

        /// <summary>
        /// These wrappers differ only in the loader they use. LoadGameHudAssetStartup uses the
        /// synchronous bundle load and the other single-name methods use the async one.
        /// LoadGameHudAssetsStartupAsync(string[]) and LoadGameHudAssetsPreload(List) go through
        /// the synchronous LoadPrefabs, and the remaining list and array methods go through
        /// LoadPrefabsAsync.
        /// </summary>
        public void LoadGameHudAssetStartup(string assetName)
        {
            LoadPrefab(assetName);
        }

        public void LoadGameHudAssetStartupAsync(string assetName)
        {
            LoadPrefab(assetName, true);
        }

        public void LoadGameHudAssetsStartup(params string[] assetNames)
        {
            LoadPrefabsAsync(assetNames);
        }

        public void LoadGameHudAssetsStartupAsync(string[] assetNames)
        {
            LoadPrefabs(assetNames);
        }

        public void LoadGameHudAssetsStartup(List<string> assetNames)
        {
            LoadPrefabsAsync(assetNames);
        }

        public void LoadGameHudAssetPreload(string assetName)
        {
            LoadPrefab(assetName, true);
        }

        public void LoadGameHudAssetsPreload(string[] assetNames)
        {
            LoadPrefabsAsync(assetNames);
        }

        public void LoadGameHudAssetsPreload(List<string> assetNames)
        {
            LoadPrefabs(assetNames);
        }

        public void LoadGameHudAssetsPreloadAsync(List<string> assetNames)
        {
            LoadPrefabsAsync(assetNames);
        }

        public void LoadGameHudAsset(string assetName)
        {
            LoadPrefab(assetName, true);
        }

        public void LoadGameHudAssets(string[] assetNames)
        {
            LoadPrefabsAsync(assetNames);
        }

        public void LoadGameHudAssets(List<string> assetNames)
        {
            LoadPrefabsAsync(assetNames);
        }
		
        /// <summary>
        /// A bundle that arrives replaces the null placeholder under its extracted package name,
        /// while a null bundle leaves the placeholder, which LoadPrefabFromPackage later reports as
        /// failed. The counter drops in both cases so that IsLoadGameHudPackageCompleted can become
        /// true.
        /// </summary>
        public void GameHudPackageLoadedHandler(AssetBundle loadedAssetbundle, string assetPackageName)
        {
            if (loadedAssetbundle != null)
            {
                string key = NxHelper.ExtractAssetPackageNameWithExtension(assetPackageName);
                if (loadedGameHudPackages.ContainsKey(key))
                {
                    loadedGameHudPackages[key] = loadedAssetbundle;
                }
                else
                {
                    loadedGameHudPackages.AddUnique(key, loadedAssetbundle);
                }
            }

            --TryLoadGameHudPackageCount;
        }

        /// <summary>
        /// Stores the object in the entry LoadPrefab already created; a null object or an unknown
        /// name stores nothing, but the counter still drops so that failed and skipped items also
        /// complete.
        /// </summary>
        private void GameHudPrefabLoadedHandler(UnityEngine.Object loadedObject, string assetName)
        {
            if (loadedObject != null)
            {
                GameHudPackage package = null;
                if (loadedAssets.TryGetValue(assetName, out package))
                {
                    package.prefab = loadedObject;

                    // The implicit bool of UnityEngine.Object is false for null or destroyed
                    // objects; a stored GameObject is deactivated. Each read of prefab here raises
                    // ReferenceCount again.
                    if (package.prefab as GameObject)
                    {
                        (package.prefab as GameObject).SetActive(false);
                    }
                }
            }
			
            --TryLoadAssetCount;
        }

        /// <summary>
        /// Returns null for an unknown name, for an entry that is still pending or has failed, or
        /// for an object that is not a GameObject; a found entry's ReferenceCount rises by one.
        /// </summary>
        public GameObject asset(string assetName)
        {
            GameHudPackage package = null;
            if(loadedAssets.TryGetValue(assetName, out package) && package != null)
            {
                return package.prefab as GameObject;
            }
			
            return null;
        }
		
        public T asset<T>(string assetName) where T : UnityEngine.Object
        {
            GameHudPackage package = null;
            if (loadedAssets.TryGetValue(assetName, out package) && package != null)
            {
                return package.prefab as T;
            }

            return null;
        }

        /// <summary>
        /// Falls back to defaultValue when the name is unknown, still pending or failed, or when it
        /// holds an object that is not a T.
        /// </summary>
        public T asset<T>(string assetName, T defaultValue) where T : UnityEngine.Object
        {
            GameHudPackage package = null;
            if (loadedAssets.TryGetValue(assetName, out package) && package != null)
            {
                T loadedAsset = package.prefab as T;
                if (loadedAsset != null)
                    return loadedAsset;
            }

            return defaultValue;
        }
        /// <summary>
        /// Unload(true) also destroys the objects already loaded from each bundle, so stored
        /// prefabs from those bundles become destroyed. Assets still in the queue then find no
        /// bundle entry and are reported as failed.
        /// </summary>
        public void ClearLoadedGameHudPackages()
        {
            foreach (KeyValuePair<string, AssetBundle> resources in loadedGameHudPackages)
            {
                if (resources.Value != null)
                {
                    resources.Value.Unload(true);
                }
            }
            loadedGameHudPackages.Clear();
        }

        /// <summary>
        /// Queued items whose entry is dropped here get a fresh entry again from
        /// LoadPrefabFromPackage.
        /// </summary>
        public void ClearAll()
        {
            ClearLoadedGameHudPackages();

            loadedAssets.Clear();
        }

        /// <summary>
        /// The stop flags end both coroutine loops at their next pass, before the bundles and
        /// entries are released.
        /// </summary>
        void OnDestroy()
        {
            bStopPackageAssetLoaderCoroutine = true;
            bStopLoadPrefabFromPackageCoroutine = true;
            ClearAll();
        }

        public override HideFlags HideInEditorFlags { get { return HideFlags.HideInHierarchy | HideFlags.HideInInspector; } }
        void OnEnable()
        {
            gameObject.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector;
        }
        /// <summary>
        /// Returns false for an empty name, a name with no extractable package, a null callback, or
        /// a name already waiting in the queue (compared case-insensitively). Requests that have
        /// already been dequeued are not checked, so LoadPrefab depends on its placeholder in
        /// loadedGameHudPackages to avoid asking for a bundle twice.
        /// </summary>
        public bool PackageLoader(string assetPackageNameHasAssetName, System.Action<AssetBundle, string> OnPackageLoaded) {
            string extractedPackageName = NxHelper.ExtractAssetPackageNameWithExtension(assetPackageNameHasAssetName);
            if (string.IsNullOrEmpty(assetPackageNameHasAssetName)
                || string.IsNullOrEmpty(extractedPackageName)
                || OnPackageLoaded == null) return false;
            foreach (KeyValuePair<string, Action<AssetBundle, string>> item in LoadPackagenames)
            {
                if (string.Equals(item.Key, assetPackageNameHasAssetName, StringComparison.OrdinalIgnoreCase))
                    return false ;
            }

            LoadPackagenames.Enqueue(new KeyValuePair<string, Action<AssetBundle, string>>(assetPackageNameHasAssetName, OnPackageLoaded));
            return true;
        }

        /// <summary>
        /// Takes one queued bundle request per pass and answers its callback with the bundle, or
        /// with null on a WWW error. It yields once per pass, plus while the file is being read.
        /// </summary>
        IEnumerator PackageLoader()
        {
            while (!bStopPackageAssetLoaderCoroutine)
            {
                if (LoadPackagenames.Count > 0)
                {
                    KeyValuePair<string, Action<AssetBundle, string>> itemPair = LoadPackagenames.Dequeue();
                    string assetPackageNameHasAssetName = itemPair.Key;
                    Action<AssetBundle, string> OnPackageLoaded = itemPair.Value;
                    // An empty name is answered with null at once, so the caller's counter still
                    // drops.
                    if (string.IsNullOrEmpty(assetPackageNameHasAssetName))
                    {
                        if (OnPackageLoaded != null)
                            OnPackageLoaded(null, assetPackageNameHasAssetName);
                        continue;
                    }

                    string onlyAssetPackageName = string.Empty;
                    // Splits the full name into a folder part and the bundle file name; if there
                    // is no file name, the request is dropped without a callback.
                    string packagePath = NxHelper.PackagePathFromPackageFullName(assetPackageNameHasAssetName, out onlyAssetPackageName);
                    if (string.IsNullOrEmpty(onlyAssetPackageName))
                        continue;
                    // The file is looked for under dataContentPath first and otherwise under
                    // streamingAssetContentPath, with no check that the second location exists.
                    string relativePath = string.IsNullOrEmpty(packagePath) ? onlyAssetPackageName : Path.Combine(packagePath, onlyAssetPackageName);
                    string tmpOnlyAssetPackageName = Path.Combine(dataContentPath, relativePath);
                    if (!File.Exists(tmpOnlyAssetPackageName))
                    {
                        tmpOnlyAssetPackageName = Path.Combine(streamingAssetContentPath, relativePath);
                    }
                    if (!tmpOnlyAssetPackageName.Contains("file://"))
                    {
                        tmpOnlyAssetPackageName = String.Format("file://{0}", tmpOnlyAssetPackageName);
                    }
					
                    using (WWW www = new WWW(tmpOnlyAssetPackageName))
                    {
                        www.threadPriority = ThreadPriority.High;
                        yield return www;

                        if (string.IsNullOrEmpty(www.error))
                        {
                            if (OnPackageLoaded != null)
                                OnPackageLoaded(www.assetBundle, assetPackageNameHasAssetName); //in this case www.assetBundle
                        }
                        else
                        {
                            if (OnPackageLoaded != null)
                                OnPackageLoaded(null, assetPackageNameHasAssetName);
                        }
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Peeks at the head item so that an item waiting for its bundle stays first. The item is
        /// dequeued only once it succeeds, fails or is skipped.
        /// </summary>
        IEnumerator LoadPrefabFromPackage()
        {
            while (!bStopLoadPrefabFromPackageCoroutine)
            {
                if (TrySequencialloadedAssets.Count > 0)
                {
                    PrefabFromPackageInfo AssetInfo = TrySequencialloadedAssets.Peek();
                    GameHudPackage outObject = null;
                    if (loadedAssets.TryGetValue(AssetInfo.assetName, out outObject))
                    {
                        // Reading prefab here raises ReferenceCount even when the check fails; a
                        // non-null object means an earlier request already loaded this asset.
                        if (outObject.prefab != null)
                        {
                            //이미 로드되었거나 로드 중이라면 검사를 건너뜀.
                            TrySequencialloadedAssets.Dequeue();
                            GameHudPrefabLoadedHandler(null, AssetInfo.assetName);
                            continue;
                        }
                    }
                    else
                    {
                        // The entry is missing when ClearAll ran after the item was queued.
                        loadedAssets.Add(AssetInfo.assetName, new GameHudPackage());
                    }

                    AssetBundle outAssetbunle = null;
                    string onlyAssetPackageNameWithExtension = NxHelper.ExtractAssetPackageNameWithExtension(AssetInfo.assetName);
                    if (loadedGameHudPackages.TryGetValue(onlyAssetPackageNameWithExtension, out outAssetbunle))
                    {
                        if (outAssetbunle == null)
                        {
                            // A null value in the package table means the download is still
                            // pending or has failed; the loop checks again next frame until all
                            // package requests are done, then reports the item as failed.
                            if (!IsLoadGameHudPackageCompleted)
                            {
                                yield return null;
                                continue;
                            }
                            TrySequencialloadedAssets.Dequeue();
                            GameHudPrefabLoadedHandler(null, AssetInfo.assetName);
                            continue;
                        }
                    }
                    else
                    {
                        // There is no bundle entry when LoadPrefab extracted no package name or
                        // ClearLoadedGameHudPackages removed the entry, so the item fails at once.
                        TrySequencialloadedAssets.Dequeue();
                        GameHudPrefabLoadedHandler(null, AssetInfo.assetName);
                        continue;
                    }

                    TrySequencialloadedAssets.Dequeue();

                    // The object name is the text after the last dot. For hud.pack.HpBar it is
                    // HpBar. A name without a dot is used whole, because LastIndexOf gives -1. A
                    // name ending in a dot gives an empty name, which is reported as failed.
                    string assetObjectName = AssetInfo.assetName.Substring(AssetInfo.assetName.LastIndexOf('.') + 1);
                    if (string.IsNullOrEmpty(assetObjectName))
                    {
                        GameHudPrefabLoadedHandler(null, AssetInfo.assetName);
                        continue;
                    }
					
                    // The async path yields until the bundle request finishes. The sync path loads
                    // in the same frame and assigns prefab first, which resets ReferenceCount to 1
                    // before the handler stores the object again.
                    if (AssetInfo.bUseAsyncLoader)
                    {
                        var abRequest = outAssetbunle.LoadAsync(assetObjectName, typeof(UnityEngine.Object));
                        yield return abRequest;
                        GameHudPrefabLoadedHandler(abRequest.asset, AssetInfo.assetName);
                    }
                    else
                    {
                        outObject.prefab = outAssetbunle.Load(assetObjectName, typeof(UnityEngine.Object));
                        GameHudPrefabLoadedHandler(outObject.prefab, AssetInfo.assetName);
                    }
                }
                yield return null;
            }
        }

        /// <summary>
        /// Queues at most one bundle request per package name and one asset request per asset name.
        /// A repeated asset name returns early, without touching the counter or the loader choice
        /// already queued.
        /// </summary>
        void LoadPrefab(string assetName, bool bUseAsyncLoader)
        {
            string onlyAssetPackageNameWithExtension = NxHelper.ExtractAssetPackageNameWithExtension(assetName);
            if (!string.IsNullOrEmpty(onlyAssetPackageNameWithExtension) && !loadedGameHudPackages.ContainsKey(onlyAssetPackageNameWithExtension))
            {
                loadedGameHudPackages.Add(onlyAssetPackageNameWithExtension, null);
                // The counter rises only when the request is accepted, which matches the single
                // decrement in GameHudPackageLoadedHandler.
                if (PackageLoader(assetName, GameHudPackageLoadedHandler)) //패키지 명으로 배정
                    ++TryLoadGameHudPackageCount;
            }
			
            GameHudPackage package = null;
            if (loadedAssets.TryGetValue(assetName, out package))
            {
                return;
            }

            // Counted once per new asset name; GameHudPrefabLoadedHandler takes it back once, when
            // the queued item is served.
            ++TryLoadAssetCount;

            loadedAssets.Add(assetName, new GameHudPackage());

            TrySequencialloadedAssets.Enqueue(new PrefabFromPackageInfo() { assetName = assetName, bUseAsyncLoader = bUseAsyncLoader });
        }

        public void LoadPrefab(string assetName)
        {
            LoadPrefab(assetName, false);
        }

        public void LoadSoundAsync(string assetName)
        {
            LoadPrefab(assetName, true);
        }
		
        /// <summary>
        /// A null array or list counts as zero items. LoadPrefabs uses the synchronous bundle load
        /// for each name, and LoadPrefabsAsync uses the async one.
        /// </summary>
        public void LoadPrefabs(string[] assetNames)
        {
            int i = 0;
            for (int iCount = (assetNames != null ? assetNames.Length : 0); i < iCount; ++i)
            {
                LoadPrefab(assetNames[i]);
            }
        }

        public void LoadPrefabs(List<string> assetNames)
        {
            int i = 0;
            for (int iCount = (assetNames != null ? assetNames.Count : 0); i < iCount ; ++i)
            {
                LoadPrefab(assetNames[i] );
            }
        }

        public void LoadPrefabsAsync(string[] assetNames)
        {
            int i = 0;
            for (int iCount = (assetNames != null ? assetNames.Length : 0) ; i < iCount; ++i)
            {
                LoadPrefab(assetNames[i], true);
            }
        }

        public void LoadPrefabsAsync(List<string> assetNames)
        {
            int i = 0;
            for (int iCount = (assetNames != null? assetNames.Count : 0) ; i < iCount; ++i)
            {
                LoadPrefab(assetNames[i], true);
            }
        }

        /// <summary>
        /// Waits each frame until NxAssetLoader exists and is ready, then sets the content folders
        /// and starts both loaders. Requests made before this point wait in the queues.
        /// </summary>
        IEnumerator Start()
        {
            while (NxAssetLoader.instance == null || NxAssetLoader.instance.IsReady == false)
            {
                yield return null;
            }
            //@Caution @error  UnityEngine.WWW.UnEscapeURL 이부분이 다이렉트 경로를 무시함.
            string _ContentPath = NxConfigureFileManager.instance.GetConfig<string>("Engine", "Telnolor.Engine.NxEngineConfigure", "ContentPath", "Contents/");
            dataContentPath = Application.isEditor ? NxEngineConfigure.instance.ContentPath.Replace("file://", string.Empty) : Path.Combine(Application.persistentDataPath, _ContentPath);
            streamingAssetContentPath = Path.Combine(Application.streamingAssetsPath, _ContentPath);
			
            bStopPackageAssetLoaderCoroutine = false;
            StartCoroutine(PackageLoader());
			
            bStopLoadPrefabFromPackageCoroutine = false;
            StartCoroutine(LoadPrefabFromPackage());
        }
    }
}
