/*
 * Pages the collection sets, sorted by sortIndex, so that each page's set heights fit a 600
 * budget, and adds one more page for collections whose set ids are all 0. Each set is shown as
 * rows of 5 collections, one pooled cell per row. MakePageIndices runs inside base.Init, so
 * dicPage and singleCollections are filled before Init turns them into pageCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using WaterToss;
using static WaterToss.GameData;


public class UICollectionSetPage : UIBasePage
{
	private const int CELL_HEIGHT_OF_COLLECTION_SET = 90;

	private const int DEFAULT_CELL_GAP_FOR_CELL = 40;

	private const int DEFAULT_CELL_GAP = 30;

	private const int BOTTOM_PAGINATION_HEIGHT = 85;

	private const int PAGE_HEIGHT = 600;

	private Dictionary<int, List<CollectionSet>> dicPage = new Dictionary<int, List<CollectionSet>>();

	private List<Collection> singleCollections = new List<Collection>();

	public UICollectionSetPage()
	{
		cellHeight = PAGE_HEIGHT;
	}

	public override void Init(UIPanel pPanel, UIGrid pGrid, UIEButtonForm pButtonToHome, UIEButtonForm pButtonLeft, UIEButtonForm pButtonRight, UIEButtonForm pButtonToLast, UILabel pLabel)
	{
		base.Init(pPanel, pGrid, pButtonToHome, pButtonLeft, pButtonRight, pButtonToLast, pLabel);
		// Page 1 is always created, so pageCount is at least 1 even with no sets.
		pageCount = dicPage.Count;
		if (0 < singleCollections.Count)
		{
			pageCount++;
		}
	}

	protected override void SetPage(int page)
	{
		base.SetPage(page);
		ClearPage();
		// When single collections exist they take the last page, which has no entry in dicPage.
		if (pageCount == page && 0 < singleCollections.Count)
		{
			SetSingleCollectionPage();
		}
		else
		{
			SetCollectionSetPage(page);
		}
		Refresh();
	}

	protected override void MakePageIndices()
	{
		base.MakePageIndices();
		MakeCollectionPageIndices();
		MakeSingleCollectionPageIndex();
	}

	protected override int GetCellHeight(int num)
	{
		// Height of a set with num rows: 90 per row, 30 between rows, plus 85 below; two rows give
		// 180 + 30 + 85 = 295.
		int num2 = num * CELL_HEIGHT_OF_COLLECTION_SET;
		num2 += (num - 1) * DEFAULT_CELL_GAP;
		return num2 + BOTTOM_PAGINATION_HEIGHT;
	}

	private void MakeCollectionPageIndices()
	{
		List<CollectionSet> list = Model.Data.collectionSetTable.Select((KeyValuePair<int, CollectionSet> pair) => pair.Value).ToList();
		list.Sort((CollectionSet a, CollectionSet b) => a.sortIndex - b.sortIndex);
		int count = list.Count;
		int num = 1;
		int num2 = cellHeight;
		dicPage.Clear();
		dicPage.Add(1, new List<CollectionSet>());
		for (int i = 0; i < count; i++)
		{
			CollectionSet collectionSet = list[i];
			// Rows per set, rounded up: 7 collections give 6/5 + 1 = 2, 5 give 1; an empty list
			// still counts one row because -1/5 truncates to 0.
			int num3 = (collectionSet.collectionList.Count - 1) / 5 + 1;
			int cellHeight = GetCellHeight(num3);
			// Heights 295, 175, 175 trace as 600 to 305 for the first set (no gap, since the page
			// is still full), then 305 - 40 - 175 = 90, then 90 is not above 175, so page 2 opens
			// with 425 left. The 40 gap is charged only after the fit test passes.
			if (num2 > cellHeight)
			{
				if (num2 != this.cellHeight)
				{
					num2 -= DEFAULT_CELL_GAP_FOR_CELL;
				}
				num2 -= cellHeight;
			}
			else
			{
				num++;
				dicPage.Add(num, new List<CollectionSet>());
				// A set taller than the budget still opens a page of its own, and the remaining
				// height goes negative.
				num2 = this.cellHeight - cellHeight;
			}
			dicPage[num].Add(collectionSet);
		}
	}

	private void MakeSingleCollectionPageIndex()
	{
		singleCollections.Clear();
		foreach (KeyValuePair<int, Collection> item in Model.Data.collectionTable)
		{
			Collection value = item.Value;
			bool flag = false;
			// A collection counts as single only when all of its set ids are 0.
			for (int i = 0; i < value.setIds.Length; i++)
			{
				if (value.setIds[i] != 0)
				{
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				singleCollections.Add(value);
			}
		}
	}

	private void SetCollectionSetPage(int page)
	{
		List<CollectionSet> list = dicPage[page];
		int count = list.Count;
		for (int i = 0; i < count; i++)
		{
			CollectionSet collectionSet = list[i];
			for (int j = 0; j < collectionSet.collectionList.Count; j += 5)
			{
				// One cell per 5 collections; j is the offset the cell starts from in the set's
				// list.
				GameObject gameObject = CreateCellObject("CollectionSet_Cell", "CollectionUIController.InitCollectionSets()");
				if (gameObject == null)
				{
					UnityEngine.Debug.Log("CollectionUIController - InitCollectionSets >> No Instances");
					// An empty pool ends only this set's rows; later sets are still tried.
					break;
				}
				UICollectionSetCell component = gameObject.GetComponent<UICollectionSetCell>();
				component.transform.parent = transCell;
				component.transform.localScale = Vector3.one;
				component.transform.localPosition = Vector3.zero;
				// Zero-padded names order by set, then row, and "iiii_padding" orders after that
				// set's rows.
				component.transform.name = string.Format("{0:0000}_{1:0000}", i, j);
				gameObject.SetActive(true);
				component.SetCollectionSetInfo(collectionSet, collectionSet.collectionList, j);
				instances.Add(component.gameObject);
			}
			string text = string.Format("{0:0000}_padding", i);
			Transform transform = transCell.FindChild(text);
			// Padding objects stay outside instances, so ClearPage never despawns them; the lookup
			// stops a second one being made on later visits.
			if (transform == null)
			{
				GameObject gameObject2 = new GameObject(text);
				transCell.AttachChild(gameObject2.transform, false);
			}
		}
	}

	private void SetSingleCollectionPage()
	{
		for (int i = 0; i < singleCollections.Count; i += 5)
		{
			GameObject gameObject = CreateCellObject("CollectionSet_Cell", "CollectionUIController.InitCollectionSets()");
			if (gameObject == null)
			{
				UnityEngine.Debug.Log("CollectionUIController - InitCollectionSets >> No Instances");
				break;
			}
			UICollectionSetCell component = gameObject.GetComponent<UICollectionSetCell>();
			component.transform.parent = transCell;
			component.transform.localScale = Vector3.one;
			component.transform.localPosition = Vector3.zero;
			component.transform.name = string.Format("0000_{0:0000}", i);
			gameObject.SetActive(true);
			// A null set tells the cell these are single collections, 5 per row starting at i.
			component.SetCollectionSetInfo(null, singleCollections, i);
			instances.Add(component.gameObject);
		}
	}
}
