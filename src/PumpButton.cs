/*
 * Simulates a held pump button: it moves a 3D button along local Z, drives an air-bubble particle
 * system and reports holds and releases as messages. Initialize injects the scene objects and
 * PrepareStage arms each stage. Push and Release toggle pressing, while FixedUpdate, given the
 * step time, advances an internal clock, moves the button and dispatches Pushing. Positions are
 * reported as a 0-to-1 ratio of the travel.
 */
using UnityEngine;
using Melvezo;

public class PumpButton
{
    public const string NAME = "WaterRingTossButton";

    /// <summary>
    /// Upper bound on pressCount, and also the number of equal slices the particle duration is
    /// split into in GetAirBlobTimePosition.
    /// </summary>
    public const int MAX_PUSH_COUNT = 4;
    const float MAX_BUTTON_POS_Z = 0.5f;
    const float MIN_BUTTON_POS_Z = -0.5f;
    const float BUTTON_POS_Z_DIST = 1.0f;

    [SceneInjection("3DRoot", "WaterRingTossButton")]
    Transform tswButton;

    [SceneInjection("3DRoot", "AirBlobParticles")]
    ParticleSystem psAir;

    public int pressCount { get; private set; }
    public float releasePosZ = MIN_BUTTON_POS_Z;
    public float buttonHoldPosZ;
    public float ratioToRelease;
    float pressTime;
    float buttonPressedTime;
    float buttonPushStartTime;
    public bool releaseBlocked;

    float originalParticleEmission;
    float airParticleEmission;

    public bool pressing;

    public void Initialize()
    {
        SceneInjector.Inject(this);

        originalParticleEmission = psAir.emissionRate;
        ResetAirBlobs();
    }

    public void PrepareStage(WaterTank.SimulationType simType)
    {
        // The first Release clears this again; while it is set, GetAirBlobTimePosition starts the
        // particles in the last slice whatever the press count.
        releaseBlocked = true;
        ResetAirBlobs();

        if (simType == WaterTank.SimulationType.LiquidityModeOn)
        {
            // 바람 입자를 활성화 시키는 지점..!!!
            airParticleEmission = originalParticleEmission;
            psAir.Play();
        }
        else
        {
            airParticleEmission = 0.0f;
        }
    }

    /// <summary>
    /// PumpButton 모듈의 FixedUpdate (Not Unity Original).
    /// </summary>
    public void FixedUpdate(float dt)
    {
        // Internal clock for this module, in the same units as dt; all press and release timing is
        // compared against it.
        pressTime += dt;

        if (pressing)
        {
            float zPos = MAX_BUTTON_POS_Z - MIN_BUTTON_POS_Z;
            // Gives full travel over pumpPushTime; for example pumpPushTime 2 gives 1.0 / 2 * 1.0
            // = 0.5 units per second.
            float increaseButtonPos = (1.0F / TempVariable.ShipParams.pumpPushTime) * zPos;
            this.releasePosZ += increaseButtonPos * dt;
        }
        else
        {
            // The button starts returning only once pumpDelayTime has passed since the last
            // Release.
            if (pressTime > buttonPressedTime + TempVariable.ShipParams.pumpDelayTime)
            {
                float zPos = MAX_BUTTON_POS_Z - MIN_BUTTON_POS_Z;
                float decreaseButtonPos = (1.0F / TempVariable.ShipParams.pumpBackTime) * zPos;
                releasePosZ -= decreaseButtonPos * dt;
            }

            // Once pumpEffectTime has passed since release, pressCount falls back to zero, so the
            // next Push counts as the first again.
            if (buttonPressedTime + TempVariable.ShipParams.pumpEffectTime < pressTime)
            {
                pressCount = 0;
            }
        }

        releasePosZ = Mathf.Clamp(releasePosZ, MIN_BUTTON_POS_Z, MAX_BUTTON_POS_Z);
        ratioToRelease = PosToRatio(releasePosZ);

        if (ratioToRelease >= 0.995f)
            psAir.emissionRate = 0.0f;

        // Shift button pos to fit value of "releasePosZ"
        tswButton.localPosition = tswButton.localPosition.OverrideZ(releasePosZ);

        if (pressing && ratioToRelease <= 0.995f)
        {
            GameSystem.Dispatch(new Pushing()
            {
                releaseBlocked = releaseBlocked,
                ratioToRelease = this.ratioToRelease,
            });
        }
    }

    public int Push()
    {
        this.pressing = true;
        this.buttonHoldPosZ = this.releasePosZ;

        // Capped, so a fifth or later push still returns 4.
        this.pressCount = Mathf.Clamp(this.pressCount + 1, 0, MAX_PUSH_COUNT);

        buttonPushStartTime = pressTime;
        psAir.emissionRate = airParticleEmission;

        // Seeks after pressCount is incremented, so the first push lands in slice zero.
        psAir.time = GetAirBlobTimePosition();

        return this.pressCount;
    }

    public void Release()
    {
        this.pressing = false;

        buttonPressedTime = this.pressTime;

        if (releaseBlocked)
        {
            releaseBlocked = false;
        }

        Released pumpReleased = new Released();
        pumpReleased.posZ = PosToRatio(releasePosZ);
        // The button only rises while pressed (for positive dt), so deltaZ is zero or negative;
        // for example, pushed at ratio 0.2 and released at 0.7 gives -0.5.
        pumpReleased.deltaZ = PosToRatio(buttonHoldPosZ) - pumpReleased.posZ;

        GameSystem.Dispatch(pumpReleased);

        psAir.emissionRate = 0.0f;

        if (buttonPressedTime - buttonPushStartTime > 0.3f)
            MasterAudio.PlaySound("PumpButton_Released");
    }

    #region Utility Function

    float PosToRatio(float posZ)
    {
        // Maps the clamped range to 0..1: -0.5 gives 0, 0.1 gives 0.6 and 0.5 gives 1.
        return (posZ - MIN_BUTTON_POS_Z) / BUTTON_POS_Z_DIST;
    }

    void ResetAirBlobs()
    {
        psAir.Stop();
        psAir.Clear();
        psAir.emissionRate = 0.0f;
    }

    float GetAirBlobTimePosition()
    {
        // For example, duration 4 with press count 2 and ratio 0.5 gives a slice of 1 and a time
        // of 1 + 0.5 = 1.5.
        float oneUnitLengthTime = psAir.duration / MAX_PUSH_COUNT;
        float targetTime = (pressCount - 1) * oneUnitLengthTime;

        if (releaseBlocked)
        {
            targetTime = 3.0f * oneUnitLengthTime;
        }

        targetTime += ratioToRelease * oneUnitLengthTime;

        return targetTime;
    }

    #endregion Utility Function.

    #region Events.

    /// <summary>
    /// 펌프 버튼을 누르고 있을 때 전달.
    /// </summary>
    public class Pushing : MessageBase
    {
        public bool releaseBlocked;
        public float ratioToRelease;
    }

    /// <summary>
    /// 펌프 버튼을 떼었을 때 전달.
    /// </summary>
    public class Released : MessageBase
    {
        public float posZ;
        public float deltaZ;
    }

    #endregion
}
