/*
 * Holds the HUD layout read from the encrypted GameHUDInfo.json under the engine content path. The
 * file is loaded lazily on the first read of GameHUDInfoData, and every lookup goes through that
 * property. The data gives a flat prefab list with alignments, plus per-scene element lists and a
 * dotted resource path for both the entry HUD and the team HUD. GetSceneAssetList chooses the
 * entry or team lists by the scene's enum position and returns resource paths built from that
 * path. GetAlignType reads a single prefab's alignment and falls back to CENTER.
 */
using System;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Telnolor.Encryption;
using Telnolor.Helper.MiniJson;
using Telnolor.Helper;
using Telnolor.Engine;

namespace Telnolor.HiddenHeart.GameHUD
{
	public class HHGameHUDInfo : Singleton<HHGameHUDInfo>
	{
		/// <summary>
		/// If loading fails before this is assigned, it stays null and every read of
		/// GameHUDInfoData tries to load the file again.
		/// </summary>
		protected GameHUDInfo		_GameHUDInfoData;

		protected string			_EntryHUDRoot	= string.Empty;
		protected string			_TeamHUDRoot	= string.Empty;


		/// <summary>
		/// 게임에서 사용하는 HUD들의 정보가 저장되어 있는 GameHUDInfo.json을 로딩한다.
		/// </summary>
		public GameHUDInfo GameHUDInfoData
		{
			get
			{
				if (_GameHUDInfoData == null) { LoadGameHudInfo(); }
				return _GameHUDInfoData;
			}
			protected set { _GameHUDInfoData = value; }
		}
		public string EntryHUDRoot
		{
			get
			{
				// Built once and cached: with EntryHUDPath "UI.Entry" and EntryHUDRoot "Root" the
				// result is "UI.Entry.Root". Even with both parts null the result is ".", which is
				// not empty, so it is still cached.
				if (string.IsNullOrEmpty(_EntryHUDRoot)) { _EntryHUDRoot = string.Format("{0}.{1}", GameHUDInfoData.EntryHUDPath, GameHUDInfoData.EntryHUDRoot); }
				return _EntryHUDRoot;
			}
		}
		public string TeamHUDRoot
		{
			get
			{
				if (string.IsNullOrEmpty(_TeamHUDRoot)) { _TeamHUDRoot = string.Format("{0}.{1}", GameHUDInfoData.TeamHUDPath, GameHUDInfoData.TeamHUDRoot); }
				return _TeamHUDRoot;
			}
		}


		/// <summary>
		/// 씬에서 사용할 Asset의 Path를 리턴한다.
		/// Key는 프리팹의 이름. Value는 리소스 폴더의 전체 경로.
		/// </summary>
		public Dictionary<string, string> GetSceneAssetList(GAMEHUD_SCENE Scene)
		{
			string sInPath = string.Empty;
			List<ScenePrefabInfo> ScenePrefabList = null;
			// Depends on enum order: every scene declared before MAIN uses the entry HUD data, and
			// MAIN and later scenes use the team HUD data.
			if (Scene < GAMEHUD_SCENE.MAIN)
			{
				sInPath = GameHUDInfoData.EntryHUDPath;
				ScenePrefabList = GameHUDInfoData.EntryHUD;
			}
			else
			{
				sInPath = GameHUDInfoData.TeamHUDPath;
				ScenePrefabList = GameHUDInfoData.TeamHUD;
			}

			// The enum's string value has to match the "Scene" text from the JSON exactly.
			string SceneName = Scene.ToStringValue();
			for (int i = 0, Count = ScenePrefabList.Count; i < Count; ++i)
			{
				ScenePrefabInfo SceneInfo = ScenePrefabList[i];
				// Only the first scene entry with a matching name is used.
				if (SceneInfo.Scene.Equals(SceneName))
				{
					Dictionary<string, string> ReturnData = new Dictionary<string,string>();
					for (int e = 0, Count_e = SceneInfo.Element.Count; e < Count_e; ++e)
					{
						string PrefabName = SceneInfo.Element[e];

						// An element with no entry in PrefabList is skipped without notice. A
						// duplicate element name makes Dictionary.Add throw.
						for (int j = 0, Count_j = GameHUDInfoData.PrefabList.Count; j < Count_j; ++j)
						{
							GameHUDPrefab PrefabInfo = GameHUDInfoData.PrefabList[j];
							if (PrefabInfo.Name.Equals(PrefabName))
							{
								// For example, with sInPath "GameHUD.Entry" the element "Title"
								// maps to "GameHUD.Entry.Title".
								ReturnData.Add(PrefabName, string.Format("{0}.{1}", sInPath, PrefabName));
								break;
							}
						}
					}
					return ReturnData;
				}
			}
			// Returns null when no scene entry matches, and an empty dictionary when a scene
			// matches but none of its elements are known prefabs.
			return null;
		}


		/// <summary>
		/// 프리팹의 Alignment값을 리턴한다.
		/// </summary>
		public ALIGN_TYPE GetAlignType(string PrefabName)
		{
			for (int j = 0, Count_j = GameHUDInfoData.PrefabList.Count; j < Count_j; ++j)
			{
				GameHUDPrefab PrefabInfo = GameHUDInfoData.PrefabList[j];
				if (PrefabInfo.Name.Equals(PrefabName))
				{
					// The stored Align string is converted to the enum.
					return PrefabInfo.Align.ToEnum<ALIGN_TYPE>();
				}
			}

			return ALIGN_TYPE.CENTER;
		}


		protected void LoadGameHudInfo()
		{
			try
			{
				string Path = System.IO.Path.Combine(Singleton<NxEngineConfigure>.instance.ContentPath, "GameHUD/GameHUDInfo.json");
				// The loop that follows blocks the calling thread until this load finishes, so the
				// first property access is synchronous.
				WWW www = new WWW(Path);

				while (!www.isDone) ;

				if (string.IsNullOrEmpty(www.error))
				{
					_GameHUDInfoData = new GameHUDInfo();

					// The file text is decrypted before it is parsed as JSON.
					JSON rootJson = new JSON(CryptorEngine.Decrypt(www.text, true));

					List<object> PrefabList = rootJson["PrefabList"] as List<object>;
					// A missing or non-array key gives a count of zero, so the list stays empty
					// instead of throwing.
					for (int i = 0, count = (PrefabList != null ? PrefabList.Count : 0); i < count; ++i)
					{
						JSON json = PrefabList[i] as JSON;

						GameHUDPrefab tPrefab = new GameHUDPrefab()
						{
							Name = json.ToString("Name"),
							Align = json.ToString("Align"),
						};
						_GameHUDInfoData.PrefabList.Add(tPrefab);
					}

					List<object> EntryHUD = rootJson["EntryHUD"] as List<object>;
					for (int i = 0, count = (EntryHUD != null ? EntryHUD.Count : 0); i < count; ++i)
					{
						JSON json = EntryHUD[i] as JSON;

						ScenePrefabInfo PrefabInfo = new ScenePrefabInfo()
						{
							Scene = json.ToString("Scene"),
						};

						List<object> objElement = json["Element"] as List<object>;
						// Element is always non-null, even when the JSON has no "Element" array.
						PrefabInfo.Element = new List<string>();
						for (int j = 0, count_j = (objElement != null ? objElement.Count : 0); j < count_j; ++j)
						{
							// A non-string element makes this cast throw, and the catch below
							// handles it.
							PrefabInfo.Element.Add((string)objElement[j]);
						}
						_GameHUDInfoData.EntryHUD.Add(PrefabInfo);
					}

					List<object> TeamHUD = rootJson["TeamHUD"] as List<object>;
					for (int i = 0, count = (TeamHUD != null ? TeamHUD.Count : 0); i < count; ++i)
					{
						JSON json = TeamHUD[i] as JSON;

						ScenePrefabInfo PrefabInfo = new ScenePrefabInfo()
						{
							Scene = json.ToString("Scene"),
						};

						List<object> objElement = json["Element"] as List<object>;
						PrefabInfo.Element = new List<string>();
						for (int j = 0, count_j = (objElement != null ? objElement.Count : 0); j < count_j; ++j)
						{
							PrefabInfo.Element.Add((string)objElement[j]);
						}
						_GameHUDInfoData.TeamHUD.Add(PrefabInfo);
					}

					_GameHUDInfoData.EntryHUDPath	= rootJson.ToString("EntryHUDPath");
					_GameHUDInfoData.TeamHUDPath	= rootJson.ToString("TeamHUDPath");
					_GameHUDInfoData.EntryHUDRoot	= rootJson.ToString("EntryHUDRoot");
					_GameHUDInfoData.TeamHUDRoot	= rootJson.ToString("TeamHUDRoot");
				}
				// Reached only when no exception was thrown.
				www.Dispose();
			}
			catch (System.Exception ex)
			{
				// The exception is logged and swallowed, so _GameHUDInfoData may be left partly
				// filled.
				Debug.LogException(ex);
			}
		}

		public class GameHUDPrefab
		{
			public string				Name			{ get; set; }			// 프리팹명
			public string				Align			{ get; set; }			// 해상도에 따른 x 정렬 방식
		}
		public class ScenePrefabInfo
		{
			public string				Scene			{ get; set; }			// 씬 이름
			public List<string>			Element			{ get; set; }			// 씬에 포함되는 프리팹 명
		}
		public class GameHUDInfo
		{
			public List<GameHUDPrefab>	PrefabList		= new List<GameHUDPrefab>();
			public List<ScenePrefabInfo> EntryHUD		= new List<ScenePrefabInfo>();
			public List<ScenePrefabInfo> TeamHUD		= new List<ScenePrefabInfo>();
			public string				EntryHUDPath	{ get; set; }
			public string				TeamHUDPath		{ get; set; }
			public string				EntryHUDRoot	{ get; set; }
			public string				TeamHUDRoot		{ get; set; }
		}
	}
}
