using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out a screen once it is shown and its scroll lists once they are refilled. NGUI places
/// new cells only after a refresh, so a screen asks for a pass and runs it from its Update.
/// </summary>
public class UIObjectsInitializer
{
	/// <summary>
	/// False until the panel's pass has run; a screen sets it false again to ask for another pass.
	/// </summary>
	public bool Done;

	/// <summary>
	/// Scroll views whose cells were refilled and still wait for their layout pass.
	/// </summary>
	private readonly HashSet<UIScrollView> refreshReady = new HashSet<UIScrollView>();

	public void UpdatePanel(UIPanel panel)
	{
		panel.Refresh();
		Done = true;
	}

	public void RefreshReady(UIScrollView scrollView)
	{
		refreshReady.Add(scrollView);
	}

	public bool IsRefreshReady(UIScrollView scrollView)
	{
		return refreshReady.Contains(scrollView);
	}

	/// <summary>
	/// Lays the grid's cells out, scrolls back to the first one and ends the wait of that list.
	/// </summary>
	public void UpdateScrollView(UIScrollView scrollView, UIGrid grid, UIPanel panel = null)
	{
		grid.Reposition();
		scrollView.ResetPosition();
		if (panel != null)
			panel.Refresh();
		refreshReady.Remove(scrollView);
	}
}
