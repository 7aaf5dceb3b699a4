using Melvezo;
using UnityEngine;
using WaterToss.View;

public class TutorialController : Module
{
    #region Tutorial Properties

    /// <summary>
    /// The whole guide area stays hidden until the TutorialUI layer reports that it is shown.
    /// </summary>
    [SceneInjection("3DRoot", "Area")] //GameRoot/InGame/3DRoot/Area
    GameObject m_AreaRoot;
    // Tilt Guide
    [SceneInjection("3DRoot", "Area", "TiltGuide")]
    GameObject m_PopupRoot_TiltGuide;
    // Trap Guide
    [SceneInjection("3DRoot", "Area", "TrapGuide")]
    // 튜토리얼 가이드 조정
    GameObject m_PopupRoot_TrapGuide;
    #endregion


    #region methods

    public override void OnRegistered()
    {
        base.OnRegistered();

        m_AreaRoot.SetActive(false);
    }
    
    [Melvezo.Handler("TutorialUI")]
    // UI레이어 매니저의 UILayers 활성화 상태 변경
    public void Handler_UIELayerManager_Enabled(Melvezo.UIELayerManager.Showed msg)
    {
        m_AreaRoot.SetActive(msg.isVisible);
    }

    #region Messages
    [Melvezo.Handler]
    // 스테이지 변경 메시지 - 설정시 들어옮
    public void Handler_Stage_Setted(WaterToss.StageInfo.Setted msg)
    {
        int difficultyID = WaterToss.Model.StageInfo.stageId;

        // 기울이기(물고기 진행방향) 가이드 스테이지 
        m_PopupRoot_TiltGuide.SetActive(WaterToss.Model.Data.IsTiltGuideStage(difficultyID));
        // 위험통 가이드
        m_PopupRoot_TrapGuide.SetActive(WaterToss.Model.Data.IsTrapGuideStage(difficultyID));
    }
    #endregion
    #endregion
}
