/*
 * Runs one play session of the water-tank game as a Module: it moves stage and base templates
 * under scene roots, builds a stage from a template when the select-stage UI starts one, and
 * drives the tank, pump and items every frame. Touches are raycast onto input colliders and become
 * pump presses, hints or finger taps, or go first to the single timed item in effect. Update
 * checks for a clear about once a second, ProcessStageClear records it, and ProcessRemainedTokens
 * settles points once tokens stop moving, then schedules StageCleanUp. The enabled flag, switched
 * by the pause, map, popup and cleanup handlers, gates per-frame work and item use.
 */
using System;
using System.Collections.Generic;

using Melvezo;

using UnityEngine;

public class WaterTossController : Module
{
  // Constants.
  const float CHECK_CLEAR_INTERVAL = 1.0f;


  // Type definitions.

  #region Dispatch Messages

  /* ***************************************************************
   * 게임 기본.
   * -------------------------------------------------------------- */
  public class AskRestartPopup : MessageBase
  {}

  /// <summary>
  /// Sent by ProcessTouch with the hit point on the FrameBoxInput collider; only x and y are
  /// carried, z is dropped.
  /// </summary>
  public class PressedFrameBoxInput : MessageBase
  {
    public float x;
    public float y;
  }

  /// <summary>
  /// block_stage is true when the tank already holds tokens right after SetupStage has run.
  /// </summary>
  public class StageStarted : MessageBase
  {
    public WaterTank.SimulationType   mode;
    public bool                       block_stage;
  }

  public class StageFinished : MessageBase
  {
    public bool   clear;
    public bool   new_record;
    public bool   new_badge;
    /// <summary>
    /// A run of a normal stage, cleared or not; pinball runs are not tries at the stage.
    /// </summary>
    public bool   isTryClearMode;
  }

  /// <summary>
  /// Sent by UpdatePointStats; point is filled only for Normal stages and mileage only for Pinball,
  /// the other left at 0, and clear_time is 999 for non-Normal stages.
  /// </summary>
  public class StageClearRecord : MessageBase
  {
    public int                          stage_no;
    public int                          score;
    public int                          point;
    public int                          mileage;
    public float                        clear_time;
    public int                          user_level;
    public Dictionary<string, int>      records;
  };

  // 아이템.
  public class UsedItem : MessageBase
  {
    /// <summary>
    /// Sent by UseItem after each successful use; Handler_UsedItem answers it with a save request.
    /// </summary>
    public IGameItem    item;
  }

  /// <summary>
  /// Reserved one second after ProcessRemainedTokens settles the points.
  /// </summary>
  public class StageCleanUp : MessageBase
  {
  }

  #endregion // Dispatch Messages


  // Public.
  public void ForceClearStage()
  {
    // Takes the whole clear path at once, bypassing CheckStageClear's interval and clear
    // condition.
    ProcessStageClear();
  }
    
  /// <summary>
  /// The items dictionary fills only when the model Loaded message arrives; before that the indexer
  /// throws KeyNotFoundException.
  /// </summary>
  public GameItemState IsUsable(GameItemType item_type)
  { return items[item_type].IsUsable(waterTankModel); }


  // Module override.
  public override void Update()
  {
    // Runs ahead of the enabled check, so hearts keep updating while play is paused or the map is
    // shown.
    WaterToss.Model.GameInfo.UpdateHeartCount();

    if (!enabled)
    { return; }

    WaterToss.Model.Gyro.Detect();
    WaterToss.Model.StageInfo.Update(Time.deltaTime);

    UpdateItem(Time.deltaTime);

    UCHook.AdjustWaterSurfaceCollider(
      handyWaterSurfaceTransform
      , gyroModel.touchingWaterMuch
      , gyroModel.touchingWater
      );

    // ProcessStageClear sets the flags ProcessRemainedTokens looks for, so running the clear check
    // first lets the settling wait start in the same frame.
    CheckStageClear();
    ProcessRemainedTokens();
  } // func.

  public override void FixedUpdate()
  {
    if (!enabled)
    { return; }

    pumpButtonModel.FixedUpdate(Time.fixedDeltaTime);
    waterTankModel.Simulate(Time.fixedDeltaTime);
  } // func.

  public override void LastUpdate()
  {
    if (!enabled)
    { return; }

    ProcessInput();
    waterTankModel.Update(Time.deltaTime);
  } // func.

  public override void OnRegistered()
  {
    // Single-bit mask for the TouchInput layer; the raycast in ProcessTouch hits only colliders on
    // that layer.
    layer_mask = (1 << LayerMask.NameToLayer("TouchInput"));

    // 체험판.
    GameObject.Destroy(showcaseObject);
    showcaseObject = null;

    // Cache.
    gyroModel = WaterToss.Model.Gyro;
    waterTankModel = WaterToss.Model.WaterTank;
    // Both models are initialized once here, when the module registers.
    waterTankModel.Initialize();

    pumpButtonModel = WaterToss.Model.PumpButton;
    pumpButtonModel.Initialize();
  } // func.


  // Event handler.
  [Handler]
  public void Handler_Started(Melvezo.InitialExecution.Started _)
  {
    // Hides every stage and stage-base template so that only instances built by SetupStage are
    // shown.
    DeactivateStageTemplates();
  } // func.

  [Handler]
  public void Handler_Model_Loaded(WaterToss.Model.Loaded e)
  {
    // Items are built only after the model data has loaded.
    CreateItems();
  }

  [Handler("UI_Panel/ScreenInput")]
  public void FrameBoxInput_Pressed(UIEEventDispatcher.Pressed e)
  {
    // Net count of fingers down minus fingers up, read by ProcessInput.
    touchCount += (e.isDown ? 1 : -1);

    ProcessTouch(e);
  } // func.

  [Handler("StagesScene")]
  public void Handler_StageScene_Loaded(LoadedEntity.Loaded e)
  {
    LoadStages(e.LoadedObject);
  } // func.

  [Handler("StageBasesScene")]
  public void Handler_StageBasesScene_Loaded(LoadedEntity.Loaded e)
  {
    LoadStageBases(e.LoadedObject);
  } // func.

  [Handler]
  public void Handler_PumpButton_Pushing(PumpButton.Pushing _)
  {
    waterTankModel.ActivatePump(_);
  } // func.

  [Handler]
  public void Handler_PumpButton_Released(PumpButton.Released e)
  {
    waterTankModel.DeactivatePump(e);
  } // func.

  [Handler]
  public void Handler_SelectStageUIController_StageStart(SelectStageUIController.StartStage e)
  {
    // The stage is built before StageStarted goes out, so the message's mode and block_stage
    // reflect the new tank.
    SetupStage(e.stageNumber, e.immediateStart, e.bonusTime, e.items);

    GameSystem.Dispatch(new StageStarted { mode = waterTankModel.mode, block_stage = 0 < waterTankModel.tokens.Count });

    controller.Switch(ModeController.State.Game);
  } // func.

  [Handler]
  public void Handler_SelectStageUIController_SelectionCanceled(SelectStageUIController.SelectionCanceled e)
  {
    controller.Switch(ModeController.State.Map);
  } // func.

  [Handler]
  public void Hander_WaterToken(WaterToken.GoalAchieved e)
  {
    // Makes the next CheckStageClear skip its one-second wait and check at once.
    blockGoldStageCleared = true;
  }

  [Handler]
  public void Handler_StageTimeOver(WaterToss.StageInfo.TimeOvering e)
  {
    // When time is about to run out, an unlimited time bonus, if one is found, is spent through
    // UseItem and all of its gates.
    var bonus = WaterToss.Model.GameInfo.GetUnlimitedItem(WaterToss.Model.Data.timeBonus);
    if (bonus != null)
    {
      UseItem(GameItemType.TimeBonus);
    }
  }

  [Handler]
  public void Handler_StageTimeOver(WaterToss.StageInfo.TimeOvered s)
  {
    // Time ran out: the finished message leaves clear false, and pinball runs are marked as not a
    // try.
    GameSystem.Dispatch(new StageFinished { isTryClearMode = WaterToss.Model.StageInfo.type != WaterTank.SimulationType.Pinball });
  }

  [Handler("Map")]
  public void Handler_Map(UIELayerManager.Showed e)
  {
    // Play stops while the map layer is visible and restarts when it hides.
    enabled = !e.isVisible;
  }

  [Handler]
  public void Handler_InitialExecution_Paused(InitialExecution.Paused e)
  {
    // The tank pauses or resumes on an app pause only when the controller's previous state was not
    // Game.
    if ((!controller.prevState.Equals(ModeController.State.Game)))
    {
      if (e.pause)
      {
        waterTankModel.Pause();
      }
      else
      {
        waterTankModel.Resume();
      }
    }
  } // func.

  [Handler]
  public void Handler_UIController_OpenedPauseWindow(UIController.OpenedPauseWindow e)
  {
    // Freeze order: stop logic, pause the tank, freeze token rigidbodies, then pause the air
    // particles; the close handler undoes these only when is_resume is true.
    enabled = false;
    waterTankModel.Pause();

    PausePhysics();
    ParticleSys_AirBlob.Pause(true);
  } // func.

  [Handler]
  public void Handler_UIController_ClosedPauseWindow(UIController.ClosedPauseWindow e)
  {
    // When is_resume is false, play stays disabled and the tokens stay frozen.
    enabled = e.is_resume;
    if (enabled)
    {
      waterTankModel.Resume();

      ResumePhysics();
      ParticleSys_AirBlob.Play();
    }
  } // func.

  [Handler("InGame")]
  public void Handler_PurchaseItemUIController_OpenPurchaseItemUI(PurchaseItemUIController.RequestOpen e)
  {
    // Same freeze as the pause window, applied when the purchase UI is requested in game.
    enabled = false;
    waterTankModel.Pause();

    PausePhysics();
    ParticleSys_AirBlob.Pause(true);
  } // func.

  [Handler("UI_Panel/Restart_Button")]
  public void Handler_Restart_Button(UIEEventDispatcher.Clicked _)
  {
    enabled = false;
    waterTankModel.Pause();

    PausePhysics();
    ParticleSys_AirBlob.Pause(true);

    // Opens the popup; its Closing and Closed messages return to the two handlers below.
    GameSystem.Dispatch(new AskRestartPopup(), "UI_Panel/AskRestartPopup", this);
  } // func.

  [Handler("UI_Panel/AskRestartPopup")]
  void Handler_SettingUI_Panel_AskRestartPopup_Closing(PopupController.ClosingPopupMessage e)
  {
    // Confirming the restart sends GameStopped, which tears the stage down through
    // ProcessStageCleanUp.
    if (e.m_isClose)
    {
      // 1. 종료 팝업창 - 다시하기 하면 시작 팝업창 뜨도록.
      GameSystem.Dispatch(new UIController.GameStopped());
    }
  } // func.

  // 종료 팝업창 - 다시하기 하면 시작 팝업창 뜨도록.
  [Handler("UI_Panel/AskRestartPopup")]
  void Handler_SettingUI_Panel_AskRestartPopup_Closed(PopupController.ClosedPopupMessage e)
  {
    // On confirm, reopens selection for the same stage: pinball through its own select message,
    // normal stages with immediateStart set; on cancel, play and physics resume.
    if (e.m_isClose)
    {
      // 시작 팝업창.
      if (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball)
      {
        SelectPinballUIController.SelectStage c = new SelectPinballUIController.SelectStage
        {
          StageNo = WaterToss.Model.StageInfo.stageId
        };

        GameSystem.Dispatch(c);
      }
      else
      {
        SelectStageUIController.SelectStage c = new SelectStageUIController.SelectStage
        {
          stageNumber = WaterToss.Model.StageInfo.stageId
          ,
          immediateStart = true
        };

        GameSystem.Dispatch(c);
      }
    }
    else
    {
      // 게임 resume.
      enabled = true;
      waterTankModel.Resume();

      ResumePhysics();
      ParticleSys_AirBlob.Play();
      return;
    }
  }

  [Handler("UI_Panel/Item_Magnet_Button")]
  public void Handler_UI_Panel_Item_Magnet_Button(UIEEventDispatcher.Pressed e)
  {
    if (e.isDown)
    {
      // Item buttons act on press down only; the release is ignored.
      UseItem(GameItemType.Magnet);
    }
  } // func.

  [Handler("UI_Panel/Item_Vortex_Button")]
  public void Handler_UI_Panel_Item_Vortex_Button(UIEEventDispatcher.Pressed e)
  {
    if (e.isDown)
    {
      UseItem(GameItemType.Vortex);
    }
  } // func.

  [Handler("UI_Panel/Item_TimeBonus_Button")]
  public void Handler_UI_Panel_Item_TimeBonus_Button(UIEEventDispatcher.Pressed e)
  {
    if (e.isDown)
    {
      UseItem(GameItemType.TimeBonus);
    }
  } // func.

  [Handler("UI_Panel/Item_BlueStaff_Button")]
  public void Handler_UI_Panel_Item_BlueStaff_Button(UIEEventDispatcher.Pressed e)
  {
    if (e.isDown)
    {
      UseItem(GameItemType.BlueStaff);
    }
  } // func.

  [Handler]
  public void Handler_WaterToken_Disappered(WaterToken.Disappeared e)
  {
    if (e.by_harvester)
    {
      // Only tokens collected by a harvester add their point to the stage total and announce the
      // change.
      WaterToken token = e.waterToken as WaterToken;
      if (token != null)
      {
        WaterToss.Model.StageInfo.harvestedPoint += token.point;
        GameSystem.Dispatch(new WaterToss.StageInfo.HarvestedPointChanged { point = token.point });
      }
    }
  } // func.

  [Handler("StageClearUI")]
  public void Handler_StageClearUI_Enabled(UIELayerManager.Showed e)
  {
    if (!e.isVisible)
    {
      // Closing either result screen tears the stage down.
      ProcessStageCleanUp();
    }
  } // func.

  [Handler("StageFailedUI")]
  public void Handler_StageFailedUI_Enabled(UIELayerManager.Showed e)
  {
    if (!e.isVisible)
    {
      ProcessStageCleanUp();
    }
  } // func.

  [Handler]
  public void Handler_UIController_GameStopped(UIController.GameStopped e)
  {
    ProcessStageCleanUp();
  } // func.

  [Handler("UI")]  // 스테이지 갔다 오면 아이템 리셋
  public void Hander_UI(UIELayerManager.Showed e)
  {
    if (e.isVisible)
    {
      // Every item is reset whenever the UI layer becomes visible.
      foreach (var kv in items)
      {
        kv.Value.Reset();
      }
    }
  } // func.

  [Handler]
  public void Handler_UsedItem(WaterTossController.UsedItem e)
  {
    GameSystem.Dispatch(new StorageController.RequestSave());
  }// func.

  [Handler]
  public void Handler_UIController_RefreshItems(UIController.RefreshGameItem e)
  {
    foreach (var kv in items)
    {
      // Only the items whose data id matches the refreshed id are reset.
      if (kv.Value.ItemData.id == e.item_id)
      {
        kv.Value.Reset();
      }
    }
  } // func.


  // Utility.
  void ProcessInput()
  {
    if (touchCount <= 0)
    { return; }
  } // func.

  void ProcessTouch(UIEEventDispatcher.Pressed s)
  {
    // The ray is built from the current touch position, not from anything carried in s.
    Vector2 screen_point = UICamera.currentTouch.pos;
    Ray ray = mainCamera.ScreenPointToRay(screen_point);

    RaycastHit h;
    // The ray reaches 50 units and hits only the TouchInput layer.
    bool result = Physics.Raycast(ray, out h, 50.0f, layer_mask);

    // 손을 뗐는데 컬라이더 밖이면 강제 release한다.
    if (result == false && pumpButtonModel.pressing == true && s.isDown == false)
    {
      // Without this, a pump that was pressed and then let go off the button would stay pressed.
      pumpButtonModel.Release();
    }

    // An active timed item sees the touch first, even when the ray missed and h is empty; a true
    // return consumes the touch.
    if (follower != null && follower.isFinished == false)
    {
      if (follower.ProcessInput(waterTankModel, s, h) == true)
      {
        return;
      }
    }


    // 입력부위 체크.
    // 1. 물.
    if (result == false)
    { return; }

    // A tap on the frame vibrates; a goal token within 1.2 units of the hit gets a hint, otherwise
    // FingerTok runs at that point, and the hit point is broadcast either way.
    if (h.collider.name == "FrameBoxInput" && s.isDown)
    {
      Vibration.Play(95);

      WaterToken a_token = waterTankModel.FindNearestGoalToken(h.point, 1.2f);
      if (a_token != null)
      {
        WaterToken w_comp = a_token.GetComponent<WaterToken>();
        if (w_comp != null)
        {
          waterTankModel.ShowHint(w_comp);
        }
      }
      else
      {
        waterTankModel.FingerTok(h.point);
      }
      
      GameSystem.Dispatch(new PressedFrameBoxInput
      {
        x = h.point.x
        ,
        y = h.point.y
      });
    }

    if (h.collider.name == "WaterRingTossButton")
    {
      if (s.isDown == true)
      {
        // Pushing returns a force ratio that the tank keeps for the ring toss.
        waterTankModel.waterRingForceRatio = pumpButtonModel.Push();
      }
      else
      {
        pumpButtonModel.Release();
      }
    }
  } // func.

  void SetupStage(int stage_no, bool city_block, bool special_stage, List<GameItemType> items)
  {
    // The old stage instance and water objects go first, even when no template is found below.
    ClearStageObjects();

    // 지난번 세팅했던 도시 블록 삭제.
    if (hCityBlockRoot != null)
    {
      hCityBlockRoot.gameObject.SetActive(false);
      hCityBlockRoot = null;
    }

    Transform s_root = FindStageTemplate(stage_no);
    // With no template, the method returns after clearing, leaving enabled and the clear flags as
    // they were.
    if (s_root == null)
    { return; }

    WaterToss.GameData.City d = WaterToss.Model.Data.FindCity(stage_no);
    if (!string.IsNullOrEmpty(d.baseName))
    {
      // Activates the base block named in the city data; an empty baseName leaves no block active.
      hCityBlockRoot = hStageBaseTemplateRoot.FindChild(d.baseName);
      if (hCityBlockRoot != null)
      {
        hCityBlockRoot.gameObject.SetActive(true);
      }
    }

    // 2. 스테이지 인스턴스.
    GameObject s_object = GameObject.Instantiate(s_root.gameObject) as GameObject;

    hStageRoot = s_object.transform;
    hStageRoot.parent = stageRoot;

    hStageRoot.gameObject.SetActive(true);

    // Fresh run state: play enabled, no forced check, no clear in progress.
    enabled = true;
    blockGoldStageCleared = false;
    isProcessingStageClear = false;
    processingClearStage = 0.0f;

    WaterToss.Model.StageInfo.Setup(stage_no, d, city_block, special_stage);

    if(d.simulationType == WaterTank.SimulationType.Pinball)
    {
      int bonus_count;
      int bonus_level;
      float multiplier;
      // Only pinball stages take a multiplier from the map controller, stored as the time-bonus
      // mileage ratio.
      mapController.GetPinballBonusMultiplier(stage_no, 
        out bonus_count, 
        out bonus_level, 
        out multiplier);
      WaterToss.Model.StageInfo.mileageRatioIncreaseTimeBonus = multiplier;
    }
    WaterToss.Model.GameInfo.SetupStage(stage_no);

    pumpButtonModel.PrepareStage(d.simulationType);

    waterTankModel.SetupStage(d.simulationType, hStageRoot, hCityBlockRoot);
    waterRenderer.SetupStage(d);

    // 아이템 초기화.
    foreach (var kv in this.items)
    {
      // Items are reset before the preselected ones are used, and enabled was set above, so
      // UseItem's enabled gate passes for them.
      kv.Value.Reset();
    }

    // Here items is the method's list parameter; the field is reached as this.items.
    using (var en = items.GetEnumerator())
    {
      while (en.MoveNext())
      {
        UseItem(en.Current);
      } // while (en).
    }
    
  } // func.

  void ClearStageObjects()
  {
    waterTankModel.ClearWaterObjects();

    if (hStageRoot != null)
    {
      GameObject.DestroyImmediate(hStageRoot.gameObject);
      hStageRoot = null;
    }
  } // func.

  // 스테이지 템플릿 찾기.
  Transform FindStageTemplate(int stage_no)
  {
    // D03 pads to at least three digits: stage 7 gives Stage007 and stage 1234 gives Stage1234;
    // the child found by that name prefix is used.
    string find_string = string.Format("Stage{0:D03}", stage_no);
    return stageRoot.FindChildByNamePrefix(find_string, true);
  } // func.

  // 스테이지 템플릿 비활성화. - 로딩이 끝나면 비활성화해준다.
  void DeactivateStageTemplates()
  {
    int children_count = stageRoot.childCount;
    for (int i = 0; i < children_count; ++i)
    {
      Transform s_trans = stageRoot.GetChild(i);
      s_trans.gameObject.SetActive(false);
    }

    int childCount = hStageBaseTemplateRoot.childCount;
    for (int i = 0; i < childCount; ++i)
    {
      Transform s_trans = hStageBaseTemplateRoot.GetChild(i);
      s_trans.gameObject.SetActive(false);
    }
  } // func.

  void CheckStageClear()
  {
    if (WaterToss.Model.StageInfo.isClearAnimationPlayed) // 이미 스테이지 클리어.
    { return; }

    // Normal stages are checked only outside fill mode and once a token has been harvested; other
    // stage types skip these gates.
    if (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Normal)
    {
      if (WaterToss.Model.StageInfo.isFillMode)
      {
        return;
      }
      if (waterTankModel.harvestedTokens.Count == 0)
      {
        return;
      }
    }

    // 스테이지 클리어 조건일때.
    if (lastCheckTime + CHECK_CLEAR_INTERVAL >= Time.timeSinceLevelLoad && blockGoldStageCleared == false)
    { return; }

    // 스테이지 클리어 조건.
    lastCheckTime = Time.timeSinceLevelLoad;
    // The forced-check flag is used up by this check.
    blockGoldStageCleared = false;
    if (waterTankModel.CheckClearCondition())
    {
      // 도시 블록 스테이지일 때.
      if (WaterToss.Model.Data.IsBlockGoldStage(WaterToss.Model.StageInfo.stageId) == true)
      {
        // On block gold stages an invisible token is created just before the clear is processed.
        waterTankModel.CreateInvisibleToken();
      }

      ProcessStageClear();
    }
  } // func.

  void ProcessRemainedTokens()
  {
    // Active only between ProcessStageClear and the end of settling.
    if (!WaterToss.Model.StageInfo.isClearAnimationPlayed
      || !isProcessingStageClear)
    { return; }

    // Keep waiting after clear while any token is still moving, as long as GetMaxMovingTokenLife
    // is zero or more, but never past 30 seconds after ProcessStageClear. Points are only settled
    // once this wait ends, and in Pinball not before its finished message, held back 5 seconds.
    if ((Time.timeSinceLevelLoad < processingClearStage + 30.0f)
      && (0.0f <= waterTankModel.GetMaxMovingTokenLife()
        || (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball && Time.timeSinceLevelLoad < processingClearStage + 5.0f)))
    { return; }
    else
    {
      // Dropping the flag first makes the settling below run once.
      isProcessingStageClear = false;

      UpdatePointStats();

      // The save is requested after the points are settled and before the cleanup is scheduled.
      GameSystem.Dispatch(new StorageController.RequestSave());

      // 1초 뒤 원래 씬으로 돌아갑니다.
      GameSystem.ReserveDispatch(
        1.0f,
        new StageCleanUp()
      );
    }
  } // proc.

  void ProcessStageClear()
  {
    waterTankModel.ClearStage();

    isProcessingStageClear = true;
    // Start time for the 30-second and 5-second waits in ProcessRemainedTokens.
    processingClearStage = Time.timeSinceLevelLoad;

    // Stops further clear checks and blocks item use from here on.
    WaterToss.Model.StageInfo.isClearAnimationPlayed = true;

    bool new_rec = false;
    bool new_badge = false;

    // 0. 시간은?
    float clear_time = 0.0f;
    if (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball)
    {
      // Pinball records a fixed 999; UpdatePointStats reports the same value for it.
      clear_time = 999.0f;
    }
    else
    {
      clear_time = WaterToss.Model.StageInfo.overTime;
    }

    // 1.
    WaterToss.Model.GameInfo.SetStageClear(
      WaterToss.Model.StageInfo.stageId
      , clear_time
      , WaterToss.Model.StageInfo.achievedStar
      , out new_rec
      , out new_badge
    );

    // Kept so UpdatePointStats can pass it on later.
    WaterToss.Model.StageInfo.newRec = new_rec;

    // 2.
    StageFinished c = new StageFinished
    {
      clear = true,
      new_record = new_rec,
      new_badge = new_badge,
      isTryClearMode = WaterToss.Model.StageInfo.type != WaterTank.SimulationType.Pinball
    };

    // 3. Save datas.
    GameSystem.Dispatch(new StorageController.RequestSave { saveNow = true });

    if (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball)
    {
      // Pinball holds the finished message back 5 seconds, the same minimum wait
      // ProcessRemainedTokens gives pinball.
      GameSystem.ReserveDispatch(5.0f, c);
    }
    else
    {
      GameSystem.Dispatch(c);
    }
  } // func.

  void LoadStages(GameObject s)
  {
    Transform trans = s.transform;

    for (int i = 0; i < trans.childCount; ++i)
    {
      Transform child = trans.GetChild(i);
      Transform search = stageRoot.FindChildByName(child.name);
      if (search != null)
      { continue; }

      child.parent = stageRoot;
      child.gameObject.SetActive(false);
      // Reparenting removes the child from trans, so the index steps back: with A, B, C, moving A
      // brings B to index 0. Children whose names already exist under stageRoot stay where they
      // are.
      --i;
    }
  } // func.

  void LoadStageBases(GameObject s)
  {
    Transform trans = s.transform;

    for (int i = 0; i < trans.childCount; ++i)
    {
      Transform child = trans.GetChild(i);
      Transform search = hStageBaseTemplateRoot.FindChildByName(child.name);
      if (search != null)
      { continue; }

      child.parent = hStageBaseTemplateRoot;
      child.gameObject.SetActive(false);
      // Same index step-back as in LoadStages, with the target root being hStageBaseTemplateRoot.
      --i;
    }
  } // func.

  // 아이템 생성.
  void CreateItems()
  {
    // Dictionary.Add throws ArgumentException if a type is already present.
    items.Add(GameItemType.Magnet, new GameItem_Magnet());
    items.Add(GameItemType.Vortex, new GameItem_Vortex());
    items.Add(GameItemType.TimeBonus, new GameItem_TimeBonus());
    items.Add(GameItemType.PointBonus, new GameItem_PointBonus());
    items.Add(GameItemType.BlueStaff, new GameItem_BlueStaff());
  } // func.

  void UseItem(GameItemType type)
  {
    if (enabled == false)
    { return; }

    // No item can be used after a clear or during fill mode.
    if (WaterToss.Model.StageInfo.isClearAnimationPlayed || WaterToss.Model.StageInfo.isFillMode)
    { return; }

    if (items.ContainsKey(type) == false)
    { return; }
    IGameItem item = items[type];

    if (item.DurationType == GameItemDurationType.FixedLength)
    {
      // For timed items, pressing the active item's button again cancels it (End with true)
      // instead of using it; any other active timed item blocks the use.
      if (follower == item)  // 붙잡고 있는 팔로우(동작 중)인 아이템.
      {
        follower.End(waterTankModel, true);
        follower = null;
        return;
      }
      else if (follower != null) // 등록된 아이템이 있다면 못쓴다.
      { return; }
    }

    #region 아이템 갯수가 소진된 경우
    // Items that report anything but Ok, such as none left, are skipped without sound or message.
    if (item.IsUsable(waterTankModel) != GameItemState.Ok)
    {
      return;
    }
    #endregion

    // Do it!.
    item.Begin(waterTankModel);

    if (type == GameItemType.Magnet)
    {
      MasterAudio.PlaySound("ItemButton_Magnet");
    }
    else if (type == GameItemType.Vortex)
    {
      MasterAudio.PlaySound("ItemButton_Vortex");
    }
    else if (type == GameItemType.TimeBonus)
    {
      MasterAudio.PlaySound("ItemButton_Time");
    }
    else if (type == GameItemType.PointBonus)
    {
      MasterAudio.PlaySound("ItemButton_2x");
    }
    else if (type == GameItemType.BlueStaff)
    {
      MasterAudio.PlaySound("ItemButton_BlueStaff");
    }

    // A timed item becomes the follower until UpdateItem sees it finish; an instant item ends at
    // once with false.
    if (item.DurationType == GameItemDurationType.FixedLength)
    {
      follower = item;
    }
    else
    {
      item.End(waterTankModel, false);
    }

    GameSystem.Dispatch(new UsedItem
    {
      item = item
    });
  } // func.

  // 각 아이템에게 Update를 돌려주며 timer를 관리하고 효과가 끝났다면 End를 호출한다.
  void UpdateItem(float dt)
  {
    // Checking follow items.
    foreach (var kx in items)
    {
      IGameItem t_item = kx.Value;
      // Every item is updated each frame, not only the follower.
      t_item.Update(waterTankModel, mainCamera, dt);

      if ((follower == t_item) && (follower.isFinished == true))
      {
        // Normal end passes false; the cancelling paths in UseItem and ProcessStageCleanUp pass
        // true.
        follower.End(waterTankModel, false);
        follower = null;
      }
    }
  } // func.

  void ProcessStageCleanUp()
  {
    // Disables play first, then removes the stage, then cancels any active timed item.
    enabled = false;
    ClearStageObjects();

    if (follower != null)
    {
      follower.End(waterTankModel, true);
      follower = null;
    }
  } // func.


  // Pausing physics.
  public void PausePhysics()
  {
    WaterToken[] objects = GameObject.FindObjectsOfType<WaterToken>();
    for (int i = 0, i_end = objects.Length; i < i_end; ++i)
    {
      // The pausing flag keeps a second pause from overwriting the saved velocities with zeros.
      if (!objects[i].pausing)
      {
        objects[i].pausing = true;

        if ((objects[i].rigidbody != null)
          && (objects[i].rigidbody.isKinematic == false))
        {
          objects[i].pauseVelocity = objects[i].rigidbody.velocity;
          objects[i].pauseAngularVelocity = objects[i].rigidbody.angularVelocity;

          objects[i].rigidbody.velocity = Vector3.zero;
          objects[i].rigidbody.angularVelocity = Vector3.zero;

          // Bodies that were kinematic already are only marked as pausing; their velocities are
          // not saved.
          objects[i].rigidbody.isKinematic = true;
        }
      }
    }
  } // proc.

  public void ResumePhysics()
  {
    WaterToken[] objects = GameObject.FindObjectsOfType<WaterToken>();
    for (int i = 0, i_end = objects.Length; i < i_end; ++i)
    {
      if (objects[i].pausing)
      {
        objects[i].pausing = false;
        if ((objects[i].rigidbody != null)
          && (objects[i].rigidbody.isKinematic))
        {
          // Only bodies still kinematic are touched: isKinematic returns to its saved original,
          // and velocities come back only for bodies that were dynamic.
          objects[i].rigidbody.isKinematic = objects[i].originalIsKinematic;

          if (!objects[i].originalIsKinematic)
          {
            objects[i].rigidbody.velocity = objects[i].pauseVelocity;
            objects[i].rigidbody.angularVelocity = objects[i].pauseAngularVelocity;
          }
        }
      }
    }
  } // proc.


  void UpdatePointStats()
  {
    if (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball)
    {
      // Pinball keeps the raw points in tempPoint and turns harvestedPoint into mileage.
      WaterToss.Model.StageInfo.tempPoint = WaterToss.Model.StageInfo.harvestedPoint;
      WaterToss.Model.StageInfo.harvestedPoint = WaterToss.Model.StageInfo.ConvertPointToMileage(WaterToss.Model.StageInfo.harvestedPoint);
    }
    else if (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Normal)
    {
      int token = WaterToss.Model.StageInfo.harvestedPoint;
      // With 200 points and GoldIncreasePercent 15, the factor is 1.15 and the floor gives 230,
      // which also goes to tempPoint.
      var adjustCoin = (1.0f + (WaterToss.DayEffect.Instance.GoldIncreasePercent * 0.01f));
      WaterToss.Model.StageInfo.harvestedPoint = Mathf.FloorToInt(token*adjustCoin);
      WaterToss.Model.StageInfo.tempPoint = WaterToss.Model.StageInfo.harvestedPoint;
    }
    WaterToss.Model.GameInfo.UpdatePointStats(
      WaterToss.Model.StageInfo.type
      , WaterToss.Model.StageInfo.harvestedPoint
      , waterTankModel.respawn
      , WaterToss.Model.StageInfo.newRec
    );

    StageClearRecord scr = new StageClearRecord()
    {
      stage_no = WaterToss.Model.StageInfo.stageId
      ,
      score = WaterToss.Model.StageInfo.achievedStar
      ,
      point = (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Normal)
                                        ? WaterToss.Model.StageInfo.harvestedPoint
                                        : 0
      ,
      mileage = (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Pinball)
                                        ? WaterToss.Model.StageInfo.harvestedPoint
                                        : 0
      ,
      clear_time = (WaterToss.Model.StageInfo.type == WaterTank.SimulationType.Normal)
                                        ? WaterToss.Model.StageInfo.overTime
                                        : 999.0f
      ,
      user_level = WaterToss.Model.GameInfo.NextStage
      ,
      records = WaterToss.Model.GameInfo.localRecord.usedItems
    };
    GameSystem.Dispatch(scr);

    // Stage point counters are cleared only after the record message has been dispatched.
    WaterToss.Model.StageInfo.ClearPointStats();
  } // proc.


  // Private attribute.
  // other.
  [Injection(false)]
  ModeController controller;

  [Injection(false)]
  BackgroundController environmentController;

  [Injection(false)]
  WaterTossRenderer waterRenderer;

  // Scene.
  [SceneInjection("3DRoot", "Main Camera")]
  Camera mainCamera;

  [SceneInjection("3DRoot", "ParticleBasis", "BlobCollision_Surface")]
  Transform handyWaterSurfaceTransform;

  [SceneInjection("3DRoot", "Showcase")]
  GameObject showcaseObject;

  [SceneInjection("3DRoot", "StageRoot")]
  Transform stageRoot;
  /// <summary>
  /// The map controller is looked up on first use and cached in a static field shared by all
  /// instances.
  /// </summary>
  static MapController cachedMapController;
  static MapController mapController
  {
    get
    {
      if (cachedMapController == null)
      {
        cachedMapController = GameSystem.FindModule<MapController>();
        return cachedMapController;
      }
      return cachedMapController;
    }
  }

  [SceneInjection("3DRoot", "StageBaseRoot")]
  Transform hStageBaseTemplateRoot;

  [SceneInjection("ParticleBasis", "AirBlobParticles")]
  ParticleSystem ParticleSys_AirBlob;

  // -.
  int layer_mask;
  int touchCount;

  // UI.
  Gyro gyroModel;

  // Model.
  WaterTank waterTankModel;
  PumpButton pumpButtonModel;


  // Logic.
  bool enabled = true;  // 비활성화인 경우에는 TOUCH 입력을 할 수 없다.
  private float lastCheckTime;      // 스테이지 클리어 체크를 빈번하게 하기 위해 시간 간격을 두고 체크하도록 한다.
  /// <summary>
  /// Set by a goal-achieved token so that CheckStageClear runs without waiting for its interval.
  /// </summary>
  private bool blockGoldStageCleared;

  Dictionary<GameItemType, IGameItem> items = new Dictionary<GameItemType, IGameItem>();
  /// <summary>
  /// True from ProcessStageClear until ProcessRemainedTokens settles the points.
  /// </summary>
  private bool isProcessingStageClear;
  /// <summary>
  /// Time.timeSinceLevelLoad at the moment ProcessStageClear ran.
  /// </summary>
  private float processingClearStage;
  /// <summary>
  /// The live copy of the stage template, destroyed by ClearStageObjects.
  /// </summary>
  Transform hStageRoot;
  /// <summary>
  /// The active base block from the stage-base templates, hidden again by the next SetupStage.
  /// </summary>
  Transform hCityBlockRoot;
  /// <summary>
  /// The single timed item in effect, or null; it gets touches first and blocks other timed items.
  /// </summary>
  IGameItem follower;

} // class.
