namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// A shape the player draws on the screen (a player command in the current state): a double
	/// upward stroke (U2), an upward stroke (U), a cross (X), a zigzag (Z), a T and a circle (O).
	/// </summary>
	public enum EGesture
	{
		EGesture_None,
		EGesture_U2,
		EGesture_U,
		EGesture_X,
		EGesture_Z,
		EGesture_T,
		EGesture_O,
	}
}
