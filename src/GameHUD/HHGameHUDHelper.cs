using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Telnolor.Core;
using Telnolor.AssetBundleHelper;
using Telnolor.HiddenHeart.GameHUD.Backend;

namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// What the HUD's screens share: icons, portraits and pictures loaded by asset name and put on
	/// UITextures, grade stars, laying a row of widgets out, colours written as text, and the
	/// widgets of a character slot.
	/// </summary>
	public partial class HHGameHUDHelper : NxSingleton<HHGameHUDHelper>
	{
		#region Asset names
		/// <summary>The prefab of a crest form (the equip and refinery screens load it).</summary>
		public const string CrestFormFilePath = "GameHUD.Frontend.CrestForm";

		const string PortraitPath = "Textures.Portrait.";
		const string PicturePath = "Textures.FullShot.";
		const string ItemIconPath = "Textures.ItemIcon.";
		const string SkillIconPath = "Textures.SkillIcon.";
		const string UserPortraitPath = "Textures.UserPortrait.";

		/// <summary>The asset name of a character's portrait.</summary>
		public static string GetPortraitPath(int CID)
		{
			return PortraitPath + CID.ToString(CultureInfo.InvariantCulture);
		}
		#endregion

		#region Character slot
		/// <summary>The widgets of a character slot, found by name under its root (a screen may hold its slots as a field).</summary>
		[System.Serializable]
		public class CharacterObject
		{
			public GameObject root;
			public UITexture Portrait;
			public UISprite Attribute;
			public UILabel Name;
			public UILabel Level;
			public Transform RankRoot;
			public UISprite Class;
		}

		/// <summary>
		/// The slot's widgets under root: "Portrait", "Attribute", "Name", "Level", "RankRoot" and
		/// "Class" (the first object of each name, breadth first); a missing one stays null.
		/// </summary>
		public static CharacterObject GetCharacterObject(GameObject root)
		{
			CharacterObject obj = new CharacterObject();
			obj.root = root;
			if (root == null)
			{
				return obj;
			}

			Transform tr = root.transform;
			obj.Portrait = FindWidget<UITexture>(tr, "Portrait");
			obj.Attribute = FindWidget<UISprite>(tr, "Attribute");
			obj.Name = FindWidget<UILabel>(tr, "Name");
			obj.Level = FindWidget<UILabel>(tr, "Level");
			obj.RankRoot = tr.FindObjectByNameBFS("RankRoot");
			obj.Class = FindWidget<UISprite>(tr, "Class");
			return obj;
		}

		static T FindWidget<T>(Transform root, string name) where T : Component
		{
			Transform found = root.FindObjectByNameBFS(name);
			return found != null ? found.GetComponent<T>() : null;
		}
		#endregion

		#region Textures
		// Textures looked up once by name; a missing one is looked up again next time.
		readonly Dictionary<string, Texture2D> _Textures = new Dictionary<string, Texture2D>();

		/// <summary>The texture of that asset name (loaded on first use), or null when there is none.</summary>
		public Texture2D GetTexture(string assetName)
		{
			if (string.IsNullOrEmpty(assetName))
			{
				return null;
			}

			Texture2D texture;
			if (_Textures.TryGetValue(assetName, out texture) && texture != null)
			{
				return texture;
			}

			NxAssetLoader loader = NxSingleton<NxAssetLoader>.instance;
			texture = loader.asset<Texture2D>(assetName);
			if (texture == null)
			{
				loader.LoadAsset(assetName);
				texture = loader.asset<Texture2D>(assetName);
			}
			if (texture != null)
			{
				_Textures[assetName] = texture;
			}
			return texture;
		}

		/// <summary>Puts the texture of that asset name on the widget; a missing texture hides it.</summary>
		void SetTexture(string assetName, UITexture widget)
		{
			if (widget == null)
			{
				return;
			}
			Texture texture = GetTexture(assetName);
			widget.mainTexture = texture;
			widget.enabled = texture != null;
		}

		/// <summary>An item's icon (its thumbnail name or item code).</summary>
		public void SetItemIcon(string itemCodeOrThumb, ref UITexture widget)
		{
			SetTexture(string.IsNullOrEmpty(itemCodeOrThumb) ? null : ItemIconPath + itemCodeOrThumb, widget);
		}

		/// <summary>A character's portrait; CID 0 is an empty slot and hides it.</summary>
		public void SetPortrait(int CID, ref UITexture widget)
		{
			SetTexture(CID != 0 ? GetPortraitPath(CID) : null, widget);
		}

		/// <summary>A character's full picture.</summary>
		public void SetPicture(int CID, ref UITexture widget)
		{
			SetTexture(CID != 0 ? PicturePath + CID.ToString(CultureInfo.InvariantCulture) : null, widget);
		}

		/// <summary>A skill's icon.</summary>
		public void SetSkill(int SID, ref UITexture widget)
		{
			SetTexture(SID != 0 ? SkillIconPath + SID.ToString(CultureInfo.InvariantCulture) : null, widget);
		}

		/// <summary>A skill's icon by its icon name.</summary>
		public void SetSkill(string skillIcon, ref UITexture widget)
		{
			SetTexture(string.IsNullOrEmpty(skillIcon) ? null : SkillIconPath + skillIcon, widget);
		}

		/// <summary>A player's portrait or its border (their thumbnail name or id).</summary>
		public void SetUserPortrait(string thumbOrUID, ref UITexture widget)
		{
			SetTexture(string.IsNullOrEmpty(thumbOrUID) ? null : UserPortraitPath + thumbOrUID, widget);
		}

		/// <summary>Forgets the textures looked up and the parts that the game hid.</summary>
		public override void Reset()
		{
			_Textures.Clear();
			s_HiddenParts.Clear();
		}
		#endregion

		#region In-game HUD
		/// <summary>The local player's team HUD, which slides its parts and hands on to the backend HUD; null when none.</summary>
		static HHTeamHUD TeamHUD
		{
			get { return Networks.HHNetworkPlayer.LocalPC != null ? Networks.HHNetworkPlayer.LocalPC.MyHUD as HHTeamHUD : null; }
		}

		/// <summary>Shows or hides the in-game HUD on screen: the team HUD's parts (portraits, buttons, minimap, game time) and the backend HUD.</summary>
		public static void HUDEnabled(bool isEnabled)
		{
			HHTeamHUD teamHUD = TeamHUD;
			if (teamHUD == null)
			{
				if (HHBackendHudBase.instance != null)
				{
					HHBackendHudBase.instance.HUDEnabled(isEnabled);
				}
				return;
			}
			teamHUD.HUDEnabled(isEnabled);
			teamHUD.HUDEnabled_MyPawn(isEnabled);
			teamHUD.HUDEnabled_AliancePawn(isEnabled);
			teamHUD.HUDEnabled_AutoButton(isEnabled);
			teamHUD.HUDEnabled_PauseButton(isEnabled);
			SlideMinimap(teamHUD, isEnabled);
		}

		// How many times each part is hidden: the game's states hide a part as they are entered and show it
		// as they are left, and they nest (the boss's scene over the walk to its zone), so a part shows
		// again when every state that hid it has been left.
		static readonly Dictionary<string, int> s_HiddenParts = new Dictionary<string, int>();

		/// <summary>
		/// Counts a hide or a show of the part; on its first hide or its last show the team HUD slides it
		/// (teamPart) and the backend HUD's part of that name follows.
		/// </summary>
		static void HUDEnabled_Part(string partName, bool isEnabled, System.Action<HHTeamHUD, bool> teamPart)
		{
			int hidden;
			s_HiddenParts.TryGetValue(partName, out hidden);
			s_HiddenParts[partName] = Mathf.Max(0, hidden + (isEnabled ? -1 : 1));
			if (isEnabled ? hidden > 1 : hidden > 0)
			{
				return;
			}
			HHTeamHUD teamHUD = TeamHUD;
			if (teamHUD != null)
			{
				teamPart(teamHUD, isEnabled);
			}
			if (HHBackendHudBase.instance != null)
			{
				HHBackendHudBase.instance.HUDEnabled_Part(partName, isEnabled);
			}
		}

		static void SlideMinimap(HHTeamHUD teamHUD, bool isEnabled)
		{
			if (isEnabled) teamHUD.ShowMinimap();
			else teamHUD.HideMinimap();
		}

		public static void HUDEnabled_MyPawn(bool isEnabled) { HUDEnabled_Part("MyPawn", isEnabled, (hud, on) => hud.HUDEnabled_MyPawn(on)); }
		public static void HUDEnabled_AliancePawn(bool isEnabled) { HUDEnabled_Part("AliancePawn", isEnabled, (hud, on) => hud.HUDEnabled_AliancePawn(on)); }
		public static void HUDEnabled_Minimap(bool isEnabled) { HUDEnabled_Part("Minimap", isEnabled, SlideMinimap); }
		public static void HUDEnabled_PauseButton(bool isEnabled) { HUDEnabled_Part("PauseButton", isEnabled, (hud, on) => hud.HUDEnabled_PauseButton(on)); }

		/// <summary>The boss is dead: its name and gauge leave the HUD.</summary>
		public static void HideHUDBossDead()
		{
			if (HHBackendHudBase.instance != null)
			{
				HHBackendHudBase.instance.DisplayBossName(0, false);
			}
		}
		#endregion

		#region Widgets
		/// <summary>
		/// Shows the first grade stars under root (its children in order) and hides the others;
		/// the shown stars are drawn at depth when it is above zero.
		/// </summary>
		public static void SetGradeIcon(Transform root, int grade, int depth = 0)
		{
			if (root == null)
			{
				return;
			}
			for (int i = 0; i < root.childCount; ++i)
			{
				Transform star = root.GetChild(i);
				bool shown = i < grade;
				star.gameObject.SetActive(shown);
				if (shown && depth > 0)
				{
					UIWidget widget = star.GetComponent<UIWidget>();
					if (widget != null)
					{
						widget.depth = depth;
					}
				}
			}
		}

		/// <summary>
		/// Lays the active widgets out left to right, edge to edge, as one row centred where the
		/// row was (the middle of the first and last widget); null or hidden widgets take no room.
		/// </summary>
		public static void SortingWidgetsLocation(params UIWidget[] widgets)
		{
			if (widgets == null)
			{
				return;
			}

			List<UIWidget> row = new List<UIWidget>();
			for (int i = 0; i < widgets.Length; ++i)
			{
				if (widgets[i] != null && widgets[i].gameObject.activeSelf)
				{
					row.Add(widgets[i]);
				}
			}
			if (row.Count == 0)
			{
				return;
			}

			float total = 0f;
			for (int i = 0; i < row.Count; ++i)
			{
				total += row[i].width * row[i].transform.localScale.x;
			}

			float centre = (row[0].transform.localPosition.x + row[row.Count - 1].transform.localPosition.x) * 0.5f;
			float x = centre - total * 0.5f;
			for (int i = 0; i < row.Count; ++i)
			{
				float width = row[i].width * row[i].transform.localScale.x;
				Vector3 position = row[i].transform.localPosition;
				position.x = x + width * 0.5f;
				row[i].transform.localPosition = position;
				x += width;
			}
		}

		/// <summary>A colour written "RRGGBB" or "RRGGBBAA" (with or without '#'); white when it cannot be read.</summary>
		public static Color StringToColor(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return Color.white;
			}
			string hex = value.Trim().TrimStart('#');
			uint rgba;
			if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba))
			{
				return Color.white;
			}
			if (hex.Length == 6)
			{
				rgba = (rgba << 8) | 0xFF;
			}
			return new Color(((rgba >> 24) & 0xFF) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
		}
		#endregion
	}
}
