/*
 * Runs the sliding collection window, which has three tabs: hero costumes, collection sets and
 * cleared-stage stamps. On show, it shifts all three tab contents 10000 units right while active
 * so they lay out, fills the costume page and stamp cells, and forces the panel to refresh. When
 * the slide-in tween finishes, a reserved ArrangeActiveStateMessage moves the contents back and
 * keeps active only those whose toggle is on. The Rewind, Left, Right and Forward buttons and the
 * page label are shared by two pagers and routed by which content is active. Each page change
 * clears objectsInitializer.Done, so Update calls UpdatePanel again every frame until the
 * initializer reports done. Clicking a souvenir or hero cell sends CollectionInfoUIController a
 * RequestCollectionInfoUI, and this window refuses to close while that layer is visible.
 */
using System;
using UnityEngine;

using Melvezo;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.GameInfo;


using System.Collections.Generic;
using System.Linq;


//---------------------------------------------------------------------------------------------------
// CollectionUIController
//---------------------------------------------------------------------------------------------------

public class CollectionUIController : SlidingPanelUIController
{
	/// <summary>
	/// Carries no data; its handler, OnArrangeActiveState, undoes the 10000-unit shift applied on
	/// show.
	/// </summary>
	public class ArrangeActiveStateMessage : MessageBase
	{
	}

#pragma warning disable 0169, 0414, 0219
	[Injection(false)] MapController			mapController;
	[Injection(false)] BackgroundController	backgroundController;

	[SceneInjection("UIRoot", "CollectionUI_Panel")]									UIPanel		mPanel;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Window")]							GameObject	mWindowObject;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Background_Sprite")]				UISprite	mBackgroundSprite;

	[SceneInjection("UIRoot", "CollectionUI_Panel", "Toggle1_Nana")]					UIToggle	mToggle1_Nana;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Toggle2_Collection")]				UIToggle	mToggle2_Collection;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Toggle3_Stamp")]					UIToggle	mToggle3_Stamp;

	[SceneInjection("UIRoot", "CollectionUI_Panel", "CollectionContents")]				GameObject	mCollectionContents;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "NanaContents")]					GameObject	mNanaContents;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "StampContents")]					GameObject	mStampContents;

	[SceneInjection("UIRoot", "CollectionUI_Panel", "Stamp_Panel")]						UIScrollView	mStampPanel;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Stamp_Grid")]						UIGrid			mStampGrid;

	[SceneInjection("UIRoot", "CollectionUI_Panel", "Collection_Grid")]					UIGrid		mCollectionGrid;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Nana_Grid")]						UIGrid		mNanaGrid;
	
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Rewind_Button")]					UIEButtonForm mButton_Rewind;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Left_Button")]						UIEButtonForm mButton_Left;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Right_Button")]					UIEButtonForm mButton_Right;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Forward_Button")]					UIEButtonForm mButton_Forward;
	[SceneInjection("UIRoot", "CollectionUI_Panel", "Page_Label")]						UILabel mPageLabel;
#pragma warning restore 0169, 0414, 0219

	/// <summary>
	/// Matches the upper bound of Random.Range(0, 4) in AddStamps and wraps a bumped value back
	/// into 0..3.
	/// </summary>
	private const int kStampPerLine = 4;

	private UIObjectsInitializer							objectsInitializer				= new UIObjectsInitializer();
	private UICollectionSetPage								collectionSetPage					= new UICollectionSetPage();
	private UICostumePage									costumePage						= new UICostumePage();
	/// <summary>
	/// Stamp cells taken from the "UI" pool; RemoveAllCells returns them on hide.
	/// </summary>
	private List<UIStampCell>								stampCells						= new List<UIStampCell>();

	private GameObject CreateCellObject(string prefabName, string who)
	{
		return Helper.SpawnPooledPrefabObject("UI", prefabName, who);
	}

	private void DestroyCellObject(GameObject targetObject)
	{
		Helper.DespawnPooledPrefabObject("UI", targetObject);
	}

	public override void Update()
	{
		base.Update();

		// Repeats UpdatePanel each frame until the initializer sets Done.
		if (!objectsInitializer.Done)
		{
			objectsInitializer.UpdatePanel(mPanel);
		}

		if (objectsInitializer.IsRefreshReady(mStampPanel))
		{
			objectsInitializer.UpdateScrollView(mStampPanel, mStampGrid);
		}
	}

	public override void OnRegistered()
	{
		base.OnRegistered();
		
		InitSlidingPanel("CollectionUI", mWindowObject, mBackgroundSprite, true);
		// Both pagers get the same four buttons and page label; the button handlers below choose
		// which pager acts.
		costumePage.Init(mPanel, mNanaGrid, mButton_Rewind, mButton_Left, mButton_Right, mButton_Forward, mPageLabel);
		collectionSetPage.Init(mPanel, mCollectionGrid, mButton_Rewind, mButton_Left, mButton_Right, mButton_Forward, mPageLabel);
	}

	protected override void OnFinishPanelInnerTween()
	{
		base.OnFinishPanelInnerTween();

		// UIScrollView draw odd for the first time.
		// so, arrange active state few frames later
		GameSystem.ReserveDispatch(
			0.0f,
			new ArrangeActiveStateMessage(),
			null,
			null
		);
	}

	protected override void OnFinishPanelOuterTween()
	{
		base.OnFinishPanelOuterTween();
	}

	protected override bool ClosePanel()
	{
		// Returning false keeps this window open while the detail window is up, so Exit does
		// nothing until the detail closes.
		if (UIELayerManager.GetVisible("CollectionInfoUI"))
		{
			return false;
		}

		return base.ClosePanel();
	}

	[Handler("CollectionUI")]
	private void Handler_CollectionUIController_Layer_Enabled(UIELayerManager.Showed message)
	{
		if (message.isVisible)
		{
			Model.GameInfo.ViewedCollectionLv = 0;

			BeginPanelInnerTween(true, true, -1500f);

			// The costume tab is the starting tab on each opening.
			mToggle1_Nana.value = true;

			// Each +10000 here is undone by the -10000 in OnArrangeActiveState, so the two must
			// stay paired.
			mNanaContents.transform.localPosition = new Vector3(mNanaContents.transform.localPosition.x + 10000f, mNanaContents.transform.localPosition.y, mNanaContents.transform.localPosition.z);
			mNanaContents.SetActive(true);
			mCollectionContents.transform.localPosition = new Vector3(mCollectionContents.transform.localPosition.x + 10000f, mCollectionContents.transform.localPosition.y, mCollectionContents.transform.localPosition.z);
			mCollectionContents.SetActive(true);
			mStampContents.transform.localPosition = new Vector3(mStampContents.transform.localPosition.x + 10000f, mStampContents.transform.localPosition.y, mStampContents.transform.localPosition.z);
			mStampContents.SetActive(true);

			PrepareNanaCostumes();
			PrepareCollectionSets();
			PrepareStamps();

			// Lays out the stamp scroll view now that the cells exist. It then marks it with
			// RefreshReady so Update's IsRefreshReady check can lay it out again.
			mStampPanel.GetComponent<UIPanel>().Refresh();
			objectsInitializer.UpdateScrollView(mStampPanel, mStampGrid);
			objectsInitializer.RefreshReady(mStampPanel);

			// Cycling the panel's active state makes it rebuild, and clearing Done restarts the
			// per-frame UpdatePanel calls.
			mPanel.gameObject.SetActive(false);
			mPanel.gameObject.SetActive(true);
			objectsInitializer.Done = false;
		}
		else
		{
			// On hide, the stamp cells go back to the pool and every costume texture cached under
			// this panel is released.
			RemoveAllCells();

			backgroundController.RemoveCachedCostumes(panelName);
		}
	}

	[Handler("CollectionUI_Panel/Exit_Button")]
	private void Handler_CollectionUI_Panel_ExitButton(UIEEventDispatcher.Clicked message)
	{
		ClosePanel();
	}

	[Handler("CollectionUI_Panel/Toggle1_Nana")]
	private void Handler_CollectionUI_Panel_Toggle1_Nana(UIEEventDispatcher.StateChanged message)
	{
		if (message.isChecked)
		{
			costumePage.ShowCurrentPage();
			objectsInitializer.Done = false;
		}
	}

	[Handler("CollectionUI_Panel/Toggle2_Collection")]
	private void Handler_CollectionUI_Panel_Toggle2_Collection(UIEEventDispatcher.StateChanged message)
	{
		if (message.isChecked)
		{
			collectionSetPage.ShowCurrentPage();
			objectsInitializer.Done = false;
		}
	}

	[Handler("CollectionUI_Panel/Toggle3_Stamp")]
	private void Handler_CollectionUI_Panel_Toggle3_Stamp(UIEEventDispatcher.StateChanged message)
	{
		// The stamp tab has no pager, so only its scroll view is laid out again.
		if (message.isChecked)
		{
			objectsInitializer.UpdateScrollView(mStampPanel, mStampGrid);
		}
	}

	[Handler("CollectionUI_Panel/Collection")]
	private void Handler_CollectionUI_Panel_Collection_Clicked(UIEEventDispatcher.Clicked message)
	{
		// Property carries the dispatcher of the clicked cell; a cell without UICollectionCell is
		// ignored.
		UIEEventDispatcher tempUIEventDispatcher = message.Property as UIEEventDispatcher;
		UICollectionCell tempCollectionCell = tempUIEventDispatcher.GetComponent<UICollectionCell>();
		if (tempCollectionCell == null)
		{
			return;
		}

		CollectionInfoUIController.RequestCollectionInfoUI requestMessage = new CollectionInfoUIController.RequestCollectionInfoUI();
		requestMessage.CollectionType = CollectionInfoUIController.CollectionType.Souvenir;
		requestMessage.Souvenir = tempCollectionCell.collection;
		GameSystem.Dispatch(requestMessage);
	}

	[Handler("CollectionUI_Panel/Rewind_Button")]
	private void Handler_CollectionUI_Panel_CollectionSet_Rewind_Button(UIEEventDispatcher.Clicked message)
	{
		// When the collection contents are active the set pager acts; otherwise the costume pager
		// acts, including while the stamp tab is shown.
		if (mCollectionContents.activeSelf)
		{
			collectionSetPage.Rewind();
		}
		else
		{
			costumePage.Rewind();
		}

		objectsInitializer.Done = false;
	}

	[Handler("CollectionUI_Panel/Left_Button")]
	private void Handler_CollectionUI_Panel_CollectionSet_Left_Button(UIEEventDispatcher.Clicked message)
	{
		if (mCollectionContents.activeSelf)
		{
			collectionSetPage.Left();
		}
		else
		{
			costumePage.Left();
		}

		objectsInitializer.Done = false;
	}

	[Handler("CollectionUI_Panel/Right_Button")]
	private void Handler_CollectionUI_Panel_CollectionSet_Right_Button(UIEEventDispatcher.Clicked message)
	{
		if (mCollectionContents.activeSelf)
		{
			collectionSetPage.Right();
		}
		else
		{
			costumePage.Right();
		}

		objectsInitializer.Done = false;
	}

	[Handler("CollectionUI_Panel/Forward_Button")]
	private void Handler_CollectionUI_Panel_CollectionSet_Forward_Button(UIEEventDispatcher.Clicked message)
	{
		if (mCollectionContents.activeSelf)
		{
			collectionSetPage.Forward();
		}
		else
		{
			costumePage.Forward();
		}

		objectsInitializer.Done = false;
	}

	[Handler("CollectionUI_Panel/Nana")]
	private void Handler_CollectionUI_Panel_Nana_Clicked(UIEEventDispatcher.Clicked message)
	{
		UIEEventDispatcher tempUIEventDispatcher = message.Property as UIEEventDispatcher;
		UINanaCell tempNanaCell = tempUIEventDispatcher.GetComponent<UINanaCell>();
		if (tempNanaCell == null)
		{
			return;
		}

		CollectionInfoUIController.RequestCollectionInfoUI requestMessage = new CollectionInfoUIController.RequestCollectionInfoUI();
		requestMessage.CollectionType = CollectionInfoUIController.CollectionType.Costume;
		requestMessage.Nana = tempNanaCell.Nana;
		GameSystem.Dispatch(requestMessage);
	}

	private void PrepareStamps()
	{
		Transform transform = mStampGrid.transform;

		// AddStamps reseeds the global generator once per cell, so the seed is saved here and
		// restored after both lists.
		int seed = UnityEngine.Random.seed;

		if (GameSystem.Config.GetBool("SideStage"))
		{
			// Side cities are added first, converted to a List<City> for AddStamps.
			AddStamps(Model.Data.sideCityTable.Cast<WaterToss.GameData.City>().ToList<City>(), ref transform);
		}

		AddStamps(Model.Data.cityTable, ref transform);

		UnityEngine.Random.seed = seed;

		objectsInitializer.UpdateScrollView(mStampPanel, mStampGrid);
	}

	/// <summary>
	/// Walks the list from last to first, so stampCount numbers the newest cleared stage as 1. Only
	/// cities with a stamp that the player has cleared get one.
	/// </summary>
	private void AddStamps(List<City> cities, ref Transform transform)
	{
		// Both counters restart on each call, so the side list and the main list each number their
		// stamps from 1.
		int stampCount = 0;
		int lastIndex = -1;

		for (int index = cities.Count - 1; 0 <= index; index -= 1)
		{
			City city = cities[index];

			// Only cities whose stage number passes IsSideStageNumber and has been cleared get a
			// cell.
			if (Model.Data.IsSideStageNumber(city.stageNumber) == false)
			{
				continue;
			}

			if (Model.GameInfo.IsClearedStage(city.stageNumber) == false)
			{
				continue;
			}

			++stampCount;
			GameObject cellObject = CreateCellObject("Collection_Stamp_Cell", "CollectionUIController.InitStamps()");
			if (cellObject == null)
			{
				Debug.Log("CollectionUIController - InitStamps >> No Instances");
				// When the pool gives no object, stamps stop being added; cells added so far stay.
				break;
			}

			UIStampCell cell = cellObject.GetComponent<UIStampCell>();
			cell.transform.parent = transform;
			cell.transform.localScale = Vector3.one;
			cell.transform.localPosition = Vector3.zero;
			// Pads the name to four digits, so stage 7 becomes "0007".
			cell.transform.name = string.Format("{0:0000}", city.stageNumber);

			// True only for the last city in the list, and it is passed inverted to SetStampInfo.
			bool arriveByTram = index == 0;

			cellObject.SetActive(true);

			// An int's GetHashCode is the int itself. For example, index 5 gives 5 + 0 = 5, then 5
			// ^ 80 = 85, then 85 ^ 0 = 85, giving seed 85. The seed depends only on the index, so
			// each opening draws the same values.
			int hashCode = index.GetHashCode();
			hashCode += hashCode >> 6;
			hashCode ^= hashCode << 4;
			hashCode ^= index >> 7;
			UnityEngine.Random.seed = hashCode;
			int random = UnityEngine.Random.Range(0, 4);
			// Prevents two consecutive stamps from getting the same value. For example, last 2
			// with a roll of 2 becomes 3, and last 3 with a roll of 3 becomes 0.
			if (lastIndex == random)
			{
				lastIndex = (random + 1) % kStampPerLine;
			}
			else
			{
				lastIndex = random;
			}

			cell.SetStampInfo(stampCount, city, lastIndex, arriveByTram == false);
			stampCells.Add(cell);
		}
	}

	private void PrepareCollectionSets()
	{
	}

	private void PrepareNanaCostumes()
	{
		costumePage.ShowCurrentPage();
	}

	private void RemoveAllCells()
	{
		// Only stamp cells are returned here; the two pagers manage their own cells.
		for (int index = 0; index < stampCells.Count; ++index)
		{
			DestroyCellObject(stampCells[index].gameObject);
		}

		stampCells.Clear();
	}

	[Handler]
	public void OnArrangeActiveState(ArrangeActiveStateMessage message)
	{
		// Each content is made active only if its toggle is on, then shifted back by the 10000
		// units added on show.
		mNanaContents.SetActive(mToggle1_Nana.value);
		mNanaContents.transform.localPosition = new Vector3(mNanaContents.transform.localPosition.x - 10000f, mNanaContents.transform.localPosition.y, mNanaContents.transform.localPosition.z);

		mCollectionContents.SetActive(mToggle2_Collection.value);
		mCollectionContents.transform.localPosition = new Vector3(mCollectionContents.transform.localPosition.x - 10000f, mCollectionContents.transform.localPosition.y, mCollectionContents.transform.localPosition.z);

		mStampContents.SetActive(mToggle3_Stamp.value);
		mStampContents.transform.localPosition = new Vector3(mStampContents.transform.localPosition.x - 10000f, mStampContents.transform.localPosition.y, mStampContents.transform.localPosition.z);
	}
}
