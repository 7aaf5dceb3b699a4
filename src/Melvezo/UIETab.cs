/*
 * Shows one tab among sibling tab objects under a panel and hides the other tabs.
 */
using UnityEngine;


namespace Melvezo
{


public class UIETab : MonoBehaviour
{
	public string tabId;
	/// <summary>
	/// Searches only the panel's direct children; the first tab with a matching tabId is activated,
	/// and an error is logged when none matches.
	/// </summary>
	public static void Activate(GameObject panel, string tabId)
	{
		var panelTransform = panel.transform;
		for (int i = 0; i < panelTransform.childCount; i++)
		{
			var child = panelTransform.GetChild(i);
			var panelTab = child.GetComponent<UIETab>();
			if (panelTab == null)
				continue;
			if (panelTab.tabId == tabId)
			{
				panelTab.Activate();
				return;
			}
		}
		Debug.LogError("UIETab.Activate(): No Such Tab: " + tabId);
	}
	public void Activate()
	{
		this.gameObject.SetActive(true);

		// Siblings without a UIETab are left as they are.
		var panelTransform = this.transform.parent;
		for(int i = 0; i < panelTransform.childCount; i++)
		{
			var child = panelTransform.GetChild(i);
			var panelTab = child.GetComponent<UIETab>();
			if (panelTab == null)
				continue;
			if (panelTab == this)
				continue;
			panelTab.gameObject.SetActive(false);
		}
	}
}
}
