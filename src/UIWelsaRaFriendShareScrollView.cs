/*
 * Lists WelsaRa users to share with, sorted by nickname, and stamps each user who is in the sent
 * list or was shared with inside the day window. SetData supplies the users and the IDs already
 * sent, and it must run before the refresh, because GetItemCount and LinkScrollItems read users by
 * index.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WaterToss;

public class UIWelsaRaFriendShareScrollView : UIBaseScrollView {

    private List<WelsaRaController.User> users;
    private ReadOnlyCollection<string> sentUserIds;
    private List<string> checkedUserIds;

    private string textEmpty = string.Empty;

	public UIWelsaRaFriendShareScrollView() {
	}

    public class ScrollItem : UIBaseScrollView.BaseScrollItem {
        public WelsaRaController.User user;
    }

    protected override void ConfigureCell(BaseScrollItem i_cellData) {
        UIWelsaRaFriendShareCustomCell customCell = i_cellData.uiBaseCustomCell as UIWelsaRaFriendShareCustomCell;
        ScrollItem item = i_cellData as ScrollItem;

        if (customCell != null) {
            customCell.user = item.user;

            customCell.textAreaName.text = this.textEmpty;

            // 배경 텍스쳐 & 기본 텍스쳐 & 기본 프로필 UI 설정
            customCell.UpdateLoadedImage(item.user.GetProfileTexture());
            // The stamp is hidden first; every path below then calls ShowState at least once,
            // which sets the button, progress and stamp objects again on a reused row.
            customCell.stamp.gameObject.SetActive(false);

            // Stamped when the user is in the sent list. The time check below keeps this stamp.
            if (this.sentUserIds.Contains(customCell.user.Id)) {
                customCell.ShowState(UIWelsaRaFriendShareCustomCell.State.Stamp);
            }

            // 하트 신청 버튼 설정
            DateTime sendTime = Model.UserInfo.GetWelsaRaShareSentTime(customCell.user.Id);
            // Whole minutes since the last share, truncated by the cast; a value below
            // Model.ServerInfo.DayMinutes stamps the row.
            int dt = (int)DateTime.UtcNow.Subtract(sendTime).TotalMinutes;

            if (dt < Model.ServerInfo.DayMinutes) {
                customCell.ShowState(UIWelsaRaFriendShareCustomCell.State.Stamp);
            } else if (!this.sentUserIds.Contains(customCell.user.Id)) {
                customCell.ShowState(UIWelsaRaFriendShareCustomCell.State.Button);
            }
            
            customCell.ShowSeperateCellLine(ScrollItems[0] != i_cellData);
        }
    }

    protected override GameObject InstantiateCell() {
        return Melvezo.Repository.Instantiate("WelsaRaFriendShareList_Cell");
    }

    protected override BaseScrollItem InstantiateScrollItem() {
        return new ScrollItem();
    }

    protected override void LinkScrollItems() {
        for (int i = 0; i < ScrollItems.Count; i++) {
            ScrollItem scrollItem = ScrollItems[i] as ScrollItem;
            if (scrollItem != null) {
                scrollItem.user = this.users[i];
            }
        }
    }

    protected override IComparer<BaseScrollItem> SortComparer() {
        return new Comparer();
    }

    protected override int GetItemCount() {
        return this.users.Count;
    }

    public void SetData(List<WelsaRaController.User> i_users, ReadOnlyCollection<string> i_sentUserIds) {
        this.users = i_users;
        this.sentUserIds = i_sentUserIds;

        // Loaded once here and copied into each row's area label in ConfigureCell.
        this.textEmpty = Model.Localization.Format(4013233925u);
    }

    public class Comparer : IComparer<BaseScrollItem> {
        int IComparer<BaseScrollItem>.Compare(BaseScrollItem a, BaseScrollItem b) {
            ScrollItem first = a as ScrollItem;
            ScrollItem second = b as ScrollItem;

            // Uses plain string CompareTo, so the order follows the current culture's string
            // comparison.
            return first.user.Nickname.CompareTo(second.user.Nickname);
        }
    }
}
