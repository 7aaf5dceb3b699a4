using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

using Parse;
using Cloud;
using Melvezo;
using WaterToss;
using static WaterToss.GameInfo;

public class ParseController : Melvezo.Module
{
    /** 페이스북 로그인 상태를 알아볼 때 사용합니다. */
    [Melvezo.Injection(false)]
    private FBController fbController = null;

    /** 트위터 로그인 상태를 알아볼 때 사용합니다. */
    [Melvezo.Injection(false)]
    private TwitterController twitterController = null;

    /** 로그인시 구글, 로컬 플래그를 참조합니다. */
    [Melvezo.Injection(false)]
    private LoginController loginController = null;

    /** ParseResponseMessage */
    public class ParseResponseMessage : Melvezo.MessageBase
    {
        /** Success */
        private bool m_Success = false;

        /** @brief Success */
        public bool success
        {
            get
            {
                return m_Success;
            }
            set
            {
                m_Success = value;
            }
        }

        /** ErrorCode */
        private int m_errCode = 0;

        /** @brief ErrorCode */
        public int errCode
        {
            get { return m_errCode; }
            set { m_errCode = value; }
        }

        public ParseResponseMessage()
        {
            success = false;
        }
    }

    /** PopupUI의 Nickname의 응답값을 받았을 경우 오버라이딩 처리합니다.*/
    public class RequestQueryChangeNickname : Melvezo.MessageBase
    {
        /** nickname */
        public string nickname;
    }

    /** Heart를 보내고 받은 뒤 처리를 합니다. */
    public class HeartSent : ParseResponseMessage
    {
        /** target Person */
        public Person target;
    }

    /** OnBoardingUI, Setting(Test)에서 MessagesUsed가 끝났을 경우 처리합니다. */
    public class MessagesUsed : ParseResponseMessage
    {
        /** used Messages */
        public List<Mail> fromMessages;
    }

    /** TicketAutoResponseFlow가 끝났을 경우 처리합니다. */
    public class TicketAutoResponsed : ParseResponseMessage
    {
    }

    /** Stage Records를 얻을 경우 처리합니다. */
    public class GetStageRecords : ParseResponseMessage
    {
        public int stageIndex;
    }

    /** 캐쉬를 구매했을 경우 메세지 입니다. */
    public class CashPurchased : ParseResponseMessage
    {
        public string itemId;
        public string receiptData;
        public int heartRemained;
        public int permitRemained;
        public int cashRemained;
        
        public Dictionary<string, object> items;
    }

    /** 상점에서 아이템을 구매한 경우 오버라이딩 처리합니다. */
    public class ItemPurchased : ParseResponseMessage
    {
        public string itemId;
        public bool isRefillHeart;
        public bool isRefillPermit;

        public int heartRemained;
        public int permitRemained;
        public int cashRemained;
    }

    public class QueryStagePermit : ParseController.ParseResponseMessage
    {
        public int stageIndex;
    }

    /** 스테이지의 퍼밋을 클리어 했을 경우 오버라이딩 처리합니다. */
    public class StagePermitted : ParseResponseMessage
    {
        public int stageIndex;
        public List<ParseUser> users;
        public DateTime joinTime;
        public DateTime publishTime;
        public List<object> friendIds;
        public int requestInterval;
    }

    /** QueryTicketAutoResponse를 요청 했을 경우 오버라이딩 처리합니다. */
    public class QueryTicketAutoResponseState : Melvezo.MessageBase
    {
        public MailUIController.QueryTicketAutoResponse message;
        public Step step;
        public bool success;

        public List<object> ignoredFriendIds;
        public List<object> friendIds;

        public enum Step
        {
            Initial,
            IgnoredFriendIds,
            FriendIds,
        }
    }

    /** 업데이트를 해야한다면 타이틀로 돌아가기 처리합니다. */
    public class ServiceErrorKicked : Melvezo.MessageBase
    {
    }

    /** @brief Module.Update() */
    public override void Update()
    {
        RefreshStatus();
    }

    /** @brief Module.OnRegistered() */
    public override void OnRegistered()
    {
        InitializeParseComponent();
    }

    /** 로비에서 패킷 io에 대한 상태를 체크하며 다른 유저로 부터 정보를 받는 함수*/
    void RefreshStatus()
    {
        if (Melvezo.UIELayerManager.GetVisible("Map") == false)
            return;

        if (loginController.IsLoggedIn == false)
            return;

        if (Model.ServerInfo.CanRefreshStatus())
        {
            var request = Cloud.QueryStatusEx.CallAsync(Melvezo.GameSystem.Config["Version"], 
                                                        Model.ServerInfo.LastRefreshStatusTime,
                                                        Model.UserInfo.Friends.Keys);
            request.Response.ResponseMessageId = "Refresh";

            // Refresh 최초 호출 시간 갱신.
            Model.ServerInfo.UpdateRefreshStatusTime();
        }
    }

    /** parse component를 초기화 합니다.*/
    public static void InitializeParseComponent()
    {
        ParseInitializeBehaviour pib = UnityEngine.Object.FindObjectOfType<ParseInitializeBehaviour>();
        if (pib == null)
        {
            Debug.LogError("ParseController.OnRegistered(): Can't find the ParseInitializeBehavior");
            return;
        }
            
        // 파스 인스턴스 초기화가 이미 되어 있으면 다시 하지 않습니다.
        if (pib.dotnetKey.IsNullOrEmpty())
        {          
            // 로컬라이징 변수로 설정
            pib.applicationID   = LocaleConfig.ParseAppId;
            pib.dotnetKey       = LocaleConfig.ParseDotnetKey;
            pib.Awake();
        }
    }

    /** 오류코드를 Parse에 보고합니다. */
    public static void ReportCase( string _code )
    {
        InitializeParseComponent();

        string clientVersion = Melvezo.GameSystem.Config[ "Version" ];
        Cloud.ReportCrash.CallAsync( Model.UserInfo.MyId, clientVersion, "Report", _code, LocaleConfig.IsDebugMenu );
    }    

    public static string LocaleText(Parse.ParseObject ret, string key)
    {
        return LocaleText(ret, key, string.Empty);
    }

    public static string LocaleText(Parse.ParseObject ret, string key, string defaultValue)
    {
        if (LocaleConfig.UseDifferentLanguage == true)
        {
            // 다국어 처리 후 한국 번역문이 {} 형식으로 되어있기 때문에 원본 형식을 사용합니다.
            object obj = null;
            if ( ret.TryGetValue (key + "ML", out obj) == true)
            {
                // 우선 다국어 테이블에 obj가 있다는 가정하에서 지역별 문자열을 얻습니다.
                Dictionary<string,object> localeDic = obj as Dictionary<string, object>;
                if (localeDic != null)
                {
                    if (localeDic.TryGetValue(LocaleConfig.CurrentLanguageType.ToString(), out obj) == true)
                    {
                        string localeString = Convert.ToString(obj);
                        return localeString;
                    }
                }
            }            
        }

        if (defaultValue.IsNullOrEmpty())
        {
            // 일단 여기까지 고객센터 관련 default값이 입력되지 않아서 default값이 없을 경우 왼쪽 스트링을 얻어옴.
            string nonMlString = ret.GetOrDefault<string>(key);
            if (nonMlString.IsNullOrEmpty())
                return defaultValue;

            defaultValue = nonMlString;
        }

        return defaultValue;
    }

    /**
     *  event handler
     */
    #region WaterTossController.StageFinished
    [Melvezo.Handler]
    public void Handler_WaterTossController_StageFinished(WaterTossController.StageFinished msg)
    {
        // Parse 사용할 수 없을 때 메바 호출하지 않음
        if (loginController.IsLoggedIn == false)
            return;

        // 리뷰 기능 구현 (RequestReviewEvent)
        // 친구 초대, 영입 기능 구현 (IntroduceFriendsRoutine)
        if (msg.clear == true)
        {
            if (Model.Data.IsIntroducingFriendStage(Model.StageInfo.stageId) == true && 
                Model.UserInfo.Friends.Count < 15)
            {
#if !UNITY_EDITOR // 에디터상에서는 친구 초대 팝업을 안뜨게 합니다.			
                if (LocaleConfig.UseTutorialIntroduceFriendPassFakeData == false)
                {
                    Cloud.IntroduceFriends.CallAsync();
                }
#endif
            }
            else if (Model.Data.IsReviewPopupStage(Model.StageInfo.stageId) == true)
            {
                // RequestReviewEvent
                IdleMessageController.Enqueue(new ReviewEventController.RequestReviewEvent());
            }
        }
    }
    #endregion WaterTossController.StageFinished

    /** @brief Handler_ParseController_Cheated_Popup */
    #region Handler_ParseController_Cheated_Popup
    [Melvezo.Handler("ParseController/Cheated")]
    private void Handler_ParseController_Cheated_Popup(PopupController.ClosedPopupMessage msg)
    {
        Application.Quit();
    }
    #endregion Handler_ParseController_Cheated_Popup

    /** @brief Handler_RemoveFriend_Response */
    #region Handler_RemoveFriend_Response
    [Melvezo.Handler]
    public void Handler_RemoveFriend_Response(Cloud.RemoveFriends.Response response)
    {
        if( response.hasNoError && response.response >= 0 )
        {
            // 클라이언트 데이터를 업데이트합니다.
            for (int i = 0; i < response.InvalidRequest.Count; i++)
            {
                string id = response.InvalidRequest[i] as string;
                if (id != null)
                {
                    Model.UserInfo.Friends.Remove(id);
                }
            }
            Model.UserInfo.MyMe.friendIds
                = response.FriendList.Cast<string>().ToList<string>();
            Model.UserInfo.RefreshActiveFriends();
		}
    }
    #endregion Handler_RemoveFriend_Response

    #region Handler_QueryChangeNickname
    [Melvezo.Handler]
    private void Handler_QueryChangeNickname( RequestQueryChangeNickname msg )
    {
        // 진행 도중 클라이언트가 굉장히 빨랐을 경우 처리입니다.
        if (Model.UserInfo.MyMe == null)
        {
            // 일단 실패처리
            ChangeNickname.Response response = new ChangeNickname.Response();
            response.isError = true;
            response.RealName = msg.nickname;

            Melvezo.GameSystem.Dispatch( response );
            return;
        }

        QueryChangeNickname(msg);
    }
    #endregion Handler_QueryChangeNickname

    /** @brief QueryChangeNickname */
    #region QueryChangeNickname
    void QueryChangeNickname( RequestQueryChangeNickname data )
    {        
        // 닉네임 정리 처리를 합니다.
        string nickName = data.nickname;
        nickName        = nickName.Trim();
        string [] splitNick = nickName.Split ( new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries );
        // A name of blanks alone fails, answered on the next update as the server's answer would be.
        if (splitNick.Length == 0)
        {
            ChangeNickname.Response response = new ChangeNickname.Response();
            response.isError = true;
            response.RealName = data.nickname;
            Melvezo.GameSystem.ReserveDispatch( 0f, response );
            return;
        }
        nickName        = splitNick[0];
        
        ChangeNickname.CallAsync(Helper.Escape(nickName), false);
    }
    #endregion QueryChangeNickname

    /** @brief Handler_ChangeNickname_Response */
    #region Handler_ChangeNickname_Response
    [Melvezo.Handler( Melvezo.HandlerPriority.Early )]
    public void Handler_ChangeNickname_Response(Cloud.ChangeNickname.Response response)
    {
        if( response.hasNoError == false || response.response < 0 )
            return;
		
        // 닉네임을 저장합니다.
        Model.UserInfo.MyMe.Name = response.RealName;

        // 저장을 합니다.
        Melvezo.GameSystem.Dispatch( new StorageController.RequestSave() );
    }
    #endregion Handler_ChangeNickname_Response

    /** @brief Handler_AddFriend_Response */
    #region Handler_AddFriend_Response
    [Melvezo.Handler]
    public void Handler_AddFriend_Response(Cloud.AddFriend.Response response)
    {
		if( response.hasNoError && response.response >= 0 )
		{
            // 데이터 갱신       
            Model.UserInfo.MyMe.friendIds = response.FriendList.Cast<string>().ToList<string>();
            Model.UserInfo.AddOrUpdatePerson( response.Friend, true );
            Model.UserInfo.RefreshActiveFriends();
		}
    }
    #endregion Handler_AddFriend_Response

    /** @brief Handler_RemoveIgnoredFriends_Response */
    #region Handler_RemoveIgnoredFriends_Response
    [Melvezo.Handler]
    public void Handler_RemoveIgnoredFriends_Response(Cloud.RemoveIgnoredFriends.Response response)
    {
        if (response.hasNoError && response.response >= 0)
        {
            // 클라이언트 데이터 갱신
            Model.UserInfo.MyMe.ignoredFriendIds = response.IgnoredFriends.Cast<string>().ToList<string>();
            Model.UserInfo.RefreshActiveFriends();
        }
    }
    #endregion Handler_RemoveIgnoredFriends_Response

    #region Handler_QueryUseTickets
    [Melvezo.Handler]
    private void Handler_QueryUseTickets(MailUIController.QueryUseMessages req)
    {
        List<string> messageIds = new List<string>();
        for(int i = 0, count = req.mails.Count; i < count; ++i)
        {
            messageIds.Add(req.mails[i].mailId);
        }
            
        var ut = UseMessages.CallAsync(messageIds);
        ut.Response.cookie = req;
    }
    #endregion Handler_QueryUseTickets

    #region Handler_UseTickets_Response
    [Melvezo.Handler]
    public void Handler_UseMessages_Response(Cloud.UseMessages.Response response)
    {
        MailUIController.QueryUseMessages req = response.cookie as MailUIController.QueryUseMessages;
        if ( response.hasNoError && response.response >= 0 )
        {
            int friendHeartCount = 0;
            for( int i = 0 , count = req.mails.Count ; i < count ; ++ i )
            {
                HeartMail mail = req.mails[i] as HeartMail;
                if(mail != null)
                {
                    friendHeartCount++;
                }
            }
            
            Model.GameInfo.Heart += friendHeartCount;
            for(int i = 0 ; i < req.mails.Count; ++i)
            {
                // 메시지들은 런타임에서만 제거함. -> 이후 싱크에서 지워짐.
                Model.UserInfo.Mails.Remove(req.mails[i]);				
            }

            Model.GameInfo.SyncToServer( response.Cash, response.Gold, response.Mileage );
            Model.GameInfo.SetItemsFromParse( response.Items.dictionary );
            Melvezo.GameSystem.Dispatch( new StorageController.RequestSave() );

            ParseController.MessagesUsed messagesUsed = new ParseController.MessagesUsed();
            messagesUsed.success = true;
            messagesUsed.fromMessages = req.mails;
            Melvezo.GameSystem.Dispatch( messagesUsed );
        }
        else
        {
            ParseController.MessagesUsed messagesUsed = new ParseController.MessagesUsed();
            // MessagesUsed 실패시 handler에서 처리함.
            Melvezo.GameSystem.Dispatch( messagesUsed );
        }
    }
    #endregion Handler_UseTickets_Response

    #region Handler_QueryTicketAutoResponses
    [Melvezo.Handler]
    private void Handler_QueryTicketAutoResponses( MailUIController.QueryTicketAutoResponse req )
    {
        ParseController.QueryTicketAutoResponseState state = new ParseController.QueryTicketAutoResponseState();
        state.message = req;
        Handler_QueryTicketAutoResponseState( state );
    }
    #endregion Handler_QueryTicketAutoResponses

    #region Handler_QueryTicketAutoResponseState
    [Melvezo.Handler]
    private void Handler_QueryTicketAutoResponseState( ParseController.QueryTicketAutoResponseState msg )
    {
        bool step_next = false;
        // response 처리
        if( msg.step == ParseController.QueryTicketAutoResponseState.Step.Initial )
        {
            step_next = false;
            // 성공 여부는 체크하지 않습니다.
            if( msg.message.askedIndividually.Count > 0 )
            {
                List<string> objID = new List<string>();
                foreach( Person p in msg.message.askedIndividually )
                {
                    objID.Add(p.Id);
                }
                Cloud.SendHearts.CallAsync( objID );
            }
            if( msg.message.ignored.IsEmpty() == false )
            {
                var ign = Cloud.AddIgnoredFriends.CallAsync( msg.message.ignored );
                ign.Response.cookie = msg;
            }
            else
            {
                ++ msg.step;
                step_next = true;
            }
        }

        if( msg.step == ParseController.QueryTicketAutoResponseState.Step.IgnoredFriendIds )
        {
            if( msg.success == false && step_next == false )
            {
                msg = null;
                ParseController.MessagesUsed ret = new ParseController.MessagesUsed();
                Melvezo.GameSystem.Dispatch( ret );
                return;
            }
            step_next = false;
            if( msg.ignoredFriendIds != null )
                Model.UserInfo.MyMe.ignoredFriendIds = msg.ignoredFriendIds.Cast<string>().ToList<string>();
            if( msg.message.processed.IsEmpty() == false )
            {
                var frd = Cloud.AddFriends.CallAsync( msg.message.processed );
                frd.Response.cookie = msg;
            }
            else
            {
                ++msg.step;
                step_next = true;
            }
        }

        if( msg.step == ParseController.QueryTicketAutoResponseState.Step.FriendIds )
        {
            if( msg.success == false && step_next == false )
            {
                msg = null;
                ParseController.MessagesUsed ret = new ParseController.MessagesUsed();
                Melvezo.GameSystem.Dispatch( ret );
                return;
            }
            step_next = false;
            if( msg.friendIds != null )
            { //프렌드 정상 처리
                foreach( object id in msg.friendIds )
                {
                    Person findPerson = msg.message.requestedFriends.Find( p => p.Id.Equals( id ) );//일단 전역으로 찾는다.
                    if( findPerson == null )
                        continue;
                    Model.UserInfo.Friends.AddOrUpdate( findPerson.Id , findPerson );
                }
                // 갱신
				Model.UserInfo.MyMe.friendIds = msg.friendIds.Cast<string>().ToList<string>();
                Model.UserInfo.RefreshActiveFriends();
            }
            else if( msg.ignoredFriendIds != null )
            { //프렌드 실패했지만 블록처리는 성공함. -> 갱신
                Model.UserInfo.RefreshActiveFriends();
            }
            
            // 리셋메세지 디스패치
            ParseController.TicketAutoResponsed resetMsg = new ParseController.TicketAutoResponsed();
            Melvezo.GameSystem.Dispatch( resetMsg );
        }
    }
    #endregion Handler_QueryTicketAutoResponseState

    /** @brief Handler_AddFriends_Response */
    #region Handler_AddFriends_Response
    [Melvezo.Handler]
    public void Handler_AddFriends_Response(Cloud.AddFriends.Response response)
    {
        ParseController.QueryTicketAutoResponseState state = response.cookie as ParseController.QueryTicketAutoResponseState;
        ++state.step;
        if (response.hasNoError && response.response >= 0)
        {
            state.success = true;
            state.friendIds = response.FriendList;
            Melvezo.GameSystem.Dispatch(state); // 이 핸들러 실행 종료
        }
        else
        {
            state.success = false;
            Melvezo.GameSystem.Dispatch(state); // 이 핸들러 실행 종료
        }
    }
    #endregion Handler_AddFriends_Response

    /** @brief Handler_AddIgnoredFriends_Response */
    #region Handler_AddIgnoredFriends_Response
    [Melvezo.Handler]
    public void Handler_AddIgnoredFriends_Response(Cloud.AddIgnoredFriends.Response response)
    {
        ParseController.QueryTicketAutoResponseState state = response.cookie as ParseController.QueryTicketAutoResponseState;
        if (state != null)
        {
            ++state.step;
            if (response.hasNoError && response.response >= 0)
            {
                state.success = true;
                state.ignoredFriendIds = response.IgnoredFriends;
                Melvezo.GameSystem.Dispatch(state); // 이 핸들러 실행 종료
            }
            else
            {
                state.success = false;
                Melvezo.GameSystem.Dispatch(state); // 이 핸들러 실행 종료
            }
        }
        else
        {
            if (response.hasNoError == false)
                return;

            // UserClass의 차단목록을 갱신함.
            Model.UserInfo.MyMe.ignoredFriendIds = response.IgnoredFriends.Cast<string>().ToList<string>();
            Model.UserInfo.RefreshActiveFriends();
        }
    }
    #endregion Handler_AddIgnoredFriends_Response

    /** @brief Handler_QueryFriendsStageClear_Response */
    #region Handler_QueryFriendsStageClear_Response
    [Melvezo.Handler]
    public void Handler_QueryFriendsStageClear_Response(Cloud.QueryFriendsStageClear.Response response)
    {
		if( response.hasNoError && response.response >= 0 )
        {
			List<StageConciseRecord> records = new List<StageConciseRecord>();
            // records 레코드에 값 주입
            for (int i = 0; i < response.StageClears.Count; ++i)
            {
                StageConciseRecord record = StageConciseRecord.From( response.StageClears[i] );
                records.Add(record);
            }		

			if( records.Count > 0 )
			{
				// Cache records
				Model.UserInfo.RecordsSet.AddOrUpdate(response.Request.StageToQuery, records);
				Melvezo.GameSystem.Dispatch( new StorageController.RequestSave() ); // 저장
			}
			
			// StageDetailUIController.GetStageRecords를 재설정함.
	        ParseController.GetStageRecords message = new ParseController.GetStageRecords();
	        message.success   = true;
			message.stageIndex= response.Request.StageToQuery;
	        Melvezo.GameSystem.Dispatch( message );	// 이 핸들러 실행 종료
		}
        else
        {
            // GetStageRecords 실패시 처리
            Melvezo.GameSystem.Dispatch(new GetStageRecords());
        }
	}
    #endregion Handler_QueryFriendsStageClear_Response
	
    #region Handler_QueryPurchaseCash
    [Melvezo.Handler]
    private void Handler_QueryPurchaseCash(PurchaseItemUIController.QueryPurchaseCash req)
    {
        string eventBy = "google";
        if( UnityEngine.Application.isEditor == true )
            eventBy = "Editor";

        var parsePrice = Cloud.PurchaseCash.CallAsync(req.productId, req.receipt, req.purchaseUnit, eventBy);
        parsePrice.Response.cookie = req;
    }
    #endregion

    #region Handler_PurchaseCash_Response
    [Melvezo.Handler]
    public void Handler_PurchaseCash_Response(Cloud.PurchaseCash.Response response)
    {      
        PurchaseItemUIController.QueryPurchaseCash req = response.cookie as PurchaseItemUIController.QueryPurchaseCash;

        if (response.isError == true)
        {
            ParseController.CashPurchased decashed = new CashPurchased();
            decashed.success = false;
            decashed.errCode = 0;
            decashed.itemId  = req.productId;
            decashed.receiptData = req.receipt;
            Melvezo.GameSystem.Dispatch(decashed);
        }
        else if (response.response >= 0)
        {
            Model.GameInfo.SyncToServer( response.Cash, response.Gold, response.Mileage );
            Model.GameInfo.SetItemsFromParse(response.Items.dictionary);

            ParseController.CashPurchased cashed = new CashPurchased();
            cashed.success = true;
            cashed.errCode = response.response;
            cashed.itemId  = req.productId;
            cashed.receiptData  = req.receipt;
            cashed.heartRemained = response.Cash;
            cashed.permitRemained = response.Gold;
            cashed.cashRemained = response.Mileage;
            cashed.items = response.Items.dictionary;
            Melvezo.GameSystem.Dispatch(cashed);
        }
        else
        {
            ParseController.CashPurchased decashed = new CashPurchased();
            decashed.success = false;
            decashed.errCode = response.response;
            decashed.itemId  = req.productId;
            decashed.receiptData = req.receipt;
            Melvezo.GameSystem.Dispatch(decashed);
        }
    }
    #endregion

    #region Handler_PurchaseItem_Response
    [Melvezo.Handler]
    public void Handler_PurchaseItem_Response(Cloud.PurchaseItem.Response response)
    {
        bool isRefillHeart  = response.Request.itemId == "heart";
        bool isRefillPermit = response.Request.itemId == "permit";
        
        if (response.hasNoError && response.response >= 0)
        {
			// StorageInformation 내부에서도 처리합니다.
            Model.GameInfo.SetItemsFromParse(response.Items.dictionary);

			// 하트 갱신
			if(isRefillHeart)
			{
				if (Model.GameInfo.Heart < 5)
					Model.GameInfo.Heart = 5;
				Model.GameInfo.ResetHeartChargeTimes_Dangerous();						
			}
			
            if (Model.ShopInfo.itemInfoMap.ContainsKey(response.Request.itemId) == true)
            {
                ShopItemInfo shopItemInfo = Model.ShopInfo.itemInfoMap[response.Request.itemId];
                if (shopItemInfo.type == "costume")
                {
                    int costumeTagIndex = Convert.ToInt32(shopItemInfo.imageKey);
                    CostumeInfo costumeState = new CostumeInfo(CostumeInfo.CostumeState.Acquired);
                    Model.GameInfo.AddOrUpdate(costumeTagIndex, costumeState);
                }
            }

			// 저장.
			Model.GameInfo.SyncToServer( response.Cash, response.Gold, response.Mileage );
            Melvezo.GameSystem.Dispatch(new StorageController.RequestSave());

            ParseController.ItemPurchased itemPurchased = new ItemPurchased();
            itemPurchased.success = true;
            itemPurchased.itemId  = response.Request.itemId;
            itemPurchased.errCode = response.response;

            itemPurchased.isRefillHeart  = isRefillHeart;
            itemPurchased.isRefillPermit = isRefillPermit;

            itemPurchased.heartRemained  = response.Cash;
            itemPurchased.permitRemained = response.Gold;
            itemPurchased.cashRemained   = response.Mileage;
            Melvezo.GameSystem.Dispatch( itemPurchased);
        }
        else
        {
            ParseController.ItemPurchased itemPurchased = new ItemPurchased();
            itemPurchased.success = false;
            itemPurchased.errCode = response.response;
            itemPurchased.itemId  = response.Request.itemId;

            itemPurchased.isRefillHeart  = isRefillHeart;
            itemPurchased.isRefillPermit = isRefillPermit;

            // 캐쉬는 실패처리가 되지만 일단 메시지로 처리함.
            Melvezo.GameSystem.Dispatch(itemPurchased);
        }
    }
    #endregion

    #region Handler_DropOutAccount
    [Melvezo.Handler]
    private void Handler_DropOutAccount(AccountDropUIController.QueryDropOutAccount req)
    {
        DropOutAccount.CallAsync();
    }
    #endregion

    #region Handler_QueryMessages_Response
    [Melvezo.Handler( "TicketUI/RefreshMessages" , Melvezo.HandlerPriority.Early )]
    public void Handler_TicketUI_QueryMessages_Response(Cloud.QueryStatusEx.Response response)
    {
        Handle_QueryStatusEx( response );
		
        if(response.hasNoError)
        {
            CheckOverDay();            
        }
    }

    [Melvezo.Handler( "SendTicketUI" , Melvezo.HandlerPriority.Early )]
    public void Handler_SendTicketUI_QueryMessages_Response(Cloud.QueryStatusEx.Response response)
    {
        Handle_QueryStatusEx( response );
			
        if(response.hasNoError)
        {
            CheckOverDay();
        }
    }
    #endregion
    
    [Melvezo.Handler( "Refresh" , Melvezo.HandlerPriority.Early )]
    public void Handler_Refresh_QueryStatus(Cloud.QueryStatusEx.Response response)
    {
        Handle_QueryStatusEx(response);
		
        if (response.hasNoError)
        {
            CheckOverDay();
        }
    }
    
    #region Handler_QueryStatusEx
    [Melvezo.Handler]
    private void Handler_QueryStatusEx(Cloud.QueryStatusEx.Response res)
    {
        // 갱신 처리 시간 갱신
        if( res.hasNoError )
            Model.ServerInfo.UpdateRefreshStatusTime();
    }
    
    private void Handle_QueryStatusEx(Cloud.QueryStatusEx.Response response)
    {
        if (response.hasNoError && response.response >= 0 )
        {
            // 대량 데이터 처리는 비동기로
            Model.UserInfo.SerializePersons(response.personList);
            Model.UserInfo.SerializeMails(response.emailList);
		}
    }
    #endregion
    
    #region Handler_QueryStagePermit
    [Melvezo.Handler]
    private void Handler_QueryStagePermit(ParseController.QueryStagePermit req)
    {
        var qsp = Cloud.QueryStagePermitted.CallAsync();
        qsp.Response.cookie = req;
    }
    #endregion
    
    #region Handler_QueryStagePermitted_Response
    [Melvezo.Handler]
    public void Handler_QueryStagePermitted_Response(Cloud.QueryStagePermitted.Response response)
    {
        ParseController.QueryStagePermit req = response.cookie as ParseController.QueryStagePermit;
        if (response.hasNoError == false)
        {
            ParseController.StagePermitted sp = new ParseController.StagePermitted();
            sp.success = false;
            sp.stageIndex = req.stageIndex;
            Melvezo.GameSystem.Dispatch(sp);
        }
        else if (response.response >= 0)
        {
            // users에게 이전 관리대상 정보를 제거하고 새로운 정보를 추가함.
            foreach (var dic in Model.UserInfo.ParticipatingEvents.ToList())
            {
                if (dic.Value == req.stageIndex)
                {
                    Model.UserInfo.ParticipatingEvents.Remove(dic.Key);
                }
            }
            
            foreach (var user in response.users)
            {
                Person person = Model.UserInfo.AddOrUpdatePerson(user, false);
                Model.UserInfo.ParticipatingEvents.AddOrUpdate(person, req.stageIndex);
                response.friendIds.Add(person.Id);
            }
            
            ParseController.StagePermitted sp = new ParseController.StagePermitted();
            sp.success = true;
            sp.stageIndex = req.stageIndex;
            sp.users = response.users;
            sp.joinTime = response.joinTime;
            sp.publishTime = response.publishTime;
            sp.friendIds = response.friendIds;
            sp.requestInterval = response.requestInterval;
            Melvezo.GameSystem.Dispatch(sp);
        }
        else if (response.response == (int)Cloud.PermittedInfo.PermitError.InvalidPermittedTime)
        {
            ParseController.StagePermitted sp = new ParseController.StagePermitted();
            sp.success = false;
            sp.stageIndex = req.stageIndex;
            Melvezo.GameSystem.Dispatch(sp);
        }
    }
    #endregion
    
    #region Handler_SelectStageUIController_PrepareStartStage
    [Melvezo.Handler]
    private void Handler_SelectStageUIController_PrepareStartStage(SelectStageUIController.PrepareStartStage msg)
    {
		// 로그인이 되어있는 상태에서만 체크하도록 함.
		if( loginController.IsLoggedIn == false )
			return;
    
        // re-check connection
        Cloud.IsOnline.CallAsync();
    }
    #endregion
    
    #region Handler_Cloud_ServiceErrorKicked
    [Melvezo.Handler]
    public void Handler_Cloud_ServiceErrorKicked( Cloud.Call.ServiceErrorKicked msg )
    {
        // unsync record들을 강제 제거해준 후에 저장.
        Model.GameInfo.ClearAllUnsyncedRecords();
        Melvezo.GameSystem.Dispatch( new StorageController.RequestSave { saveNow = true } ); // 강제 저장.
        Melvezo.GameSystem.Dispatch( new StorageController.RequestLock { isLock = true } ); // 파일 잠금.
        Melvezo.GameSystem.Dispatch( new ParseController.ServiceErrorKicked() , "ServiceErrorKicked" ); // 팝업 출력 -> 타이틀로 이동
    }
    #endregion
    
    #region Handler_Call_ServiceErrorUnknown
    [Melvezo.Handler]
    public void Handler_Call_ServiceErrorUnknown( Cloud.Call.ServiceErrorUnknown msg )
    {
        Debug.LogError( "ServiceErrorUnknown: " + msg.ServiceErrorCode );
    }
    #endregion
    
    #region Handler_PopupController_AskDontShowAgain
    [Melvezo.Handler( "ServiceErrorKicked" )]
    public void Handler_PopupController_AskDontShowAgain( PopupController.ClosedPopupMessage msg )
    {
        Application.Quit();
    }
    #endregion
	
	#region CheckOverDay
	private void CheckOverDay()
	{
        // 서버 점검 등을 통한 재로그인
        if (Model.ServerInfo.IsNeedRelogin() == true)
        {
            Melvezo.GameSystem.Dispatch(new LoginController.RequestLogout());
            Melvezo.GameSystem.Dispatch(new LoginController.RequestLogin());
        }
	}
	#endregion
}
