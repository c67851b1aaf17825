namespace Telnolor.Engine.Controller
{
	/// <summary>
	/// The input of the entry (title) screen: no zones, a tap anywhere counts (bTapped for the frame
	/// it is released, TapCount in all).
	/// </summary>
	public class NxEntryPlayerInput : NxPlayerInput
	{
		public bool bTapped { get; private set; }
		public int TapCount { get; private set; }

		public override void Tick(float DeltaTime)
		{
			base.Tick(DeltaTime);
			if (DeltaTime < 0f)
				bTapped = false;
		}

		public override void PlayerInput(float DeltaTime)
		{
			base.PlayerInput(DeltaTime);
			if (bPointerUp)
			{
				bTapped = true;
				++TapCount;
			}
		}
	}
}
