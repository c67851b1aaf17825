using UnityEngine;

namespace Telnolor.HiddenHeart.GameHUD
{
	/// <summary>
	/// The one tooltip of the screens: Show puts a text next to a widget (at the touch
	/// position) and keeps it visible for ShowTime seconds or until the next Show or Hide.
	/// </summary>
	public class HHUITooltip : MonoBehaviour
	{
		public const float ShowTime = 3f;

		static HHUITooltip s_Instance;

		[SerializeField] private UILabel Label;

		float m_TimeLeft;

		/// <summary>Whether a tooltip is on screen.</summary>
		public static bool isVisible
		{
			get { return s_Instance != null && s_Instance.gameObject.activeSelf && s_Instance.m_TimeLeft > 0f; }
		}

		/// <summary>The widget the tooltip was last shown for.</summary>
		public static GameObject target { get; private set; }

		/// <summary>The text on screen (empty when hidden).</summary>
		public static string text
		{
			get { return (isVisible && s_Instance.Label != null) ? s_Instance.Label.text : string.Empty; }
		}

		static HHUITooltip instance
		{
			get
			{
				if (s_Instance == null)
				{
					GameObject go = new GameObject("HHUITooltip");
					s_Instance = go.AddComponent<HHUITooltip>();
					s_Instance.Label = go.AddComponent<UILabel>();
				}
				return s_Instance;
			}
		}

		/// <summary>Shows a text for a widget at a screen position.</summary>
		public static void Show(GameObject targetObject, string tooltipText, Vector2 screenPosition)
		{
			HHUITooltip tooltip = instance;
			target = targetObject;
			if (targetObject != null && tooltip.transform.parent != targetObject.transform.parent)
			{
				tooltip.transform.parent = targetObject.transform.parent;
			}
			tooltip.transform.localPosition = (targetObject != null) ? targetObject.transform.localPosition : (Vector3)screenPosition;
			tooltip.Label.text = tooltipText ?? string.Empty;
			tooltip.m_TimeLeft = ShowTime;
			tooltip.gameObject.SetActive(true);
		}

		/// <summary>Hides the tooltip.</summary>
		public static void Hide()
		{
			if (s_Instance == null)
				return;
			s_Instance.m_TimeLeft = 0f;
			s_Instance.gameObject.SetActive(false);
		}

		void Update()
		{
			if (m_TimeLeft <= 0f)
				return;
			m_TimeLeft -= Time.deltaTime;
			if (m_TimeLeft <= 0f)
				Hide();
		}

		void OnDestroy()
		{
			if (s_Instance == this)
				s_Instance = null;
		}
	}
}
