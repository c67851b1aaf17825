using System;
using System.Collections.Generic;
using UnityEngine;
using Telnolor.Core;
using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// Answer of a message box that a coroutine waits for; EMB_MAX means "not answered yet".
	/// </summary>
	public enum EMBResult
	{
		EMB_OK = 0,
		EMB_CANCEL,
		EMB_YES,
		EMB_NO,
		EMB_MAX,
	}

	/// <summary>
	/// How a message box built from a localized text is shown: NORMAL, or EFFECT for a reward
	/// notice.
	/// </summary>
	public enum PopupType
	{
		NORMAL = 0,
		EFFECT,
	}

	/// <summary>
	/// The HUD's one message box (HHGameHUDControllerBase.NewMessageBox makes it from the
	/// controller's prefab under the popup root). Init shows a text and the buttons of a mask of
	/// eButtonType; AddDelegate hangs calls on a button. A button with delegates only runs them
	/// (the callers close the box themselves with onClickedPopupClose); a button with none, and
	/// the PopupClose button always, closes the box.
	/// </summary>
	public class HHPopupMessage : MonoBehaviour
	{
		#region Types
		/// <summary>The buttons of the box, as bits: Init takes a mask of them.</summary>
		[Flags]
		public enum eButtonType
		{
			None = 0,
			OK = 1,
			Cancel = 2,
			RuleLink = 4,
			PopupClose = 8,
			Shop = 16,
		}

		// The other names the screens use for the same button masks.
		public enum eType { ONLYMESSAGE = 0, ONEBUTTON = 1, Ok = 1, YesNo = 3 }
		public enum TYPE { BUTTON_NONE = 0, BUTTON_OK = 1, BUTTON_OKCANCEL = 3 }
		public enum MessageBoxType { Message = 0, OK = 1, OKCancel = 3 }
		public enum eButtonSet { None = 0, OK = 1, OKCancel = 3 }
		public enum eMessageBoxType { Message = 0, OK = 1, OKCancel = 3 }
		public enum eMessageButton { NONE = 0, OK = 1, OK_CANCEL = 3 }
		public enum eMessageType { Message = 0, Ok = 1, YesOrNo = 3 }
		/// <summary>A notice that only needs closing: its value is the PopupClose button.</summary>
		public enum ePopupMessageType : byte { LackOfGameDataAsset = (byte)eButtonType.PopupClose }

		/// <summary>Kinds of localized message; a message of any kind is shown with the OK button.</summary>
		public static class LocalizedCategory
		{
			public enum Message { Common = 0, Popup, Error }
		}

		/// <summary>One button of the box: its type, its widget and the delegates its click runs.</summary>
		[Serializable]
		public class ButtonObject
		{
			public eButtonType Type;
			public UIButton Button;
			public List<EventDelegate> Delegates = new List<EventDelegate>();
		}
		#endregion

		#region Fields
		static HHPopupMessage _instance;
		/// <summary>The open message box, or null. Cleared as soon as the box is closed.</summary>
		public static HHPopupMessage instance
		{
			get { return _instance; }
		}

		/// <summary>The label of the message (the first label outside the buttons when not set).</summary>
		public UILabel MessageLabel;
		/// <summary>The buttons, found among the children by their type's name (made when missing).</summary>
		public List<ButtonObject> Buttons
		{
			get { return _Buttons; }
		}
		// Built by each box for its own children, so a copy never shares them.
		[NonSerialized]
		List<ButtonObject> _Buttons = new List<ButtonObject>();

		int _ButtonMask = (int)eButtonType.OK;
		PopupType _PopupType = PopupType.NORMAL;
		bool _Closed;
		#endregion

		#region Properties
		public string Text
		{
			get { return MessageLabel != null ? MessageLabel.text : string.Empty; }
		}

		/// <summary>The mask of the buttons shown.</summary>
		public int ButtonMask
		{
			get { return _ButtonMask; }
		}

		public PopupType CurrentPopupType
		{
			get { return _PopupType; }
		}
		#endregion

		#region Unity
		void Awake()
		{
			// The first box registers; NewMessageBox destroys a second one that finds a box open.
			if (_instance != null && _instance != this)
			{
				return;
			}
			_instance = this;
			BuildButtons();
		}

		void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}
		#endregion

		#region Init
		public void Init(string text)
		{
			Init(text, (int)eButtonType.OK);
		}

		public void Init(string text, int buttonMask)
		{
			BuildButtons();
			_Closed = false;
			_PopupType = PopupType.NORMAL;
			if (MessageLabel != null)
			{
				MessageLabel.text = text ?? string.Empty;
			}

			_ButtonMask = buttonMask;
			for (int i = 0; i < Buttons.Count; ++i)
			{
				ButtonObject button = Buttons[i];
				// Clear, not replace: a delegate running on this list that re-inits the box stops
				// the rest of the old list.
				button.Delegates.Clear();
				if (button.Button != null)
				{
					button.Button.gameObject.SetActive(((int)button.Type & buttonMask) != 0);
				}
			}
			gameObject.SetActive(true);
		}

		public void Init(string text, uint buttonMask) { Init(text, (int)buttonMask); }
		public void Init(string text, eButtonType buttons) { Init(text, (int)buttons); }
		public void Init(string text, eType type) { Init(text, (int)type); }
		public void Init(string text, MessageBoxType type) { Init(text, (int)type); }
		public void Init(string text, eMessageType type) { Init(text, (int)type); }
		public void Init(string text, eMessageButton type) { Init(text, (int)type); }

		/// <summary>A message of a localized category: the text is a key when one of that name exists.</summary>
		public void Init(string textOrKey, LocalizedCategory.Message category)
		{
			string localized = LocalizedValue(textOrKey);
			Init(string.IsNullOrEmpty(localized) ? textOrKey : localized, (int)eButtonType.OK);
		}

		/// <summary>A message of a popup message type (its buttons): the text is a key when one of that name exists.</summary>
		public void Init(string textOrKey, byte messageType)
		{
			string localized = LocalizedValue(textOrKey);
			Init(string.IsNullOrEmpty(localized) ? textOrKey : localized, (int)messageType);
		}

		public void Init(HHLocalizedTextArchetype localizedText, int buttonMask)
		{
			Init(localizedText != null ? localizedText.TextValue : string.Empty, buttonMask);
		}

		public void Init(HHLocalizedTextArchetype localizedText, eType type) { Init(localizedText, (int)type); }
		public void Init(HHLocalizedTextArchetype localizedText, MessageBoxType type) { Init(localizedText, (int)type); }

		public void Init(HHLocalizedTextArchetype localizedText, PopupType popupType)
		{
			Init(localizedText, (int)eButtonType.OK);
			_PopupType = popupType;
		}

		/// <summary>The localized text of the key (the key itself when it has none).</summary>
		public void InitLocalizedText(string key)
		{
			InitLocalizedText(key, (int)eButtonType.OK);
		}

		public void InitLocalizedText(string key, int buttonMask)
		{
			string localized = LocalizedValue(key);
			Init(string.IsNullOrEmpty(localized) ? key : localized, buttonMask);
		}

		public void InitLocalizedText(string key, eButtonType buttons) { InitLocalizedText(key, (int)buttons); }
		public void InitLocalizedText(string key, MessageBoxType type) { InitLocalizedText(key, (int)type); }
		public void InitLocalizedText(string key, eMessageType type) { InitLocalizedText(key, (int)type); }
		public void InitLocalizedText(string key, eMessageButton type) { InitLocalizedText(key, (int)type); }
		public void InitLocalizedText(string key, LocalizedCategory.Message category) { InitLocalizedText(key, (int)eButtonType.OK); }

		static string LocalizedValue(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}
			return NxSingleton<HHLocalizedTextDataManager>.instance.GetLocalizedTextValue(key);
		}
		#endregion

		#region Delegates
		/// <summary>Hangs the call on each button of the mask, after the ones added before.</summary>
		public void AddDelegate(eButtonType type, EventDelegate.Callback callback)
		{
			if (callback == null)
			{
				return;
			}
			AddDelegate(type, new EventDelegate(callback));
		}

		/// <summary>A call of the named method of target with these arguments.</summary>
		public void AddDelegate(eButtonType type, MonoBehaviour target, string methodName, params object[] args)
		{
			EventDelegate del = new EventDelegate(target, methodName);
			if (args != null)
			{
				EventDelegate.Parameter[] parameters = del.parameters;
				for (int i = 0; i < args.Length && i < parameters.Length; ++i)
				{
					parameters[i].value = args[i];
				}
			}
			AddDelegate(type, del);
		}

		/// <summary>A call that gets arg.</summary>
		public void AddDelegate(eButtonType type, Action<object> callback, object arg)
		{
			if (callback == null)
			{
				return;
			}
			AddDelegate(type, new EventDelegate(callback, arg));
		}

		public void AddDelegate(eButtonType type, EventDelegate del)
		{
			BuildButtons();
			for (int i = 0; i < Buttons.Count; ++i)
			{
				if (((int)Buttons[i].Type & (int)type) != 0)
				{
					Buttons[i].Delegates.Add(del);
				}
			}
		}

		/// <summary>Closes the box (it can be hung on a button as a delegate).</summary>
		public void onClickedPopupClose()
		{
			if (_Closed)
			{
				return;
			}
			_Closed = true;
			if (_instance == this)
			{
				_instance = null;
			}
			Destroy(gameObject);
		}

		/// <summary>A click on the button of that type, as its UIButton gives it.</summary>
		public void OnClickedButton(eButtonType type)
		{
			ButtonObject button = Buttons.Find(type);
			if (button == null || _Closed)
			{
				return;
			}

			if (button.Delegates.Count == 0)
			{
				onClickedPopupClose();
				return;
			}

			EventDelegate.Execute(button.Delegates);
			if (type == eButtonType.PopupClose)
			{
				onClickedPopupClose();
			}
		}
		#endregion

		#region Buttons
		static readonly eButtonType[] ButtonTypes = { eButtonType.OK, eButtonType.Cancel, eButtonType.RuleLink, eButtonType.PopupClose, eButtonType.Shop };

		/// <summary>
		/// Finds the message label and one UIButton a type among the children (the button whose
		/// name holds the type's name, "btnOK", "Cancel" ...), and makes a button with a label of
		/// its name for a type that has none.
		/// </summary>
		void BuildButtons()
		{
			if (_Buttons == null)
			{
				_Buttons = new List<ButtonObject>();
			}
			if (_Buttons.Count == ButtonTypes.Length)
			{
				return;
			}

			UIButton[] children = GetComponentsInChildren<UIButton>(true);
			for (int t = 0; t < ButtonTypes.Length; ++t)
			{
				eButtonType type = ButtonTypes[t];
				if (Buttons.Find(type) != null)
				{
					continue;
				}

				UIButton found = null;
				string typeName = type.ToString();
				for (int i = 0; i < children.Length && found == null; ++i)
				{
					string childName = children[i].name;
					// "Close" alone also names the PopupClose button.
					if (childName.IndexOf(typeName, StringComparison.OrdinalIgnoreCase) >= 0
						|| (type == eButtonType.PopupClose && childName.IndexOf("Close", StringComparison.OrdinalIgnoreCase) >= 0))
					{
						found = children[i];
					}
				}

				if (found == null)
				{
					GameObject go = NGUITools.AddChild(gameObject);
					go.name = "btn" + typeName;
					found = go.AddComponent<UIButton>();
					GameObject labelObject = NGUITools.AddChild(go);
					labelObject.name = "Label";
					labelObject.AddComponent<UILabel>().text = typeName;
				}

				eButtonType clicked = type;
				found.onClick.Add(new EventDelegate(() => OnClickedButton(clicked)));
				Buttons.Add(new ButtonObject() { Type = type, Button = found });
			}

			if (MessageLabel == null)
			{
				UILabel[] labels = GetComponentsInChildren<UILabel>(true);
				for (int i = 0; i < labels.Length && MessageLabel == null; ++i)
				{
					if (labels[i].GetComponentInParent<UIButton>() == null)
					{
						MessageLabel = labels[i];
					}
				}
				if (MessageLabel == null)
				{
					GameObject go = NGUITools.AddChild(gameObject);
					go.name = "lblMessage";
					MessageLabel = go.AddComponent<UILabel>();
				}
			}
		}
		#endregion
	}
}
