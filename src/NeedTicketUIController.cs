/*
 * Shows the panel that asks for up to three permits before a stage can be entered, and decides
 * whether the player may continue. An OpenNeedTicketUI message stores the stage and timing data,
 * then makes the layer visible. The Showed handler then fills the permit slots and the texts and
 * picks the buttons. Each permit slot is filled by a participating person, granted once enough
 * time has passed, or shown with a countdown. Request, buy and exit actions, plus responses from
 * other controllers, end in a Permitted message, which saves and closes the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Melvezo;

public class NeedTicketUIController : SlidingPanelUIController
{
    [Injection] private MapController mapController;
    [Injection] private WebModule tickets;
    [Injection] private SystemMessageController systemmessageController;

    [SceneInjection("UIRoot", "NeedTicketUI_Panel")] private UIPanel panel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "Window")] private GameObject window;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionTop_Label")] private UILabel descriptionTopLabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionBottom_Label")] private UILabel descriptionBottomLabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "Request_Button")] private UIEButtonForm requestButton;
    [SceneInjection("UIRoot/NeedTicketUI_Panel/Request_Button/Indicator_Sprite")] private UISprite requestIndicatorSprite;
    [SceneInjection("UIRoot/NeedTicketUI_Panel/Request_Button/Indicator_Failed_Sprite")] private UISprite requestIndicatorFailedSprite;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "Buy_Button")] private UIButton buyButton;
    [SceneInjection("UIRoot/NeedTicketUI_Panel/Buy_Button/Buy_Button_Label")] private UILabel buyLabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "Continue_Button")] private UIButton continueButton;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "CostIcon_Label")] private UILabel costLabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "CostIcon_Sprite")] private UISprite freeIconSprite;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "FreeIcon_EnableLine_Sprite")] private UISprite freeIconEnableLineSprite;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "Event_Sprite")] private UISprite freeIconEventSprite;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "FreeIcon_Label")] private UILabel freeLabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "Stamp_Sprite")] private UISprite stampSprite;

    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_Label")] private UILabel permitfirstlabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_State_Label")] private UILabel permitfirststatelabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_Id_Label")] private UILabel permitfirstidlabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_Portrait_Sprite")] private UISprite firstportrait;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_1st_Portrait_Texture")] private UITexture firstportraittexture;

    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_Label")] private UILabel permitsecondlabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_State_Label")] private UILabel permitsecondstatelabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_Id_Label")] private UILabel permitsecondidlabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_Portrait_Sprite")] private UISprite secondportrait;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_2nd_Portrait_Texture")] private UITexture secondportraittexture;

    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_Label")] private UILabel permitthirdlabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_State_Label")] private UILabel permitthirdstatelabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_Id_Label")] private UILabel permitthirdidlabel;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_Portrait_Sprite")] private UISprite thirdportrait;
    [SceneInjection("UIRoot", "NeedTicketUI_Panel", "DescriptionPermit_3rd_Portrait_Texture")] private UITexture thirdportraittexture;

    /// <summary>
    /// Groups the widgets of one permit slot. Its position in permititems is the slot index, and it
    /// matches the index into ownedpersonkeyvalue.
    /// </summary>
    private class PermitUIItem
    {
        public UILabel numberlabel;
        public UILabel statelabel;
        public UILabel idlabel;
        public UISprite spriteportrait;
        public UITexture textureportrait;
    }

    /// <summary>
    /// Carries what the panel needs to open. The handler copies stageno, current, dateget,
    /// permitpersons and currentpersonid. It reads tickettime nowhere and uses the stage's
    /// TimeConstraint instead.
    /// </summary>
    public class OpenNeedTicketUI : MessageBase
    {
        public int stageno;
        public System.DateTime current;
        public System.DateTime dateget;
        public List<object> permitpersons;
        public int currentpersonid;
        public System.TimeSpan tickettime;
    }

    public class Permitted : MessageBase
    {
    }

    public class CollectionGuideAfterClosed : MessageBase
    {
    }

    private List<PermitUIItem> permititems = new List<PermitUIItem>();
    private int stageno = 0;
    /// <summary>
    /// The entries of ParticipatingEvents whose value equals the current stage, rebuilt on each
    /// open. Entry a fills slot a, and only the first three are shown.
    /// </summary>
    private List<KeyValuePair<Person, int>> ownedpersonkeyvalue;
    private List<object> permitpersons;
    /// <summary>
    /// Time in seconds since the last periodic refresh. InitVariables resets it to zero on each
    /// open.
    /// </summary>
    private float timeBasedUpdateRemainedTime;

    private MapController.Stage stageInfo;
    /// <summary>
    /// The number of slots that UpdateTimeInfo found granted, from 0 to 3. IsContinue and the
    /// bottom description read it.
    /// </summary>
    private int permitedinformation = 0;
    private int currentpersonid = 0;

    private System.DateTime dateget;
    private System.DateTime current;

    private MapUIController.OneLockStageButton lockbtn = new MapUIController.OneLockStageButton();

    /// <summary>
    /// Slots that are granted use lightedtextcolor. Slots still counting down use darkedtextcolor.
    /// </summary>
    private static readonly Color lightedtextcolor = ColorEx.FromInt(82, 126, 132);
    private static readonly Color darkedtextcolor = ColorEx.FromInt(222, 194, 100);

    public override void Update()
    {
        // The countdowns are refreshed only while the panel is active. Subtracting the term,
        // rather than zeroing the timer, keeps the 60-second cadence when frames overshoot it.
        if (this.panel.gameObject.activeSelf)
        {
            timeBasedUpdateRemainedTime += Time.deltaTime;
            const float TIME_BASED_UPDATE_TERM = 60.0f;
            if (timeBasedUpdateRemainedTime >= TIME_BASED_UPDATE_TERM)
            {
                timeBasedUpdateRemainedTime -= TIME_BASED_UPDATE_TERM;
                // Only the slot states are recomputed here. The description texts and the button
                // state keep their values from when the panel opened.
                UpdateTimeInfo();
            }
        }
    }

    public override void OnRegistered()
    {
        base.OnRegistered();
        // The slot list is built once at registration, so permititems always holds exactly three
        // items in first, second, third order.
        this.InitSlidingPanel("NeedTicketUI", this.window, null, true);

        var permit1 = new PermitUIItem
        {
            numberlabel = permitfirstlabel,
            statelabel = permitfirststatelabel,
            idlabel = permitfirstidlabel,
            spriteportrait = firstportrait,
            textureportrait = firstportraittexture,
        };

        var permit2 = new PermitUIItem
        {
            numberlabel = permitsecondlabel,
            statelabel = permitsecondstatelabel,
            idlabel = permitsecondidlabel,
            spriteportrait = secondportrait,
            textureportrait = secondportraittexture,
        };

        var permit3 = new PermitUIItem
        {
            numberlabel = permitthirdlabel,
            statelabel = permitthirdstatelabel,
            idlabel = permitthirdidlabel,
            spriteportrait = thirdportrait,
            textureportrait = thirdportraittexture,
        };

        permititems.Add(permit1);
        permititems.Add(permit2);
        permititems.Add(permit3);
    }

    protected override void OnFinishPanelOuterTween()
    {
        base.OnFinishPanelOuterTween();
        // After the panel has slid out, the collection guide message is sent only when the stage
        // has no entry in DictReadyonlyPassedTicket.
        if (WaterToss.Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(stageno) == false)
        {
            GameSystem.Dispatch(new CollectionGuideAfterClosed());
        }
    }

    protected override bool ClosePanel()
    {
        // If the base class declines to close, the lock taken when the panel opened stays in
        // place.
        if ((base.ClosePanel() == false))
        {
            return false;
        }

        // Releases the lock taken in the Showed handler, with a 0.5 delay.
        this.lockbtn.Unlock(0.5f, "TicketPoint UI Closed");
        return true;
    }

    #region CUI EventHandler

    [Handler]
    private void Handler_NeedTicketUIController_OpenNeedTicket(OpenNeedTicketUI e)
    {
        this.stageno = e.stageno;
        this.current = e.current;
        this.dateget = e.dateget;
        this.permitpersons = e.permitpersons;
        this.currentpersonid = e.currentpersonid;

        // All fields must be set before SetVisible runs, because making the layer visible raises
        // the Showed event that reads them.
        this.stageInfo = mapController.GetStage(e.stageno);

        UIELayerManager.SetVisible("NeedTicketUI", true);
    }

    [Handler("NeedTicketUI")]
    private void Handler_FriendUI_Layer_Enabled(UIELayerManager.Showed e)
    {
        if (e.isVisible)
        {
            this.lockbtn.Lock("TicketPoint UI Open");
            // The order matters here. SetTicketInfo builds ownedpersonkeyvalue and, through
            // UpdateTimeInfo, sets permitedinformation. SetDescriptions and IsContinue read both.
            this.InitVariables();
            SetTicketInfo();

            SetDescriptions();
            this.UpdateButtonState(IsContinue());

            BeginPanelInnerTween(this.window, true, -1500f);
        }
    }

    [Handler("NeedTicketUI_Panel/Request_Button")]
    private void Handler_NeedTicketUI_Panel_RequestButton(UIEEventDispatcher.Clicked e)
    {
        this.requestIndicatorSprite.gameObject.SetActive(false);
        this.requestIndicatorFailedSprite.gameObject.SetActive(false);

        // Hides any earlier pending or failed indicator, then opens the send UI in Permits mode
        // with the current list of people already asked.
        var msg = new SendTicketUIController.OpenSendTicketUI()
        {
            type = SendTicketUIController.Type.Permits,
            PermitedUIDcodeList = this.permitpersons
        };
        GameSystem.Dispatch(msg);
    }

    [Handler("NeedTicketUI_Panel/Buy_Button")]
    private void Handler_NeedTicketUI_Panel_BuyButton(UIEEventDispatcher.Clicked e)
    {
        var msg = new PurchaseItemUIController.RequestOpen()
        {
            shopItemInfo = WaterToss.Model.ShopInfo.ticketItem
        };
        MasterAudio.PlaySound("ButtonPressed");
        GameSystem.Dispatch(msg);
    }

    [Handler("NeedTicketUI_Panel/Continue_Button")]
    private void Handler_NeedTicketUI_Panel_ContinueButton(UIEEventDispatcher.Clicked e)
    {
        GameSystem.Dispatch(new Permitted());
    }

    [Handler("NeedTicketUI_Panel/Exit_Button")]
    private void Handler_NeedTicketUI_Panel_ExitButton(UIEEventDispatcher.Clicked e)
    {
        // When the continue button is showing, the stage is already permitted, so exiting counts
        // as continuing and saves. Otherwise the panel just closes.
        if (this.continueButton.gameObject.activeSelf)
        {
            GameSystem.Dispatch(new Permitted());
        }
        else
        {
            this.ClosePanel();
        }
    }

    [Handler]
    private void Handler_ParseController_ItemPurchased(ParseController.ItemPurchased e)
    {
        // Only refill-permit purchases concern this panel. A successful one grants entry at once,
        // and a failed one leaves the panel open.
        if (e.isRefillPermit == false)
        {
            return;
        }

        if (e.success)
        {
            GameSystem.Dispatch(new Permitted());
        }
    }

    [Handler]
    private void Handler_NeedTicketController_Permitted(Permitted e)
    {
        // Requests a save before closing. The save is requested every time, whether the permit
        // came from the continue button, the exit button or a purchase.
        GameSystem.Dispatch(new StorageController.RequestSave());
        this.ClosePanel();
    }

    [Handler]
    public void Handler_Person_ProfileLoaded(Person.ProfileLoaded e)
    {
        // Portraits load asynchronously. A profile that arrives after the panel has closed, or
        // before the slot data exists, is ignored.
        if (UIELayerManager.GetVisible("NeedTicketUI") == false)
        {
            return;
        }

        if (this.ownedpersonkeyvalue == null)
        {
            return;
        }

        for (int a = 0; a < this.ownedpersonkeyvalue.Count; a++)
        {
            if (this.ownedpersonkeyvalue[a].Key == e.Profile)
            {
                // Only people in the first three entries have a slot, so a match at index 3 or
                // above changes nothing.
                if (a < this.permititems.Count)
                {
                    this.permititems[a].textureportrait.mainTexture = e.Profile.GetProfileTexture();
                }
                break;
            }
        }
    }

    [Handler(HandlerPriority.Early)]
    private void Handler_DelayedRequestController_RequestPermits(DelayedRequestController.RequestPermits e)
    {
        this.requestButton.enabled = false;
        this.requestIndicatorSprite.gameObject.SetActive(true);
        this.requestIndicatorFailedSprite.gameObject.SetActive(false);
    }

    [Handler]
    private void Handler_DelayedRequestController_PermitsResponsed(DelayedRequestController.PermitsResponsed e)
    {
        this.requestButton.enabled = true;
        this.requestIndicatorSprite.gameObject.SetActive(false);

        // On success, names in NotSendList are appended to permitpersons, skipping duplicates.
        // That list goes to the send UI on the next request click. On failure, the failed
        // indicator stays up until the next open or click.
        if (e.RequestSucceeded)
        {
            foreach (string person in e.NotSendList)
            {
                if (this.permitpersons.Contains(person) == false)
                {
                    this.permitpersons.Add(person);
                }
            }
        }
        else
        {
            this.requestIndicatorFailedSprite.gameObject.SetActive(true);
        }
    }
    #endregion

    #region UI Update

    private void InitVariables()
    {
        this.timeBasedUpdateRemainedTime = 0;

        this.requestIndicatorSprite.gameObject.SetActive(false);
        this.requestIndicatorFailedSprite.gameObject.SetActive(false);
    }

    private void SetDescriptions()
    {
        // The TimeConstraint is truncated to whole hours. For example, 7.5 hours becomes 7.
        int hour = (int)this.stageInfo.Setup.TimeConstraint.TotalHours;
        // The place name shown comes from the stage after this one. It uses the country label, or
        // the city label when the country label is empty.
        var stageinfo = this.mapController.GetStage(stageno + 1);
        string body = stageinfo.Setup.Info.countryLabelText;
        if (string.IsNullOrEmpty(body)) { body = stageinfo.Setup.Info.cityLabelText; }

        if (IsContinue())
        {
            this.descriptionTopLabel.text = WaterToss.Model.Localization.Format(2134870247, body);
            this.descriptionBottomLabel.text = WaterToss.Model.Localization.Format(1672255635);
        }
        else
        {
            this.descriptionTopLabel.text = WaterToss.Model.Localization.Format(2527633527, body, hour);
            // Shows how many slots are still missing. For example, one granted slot gives 2.
            this.descriptionBottomLabel.text = WaterToss.Model.Localization.Format(2903207860, 3 - this.permitedinformation);
        }
    }

    private void SetTicketInfo()
    {
        var freeticketitem = WaterToss.Model.ShopInfo.ticketItem;

        if (freeticketitem != null)
        {
            // A price of 0 shows the free markers. The cost label then shows the regular ticket
            // item price, and the free label shows the 0. A non-zero price goes straight into the
            // cost label.
            int price = WaterToss.Model.ShopInfo.GetPermitPrice(this.stageno);
            this.freeLabel.gameObject.SetActive(price == 0);
            this.freeIconEnableLineSprite.gameObject.SetActive(price == 0);
            this.freeIconEventSprite.gameObject.SetActive(price == 0);

            if (price == 0)
            {
                this.costLabel.text = freeticketitem.price.ToString();
                this.freeLabel.text = price.ToString();
            }
            else
            {
                this.costLabel.text = price.ToString();
            }

            // Runs after the free label's active state is set, because the layout reserves room
            // for that label only when it is active.
            RepositionBuyButtonLabels();
        }
        else
        {
            this.freeLabel.gameObject.SetActive(false);
            this.freeIconEnableLineSprite.gameObject.SetActive(false); 
            this.freeIconEventSprite.gameObject.SetActive(false);
        }

        this.ownedpersonkeyvalue = WaterToss.Model.UserInfo.ParticipatingEvents.Where(_ => _.Value == stageno).ToList();

        UpdateTimeInfo();
    }

    private void UpdateTimeInfo()
    {
        var datetime = this.dateget;

        var tickettime = this.stageInfo.Setup.TimeConstraint;

        // Only the first three participating people can fill slots. total starts at three times
        // the stage's TimeConstraint and drops by one constraint per slot, so slot a is compared
        // against (a + 1) constraints.
        int length = Math.Min(this.ownedpersonkeyvalue.Count, 3);
        var total = new TimeSpan();
        for (int a = 0; a < 3; a++)
        {
            total += tickettime;
        }

        this.permitedinformation = 0;
        // Slots are walked from the third down to the first. Slots below length are filled by
        // people and counted. When currentpersonid equals stageno, the other slots are shown as
        // granted but not counted. Otherwise a slot is granted once dateget reaches current plus
        // its constraints. Example with an 8-hour constraint: if dateget is 20 hours after
        // current, slot 2 shows 4 hours remaining, and slots 1 and 0 are granted.
        for (int a = (3 - 1); 0 <= a; a--)
        {
            if ((length > a))
            {
                UpdatePermitFromTicket(a);
                this.permitedinformation++;
            }
            else if (this.stageno == this.currentpersonid)
            {
                UpdatePermitFromTime(a);
            }
            else
            {
                var diff = this.current + total - datetime;

                if ((diff <= TimeSpan.Zero))
                {
                    this.UpdatePermitFromTime(a);
                    this.permitedinformation++;
                }
                else
                {
                    this.UpdateDepermit(a, diff);
                }
            }

            total -= tickettime;
        }
    }

    private void UpdatePermitFromTicket(int index)
    {
        var item = this.permititems[index];

        // The slot shows the person's name and profile texture instead of the state text. A null
        // person leaves the name empty.
        item.idlabel.gameObject.SetActive(true);
        item.textureportrait.gameObject.SetActive(true);
        item.statelabel.gameObject.SetActive(false);

        item.numberlabel.color = lightedtextcolor;
        // The slot number is shown 1-based.
        item.numberlabel.text = WaterToss.Model.Localization.Format(1414804502, index + 1);

        var key = this.ownedpersonkeyvalue[index].Key;
        if (key != null)
        {
            item.idlabel.text = key.DisplayName;
            item.textureportrait.mainTexture = key.GetProfileTexture();
        }
        else
        {
            item.idlabel.text = string.Empty;
        }
    }

    private void UpdatePermitFromTime(int index)
    {
        var item = this.permititems[index];
        // A slot granted by time hides the name and the portrait sprite and shows the granted
        // state text.
        item.idlabel.gameObject.SetActive(false);
        item.spriteportrait.gameObject.SetActive(false);
        item.statelabel.gameObject.SetActive(true);

        item.numberlabel.color = lightedtextcolor;
        item.numberlabel.text = WaterToss.Model.Localization.Format(1414804502, index + 1);
        item.statelabel.color = lightedtextcolor;
        item.statelabel.text = WaterToss.Model.Localization.Format(630093276);

    }

    private void UpdateDepermit(int index, TimeSpan diff)
    {
        var item = this.permititems[index];
        item.idlabel.gameObject.SetActive(false);
        item.spriteportrait.gameObject.SetActive(false);
        item.statelabel.gameObject.SetActive(true);

        item.numberlabel.color = darkedtextcolor;
        item.numberlabel.text = WaterToss.Model.Localization.Format(2737774716, index + 1);
        item.statelabel.color = darkedtextcolor;
        // At one day or more, the text shows whole days plus the rounded-up total hours modulo 24.
        // For example, 1 day 5.5 hours gives ceil(29.5) = 30, and 30 % 24 = 6, so it shows (1, 6).
        // Below that, it shows the rounded-up total hours.
        if (Mathf.CeilToInt((float)diff.Days) >= 1)
        {
            item.statelabel.text = WaterToss.Model.Localization.Format(600637342, Mathf.CeilToInt((float)diff.Days), (Mathf.CeilToInt((float)diff.TotalHours) % 24));
        }
        else if (Mathf.CeilToInt((float)diff.TotalHours) >= 1)
        {
            item.statelabel.text = WaterToss.Model.Localization.Format(3489772758, Mathf.CeilToInt((float)diff.TotalHours));
        }
        else
        {
            item.statelabel.text = WaterToss.Model.Localization.Format(454663877, Mathf.CeilToInt((float)diff.TotalMinutes));
        }
    }

    private void UpdateButtonState(bool bol)
    {
        if (bol)
        {
            this.buyButton.gameObject.SetActive(false);
            this.requestButton.gameObject.SetActive(false);
            this.continueButton.gameObject.SetActive(true);
            stampSprite.gameObject.SetActive(true);
            // When the player may continue, the buy and request buttons are replaced by the
            // continue button and a randomly chosen stamp.
            RandomStampMaker.instance.ApplyRandomStamp(stampSprite);
        }
        else
        {
            this.buyButton.gameObject.SetActive(true);
            this.requestButton.gameObject.SetActive(true);
            this.continueButton.gameObject.SetActive(false);
            stampSprite.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Continuing is allowed when all three slots are granted, or when currentpersonid equals
    /// stageno.
    /// </summary>
    private bool IsContinue() { return (this.permitedinformation == 3) || this.currentpersonid == this.stageno; }

    /// <summary>
    /// Lays out the buy label, cost icon, cost label and optional free label in one row centred on
    /// zero. Each element is spaced 10 units from the next. Example with the free label hidden:
    /// widths 60, 20 and 30 give a total of 130. The positions are then -65 for the buy label, 5
    /// for the icon, 35 for the cost label and 30 for the enable line, which sits midway in the gap
    /// before the cost label.
    /// </summary>
    private void RepositionBuyButtonLabels()
    {
        const float FREE_OR_COST_SPACE_X = 10.0f;
        const float COST_ICON_SPACE_X = 10.0f;
        const float SPACE_TO_PRICE_X = 10.0f;

        float buyTextWidth = this.buyLabel.printedSize.x;
        float iconWidth = this.freeIconSprite.localSize.x;
        float costTextWidth = this.costLabel.printedSize.x;
        float freeContentWidth = 0.0f;
        float freeSpace = 0.0f;

        if (this.freeLabel.gameObject.activeSelf)
        {
            freeContentWidth = this.freeLabel.printedSize.x;
            freeSpace = FREE_OR_COST_SPACE_X;
        }

        float totalLabelWidth = buyTextWidth;
        totalLabelWidth += SPACE_TO_PRICE_X;
        totalLabelWidth += iconWidth;
        totalLabelWidth += COST_ICON_SPACE_X;
        totalLabelWidth += costTextWidth;
        totalLabelWidth += freeSpace;
        totalLabelWidth += freeContentWidth;

        float posX = 0;

        posX = -totalLabelWidth / 2.0f;
        SetLocalPositionX(buyLabel.transform, posX);
        posX += buyTextWidth;

        posX += SPACE_TO_PRICE_X;
        SetLocalPositionX(freeIconSprite.transform, posX);
        posX += iconWidth;

        posX += COST_ICON_SPACE_X;
        SetLocalPositionX(freeIconEnableLineSprite.transform, posX - COST_ICON_SPACE_X / 2.0f);
        SetLocalPositionX(costLabel.transform, posX);

        posX += costTextWidth + freeSpace;
        SetLocalPositionX(freeLabel.transform, posX);
    }

    private void SetLocalPositionX(Transform tf, float posX)
    {
        var pos = tf.localPosition;
        pos.x = posX;
        tf.localPosition = pos;
    }

    #endregion
}
