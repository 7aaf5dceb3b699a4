using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves every child of the button by an offset while it is pressed and back on release. A screen
/// that moves a child itself calls RefreshTweenTarget so the child's new place is the one kept.
/// </summary>
public class UIButtonOffset2 : MonoBehaviour
{
	public Vector3 pressed = new Vector3(2f, -2f, 0f);
	public float duration = 0.2f;

	private readonly List<Transform> targets = new List<Transform>();
	private readonly List<Vector3> positions = new List<Vector3>();

	private void Start()
	{
		RefreshTweenTarget();
	}

	public void RefreshTweenTarget()
	{
		targets.Clear();
		positions.Clear();
		foreach (Transform child in transform)
		{
			targets.Add(child);
			positions.Add(child.localPosition);
		}
	}

	private void OnPress(bool isPressed)
	{
		if (!enabled)
			return;

		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i] != null)
				TweenPosition.Begin(targets[i].gameObject, duration, isPressed ? positions[i] + pressed : positions[i]);
		}
	}
}
