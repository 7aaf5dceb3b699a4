/*
 * Turns game UI events (map stage choice, stage start and finish, reward popups, collection info,
 * daily reward, the introduce screen) into showing and hiding the "Nana" UI layer, playing Nana
 * animations through NanaController and fading a dim overlay with TweenAlpha. OpenUI starts a
 * scene and CloseUI starts a closing coroutine on componentProc. Both share actionType, postAction
 * and isClosing to decide whether a request starts a new scene, waits until the costume popup is
 * done, or is dropped. Costume resource names are queued in newNana and changeNana and are loaded
 * when the matching scene opens.
 */
using System.Collections;
using UnityEngine;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.GameInfo;

public class NanaUIController : Module {

    // 나나의 애니메이션의 길이와 모션의 길이의 차이. 탁자를 팝업으로 등장시켜줌
    private const float TABLE_MOVE_TIME_INGAME = 1.2f;
    private const float TABLE_MOVE_TIME_OUTGAME = 0.8f;
    /// <summary>
    /// Dim fade-in time, used by OpenUI, CoroutineCostume and as the walk-in time for stage
    /// selection.
    /// </summary>
    private const float DIM_TIME = 0.8f;
    private const float DIM_OUT_TIME = 0.2f;
    /// <summary>
    /// Total length of a costume scene, measured from the moment its coroutine starts.
    /// </summary>
    private const float CLEAR_TIME = 3.4f;
    /// <summary>
    /// Length of the welcome greeting before its fade-out begins.
    /// </summary>
    private const float FAIL_TIME = 2.67f;

    /// <summary>
    /// The scene now playing. None means no scene, and CostumePopup gets special handling in
    /// OpenUI.
    /// </summary>
    enum ActionType
    {
        None = 0,
        StageSelection, // 도시, 경유지 선택화면
        MajorCityStageSelection, // 대도시 선택
        StageStart, // 스테이지가 시작되면
        StageClear, // 성공할 때
        StageFailure, // 실패할 때
        CostumeCollection, // 컬렉션을 보여 줄 때
        CostumePopup, // 의상 팝업이 나올 때
        Welcome, // 로그인 환영 인사
    }

    [Injection(false)]
    ModeController modeController;

    [SceneInjection("NanaRoot")]
    GameObject nanaRoot;
    [SceneInjection("NanaRoot", "Base")]
    GameObject table;
    [SceneInjection("UIRoot", "Nana_Texture")]
    GameObject dim;

    NanaController nanaController;
    /// <summary>
    /// Captured once at registration. OpenUI puts the dim back here before each scene, undoing any
    /// moved position.
    /// </summary>
    Vector3 dimDefaultPosition;
    /// <summary>
    /// Reset to None only when a closing or costume coroutine finishes.
    /// </summary>
    ActionType actionType;
    /// <summary>
    /// A request that arrived while the costume popup was playing. Only the latest is kept, and
    /// CoroutineCostume replays it afterwards.
    /// </summary>
    ActionType postAction;
    /// <summary>
    /// True while the dim fades out. OpenUI then restarts the scene on the still-visible layer
    /// instead of only calling Wait.
    /// </summary>
    bool isClosing;
    /// <summary>
    /// Queued by SetChangeCostume and loaded by CoroutineCostume.
    /// </summary>
    string changeNana;
    /// <summary>
    /// Loaded by OpenUI only for StageSelection, MajorCityStageSelection and Welcome.
    /// </summary>
    string newNana;

    /// <summary>
    /// Each lookup is null-guarded, so a missing scene object leaves nanaController null or the dim
    /// position at its default.
    /// </summary>
    public override void OnRegistered()
    {
        base.OnRegistered();

        if (nanaRoot != null)
        {
            nanaController = nanaRoot.GetComponent<NanaController>();
        }
        if (dim != null)
        {

            dimDefaultPosition = dim.transform.localPosition;
        }
    }

    /// <summary>
    /// The table follows the Nana layer's visibility.
    /// </summary>
    [Handler("Nana")]
    public void Handler_Nana(UIELayerManager.Showed showed)
    {
        if (table != null)
        {
            table.gameObject.SetActive(showed.isVisible);
        }
    }

    /// <summary>
    /// Closing with None takes the plain CoroutineClose path: Wait, pause, then fade out.
    /// </summary>
    [Handler("Map")]
    public void Handler_Map(UIELayerManager.Showed showed)
    {
        if (showed.isVisible)
        {
            CloseUI(ActionType.None);
        }
    }

    /// <summary>
    /// Only queues the city's costume; the scene itself opens on the MajorCityNanaSequence event.
    /// </summary>
    [Handler]
    public void Handler_SelectStageUIController(SelectStageUIController.MajorCityCheckpoint ev)
    {
        if (table != null)
        {
            UpdateNanaCostume(ev.stageNumber);
        }
    }

    [Handler]
    public void Handler_SelectStageUIController(SelectStageUIController.MajorCityNanaSequence ev)
    {
        OpenUI(ActionType.MajorCityStageSelection);
    }

    [Handler]
    public void Handler_SelectStageUI(SelectStageUIController.SelectionCanceled ev)
    {
        CloseUI(ActionType.StageSelection);
    }

    /// <summary>
    /// A city that exists but is not playable does nothing. An unknown stage number still opens,
    /// and UpdateNanaCostume then picks a costume from the player's costumes.
    /// </summary>
    [Handler]
    void Handler_MapUI(MapUIController.StageSelected ev)
    {
        City city = Model.Data.FindCity(ev.m_stage_num);
        if (city != null && Model.GameInfo.IsPlayableStage(city.stageNumber) == false)
        {
            return;
        }

        UpdateNanaCostume(ev.m_stage_num);
        OpenUI(ActionType.StageSelection);
    }

    [Handler]
    void Handler_WaterTank(WaterTossController.StageStarted ev)
    {
        CloseUI(ActionType.StageStart);
    }

    [Handler]
    void Handler_WaterTank(WaterTossController.StageFinished ev)
    {
        if (ev.clear == true)
        {
            OpenUI(ActionType.StageClear);
        }
    }

    [Handler("StageClearUI")]
    public void Handler_StageClearUI(UIELayerManager.Showed showed)
    {
    }

    [Handler("StageFailedUI")]
    public void Handler_StageFailedUI(UIELayerManager.Showed showed)
    {
        if (showed.isVisible)
        {
            OpenUI(ActionType.StageFailure);
        }
    }

    /// <summary>
    /// Toggles the table without touching the Nana layer.
    /// </summary>
    [Handler("MainMenu_Panel/B09_Button")]
    public void Handler_B09_Button(UIEEventDispatcher.Clicked ev)
    {
        if (table != null)
        {
            table.gameObject.SetActive(!table.gameObject.activeSelf);
        }
    }

    [Handler("NanaAnimationScene")]
    public void Handler_LoadedEntity_Loaded(LoadedEntity.Loaded ev)
    {
        nanaController.LoadResources(ev.LoadedObject);
    }

    /// <summary>
    /// Only Nana reward popups whose index is in costumeTable start a scene. changeNana is set
    /// before OpenUI, so if OpenUI drops the popup, the name stays queued for the next costume
    /// scene.
    /// </summary>
    [Handler]
    public void Handler_Popup(PopupController.OpenedPopupMessage ev)
    {
        if (ev.m_openMsg.Type == PopupController.PopupType.Reward)
        {
            PopupController.RewardPopupMessage popup = ev.m_openMsg as PopupController.RewardPopupMessage;
            if (popup.Reward == RewardType.Nana)
            {
                Nana nanaData;

                if (Model.Data.costumeTable.TryGetValue(popup.CollectionRewardIndex, out nanaData))
                {
                    SetChangeCostume(nanaData);
                    OpenUI(ActionType.CostumePopup);
                }
            }
        }
    }

    [Handler("DailyReward")]
    public void Handler_Popup_DailyReward(PopupController.ClosingPopupMessage ev)
    {
        CloseUI(ActionType.Welcome);
    }

    [Handler]
    void Handler_CollectionInfoUIController(CollectionInfoUIController.RequestCollectionInfoUI ev)
    {
        CostumeInfo costumeInfo;

        if (ev.CollectionType == CollectionInfoUIController.CollectionType.Costume && Model.GameInfo.DictReadyonlyCostumeInfo.TryGetValue(ev.Nana.id, out costumeInfo) && costumeInfo.State == CostumeInfo.CostumeState.Acquired)
        {
            SetChangeCostume(ev.Nana);
            OpenUI(ActionType.CostumeCollection);
        }
    }

    [Handler("CollectionInfoUI")]
    public void Handler_CollectionInfoUI(UIELayerManager.Showed showed)
    {
        if (showed.isVisible == false)
        {
            CloseUI(ActionType.CostumeCollection);
        }
    }

    [Handler]
    public void Handler_StageClearUI(IntroduceUIController.Opened ev)
    {
        OpenUI(ActionType.StageSelection);
    }

    [Handler]
    public void Handler_StageClearUI(IntroduceUIController.Closed ev)
    {
        CloseUI(ActionType.StageStart);
    }

    /// <summary>
    /// While CostumePopup plays, a new request is stored in postAction. While another scene plays,
    /// CostumePopup is dropped. For example, StageClear arriving during the popup plays once the
    /// popup ends.
    /// </summary>
    void OpenUI(ActionType newAction)
    {
        if (actionType != ActionType.None)
        {
            if (actionType == ActionType.CostumePopup)
            {
                postAction = newAction;
                return;
            }
            else if (newAction == ActionType.CostumePopup)
            {
                return;
            }
        }

        actionType = newAction;
        // Cancels any running close or costume coroutine. If a fade-out is cut short, isClosing
        // stays true, which the check below relies on.
        componentProc.StopAllCoroutines();

        // Hidden layer: show it and play the scene. Visible layer mid-close: replay the scene.
        // Visible layer not closing: keep the new actionType but only switch to Wait.
        if (UIELayerManager.GetVisible("Nana") == false)
        {
            UIELayerManager.SetVisible("Nana", true);
        }
        else
        {
            if (isClosing == true)
            {
                isClosing = false;
            }
            else
            {
                if (nanaController != null)
                {
                    nanaController.Wait();
                }

                return;
            }
        }

        // Resets the dim to full alpha at its default position and disables its tweens, so an
        // earlier fade cannot keep running.
        if (dim != null && nanaController != null)
        {
            UIWidget widget = dim.GetComponent<UIWidget>();
            widget.transform.localPosition = dimDefaultPosition;
            widget.alpha = 1;
            TweenAlpha alpha = widget.GetComponent<TweenAlpha>();
            if (alpha != null)
            {
                alpha.enabled = false;
            }
            TweenPosition position = widget.GetComponent<TweenPosition>();
            if (position != null)
            {
                position.enabled = false;
            }

            // These actions fade the dim in from 0 over DIM_TIME; other actions show it at full
            // alpha at once.
            if (actionType == ActionType.StageClear || actionType == ActionType.StageFailure || actionType == ActionType.Welcome)
            {
                if (dim != null)
                {
                    widget.alpha = 0;
                    TweenAlpha tween = TweenAlpha.Begin(dim, DIM_TIME, 1f);
                    tween.method = UITweener.Method.EaseIn;
                }
            }
            
            if (actionType == ActionType.StageSelection || actionType == ActionType.MajorCityStageSelection || actionType == ActionType.Welcome)
            {
                if (newNana != null)
                {
                    nanaController.LoadNana(newNana);
                    newNana = null;
                }
            }

            // StageStart and None play no animation here. The costume actions hand off to a
            // coroutine that runs the whole scene.
            switch (actionType)
            {
                case ActionType.StageSelection:
                case ActionType.MajorCityStageSelection:
                    // The second argument is true only for the major-city selection.
                    nanaController.WalkInAndWait(DIM_TIME, actionType == ActionType.MajorCityStageSelection);
                    break;
                case ActionType.StageClear:
                    nanaController.Clear();
                    break;
                case ActionType.StageFailure:
                    nanaController.Fail();
                    break;
                case ActionType.CostumeCollection:
                case ActionType.CostumePopup:
                    componentProc.StartCoroutine(CoroutineCostume(actionType));
                    break;
                case ActionType.Welcome:
                    nanaController.Stand();
                    break;
            }
        }
    }

    /// <summary>
    /// Does nothing if the layer is already hidden. Stopping coroutines here also cancels a running
    /// costume scene before it can replay postAction.
    /// </summary>
    void CloseUI(ActionType newAction)
    {
        if (UIELayerManager.GetVisible("Nana") == false)
        {
            return;
        }

        // 컬렉션 정보 중 의상 팝업을 불러냈을 때
        if (newAction == ActionType.CostumePopup)
        {
            return;
        }
                
        componentProc.StopAllCoroutines();

        if (newAction == ActionType.Welcome)
        {
            componentProc.StartCoroutine(CoroutineWelcome(newAction));
        }
        else
        {
            componentProc.StartCoroutine(CoroutineClose(newAction));
        }
    }

    /// <summary>
    /// StageStart bows and other actions Wait, then both pause 1.2 s before the 0.2 s fade, 1.4 s
    /// in all. CostumeCollection skips straight to the fade.
    /// </summary>
    IEnumerator CoroutineClose(ActionType newAction)
    {
        if (nanaController != null && newAction != ActionType.CostumeCollection)
        {
            if (newAction == ActionType.StageStart)
            {
                nanaController.Bow();
            }
            else
            {
                nanaController.Wait();
            }
            yield return new WaitForSeconds(TABLE_MOVE_TIME_INGAME);
        }

        isClosing = true;
        if (dim != null)
        {
            TweenAlpha.Begin(dim, DIM_OUT_TIME, 0);
            yield return new WaitForSeconds(DIM_OUT_TIME);
        }

        isClosing = false;
        actionType = ActionType.None;
        UIELayerManager.SetVisible("Nana", false);
    }

    /// <summary>
    /// Loads any queued costume and plays the costume change, with true meaning the collection
    /// variant. It then fades the dim in, holds until CLEAR_TIME has passed and fades out.
    /// </summary>
    IEnumerator CoroutineCostume(ActionType newAction)
    {
        float time = Time.time;

        if (nanaController != null)
        {
            if (changeNana != null)
            {
                nanaController.LoadNana(changeNana);
                changeNana = null;
            }
            nanaController.ChangeCostume(newAction == ActionType.CostumeCollection);
        }

        if (dim != null)
        {
            UIWidget widget = dim.GetComponent<UIWidget>();
            widget.alpha = 0;
            yield return new WaitForEndOfFrame(); // TweenAlpha.Begin()이 h만큼 Pos에 Update 된 이후에 시작..
            TweenAlpha.Begin(dim, DIM_TIME, 1f);
            yield return new WaitForSeconds(DIM_TIME);
        }

        // The scene ends 3.4 s after it started, so the 0.8 s fade-in counts toward that time.
        while (Time.time < time + CLEAR_TIME)
        {
            yield return null;
        }

        isClosing = true;
        if (dim != null)
        {
            TweenAlpha.Begin(dim, DIM_OUT_TIME, 0);
            yield return new WaitForSeconds(DIM_OUT_TIME);
        }

        isClosing = false;
        actionType = ActionType.None;
        UIELayerManager.SetVisible("Nana", false);
        // actionType is already None, so the replayed request opens normally instead of being
        // stored again. Clearing afterwards replays it only once.
        if (postAction != ActionType.None)
        {
            OpenUI(postAction);
            postAction = ActionType.None;
        }
    }

    /// 출석 체크시, 나나 환영 인사 모습
    IEnumerator CoroutineWelcome(ActionType newAction)
    {
        float time = Time.time;

        if (nanaController != null)
        {
            nanaController.Welcome();
        }

        while (Time.time < time + FAIL_TIME)
        {
            yield return null;
        }

        isClosing = true;
        if (dim != null)
        {
            TweenAlpha.Begin(dim, DIM_OUT_TIME, 0);
            yield return new WaitForSeconds(DIM_OUT_TIME);
        }

        isClosing = false;
        actionType = ActionType.None;
        UIELayerManager.SetVisible("Nana", false);
    }

    /// <summary>
    /// A city with a fixed costume queues that costume's resource. If that costume is missing from
    /// costumeTable, the error is logged and newNana keeps its previous value.
    /// </summary>
    void UpdateNanaCostume(int key)
    {
        if (nanaController == null)
        {
            return;
        }

        City city = Model.Data.FindCity(key);
        // A costumeId of 0 means the city has no fixed costume, so one is picked from the player's
        // costumes.
        if (city != null && city.costumeId != 0)
        {
            Nana nana;
            if (!Model.Data.costumeTable.TryGetValue(city.costumeId, out nana))
            {
                Debug.LogError(string.Format("NanaUIController.UpdateNanaCostume() : invalid stage cloth. stage = {0}, costume = {1}", city.stageNumber, city.costumeId));
                return;
            }
            newNana = nana.resourceName;
        }
        else
        {
            UpdateNanaRandomCostume();
        }
    }

    /// <summary>
    /// A non-zero selected costume is used when it appears in DictReadyonlyCostumeInfo, whatever
    /// its state. Otherwise the choice is random among acquired costumes that have table entries.
    /// </summary>
    void UpdateNanaRandomCostume()
    {
        if (nanaController == null)
        {
            return;
        }

        Nana nana;

        if (Model.OptionInfo.SelectedCostumeId != 0 && Model.GameInfo.DictReadyonlyCostumeInfo.ContainsKey(Model.OptionInfo.SelectedCostumeId))
        {
            nana = Model.Data.costumeTable[Model.OptionInfo.SelectedCostumeId];

            newNana = nana.resourceName;
        }
        else
        {
            var costumes = new System.Collections.Generic.List<Nana>();

            foreach (var info in Model.GameInfo.DictReadyonlyCostumeInfo)
            {
                if (info.Value.State == CostumeInfo.CostumeState.Acquired)
                {
                    var nn = Model.Data.costumeTable.GetOrDefault(info.Key);
                    if (nn == null) {
                        UnityEngine.Debug.LogError("NanaUIController.UpdateNanaRandomCostume(): Can't fine the costumeKey" + info.Key);
                        continue;
                    }
                    costumes.Add(nn);
                }
            }
            if (0 < costumes.Count)
            {
                // The upper bound of Random.Range for ints is exclusive. With 3 costumes the index
                // is 0, 1 or 2.
                nana = costumes[UnityEngine.Random.Range(0, costumes.Count)];
                newNana = nana.resourceName;
            }
            else
            {
                // Used when no acquired costume has a table entry.
                newNana = "Nana_Uniform_White";
            }
        }
    }

    /// <summary>
    /// Only the resource name is stored; CoroutineCostume loads it when the scene starts.
    /// </summary>
    void SetChangeCostume(Nana nana)
    {
        changeNana = nana.resourceName;
    }
}
