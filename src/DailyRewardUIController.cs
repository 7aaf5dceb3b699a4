/*
 * Plays the daily attendance reward presentation and its closing animation. When the DailyRewardUI
 * layer starts showing, the gift and popup are moved off screen and the item sprite and
 * description are filled from the current attendance entry. Then PlayDailyRewardCoroutine runs the
 * background fade-in, the gift drop, the firework burst and the popup slide-up. The OK button runs
 * CloseCoroutine, which slides both pieces upward off screen and then hides the layer. Each
 * sequence turns the InputBlock layer on for its duration and off at the end, so input is held
 * only while the tweens play.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using WaterToss;
using static WaterToss.Localization;
using WaterToss;

/***********************************************************************
 * 
 * 일일보상 UI 컨트롤러 입니다.
 * 
 ***********************************************************************/
public class DailyRewardUIController : SlidingPanelUIController
{
    #region 상수
    // 이팩트 경로
    private const string EffectRingSelect = "Effect_Ring_Select_01_NGUI";

	// 이펙트 Z값
	private const float EffectZDepth = -5.0f;

	// 이펙트 RenderQueue값
	private const int EffectRenderQueue = 3200;

	// 설명창 9patch 텍스트 타입
	private const Tag LabelDescriptionTableType = Tag.Table;
	#endregion

	#region 외부 공개 변수
	[SceneInjection("UIRoot", "DailyRewardUI_Panel")]
	private UIPanel _panelDailyReward;

	[SceneInjection("UIRoot", "DailyRewardUI_Panel", "Gift_Sprite")]
	private UISprite _spriteGift;

	[SceneInjection("UIRoot", "DailyRewardUI_Panel", "PopupWindow")]
	private GameObject _windowPopup;

	[SceneInjection("UIRoot", "DailyRewardUI_Panel", "Background_Sprite")]
	private UISprite _spriteBackground;

	[SceneInjection("UIRoot", "DailyRewardUI_Panel", "Description_Label")]
	private UILabel _labelDescription;

	[SceneInjection("UIRoot", "DailyRewardUI_Panel", "Item_Sprite")]
	private UISprite _spriteItem;
	#endregion
	
	#region 내부 전용 변수
	// 보상상자가 사라진 위치, 보상 아이템이 뜬 위치
	private readonly Vector3 _posErasedGift = new Vector3(0.0f, 1000.0f, 0.0f);

	// 팝업창이 시작 위치
	private readonly Vector3 _posPopupWindowNear = new Vector3(0.0f, -1000.0f, 0.0f);

	// 전면 가깝게 화면 위치
	private readonly Vector3 _posFrontRewardNear = new Vector3(0.0f, 250.0f, 0.0f);
	#endregion

	#region 외부 접근 메소드
	// 모듈 등록 직후 호출되는 함수
	public override void OnRegistered()
	{
		base.OnRegistered();
	}

	[Handler("DailyRewardUI")]
	public void Handler_DailyRewardUI_Layer_Enable(UIELayerManager.Showing msg)
	{
		// Only the showing transition does work here; a hiding transition passes through without
		// changes.
		if (msg.isVisible)
		{
			// InitPosition parks the gift at y 1000 and the popup at y -1000, the points the
			// opening tweens start from. A reopened panel therefore begins off screen rather than
			// where CloseCoroutine left it, with the gift at y 1250 and the popup at y 1000.
			InitPosition();
			UpdateItems();

			Chore.Execute(PlayDailyRewardCoroutine);
		}
	}

	[Handler("DailyRewardUI_Panel/Ok_Button")]
	public void Handler_DailyRewardUI_Exit_Button(UIEEventDispatcher.Clicked msg)
	{
        MasterAudio.PlaySound("ButtonPressed");

        Chore.Execute(CloseCoroutine);
	}

    [Handler(KeyCode.Escape, HandlerPriority.Initial)]
    public override bool Handler_KeyPressed_Down_Escape(InputModule.KeyDowned msg)
    {
        // Returns whether the daily reward panel GameObject is active. It does not start
        // CloseCoroutine.
        return _panelDailyReward.gameObject.activeSelf;
    }
    #endregion


    #region 내부 전용 메소드

    // ----------------------------------------------------------------------------------------
    // 일일보상 인터페이스 재생합니다.
    // ----------------------------------------------------------------------------------------
    private IEnumerator PlayDailyRewardCoroutine()
	{
		// InteractionMode를 설정합니다.
		UIELayerManager.SetVisible("InputBlock", true);

		// 배경 이미지 연출
		TweenMaker.BackgroundInner(_spriteBackground, 0.0f, 1.0f);

		// 선물 이미지 연출
		yield return GiftTween();

		// 선물에 폭죽 효과 적용
		Fireworks();

		// 팝업창 연출
		yield return PopupTween();

		// InteractionMode 설정 & 정리
		UIELayerManager.SetVisible("InputBlock", false);

		yield break;
	}
	
	// ----------------------------------------------------------------------------------------
	// 선물 이미지 연출합니다.
	// ----------------------------------------------------------------------------------------
	private IEnumerator GiftTween()
	{
		// 이펙트 연출 동안 Overshoot되는 트윈으로 이미지를 노출
		TweenPosition spriteTween = TweenPosition.Begin(_spriteGift.gameObject, 0.8f, new Vector3(0.0f, 250.0f, 0.0f));
		// The gift moves from y 1000 down to y 250 over 0.8 s. These literals equal _posErasedGift
		// and _posFrontRewardNear, and CloseCoroutine starts the gift from _posFrontRewardNear, so
		// the values must change together.
		spriteTween.from = new Vector3(0.0f, 1000.0f, 0.0f);
		TweenMaker.easeStrongOut(spriteTween.animationCurve);

		yield return WaitFor.Tweenning(spriteTween);
	}

	// ----------------------------------------------------------------------------------------
	// 선물을 터트리는 Fireworks 이펙트를 발생
	// ----------------------------------------------------------------------------------------
	private void Fireworks()
	{
		// 이펙트 호출
        MasterAudio.PlaySound("Effect_Fireworks2");

        // Spawns the ring effect from the pool named All at the gift's world position, with z
        // forced to EffectZDepth (-5). The prefab is looked up in Repository by the
        // EffectRingSelect name on every call.
        PathologicalGames.SpawnPool Pool = PathologicalGames.PoolManager.Pools["All"];
		Vector3 SpawnPosition = _spriteGift.transform.position;
		SpawnPosition.z = EffectZDepth;

		ParticleSystem FireworksParticle = Repository.FindComponentOf<ParticleSystem>(EffectRingSelect);
        ParticleSystem Instance = Pool.Spawn(FireworksParticle, SpawnPosition, Quaternion.identity);

		// 이펙트 RenderQueue 조정(WindowForward로 PostProcess에서 렌더링하기 때문에 그쪽 기준으로 조정)		
		foreach (Transform ParticleChild in Instance.transform)
		{
			// A foreach over a Transform visits only its direct children, so each child renderer's
			// material gets queue 3200 and the spawned root is not visited.
			ParticleChild.renderer.material.renderQueue = EffectRenderQueue;
		}
	}

	// ----------------------------------------------------------------------------------------
	// 팝업창 연출합니다.
	// ----------------------------------------------------------------------------------------
	private IEnumerator PopupTween()
	{
		// 팝업창 펼치기
		TweenPosition popupWindowTween = TweenPosition.Begin(_windowPopup, 0.5f, Vector3.zero);
		popupWindowTween.from = _posPopupWindowNear;
		TweenMaker.easeStrongOut(popupWindowTween.animationCurve);

		yield return WaitFor.Tweenning(popupWindowTween);
	}

	// ----------------------------------------------------------------------------------------
	// 닫기 이펙트 처리합니다.
	// ----------------------------------------------------------------------------------------
	private IEnumerator CloseCoroutine()
	{
		// InteractionMode를 설정합니다.
		UIELayerManager.SetVisible("InputBlock", true);

		// 배경을 Fade Out합니다.
		TweenMaker.BackgroundOuter(_spriteBackground, 1.0f, 0.0f);

		// 팝업창을 닫습니다.
		TweenPosition windowTween = TweenPosition.Begin(_windowPopup, 0.5f, _posErasedGift);
		// The popup leaves the panel center for y 1000 over 0.5 s.
		windowTween.from = Vector3.zero;	
		TweenMaker.easeStrongIn(windowTween.animationCurve);

		// 선물 이미지를 닫습니다.
		TweenPosition rewardTween = TweenPosition.Begin(_spriteGift.gameObject, 0.5f, _posErasedGift + _posFrontRewardNear);
		// The gift moves from y 250 to _posErasedGift + _posFrontRewardNear, which is (0, 1250,
		// 0). It travels the same 1000 units as the popup in the same 0.5 s, so both leave
		// together.
		rewardTween.from = _posFrontRewardNear;
		TweenMaker.easeStrongIn(rewardTween.animationCurve);

		// Only windowTween is awaited, because rewardTween starts at the same moment with the same
		// 0.5 s duration.
		yield return WaitFor.Tweenning(windowTween);

		// InteractionMode 설정 & 정리
		UIELayerManager.SetVisible("InputBlock", false);
		// The layer is hidden last, so the panel stays visible until both exit tweens have moved
		// it off screen.
		UIELayerManager.SetVisible("DailyRewardUI", false);
	}
	
	// ----------------------------------------------------------------------------------------
	// 인터페이스 연출 시작전 초기 위치값을 설정합니다. 
	// ----------------------------------------------------------------------------------------
	private void InitPosition()
	{
		// 위치를 초기화 합니다.
		_spriteGift.transform.localPosition = _posErasedGift;
		_windowPopup.transform.localPosition = _posPopupWindowNear;
	}

	// ----------------------------------------------------------------------------------------
	// 리워드 정보를 업데이트합니다. 
	// ----------------------------------------------------------------------------------------
	private void UpdateItems()
	{
        // The sprite name comes from the whole attendance entry, while the description picks a
        // format by Type and Count.
        AttendanceInfo attendatance = Model.UserInfo.GetCurrentAttendatance();

		// 아이템 이미지 Name 설정
		_spriteItem.spriteName = Model.ResInfo.GetSpriteName(attendatance);

		// 아이템 설명 설정
		if (attendatance.Type == AttendanceType.Base)
		{
			// Base entries use a single format that receives only the count.
			_labelDescription.text = Model.Localization.Format(2564604242, attendatance.Count);
		}
		else
		{
			// Types missing from the switch leave the item name empty, and that empty name is
			// still passed to the formats below.
			string itemLocalizedKey = string.Empty;
			switch (attendatance.Type)
			{
				// Gem's name is looked up without the Tag.Table argument that the other cases
				// pass.
				case AttendanceType.Gem: itemLocalizedKey = Model.Localization.Format(1548969); break;
				case AttendanceType.Magnet: itemLocalizedKey = Model.Localization.Format(Tag.Table, 3690921090);break;
				case AttendanceType.Vortex: itemLocalizedKey = Model.Localization.Format(Tag.Table, 4003709555);break;
				case AttendanceType.Clock: itemLocalizedKey = Model.Localization.Format(Tag.Table, 289541647);break;
				case AttendanceType.Gold: itemLocalizedKey = Model.Localization.Format(Tag.Table, 523329613);break;
				case AttendanceType.BlueStaff: itemLocalizedKey = Model.Localization.Format(Tag.Table, 2745455833);break;
			}
			// A Count of 0 or 1 uses the format that takes only the name. For example, Gold with
			// Count 3 goes to the second format with the name and 3.
			if (attendatance.Count <= 1)
			{
				_labelDescription.text = Model.Localization.Format(3526258404, itemLocalizedKey);
			}
			else
			{
				_labelDescription.text = Model.Localization.Format(2475396270, itemLocalizedKey, attendatance.Count);
			}
		}
	}
	#endregion
}
