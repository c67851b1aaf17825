// Stand-in for NGUI's NGUIMath: the DPI adjustment that src calls, and the bounds helpers that the scroll view uses.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>A pixel height as it would be on a 96 dpi screen, rounded up to an even number.</summary>
	public static int AdjustByDPI(float height)
	{
		float dpi = Screen.dpi;
		if (dpi == 0f) dpi = Application.isMobilePlatform ? 160f : 96f;
		int h = Mathf.RoundToInt(height * (96f / dpi));
		if ((h & 1) == 1) ++h;
		return h;
	}

	/// <summary>The box around the active widgets under content (each centred on its position, width by height), in relativeTo's space.</summary>
	internal static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool any = false;
		Vector3 min = Vector3.zero, max = Vector3.zero;
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			if (!w.enabled) continue;
			float hx = w.width * 0.5f, hy = w.height * 0.5f;
			Vector3[] corners =
			{
				new Vector3(-hx, -hy, 0f), new Vector3(-hx, hy, 0f), new Vector3(hx, hy, 0f), new Vector3(hx, -hy, 0f),
			};
			foreach (Vector3 c in corners)
			{
				Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(c));
				if (!any) { min = max = p; any = true; }
				else
				{
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
			}
		}
		if (!any) return new Bounds(relativeTo.InverseTransformPoint(content.position), Vector3.zero);
		var b = new Bounds();
		b.SetMinMax(min, max);
		return b;
	}

	/// <summary>How far the rectangle (minRect..maxRect) has to move to lie within the area; a rectangle larger than the area has to cover it.</summary>
	internal static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
	{
		Vector2 offset = Vector2.zero;
		float contentX = maxRect.x - minRect.x, contentY = maxRect.y - minRect.y;
		float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
		if (contentX > areaX) { float diff = contentX - areaX; minArea.x -= diff; maxArea.x += diff; }
		if (contentY > areaY) { float diff = contentY - areaY; minArea.y -= diff; maxArea.y += diff; }
		if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
		if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
		if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
		if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
		return offset;
	}
}
