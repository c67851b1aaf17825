// Stand-in for NGUI's UIRoot: the UI's virtual screen height (flexible or constrained) and the root scale that follows from it.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling { Flexible, Constrained, ConstrainedOnMobiles }
	public enum Constraint { Fit, Fill, FitWidth, FitHeight }

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualWidth = 1280;
	public int manualHeight = 720;
	public int minimumHeight = 320;
	public int maximumHeight = 1536;
	public bool fitWidth;
	public bool fitHeight = true;
	public bool adjustByDPI;
	public bool shrinkPortraitUI;

	public Constraint constraint
	{
		get
		{
			if (fitWidth) return fitHeight ? Constraint.Fit : Constraint.FitWidth;
			return fitHeight ? Constraint.FitHeight : Constraint.Fill;
		}
	}

	public Scaling activeScaling
	{
		get
		{
			if (scalingStyle == Scaling.ConstrainedOnMobiles) return Application.isMobilePlatform ? Scaling.Constrained : Scaling.Flexible;
			return scalingStyle;
		}
	}

	/// <summary>The height of the screen in UI units.</summary>
	public int activeHeight
	{
		get
		{
			Vector2 screen = NGUITools.screenSize;
			float aspect = screen.y > 0f ? screen.x / screen.y : 1f;
			if (activeScaling == Scaling.Flexible)
			{
				if (screen.y < minimumHeight) { screen.y = minimumHeight; screen.x = screen.y * aspect; }
				else if (screen.y > maximumHeight) { screen.y = maximumHeight; screen.x = screen.y * aspect; }
				int height = Mathf.RoundToInt(shrinkPortraitUI && screen.y > screen.x ? screen.y / aspect : screen.y);
				return adjustByDPI ? NGUIMath.AdjustByDPI(height) : height;
			}
			float designAspect = (float)manualWidth / manualHeight;
			switch (constraint)
			{
				case Constraint.FitWidth: return Mathf.RoundToInt(manualWidth / aspect);
				case Constraint.Fit: return designAspect > aspect ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
				case Constraint.Fill: return designAspect < aspect ? Mathf.RoundToInt(manualWidth / aspect) : manualHeight;
				default: return manualHeight;
			}
		}
	}

	void Start() { UpdateScale(); }
	void Update() { UpdateScale(); }

	void UpdateScale()
	{
		int height = activeHeight;
		if (height <= 0) return;
		float size = 2f / height;
		transform.localScale = new Vector3(size, size, size);
	}
}
