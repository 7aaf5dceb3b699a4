/*
 * Pages a UIGrid inside a UIPanel, with first, previous, next and last buttons and a "page/count"
 * label. Init calls the MakePageIndices hook and then resets both counters to 1, so a subclass
 * sets pageCount only after base.Init returns. The navigation methods stop at either end and go
 * through SetPage, which subclasses override to clear and rebuild the pooled cells in instances.
 */
using System.Collections.Generic;
using UnityEngine;


public class UIBasePage
{
	private UIGrid grid;

	private UIEButtonForm buttonToHome;

	private UIEButtonForm buttonLeft;

	private UIEButtonForm buttonRight;

	private UIEButtonForm buttonToLast;

	private UILabel label;

	private UIPanel panel;

	protected Transform transCell;

	protected int cellHeight = 100;

	protected int pageCurrent = 1;

	protected int pageCount = 1;

	protected List<GameObject> instances = new List<GameObject>();

	public virtual void Init(UIPanel pPanel, UIGrid pGrid, UIEButtonForm pButtonToHome, UIEButtonForm pButtonLeft, UIEButtonForm pButtonRight, UIEButtonForm pButtonToLast, UILabel pLabel)
	{
		grid = pGrid;
		buttonToHome = pButtonToHome;
		buttonLeft = pButtonLeft;
		buttonRight = pButtonRight;
		buttonToLast = pButtonToLast;
		label = pLabel;
		panel = pPanel;
		transCell = grid.transform;
		MakePageIndices();
		// Runs after MakePageIndices, so any page count the hook sets here is overwritten.
		pageCurrent = 1;
		pageCount = 1;
	}

	protected virtual void SetPage(int page)
	{
		pageCurrent = page;
		UpdateUIState(page);
		panel.SetDirty();
	}

	public void ShowCurrentPage()
	{
		SetPage(pageCurrent);
	}

	public void Rewind()
	{
		if (pageCurrent == 1)
		{
			return;
		}
		SetPage(1);
	}

	public void Left()
	{
		if (pageCurrent == 1)
		{
			return;
		}
		pageCurrent--;
		SetPage(pageCurrent);
	}

	public void Right()
	{
		if (pageCurrent == pageCount)
		{
			return;
		}
		pageCurrent++;
		SetPage(pageCurrent);
	}

	public void Forward()
	{
		if (pageCurrent == pageCount)
		{
			return;
		}
		SetPage(pageCount);
	}

	protected virtual void MakePageIndices()
	{
	}

	protected virtual int GetCellHeight(int num)
	{
		return 0;
	}

	protected GameObject CreateCellObject(string prefabName, string trace)
	{
		return Helper.SpawnPooledPrefabObject("UI", prefabName, trace);
	}

	protected void DestroyCellObject(GameObject target)
	{
		Helper.DespawnPooledPrefabObject("UI", target);
	}

	protected void UpdateUIState(int page)
	{
		// The flags end up false on the matching end page: page 1 of 3 gives first and previous
		// false, next and last true, and the label "1/3"; a single page makes all four false.
		bool flag = true;
		bool flag2 = true;
		if (page == 1)
		{
			flag = false;
		}
		if (page == pageCount)
		{
			flag2 = false;
		}
		buttonToHome.isTurnOff = flag;
		buttonLeft.isTurnOff = flag;
		buttonRight.isTurnOff = flag2;
		buttonToLast.isTurnOff = flag2;
		label.text = string.Format("{0}/{1}", page, pageCount);
	}

	protected void Refresh()
	{
		// Turning the grid off and on before Reposition makes it lay out the children that were
		// just added.
		grid.gameObject.SetActive(false);
		grid.gameObject.SetActive(true);
		grid.Reposition();
		panel.Refresh();
		panel.SetDirty();
	}

	/// <summary>
	/// Returns every tracked cell to the "UI" pool and empties the list; children never added to
	/// instances stay under the grid.
	/// </summary>
	protected void ClearPage()
	{
		foreach (GameObject instance in instances)
		{
			DestroyCellObject(instance.gameObject);
		}
		instances.Clear();
	}

	protected void InitCellObject(GameObject target, Transform parent)
	{
		target.transform.parent = parent;
		target.transform.localScale = Vector3.one;
		target.transform.localPosition = Vector3.zero;
	}
}
