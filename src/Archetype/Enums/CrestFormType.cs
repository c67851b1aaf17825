namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The shape of a crest: three cells of the crest frame's grid, from the slot the crest is
	/// anchored at (its top-left cell). The CrestFormType column of the crest table.
	/// </summary>
	public enum CrestFormType
	{
		None = 0,
		/// <summary>Three cells in a row: anchor, right, right.</summary>
		Horizontal = 1,
		/// <summary>Three cells in a column: anchor, below, below.</summary>
		Vertical = 2,
		/// <summary>Anchor, right, below the anchor.</summary>
		CornerTopLeft = 3,
		/// <summary>Anchor, right, below the right cell.</summary>
		CornerTopRight = 4,
		/// <summary>Anchor, below, right of the lower cell.</summary>
		CornerBottomLeft = 5,
		/// <summary>Anchor, below, left of the lower cell.</summary>
		CornerBottomRight = 6,
	}
}
