using System.Collections.Generic;
using UnityEngine;


namespace Melvezo
{


/// <summary>
/// This is a singleton that owns the z-order of every UIELayer beneath it; the first instance to
/// initialise wins.
/// </summary>
public class UIELayerManager : MonoBehaviour, IFirstAwake
{
	/// <summary>
	/// Singleton instance
	/// </summary>
	public static UIELayerManager instance;
	public bool editing;
	/// <summary>
	/// Filter of the messages that the in-game modules take (WaterTossController pauses on them).
	/// </summary>
	public const string GROUP_IN_GAME = "InGame";
	public class Showing : MessageBase { public bool isVisible; }
	public class Showed : MessageBase { public bool isVisible; }

	/// <summary>
	/// If there is multiple UIPanel, all layered UIPanel stored in the priority queue.
	/// Automatically added when layered UIPanel activated.
	/// </summary>
	public List<UIELayer> layerQueue = new List<UIELayer>();

	int IFirstAwake.FirstAwakePriority
	{
		get
		{
			// This is the manager's FirstAwake priority; initialisation guards against running
			// twice.
			return 3000;
		}
	}

	void IFirstAwake.FirstAwake()
	{
		// Both FirstAwake and Awake may run; Initialze sets the instance only once, so the second
		// call only repeats a check.
		if (enabled == false)
			return;

		Initialze();
	}

	private void Awake()
	{
		if (enabled == false)
			return;

		Initialze();
	}

	private void Start()
	{
		Reposition();
	}

	private void Update()
	{
		if (editing)
		{
			// The flag is cleared before repositioning, so setting it once triggers exactly one
			// pass.
			editing = false;
			Reposition();
		}
	}

	private void OnDestroy()
	{
		// The instance is cleared only outside the editor.
		if (!Application.isEditor)
		{
			if (instance == this)
				instance = null;
		}
	}


	public static bool GetVisible(string layerId)
	{
		var uiPanel = Find(layerId);
		if (uiPanel != null)
			return uiPanel.gameObject.activeSelf;

		Debug.LogError("UIELayerManager.GetVisible(): Can't find layer(" + layerId + ")");
		return false;
	}

	public static void SetVisible(string layerId, bool isVisible)
	{
		var uiPanel = Find(layerId);
		if (uiPanel == null)
		{
			Debug.LogError("UIELayerManager.SetVisible(): Can't find layer(" + layerId + ")");
			return;
		}
		// Showing and Showed fire only when the state actually changes.
		if (uiPanel.gameObject.activeSelf == isVisible)
			return;

		// Showing is sent before activation and Showed after, so listeners can act on either side
		// of the change.
		GameSystem.Dispatch(new Showing() { isVisible = isVisible }, layerId);
		uiPanel.gameObject.SetActive(isVisible);
		GameSystem.Dispatch(new Showed() { isVisible = isVisible }, layerId);
	}

	public static void SetAllVisible(bool isVisible, bool isSilent = false)
	{
		// This throws when no manager instance exists.
		for (int i = 0; i < instance.layerQueue.Count; i++)
		{
			var uiLayer = instance.layerQueue[i];

			if (uiLayer.gameObject.activeSelf != isVisible)
			{
				// With isSilent, layers change state without any Showing or Showed messages.
				if (isSilent == false)
					GameSystem.Dispatch(new Showing() { isVisible = isVisible }, uiLayer.id);

				uiLayer.gameObject.SetActive(isVisible);

				if (isSilent == false)
					GameSystem.Dispatch(new Showed() { isVisible = isVisible }, uiLayer.id);
			}
		}
	}

	public static void ToggleVisible(string layerId)
	{
		bool isVisible = GetVisible(layerId);
		SetVisible(layerId, !isVisible);
	}

	public static bool IsSuppressed(string layerId)
	{
		// The queue is sorted by ascending hierarchyOrder, so the loop below walks the layers
		// ordered before this one.
		int index = instance.layerQueue.FindIndex(c => c.id == layerId);
		if (index == -1)
		{
			Debug.LogError("UIELayerManager.IsSuppressed(): Can't find layer(" + layerId + ")");
			// I do not know. For the time being, put it true safely .. ..
			return true;
		}
		for (int i = index - 1; i >= 0; i--)
		{
			var c = instance.layerQueue[i];
			if (c.gameObject.activeSelf)
			{
				// Hidden layers never suppress; only an active layer with suppressBelow set does.
				if (c.suppressBelow)
					return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Finds the game object of the layer with the given id.
	/// Used to refresh the frame after instantiate.
	/// </summary>
	/// <returns>The layer's game object.</returns>
	/// <param name="layerId">layer identifier.</param>
	public static GameObject FindGameObject(string layerId)
	{
		var uiPanel = Find(layerId);
		if (uiPanel != null)
			return uiPanel.gameObject;

		Debug.LogError("UIELayerManager.FindLayerVisible(): Can't find layer(" + layerId + ")");
		return null;
	}

	/// <summary>
	/// Remove layer object from layer queue.
	/// </summary>
	/// <param name="layer">Layer.</param>
	public static void RemoveLayer(UIELayer layer)
	{
		if (instance == null)
			return;

		// Reposition runs only if the layer was actually in the queue.
		if (instance.layerQueue.Remove(layer))
			Reposition();
	}

	/// <summary>
	/// Automatically calculate the top and bottom of layered UIPanel.
	/// </summary>
	public static void Reposition()
	{
		if (instance == null)
		{
			Debug.LogError("UIELayerManager.Reposition(): Not Initialized");
			return;
		}

		var layerQueue = instance.layerQueue;
		// The queue is rebuilt from the children, including inactive ones, so any existing entries
		// are discarded.
		layerQueue.Clear();
		layerQueue.AddRange(instance.gameObject.GetComponentsInChildren<UIELayer>(true));
		// This subtraction sorts correctly for ordinary values, but extreme ints could overflow.
		layerQueue.Sort((a, b) => a.hierarchyOrder - b.hierarchyOrder);
		if (layerQueue.IsEmpty())
			return;

		int offset = 0;
		for (int j = 0; j < layerQueue.Count; j++)
		{
			var layer = layerQueue[j];
			var trans = layer.transform;
			// Each layer takes a slot 2*margin+2 deep; with margin 2, layers sit at z 3, 9, 15,
			// each spanning z±2.
			int position = offset + 1 + layer.panelMargin;
			offset += layer.panelMargin * 2 + 1 + 1;
			trans.localPosition = trans.localPosition.OverrideZ(position);
			layer.layerDav = j;
			layer.layerMinZ = position - layer.panelMargin;
			layer.layerMaxZ = position + layer.panelMargin;
		}
	}

	public static void Debug_MakeLayerVisible(string layerId)
	{
		if (instance == null)
			return;

		var uiPanel = Find(layerId);
		if (uiPanel == null)
			return;

		uiPanel.gameObject.SetActive(true);
	}

	private void Initialze()
	{
		if (instance == null)
		{
			instance = this;
			Reposition();
		}
		else
		{
			if (instance != this)
			{
				Debug.LogWarning("UIELayerManager: There must be one Singleton");
			}
		}
	}

	/// <summary>
	/// This loop throws when the instance is null.
	/// </summary>
	private static UIELayer Find(string id)
	{
		for (int i = 0; i < instance.layerQueue.Count; i++)
		{
			var layer = instance.layerQueue[i];
			if (layer.id == id)
				return layer;
		}
		// The panels of a UI scene loaded later are handed to the root after the last pass; they
		// join the queue on the first lookup that misses.
		if (instance.gameObject.GetComponentsInChildren<UIELayer>(true).Length != instance.layerQueue.Count)
		{
			Reposition();
			return Find(id);
		}
		return null;
	}
}
}
