// Stand-in for unity-webview's WebViewObject (the native web view plugin) with the maker's additions Init_Ext,
// SetMargins_Ext and EtcAction. No page is fetched or shown, so size and margins do nothing: it keeps the
// pages loaded (so that "back" returns to the one before) and its visibility. No page runs, so no script
// message or load error ever reaches the callbacks.
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public delegate void Callback(string msg);

	readonly List<string> history = new List<string>();
	bool visibility;

	/// <summary>The page shown, or null before the first load.</summary>
	public string Url { get { return history.Count > 0 ? history[history.Count - 1] : null; } }

	/// <summary>A view of the given size; a page's links to the given schemes would go to cb instead of loading.</summary>
	public void Init_Ext(int width, int height, string[] protocols, Callback cb, Callback err, bool transparent) { }

	/// <summary>Margins on a screen of the given size.</summary>
	public void SetMargins_Ext(int width, int height, int left, int top, int right, int bottom) { }

	public void LoadURL(string url)
	{
		history.Add(url);
	}

	public void SetVisibility(bool v) { visibility = v; }

	public bool GetVisibility() { return visibility; }

	/// <summary>The maker's actions on the view: "back" goes back a page when there is one.</summary>
	public void EtcAction(string action)
	{
		if (action == "back" && history.Count > 1)
			history.RemoveAt(history.Count - 1);
	}
}
