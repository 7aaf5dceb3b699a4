/*
 * Pages the costumes, sorted by sortIndex, in rows of 3, each row 175 high within a 600 budget.
 * MakePageIndices, run inside base.Init, fills dicPage before Init counts its pages, and SetPage
 * rebuilds one pooled cell per row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WaterToss;
using static WaterToss.GameData;


public class UICostumePage : UIBasePage
{
	private const int CELL_HEIGHT_OF_NANA_SET = 175;

	private const int NANA_COUNT_PER_PAGE = 9;

	private const int PAGE_HEIGHT = 600;

	private Dictionary<int, List<Nana>> dicPage = new Dictionary<int, List<Nana>>();

	public UICostumePage()
	{
		cellHeight = PAGE_HEIGHT;
	}

	public override void Init(UIPanel pPanel, UIGrid pGrid, UIEButtonForm pButtonToHome, UIEButtonForm pButtonLeft, UIEButtonForm pButtonRight, UIEButtonForm pButtonToLast, UILabel pLabel)
	{
		base.Init(pPanel, pGrid, pButtonToHome, pButtonLeft, pButtonRight, pButtonToLast, pLabel);
		pageCount = dicPage.Count;
	}

	protected override void MakePageIndices()
	{
		base.MakePageIndices();
		MakeCostumePageIndices();
	}

	protected override int GetCellHeight(int num)
	{
		return CELL_HEIGHT_OF_NANA_SET;
	}

	protected override void SetPage(int page)
	{
		base.SetPage(page);
		ClearPage();
		SetCostumePage(page);
		Refresh();
	}

	private void MakeCostumePageIndices()
	{
		List<Nana> list = Model.Data.costumeTable.Select((KeyValuePair<int, Nana> pair) => pair.Value).ToList();
		list.Sort((Nana a, Nana b) => a.sortIndex - b.sortIndex);
		int count = list.Count;
		int num = 1;
		int num2 = cellHeight;
		dicPage.Clear();
		dicPage.Add(1, new List<Nana>());
		for (int i = 0; i < count; i += 3)
		{
			int cellHeight = GetCellHeight(1);
			// Starting at 600 the rows leave 425, 250 and 75, and 75 cannot hold a fourth row, so
			// every page but the last holds 3 rows, 9 costumes.
			if (num2 > cellHeight)
			{
				num2 -= cellHeight;
			}
			else
			{
				num++;
				dicPage.Add(num, new List<Nana>());
				num2 = this.cellHeight - cellHeight;
			}
			// The last row may be short: 10 costumes leave a final row of 1.
			int num3 = Mathf.Min(3, count - i);
			List<Nana> range = list.GetRange(i, num3);
			foreach (Nana item in range)
			{
				dicPage[num].Add(item);
			}
		}
	}

	private void SetCostumePage(int page)
	{
		List<Nana> list = dicPage[page];
		int count = list.Count;
		for (int i = 0; i < count; i += 3)
		{
			GameObject gameObject = CreateCellObject("NanaSet_Cell", "CollectionUIController.InitNanaCostumes()");
			if (gameObject == null)
			{
				UnityEngine.Debug.Log("CollectionUIController - InitNanaCostumes >> No Instances");
				break;
			}
			UINanaSetCell component = gameObject.GetComponent<UINanaSetCell>();
			component.transform.parent = transCell;
			component.transform.localScale = Vector3.one;
			component.transform.localPosition = Vector3.zero;
			component.transform.name = string.Format("{0:0000}", i + 1);
			gameObject.SetActive(true);
			// True for the row that reaches the end of this page's list, including a short one.
			bool isLastRow = count - 3 - i <= 0;
			// A global 1-based index, right because every earlier page holds exactly 9; page 2, i
			// = 3 gives 13.
			int nanaIndex = (page - 1) * NANA_COUNT_PER_PAGE + i + 1;
			component.SetNanaInfo(nanaIndex, i, list, !isLastRow);
			instances.Add(component.gameObject);
		}
	}
}
