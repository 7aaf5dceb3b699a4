/*
 * Walks a list and calls UpdateInClipArea on each element that is a UIBaseCustomCell, skipping all
 * others. It does this only once both the scroll view and the grid properties are assigned;
 * otherwise it logs a warning and returns without touching the list.
 */
using System.Collections.Generic;
using UnityEngine;
using WaterToss;

public class ClipAreaChecker
{
  private UIScrollView _scrollView = null;
  public UIScrollView uiScrollView { get { return _scrollView; } set { _scrollView = value; } }

  private UIGrid _grid = null;
  public UIGrid uiGrid { get { return _grid; } set { _grid = value; } }

  private Vector3 _gridInitialPosition;
  public Vector3 initialPosition { get { return _gridInitialPosition; } set { _gridInitialPosition = value; } }
  
  public void UpdateInClipArea<T>(List<T> list)
  {
    if (uiScrollView == null)
    {
      Debug.LogWarning("ClipAreaChecker - ScrollView Is Null!");
      return;
    }
    if (uiGrid == null)
    {
      Debug.LogWarning("ClipAreaChecker - Grid Is Null!");
      return;
    }

    for (int i = 0; i < list.Count; i++)
    {
      UIBaseCustomCell baseCell = list[i] as UIBaseCustomCell;
      if (baseCell != null)
      {
        baseCell.UpdateInClipArea();
      }
    }
  }
}
