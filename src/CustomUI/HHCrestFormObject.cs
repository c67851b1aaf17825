using System.Collections.Generic;

using UnityEngine;

using Telnolor.HiddenHeart.Archetype;

namespace Telnolor.HiddenHeart.CustomUI
{
	/// <summary>
	/// A crest shown in a crest frame: its shape (three cells of the frame's grid, from the cell
	/// it is anchored at), its main stat and grade (the sprite of its cells) and the crest item it
	/// stands for. Selecting it shows its "Select" child (or tints its cells).
	/// </summary>
	public class HHCrestFormObject : MonoBehaviour
	{
		/// <summary>The cells of each shape: (column, row) offsets from the anchor, rows going down.</summary>
		static readonly Dictionary<CrestFormType, Vector2[]> s_Cells = new Dictionary<CrestFormType, Vector2[]>
		{
			{ CrestFormType.Horizontal, new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(2, 0) } },
			{ CrestFormType.Vertical, new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(0, 2) } },
			{ CrestFormType.CornerTopLeft, new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1) } },
			{ CrestFormType.CornerTopRight, new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1) } },
			{ CrestFormType.CornerBottomLeft, new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1) } },
			{ CrestFormType.CornerBottomRight, new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(-1, 1) } },
		};

		static readonly Color SelectedColor = new Color(1f, 1f, 0.5f, 1f);

		[SerializeField] private CrestFormType _FormType = CrestFormType.Horizontal;
		[SerializeField] private float CellSize = HHCrestFrameObject.DefaultSlotSize;

		public CrestFormType FormType { get { return _FormType; } }
		public int StatType { get; private set; }
		public int ItemGrade { get; private set; }
		public HHCrestItemInfo CrestItemInfo { get; private set; }
		public bool bSelected { get; private set; }

		/// <summary>The (column, row) offsets of the shape's cells from its anchor.</summary>
		public Vector2[] Cells
		{
			get
			{
				Vector2[] cells;
				return s_Cells.TryGetValue(_FormType, out cells) ? cells : new Vector2[0];
			}
		}

		/// <summary>The offsets of a shape's cells (none for an unknown shape).</summary>
		public static Vector2[] GetCells(CrestFormType formType)
		{
			Vector2[] cells;
			return s_Cells.TryGetValue(formType, out cells) ? cells : new Vector2[0];
		}

		/// <summary>Takes a shape (the CrestFormType column of a crest) and lays its cell sprites out.</summary>
		public void SetFormData(int crestFormType)
		{
			_FormType = (CrestFormType)crestFormType;
			RefreshSprite();
		}

		/// <summary>Becomes the form of a crest: its main stat, shape, grade and item.</summary>
		public void Init(int statType, int crestFormType, int itemGrade, HHCrestItemInfo crestItemInfo)
		{
			StatType = statType;
			ItemGrade = itemGrade;
			CrestItemInfo = crestItemInfo;
			SetFormData(crestFormType);
		}

		/// <summary>Shows or hides the selection of the form.</summary>
		public void OnSelect(bool bSelect = true)
		{
			bSelected = bSelect;
			Transform select = transform.Find("Select");
			if (select != null)
			{
				select.gameObject.SetActive(bSelect);
				return;
			}

			UISprite[] sprites = GetComponentsInChildren<UISprite>(true);
			for (int i = 0; i < sprites.Length; ++i)
			{
				sprites[i].color = bSelect ? SelectedColor : Color.white;
			}
		}

		/// <summary>
		/// The cell sprites: one child "Cell{n}" per cell of the shape, placed on its cell and
		/// named after the main stat and grade ("CrestForm{stat}_{grade:00}"); cells the shape
		/// lacks are hidden.
		/// </summary>
		public void RefreshSprite()
		{
			Vector2[] cells = Cells;
			for (int i = 0; i < Mathf.Max(cells.Length, 3); ++i)
			{
				string cellName = "Cell" + i;
				Transform cell = transform.Find(cellName);
				if (cell == null)
				{
					if (i >= cells.Length)
						continue;
					GameObject go = new GameObject(cellName);
					go.transform.parent = transform;
					go.transform.localScale = Vector3.one;
					go.AddComponent<UISprite>();
					cell = go.transform;
				}

				bool shown = i < cells.Length;
				cell.gameObject.SetActive(shown);
				if (!shown)
					continue;

				cell.localPosition = new Vector3(cells[i].x * CellSize, -cells[i].y * CellSize, 0f);
				UISprite sprite = cell.GetComponent<UISprite>();
				if (sprite != null)
				{
					sprite.spriteName = string.Format("CrestForm{0}_{1:00}", StatType, ItemGrade);
				}
			}
		}
	}
}
