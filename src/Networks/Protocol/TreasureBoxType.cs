namespace Telnolor.HiddenHeart
{
	/// <summary>
	/// The treasure box that a level's pawn carries (the level map's HasTreasureBoxType,
	/// HHPlayerReplicationInfo.HasTreasureBoxType). A pawn that holds trapped pawns
	/// (TrappedPawnGUID) carries the trap box, which HHLevelManager names Pawn; killing it frees
	/// them (HHTreasureBoxInv_Trap). Fire, Guardian and Acid boxes hold a reward of the server
	/// (TreasureBoxUID, HHTreasureBoxInventory).
	/// </summary>
	public enum TreasureBoxType
	{
		None = 0,
		TreasureBox_Trap = 1,
		Pawn = TreasureBox_Trap,
		TreasureBox_Fire = 2,
		TreasureBox_Guardian = 3,
		TreasureBox_Acid = 4,
	}
}
