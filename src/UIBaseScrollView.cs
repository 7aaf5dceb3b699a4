using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for recycled scroll lists: every item gets a data entry, but at most m_totalCount real row
/// objects are kept, the rest are given empty GameObjects and rows are swapped between entries
/// while scrolling.
/// </summary>
public abstract class UIBaseScrollView {
    /// <summary>
    /// 대상 스크롤뷰
    /// </summary>
    protected UIScrollView m_scrollView;

    /// <summary>
    /// 대상 스크롤뷰 패널
    /// </summary>
    protected UIPanel m_panel;

    /// <summary>
    /// 대상 스크롤뷰 Transform
    /// </summary>
    protected Transform m_scrollViewTransform;

    /// <summary>
    /// 대상 스크롤뷰 그리드
    /// </summary>
    protected UIGrid m_grid;

    /// <summary>
    /// 대상 스크롤뷰 마스크
    /// </summary>
    protected UIWidget m_mask;

    /// <summary>
    /// 활성화된 아이템 개수
    /// </summary>
    protected int m_activeCount;

    /// <summary>
    /// 전체 아이템 개수
    /// </summary>
    protected int m_totalCount = 12;

    /// <summary>
    /// 정렬할 아이템들
    /// </summary>
    private List<BaseScrollItem> m_items = new List<BaseScrollItem>();

    /// <summary>
    /// 사용할 스크롤 셀들의 데이터
    /// </summary>
    private List<GameObject> m_cellList = new List<GameObject>();   // 사용할 셀들의 데이터

    /// <summary>
    /// 사용하지 않는 스크롤 셀들의 데이터 
    /// </summary>
    private List<GameObject> m_emptyCellList = new List<GameObject>();     // 사용하지 않는 셀들의 데이터 
    
    /// <summary>
    /// Scroll view Y position saved by the last UpdateScroll; RepositionScrollItems measures item
    /// positions against it.
    /// </summary>
    private float m_previousOffsetY;
    /// <summary>
    /// Half the parent's local Y with its sign flipped; used as the grid's reference origin in the
    /// visibility test.
    /// </summary>
    private float m_halfGridHeight;

    public List<BaseScrollItem> ScrollItems {
        get {
            return m_items;
        }
    }

    public virtual void Init(UIScrollView i_scrollView, UIPanel i_panel, UIGrid i_grid, UIWidget i_mask) {
        m_scrollView = i_scrollView;
        m_panel = i_panel;
        m_scrollViewTransform = i_scrollView.transform;
        m_grid = i_grid;
        m_mask = i_mask;
        // Enough rows to fill the clip height plus four spare, two above and two below. Example:
        // clip 600 and cell 100 gives 6 + 4 = 10 rows.
        m_totalCount = Mathf.CeilToInt(m_panel.finalClipRegion.w / m_grid.cellHeight) + 4;  // +4 상,하 사이드 두 셀씩 더 생성하여 퀄리티 높임
        // Depends on the mask having a parent; a mask at the scene root would fail here.
        m_halfGridHeight = -(i_mask.transform.parent.transform.localPosition.y / 2);
    }

    /// <summary>
    /// Destroys both the real rows and the empty placeholders, then forgets every item, so
    /// RefreshScrollView must run again before the list is used.
    /// </summary>
    public virtual void Clear() {
        // Action

        // 모든 오브젝트를 파괴
        for (int i = 0; i < m_cellList.Count; i++) {
            UnityEngine.Object.Destroy(m_cellList[i]);
        }

        for (int i = 0; i < m_emptyCellList.Count; i++) {
            UnityEngine.Object.Destroy(m_emptyCellList[i]);
        }

        // List 초기화
        m_cellList.Clear();
        m_emptyCellList.Clear();
        m_items.Clear();
    }

    /// <summary>
    /// 사용하지 않는 상위 셀(보이지 않는 셀)이 생성된 소분류 정보를 갱신한다.
    /// </summary>
    public void RefreshScrollView() {
        // Action
        PrepareCells();

        // Separate cursors into the real-row list and the placeholder list; together they hand out
        // exactly one object per item.
        int emptyCount = 0;
        int cellCount = 0;

        Transform gridTransform = m_grid.transform;
        for (int index = 0; index < m_items.Count; index++) {
            BaseScrollItem itemData = m_items[index];

            // The first m_totalCount - 1 items and the last item get real rows, the middle ones
            // get placeholders. The last item keeps a real row so the grid can size the full
            // content. PrepareCells made exactly m_totalCount real rows to match this split.
            if (index < m_totalCount - 1 || index == (m_items.Count - 1)) {    // 인접한 아래셀과 마지막 셀은 셀을 할당한다.
                AllocateCell(itemData, m_cellList[cellCount++]);
            }
            else {
                AllocateCell(itemData, m_emptyCellList[emptyCount++]);
            }

            // Configure after allocating, because ConfigureCell reads uiBaseCustomCell, which
            // AllocateCell sets.
            ConfigureCell(itemData);

            GameObject cellGameObject = itemData.cellObject;

            cellGameObject.SetActive(true);

            Transform cachedTransform = cellGameObject.transform;

            // Reparenting resets the local scale and position, so it is done only for objects that
            // are not yet under the grid.
            if (cachedTransform.parent != gridTransform) {             // 원래 그리드 밑에 있는 아이템들이었던 경우에는 부모 transform 을 변경할 필요가 없다.
                cachedTransform.parent = gridTransform;
                cachedTransform.localScale = Vector3.one;
                cachedTransform.localPosition = Vector3.zero;
            }
        }

        m_panel.Refresh();
        m_panel.SetDirty();

        // Matches the value RepositionScrollItems computes when nothing has scrolled past the
        // first slot.
        m_activeCount = 1;
    }

    /// <summary>
    /// 스크롤을 했는지 확인한다.
    /// </summary>
    /// <returns></returns>
    public bool Scrolled() {
        // Check
        // 스크롤을 했을때 (스크롤뷰 오브젝트의 위치 값이 바뀐 경우)
        // 실시간으로 위치 값이 바뀌고 있는 관성 드래그중에만 
        if (m_previousOffsetY != m_scrollViewTransform.localPosition.y || m_scrollView.currentMomentum != Vector3.zero) {      // 스크롤을 했을때 (스크롤뷰 오브젝트의 위치 값이 바뀐 경우)
            // Also true while momentum is left, even in a frame where the position did not change.
            return true;
        }

        return false;
    }

    /// <summary>
    /// 스크롤 했을 때, 스크롤 갱신을 한다.
    /// </summary>
    public void UpdateScroll() {
        // Logic
        // 스크롤 했을 때, 스크롤 갱신을 한다.
        if (Scrolled()) {
            // The position is stored after Scrolled has compared it, and before the reposition
            // that measures against it.
            m_previousOffsetY = m_scrollViewTransform.localPosition.y;
            RepositionScrollItems();
        }
    }

    /// <summary>
    /// Moves real rows onto the items that are now near the mask and placeholders onto the ones
    /// that moved off it, by swapping cell objects between item pairs.
    /// </summary>
    public void RepositionScrollItems() {
        // Check
        if (m_items.Count <= m_totalCount) {
            // With no more items than real rows every item already has a real row, so there is
            // nothing to swap.
            return;
        }

        // Logic
        float halfCellHeight = m_grid.cellHeight * 0.5f;
        // One extra cell height added to the mask half, so rows change one cell before they come
        // into view.
        float halfMaskHeight = m_mask.height * 0.5f + m_grid.cellHeight;

        int activeCount = 1;

        // Finds the first item whose span, measured from the saved scroll offset, contains the
        // threshold; that index becomes the first row of the real window.
        for (int i = 1; i < m_items.Count - 1; i++) {       // 인접한 셀과 마지막 셀은 체크하지 않는다. (처음셀과 마지막셀)
            float valueY = m_halfGridHeight + m_previousOffsetY - (m_grid.cellHeight * i);
            float upY = valueY + halfCellHeight;
            float downY = valueY - halfCellHeight;

            if (downY <= halfMaskHeight && halfMaskHeight <= upY) {
                activeCount = i;
                break;
            }
        }
                
        // 실제 셀의 개수보다 더 커지는 순간 
        //ex) 18개 셀에서 17, 16, 15..10셀 까지가 127.5가 지나면 count가 19가되어 범위를 벗어나므로 보정해준다.
        activeCount = Mathf.Min(activeCount, m_items.Count - (m_totalCount - 1));

        // 현재 열린 최상위 셀과 추출된 셀이 같으면 정렬하지 않는다.
        if (m_activeCount == activeCount) {
            return;
        }

        // 셀 교체 
        // Make

        /// 스와핑 숫자 구하기
        int swapNum = 0;
        // The block of items that currently hold real rows and will give them up.
        int originIndex = 1;     // 옮겨질 셀의 데이터 리스트 인덱스값   - 연속된 데이터인 originIndex 에 따라서 셀을 교체해준다.
        // The block of items that currently hold placeholders and will take the real rows.
        int swapIndex = 1;       // 옮겨갈 셀의 데이터 리스트 인덱스값   - 연속된 데이터인 swapIndex 에 따라서 셀을 교체해준다.

        // 실제 셀의 개수(totalCount -2)의 범위를 넘어서지 않도록 NUM을 설정해준다.

        // 하강시 (16 -> 17, 18)
            // m_items.Count - (m_totalCount - 1) 체크로  17.18 범위를 넘어서지않도록 제한두고, 5개만큼만 (totalCount -2=> 지금열린5셀제외 비활성화된 셀5개) 만큼만 교체시킨다.
            // 17, 18을 넘어가지 9,10 -> 13, 14 인덱스의 셀을 불러와 끝에 새로 붙이는 것이므로,
        // 상승시 (17, 18 -> 16)
            // 13, 14 -> 9, 10

        if (m_activeCount <= activeCount) {
            // Scrolling down: the top rows of the old window move to the bottom of the new one.
            // The swap count is capped at m_totalCount - 2, the size of the swappable window.
            swapNum = Mathf.Min(activeCount - m_activeCount, m_totalCount - 2);
            originIndex = m_activeCount;
            swapIndex = activeCount + (m_totalCount - 2) - swapNum;
        }
        else {
            // Scrolling up: the mirror case, with the bottom rows of the old window moving to the
            // top of the new one.
            swapNum = Mathf.Min(m_activeCount - activeCount, m_totalCount - 2);
            originIndex = m_activeCount + (m_totalCount - 2) - swapNum;
            swapIndex = activeCount;
        }

        // Each item pair trades cell objects. Only the item that gained a real row is
        // reconfigured; the placeholder needs no content.
        for (int i = 0; i < swapNum; i++) {
            BaseScrollItem originItemData = m_items[originIndex + i];
            BaseScrollItem swapItemData = m_items[swapIndex + i];

            GameObject swapObject = swapItemData.cellObject;
            AllocateCell(swapItemData, originItemData.cellObject);
            AllocateCell(originItemData, swapObject);

            ConfigureCell(swapItemData);
        }

        // action
        m_activeCount = activeCount;
        // Makes NGUI lay out the renamed children again; rows are sorted by the names set in
        // AllocateCell.
        m_grid.sorted = true;
        m_grid.Reposition();

        m_panel.Refresh();
        m_panel.SetDirty();
    }

    /// <summary>
    /// Renames the object after the item, so the grid's name sort keeps the display order. A
    /// placeholder returns null from GetComponent, so uiBaseCustomCell is null for it.
    /// </summary>
    protected void AllocateCell(BaseScrollItem i_scrollItemData, GameObject i_cellObj) {
        i_scrollItemData.cellObject = i_cellObj;
        i_scrollItemData.cellObject.name = i_scrollItemData.itemName;
        i_scrollItemData.uiBaseCustomCell = i_cellObj.GetComponent<WaterToss.UIBaseCustomCell>();
    }

    /// <summary>
    /// Real rows are capped at m_totalCount and every item beyond that gets a placeholder, so there
    /// is exactly one object per item.
    /// </summary>
    protected void PrepareCells() {
        int itemCount = this.GetItemCount();

        int prepareCells = Mathf.Min(itemCount, m_totalCount);
        this.PrepareCell(prepareCells);
        
        int prepareEmptyCells = itemCount - prepareCells;
        this.PrepareEmptyCell(prepareEmptyCells);

        this.PrepareScrollItem(itemCount);
    }

    /// <summary>
    /// Grows or shrinks the real row pool to i_count. Surplus rows are destroyed and removed from
    /// the back.
    /// </summary>
    protected void PrepareCell(int i_count) {
        // Check
        if (m_cellList.Count > i_count) {
            for (int i = m_cellList.Count - 1; i >= i_count; i--) {
                UnityEngine.Object.Destroy(m_cellList[i]);
                m_cellList.RemoveAt(i);
            }
        }
        // 인스턴스 생성
        else {
            for (int i = m_cellList.Count; i < i_count; i++) {
                GameObject cell = InstantiateCell();
                m_cellList.Add(cell);
            }
        }
    }

    /// <summary>
    /// null 셀을 준비한다.
    /// </summary>
    /// <param name="i_count"></param>
    protected void PrepareEmptyCell(int i_count) {
        // Check
        if (m_emptyCellList.Count > i_count) {
            for (int i = m_emptyCellList.Count - 1; i >= i_count; i--) {
                UnityEngine.Object.Destroy(m_emptyCellList[i]);
                m_emptyCellList.RemoveAt(i);
            }
        }
        // 빈 껍데기 새로 생성 (빈 GameObject)
        else {
            for (int i = m_emptyCellList.Count; i < i_count; i++) {
                m_emptyCellList.Add(new GameObject());
            }
        }
    }

    /// <summary>
    /// Resizes the item list, binds the data, sorts it, and then names every item by its sorted
    /// index.
    /// </summary>
    protected void PrepareScrollItem(int i_count) {
        // Check
        if (m_items.Count > i_count) {
            for (int i = m_items.Count - 1; i >= i_count; i--) {
                m_items.RemoveAt(i);
            }
        }
        // Make
        else {
            for (int i = m_items.Count; i < i_count; i++) {
                m_items.Add(InstantiateScrollItem());
            }
        }

        // Binding goes by index and must run before the sort, since the sort reorders items by
        // their bound data.
        LinkScrollItems();
        m_items.Sort(this.SortComparer());

        for (int i = 0; i < m_items.Count; i++) {
            // Four-digit zero-padded names so the name order matches the index order, for example
            // 7 becomes "0007". This holds only up to 9999 items.
            m_items[i].itemName = String.Format("{0:0000}", i);
        }
    }

    /// <summary>
    /// 아이템 갯수
    /// </summary>
    /// <returns></returns>
    abstract protected int GetItemCount();

    /// <summary>
    /// 셀을 설정한다.
    /// </summary>
    abstract protected void ConfigureCell(UIBaseScrollView.BaseScrollItem i_cellData);

    /// <summary>
    /// 스크롤 셀 인스턴스를 생성한다.
    /// </summary>
    /// <returns></returns>
    abstract protected GameObject InstantiateCell();

    abstract protected UIBaseScrollView.BaseScrollItem InstantiateScrollItem();

    abstract protected void LinkScrollItems();

    abstract protected IComparer<UIBaseScrollView.BaseScrollItem> SortComparer();

    /// <summary>
    /// Ties one data entry to the object currently showing it, which is either a real row or a
    /// placeholder.
    /// </summary>
    public class BaseScrollItem {
        public String itemName; // 아이템 이름
        public GameObject cellObject;
        public WaterToss.UIBaseCustomCell uiBaseCustomCell;
    }
}
