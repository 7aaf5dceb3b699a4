/*
 * Shows the controller's friends in a sliding scroll list where each row can send a share, limited
 * by a per-friend cooldown. Showing the layer slides the panel in, fills the list from the friends
 * and pending shares, and marks the scroll view for refresh. Update then completes panel setup and
 * applies that refresh while the Map layer is visible. A share click checks login, finds the row's
 * cell, and either queues the share with the delayed request controller or dispatches a popup with
 * the minutes left. Closing slides out without a background tween and then shows SendTicketUI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using WaterToss;

public class WelsaRaFriendShareUIController : SlidingPanelUIController
{
  #region Injection

  [Injection(false)]
  private SystemMessageController _systemMessageController = null;

  [Injection(false)]
  private DelayedRequestController _delayedRequestController = null;

  [Injection(false)]
  private WelsaRaController _welsaRaController = null;

  [Injection(false)]
  private LoginController _loginController = null;

  #region SceneInjection

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel")]
  private UIPanel _welsaRaFriendShareUI_Panel = null;

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel/Background_Sprite")]
  private UISprite _welsaRaFriendShareUI_Backgound = null;

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel/Window")]
  private GameObject _welsaRaFriendShareUI_Window = null;

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel/WelsaRaFriendShareList/DragArea")]
  private UIWidget _dragArea = null;

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel/WelsaRaFriendShareList_ScrollView")]
  private UIScrollView _welsaRaFriendShareList_ScrollView = null;

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel/WelsaRaFriendShareList_ScrollView")]
  private UIPanel _welsaRaFriendShareList_ScrollViewPanel = null;

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel/WelsaRaFriendShareList_ScrollView")]
  private Transform _welsaRaFriendShareList_ScrollViewTransform = null;

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel/WelsaRaFriendShareList_Grid")]
  private UIGrid _welsaRaFriendShareList_Grid = null;

  [SceneInjection("UIRoot/WelsaRaFriendShareUI_Panel/NoHaveFriends_Label")]
  private UILabel _noHaveFriends_Label = null;
  #endregion
  #endregion

  #region Private
  private UIObjectsInitializer _uiObjectsInitializer = new UIObjectsInitializer();
  private UIWelsaRaFriendShareScrollView _welsaRaFriendShareScrollView = new UIWelsaRaFriendShareScrollView();
  #endregion

  public override void OnRegistered()
  {
    base.OnRegistered();
    InitSlidingPanel(
      "WelsaRaFriendShareUI",
      _welsaRaFriendShareUI_Window,
      _welsaRaFriendShareUI_Backgound);

    // Binds the scroll helper to the injected scene objects; this must run before SetFriendsList
    // or LastUpdate use it.
    _welsaRaFriendShareScrollView.Init(_welsaRaFriendShareList_ScrollView, _welsaRaFriendShareList_ScrollViewPanel, _welsaRaFriendShareList_Grid, _dragArea);
  }

  /// <summary>
  /// Gated on the Map layer rather than this panel's layer, and base.Update is not called. Until
  /// the initializer reports Done, only panel setup runs; after that the scroll view is rebuilt
  /// whenever SetFriendsList has marked it ready.
  /// </summary>
  public override void Update()
  {
    if (!UIELayerManager.GetVisible("Map")) return;
    if (!_uiObjectsInitializer.Done) _uiObjectsInitializer.UpdatePanel(_welsaRaFriendShareUI_Panel);
    else if (_uiObjectsInitializer.IsRefreshReady(_welsaRaFriendShareList_ScrollView)) 
      _uiObjectsInitializer.UpdateScrollView(_welsaRaFriendShareList_ScrollView, _welsaRaFriendShareList_Grid);
  }

  public override void LastUpdate()
  {
    // Scroll updates run only while this panel's own layer is visible.
    if (!UIELayerManager.GetVisible("WelsaRaFriendShareUI")) return;

    _welsaRaFriendShareScrollView.UpdateScroll();
  }

  protected override void OnFinishPanelOuterTween()
  {
    // After the base hides this layer, SendTicketUI is shown, so every completed close leads
    // there.
    base.OnFinishPanelOuterTween();
    UIELayerManager.SetVisible("SendTicketUI", true);
  }

  protected override bool ClosePanel()
  {
    if (!CanCloseBack())
      return false;

    MasterAudio.PlaySound("Popup_Closed");    
    // Same checks as the base, but passing false skips the background tween.
    BeginPanelOuterTween(false);
    return true;
  }

  [Handler("WelsaRaFriendShareUI")]
  private void Handler_WelsaRaFriendShareUI_Layer_Enabled(UIELayerManager.Showed info)
  {
    if (info.isVisible)
    {
      BeginPanelInnerTween();
      SetFriendsList();
    }
  }

  [Handler("WelsaRaFriendShareUI_Panel/Exit_Button")]
  private void Handler_WelsaRaFriendShareUI_Panel_ExitButton(UIEEventDispatcher.Clicked message)
  {
    ClosePanel();
  }

  [Handler("WelsaRaFriendShareList_ScrollView/Share_Button")]
  private void Handler_WelsaRaFriendShareList_ScrollView_Share_Button(UIEEventDispatcher.Clicked message)
  {
    // Login is checked before the click sound, so a logged-out tap only triggers the NotLoggedIn
    // popup.
    if (!CheckLoggedIn()) return;
    MasterAudio.PlaySound("ButtonPressed");
    
    UIEEventDispatcher buttonDispatcher = message.Property as UIEEventDispatcher;
    if (buttonDispatcher == null) return;    

    // The custom cell is looked up on the button's parent object; if it is not there, the click is
    // ignored silently.
    UIWelsaRaFriendShareCustomCell customCell = buttonDispatcher.transform.parent.GetComponent<UIWelsaRaFriendShareCustomCell>();    
    if (customCell == null) return;

    DateTime? time = Model.UserInfo.GetWelsaRaShareSentTime(customCell.user.Id);
    int term = 0;
    if (time != null)
    {
      DateTime utcNow = DateTime.UtcNow;
      TimeSpan ts = utcNow.Subtract(time.Value);
      // Elapsed time is truncated to whole minutes. With DayMinutes at 1440 and a last share 100.9
      // minutes ago, totalMinutes is 100 and the popup reports 1340 minutes left.
      int totalMinutes = (int)ts.TotalMinutes;

      // DayMinutes is the cooldown length in minutes. A share before it ends shows a popup
      // instead of sending.
      if (totalMinutes < Model.ServerInfo.DayMinutes)
      {
        int minute = Model.ServerInfo.DayMinutes - totalMinutes;
        SendTicketUIController.IsNotValidGiveTimePopup popup = new SendTicketUIController.IsNotValidGiveTimePopup() { restTime = minute };
        GameSystem.Dispatch(popup);
      }
      else
      {
        MasterAudio.PlaySound("Stage_Stamp", 1f, null, 0.2f);
        customCell.PlayStampTween();
        _delayedRequestController.AddShares(customCell.user.Id);
      }
    }
    else
    {
      // A friend with no recorded send time can always be shared to.
      MasterAudio.PlaySound("Stage_Stamp", 1f, null, 0.2f);
      customCell.PlayStampTween();
      _delayedRequestController.AddShares(customCell.user.Id);
    }
  }

  #region WelsaRaController
  #region Handler

  [Handler]
  public void Handler_WelsaRaController_ProfileLoaded(WelsaRaController.User.ProfileLoaded message)
  {
    // Items are matched to the loaded user by reference, and only items currently bound to a cell
    // get the new texture.
    List<UIBaseScrollView.BaseScrollItem> cachedList = _welsaRaFriendShareScrollView.ScrollItems;
    for (int i=0; i<cachedList.Count; i++)
    {
      UIWelsaRaFriendShareScrollView.ScrollItem scrollItem = cachedList[i] as UIWelsaRaFriendShareScrollView.ScrollItem;
      if (scrollItem.user == message.Target)
      {
        if (scrollItem.uiBaseCustomCell != null)
        {
          UIWelsaRaFriendShareCustomCell cell = scrollItem.uiBaseCustomCell as UIWelsaRaFriendShareCustomCell;
          cell.UpdateLoadedImage(message.Target.GetProfileTexture());
        }
      }
    }
  }
  #endregion
  #endregion

  #region Private Method
  private void SetFriendsList()
  {
    UpdateScrollItems(_welsaRaController.Friends);

    // Marks the scroll view so the next Update after the initializer is Done rebuilds it with the
    // new items.
    _uiObjectsInitializer.RefreshReady(_welsaRaFriendShareList_ScrollView);
  }

  private void UpdateScrollItems(List<WelsaRaController.User> aList)
  {
    _welsaRaFriendShareScrollView.SetData(aList, _delayedRequestController.Shares);
    _welsaRaFriendShareScrollView.RefreshScrollView();

    // The empty-list label is shown when there are no friends and hidden otherwise, each time the
    // list is set.
    ShowNoHaveFriendsLabel((aList.Count <= 0));
  }

  private void ShowNoHaveFriendsLabel(bool on)
  {
    _noHaveFriends_Label.gameObject.SetActive(on);
  }

  /// <summary>
  /// Dispatches the NotLoggedIn popup as a side effect whenever it returns false.
  /// </summary>
  private bool CheckLoggedIn()
  {
    if (!_loginController.IsLoggedIn)
      GameSystem.Dispatch(new PopupController.NotLoggedIn());

    return _loginController.IsLoggedIn;
  }
  #endregion
}
