/*
 * Gives a UI element press and hover feedback: pressing shrinks it, hovering grows it, and press,
 * release, click, hover and unhover each play a named sound through MasterAudio. Awake caches the
 * original, squeezed and enlarged scales and, when the sibling flags are set, the scale of every
 * child of the parent, this element included. The handlers only swap between these cached scales.
 */
using UnityEngine;
using System.Collections.Generic;

public class ButtonClicker : MonoBehaviour
{
	public bool goBig = false;
	public bool goSmall = true;
	public bool parentsToo = false;
	public bool bigParentsToo = false;
	public string pressSound = string.Empty;
	public string releaseSound = string.Empty;
	public string clickSound = string.Empty;
	public string hoverSound = string.Empty;
	public string unhoverSound = string.Empty;

	private Vector3 originalScale;
	private Vector3 smallScale;
	private Vector3 bigScale;
	private Transform trans;
	/// <summary>
	/// Filled once in Awake with the parent's children present then; children added later are never
	/// scaled.
	/// </summary>
	private Dictionary<Transform, Vector3> parentsNormalScales = new Dictionary<Transform, Vector3>();
	private Dictionary<Transform, Vector3> parentsBiggerScales = new Dictionary<Transform, Vector3>();

	public const float SqueezeSize = .9f;
	public const float BiggerSize = 1.1f;

	void Awake()
	{
		trans = transform;
		originalScale = trans.localScale;
		// With originalScale (2,2,1), smallScale becomes (1.8,1.8,0.9) and bigScale (2.2,2.2,1.1).
		smallScale = originalScale * SqueezeSize;
		bigScale = originalScale * BiggerSize;

		var parent = trans.parent;
		if (goSmall && parentsToo && parent != null)
		{
			for (var i = 0; i < parent.transform.childCount; i++)
			{
				var aMenuItem = parent.transform.GetChild(i);
				parentsNormalScales.Add(aMenuItem, aMenuItem.localScale);
			}
		}
		if (goBig && bigParentsToo && parent != null)
		{
			for (var i = 0; i < parent.transform.childCount; i++) {
				var aMenuItem = parent.transform.GetChild (i);
				parentsBiggerScales.Add(aMenuItem, aMenuItem.localScale);
			}
		}
	}


	void OnPress(bool state)
	{
		if (state)
		{
			if (enabled) {
				MasterAudio.PlaySoundAndForget (pressSound);
				if (goSmall) {
					trans.localScale = smallScale;
					foreach (var menuItem in parentsNormalScales) {
						// Scales from the value stored in Awake rather than the current scale, so
						// repeated presses do not compound the shrink.
						menuItem.Key.localScale = menuItem.Value * SqueezeSize;
					}
				}
			}
		}
		else
		{
			if (enabled) {
				MasterAudio.PlaySoundAndForget (releaseSound);
			}
			// Sounds need the component enabled, but the scale is restored even when disabled, so
			// the element is not left squeezed.
			if (goSmall) {
				trans.localScale = originalScale;
				foreach (var menuItem in parentsNormalScales) {
					menuItem.Key.localScale = menuItem.Value;
				}
			}
		}
	}

	void OnClick()
	{
		if (enabled) {
			MasterAudio.PlaySoundAndForget (clickSound);
		}
	}

	void OnHover(bool state)
	{
		if (state)
		{
			if (enabled) {
				MasterAudio.PlaySoundAndForget (hoverSound);
				if (goBig)
				{
					trans.localScale = bigScale;
					foreach (var menuItem in parentsBiggerScales) {
						menuItem.Key.localScale = menuItem.Value * BiggerSize;
					}
				}
			}
		}
		else
		{
			if (enabled) {
				MasterAudio.PlaySoundAndForget (unhoverSound);
			}
			if (goBig) {
				trans.localScale = originalScale;
				foreach (var menuItem in parentsBiggerScales) {
					menuItem.Key.localScale = menuItem.Value;				
				}
			}
		}
	}
}
