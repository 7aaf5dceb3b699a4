using Melvezo;
using System;
using UnityEngine;

/// <summary>
/// Runs a black fade with an optional memory cleanup between fade-out and fade-in, and a separate
/// trivia card before stages. Other modules follow the sequence through FadeOutDone and FadeInDone.
/// </summary>
public class TransitionController : Module
{
    #region Consts
    /// <summary>
    /// 가비지 수집을 요청하기 위해서 필요한 타임 아웃 값
    /// </summary>
    private const float collectTimeOut = 3f;
    /// <summary>
    /// 일반 단말기의 가비지 수집 문턱값 (메가바이트 단위)
    /// </summary>
    private const int normalMemUsageLimit = 190;
    /// <summary>
    /// 저사양 단말기의 가비지 수집 문턱값 (메가바이트 단위)
    /// </summary>
    private const int lowMemUsageLimit = 30;
    #endregion

    #region Inspector
    /// <summary>
    /// 화면 페이드에 사용될 인스펙터 레퍼런스
    /// </summary>
    [SceneInjection("Transition_Panel", "Fade_Sprite")]
    private Transform fader;

    /// <summary>
    /// 허들 스테이지에 표시되는 트리비아 UI의 백그라운드
    /// </summary>
    [SceneInjection("Transition_Panel", "TriviaBG_Sprite")]
    private Transform triviaBG;

    /// <summary>
    /// 허들 스테이지에 표시되는 트리비아 UI의 백그라운드 스프라이트
    /// </summary>
    [SceneInjection("Transition_Panel", "TriviaBG_Sprite")]
    private UISprite triviaBGSprite;
    #endregion

    /// <summary>
    /// 가비지 콜렉션이 끝났는지를 캐시
    /// </summary>
    private bool gcDone = false;
    /// <summary>
    /// 화면 페이드 타임을 캐시
    /// </summary>
    private float fadeTime;

    /// <summary>
    /// 가비지 수집을 시작한 시간
    /// </summary>
    private float gcStartTime;

    /// <summary>
    /// 화면 페이드 하는동안 캐시된 메모리 사용량
    /// </summary>
    private float fadeUsedMemory;

    /// <summary>
    /// 정리되고있는 메모리 에셋을 가지고 있음
    /// </summary>
    private AsyncOperation unloadAsyncOp;

    /// <summary>
    /// Module MapController
    /// </summary>
    private MapController mapMod;
    public MapController MapMod
    {
        get
        {
            if(mapMod == null)
            {
                mapMod = GameSystem.FindModule<MapController>();
            }
            return mapMod;
        }
    }

    public override void Update()
    {
        // Polled every frame because the asset unload is asynchronous, and fade-in must wait until
        // it reports done.
        WaitForGC();
    }

    public override void OnRegistered()
    {
        fader.gameObject.SetActive(false);
        triviaBG.gameObject.SetActive(false);
    }

    /// <summary>
    /// 화면을 페이드인/아웃을 실행
    /// </summary>
    /// <param name="interval">초 단위의 페이드인/아웃이 끝나기까지 걸리는 시간</param>
    public void FadeInOut(float interval)
    {
        fadeTime = interval;
        // Reset here so that a cleanup started by an earlier fade cannot trigger fade-in before
        // this fade-out has finished.
        gcDone = false;

        fader.gameObject.SetActive(true);
        // Only half the interval is spent going to black. BeginFadeIn uses the other half, so an
        // interval of 2 gives 1 second out and 1 second back.
        TweenColor tween = TweenColor.Begin(fader.gameObject, interval * 0.5f, Color.black);
        tween.from = Color.white;
        tween.method = UITweener.Method.EaseIn;
        EventDelegate.Add(tween.onFinished, () =>
        {
            gcDone = true;
            // Dispatched while the screen is fully black and before any cleanup, so listeners can
            // swap content unseen.
            GameSystem.Dispatch(new FadeOutDone());
            // When no cleanup is started, fade-in begins at once. Otherwise WaitForGC starts it
            // after the unload completes.
            if (!CollectGarbage())
            {
                BeginFadeIn();
            }
            return;
        }, true);
    }

    public void TriviaFadeInOut(float time, int stageIndex)
    {
        float duration = time;
        triviaBG.gameObject.SetActive(true);

        // The fade-out tween is chained only after this fade-in finishes, so the card is fully
        // shown and then held for 3 seconds before fading.
        TweenAlpha tweenOn = TweenAlpha.Begin(triviaBG.gameObject, duration * .5f, 0f);
        tweenOn.from = 0f;
        tweenOn.to = 1f;
        tweenOn.delay = 0f;
        tweenOn.method = UITweener.Method.EaseIn;
        EventDelegate.Add(tweenOn.onFinished, () =>
        {
            TweenAlpha tweenOff = TweenAlpha.Begin(triviaBG.gameObject, duration * .5f, 1f);
            tweenOff.from = 1f;
            tweenOff.to = 0f;
            tweenOff.method = UITweener.Method.EaseOut;
            tweenOff.delay = 3f;
            EventDelegate.Add(tweenOff.onFinished, () =>
            {
                triviaBG.gameObject.SetActive(false);
            }, true);
        }, true);

        Transform t = MapMod.GetStageTransform(stageIndex);
        if (t != null)
        {
            MapStageSetup mapStageSetup = t.GetComponent<MapStageSetup>();

            // 140 is the height with no trivia text. For a stage with trivia, the height is
            // recomputed after the label is filled.
            triviaBGSprite.height = 140;
            UILabel areaName = triviaBGSprite.transform.FindChildComponent<UILabel>("AreaName_Label");
            if (!string.IsNullOrEmpty(mapStageSetup.Info.triviaText))
            {
                areaName.text = MapController.GetStageName(stageIndex);
                triviaBGSprite.height = 260;
                UILabel triviaLabel = triviaBGSprite.transform.FindChildComponent<UILabel>("Trivia_Label");
                if (string.IsNullOrEmpty(mapStageSetup.Info.triviaText))
                {
                    Debug.LogError(mapStageSetup.name + "번 스테이지가 주요 스테이지인데 트리비아1이 비어있습니다.");
                }
                triviaLabel.text = mapStageSetup.PickTrivia();
                // The background grows or shrinks with the label, taking 110 as the label's
                // nominal height. A 50-high label gives 260 - 60 = 200.
                triviaBGSprite.height = 260 - (110 - triviaLabel.height);
            }
            else
            {
                areaName.text = MapController.GetStageName(stageIndex);
                UILabel triviaLabel = triviaBGSprite.transform.FindChildComponent<UILabel>("Trivia_Label");
                triviaLabel.text = string.Empty;
            }
        }
    }

    #region Callbacks
    /// <summary>
    /// 화면 페이드를 실행하는 콜백
    /// </summary>
    [Handler]
    public void Handler_FadeRequest(FadeInOutCall msg)
    {
        FadeInOut(msg.time);
    }

    /// <summary>
    /// 화면 페이드를 실행하는 콜백
    /// </summary>
    [Handler]
    public void Handler_TriviaFadeRequest(TriviaFadeInOutCall msg)
    {
        TriviaFadeInOut(msg.time, msg.stageIndex);
    }
    #endregion

    /// <summary>
    /// 가비지가 정리 됬는지 점검 후 작업
    /// </summary>
    private void WaitForGC()
    {
        if (unloadAsyncOp == null)
            return;

        // Both must hold. gcDone is only set when fade-out finishes, so an unload that ends early
        // still waits for the screen to be black.
        if (unloadAsyncOp.isDone && gcDone)
        {
            unloadAsyncOp = null;

            // Logs memory in megabytes before and after cleanup, and the time taken in seconds.
            float now = (float)Profiler.GetTotalReservedMemory() / 1024f / 1024f;
            Debug.Log("GC: " + fadeUsedMemory + " / " + now + " / " + (Time.realtimeSinceStartup - gcStartTime));

            BeginFadeIn();
        }
    }

    /// <summary>
    /// 로딩 이펙트를 지운다.
    /// </summary>
    private void BeginFadeIn()
    {
        TweenColor tween = TweenColor.Begin(fader.gameObject, fadeTime * 0.5f, Color.white);
        tween.from = Color.black;
        tween.method = UITweener.Method.EaseOut;
        EventDelegate.Add(tween.onFinished, () =>
        {
            fader.gameObject.SetActive(false);
            GameSystem.Dispatch(new FadeInDone());
            return;
        }, true);
    }


    /// <summary>
    /// 가비지를 정리한다.
    /// </summary>
    /// <returns>가비지 정리 시작 여부</returns>
    private bool CollectGarbage()
    {
        if (IsMemoryOverGCLimit() == false)
        {
            return false;
        }

        // The asset unload runs asynchronously. GC.Collect is synchronous and may stall the frame,
        // which stays hidden while the screen is black.
        unloadAsyncOp = Resources.UnloadUnusedAssets();
        GC.Collect(2, GCCollectionMode.Forced);
        gcStartTime = Time.realtimeSinceStartup;
        fadeUsedMemory = (float)Profiler.GetTotalReservedMemory() / 1024f / 1024f;
        return true;
    }

    /// <summary>
    /// 지정해놓은 메모리 문턱값을 넘었는지를 체크
    /// </summary>
    /// <returns>지정 문턱값 넘을 시: true, 아닐 시: false</returns>
    private bool IsMemoryOverGCLimit()
    {
        int limit;
        if (LocaleConfig.isLowEnd == true)
        {
            limit = lowMemUsageLimit;
        }
        else
        {
            limit = normalMemUsageLimit;
        }
        // The limit is in megabytes and is compared against total reserved memory in bytes. With
        // 190, cleanup starts at 199,229,440 bytes or more.
        return Profiler.GetTotalReservedMemory() >= limit * 1024 * 1024;
    }

    #region InnerClass
    public class FadeInOutCall : MessageBase
    {
        /// <summary>
        /// 페이드 되는 총 시간 (반투명해지는 시간이 0.5배)
        /// </summary>
        public float time;
    }

    public class TriviaFadeInOutCall : MessageBase
    {
        public float time;
        public int stageIndex;
    }

    /// <summary>
    /// 페이드 끝날시 Dispatch 되는 메시지
    /// </summary>
    public class FadeOutDone : MessageBase
    {
    }

    public class FadeInDone : MessageBase
    {
    }
    #endregion
}
