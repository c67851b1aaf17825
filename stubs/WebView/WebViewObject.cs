// Stand-in for unity-webview's WebViewObject (global): a native web view, kept as state (address, margins, visibility, scripts); no page is fetched or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A web view over the game's screen. It keeps what the game asks of it; no page loads, so no
/// script ever calls back through the callback.
/// </summary>
public class WebViewObject : MonoBehaviour
{
	Action<string> m_callback;
	string m_url;
	bool m_visible;
	int m_marginLeft, m_marginTop, m_marginRight, m_marginBottom;
	readonly List<string> m_evaluatedScripts = new List<string>();

	public void Init(Action<string> cb)
	{
		m_callback = cb;
	}

	/// <summary>Margins in screen pixels between the screen's edges and the view.</summary>
	public void SetMargins(int left, int top, int right, int bottom)
	{
		m_marginLeft = left;
		m_marginTop = top;
		m_marginRight = right;
		m_marginBottom = bottom;
	}

	public void SetVisibility(bool v)
	{
		m_visible = v;
	}

	public void LoadURL(string url)
	{
		m_url = url;
		m_evaluatedScripts.Clear();
		Debug.Log("WebView: " + url + " (not fetched)");
	}

	/// <summary>Runs a script in the page; the stand-in keeps it with the page it was run on.</summary>
	public void EvaluateJS(string js)
	{
		m_evaluatedScripts.Add(js);
	}
}
