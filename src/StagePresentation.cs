/*
 * Turns stage, combo and token messages into particle effects, sounds and vibration, and drives a
 * fading pump-hole tutorial popup. CreateParticles looks up the particle prefabs once at
 * registration, and SpawnParticle later spawns copies of them from the "All" pool. The stage
 * handlers set m_IsStageStarted, which gates the tutorial. While the mode is Game and the stage
 * allows it, Update checks once per second whether some moving token's remaining life is under
 * five seconds, shows the popup until shortly after that deadline, and eases its alpha toward a
 * target.
 */
using UnityEngine;
using System.Collections;
using WaterToss.View;

public class StagePresentation : Melvezo.Module
{
    #region Fields

    /// <summary>
    /// These names are passed to Melvezo.Repository to find particle prefabs or to
    /// MasterAudio.PlaySound, so each must match an entry registered there or the lookup or sound
    /// finds nothing.
    /// </summary>
    private const string EFFECT_BUBBLE_EXPLOSION_S = "Effect_BubbleExplosion_S";
    private const string EFFECT_BUBBLE_EXPLOSION_M = "Effect_BubbleExplosion_M";
    private const string GOLD_GAIN_SOUND = "Gold_Gain";
    private const string GOLD_GAIN_DIS_SOUND = "Gold_Disappear";
    private const string GOLD_GAIN_EATEN = "Gold_Eaten";
    private const string GOLD_REFUND = "Gold_Refund";

    private const string EFFECT_RING_GET_01 = "Effect_Ring_Get_01";
    private const string EFFECT_RING_GET_02 = "Effect_Ring_Get_02";
    private const string EFFECT_RING_GET_03 = "Effect_Ring_Get_03";
    private const string EFFECT_RING_GET_04 = "Effect_Ring_Get_04";
    private const string EFFECT_RING_SUCCESS_01 = "Effect_Ring_Success_01";
    private const string SOUND_POLE_COUNT_INCREASE = "PoleCounter";
    private const string SOUND_BB_COUNT_INCREASE = "BBCounter";
    private const string SOUND_POLE_DONE = "PoleDone";
    private const string SOUND_BB_DONE = "BBDone";

    private const string EFFECT_RING_PINBALL_2 = "Effect_Ring_Pinball_01";
    private const string EFFECT_RING_PINBALL_4 = "Effect_Ring_Pinball_02";

    private const string SOUND_COMBO_GOOD = "Voice_Combo_Good";
    private const string SOUND_COMBO_GREAT = "Voice_Combo_Great";
    private const string SOUND_COMBO_EXCELLENT = "Voice_Combo_Excellent";
    private const string SOUND_COMBO_AWESOME = "Voice_Combo_Awesome";
    private const string SOUND_COMBO_PERFECT = "Voice_Combo_Perfect";
    private const string SOUND_COMBO_SPLENDID = "Voice_Combo_Splendid";

    private const string EFFECT_STAGE_CLEAR = "Effect_Ring_Clear_01";
    private const string EFFECT_FIREWORKS = "Effect_Fireworks";
    private const float FIREWORKS_DELAY = 5f;
    private const float FIREWORKS_EFFECT_CLEAR = 5f;

    [Melvezo.Injection(false)]
    ModeController modeController;

    [Melvezo.SceneInjection("3DRoot")]
    GameObject TopRoot;
    
    /// <summary>
    /// True after StageStarted; StageFinished sets it to the clear flag, so after a failed stage
    /// the tutorial checks stop.
    /// </summary>
    bool m_IsStageStarted;
    ParticleSystem m_Particle_StageClear;
    ParticleSystem m_Particle_EffectClear;
    ParticleSystem m_Particle_Basic;
    ParticleSystem m_Particle_InstantPocket;
    ParticleSystem m_Particle_Pinball_2;
    ParticleSystem m_Particle_Pinball_4;

    /// <summary>
    /// Four collection-pickup effects, indexed by the collection's dropLevel minus one and clamped
    /// to the array bounds.
    /// </summary>
    ParticleSystem[] m_Particle_CollectionGet = new ParticleSystem[4];

    /// <summary>
    /// Time.timeSinceLevelLoad of the last bubble effect; the popup is forced toward invisible for
    /// three seconds after it.
    /// </summary>
    float m_PocketEffectExecTime;
    GameObject m_TutorialPopup_PumpHole;

    /// <summary>
    /// Time at which the popup is hidden; 0 marks it as not shown.
    /// </summary>
    float m_TutorialPOP_FinishTime;
    /// <summary>
    /// Earliest time the next once-per-second pump-hole check may run.
    /// </summary>
    float m_TutorialPOP_CheckTime;
    /// <summary>
    /// Current popup alpha, eased toward a target each frame rather than set directly.
    /// </summary>
    float m_TutorialPOP_Alpha;
    #endregion

    #region properties

    private GameObject TutorialPopup_PumpHole
    {
        get
        {
            // The lookup is retried on every access until the popup is found, so callers must
            // still handle null.
            if (m_TutorialPopup_PumpHole == null)
            {
                m_TutorialPopup_PumpHole = Melvezo.GameObjectEx.Find("UIRoot", "Tutorial_PumpHole");
            }
            return m_TutorialPopup_PumpHole;
        }
    }

    #endregion

    #region Methods

    public override void OnRegistered()
    {
        // Runs once at registration; if TopRoot was not injected by then, every particle field
        // stays null and SpawnParticle later returns null.
        this.CreateParticles();
    }

    public override void Update()
    {
        // 게임 모드가 아니면 튜토리얼을 체크하지 않는다.
        if ( modeController.state.Equals(ModeController.State.Game) == false )
            return;
        // The tutorial only advances in Game state, so its timers and alpha freeze in other
        // states.
        UpdateTutorials();
    }

    // 스테이지 API
    #region Messages
    [Melvezo.Handler]
    void Handler_WaterTank(WaterTossController.StageStarted msg)
    {
        m_IsStageStarted = true;

        // A new stage hides any popup left over and zeroes its timers, so the first check runs at
        // once.
        Tutorial_ResetPumpHole();
    }

    [Melvezo.Handler]
    void Handler_WaterTank(WaterTossController.StageFinished msg)
    {
        // Clear leaves the flag true; a failed stage turns it off.
        m_IsStageStarted = msg.clear;

        if (msg.clear == true)
        {
            // 스테이지 클리어 연출
            componentProc.StartCoroutine( Coroutine_StageCleared() );
        }
    }

    [Melvezo.Handler]
    void Handler_WaterTank(WaterToss.View.WaterTank.ComboChanged msg)
    {
        // Levels without a case play no sound.
        switch (msg.level)
        {
            case WaterToss.View.WaterTank.ComboLevel.Good:
                MasterAudio.PlaySound( SOUND_COMBO_GOOD );
                break;
            case WaterToss.View.WaterTank.ComboLevel.Great:
                MasterAudio.PlaySound( SOUND_COMBO_GREAT );
                break;
            case WaterToss.View.WaterTank.ComboLevel.Excellent:
                MasterAudio.PlaySound( SOUND_COMBO_EXCELLENT );
                break;
            case WaterToss.View.WaterTank.ComboLevel.Awesome:
                MasterAudio.PlaySound( SOUND_COMBO_AWESOME );
                break;
            case WaterToss.View.WaterTank.ComboLevel.Perfect:
                MasterAudio.PlaySound( SOUND_COMBO_PERFECT );
                break;
            case WaterToss.View.WaterTank.ComboLevel.Splendid:
                MasterAudio.PlaySound( SOUND_COMBO_SPLENDID );
                break;
        }
    }
    #endregion


    #region Tokens
    [Melvezo.Handler]
    void Handler_WaterToken( WaterToken.GoalAchieved msg )
    {
        WaterToken token = msg.waterToken as WaterToken;
        if (token == null)
            return;

        // Achieving a goal vibrates with 10, while a counter increase uses 11.
        Vibration.Play(10);

        // Both checks are independent, so a token flagged both BB and pole plays both sounds.
        if (token.isBB)
        {
            MasterAudio.PlaySound(SOUND_BB_DONE);
        }

        if (token.isPole)
        {
            MasterAudio.PlaySound(SOUND_POLE_DONE);
        }
    }

    // 사라진(아마 먹은)경우,
    [Melvezo.Handler]
    void Handler_WaterToken(WaterToken.Disappeared msg)
    {
        WaterToken token = msg.waterToken as WaterToken;
        if (token == null)
            return;

        // 먹었다.
        if (msg.collide == true)
        {
            // The flags on the message are checked separately, so one disappearance can spawn
            // several effects and sounds.
            SpawnParticle(m_Particle_InstantPocket, token.transform.position);
        }

        if (msg.bubbleEffect == true)
        {
            MasterAudio.PlaySound(GOLD_GAIN_SOUND);

            switch (token.effect)
            {

                    // 포인트 생김(골드)
                case WaterToken.EffectType.Point:
                    SpawnParticle( m_Particle_Basic, token.transform.position );
                    break;
                    // 컬렉션 생김
                case WaterToken.EffectType.Collection:

                    WaterToss.GameData.Collection c;
                    // 해당 컬렉션이 존재하나?
                    if( WaterToss.Model.Data.collectionTable.TryGetValue(token.collectionID, out c) == true)
                    {
                        // 트레일 파티클 보여주기
                        ParticleSystem ps = m_Particle_CollectionGet[ Mathf.Clamp(c.dropLevel-1 , 0, m_Particle_CollectionGet.Length-1) ];

                        SpawnParticle(ps, token.transform.position);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("StagePresentation.Handler_WaterToken() : invalid collection id {0} of token {1}", token.collectionID, token.name ));
                    }
                    break;
                    
                default:
                    break;
            }

            // Recorded for every bubble effect, including Point and unknown collections;
            // Tutorial_UpdatePumpHole uses it to fade the popup out.
            m_PocketEffectExecTime = Time.timeSinceLevelLoad;
        }
        
        if (msg.killEffect == true)
        {
            Rigidbody rb = token.GetComponent<Rigidbody>();
            
            // A missing Rigidbody, or one whose constraints equal exactly FreezePosition, skips
            // this effect and sound.
            if (rb != null && rb.constraints != RigidbodyConstraints.FreezePosition)
            {
                SpawnParticle(m_Particle_Basic, token.transform.position);
                MasterAudio.PlaySound(GOLD_GAIN_DIS_SOUND);
            }
        }
        
        // 아이템 먹힘.
        if (msg.hungryEffect == true)
        {
            SpawnParticle(m_Particle_Basic, token.transform.position);
            MasterAudio.PlaySound(GOLD_GAIN_EATEN);
        }

        // 아이템 반품
        if ( msg.refundEffect == true )
        {
            SpawnParticle(m_Particle_Basic, token.transform.position);
            MasterAudio.PlaySound(GOLD_REFUND);
        }
    }

    [Melvezo.Handler]
    void Handler_WaterToken(WaterToken.GoalCounterIncreased msg)
    {
        WaterToken token = msg.waterToken as WaterToken;
        if (token == null)
            return;

        // The clear effect spawns for every token, even when it is neither pole nor BB.
        SpawnParticle(m_Particle_EffectClear, token.transform.position);

        Vibration.Play(11);

        // Pole wins over BB here, unlike the goal handler, which plays both.
        if ( token.isPole )
        {
            MasterAudio.PlaySound( SOUND_POLE_COUNT_INCREASE );
        }
        else if (token.isBB == true)
        {
            MasterAudio.PlaySound(SOUND_BB_COUNT_INCREASE);
        }
    }

    [Melvezo.Handler]
    void Handler_WaterToken(WaterToken.Pinball_Multiplied msg)
    {
        WaterToken token = msg.waterToken as WaterToken;
        if (token == null)
            return;
        // Only multipliers 2 and 4 have presentation; other levels do nothing.
        switch (msg.level)
        {
            case 2:
                MasterAudio.PlaySound("Pinball_2x");
                SpawnParticle(m_Particle_Pinball_2, token.transform.position);
                break;
            case 4:
                MasterAudio.PlaySound("Pinball_4x");
                SpawnParticle(m_Particle_Pinball_4, token.transform.position);
                break;
        }
        
    }
    #endregion

    // 파티클
    #region particles
    void CreateParticles()
    {
        // Without the scene root the lookups are skipped and presentation stays silent instead of
        // failing.
        if (TopRoot == null)
            return;

        // 레퍼지토리에서 오브젝트를 찾아온다.
        // 베이직 오브젝트부터.
        // 스테이지 클리어
        m_Particle_StageClear = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_STAGE_CLEAR);
        // 골드 + 이펙트 클리어
        m_Particle_EffectClear = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_RING_SUCCESS_01);
        // 폭발하는 거품들
        m_Particle_Basic = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_BUBBLE_EXPLOSION_S);
        // 폭발하는 거품들(조금 큰 버전) -> 거품 포켓(InstantGet 아이템도 여기에 해당)
        m_Particle_InstantPocket = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_BUBBLE_EXPLOSION_M);

        // 컬렉션 획득
        m_Particle_CollectionGet[0] = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_RING_GET_01);
        m_Particle_CollectionGet[1] = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_RING_GET_02);
        m_Particle_CollectionGet[2] = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_RING_GET_03);
        m_Particle_CollectionGet[3] = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_RING_GET_04);

        // 핀볼 
        m_Particle_Pinball_2 = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_RING_PINBALL_2);
        m_Particle_Pinball_4 = Melvezo.Repository.FindComponentOf<ParticleSystem>(EFFECT_RING_PINBALL_4);
    }

    ParticleSystem SpawnParticle(ParticleSystem particle, Vector3 position)
    {
        if (particle == null)
            return null;
        if (TopRoot == null)
            return null;
        
        // Copies come from the shared "All" pool, not from Instantiate, so the pool owns their
        // lifetime and reuse.
        PathologicalGames.SpawnPool poolAll = PathologicalGames.PoolManager.Pools["All"];
        
        ParticleSystem ps = poolAll.Spawn(particle, position, Quaternion.identity);
        return ps;
    }

    IEnumerator Coroutine_StageCleared()
    {
        // The clear effect spawns at a fixed world position, not at any token.
        ParticleSystem effect = SpawnParticle(m_Particle_StageClear, new Vector3(5.405795f, -3.797896f, -1.25f));
        if (effect != null)
        {
            // The sound only plays if the effect actually spawned.
            MasterAudio.PlaySound(EFFECT_FIREWORKS);
        }

        // Waits one frame, then the coroutine ends.
        yield return null;
    }
    #endregion

    #region Tutorial
    void UpdateTutorials()
    {
        // Gold-guide and block-gold stages skip the pump-hole tutorial entirely.
        if (CanControlGoldMarker() == false)
            return;

        // The check may push the finish time forward before the update fades, so the popup can
        // appear in the same frame.
        Tutorial_CheckPumpHole();
        Tutorial_UpdatePumpHole();
    }

    void Tutorial_CheckPumpHole()
    {
        // 펌프홀 안내 체크
        if (m_IsStageStarted == false || TutorialPopup_PumpHole == null)
            return;

        float curtime = Time.timeSinceLevelLoad;
        if (curtime < m_TutorialPOP_CheckTime)
            return;

        // 1초마다 체크...
        m_TutorialPOP_CheckTime = curtime + 1f;

        float deadlineOfLife = WaterToss.Model.WaterTank.GetMinMovingTokenLife();

        // 펌프홀 등장 시간 설정
        if (0 < deadlineOfLife && deadlineOfLife < 5f)
        {
            Tutorial_ShowPumpHole(curtime + deadlineOfLife + 1f);
        }
    }

    void Tutorial_UpdatePumpHole()
    {
        // 펌프홀 안내 체크
        if (m_IsStageStarted == false || TutorialPopup_PumpHole == null)
            return;
        // Nothing is shown, so there is no fade to run.
        if (m_TutorialPOP_FinishTime == 0)
            return;

        float curtime = Time.timeSinceLevelLoad;
        float delta = Time.deltaTime;
        if (m_TutorialPOP_FinishTime < curtime)
        {
            // Past the deadline the popup is deactivated and every timer is reset.
            Tutorial_ResetPumpHole();
            return;
        }

        // Example: with finish time 24, the target is 1 until 23 s, and 0 in the last second, so
        // the popup fades out before it is hidden.
        float targetAlpha = ( curtime + 1 < m_TutorialPOP_FinishTime ) ? 1 : 0;

        // 만약 골드 먹으면 3초 대기
        if (curtime <  m_PocketEffectExecTime + 3.0f )
        {
            // Within three seconds of a bubble effect the popup fades out; since the time starts
            // at 0, this also holds for the first three seconds of a level.
            targetAlpha = 0;
        }

        // for Transition Effect
        m_TutorialPOP_Alpha += (targetAlpha - m_TutorialPOP_Alpha) * delta;


        // Widgets are fetched every frame, so children added later are faded too.
        UIWidget[] uiwidgets = TutorialPopup_PumpHole.GetComponentsInChildren<UIWidget>();
        for (int idx = 0; idx < uiwidgets.Length; ++idx )
        {
            Color clr = uiwidgets[idx].color;
            clr.a = m_TutorialPOP_Alpha;
            uiwidgets[idx].color = clr;
        }
    }

    void Tutorial_ResetPumpHole()
    {
        if (TutorialPopup_PumpHole == null)
            return;

        // Zeroing the finish time lets the next Tutorial_ShowPumpHole activate the popup again.
        TutorialPopup_PumpHole.SetActive(false);

        m_TutorialPOP_FinishTime = 0;
        m_TutorialPOP_CheckTime = 0;
        m_TutorialPOP_Alpha = 0;
    }

    void Tutorial_ShowPumpHole(float finishTime)
    {
        if (TutorialPopup_PumpHole == null)
            return;
        
        // 처음 활성화되는 것이라면 활성화...
        if (m_TutorialPOP_FinishTime == 0)
        {
            // Later calls only extend the time, so the object is not toggled again while shown.
            TutorialPopup_PumpHole.SetActive(true);
        }

        // 더 오래 필요한 곳이 있으면 오래 보이자
        m_TutorialPOP_FinishTime = Mathf.Max(m_TutorialPOP_FinishTime, finishTime);
    }


    // 골드 가이드 스테이지
    bool CanControlGoldMarker()
    {
        // The stage id is read on every call, so a stage change takes effect on the next frame.
        int stageId = WaterToss.Model.StageInfo.stageId;

        if (WaterToss.Model.Data.IsGoldGuideStage(stageId) ||
            WaterToss.Model.Data.IsBlockGoldStage(stageId))
        {
            return false;
        }
        return true;
    }
    #endregion

    #endregion
}
