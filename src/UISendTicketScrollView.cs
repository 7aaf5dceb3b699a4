/*
 * Lists friends for either sending hearts or requesting permits, and decides per row whether to
 * show the action button or a stamp. SetData stores the friends, the friends already served, the
 * mode and, for permits, the IDs already asked; it must run before the view is refreshed, because
 * GetItemCount and LinkScrollItems read the friends list. Rows are bound to friends by index and,
 * in both modes, sorted by the time a heart was last sent, oldest first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WaterToss;

public class UISendTicketScrollView : UIBaseScrollView {

    private List<Person> friends;
    /// <summary>
    /// Checked with Contains in ConfigureCell; membership here wins over the mode-specific checks
    /// and always shows the stamp.
    /// </summary>
    private ReadOnlyCollection<Person> sendTicketedFriend;
    private SendTicketUIController.Type m_type;
    
    /// <summary>
    /// 허가요청 보낸 유저 ID List 
    /// </summary>
    private List<string> requestedPermissionIDs;
    
    
    /// <summary>
    /// SetData loads only the text for the active mode; the other field keeps its earlier value,
    /// which is empty until first loaded.
    /// </summary>
    private string textFailSend = string.Empty;
    private string textFailReqPmn = string.Empty;
    
    public class ScrollItem : UIBaseScrollView.BaseScrollItem {
        public Person person;
    }

	public UISendTicketScrollView() {
	}
	
    protected override void ConfigureCell(BaseScrollItem i_cellData) {
        UISendTicketListCustomCell customCell = i_cellData.uiBaseCustomCell as UISendTicketListCustomCell;
        ScrollItem item = i_cellData as ScrollItem;

        if (customCell != null) {
            customCell.type = m_type;
            customCell.Person = item.person;
            
            customCell.buttonLabel.text = textFailSend;
            customCell.progressLabel.text = textFailReqPmn;

            // 이미지 로딩중 상태 비활성
            customCell.UpdateLoadedImage(item.person.GetProfileTexture());
            // All three state objects are hidden first, so a reused row starts blank before
            // ShowState picks one.
            customCell.buttonSend.gameObject.SetActive(false);
            customCell.buttonClaim.gameObject.SetActive(false);
            customCell.stampSprite.gameObject.SetActive(false);

            // 하트 보내기
            if (sendTicketedFriend.Contains(customCell.Person)) {
                customCell.ShowState(UISendTicketListCustomCell.State.Stamp);
            }
            else if (m_type == SendTicketUIController.Type.Heart) {
                var sendTime = Model.UserInfo.GetHeartSentTime(customCell.Person.Id);
                
                // Whole minutes since the last heart; a heart can be sent again once
                // Model.ServerInfo.DayMinutes has passed.
                int dt = (int)DateTime.UtcNow.Subtract(sendTime).TotalMinutes;

                // The cast truncates, so 59.9 minutes counts as 59; the button appears only once
                // the whole-minute count reaches DayMinutes.
                if (dt < Model.ServerInfo.DayMinutes) {
                    customCell.ShowState(UISendTicketListCustomCell.State.Stamp);
                }
                else {
                    customCell.ShowState(UISendTicketListCustomCell.State.Button);
                }
            }
            // 허가권 요청
            else if (m_type == SendTicketUIController.Type.Permits)
            {
                // A null list, which SetData stores in heart mode, is treated like a list without
                // this friend, so the request button shows.
                if (requestedPermissionIDs == null)
                {
                    customCell.ShowState(UISendTicketListCustomCell.State.Button);
                }
                else if (!requestedPermissionIDs.Contains(customCell.Person.Id))
                {
                    customCell.ShowState(UISendTicketListCustomCell.State.Button);
                }
                else
                {
                    customCell.ShowState(UISendTicketListCustomCell.State.Stamp);
                }
            }

            // The first item in sorted order hides its separator line; every other row shows it.
            customCell.ShowSeperateCellLine(ScrollItems[0] != i_cellData);
        }
    }

    protected override GameObject InstantiateCell() {
        return Melvezo.Repository.Instantiate("SendTicketList_Cell");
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

    public void SetData(List<Person> i_friends, ReadOnlyCollection<Person> i_sendTicketedFriend, SendTicketUIController.Type type, List<string> i_requestedPermissionIDs) {
        this.friends = i_friends;
        this.sendTicketedFriend = i_sendTicketedFriend;
        this.m_type = type;

        // Any type other than Heart is handled as the permit mode.
        if (m_type == SendTicketUIController.Type.Heart) {
            this.textFailSend = Model.Localization.Format(3269716198u);
            this.requestedPermissionIDs = null;
        } else {         // ticket.Type.Permits
            this.textFailReqPmn = Model.Localization.Format(2860931561u);
            this.requestedPermissionIDs = i_requestedPermissionIDs;
        }
    }

    public class Comparer : IComparer<BaseScrollItem> {

        int IComparer<BaseScrollItem>.Compare(BaseScrollItem a, BaseScrollItem b) {
            ScrollItem first = a as ScrollItem;
            ScrollItem second = b as ScrollItem;

            // Ascending by last heart time, so friends who got a heart longest ago come first;
            // permit mode uses the same order.
            return Model.UserInfo.GetHeartSentTime(first.person.Id).CompareTo(Model.UserInfo.GetHeartSentTime(second.person.Id));
        }
    }
}
