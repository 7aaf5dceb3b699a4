/*
 * Drives the sliding ticket panel, which lists the player's mails, lets the player tick some or
 * all of them, and sends the ticked mails as one use request. Opening the layer fills the list
 * from local data, then may ask the server for fresh status and fill it again. Accepting goes
 * through a confirmation popup; if the ticked mails have senders who are not yet friends, one
 * auto-response popup is shown per sender, with the choices collected in ticketAutoResponseState.
 * Once the last sender is answered, a QueryTicketAutoResponse is dispatched. The held
 * QueryUseMessages is sent only after ParseController reports the auto response, and the
 * MessagesUsed result then refreshes the list, the count label and the buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Melvezo;
using Cloud;
using WaterToss;
using WaterToss;

public class MailUIController : SlidingPanelUIController
{
	//---------------------------------------------------
	// Message Classes
	
	public class QueryUseMessages : MessageBase
	{
		/// <summary>
		/// The mails that were ticked when the confirmation popup closed.
		/// </summary>
		public List<Mail> mails;
	}
	
	public class QueryTicketAutoResponse : MessageBase
	{
		/// <summary>
		/// Every distinct sender of the ticked mails, except senderless mails and the one excluded
		/// id, whether or not a popup was shown for them.
		/// </summary>
		public List<Person> requestedFriends;
		/// <summary>
		/// Ids of non-friend senders the player accepted in their popup.
		/// </summary>
		public List<string> processed;
		/// <summary>
		/// Ids of non-friend senders the player declined in their popup.
		/// </summary>
		public List<string> ignored;
		/// <summary>
		/// Senders already marked as friends whom the player accepted in a popup.
		/// </summary>
		public List<Person> askedIndividually;
	}
	
	public class NoMessagePopup : MessageBase
	{
	}
	
	public class IsTakeMessagesPopup : MessageBase
	{
		/// <summary>
		/// The ticked count at the moment Accept was pressed; it can be zero if nothing is ticked.
		/// </summary>
		public int takeCount;
	}
	
	public class TicketAutoResponsePopup : MessageBase
	{
		/// <summary>
		/// Holds the sender's display name, not a full text.
		/// </summary>
		public string message;
		public bool isFriend;
	}
	
	public class UseMessageNetworkError : MessageBase
	{
	}
	
	
	
	[Injection(false)]
	SystemMessageController systemMessageController;
	
	[Injection(false)]
	MapController mapController;
	
	[Injection(false)]
	LoginController loginController;
	
	[SceneInjection("UIRoot", "TicketUI_Panel")]
	UIPanel panel;
	
	[SceneInjection("UIRoot", "TicketUI_Panel", "Window")]
	GameObject entry;
	
	[SceneInjection("UIRoot", "TicketUI_Panel", "Background_Sprite")]
	UISprite backSprite;
	
	[SceneInjection("UIRoot", "TicketUI_Panel", "TicketList_ScrollView")]
	UIScrollView scrollView;
	
	/// <summary>
	/// Same scene object as scrollView, injected again to get its UIPanel component.
	/// </summary>
	[SceneInjection("UIRoot", "TicketUI_Panel", "TicketList_ScrollView")]
	UIPanel scrollViewPanel;
	
	[SceneInjection("UIRoot", "TicketUI_Panel", "TicketList_Grid")]
	UIGrid grid;
	
	/// <summary>
	/// Same scene object as grid, injected again to get its Transform.
	/// </summary>
	[SceneInjection("UIRoot", "TicketUI_Panel", "TicketList_Grid")]
	Transform gridTransform;
	
	[SceneInjection("UIRoot", "TicketUI_Panel", "NoHaveTickets_Label")]
	UILabel noHaveTicketsLabel;
	
	[SceneInjection("UIRoot", "TicketUI_Panel", "MyTicketCount_Label")]
	UILabel myTicketCountLabel;
	
	[SceneInjection("UIRoot", "TicketUI_Panel", "TakeAll_Button")]
	UIEButtonForm takeAllButton;
	
	[SceneInjection("UIRoot", "TicketUI_Panel", "Accept_Button")]
	UIEButtonForm acceptButton;
	
	[SceneInjection("UIRoot/TicketUI_Panel/TicketList/DragArea")]
	UIWidget dragAreaWidget;
	
	
	
	/// <summary>
	/// Does the staged panel and scroll view setup across frames from Update.
	/// </summary>
	UIObjectsInitializer ObjectInitializer = new UIObjectsInitializer();
	UIMailScrollView ScrollInfo = new UIMailScrollView();
	
	
	
	/// <summary>
	/// Until ObjectInitializer is done, only the panel is updated. After that, the scroll view is
	/// laid out only on frames after RefreshReady has armed it, which InitTicketsResources does
	/// after each list rebuild.
	/// </summary>
	public override void Update()
	{
		base.Update();
		
		if (!ObjectInitializer.Done) {
			ObjectInitializer.UpdatePanel(panel);
		}
		else if (ObjectInitializer.IsRefreshReady(scrollView)) {
			ObjectInitializer.UpdateScrollView(scrollView, grid, panel);
		}
	}
	
	/// <summary>
	/// Scroll bookkeeping runs only while the TicketUI layer is visible.
	/// </summary>
	public override void LastUpdate()
	{
		base.LastUpdate();
		
		if (!UIELayerManager.GetVisible("TicketUI")) {
			return;
		}
		
		ScrollInfo.UpdateScroll();
	}
	
	public override void OnRegistered()
	{
		base.OnRegistered();
		
		InitSlidingPanel("TicketUI", entry, backSprite, true);
		
		ScrollInfo.Init(scrollView, scrollViewPanel, grid, dragAreaWidget, mapController);
	}
	
	[Handler("TicketUI")]
	void Handler_TicketUI_Layer_Enable(UIELayerManager.Showing msg)
	{
		if (msg.isVisible) {
			BeginPanelInnerTween(true, true);
		}
		else {
			// On hide, the view is scrolled back to the top and all rows are dropped, so the next
			// opening starts at the top with an empty list.
			scrollView.ResetPosition();
			RemoveAllCells();

			ScrollInfo.UpdateScroll();
		}
	}
	
	[Handler("TicketUI")]
	void Handler_TicketUI_Layer_Enabled(UIELayerManager.Showed msg)
	{
		if (msg.isVisible) {
			// The list is first built from the data already held; the server query below can
			// replace it once its response arrives.
			InitTicketsResources();

			if (!WaterToss.Model.ServerInfo.CanRefreshStatusManually()) {
				return;
			}
			
			systemMessageController.ShowWaitingIndicator(true);
			// The response is routed to Handler_RefreshMessages through the ResponseMessageId set
			// on the next line, and the waiting indicator stays up until then.
			var call = Cloud.QueryStatusEx.CallAsync(GameSystem.Config["Version"], Model.ServerInfo.LastRefreshStatusTime, Model.UserInfo.Friends.Keys);
			call.Response.ResponseMessageId = "TicketUI/RefreshMessages";
		}
	}
	
	[Handler]
	void Handler_TicketUI_CustomCell_DownloadImage(Person.ProfileLoaded msg)
	{
		// Items can outlive their cells, so only items that currently hold a cell and whose sender
		// is the loaded profile get the new texture.
		List<UIBaseScrollView.BaseScrollItem> items = ScrollInfo.ScrollItems;
		
		for (int i=0; i<items.Count; ++i) {
			UIMailScrollView.ScrollItem item = items[i] as UIMailScrollView.ScrollItem;
			
			if (item.mail.sender != null) {
				if (item.mail.sender == msg.Profile && item.uiBaseCustomCell != null) {
					UITicketListCustomCell cell = item.uiBaseCustomCell as UITicketListCustomCell;
					cell.UpdateLoadedImage(msg.Profile.GetProfileTexture());
				}
			}
		}
	}
	
	/// <summary>
	/// Hides the indicator shown in Handler_TicketUI_Layer_Enabled; on error the list built from
	/// local data stays on screen.
	/// </summary>
	[Handler("TicketUI/RefreshMessages")]
	void Handler_RefreshMessages(QueryStatusEx.Response msg)
	{
		systemMessageController.ShowWaitingIndicator(false);

		if (!msg.hasNoError) {
			return;
		}
		
		InitTicketsResources();
	}
	
	[Handler("TicketUI_Panel/Exit_Button")]
	void Handler_TicketUI_Panel_ExitButton(UIEEventDispatcher.Clicked msg)
	{
		ClosePanel();
	}
	
	[Handler("TicketUI_Panel/TakeAll_Button")]
	void Handler_TicketUI_Panel_TakeAllButton(UIEEventDispatcher.Clicked msg)
	{
		MasterAudio.PlaySound("ButtonPressed");
		
		// Ticks every row, then recomputes the button states from the new checked count.
		CheckAllCells(true);
		UpdateButtonState();
	}
		
	[Handler("TicketUI_Panel/Accept_Button")]
	void Handler_TicketUI_Panel_AcceptButton(UIEEventDispatcher.Clicked msg)
	{
		MasterAudio.PlaySound("ButtonPressed");
				
		if (!this.CheckLoggedIn()) {
			return;
		}
		
		// With no mails at all, a notice popup is shown instead of the confirmation.
		if (Model.UserInfo.MailCount <= 0) {
			GameSystem.Dispatch(new NoMessagePopup());
			return;
		}
		
		int count = GetCheckedCellCount();
		
		IsTakeMessagesPopup dispatch = new IsTakeMessagesPopup() {
			takeCount = count,
		};
		
		// The popup's close message comes back to Handler_PopupController_IsTakeTickets through
		// the "IsTakeTicketsPopup" id.
		GameSystem.Dispatch(dispatch, "IsTakeTicketsPopup", this);
	}
	
	[Handler("TicketList_ScrollView/Select_Toggle")]
	void Handler_TicketListScrollView_SelectToggle(UIEEventDispatcher.StateChanged msg)
	{
		UIEEventDispatcher ed = msg.Property as UIEEventDispatcher;
		
		// The toggle sits one level below the cell, so the cell is read from the toggle's parent.
		UITicketListCustomCell cell = ed.transform.parent.GetComponent<UITicketListCustomCell>();
		
		if (cell) {
			ScrollInfo.Check(cell.mail, msg.isChecked);
			UpdateButtonState();
		}
	}
	
	[Handler]
	void Handler_ParseController_MessageUsed(ParseController.MessagesUsed msg)
	{
		systemMessageController.ShowWaitingIndicator(false);
		
		if (!msg.success) {
			GameSystem.Dispatch(new UseMessageNetworkError());
			return;
		}
		
		// 메일 받기에 성공하면 화면을 최신의 데이터로 업데이트 해주자.
		
		RefreshScrollView();
		UpdateMyTicketCount();
		UpdateButtonState();

		// When the last mail has been used, the panel closes itself.
		if (Model.UserInfo.MailCount == 0) {
			ClosePanel();
		}
	}

	/// <summary>
	/// Holds the walk over the senders of the ticked mails, the player's answers to each popup, and
	/// the use query to send when the walk ends.
	/// </summary>
	class TicketAutoResponseState
	{
		public List<Person> friends;
		public Person currentFriend;
		public bool isFriend;
		public QueryUseMessages query;
		public List<string> processed = new List<string>();
		public List<string> ignored = new List<string>();
		public List<Person> accepted = new List<Person>();
		/// <summary>
		/// Starts at -1 so the first Advance moves to index 0.
		/// </summary>
		int index = -1;

		/// <summary>
		/// Moves to the next sender who needs a popup. Returns false when the list or the player's own data
		/// is missing, the daily limit is reached, or no sender is left.
		/// </summary>
		public bool Advance()
		{
			if (this.friends==null || Model.UserInfo.MyMe==null) {
				return false;
			}
			
			++index;
			
			// Stops once current active friends plus senders already accepted here reach the
			// server limit. With a limit of 50 and 48 active friends, two accepted senders end the
			// walk.
			if (Model.UserInfo.ActiveFriends.Count+processed.Count>=Model.ServerInfo.Limit) {
				return false;
			}
			
			currentFriend = null;
			// Null entries and senders that don't qualify are passed over; if the end of the list
			// is reached, currentFriend is left null and the method returns false.
			while (index<this.friends.Count) {
				currentFriend = this.friends[index];

				if(currentFriend == null)
				{
					++index;
					continue;
				}

				isFriend = Model.UserInfo.FindFriend(currentFriend.Id) != null;
				
				// Only a sender who is neither a friend nor already declined (ignored) stops the
				// search; everyone else is skipped without a popup.
				if (!isFriend && !Model.UserInfo.MyMe.ignoredFriendIds.Contains(currentFriend.Id)) {
					break;
				}
				++index;
				currentFriend = null;
			}
			return currentFriend!=null;
		}
	}
	
	/// <summary>
	/// Non-null only while a ticked batch is waiting on auto-response popups or the server's
	/// auto-response reply.
	/// </summary>
	TicketAutoResponseState ticketAutoResponseState = null;

	[Handler]
	void Handler_ParseController_TicketAutoResponsed(ParseController.TicketAutoResponsed msg)
	{
		if (ticketAutoResponseState!=null) {
			QueryUseMessages query = ticketAutoResponseState.query;

			// The state is cleared before the held query is dispatched, so a repeated reply does
			// nothing.
			ticketAutoResponseState = null;
			GameSystem.Dispatch(query);
		}
	}
	
	/// <summary>
	/// Only a confirmed close starts the take; otherwise nothing is sent.
	/// </summary>
	[Handler("IsTakeTicketsPopup")]
	void Handler_PopupController_IsTakeTickets(PopupController.ClosedPopupMessage msg)
	{
		if (msg.m_isClose) {
			// 선택된 목록을 향해 TakeMessages
			List<Mail> mails = CheckedMails();
			QueryUseMessages query = new QueryUseMessages() {
				mails = mails,
			};
			
			// If there are no mails, no sender needs a popup, or the limit is already reached, the
			// state stays null and the use query is sent at once.
			ticketAutoResponseState = null;
			if (0<mails.Count) {
				ticketAutoResponseState = new TicketAutoResponseState();
				ticketAutoResponseState.friends = new List<Person>();
				for (int i=0; i<mails.Count; ++i) {
					Person p = mails[i].sender;
					// A mail without a sender, and this one sender id, never get a response popup.
					if (p==null || p.Id=="321654987") {
						continue;
					}
					// A sender of several mails is added once, so they get at most one popup.
					ticketAutoResponseState.friends.AddIfNotExist(p);
				}
				ticketAutoResponseState.query = query;
				if (ticketAutoResponseState.Advance()) {
					SendTicketAutoResponsePopup();
				}
				else {
					ticketAutoResponseState = null;
				}
			}
			if (ticketAutoResponseState==null) {
				systemMessageController.ShowWaitingIndicator(true);
				GameSystem.Dispatch(query);
			}
		}
	}
	
	/// <summary>
	/// Records the answer for the current sender, then shows the next popup. After the last one,
	/// the auto-response query is sent, and the held use query follows in
	/// Handler_ParseController_TicketAutoResponsed.
	/// </summary>
	[Handler("TicketUIController/AutoResponsePopup")]
	void Handler_PopupController_AutoResponsePopup(PopupController.ClosedPopupMessage msg)
	{
		if (ticketAutoResponseState!=null) {
			string id = ticketAutoResponseState.currentFriend.Id;
			if (msg.m_isClose) {
				if (ticketAutoResponseState.isFriend) {
					// 친구는 TicketAutoResponse 서버로 요청
					ticketAutoResponseState.accepted.Add(ticketAutoResponseState.currentFriend);
				}
				else {
					// 쳇챗은 client 가 직접 처리
					ticketAutoResponseState.processed.Add(id);
				}
			}
			else {
				if (!ticketAutoResponseState.isFriend) {
					ticketAutoResponseState.ignored.Add(id);
				}
			}
			if (ticketAutoResponseState.Advance()) {
				SendTicketAutoResponsePopup();
			}
			else {
				// The indicator shown here is hidden by Handler_ParseController_MessageUsed after
				// the use query returns.
				systemMessageController.ShowWaitingIndicator(true);
				GameSystem.Dispatch(new QueryTicketAutoResponse() {
					requestedFriends = ticketAutoResponseState.friends,
					processed = ticketAutoResponseState.processed,
					ignored = ticketAutoResponseState.ignored,
					askedIndividually = ticketAutoResponseState.accepted,
				});
			}
		}
	}
	
	/// <summary>
	/// Requires ticketAutoResponseState with a non-null currentFriend; the popup closes into
	/// Handler_PopupController_AutoResponsePopup.
	/// </summary>
	void SendTicketAutoResponsePopup()
	{
		GameSystem.Dispatch(new TicketAutoResponsePopup() {
			message = ticketAutoResponseState.currentFriend.DisplayName,
			isFriend = ticketAutoResponseState.isFriend,
		}, "TicketUIController/AutoResponsePopup");
	}

	protected void InitTicketsResources() {
		UpdateMyTicketCount();
		RefreshScrollView();
		
		// Arms the next scroll view layout pass in Update now that the list has been rebuilt.
		ObjectInitializer.RefreshReady(scrollView);
		
		UpdateButtonState();
	}
	
	void RefreshScrollView() {
		// All ticks are cleared before rebuilding, so after any refresh no mail is selected.
		ScrollInfo.UncheckAll();
		ScrollInfo.RefreshScrollView();
		ScrollInfo.RepositionScrollItems();
		
		ShowNoHaveTicketsLabel(ScrollInfo.ScrollItems.Count<=0);
	}
	
	void ShowNoHaveTicketsLabel(bool isActive) {
		noHaveTicketsLabel.gameObject.SetActive(isActive);
	}
	
	void RemoveAllCells() {
		ScrollInfo.Clear();
		
		ShowNoHaveTicketsLabel(true);
	}
	
	void UpdateMyTicketCount() {
		myTicketCountLabel.text = Model.Localization.Format(3013442513, Model.UserInfo.MailCount, 99);
	}
	
	bool CheckLoggedIn()
	{
		if (!loginController.IsLoggedIn) {
			GameSystem.Dispatch(new PopupController.NotLoggedIn());
		}
		return loginController.IsLoggedIn;
	}
	
	/// <summary>
	/// Total 0 sets both flags false; no ticks set TakeAll true and Accept false; all ticked sets
	/// TakeAll false and Accept true; a partial selection sets both true. With 5 mails and 2
	/// ticked, both flags are true.
	/// </summary>
	void UpdateButtonState() {
		int chekcedCount = GetCheckedCellCount();
		int totalCount = Model.UserInfo.MailCount;
		
		if (totalCount==0) {
			takeAllButton.isTurnOff = false;
			acceptButton.isTurnOff = false;
		}
		else if (chekcedCount==0) {
			takeAllButton.isTurnOff = true;
			acceptButton.isTurnOff = false;
		}
		else if (chekcedCount==totalCount) {
			takeAllButton.isTurnOff = false;
			acceptButton.isTurnOff = true;
		}
		else {
			takeAllButton.isTurnOff = true;
			acceptButton.isTurnOff = true;
		}
	}
	
	void CheckAllCells(bool isChecked)
	{
		if (isChecked) {
			ScrollInfo.CheckAll();
		}
		else {
			ScrollInfo.UncheckAll();
		}
	}
	
	int GetCheckedCellCount()
	{
		return CheckedMails().Count;
	}

	List<Mail> CheckedMails()
	{
		return ScrollInfo.CheckedMails();
	}
}
