/*
 * Holds tuning values in static sets that other code reads, plus a component that mirrors them
 * into inspector-editable copies. Awake copies the static SET_2 and SET_3 into the local fields,
 * and Update pushes all three local copies back to the statics every frame, so inspector edits
 * apply while the game runs. The transfer only works through each set's CopyFrom, which assigns
 * field by field. Without an instance in the scene, the statics keep their field initializers.
 */
using System;
using UnityEngine;

public class TempVariable : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Shared static instances read by other code; values change only through CopyFrom.
    /// </summary>
    public static Set2 SET_2 = new Set2();
    public static Set3 SET_3 = new Set3();
    public static Set4 SET_4 = new Set4();

    /// <summary>
    /// Serialized fields edited in the inspector and copied over the statics each frame.
    /// </summary>
    public Set2 SET_2_local;
    public Set3 SET_3_local;
    public Set4 SET_4_local;

    /// <summary>
    /// SET_4 is not seeded here, so from the first Update the static takes whatever the inspector
    /// copy holds.
    /// </summary>
    void Awake()
    {
        SET_2_local.CopyFrom(SET_2);
        SET_3_local.CopyFrom(SET_3);
    }

    /// <summary>
    /// Runs every frame, so any value other code writes into these statics is overwritten by the
    /// local copy.
    /// </summary>
    void Update()
    {
        SET_2.CopyFrom(SET_2_local);
        SET_3.CopyFrom(SET_3_local);
        SET_4.CopyFrom(SET_4_local);
    }

    #region classes

    // 펌프 버튼 관련: push travel, hold after release, way back, and how long a push chain lasts.
    public static class ShipParams
    {
        /// <summary>
        /// Times in seconds; the four are independent values, with no shown code tying them
        /// together.
        /// </summary>
        public static float pumpPushTime = 0.5f;
        public static float pumpDelayTime = 0.2f;
        public static float pumpBackTime = 0.5f;
        public static float pumpEffectTime = 1.0f;
    }

    /// <summary>
    /// Serializable so Unity shows and stores it on the TempVariable component.
    /// </summary>
    [System.Serializable]
    public class Set2
    {
        public bool RUN_FEVER_MODE_TEST = false;
        // 원래 모양픽 상수.
        public float SAME_TOWING_2ND_RATIO = 5.0f; // 장애물, 몬스터
        public float SAME_TOWING_3RD_RATIO = 3.0f;
        public float SAME_TOWING_3RD_PERCENT = 0.1f;
        public float SAME_TOWING_4TH_RATIO = 4.0f;
        public float SAME_TOWING_5TH_RATIO_END = 2f;

        public bool USE_ADOPTED_COLORS = true;
        public float EXPLOSION_DELAY = 0.6f;
        public float EXPLOSION_DELAY_FOR_GUIDE = 0.1f;
        public int EXPLOSION_TOKEN_COUNT = 4;

        public float CHECK_DURATION = 10f;
        public float CHECK_DURATION_FOR_GUIDE = 0.3f;
        public float EXPLOSION_POWER_CORRECTION = 0.008f;
        public float EXPLOSION_POWER = 21f;

        /// <summary>
        /// Assigns every field one by one; a new field must be added here too, or it is never
        /// synced between the component and the static set.
        /// </summary>
        public void CopyFrom(Set2 _set)
        {
            SAME_TOWING_2ND_RATIO = _set.SAME_TOWING_2ND_RATIO;
            SAME_TOWING_3RD_RATIO = _set.SAME_TOWING_3RD_RATIO;
            SAME_TOWING_3RD_PERCENT = _set.SAME_TOWING_3RD_PERCENT;
            SAME_TOWING_4TH_RATIO = _set.SAME_TOWING_4TH_RATIO;
            SAME_TOWING_5TH_RATIO_END = _set.SAME_TOWING_5TH_RATIO_END;
            RUN_FEVER_MODE_TEST = _set.RUN_FEVER_MODE_TEST;
            USE_ADOPTED_COLORS = _set.USE_ADOPTED_COLORS;
            EXPLOSION_DELAY = _set.EXPLOSION_DELAY;
            EXPLOSION_DELAY_FOR_GUIDE = _set.EXPLOSION_DELAY_FOR_GUIDE;
            EXPLOSION_TOKEN_COUNT = _set.EXPLOSION_TOKEN_COUNT;

            CHECK_DURATION = _set.CHECK_DURATION;
            CHECK_DURATION_FOR_GUIDE = _set.CHECK_DURATION_FOR_GUIDE;
            EXPLOSION_POWER_CORRECTION = _set.EXPLOSION_POWER_CORRECTION;
            EXPLOSION_POWER = _set.EXPLOSION_POWER;
        }
    }

    /// <summary>
    /// Same inspector-to-static scheme as Set2, for speed and spawning values.
    /// </summary>
    [System.Serializable]
    public class Set3
    {
        public float m_WrongPercentage = 3f;

        public float m_Speed_Defalut = 1.0f;
        public float m_SpeedMax_Moving = 1.2f;
        public float m_SpeedMax_All = 1.7f;

        public bool m_IgnoreNormalSpawning = false;
        public int m_IgnoreNormalSpawning_ObjectLayer = -1;
        public int m_IgnoreNormalSpawning_Index = -1;
        public float m_IgnoreNormalSpawning_Percentage2 = 10f;
        public float m_IgnoreNormalSpawning_Percentage3 = 0.1f;
        public float m_IgnoreNormalSpawning_Percentage4 = 0.1f;

        public float m_Trembling_Speed = 0.9f;
        /// <summary>
        /// Field-by-field copy like Set2; every field is included, so keep it complete when adding
        /// one.
        /// </summary>
        public void CopyFrom(Set3 _set)
        {
            m_WrongPercentage = _set.m_WrongPercentage;

            m_Speed_Defalut = _set.m_Speed_Defalut;
            m_SpeedMax_Moving = _set.m_SpeedMax_Moving;
            m_SpeedMax_All = _set.m_SpeedMax_All;

            m_IgnoreNormalSpawning = _set.m_IgnoreNormalSpawning;

            m_IgnoreNormalSpawning_ObjectLayer = _set.m_IgnoreNormalSpawning_ObjectLayer;
            m_IgnoreNormalSpawning_Index = _set.m_IgnoreNormalSpawning_Index;
            m_IgnoreNormalSpawning_Percentage2 = _set.m_IgnoreNormalSpawning_Percentage2;
            m_IgnoreNormalSpawning_Percentage3 = _set.m_IgnoreNormalSpawning_Percentage3;
            m_IgnoreNormalSpawning_Percentage4 = _set.m_IgnoreNormalSpawning_Percentage4;
            
            m_Trembling_Speed = _set.m_Trembling_Speed;
        }
    }

    // 컨트롤 관련
    [System.Serializable]
    public class Set4
    {
        public float controlSensitivity = 1f;
        public float controllMaxAngle = 0.43f;

        public float maxAccelForce = 0.05f;
        public float maxAccelForceThreeshold = 1.5f;
        public float accelSensitivity = 0.9f;
        public float maxDist = 6f;
        public float latencyFrameForce = 0.6f;

        // 맵 스크롤, 줌 (MapUIController, MapController)
        public float m_scroll_gap = 20f;
        public float m_zoom_sensitivity = 0.003f;
        public int m_max_history = 10;
        public float m_average_duration = 0.1f;
        public float m_scroll_bounceback_power = 5f;
        public float BG_moveSpeed = 0.1f;

        /// <summary>
        /// Copies every control and map field; this is the only path by which inspector edits reach
        /// TempVariable.SET_4.
        /// </summary>
        public void CopyFrom(Set4 _set)
        {
            controlSensitivity = _set.controlSensitivity;
            controllMaxAngle = _set.controllMaxAngle;

            maxAccelForce = _set.maxAccelForce;
            maxAccelForceThreeshold = _set.maxAccelForceThreeshold;
            accelSensitivity = _set.accelSensitivity;
            maxDist = _set.maxDist;
            latencyFrameForce = _set.latencyFrameForce;

            m_scroll_gap = _set.m_scroll_gap;
            m_zoom_sensitivity = _set.m_zoom_sensitivity;
            m_max_history = _set.m_max_history;
            m_average_duration = _set.m_average_duration;
            m_scroll_bounceback_power = _set.m_scroll_bounceback_power;
            BG_moveSpeed = _set.BG_moveSpeed;
        }
    }

    #endregion
}
