/*
 * Shows tutorial guides for the current water-toss stage. When StageInfo.Setted arrives, it reads
 * the stage's city data and spawns pooled focus points, guide balloons and a description marker
 * for each guide that stage's level turns on. Balloons are then shown and hidden with tweens in
 * response to trigger events, taps inside a screen rectangle, pump presses and stage finish. While
 * the mode is Game, each frame rotates the active balloons to follow gyro gravity and syncs the
 * trap balloon with a flag that TriggerStay sets and FixedUpdate clears. Spawned objects are held
 * in fields and returned to the pool on stage finish, cleanup, game stop or return to the map.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Melvezo;
using WaterToss;

public class TutorialUIController : Melvezo.Module
{
	/// <summary>
	/// Reference layout size. It is used to turn stage focus positions into centre-origin
	/// coordinates and to scale the tap rectangle to the screen height.
	/// </summary>
	private readonly static Vector2 BalloonViewSize = new Vector2(720f, 1280f);

	/// <summary>
	/// Fixed positions passed to SpawnGuideBalloon, one for each kind of guide balloon.
	/// </summary>
	private readonly static Vector2 PumpGuidePos = new Vector2(200f, -560f);
	private readonly static Vector2 TrapGuidePos = new Vector2(200f, -320f);
	private readonly static Vector2 GoldGuidePos = new Vector2(-180f, -345f);
	private readonly static Vector2 TiltGuidePos = new Vector2(148f, 55f);
	private readonly static Vector2 TapGuidePos = new Vector2(-120f, 100f);

	/// <summary>
	/// Tap area in reference units with its origin at the screen centre: x from -175 to -55, y from
	/// -10 to 60. Handler_FrameBoxInput_Pressed scales it by screen height.
	/// </summary>
	private readonly static Rect TapGuideRange = new Rect(-175f, -10f, 120f, 70f);

	/// <summary>
	/// UpdateGuideObject applies this size to every balloon's BGBox. ApplyGoldGuide then overrides
	/// it with GoldGuideMarkBoxSize.
	/// </summary>
	private readonly static Vector2 MarkerBoxSize = new Vector2(300f, 136f);

	private readonly static Vector2 GoldGuideMarkBoxSize = new Vector2(200f, 136f);

	/// <summary>
	/// Taps inside the tap area are counted up to this value, and reaching it fades out the tap
	/// balloon.
	/// </summary>
	private const int MaxFrameBoxTapCount = 2;
	private const int GuideBalloonDepth = 2;
	/// <summary>
	/// Font size used when the stage description carries no "[n]" tag.
	/// </summary>
	private const int DefaultTutorialDescFontSize = 26;

	#region Injection Components
	[Melvezo.Injection(false)]
	private BackgroundController bgController;

	[Melvezo.Injection(false)]
	private ModeController modeController;

	[Melvezo.SceneInjection("UIRoot", "Camera")]
	private UICamera uiCamera;

	[Melvezo.SceneInjection("UIRoot/TutorialUI_Panel/Center_Anchor/TutorialPoints")]
	private Transform focusPointBase;

	[Melvezo.SceneInjection("UIRoot", "TutorialUI_Panel", "Guide_Texture")]
	private UITexture guideTexture;

	[Melvezo.SceneInjection("UIRoot", "TutorialUI_Panel", "Tutorial_PumpHole")]
	private GameObject pumpHole;

	[Melvezo.SceneInjection("UIRoot/TutorialUI_Panel/Tutorial_PumpHole/Image_Sprite")]
	private UISprite plug;

	/// <summary>
	/// marker and markerWidget are taken from the same scene object, once as its Transform and once
	/// as its widget.
	/// </summary>
	[Melvezo.SceneInjection("UIRoot", "TutorialUI_Panel", "Tutorial2_Marker")]
	private Transform marker;
	[Melvezo.SceneInjection("UIRoot", "TutorialUI_Panel", "Tutorial2_Marker")]
	private UIWidget markerWidget;

	[Melvezo.SceneInjection("UIRoot/TutorialUI_Panel/Tutorial2_Marker/Desc_Label")]
	private UILabel markerMessage;

	[Melvezo.SceneInjection("UIRoot/TutorialUI_Panel/Tutorial2_Marker/Image_Texture")]
	private UITexture markerTexture;
	#endregion

	#region Member variables
	private List<GameObject> spawnedObjects = new List<GameObject>();

	/// <summary>
	/// Number of matching colliders currently inside the TiltGuide trigger. Enter adds one and exit
	/// subtracts one, so the tilt guide shows when the count leaves zero and hides when it returns
	/// to zero.
	/// </summary>
	private int guideNeedleCount = 0;
	private int frameBoxTapCount = 0;

	/// <summary>
	/// Handles to pooled objects. Despawn sets them to null, and every Show/Hide method returns
	/// early when its handle is null.
	/// </summary>
	private GameObject spawnedFocusTimeObj;
	private GameObject spawnedGuideBalloonPumb;
	private GameObject spawnedGuideBalloonTrap;
	private GameObject spawnedGuideBalloonGold;
	private GameObject spawnedGuideBalloonTilt;
	private GameObject spawnedGuideBalloonTap;

	/// <summary>
	/// Transforms that UpdateGyroGuide caches on first use. They are passed by ref so the cache
	/// persists between frames.
	/// </summary>
	private Transform guideObj_TrapGuide;
	private Transform guideObj_GoldGuide;
	private Transform guideObj_TiltGuide;

	/// <summary>
	/// Set by TriggerStay and cleared at the start of each FixedUpdate. It therefore stays true
	/// only while some matching collider keeps reporting stay in each physics step.
	/// </summary>
	private bool isTrapGuideObjTriggerd = false;

	/// <summary>
	/// Records whether ShowTrapGuide ran after the last HideTrapGuide, so UpdateTrapGuide acts only
	/// when the trigger state changes.
	/// </summary>
	private bool trapGuideShown = false;

	/// <summary>
	/// Default keeps the balloon's Arrow child active, and None deactivates it (see
	/// UpdateGuideObject).
	/// </summary>
	private enum GuideBalloonTail
	{
		Default,
		None
	}
	#endregion

	#region Implements of Module
	public override void OnRegistered()
	{
		base.OnRegistered();
	}

	/// <summary>
	/// Does nothing outside the Game state. Each UpdateGyroGuide call caches the given balloon's
	/// transform in the paired field on first use and rotates it from then on.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if(!modeController.state.Equals(ModeController.State.Game))
			return;
		UpdateGyroGuide(spawnedGuideBalloonPumb, ref guideObj_TrapGuide);
		UpdateGyroGuide(spawnedGuideBalloonTrap, ref guideObj_GoldGuide);
		UpdateGyroGuide(spawnedGuideBalloonTilt, ref guideObj_TiltGuide);
		UpdateTrapGuide();
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();
		// Clearing here, before the physics step's trigger callbacks, leaves only fresh
		// TriggerStay reports in the flag when Update reads it.
		isTrapGuideObjTriggerd = false;
	}
	#endregion

	#region Delegates
	/// <summary>
	/// Counters are reset first. After that, every guide enabled for the stage's level is spawned,
	/// so several guides can be active together. The focus point appears only when
	/// tutorialFocusTime is above zero, and the marker is evaluated on every stage.
	/// </summary>
	[Melvezo.Handler]
	public void Handler_StageInfo_Setted(StageInfo.Setted a)
	{
		InitVariables();

		if(Model.Data.FindCity(Model.StageInfo.stageId).tutorialFocusTime > 0)
			ApplyTutorialFocusTime();

		int level = Model.Data.FindCity(Model.StageInfo.stageId).stageNumber;

		if(Model.Data.IsPumpGuideStage(level))
			ApplyPumpGuide();
		if(Model.Data.IsTrapGuideStage(level))
			ApplyTrapGuide();
		if(Model.Data.IsGoldGuideStage(level))
			ApplyGoldGuide();
		if(Model.Data.IsTiltGuideStage(level))
		{
			ApplyTiltGuide();
			ApplyTiltGuideTexture();
		}
		if(Model.Data.IsTapGuideStage(level))
			ApplyTapGuide();

		ApplyTutorialMarker();
	}

	/// <summary>
	/// Removes the guides used during play but keeps the trap and gold balloons. The gold balloon
	/// is revealed now, and both are returned to the pool at StageCleanUp.
	/// </summary>
	[Melvezo.Handler]
	public void Handler_StageFinished(WaterTossController.StageFinished a)
	{
		Despawn(ref spawnedFocusTimeObj);
		Despawn(ref spawnedGuideBalloonPumb);
		Despawn(ref spawnedGuideBalloonTilt);
		Despawn(ref spawnedGuideBalloonTap);

		ShowGoldGuide();
	}

	[Melvezo.Handler]
	public void Handler_StageCleanUp(WaterTossController.StageCleanUp a)
	{
		Despawn(ref spawnedGuideBalloonTrap);
		Despawn(ref spawnedGuideBalloonGold);

		// pumpHole is a scene object rather than a pooled one, so it is deactivated instead of
		// despawned.
		pumpHole.SetActive(false);
	}

	[Melvezo.Handler]
	public void Handler_UIController_GameStopped(UIController.GameStopped a)
	{
		DespawnAll();
	}

	[Melvezo.Handler("TrapGuide")]
	public void Handler_TrapGuide(TriggerListener.TriggerStay a)
	{
		if(!IsTriggerObject(a.Collider))
			return;

		isTrapGuideObjTriggerd = true;
	}

	/// <summary>
	/// A collider counts if its own name or its parent's name matches IsTriggerObject. Example: two
	/// rings enter (count 2); the first exits (count 1) and the guide stays; the second exits
	/// (count 0) and the guide fades out.
	/// </summary>
	[Melvezo.Handler("TiltGuide")]
	public void Handler_TiltGuide(TriggerListener.TriggerEnter a)
	{
		string colName1 = a.Collider.name;
		string colName2 = a.Collider.transform.parent.name;

		if(!IsTriggerObject(colName1) && !IsTriggerObject(colName2))
			return;

		if(guideNeedleCount <= 0)
		{
			ShowTiltGuide();
			ShowTiltGuideTexture();
		}

		guideNeedleCount++;
	}

	[Melvezo.Handler("TiltGuide")]
	public void Handler_TiltGuide(TriggerListener.TriggerExit a)
	{
		string colName1 = a.Collider.name;
		string colName2 = a.Collider.transform.parent.name;

		if(!IsTriggerObject(colName1) && !IsTriggerObject(colName2))
			return;

		guideNeedleCount--;

		if(guideNeedleCount <= 0)
		{
			HideTiltGuide();
			HideTiltGuideTexture();
		}
	}

	/// <summary>
	/// Pumping deactivates the pump balloon at once, with no fade. Nothing here reactivates it for
	/// the rest of the stage.
	/// </summary>
	[Melvezo.Handler]
	public void Handler_PumpButton_Pushing(PumpButton.Pushing a)
	{
		if(spawnedGuideBalloonPumb != null && spawnedGuideBalloonPumb.activeSelf)
			spawnedGuideBalloonPumb.SetActive(false);
	}

	[Melvezo.Handler("UI_Panel/ScreenInput")]
	public void Handler_FrameBoxInput_Pressed(UIEEventDispatcher.Pressed a)
	{
		// Taps are ignored unless the current stage is a tap-guide stage.
		if(!Model.Data.IsTapGuideStage(Model.Data.FindCity(Model.StageInfo.stageId).stageNumber))
			return;

		if(a.isDown)
		{
			Vector2 mousePos = UICamera.currentTouch.pos;
			// Scales the reference rect from the 1280-high layout to the screen. For a screen 640
			// high, ratio is 0.5 and the rect becomes (-87.5, -5, 60, 35), tested against the
			// mouse measured from the screen centre.
			float ratio = Screen.height / BalloonViewSize.y;

			// Moves the touch position from screen pixels with a bottom-left origin to an origin
			// at the screen centre, matching TapGuideRange.
			mousePos.x -= Screen.width / 2f;
			mousePos.y -= Screen.height / 2f;

			Rect tapRange = new Rect(TapGuideRange);
			{
				tapRange.x *= ratio;
				tapRange.y *= ratio;
				tapRange.width *= ratio;
				tapRange.height *= ratio;
			}

			// Counting stops at MaxFrameBoxTapCount, so HideTapGuide runs once, on the second tap
			// inside the area.
			if(tapRange.Contains(mousePos) && frameBoxTapCount < MaxFrameBoxTapCount)
			{
				frameBoxTapCount++;

				if(frameBoxTapCount >= MaxFrameBoxTapCount)
					HideTapGuide();
			}
		}
	}

	[Melvezo.Handler("MainMenu_Panel/B37_Button")]
	public void Handler_MainMenu_BackToMap_Button(UIEEventDispatcher.Clicked a)
	{
		DespawnAll();
	}
	#endregion

	#region Model Logic
	/// <summary>
	/// Per-stage reset. Clearing trapGuideShown lets the new trap balloon be shown on its first
	/// trigger, and the tilt texture stays hidden until a tilt trigger enters.
	/// </summary>
	private void InitVariables()
	{
		guideNeedleCount = 0;
		frameBoxTapCount = 0;
		trapGuideShown = false;

		guideTexture.gameObject.SetActive(false);
	}

	/// <summary>
	/// Pulls a pooled focus-point prefab, parents it under focusPointBase and starts its inner
	/// tween at the given position. The outer colour tween runs for duration, and a one-shot finish
	/// callback deactivates the object. Returns null when the pool has no instance.
	/// </summary>
	private GameObject SpawnTutorialFocusPoint(float posX, float posY, float duration)
	{
		GameObject obj = Helper.SpawnPooledPrefabObject("UI", "TutorialPoint_Prefab", "TutorialUIController.MakeTutorialFocusPoint()");

		if(obj == null)
		{
			Debug.Log("TutorialUIController - SpawnTutorialFocusPoint >> No Instances.");
			return null;
		}

		obj.transform.parent = focusPointBase;
		Helper.InitTransform(obj.transform);

		TweenMaker.TutorialPointInner(obj, new Vector3(posX, posY));
		TweenColor targetTween = TweenMaker.TutorialPointOuter(obj, duration, 0.2f);

		EventDelegate.Add(targetTween.onFinished, () =>
		{
			obj.SetActive(false);
		}, true);

		// Deactivating and reactivating the object after reparenting makes its components run
		// OnDisable and OnEnable again.
		RefreshSpawnedObject(obj);

		spawnedObjects.Add(obj);

		return obj;
	}

	/// <summary>
	/// reverse selects the reverse balloon prefab, and height goes to the position tween. That
	/// tween is created disabled, so it plays only once PlayAllTweens runs. UpdateGuideObject then
	/// layers the box, arrow and label at depths 7, 8 and 9 and sets the tail visibility.
	/// </summary>
	private GameObject SpawnGuideBalloon(float posX, float posY, string message, int depth, bool reverse = false,
		GuideBalloonTail tailDir = GuideBalloonTail.Default, float height = 15f)
	{
		string prefabKey = string.Empty;

		if(reverse)
			prefabKey = "GuideBalloon_Reverse_Prefab";
		else
			prefabKey = "GuideBalloon_Prefab";

		GameObject obj = Helper.SpawnPooledPrefabObject("UI", prefabKey, "TutorialUIController.MakeTutorialFocusPoint()");

		if(obj == null)
		{
			Debug.Log("TutorialUIController - SpawnGuideBalloon >> No Instances.");
			return null;
		}

		obj.transform.parent = focusPointBase;
		Helper.InitTransform(obj.transform);

		TweenPosition innerTween = TweenMaker.GuideBalloonInnerPosition(obj, new Vector3(posX, posY), height);
		innerTween.enabled = false;

		UILabel text = obj.FindChildComponent<UILabel>("Text");
		if(text)
			text.text = message;

		UpdateGuideObject(obj, 7, tailDir);

		RefreshSpawnedObject(obj);
		spawnedObjects.Add(obj);

		return obj;
	}

	/// <summary>
	/// Converts the stage's focus position from the 720x1280 layout, which has its origin at the
	/// top left and y pointing down, to centre-origin coordinates with y pointing up. Example:
	/// (360, 640) becomes (0, 0), and (100, 200) becomes (-260, 440).
	/// </summary>
	private void ApplyTutorialFocusTime()
	{
		GameData.City info = Model.Data.FindCity(Model.StageInfo.stageId);

		float posX = info.tutorialFocusPosition.x;
		float posY = info.tutorialFocusPosition.y;
		float duration = info.tutorialFocusTime;

		posX -= BalloonViewSize.x / 2f;
		posY = (BalloonViewSize.y / 2f) - posY;

		spawnedFocusTimeObj = SpawnTutorialFocusPoint(posX, posY, duration);
	}

	private void ApplyPumpGuide()
	{
		float posX = PumpGuidePos.x;
		float posY = PumpGuidePos.y;
		string message = Model.Localization.Format(3423741609);

		spawnedGuideBalloonPumb = SpawnGuideBalloon(posX, posY, message, GuideBalloonDepth);

		// The pump balloon's tweens start immediately, so it is visible from stage start until the
		// pump is pushed.
		PlayAllTweens(spawnedGuideBalloonPumb);
	}

	/// <summary>
	/// The trap balloon is spawned inactive, with its scale tween and its child's colour tween
	/// added disabled. ShowTrapGuide later activates the balloon and plays them.
	/// </summary>
	private void ApplyTrapGuide()
	{
		float posX = TrapGuidePos.x;
		float posY = TrapGuidePos.y;
		string message = Model.Localization.Format(774454768);

		spawnedGuideBalloonTrap = SpawnGuideBalloon(posX, posY, message, 7);

		GameObject child = Helper.GetChild(spawnedGuideBalloonTrap);
		TweenScale innerTween = TweenMaker.GuideBalloonInnerScale(spawnedGuideBalloonTrap);
		innerTween.enabled = false;
		TweenColor outerTween = TweenMaker.GuideBalloonOuter(child, 0f, 1f);
		outerTween.enabled = false;

		spawnedGuideBalloonTrap.SetActive(false);
	}

	/// <summary>
	/// The gold balloon uses a smaller box, no tail and a lower tween height. It and pumpHole each
	/// get a disabled scale tween and stay hidden until StageFinished calls ShowGoldGuide. The plug
	/// is also made fully opaque again.
	/// </summary>
	private void ApplyGoldGuide()
	{
		float posX = GoldGuidePos.x;
		float posY = GoldGuidePos.y;
		string message = Model.Localization.Format(235826123);

		spawnedGuideBalloonGold = SpawnGuideBalloon(posX, posY, message, GuideBalloonDepth, false, GuideBalloonTail.None, 5f);

		UISprite box = spawnedGuideBalloonGold.FindChildComponent<UISprite>("BGBox");
		if(box)
		{
			box.width = (int)GoldGuideMarkBoxSize.x;
			box.height = (int)GoldGuideMarkBoxSize.y;
		}

		TweenScale innerTween_Gold = TweenMaker.GuideBalloonInnerScale(spawnedGuideBalloonGold);
		innerTween_Gold.enabled = false;

		TweenScale innerTween_GoldEffect = TweenMaker.GuideBalloonInnerScale(pumpHole);
		innerTween_GoldEffect.enabled = false;

		spawnedGuideBalloonGold.SetActive(false);
		pumpHole.SetActive(false);

		plug.alpha = 1f;
	}

	private void ApplyTiltGuide()
	{
		float posX = TiltGuidePos.x;
		float posY = TiltGuidePos.y;
		string message = Model.Localization.Format(233192756);

		spawnedGuideBalloonTilt = SpawnGuideBalloon(posX, posY, message, 7, true);

		GameObject child = Helper.GetChild(spawnedGuideBalloonTilt);
		TweenScale innerTween = TweenMaker.GuideBalloonInnerScale(spawnedGuideBalloonTilt);
		innerTween.enabled = false;
		TweenColor outerTween = TweenMaker.GuideBalloonOuter(child, 0f, 1f);
		outerTween.enabled = false;

		spawnedGuideBalloonTilt.SetActive(false);
	}

	/// <summary>
	/// The texture is fetched only while none is assigned, so later tilt stages reuse the one
	/// already loaded.
	/// </summary>
	private void ApplyTiltGuideTexture()
	{
		if(guideTexture.mainTexture == null)
			guideTexture.mainTexture = bgController.GetTutorialTexture(4);
	}

	/// <summary>
	/// Unlike the trap and tilt balloons, the tap balloon's scale tween is enabled and the balloon
	/// is shown at once.
	/// </summary>
	private void ApplyTapGuide()
	{
		float posX = TapGuidePos.x;
		float posY = TapGuidePos.y;
		string message = Model.Localization.Format(4293169002);

		spawnedGuideBalloonTap = SpawnGuideBalloon(posX, posY, message, GuideBalloonDepth);

		GameObject child = Helper.GetChild(spawnedGuideBalloonTap);
		TweenScale innerTween = TweenMaker.GuideBalloonInnerScale(spawnedGuideBalloonTap);
		innerTween.enabled = true;
		TweenColor outerTween = TweenMaker.GuideBalloonOuter(child, 0f, 1f);
		outerTween.enabled = false;

		ShowTapGuide();
	}

	/// <summary>
	/// Hiding the marker and making it transparent first means stages without a description show
	/// nothing. The ref call strips any "[n]" font tag from the stored description before its text
	/// is read into the label.
	/// </summary>
	private void ApplyTutorialMarker()
	{
		marker.gameObject.SetActive(false);
		markerWidget.alpha = 0f;

		if(!Model.Data.FindCity(Model.StageInfo.stageId).tutorialDescription.IsNullOrEmpty())
		{
			marker.gameObject.SetActive(true);

			int descFontSize = GetFontSizeFromTutorialDesc(ref Model.Data.FindCity(Model.StageInfo.stageId).tutorialDescription);
			markerMessage.fontSize = descFontSize;
			markerMessage.text = Model.Data.FindCity(Model.StageInfo.stageId).tutorialDescription;

			markerTexture.mainTexture = bgController.GetTutorialTexture(Model.Data.FindCity(Model.StageInfo.stageId).tutorialImage);
			markerTexture.width = 400;
			markerTexture.height = 350;
			TweenMaker.ApplyTutorialTexture(marker.gameObject);
		}
	}

	#region Show/Hide Guide

	/// <summary>
	/// Activates the balloon, restores the sprite's alpha and passes its colour tween through
	/// Helper.InitTween before playing every tween on the root.
	/// </summary>
	private void ShowTrapGuide()
	{
		if(!spawnedGuideBalloonTrap)
			return;

		spawnedGuideBalloonTrap.SetActive(true);

		UISprite mainSprite = spawnedGuideBalloonTrap.GetComponentInChildren<UISprite>();
		mainSprite.alpha = 1f;

		TweenColor targetTween = mainSprite.GetComponent<TweenColor>();
		if(targetTween)
			Helper.InitTween(targetTween);

		PlayAllTweens(spawnedGuideBalloonTrap);

		trapGuideShown = true;
	}

	/// <summary>
	/// Plays the colour tween forward and deactivates the balloon in a one-shot finish callback.
	/// trapGuideShown is cleared immediately, so a new trigger during the fade can call
	/// ShowTrapGuide again.
	/// </summary>
	private void HideTrapGuide()
	{
		if(!spawnedGuideBalloonTrap)
			return;

		TweenColor targetTween = spawnedGuideBalloonTrap.GetComponentInChildren<TweenColor>();
		if(!targetTween)
			return;

		Helper.InitTween(targetTween);

		EventDelegate.Add(targetTween.onFinished, () =>
		{
			spawnedGuideBalloonTrap.SetActive(false);
		}, true);

		targetTween.PlayForward();

		trapGuideShown = false;
	}

	/// <summary>
	/// Clears any rotation left on the pooled balloon, then shows the balloon and pumpHole and
	/// plays their root tweens.
	/// </summary>
	private void ShowGoldGuide()
	{
		if(!spawnedGuideBalloonGold)
			return;

		spawnedGuideBalloonGold.SetActive(true);
		spawnedGuideBalloonGold.transform.localRotation = Quaternion.identity;

		PlayAllTweens(spawnedGuideBalloonGold);

		pumpHole.SetActive(true);

		PlayAllTweens(pumpHole);
	}

	private void HideGoldGuide()
	{
		if(!spawnedGuideBalloonGold)
			return;

		spawnedGuideBalloonGold.SetActive(false);
		pumpHole.SetActive(false);
	}

	/// <summary>
	/// Same show sequence as the trap balloon, but with a null check on the sprite.
	/// </summary>
	private void ShowTiltGuide()
	{
		if(!spawnedGuideBalloonTilt)
			return;

		spawnedGuideBalloonTilt.SetActive(true);

		UISprite mainSprite = spawnedGuideBalloonTilt.GetComponentInChildren<UISprite>();
		if(mainSprite)
			mainSprite.alpha = 1f;

		TweenColor targetTween = spawnedGuideBalloonTilt.GetComponentInChildren<TweenColor>();
		if(targetTween)
			Helper.InitTween(targetTween);

		PlayAllTweens(spawnedGuideBalloonTilt);
	}

	private void HideTiltGuide()
	{
		if(!spawnedGuideBalloonTilt)
			return;

		TweenColor targetTween = spawnedGuideBalloonTilt.GetComponentInChildren<TweenColor>();
		if(!targetTween)
			return;

		Helper.InitTween(targetTween);

		EventDelegate.Add(targetTween.onFinished, () =>
		{
			spawnedGuideBalloonTilt.SetActive(false);
		}, true);

		targetTween.PlayForward();
	}

	/// <summary>
	/// Scales the texture from 0.8 to 1 and fades it to full alpha over one second. Begin reuses
	/// the object's existing tweeners, so clearing onFinished drops the deactivate callback a
	/// pending HideTiltGuideTexture may have added.
	/// </summary>
	private void ShowTiltGuideTexture()
	{
		guideTexture.gameObject.SetActive(true);

		TweenScale targetTween1 = TweenScale.Begin(guideTexture.gameObject, 1f, Vector3.one);
		targetTween1.from = new Vector3(0.8f, 0.8f, 0.8f);
		targetTween1.method = UITweener.Method.EaseOut;
		targetTween1.onFinished.Clear();

		TweenAlpha targetTween2 = TweenAlpha.Begin(guideTexture.gameObject, 1f, 1f);
		targetTween2.method = UITweener.Method.Linear;
		targetTween2.onFinished.Clear();
	}

	/// <summary>
	/// Shrinks the texture to 0.8 and fades it out over one second, then deactivates it when the
	/// scale tween finishes.
	/// </summary>
	private void HideTiltGuideTexture()
	{
		TweenScale targetTween1 = TweenScale.Begin(guideTexture.gameObject, 1f, new Vector3(0.8f, 0.8f, 0.8f));
		targetTween1.method = UITweener.Method.EaseIn;

		TweenAlpha targetTween2 = TweenAlpha.Begin(guideTexture.gameObject, 1f, 0f);
		targetTween2.method = UITweener.Method.Linear;

		EventDelegate.Add(targetTween1.onFinished, () =>
		{
			guideTexture.gameObject.SetActive(false);
		}, true);
	}

	private void ShowTapGuide()
	{
		if(!spawnedGuideBalloonTap)
			return;

		spawnedGuideBalloonTap.SetActive(true);

		UISprite mainSprite = spawnedGuideBalloonTap.GetComponentInChildren<UISprite>();
		if(mainSprite)
			mainSprite.alpha = 1f;

		TweenColor targetTween = spawnedGuideBalloonTap.GetComponentInChildren<TweenColor>();
		if(targetTween)
			Helper.InitTween(targetTween);

		PlayAllTweens(spawnedGuideBalloonTap);
	}

	private void HideTapGuide()
	{
		if(!spawnedGuideBalloonTap)
			return;

		TweenColor targetTween = spawnedGuideBalloonTap.GetComponentInChildren<TweenColor>();
		if(!targetTween)
			return;

		Helper.InitTween(targetTween);

		EventDelegate.Add(targetTween.onFinished, () =>
		{
			spawnedGuideBalloonTap.SetActive(false);
		}, true);

		targetTween.PlayForward();
	}
	#endregion

	/// <summary>
	/// Returns every balloon and the focus point to the pool. pumpHole and guideTexture are left
	/// untouched here.
	/// </summary>
	private void DespawnAll()
	{
		Despawn(ref spawnedFocusTimeObj);
		Despawn(ref spawnedGuideBalloonPumb);
		Despawn(ref spawnedGuideBalloonTrap);
		Despawn(ref spawnedGuideBalloonGold);
		Despawn(ref spawnedGuideBalloonTilt);
		Despawn(ref spawnedGuideBalloonTap);
	}

	/// <summary>
	/// Does nothing when the field is already null. Otherwise it passes the root tweens through
	/// Helper.InitTween, returns the object to the pool and nulls the caller's field through ref.
	/// </summary>
	private void Despawn(ref GameObject obj)
	{
		if(obj)
		{
			UITweener[] temp = obj.GetComponents<UITweener>();

			foreach(UITweener tween in temp)
				Helper.InitTween(tween);

			Helper.DespawnPooledPrefabObject("UI", obj);
			obj = null;
		}
	}

	/// <summary>
	/// Skips missing or inactive balloons. Otherwise it rotates the balloon so that its local -Y
	/// axis points along gravity projected onto the XY plane. Example: gravity (1, 0, 0) gives a
	/// 90-degree turn about Z, which maps down to the right.
	/// </summary>
	private void UpdateGyroGuide(GameObject targetParent, ref Transform temp)
	{
		if(!targetParent)
			return;

		if(!targetParent.activeSelf)
			return;

		if(!temp)
			temp = targetParent.transform;

		Vector3 dir = Model.Gyro.Gravity;
		dir.z = 0f;

		Vector3 defaultDir = new Vector3(0f, -1f, 0f);

		Quaternion toRotation = Quaternion.FromToRotation(defaultDir, dir);

		temp.localRotation = toRotation;
	}

	/// <summary>
	/// Acts only on changes: it shows when the flag turns on and the balloon is hidden, and hides
	/// in the opposite case.
	/// </summary>
	private void UpdateTrapGuide()
	{
		if(isTrapGuideObjTriggerd && !trapGuideShown)
			ShowTrapGuide();

		if(!isTrapGuideObjTriggerd && trapGuideShown)
			HideTrapGuide();
	}

	private void RefreshSpawnedObject(GameObject obj)
	{
		obj.SetActive(false);
		obj.SetActive(true);
	}

	private void PlayAllTweens(GameObject obj)
	{
		// Only tweeners on the root object are played, not those on its children.
		List<UITweener> temp = new List<UITweener>();
		temp.AddRange(obj.GetComponents<UITweener>());

		foreach(UITweener tween in temp)
		{
			Helper.InitTween(tween);
			tween.PlayForward();
		}
	}

	/// <summary>
	/// True when either the collider's name or its parent's name matches. The collider must have a
	/// parent transform.
	/// </summary>
	private bool IsTriggerObject(Collider target)
	{
		string colName1 = target.name;
		string colName2 = target.transform.parent.name;

		if(!IsTriggerObject(colName1) && !IsTriggerObject(colName2))
			return false;

		return true;
	}

	/// <summary>
	/// Case-insensitive substring test, so names such as "Ring_01" or "BonusItem" match.
	/// </summary>
	private bool IsTriggerObject(string target)
	{
		string tempName = target.ToLower();

		if(!tempName.Contains("ring") && !tempName.Contains("bonus") && !tempName.Contains("basketball"))
			return false;

		return true;
	}

	/// <summary>
	/// Each missing child is skipped. Depth, depth+1 and depth+2 keep the label drawn above the
	/// arrow and the arrow above the box.
	/// </summary>
	private void UpdateGuideObject(GameObject obj, int depth, GuideBalloonTail tailDir)
	{
		UISprite box = obj.FindChildComponent<UISprite>("BGBox");
		UISprite arrow = obj.FindChildComponent<UISprite>("Arrow");
		UILabel label = obj.FindChildComponent<UILabel>("Text");

		if(box)
		{
			box.depth = depth;
			box.width = (int)MarkerBoxSize.x;
			box.height = (int)MarkerBoxSize.y;
		}

		if(arrow)
		{
			arrow.depth = depth + 1;
			arrow.gameObject.SetActive(tailDir == GuideBalloonTail.Default);
		}

		if(label)
		{
			label.depth = depth + 2;
		}
	}

	/// <summary>
	/// Destroys the assigned texture and clears the reference, so the next ApplyTiltGuideTexture
	/// fetches it again.
	/// </summary>
	private void ReleaseGuideTexture()
	{
		if(guideTexture != null)
		{
			UnityEngine.Object.Destroy(guideTexture.mainTexture);
			guideTexture.mainTexture = null;
		}
	}

	/// <summary>
	/// Finds the first "[digits]" tag, removes every copy of that exact tag from the string and
	/// parses the digits. Example: "[30]Tilt the phone" gives size 30 and the text "Tilt the
	/// phone". Digits beyond the int range make Convert.ToInt32 throw.
	/// </summary>
	private int GetFontSizeFromTutorialDesc(ref string tutorialDesc)
	{
		int fontSize = DefaultTutorialDescFontSize;

		string pattern = @"\[[0-9]+\]";

		Match targetMatch = Regex.Match(tutorialDesc, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		if(targetMatch.Success)
		{
			string patternStr = targetMatch.Value;

			tutorialDesc = tutorialDesc.Replace(patternStr, string.Empty);

			fontSize = Convert.ToInt32(patternStr.Trim('[', ']'));

			return fontSize;
		}
		else
		{
			return fontSize;
		}
	}
	#endregion
}
