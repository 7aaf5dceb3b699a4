using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using UnityEngine;
using WaterToss;
using WaterToss;

/// <summary>
/// Diary panel that slides in and shows the day's effect, an attendance calendar with stamps, and a
/// profile report. Each section is rebuilt only when its dirty flag is set.
/// </summary>
public class TravelDiaryUIController : SlidingPanelUIController
{
	#region Constant

	/// <summary>
	/// 리포트 - 적립 기록의 가로 정렬 시작좌표
	/// </summary>
	const float REPORT_CELL_POSX = -242F;

	/// <summary>
	/// 일정 - 달력 셀의 가로 정렬 시작좌표
	/// </summary>
	const float SCHEDULE_CELL_POSX = 80F;

	/// <summary>
	/// 일정 - 달력 셀의 세로 정렬 시작좌표
	/// </summary>
	const float SCHEDULE_CELL_POSY = 220F;

	/// <summary>
	/// 리포트, 일정 - 달력 셀의 격자 크기
	/// </summary>
	const float CELL_GRID_SIZE = 80F;

	/// <summary>
	/// 활성화된 여행일지 일정의 텍스트 컬러
	/// </summary>
	const string ACTIVATED_CELL_TEXTCOLOR = "[2E434A]";

	/// <summary>
	/// 비활성화된 여행일지 일정의 텍스트 컬러
	/// </summary>
	const string IDLE_CELL_TEXTCOLOR = "[FF0000]";

	#endregion


	#region InspectorObject

	/// <summary>
	/// 로그인 모듈
	/// </summary>
	[Injection(false)]
	private LoginController m_loginController;

	/// <summary>
	/// 패널 인스펙터
	/// </summary>
	[SceneInjection("UIRoot", "TravelDiaryUI_Panel", "Window")]
	private GameObject m_panel;

	/// <summary>
	/// 배경 인스펙터
	/// </summary>
	[SceneInjection("UIRoot", "TravelDiaryUI_Panel", "Background_Sprite")]
	private UISprite m_bg;

	/// <summary>
	/// 보상표 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/RewardTables")]
	private Transform m_report_bg;

	/// <summary>
	/// 요일 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/Week_Label")]
	private UILabel m_weeks_Text;


	/// <summary>
	/// 요일 효과 제목 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/DailyEffect_Label")]
	private UILabel m_dayeffect_title;


	/// <summary>
	/// 요일 효과 설명 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/DailyEffect_Desc_Label")]
	private UILabel m_dayeffect_Text;


	/// <summary>
	/// 요일 효과 스프라이트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/DailyEffect_Sprite")]
	private UISprite m_dayeffect_sprite;

	/// <summary>
	/// 기념일 셀 스프라이트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/DailySchedule_Back_Sprite")]
	private UISprite m_dailySchedule_Sprite;

	/// <summary>
	/// 기념일 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/DailySchedule_Desc_Label")]
	private UILabel m_dailyScheduleDesc_Text;


	/// <summary>
	/// 기념일 보조 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/DailySchedule_Subscript_Label")]
	private UILabel m_dailyScheduleSub_Text;



	/// <summary>
	/// 월간 일정 셀 스프라이트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/MonthlySchedule_Back_Sprite")]
	private UISprite m_monthlySchedule_Sprite;

	/// <summary>
	/// 월간 일정 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/MonthlySchedule_Desc_Label")]
	private UILabel m_monthlyScheduleDesc_Text;

	/// <summary>
	/// 월간 일정 보조 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ScheduleContents/MonthlySchedule_Subscript_Label")]
	private UILabel m_monthlyScheduleSub_Text;


	/// <summary>
	/// 프로필 사진 텍스쳐 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ReportContents/MyPicture_Texture")]
	private UITexture m_myPicTexture;

	/// <summary>
	/// 닉네임 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ReportContents/Name_Label")]
	private UILabel m_name;

	/// <summary>
	/// 프렌드코드 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ReportContents/FriendCode_Label")]
	private UILabel m_friendCode;

	/// <summary>
	/// 도장 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ReportContents/Stamp_Label")]
	private UILabel m_stamp;

	/// <summary>
	/// 아이템 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ReportContents/Collection_Label")]
	private UILabel m_collectionLabel;

	/// <summary>
	/// 나나 코스튬 텍스트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ReportContents/NanaCostume_Label")]
	private UILabel m_nanaCostume;

	/// <summary>
	/// 컬렉션 셋트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ReportContents/CollectionSet_Label")]
	private UILabel m_collectionSet;

	/// <summary>
	/// 콜렉션 이펙트 인스펙터
	/// </summary>
	[SceneInjection("UIRoot/TravelDiaryUI_Panel/ReportContents/CollectionEffect_Label")]
	private UILabel m_collectionEffect;

	#endregion



	#region Member

	/// <summary>
	/// 달력 셀 스프라이드 리스트
	/// </summary>
	private List<UISprite> m_stampSprites = new List<UISprite>();

	/// <summary>
	/// 달력 셀 스프라이드 리스트
	/// </summary>
	private List<UISprite> m_childSprites = new List<UISprite>();

	/// <summary>
	/// 월간 테이블 업데이트 실행 여부
	/// </summary>
	bool m_IsMonthlyUpdateNeed = true;

	/// <summary>
	/// 리포트 내용 업데이트 실행 여부
	/// </summary>
	bool m_IsReportUpdateNeed = true;

	/// <summary>
	/// 프로필 사진 다운로드 업데이트 실행 여부
	/// </summary>
	private bool m_isDownloadSystemProfilePicture = true;

	/// <summary>
	/// 도장 애니메이션 실행 여부
	/// </summary>
	private bool m_isStampAnimated = true;
	#endregion

	public override void OnRegistered()
	{
		base.OnRegistered();

		InitSlidingPanel("TravelDiaryUI", m_panel, m_bg, true);
	}

	public override void Update()
	{
		base.Update();
	}

	protected override void OnFinishPanelInnerTween()
	{
        base.OnFinishPanelInnerTween();

		// Only the last stamp is animated, because it stands for the newest attendance, and
		// UpdateMonthlyStamp left it at zero scale.
		if (CheckStampAnimation() && m_stampSprites.Count != 0)
		{
			UISprite sp = m_stampSprites.Last();
			if (sp != null)
			{
				Chore.Execute<UISprite>(PlayStampChore, sp);
			}
		}
	}

	[Handler("TravelDiaryUI")]
	public void Handler_TravelDiaryUI_Layer_Enabled(UIELayerManager.Showed msg)
	{
        if (msg.isVisible == true)
        {
            // Refresh runs when the panel becomes visible, so changes made while it was hidden
            // show on the next open.
            BeginPanelInnerTween(true, true, -1500f);

			UpdateSchedules();
            UpdateReports();
            DownloadPicture();
		}
    }

	[Handler]
	public void Handler_LoginController_LoginFinished(LoginController.LoginFinished msg)
	{
		if(msg.Success)
		{
			m_IsMonthlyUpdateNeed = true;
			// A new stamp on this login re-arms the animation. PlayStampChore sets the flag back
			// to true, so it plays once per new stamp.
			if (Model.UserInfo.isUpdateStamp)
				m_isStampAnimated = false;
		}
	}

	/// <summary>
	/// 닫기 버튼을 누름
	/// </summary>
	/// <param name="msg">패실 이벤트 메시지</param>
	[Handler("TravelDiaryUI_Panel/Exit_Button")]
	public void Handler_TravelDiaryUI_Exit_Button(UIEEventDispatcher.Clicked msg)
	{
		ClosePanel();
	}

	[Handler]
	public void Handler_TravelDiaryUIController_DownloadedPicture(Person.ProfileLoaded msg)
	{
		if (msg.Profile.Id == Model.UserInfo.MyId)
			m_myPicTexture.mainTexture = msg.Profile.GetProfileTexture();
	}

	[Handler]
	public void Handler_WaterTossController_StageFinished(WaterTossController.StageFinished msg)
	{
		if (msg.new_record)
			m_IsReportUpdateNeed = true;
	}

	[Handler]
	public void Handler_GameInfo_Collection_Updated(GameInfo.CollectionUpdated msg)
	{
		m_IsReportUpdateNeed = true;
	}

	[Handler]
	public void Handler_GameInfo_Costume_Updated(GameInfo.CostumeUpdated msg)
	{
		m_IsReportUpdateNeed = true;
	}

	[Handler]
	public void Handler_Cloud_NicknameChanged(Cloud.ChangeNickname.Response msg)
	{
		if (msg.hasNoError && msg.response >= 0)
			m_IsReportUpdateNeed = true;
	}

	[Handler]
	public void Handler_SNSController_Linked(SNSController.Linked msg)
	{
		if (msg.snsType == SNSController.SNS.Facebook)
			m_isDownloadSystemProfilePicture = true;
	}

	#region Data Updates

	/// <summary>
	/// 리포트 정보를 갱신시킨다.
	/// </summary>
	private void UpdateReports()
	{
		if (m_IsReportUpdateNeed == false)
			return;

		UpdateUserInfo();
		UpdateStamps();
		UpdateCollections();

		m_IsReportUpdateNeed = false;
	}

	/// <summary>
	/// 현재 도장이 들어갈 창을 표기해 준다.
	/// </summary>
	private void UpdateStamps()
	{
		// Clamped so that a player past the last stage still shows the final stage, the maximum
		// playable stage count - 1.
		int stageNumber = Math.Min(Model.GameInfo.NextStage, Model.GameInfo.MaximumPlayableStageCount - 1);
		string stageName = MapController.GetStageName(stageNumber);
		m_stamp.text = string.Format("{0} {1}", stageNumber, stageName);
	}

	/// <summary>
	/// 유저의 닉네임과 프렌드 코드를 출력해준다.
	/// </summary>
	private void UpdateUserInfo()
	{
		if (Model.UserInfo.MyMe != null
			&& !string.IsNullOrEmpty(Model.UserInfo.MyMe.FacebookId))
			m_name.text = Model.UserInfo.MyNameToString;
		else
			m_name.text = Model.Localization.Format(0x3ED2399B);

		string friendCode = Model.UserInfo.MyId;
		if (string.IsNullOrEmpty(friendCode))
		{
			m_friendCode.text = "---,---,---";
		}
		else
		{
			// The second comma is inserted first so the index of the first one stays valid.
			// "123456789" becomes "123,456,789". This needs at least 6 characters, or Insert
			// throws.
			friendCode = friendCode.Insert(6, ",");
			friendCode = friendCode.Insert(3, ",");
			m_friendCode.text = friendCode;
		}
	}

	/// <summary>
	/// 수집 셋트, 코스튬, 컬렉션 효과를 갱신한다.
	/// </summary>
	private void UpdateCollections()
	{
		int collections = Model.GameInfo.GetCollectionsCount();
		int maxCollections = Model.GameInfo.GetMaxCollectionCount();
		int costumes = Model.GameInfo.GetCostumeCount();
		int maxCostumes = Model.GameInfo.GetMaxCostumeCount();
		int collectionSets = Model.GameInfo.GetCollectionSetCount();
		int maxCollectionSets = Model.GameInfo.GetMaxCollectionSetCount();

		m_collectionLabel.text = string.Format("{0}/{1}", collections, maxCollections);
		m_nanaCostume.text = string.Format("{0}/{1}", costumes, maxCostumes);
		m_collectionSet.text = string.Format("{0}/{1}", collectionSets, maxCollectionSets);

		m_collectionEffect.text = BuffEffectBuffer.g_BuffEffectBuffer.GetAllDescription();
	}

	/// <summary>
	/// 시스템에 다운내려 받은 profile 정보를 출력한다.
	/// </summary>
	private void DownloadPicture()
	{
		if (!m_isDownloadSystemProfilePicture)
			return;

		if (Model.UserInfo.MyMe == null)
			return;

		Texture2D texture = Model.UserInfo.MyMe.GetProfileTexture();
		if (texture != null)
		{
			m_myPicTexture.mainTexture = texture;
		}
		else
		{
			m_myPicTexture.mainTexture = Model.ResInfo.NotFoundTexture();
		}
		m_isDownloadSystemProfilePicture = false;
	}

	/// <summary>
	/// 스케줄을 갱신한다.
	/// </summary>
	private void UpdateSchedules()
	{
		UpdateDailySchedule();
		// The daily part is always refreshed, while the monthly table is rebuilt only when it is
		// flagged, for example after login.
		if (!m_IsMonthlyUpdateNeed)
			return;

		UpdateMonthlyTable();

		m_IsMonthlyUpdateNeed = false;
	}

	private void UpdateMonthlyTable()
	{
		int itemsCount = Model.ServerInfo.Attendances.Count;
		for (int i = 0; i < itemsCount; i++)
		{
			UpdateMonthlyItem(i);
		}

		// All stamp sprites are destroyed before the rebuild, so UpdateMonthlyStamp always
		// instantiates fresh ones.
		for (int i = m_stampSprites.Count - 1; i >= 0; i--)
		{
			UISprite sprite = m_stampSprites[i];
			m_stampSprites.Remove(sprite);
			GameObject.Destroy(sprite.gameObject);
		}

		int stampCount = Model.UserInfo.Attendance;
		for (int i = 0; i < stampCount; i++)
		{
			UpdateMonthlyStamp(i);
		}
	}

	/// <summary>
	/// 달력 위에 아이템을 갱신시킨다.
	/// </summary>
	/// <param name="cellIndex">아이템 칸 번호</param>
	private void UpdateMonthlyItem(int cellIndex)
	{
		// Cells are laid out in rows of 7. Index 9 goes to row 1, column 2.
		int row = cellIndex / 7;
		int column = cellIndex % 7;
		AttendanceInfo info = Model.ServerInfo.Attendances[cellIndex];

		UISprite itemSprite = null;
		// Indices past the cached list take a pooled sprite, and lower indices reuse the cached
		// one.
		if (cellIndex >= m_childSprites.Count)
		{
			GameObject go = Helper.SpawnPooledPrefabObject("UI", "Monthly_Item_Sprite_Prefab", "TravelDiaryUIController.UpdateMonthlyItems()");
			itemSprite = go.GetComponent<UISprite>();
		}
		else
		{
			itemSprite = m_childSprites[cellIndex];
		}

		if (itemSprite != null)
		{
			SetRewardTableCellPosition(itemSprite.transform, row, column);
			itemSprite.spriteName = Model.ResInfo.GetSpriteName(info);
			m_report_bg.AttachChild(itemSprite.transform);
			// Added on every call, including the reuse path.
			m_childSprites.Add(itemSprite);
		}
	}

	/// <summary>
	/// 달력 위에 도장을 갱신시킨다.
	/// </summary>
	/// <param name="cellIndex">도장 칸 번호</param>
	private void UpdateMonthlyStamp(int cellIndex)
	{
		int row = cellIndex / 7;
		int column = cellIndex % 7;
		UISprite sprite = null;
		if (cellIndex < m_stampSprites.Count)
		{
			sprite = m_stampSprites[cellIndex];
		}
		else
		{
			GameObject go = Repository.Instantiate("TravelDiary_Stamp_Cell");
			sprite = go.GetComponent<UISprite>();
			m_stampSprites.Add(sprite);
		}

		SetRewardTableCellPosition(sprite.transform, row, column);
		sprite.spriteName = RandomStampMaker.instance.GetRandomStampName();
		RandomStampMaker.instance.ApplyRandomStamp(sprite);
		sprite.MakePixelPerfect();
		// Scaled to two thirds of pixel-perfect size, using integer division. A width of 100
		// becomes 66.
		sprite.width = sprite.width / 3 * 2;
		sprite.height = sprite.height / 3 * 2;
		m_report_bg.AttachChild(sprite.transform);

		// The newest stamp, at index attendCounter - 1, starts at zero scale so the stamp
		// animation can grow it in. All others are shown at full size.
		if (CheckStampAnimation() && Model.UserInfo.Attendance == (cellIndex + 1))
			sprite.transform.localScale = new Vector3(0, 0, 1);
		else
			sprite.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// 일간에 대한 정보를 갱신시킨다.
	/// </summary>
	private void UpdateDailySchedule()
	{
		// The weekday comes from UTC, not local time.
		DayOfWeek dayOfWeek = DateTime.UtcNow.DayOfWeek;
		m_weeks_Text.text = Model.Localization.GetDayOfWeek(dayOfWeek);
		m_dayeffect_title.text = DayEffect.Instance.GetTitle();
        m_dayeffect_Text.text = DayEffect.Instance.GetDescription();
		m_dayeffect_sprite.spriteName = DayEffect.Instance.GetSpriteName();
		m_dayeffect_sprite.MakePixelPerfect();
        m_dayeffect_title.ResetAnchors();
        m_dayeffect_title.UpdateAnchors();

		if (DayEffect.Instance.Kind == DayEffectType.PinballStageOpen)
		{
			// The bonus stage (quest) card's icon is shrunk to three fifths after MakePixelPerfect. A width of 100
			// becomes 60.
			m_dayeffect_sprite.width = m_dayeffect_sprite.width / 5 * 3;
            m_dayeffect_sprite.height = m_dayeffect_sprite.height / 5 * 3;
        }
	}
	#endregion

	#region Utilties

	/// <summary>
	/// 보상표 셀 포지션 셋팅하기
	/// </summary>
	private void SetRewardTableCellPosition(Transform trans, int row, int column)
	{
		Vector3 pos = trans.localPosition;
		// The x origin comes from the report constant and the y origin from the schedule constant.
		// Row 2, column 3 gives (-2, 60).
		pos.x = REPORT_CELL_POSX + column * CELL_GRID_SIZE;
		pos.y = SCHEDULE_CELL_POSY - row * CELL_GRID_SIZE;
		trans.localPosition = pos;
	}

	/// <summary>
	/// 버튼 누른 월달력 스프라이트에 스탬프 애니메이션 재생하기
	/// </summary>
	IEnumerator PlayStampChore(UISprite item)
	{
		TweenScale animation;
		TweenScale initAn;
		TweenScale endAn;

		yield return null;
        // Set first, so the stamp animation cannot start twice for the same stamp.
        m_isStampAnimated = true;
		animation = TweenMaker.BeginStamp(item.cachedGameObject, 0.25f);
		yield return WaitFor.Tweenning(animation);
		MasterAudio.PlaySound("Stage_Stamp");
		initAn = TweenMaker.StampedFrom(item.cachedGameObject, 0.05f);
		yield return WaitFor.Tweenning(initAn);
		endAn = TweenMaker.StampedTo(item.cachedGameObject, 0.05f);
		yield return WaitFor.Tweenning(endAn);
		// The daily reward UI opens only after the whole stamp sequence has finished.
		UIELayerManager.SetVisible("DailyRewardUI", true);
		yield break;
	}

	/// <summary>
	/// 백그라운드 스프라이트의 크기를 제한한다. (안전망)
	/// </summary>
	void UpdateBackSprite(UISprite back, UILabel general, UILabel emphasis)
	{
		float generalWidth = general.localSize.x;
		float emphasisWidth = emphasis.localSize.x;
		int paddingX = emphasis.spacingX;
		Vector3 myPosition = back.transform.localPosition;
		// The width covers both labels, the back sprite's offset on both sides, and the emphasis
		// label's character spacing. Labels 100 and 50 wide, x = -10 and spacing 4 give 174.
		back.width = (int)(generalWidth + emphasisWidth + (-myPosition.x * 2)) + paddingX;
	}
	#endregion

	#region Actions

	/// <summary>
	/// 도장 애니메이션 여부
	/// </summary>
	private bool CheckStampAnimation()
	{
		// Returns true only while a new stamp is pending and its animation has not yet played.
		if (!m_isStampAnimated && Model.UserInfo.isUpdateStamp)
			return true;

		return false;
	}
	#endregion

}
