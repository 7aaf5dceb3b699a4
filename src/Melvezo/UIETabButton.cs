/*
 * Activates the assigned tab when clicked; Awake only logs when no UIButton is present.
 */
using UnityEngine;

namespace Melvezo
{


public class UIETabButton : MonoBehaviour
{
	public UIETab tab;

	private void Awake()
	{
		var uiButton = GetComponent<UIButton>();
		if (uiButton == null)
		{
			Debug.LogError("UIETabButton.Awake(): Can't fine the Button: " + this.name);
			return;
		}
	}
	private void OnClick()
	{
		if (tab != null)
			tab.Activate();
	}
}
}
