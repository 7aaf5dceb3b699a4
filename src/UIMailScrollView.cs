/*
 * Shows the player's mails from Model.UserInfo.Mails in the recycling scroll list, one row per
 * mail, and tracks which mails are checked. LinkScrollItems binds items to mails by index,
 * Comparer sorts them, and ConfigureCell fills each row according to the mail's type. The checked
 * set lives in checkedMails and outlives row reuse, so ConfigureCell, CheckAll, UncheckAll and
 * Check all read or write it. The five-argument Init must run before rows are configured, since
 * permit mails need the map controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WaterToss;

public class UIMailScrollView : UIBaseScrollView {

    /// <summary>
    /// Set only by the five-argument Init; ConfigureCell uses it to look up the stage of a permit
    /// request mail.
    /// </summary>
    private MapController m_mapController;

    /// <summary>
    /// Used as a set: only the keys matter, each stored value is true, and CheckedMails returns a
    /// copy of the keys.
    /// </summary>
    private Dictionary<Mail, bool> checkedMails = new Dictionary<Mail, bool>();

	public UIMailScrollView() {
	}
	
    public class ScrollItem : UIBaseScrollView.BaseScrollItem {
        public Mail mail;
    }

    public void Init(UIScrollView i_scrollView, UIPanel i_panel, UIGrid i_grid, UIWidget i_mask, MapController i_mapController) {
        base.Init(i_scrollView, i_panel, i_grid, i_mask);

        m_mapController = i_mapController;
    }

    public override void Clear() {
        base.Clear();

        // base.Clear has already emptied ScrollItems, so this call only ends up emptying
        // checkedMails.
        this.UncheckAll();
    }

    protected override void ConfigureCell(BaseScrollItem i_cellData) {
        // Null when the row is one of the plain GameObjects made by PrepareEmptyCell, which carry
        // no custom cell component; such rows are skipped.
        WaterToss.UITicketListCustomCell customCell = i_cellData.uiBaseCustomCell as WaterToss.UITicketListCustomCell;
        ScrollItem item = i_cellData as ScrollItem;

        if (customCell != null) {
            Mail mail = item.mail;

            HeartMail heartMail = mail as HeartMail;
            PermitRequestMail permitMail = mail as PermitRequestMail;
            MessageMail messageMail = mail as MessageMail;

            // At most one branch runs; a mail of none of these three types gets no type-specific
            // content.
            if (heartMail != null) {
                customCell.SetHeartMail(heartMail);
            }
            else if (permitMail != null) {
                MapController.Stage stage = m_mapController.GetStage(permitMail.requestStage);
                customCell.SetPermitRequestMail(permitMail, stage, permitMail.requestStage);
            }
            else if (messageMail != null) {
                customCell.SetMessageMail(messageMail);
            }
            
            // 프로필 이미지 갱신
            if (item.mail.sender != null) {
                customCell.UpdateLoadedImage(item.mail.sender.GetProfileTexture());
            }

            customCell.ShowSeperateCellLine(ScrollItems[0] != i_cellData);
            
            // The check box is always set from checkedMails, because a reused row may still show
            // the state of another mail.
            if (checkedMails.ContainsKey(mail)) {
                customCell.Toggle_Toggle.value = true;
            }
            else {
                customCell.Toggle_Toggle.value = false;
            }
        }
    }

    protected override GameObject InstantiateCell() {
        return Melvezo.Repository.Instantiate("TicketList_Cell");
    }

    protected override BaseScrollItem InstantiateScrollItem() {
        return new ScrollItem();
    }

    protected override void LinkScrollItems() {
        // Binds items to Model.UserInfo.Mails by index; the count comes from the same list in
        // GetItemCount.
        List<Mail> mails = Model.UserInfo.Mails;

        for (int i = 0; i < ScrollItems.Count; i++) {
            ScrollItem scrollItem = ScrollItems[i] as ScrollItem;
            if (scrollItem != null) {
                scrollItem.mail = mails[i];
            }
        }
    }

    protected override IComparer<BaseScrollItem> SortComparer() {
        return new Comparer();
    }

    protected override int GetItemCount() {
        return Model.UserInfo.Mails.Count;
    }

    public List<Mail> CheckedMails() {
        return new List<Mail>(this.checkedMails.Keys);
    }

    public void CheckAll() {

        // The foreach casts each item to ScrollItem, which holds because InstantiateScrollItem
        // only creates that type; every mail is added to the set even when its row has no toggle.
        foreach (ScrollItem item in ScrollItems) {

            var cell = item.uiBaseCustomCell as WaterToss.UITicketListCustomCell;

            if (cell != null) {
                cell.Toggle_Toggle.value = true;
            }

            this.Check(item.mail, true);
        }
    }

    public void UncheckAll() {
        foreach (ScrollItem item in ScrollItems) {
            var cell = item.uiBaseCustomCell as WaterToss.UITicketListCustomCell;

            if (cell != null) {
                cell.Toggle_Toggle.value = false;
            }
        }

        // Cleared after the loop, so the visible toggles and the set end up unchecked together.
        this.checkedMails.Clear();
    }

    public void Check(Mail i_mail, bool isCheck) {

        if (i_mail == null) {
            return;
        }

        // 체크 중이라면 체크박스 체크리스트에 추가
        if (isCheck) {
            // A mail that is already checked is kept once; unchecking a mail that was never
            // checked does nothing.
            Melvezo.DictionaryExtMethod.AddIfNotExist(this.checkedMails, i_mail, true);
        }

        // 체크중이 아니라면 체크리스트에서 끄기
        else {
            if (checkedMails.ContainsKey(i_mail)) {
                checkedMails.Remove(i_mail);
            }
        }
    }
    
    public class Comparer : IComparer<BaseScrollItem> {

        int IComparer<BaseScrollItem>.Compare(BaseScrollItem a, BaseScrollItem b) {
            ScrollItem first = a as ScrollItem;
            ScrollItem second = b as ScrollItem;

            // Only a MessageMail can be pinned, through its notice flag; other mail types count as
            // not pinned.
            MessageMail firstMessage = first.mail as MessageMail;
            MessageMail secondMessage = second.mail as MessageMail;

            bool firstPinned = false;
            bool secondPinned = false;

            if (firstMessage != null) {
                firstPinned = firstMessage.notice;
            }

            if (secondMessage != null) {
                secondPinned = secondMessage.notice;
            }

            if (firstPinned != secondPinned) {
                // The reversed comparison puts pinned mails first: first pinned and second not
                // gives false.CompareTo(true), which is negative.
                return secondPinned.CompareTo(firstPinned);
            }

            // Within the same pin group, newer createTime comes first, because the arguments are
            // swapped for descending order.
            return second.mail.createTime.CompareTo(first.mail.createTime);
        }
    }
}
