using UnityEngine;


namespace Melvezo
{


/// <summary>
/// The UIELayer is automatically added to the top level of the layered UIPanel.
/// The UIELayer is the 'view' in the MVC of the UIPanel.
/// </summary>
public class UIELayer : MonoBehaviour
{
	/// <summary>
	/// The OnEnable event handler type d of the UILayer.
	/// It is called when the UILayer component is enabled and disabled, OnEnable / OnDisable.
	/// </summary>
	public delegate void EnableDelegate(UIELayer sender, bool isEnabled);
	/// <summary>
	/// The OnEnable event handler of the start layer.
	/// It is called when the UILayer component is enabled and disabled, OnEnable / OnDisable.
	/// </summary>
	public EnableDelegate onEnableDelegate;

	// Layer's ID
	public string id;
	/// <summary>
	/// Generally, the higher the number, the upper level, but it can be adjusted.
	/// The default value of Panel is 0, and you can change the drawing order by changing this value.
	/// Lower values can not necessarily go behind.
	/// When you display the HP bar of an NPC as a child of that NPC, the drawing order may be preceded by the panels of other NPCs depending on the layering order.
	/// However, by setting this value to -10, it is guaranteed that it will be drawn in the back.
	/// Can also be set in the hierarchy view.
	/// </summary>
	public int hierarchyOrder;
	/// <summary>
	/// Layer's Dav. Automatically decided.
	/// </summary>
	public int layerDav;
	/// <summary>
	/// Layer's top z. Automatically calculated.
	/// </summary>
	public float layerMinZ;
	/// <summary>
	/// Layer's bottom z. Automatically calculated.
	/// </summary>
	public float layerMaxZ;

	/// <summary>
	/// This is true if we want to suppress the layer below me. default value is true
	/// </summary>
	public bool suppressBelow = true;

	/// <summary>
	/// The amount of margin to create a space between panels
	/// </summary>
	public int panelMargin = 2;

	// Called when an active attribute changes
	private void OnEnable()
	{
		// The delegate is optional; with no listener, enabling and disabling the layer do nothing
		// further.
		if (onEnableDelegate != null)
			onEnableDelegate(this, true);
	}

	// When an active attribute changes
	private void OnDisable()
	{
		if (onEnableDelegate != null)
			onEnableDelegate(this, false);
	}

	/// <summary>
	/// The manager checks its static instance for null, so this call is harmless at shutdown after
	/// the manager is gone.
	/// </summary>
	private void OnDestroy()
	{
		/* https://forum.unity.com/threads/layermanager-reference-in-destroyed-objects.366487/
		 * I'm sure that UIELayer.OnDestroy() is called at the termination of the game and that UIELayerManager is destroyed first, so this fix works fine.
		 * UIELayerManager is a singleton instance, but calling UIELayerManager.Instance here is a bit dangerous from the end of the game.
		 * Therefore, I did not create an instance, but manually managed it in the memory.
		 */
		UIELayerManager.RemoveLayer(this);
	}
}
}
