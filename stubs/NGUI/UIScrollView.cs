// Stand-in for NGUI's UIScrollView: moves its content within the bounds of the widgets under it (no dragging, no momentum).
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	const float scrollWheelFactor = 0.25f;

	UIPanel panel { get { return GetComponent<UIPanel>(); } }
	bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }
	bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	/// <summary>The active widgets under the scroll view, in its own space.</summary>
	internal Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

	/// <summary>Moves the content by this much, and the clip region the other way so that the view stays where it is on screen.</summary>
	internal void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset -= new Vector2(relative.x, relative.y);
	}

	/// <summary>
	/// Shows the part of the content at (x, y): 0 is the left / top edge, 1 the right / bottom edge. Without
	/// updateScrollbars the content moves; the clip offset follows either way.
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 clip = p.finalClipRegion;
		float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
		float left = b.min.x + hx, right = b.max.x - hx;
		float bottom = b.min.y + hy, top = b.max.y - hy;
		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);

		if (!updateScrollbars)
		{
			Vector3 pos = transform.localPosition;
			if (canMoveHorizontally) pos.x += clip.x - ox;
			if (canMoveVertically) pos.y += clip.y - oy;
			transform.localPosition = pos;
		}
		if (canMoveHorizontally) clip.x = ox;
		if (canMoveVertically) clip.y = oy;
		Vector4 cr = p.baseClipRegion;
		p.clipOffset = new Vector2(clip.x - cr.x, clip.y - cr.y);
	}

	/// <summary>Back to the top-left of the content.</summary>
	public void ResetPosition()
	{
		if (!gameObject.activeInHierarchy) return;
		SetDragAmount(0f, 0f, false);
		SetDragAmount(0f, 0f, true);
	}

	/// <summary>A turn of the mouse wheel: one notch moves the content a quarter of the view, up for a positive delta; then it is kept within bounds.</summary>
	public void Scroll(float delta)
	{
		if (!enabled || !gameObject.activeInHierarchy) return;
		UIPanel p = panel;
		if (p == null) return;
		Vector2 view = p.GetViewSize();
		float amount = delta * scrollWheelFactor;
		if (canMoveVertically) MoveRelative(new Vector3(0f, -amount * view.y, 0f));
		else if (canMoveHorizontally) MoveRelative(new Vector3(amount * view.x, 0f, 0f));
		RestrictWithinBounds();
	}

	/// <summary>Moves the content back inside the clip region if it has left it; true if it moved.</summary>
	internal bool RestrictWithinBounds()
	{
		UIPanel p = panel;
		if (p == null) return false;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return false;
		Vector4 clip = p.finalClipRegion;
		Vector2 half = new Vector2(clip.z * 0.5f, clip.w * 0.5f);
		Vector2 offset = NGUIMath.ConstrainRect(b.min, b.max, new Vector2(clip.x, clip.y) - half, new Vector2(clip.x, clip.y) + half);
		if (!canMoveHorizontally) offset.x = 0f;
		if (!canMoveVertically) offset.y = 0f;
		if (offset.sqrMagnitude <= 0.1f) return false;
		MoveRelative(offset);
		return true;
	}
}
