/*
 * Drives the sliding friend list panel. It shows the player's nickname and formatted friend code,
 * lists active friends in a scroll view whose cells are rebound to items, and turns button and
 * input events into popups, deferred removals or server calls. When the FriendUI layer starts
 * showing, the panel slides in. Once it is shown, InitFriendsResources fills the inputs and the
 * list and marks the scroll view for a refresh that Update carries out. Removals are queued with
 * the delayed request controller and filtered out of ActiveFriends on each rebuild. Server calls
 * raise the waiting indicator, and their response handlers lower it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using WaterToss;
using WaterToss;
using static WaterToss.Localization;

/***********************************************************************
 * 친구 목록 UI 컨트롤러 입니다.
 * 
 ***********************************************************************/
public class FriendUIController : SlidingPanelUIController
{
    public enum NextProcess
    {
        Close,              // 패널닫기
        SendTicketUI,       // 메세지창
        TicketUI,           // 패널열기
    }

    [Injection(false)]
    private SystemMessageController _systemMessageController;

    [Injection(false)]
    private FBController _fbController;

    [Injection(false)]
    private DelayedRequestController _delayedRequestController;

    [Injection(false)]
    private LoginController _loginController;
    #region 외부 공개 변수
    [SceneInjection("UIRoot", "FriendUI_Panel")]
    private UIPanel _panelFriend;

    [SceneInjection("UIRoot", "FriendUI_Panel", "Window")]
    private GameObject _goFriend;

    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList_ScrollView")]
    private UIScrollView _scrollViewFriendList;

    /// <summary>
    /// The same scroll view object is injected again as its UIPanel, which RefreshScrollView
    /// deactivates and reactivates.
    /// </summary>
    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList_ScrollView")]
    private UIPanel _panelFriendScrollView;

    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList_ScrollView")]
    private Transform _transformFriendScrollView;

    [SceneInjection("UIRoot", "FriendUI_Panel", "FriendList_Grid")]
    private UIGrid _uiGridFriendList;

    [SceneInjection("UIRoot", "FriendUI_Panel", "NoHaveFriends_Label")]
    private UILabel _noHaveFriendsLabel;

    // 닉네임변경 입력창
    [SceneInjection("UIRoot", "FriendUI_Panel", "ChangeNickname_Input")]
    private UIInput _inputChangeNickname;

    // 내 친구코드 라벨
    [SceneInjection("UIRoot", "FriendUI_Panel", "MyFriendCode_Label")]
    private UILabel _labelMyFriendCode;

    [SceneInjection("UIRoot", "FriendUI_Panel", "SearchFriend_Input")]
    private UIInput _inputSearchFriend;

    // 드래그 영역(크기 조정용)
    [SceneInjection("UIRoot/FriendUI_Panel/FriendList/DragArea")]
    private UIWidget _uiFriendListDragArea;

    #endregion

    #region 내부 전용 변수

    /// <summary>
    /// Gates Update. UpdatePanel runs every frame until Done; after that, UpdateScrollView runs
    /// only when RefreshReady has marked the scroll view, as InitFriendsResources and
    /// Handler_UserInfo do.
    /// </summary>
    private UIObjectsInitializer _uiObjectInitializeChecker = new UIObjectsInitializer();

    private UIFriendScrollView _uiFriendScrollView = new UIFriendScrollView();

    #endregion

    #region 외부 공개 메소드

    public override void Update()
    {
        base.Update();

        // 오브젝트 초기화
        if (!_uiObjectInitializeChecker.Done)
        {
            _uiObjectInitializeChecker.UpdatePanel(_panelFriend);
        }
        else if (_uiObjectInitializeChecker.IsRefreshReady(_scrollViewFriendList))
        {
            _uiObjectInitializeChecker.UpdateScrollView(_scrollViewFriendList, _uiGridFriendList, null);
        }
    }

    public override void LastUpdate()
    {
        if (!UIELayerManager.GetVisible("FriendUI")) { return; }

        _uiFriendScrollView.UpdateScroll();
    }

    public override void OnRegistered()
    {
        base.OnRegistered();

        InitSlidingPanel("FriendUI", _goFriend);

        _uiFriendScrollView.Init(_scrollViewFriendList, _panelFriendScrollView,  _uiGridFriendList, _uiFriendListDragArea);

        // Each grid reposition calls Callback, which sends Press(false) to the scroll view to
        // release any press it holds.
        _uiGridFriendList.onReposition += Callback;
    }


    private void Callback()
    {
        _scrollViewFriendList.Press(false);
    }

    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();
        // Runs after the outward slide, such as the one the ticket count button starts, and opens
        // the SendTicketUI layer in place of this panel.
        UIELayerManager.SetVisible("SendTicketUI", true);
    }

    protected void InitFriendsResources()
    {
        _inputSearchFriend.value = string.Empty;
        // 사용자 정보 갱신
        UpdateMyNickname();
        UpdateMyFriendCode();

        // 친구 목록 갱신
        SetFriendsList();
        _uiFriendScrollView.RepositionScrollItems();

        // This is marked last, so the UpdateScrollView pass in Update works on the rebuilt and
        // repositioned items.
        _uiObjectInitializeChecker.RefreshReady(_scrollViewFriendList);
    }

    protected void ClearAllResources()
    {
        RemoveAllCells();
    }
    #endregion



    #region 이벤트 처리 메소드

    [Handler("FriendUI")]
    private void Handler_FriendUI_Layer_Enable(UIELayerManager.Showing msg)
    {
        // Showing only starts the slide-in; data is loaded by the Showed handler below. On hide,
        // cells are cleared, the scroll position is reset and the scroll view is updated, so the
        // next open starts empty and at the top.
        if (msg.isVisible)
        {
            BeginPanelInnerTween(true);
        }
        else
        {
            RemoveAllCells();

            _scrollViewFriendList.ResetPosition();
            _uiFriendScrollView.UpdateScroll();
        }
    }

    [Handler("FriendUI")]
    private void Handler_FriendUI_Layer_Enabled(UIELayerManager.Showed msg)
    {
        if (msg.isVisible)
        {
            InitFriendsResources();
        }
    }

    [Handler("FriendUI_Panel/Exit_Button")]
    private void Handler_FriendUI_Panel_ExitButton(UIEEventDispatcher.Clicked msg)
    {
        ClosePanel();
    }

    //닉네임을 변경합니다.
    [Handler("FriendUI_Panel/ChangeNickname_Input")]
    private void Handler_FriendUI_Panel_ChangeNicknameButton(UIEEventDispatcher.InputSubmited msg)
    {
        // Each early exit resets the field through UpdateMyNickname, so a rejected edit does not
        // stay in the input. A new non-empty name is sent as a nickname query. The waiting
        // indicator stays up until the ChangeNickname response, whose handler hides it only while
        // the panel object is active.
        if (CheckLoggedIn() == false)
        {
            UpdateMyNickname();
            return;
        }

        if (string.IsNullOrEmpty(msg.current) || msg.current.Equals(Model.UserInfo.MyMe.DisplayName))
        {
            UpdateMyNickname();
            return;
        }

        // 닉네임 중복 체크
        ParseController.RequestQueryChangeNickname request = new ParseController.RequestQueryChangeNickname
        {
            nickname = msg.current
        };

        GameSystem.Dispatch(request);

        _systemMessageController.ShowWaitingIndicator(true, false);
    }

    [Handler("FriendUI_Panel/SearchFriend_Input")]
    public void Handler_FriendUI_Panel_AddFriend_Button(UIEEventDispatcher.InputChanged msg)
    {
        string inputValue = msg.current;
        // Strips one leading '-' per change, so "-123" becomes "123". A null or empty value is
        // left alone.
        if (inputValue.IsNullOrEmpty() == false)
        {
            if (inputValue[0] == '-')
            {
                _inputSearchFriend.value = inputValue.Substring(1);    
            }
        }
    }

    //친구를 추가합니다.
    [Handler("FriendUI_Panel/AddFriend_Button")]
    private void Handler_FriendUI_Panel_AddFriend_Button_Clicked(UIEEventDispatcher.Clicked msg)
    {
        MasterAudio.PlaySound("ButtonPressed");

        // Checks run in this order: login, empty input, own Id, pending removal, ignored list,
        // existing friend. Only the ignored-list branch and the final add branch call the server
        // and show the waiting indicator.
        if (CheckLoggedIn() == false)
        {
            return;
        }

        string friendCode = _inputSearchFriend.value;
        if (string.IsNullOrEmpty(friendCode))
        {
            NoFriendNamePopup popup = new NoFriendNamePopup();
            GameSystem.Dispatch(popup);
            return;
        }

        // Compares against the friend code, so the input here is a code.
        if (friendCode == Model.UserInfo.MyMe.Id)
        {
            IsFriendNameIsMePopup popup = new IsFriendNameIsMePopup { _sIsFriendName = _inputSearchFriend.value };
            GameSystem.Dispatch(popup);
            return;
        }

        // A code still queued for deferred removal is simply taken off the queue. The friend then
        // reappears after the refresh, with no server call from here.
        if (_delayedRequestController.ContainsFriend(friendCode))
        {
            _delayedRequestController.RemoveFriend(friendCode);
            RefreshScrollView();
            return;
        }

        // An ignored code is unignored instead of added. The response handler clears the input on
        // success.
        if (Model.UserInfo.MyMe.ignoredFriendIds.Contains(friendCode))
        {
            // 친구 닉네임이 친구차단 목록에 있는지 확인
            Cloud.RemoveIgnoredFriends.CallAsync(new List<string> { _inputSearchFriend.value });
            _systemMessageController.ShowWaitingIndicator(true, false);
        }
        else if (Model.UserInfo.FindFriend(friendCode) != null)
        {
            // 이미 친구인 사람을 추가하려 했을 경우
            IsExistMyFriendPopup popup = new IsExistMyFriendPopup { _sNickname = _inputSearchFriend.value };
            GameSystem.Dispatch(popup);
        }
        else
        {
            // Handler_ParseController_FriendAdded hides the indicator. It clears the input only
            // when the response has no error and a non-negative value.
            Cloud.AddFriend.CallAsync(_inputSearchFriend.value);
            _systemMessageController.ShowWaitingIndicator(true, false);
        }
    }

    [Handler("FriendUI_Panel/TicketCount_Button")]
    private void Handler_FriendUI_Panel_TicketCountButton(UIEEventDispatcher.Clicked msg)
    {
        MasterAudio.PlaySound("ButtonPressed");

        // 친구목록 패널을 숨김
        BeginPanelOuterTween(true);
    }

    [Handler("FriendList_ScrollView/RemoveFriend_Button")]
    private void Handler_FriendListScrollView_RemoveFriendButton_Clicked(UIEEventDispatcher.Clicked msg)
    {
        if (CheckLoggedIn() == false)
        {
            return;
        }

        // The button sits under the cell, so the cell component is read from the dispatcher's
        // parent. Cells without a Person are ignored.
        UIEEventDispatcher eventDispatcher = msg.Property as UIEEventDispatcher;
        UIFriendListCustomCell uiFriendListCustomCell = eventDispatcher.transform.parent.GetComponent<UIFriendListCustomCell>();

        if (uiFriendListCustomCell.Person == null)
        {
            return;
        }

        AskRemoveFriendPopup popup = new AskRemoveFriendPopup { _friend = uiFriendListCustomCell.Person };
        // Dispatched with the FriendUI/AskRemoveFriend tag, so the closed popup is routed to
        // Handler_PopupController_AskRemoveFriend.
        GameSystem.Dispatch(popup, "FriendUI/AskRemoveFriend");
    }

    [Handler("FriendUI/AskRemoveFriend")]
    private void Handler_PopupController_AskRemoveFriend(PopupController.ClosedPopupMessage msg)
    {
        // Proceeds only when m_isClose is set and the message is an AskRemoveFriendPopup. The
        // friend's Id is then queued with the delayed request controller, and the refresh hides
        // that friend because SetFriendsList filters with ExcludeWillBeRemoved.
        if (!msg.m_isClose)
        {
            return;
        }

        AskRemoveFriendPopup popup = msg.m_popupMsg as AskRemoveFriendPopup;
        if (popup == null)
        {
            return;
        }

        _delayedRequestController.AddFriend(popup._friend.Id);

        RefreshScrollView();
    }

    #region Ticket Feature

    // 프로필 이미지 다운로드 완료 후 호출되는 이벤트 핸들러입니다.
    [Handler]
    private void Handler_FriendUI_CustomCell_DownloadImage(Person.ProfileLoaded msg)
    {
        // Only items currently bound to a cell get the texture, matched by reference to the loaded
        // Person.
        List<UIBaseScrollView.BaseScrollItem>.Enumerator enumerator = _uiFriendScrollView.ScrollItems.GetEnumerator();
        while (enumerator.MoveNext())
        {
            UIFriendScrollView.ScrollItem scrollItem = enumerator.Current as UIFriendScrollView.ScrollItem;

            if (scrollItem.person == msg.Profile &&
                scrollItem.uiBaseCustomCell != null)
            {
                UIFriendListCustomCell cell = scrollItem.uiBaseCustomCell as UIFriendListCustomCell;
                cell.UpdateLoadedImage(msg.Profile.GetProfileTexture());
            }
        }
    }
    [Handler]
    private void Handler_ParseController_NicknameChanged(Cloud.ChangeNickname.Response msg)
    {
        // While the panel object is inactive, the response is ignored entirely, including hiding
        // the indicator that the nickname request showed.
        if (!_panelFriend.gameObject.activeSelf)
        {
            return;
        }

        _systemMessageController.ShowWaitingIndicator(false, false);

        UpdateMyNickname();
        return;
    }

    // 친구를 추가했을 때 호출됩니다.
    [Handler]
    private void Handler_ParseController_FriendAdded(Cloud.AddFriend.Response msg)
    {
        _systemMessageController.ShowWaitingIndicator(false, false);

        // The indicator is hidden first, so a failed call still lowers it. The typed code is kept
        // only when the call fails.
        if (!msg.hasNoError || msg.response < 0)
        {
            return;
        }

        _inputSearchFriend.value = string.Empty;
    }

    // 해당 닉네임의 차단해제가 성공했을 때 호출됩니다. (RemoveIgnore)
    [Handler]
    private void Handler_ParseController_IgnoreFriendsRemoved(Cloud.RemoveIgnoredFriends.Response msg)
    {
        _systemMessageController.ShowWaitingIndicator(false, false);

        // Same rule as FriendAdded: the search field is cleared only on success.
        if (!msg.hasNoError || msg.response < 0)
        {
            return;
        }

        _inputSearchFriend.value = string.Empty;
    }

    #endregion


    #region 팝업창 관련

    // 닉네임 설정하기로 설정
    [Handler("FriendUI_SetMyNamePopup")]
    private void Handler_PopupController_SetMyNamePopup(PopupController.InputPopupMessage msg)
    {
        // An empty entry is dropped without a message. Otherwise the nickname query is dispatched
        // with this controller as sender, and the waiting indicator is shown.
        if (string.IsNullOrEmpty(msg.inputText))
        {
            return;
        }

        // 닉네임 중복 체크
        ParseController.RequestQueryChangeNickname request = new ParseController.RequestQueryChangeNickname
        {
            nickname = msg.inputText
        };

        string senderString = "FriendUIController";
        GameSystem.Dispatch(request, senderString, this);

        _systemMessageController.ShowWaitingIndicator(true, false);
    }

    #endregion

    [Handler]
    private void Handler_UserInfo(UserInfo.ActiveFriendsChanged msg)
    {
        // While the panel is inactive the event is ignored; the Showed transition rebuilds the
        // list on the next open.
        if (!_panelFriend.gameObject.activeSelf)
        {
            return;
        }

        // Rebuilds the list from Model.UserInfo.ActiveFriends even when the sizes differ, but the
        // deferred refresh is marked only once the counts match.
        RefreshScrollView();

        // 추가한 만큼만 업데이트가 되었다면 visible
        if (Model.UserInfo.ActiveFriends.Count == _uiFriendScrollView.ScrollItems.Count)
        {
            _uiObjectInitializeChecker.RefreshReady(_scrollViewFriendList);
        }
    }
    #endregion

    #region 내부 전용 메소드
    private void UpdateScrollItems(List<Person> listFriends)
    {
        _uiFriendScrollView.SetData(listFriends);
        _uiFriendScrollView.RefreshScrollView();

        // A count of 0 shows the no-friends label, and any other count hides it.
        ShowNoHaveFriendsLabel(listFriends.Count <= 0);
    }

    private void ShowNoHaveFriendsLabel(bool bShow)
    {
        _noHaveFriendsLabel.gameObject.SetActive(bShow);
    }

    private void RemoveAllCells()
    {
        _uiFriendScrollView.Clear();
        // Clearing shows the no-friends label until the next UpdateScrollItems decides again.
        ShowNoHaveFriendsLabel(true);
    }

    #endregion

    #region 팝업클래스

    public class NoFriendNamePopup : MessageBase                // "친구 닉네임을 입력해주세요"
    {
    }

    public class IsExistMyFriendPopup : MessageBase             // "이미 친구 목록에 있는 친구입니다" 팝업
    {
        public string _sNickname;
    }

    public class IsFriendNameIsMePopup : MessageBase            // "자기 자신은 친구추가를 할수 없습니다." 팝업
    {
        public string _sIsFriendName;
    }

    public class IsNullInputMyNamePopup : MessageBase           // "닉네임을 입력하지 않았습니다." 팝업
    {
    }

    public class AskRemoveFriendPopup : MessageBase
    {
        public Person _friend;
    }
    #endregion


    #region 닉네임 변경 처리
    // 내닉네임 표시
    private void UpdateMyNickname()
    {
        // The field is blanked when MyMe is missing, or when Name is empty while logged out.
        // Otherwise it shows DisplayName, including when Name is empty but the player is logged
        // in.
        if (Model.UserInfo.MyMe == null)
        {
            _inputChangeNickname.value = string.Empty;
        }
        else if (string.IsNullOrEmpty(Model.UserInfo.MyMe.Name) && !_loginController.IsLoggedIn)
        {
            _inputChangeNickname.value = string.Empty;
        }
        else
        {
            _inputChangeNickname.value = Model.UserInfo.MyMe.DisplayName;
        }

        UpdateControllerStates();
    }

    #endregion
    #region 내 친구코드
    // 친구코드 표시
    private void UpdateMyFriendCode()
    {
        if (Model.UserInfo.MyMe == null)
        {
            _labelMyFriendCode.text = "---,---,---";
            return;
        }

        if (string.IsNullOrEmpty(Model.UserInfo.MyMe.Id))
        {
            _labelMyFriendCode.text = "---,---,---";
        }
        else
        {
            string strTmp = Model.UserInfo.MyMe.Id;
            // The comma at 6 goes in before the one at 3, so the first insert does not shift the
            // second index: "123456789" becomes "123456,789", then "123,456,789". Insert throws if
            // Id is shorter than six characters.
            strTmp = strTmp.Insert(6, ",");
            strTmp = strTmp.Insert(3, ",");
            _labelMyFriendCode.text = strTmp;
        }
    }
    #endregion

    #region 친구목록 표시(친구차단한 사람은 제외)

    // 친구 목록을 표시(친구차단한 사람은 제외)
    private void SetFriendsList()
    {
        // Friends queued for removal are filtered out here, so a pending removal hides the friend
        // on every rebuild until its queue entry is removed.
        List<Person> visibleFriends = _delayedRequestController.ExcludeWillBeRemoved(Model.UserInfo.ActiveFriends);
        UpdateScrollItems(visibleFriends);
    }
    #endregion
    #region 기타 처리
    //친구목록 패널 컨트롤러들 활성화 상태 갱신
    private void UpdateControllerStates()
    {
        // Every branch reduces to one rule: the search input's collider is enabled only when MyMe
        // exists and its Name is non-empty. The login flag does not change the result.
        bool controllerState = false;
        if (Model.UserInfo.MyMe == null)
        {
            controllerState = false;
        }
        else if (string.IsNullOrEmpty(Model.UserInfo.MyMe.Name) && !_loginController.IsLoggedIn)
        {
            controllerState = false;
        }
        else
        {
            controllerState = !string.IsNullOrEmpty(Model.UserInfo.MyMe.Name);
        }
        _inputSearchFriend.collider.enabled = controllerState;
    }

    //로그인 됐는지 체크
    private bool CheckLoggedIn()
    {
        // Shows the NotLoggedIn popup as a side effect, so callers simply return without their own
        // message.
        if (_loginController.IsLoggedIn == false)
        {
            GameSystem.Dispatch(new PopupController.NotLoggedIn());
        }

        return _loginController.IsLoggedIn;
    }

    // 친구목록 스크롤뷰를 다시 만듬(콜백함수 부를 필요 없을때)
    private void RefreshScrollView()
    {
        // Rebuilds the data and repositions the items, then sets repositionNow so the grid
        // repositions on its next update, which fires Callback. Deactivating and reactivating the
        // scroll view object reruns its components' OnDisable and OnEnable within this frame.
        _uiFriendScrollView.UpdateScroll();

        SetFriendsList();
        _uiFriendScrollView.RepositionScrollItems();

        // 리포지션할 때마다 하나씩 밀리는 버그를 고치기 위한 코드들!
        _uiGridFriendList.repositionNow = true;
        _panelFriendScrollView.gameObject.SetActive(false);
        _panelFriendScrollView.gameObject.SetActive(true);
    }
    #endregion
}
