using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

namespace Telnolor.HiddenHeart.CustomUI
{
	/// <summary>
	/// A character's crest frame: a grid of slots (children named by their index, 0 at the top
	/// left, row by row, each clickable through its UIEventTrigger) into which crest forms are
	/// placed. A form covers three slots from the slot it is anchored at; no two forms share a
	/// slot and no form leaves the grid. FrameData knows which form covers which slot.
	/// </summary>
	public class HHCrestFrameObject : MonoBehaviour
	{
		public const float DefaultSlotSize = 60f;

		/// <summary>Which form covers each slot of a frame.</summary>
		public class CrestFrameData
		{
			readonly HHCrestFormObject[] m_Slots;

			public CrestFrameData(int slotCount)
			{
				m_Slots = new HHCrestFormObject[Mathf.Max(0, slotCount)];
			}

			public int SlotCount { get { return m_Slots.Length; } }

			/// <summary>The form covering a slot; null for an empty slot or an index off the grid.</summary>
			public HHCrestFormObject GetSlotFormObject(int slotIdx)
			{
				return (slotIdx >= 0 && slotIdx < m_Slots.Length) ? m_Slots[slotIdx] : null;
			}

			public void SetSlot(int slotIdx, HHCrestFormObject form)
			{
				if (slotIdx >= 0 && slotIdx < m_Slots.Length)
					m_Slots[slotIdx] = form;
			}

			/// <summary>Empties every slot the form covers.</summary>
			public void Clear(HHCrestFormObject form)
			{
				for (int i = 0; i < m_Slots.Length; ++i)
				{
					if (m_Slots[i] == form)
						m_Slots[i] = null;
				}
			}

			/// <summary>Every form in the frame, once each.</summary>
			public List<HHCrestFormObject> GetForms()
			{
				List<HHCrestFormObject> forms = new List<HHCrestFormObject>();
				for (int i = 0; i < m_Slots.Length; ++i)
				{
					if (m_Slots[i] != null && !forms.Contains(m_Slots[i]))
						forms.Add(m_Slots[i]);
				}
				return forms;
			}
		}

		[SerializeField] private CrestFrameType _FrameType = CrestFrameType.Frame01;
		[SerializeField] private int Columns;
		[SerializeField] private int Rows;
		[SerializeField] private float SlotSize = DefaultSlotSize;
		[SerializeField] private string EmptySlotSprite = "CrestSlot_Empty";
		[SerializeField] private string FilledSlotSprite = "CrestSlot_Filled";

		CrestFrameData m_FrameData;

		public CrestFrameType FrameType { get { return _FrameType; } }

		public CrestFrameData FrameData
		{
			get
			{
				if (m_FrameData == null)
					Build(_FrameType);
				return m_FrameData;
			}
		}

		/// <summary>The columns and rows of each frame type: 3x3, 4x3, 4x4, 5x4, 5x5.</summary>
		public static void GetFrameSize(CrestFrameType frameType, out int columns, out int rows)
		{
			switch (frameType)
			{
				case CrestFrameType.Frame02: columns = 4; rows = 3; break;
				case CrestFrameType.Frame03: columns = 4; rows = 4; break;
				case CrestFrameType.Frame04: columns = 5; rows = 4; break;
				case CrestFrameType.Frame05: columns = 5; rows = 5; break;
				default: columns = 3; rows = 3; break;
			}
		}

		void Awake()
		{
			if (m_FrameData == null)
				Build(_FrameType);
		}

		/// <summary>
		/// Becomes a frame of that type: its grid size, an empty FrameData, and a slot child per
		/// cell (named by its index, with a sprite and a click trigger), made where the prefab has
		/// none and laid on the grid.
		/// </summary>
		public void Build(CrestFrameType frameType)
		{
			_FrameType = frameType;
			GetFrameSize(frameType, out Columns, out Rows);
			m_FrameData = new CrestFrameData(Columns * Rows);

			for (int i = 0; i < Columns * Rows; ++i)
			{
				string slotName = i.ToString(CultureInfo.InvariantCulture);
				Transform slot = transform.Find(slotName);
				if (slot == null)
				{
					GameObject go = new GameObject(slotName);
					go.transform.parent = transform;
					go.transform.localScale = Vector3.one;
					go.transform.localPosition = ComputeSlotLocation(i);
					go.AddComponent<UISprite>().spriteName = EmptySlotSprite;
					go.AddComponent<UIEventTrigger>();
				}
			}
		}

		Vector3 ComputeSlotLocation(int slotIdx)
		{
			int column = slotIdx % Mathf.Max(1, Columns);
			int row = slotIdx / Mathf.Max(1, Columns);
			// The grid is centred on the frame.
			float x = (column - (Columns - 1) * 0.5f) * SlotSize;
			float y = ((Rows - 1) * 0.5f - row) * SlotSize;
			return new Vector3(x, y, 0f);
		}

		/// <summary>Where a slot is, in the frame's parent space (the frame sits at its parent's origin).</summary>
		public Vector3 GetSlotLocation(int slotIdx)
		{
			Transform slot = transform.Find(slotIdx.ToString(CultureInfo.InvariantCulture));
			Vector3 local = (slot != null) ? slot.localPosition : ComputeSlotLocation(slotIdx);
			return transform.localPosition + local;
		}

		/// <summary>
		/// The slots a form covers when anchored at a slot, in the order of its cells; false (and
		/// null) when a cell falls off the grid.
		/// </summary>
		public bool GetFormSlotIndexs(HHCrestFormObject form, int anchorIdx, out List<int> slotIdxs)
		{
			slotIdxs = null;
			if (form == null || anchorIdx < 0 || anchorIdx >= Columns * Rows)
				return false;

			int column = anchorIdx % Columns;
			int row = anchorIdx / Columns;
			Vector2[] cells = form.Cells;
			if (cells.Length == 0)
				return false;

			List<int> result = new List<int>(cells.Length);
			for (int i = 0; i < cells.Length; ++i)
			{
				int c = column + (int)cells[i].x;
				int r = row + (int)cells[i].y;
				if (c < 0 || c >= Columns || r < 0 || r >= Rows)
					return false;
				result.Add(r * Columns + c);
			}
			slotIdxs = result;
			return true;
		}

		bool CanPlace(HHCrestFormObject form, int anchorIdx)
		{
			List<int> slots;
			if (!GetFormSlotIndexs(form, anchorIdx, out slots))
				return false;
			for (int i = 0; i < slots.Count; ++i)
			{
				HHCrestFormObject occupant = FrameData.GetSlotFormObject(slots[i]);
				if (occupant != null && occupant != form)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Where the form can be anchored: the slot asked for when the form fits there, -1 when it
		/// does not; with no slot asked for (-1), the first slot where it fits, or -1 when the frame
		/// has no room for it.
		/// </summary>
		public int EquipCheck(HHCrestFormObject form, int slotIdx = -1)
		{
			if (form == null)
				return -1;
			if (slotIdx >= 0)
				return CanPlace(form, slotIdx) ? slotIdx : -1;

			for (int i = 0; i < Columns * Rows; ++i)
			{
				if (CanPlace(form, i))
					return i;
			}
			return -1;
		}

		/// <summary>Puts the form into the frame at that slot when it fits there; false otherwise.</summary>
		public bool EquipCrest(HHCrestFormObject form, int slotIdx)
		{
			if (EquipCheck(form, slotIdx) == -1)
				return false;
			FixedEquipCrest(form, slotIdx);
			return true;
		}

		/// <summary>
		/// Puts a form the server says is worn at that slot into the frame without asking whether
		/// it fits (the cells off the grid are left out).
		/// </summary>
		public void FixedEquipCrest(HHCrestFormObject form, int slotIdx)
		{
			if (form == null)
				return;

			FrameData.Clear(form);
			int column = slotIdx % Mathf.Max(1, Columns);
			int row = slotIdx / Mathf.Max(1, Columns);
			Vector2[] cells = form.Cells;
			for (int i = 0; i < cells.Length; ++i)
			{
				int c = column + (int)cells[i].x;
				int r = row + (int)cells[i].y;
				if (c >= 0 && c < Columns && r >= 0 && r < Rows)
					FrameData.SetSlot(r * Columns + c, form);
			}

			form.transform.parent = transform;
			form.transform.localScale = Vector3.one;
			Transform anchor = transform.Find(slotIdx.ToString(CultureInfo.InvariantCulture));
			form.transform.localPosition = (anchor != null) ? anchor.localPosition : ComputeSlotLocation(slotIdx);
			RefreshFormSprite();
		}

		/// <summary>Takes the form out of the frame (its slots become empty).</summary>
		public void RemoveCrest(HHCrestFormObject form)
		{
			if (form == null)
				return;
			FrameData.Clear(form);
			RefreshFormSprite();
		}

		/// <summary>
		/// Shows each slot as empty or covered, and redraws the forms in the frame; forms that
		/// were destroyed are taken out.
		/// </summary>
		public void RefreshFormSprite()
		{
			for (int i = 0; i < FrameData.SlotCount; ++i)
			{
				HHCrestFormObject form = FrameData.GetSlotFormObject(i);
				if (form == null && !ReferenceEquals(form, null))
				{
					FrameData.SetSlot(i, null);
				}

				Transform slot = transform.Find(i.ToString(CultureInfo.InvariantCulture));
				UISprite sprite = (slot != null) ? slot.GetComponent<UISprite>() : null;
				if (sprite != null)
					sprite.spriteName = (FrameData.GetSlotFormObject(i) != null) ? FilledSlotSprite : EmptySlotSprite;
			}

			List<HHCrestFormObject> forms = FrameData.GetForms();
			for (int i = 0; i < forms.Count; ++i)
			{
				forms[i].RefreshSprite();
			}
		}
	}
}
