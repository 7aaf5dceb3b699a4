using System;
using System.Collections.Generic;
using UnityEngine;
using WaterToss;

/// <summary>
/// List of friends showing name and profile picture, sorted by the time a heart was last sent to each.
/// </summary>
public class UIFriendScrollView : UIBaseScrollView {

    List<Person> friends;

    private string textFailKakaoName = String.Empty;

	public UIFriendScrollView() {
	}
	
    public class ScrollItem : UIBaseScrollView.BaseScrollItem {
        public Person person;
    }

    protected override void ConfigureCell(BaseScrollItem i_cellData) {
        WaterToss.UIFriendListCustomCell customCell = i_cellData.uiBaseCustomCell as WaterToss.UIFriendListCustomCell;
        ScrollItem item = i_cellData as ScrollItem;
        
        if (customCell != null) {
            customCell.Person = item.person;
            
            // The Person setter writes the name label; the second label gets the localized text
            // loaded in SetData.
            customCell.lblChatWarningPlayer.text = this.textFailKakaoName;
            
            customCell.UpdateLoadedImage(item.person.GetProfileTexture());

            customCell.ShowSeperateCellLine(ScrollItems[0] != i_cellData);
        }
    }

    protected override GameObject InstantiateCell() {
        return Melvezo.Repository.Instantiate("FriendList_Cell");
    }

    protected override BaseScrollItem InstantiateScrollItem() {
        return new ScrollItem();
    }

    protected override void LinkScrollItems() {
        for (int i = 0; i < ScrollItems.Count; i++) {
            ScrollItem scrollItem = ScrollItems[i] as ScrollItem;
            if (scrollItem != null) {
                scrollItem.person = this.friends[i];
            }
        }
    }

    protected override IComparer<BaseScrollItem> SortComparer() {
        return new Comparer();
    }

    protected override int GetItemCount() {
        return this.friends.Count;
    }

    public void SetData(List<Person> i_friends) {
        this.friends = i_friends;

        // Must run before RefreshScrollView, because the item count and the bindings read friends.
        this.textFailKakaoName = Model.Localization.Format(1580303u);
    }

    public class Comparer : IComparer<BaseScrollItem> 
    {
        int IComparer<BaseScrollItem>.Compare(BaseScrollItem a, BaseScrollItem b) 
        {
            ScrollItem first = a as ScrollItem;
            ScrollItem second = b as ScrollItem;

            // Ascending, so the friend whose last heart is oldest comes first.
            return Model.UserInfo.GetHeartSentTime(first.person.Id).CompareTo(Model.UserInfo.GetHeartSentTime(second.person.Id));
        }
    }
}
