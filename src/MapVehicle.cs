/*
 * Moves a map vehicle, airplane or balloon, between stage objects found under "MapRoot",
 * optionally at a stage's ticket point. StartMove builds a two-point RageCurve from the current to
 * the target position with tangents from MapTicketPointSetup or MapStageSetup, records the start
 * time, plays a sound, dispatches Started and calls Lock on a stage-button lock. Each Update
 * advances a hover timer, moves along the curve with a start delay and smoothstep easing, animates
 * a 180° turn around y when the horizontal direction flips, and writes the position plus Offset
 * and a sine bob. On arrival it dispatches Arrived, makes the destination current and calls
 * Unlock; Locate jumps at once.
 */
using Melvezo;
using System;
using UnityEngine;

public class MapVehicle : MonoBehaviour
{
    /// <summary>
    /// A map position: a stage number and whether it is that stage's ticket point instead of the
    /// stage itself.
    /// </summary>
    public struct StageLocate
    {
        public int Stage;
        public bool HasTicketPoint;

        public StageLocate(int stage, bool hasTickPoint)
        {
            this.Stage = stage;
            this.HasTicketPoint = hasTickPoint;
        }

        public bool IsSame(StageLocate p)
        {
            return (this.Stage == p.Stage) &&
                   (this.HasTicketPoint == p.HasTicketPoint);
        }
    }

    public enum VehicleType
    {
        Airplane,
        Balloon
    };

    public VehicleType Vehicle
    {
        get { return this.type_; }
        private set { this.type_ = value; }
    }

    public StageLocate CurrentPosition
    {
        get { return current_position_; }
        private set { current_position_ = value; }
    }

    public StageLocate DestinationPosition
    {
        get { return destiny_position_; }
        private set { destiny_position_ = value; }
    }

    /// <summary>
    /// No separate flag: the vehicle counts as moving exactly while current and destination differ.
    /// </summary>
    public bool IsMoving
    {
        get { return CurrentPosition.IsSame(DestinationPosition) == false; }
    }

    /// <summary>
    /// Added to every computed position; its y also sets the bob amplitude.
    /// </summary>
    public Vector2 Offset
    {
        get { return this.offset_; }
        set { this.offset_ = value; }
    }

    public GameObject GameObject
    {
        get
        {
            // Unity's object truth test also treats a destroyed cached object as missing.
            if (false == gameObject_)
            {
                gameObject_ = this.gameObject;
            }

            return gameObject_;
        }
    }

    /// <summary>
    /// Picks the prefab by type and throws for any other enum value; with a parent, the vehicle is
    /// placed at the parent's origin.
    /// </summary>
    public static MapVehicle Instantiate(VehicleType type, Transform parent = null)
    {
        GameObject obj = null;
        switch (type)
        {
            case VehicleType.Airplane:
                obj = Repository.Instantiate("Airplane_Prefab");
                break;

            case VehicleType.Balloon:
                obj = Repository.Instantiate("Balloon_Prefab");
                break;

            default:
                throw new Exception("not implemented, yet");
        }

        MapVehicle mv = obj.GetComponent<MapVehicle>();
        mv.Vehicle = type;

        if (parent != null)
        {
            obj.transform.parent = parent;
            obj.transform.localPosition = Vector3.zero;
        }

        return mv;
    }

    // 해당 스테이지 위치로 이동을 시작하면 이동 시작 이벤트 발생
    public class Started : MessageBase
    {
        public VehicleType VehicleType;

        public int FromStage;
        public int ToStage;
        /// <summary>
        /// Reports the starting position's flag, while Arrived reports the destination's.
        /// </summary>
        public bool HasTicketPoint;
    }
    // 해당 스테이지 위치로 도착하면 도착 이벤트 발생
    public class Arrived : MessageBase
    {
        public VehicleType VehicleType;

        public int FromStage;
        public int ToStage;
        public bool HasTicketPoint;
    }

    /// <summary>
    /// FromStage is read from CurrentPosition, so this must run before StopMove overwrites it.
    /// </summary>
    private void InvokeArrivalEvent()
    {
        Arrived evt = new Arrived()
        {
            VehicleType = Vehicle,
            FromStage = this.CurrentPosition.Stage,
            ToStage = this.DestinationPosition.Stage,
            HasTicketPoint = this.DestinationPosition.HasTicketPoint,
        };
        GameSystem.Dispatch(evt);
    }

    private void InvokeStartEvent()
    {
        Started evt = new Started()
        {
            VehicleType = Vehicle,
            FromStage = this.CurrentPosition.Stage,
            ToStage = this.DestinationPosition.Stage,
            HasTicketPoint = this.CurrentPosition.HasTicketPoint,
        };
        GameSystem.Dispatch(evt);
    }

    /// <summary>
    /// Seconds per move before the speed buff shortens it.
    /// </summary>
    const float DEFAULT_MOVE_TIME = 6.5f;
    const float HOVERING_PERIOD = 0.500f;
    /// <summary>
    /// Delay before the vehicle starts along the curve; the same amount is taken off the travel
    /// time.
    /// </summary>
    const float MOVE_EASE_TIME = 0.800f;
    const float ROTATION_TIME = HOVERING_PERIOD;

    RageCurve locate_curve_;    // 도착點 도달 경로
    float move_start_time_ = 0f;
    float move_total_time_ = 0f;    // 움직이는데 총 걸리는 시간
    /// <summary>
    /// Never reset; drives the sine bob.
    /// </summary>
    float hover_elapsed_ = 0f;
    bool face_right_ = true;
    /// <summary>
    /// Seconds left in the turn animation; 0 means no turn is running.
    /// </summary>
    float begin_rotation_ = 0f;

    /// <summary>
    /// Position on the path before Offset and the bob are added.
    /// </summary>
    public Vector3 hover_pos_;

    /// <summary>
    /// Both start at stage 1 without a ticket point, so the vehicle starts at rest.
    /// </summary>
    private StageLocate current_position_ = new StageLocate(1, false);
    private StageLocate destiny_position_ = new StageLocate(1, false);

    // 움직일 때 각종 효과를 잠구는데 사용
    MapUIController.OneLockStageButton lock_button_ = new MapUIController.OneLockStageButton();

    private GameObject gameObject_ = null;

    private VehicleType type_;
    private Vector2 offset_;

    // 주어진 스테이지로 이동 시작
    public void StartMove(int toStage,
                            bool hasTicKetPoint,
                            float totalTime = DEFAULT_MOVE_TIME)
    {
        // A new move starts from CurrentPosition even mid-flight, so the vehicle snaps back to the
        // previous origin.
        StageLocate current = this.CurrentPosition;
        StageLocate destination = new StageLocate(toStage, hasTicKetPoint);

        Vector3? startPos = FindStagePosition(current);
        Vector3? endPos = FindStagePosition(destination);

        // An unknown destination changes nothing and sends no event.
        if (endPos.HasValue == false)
        {
            return; // invalid destination
        }

        // invalid state
        // force move to destination
        if ((startPos.HasValue == false) ||
            (totalTime < 0.01f) ||
            (current.IsSame(new StageLocate(toStage, hasTicKetPoint))))
        {
            StageLocate prevDestination = destiny_position_;
            destiny_position_ = destination;
            InvokeArrivalEvent();
            destiny_position_ = prevDestination;
            Locate(toStage, hasTicKetPoint);
            return;
        }

        // rewind to start position
        Locate(current.Stage, current.HasTicketPoint);

        Vector3 startTangent1;
        Vector3 startTangent2;
        // A failed lookup leaves both tangents zero.
        this.FindStageTangents(current, out startTangent1, out startTangent2);

        Vector3 endTangent1;
        Vector3 endTangent2;
        this.FindStageTangents(destination, out endTangent1, out endTangent2);

        Vector3[] movePoints = { startPos.Value, endPos.Value };
        Vector3[] tangents = { startTangent1, startTangent2, endTangent1, endTangent2 };
        bool[] boundaries = { true, true };
        float[] lengths = { 1f, 1f };

        locate_curve_ = new RageCurve(movePoints, tangents, boundaries, lengths);

        current_position_ = current;
        destiny_position_ = destination;

        move_total_time_ = totalTime;
        move_start_time_ = Time.timeSinceLevelLoad;
        // E.g. an AirplaneSpeedValue of 30 turns 6.5 s into 6.5 / 1.3 = 5 s, for either vehicle
        // type.
        move_total_time_ /= 1f + WaterToss.BuffEffectBuffer.g_BuffEffectBuffer.AirplaneSpeedValue * 0.01f;

        switch (Vehicle)
        {
            case VehicleType.Airplane:
                MasterAudio.PlaySound("Airplane_Move", 1f, null, Mathf.Max(0f, 0.3f));
                break;
            case VehicleType.Balloon:
                MasterAudio.PlaySound("HotAirBalloon_Move", 1f, null, Mathf.Max(0f, 0.3f));
                break;
            default:
                break;
        }

        InvokeStartEvent();

        // The lock message is dispatched only when Lock returns true.
        if (lock_button_.Lock("Vehicle StartMove"))
        {
            GameSystem.Dispatch(new MapUIController.StageClearedLockUnlock());
        }
    }

    // 주어진 스테이지로 당장 이동
    public void Locate(int stage, bool hasTicketPoint)
    {
        StageLocate new_position = new StageLocate(stage, hasTicketPoint);
        Vector3? newPos = FindStagePosition(new_position);

        // Unknown stages are ignored.
        if (newPos.HasValue == false)
        {
            return;
        }

        // Ends any running move first so its Unlock is called before the positions are
        // overwritten.
        StopMove();

        hover_pos_ = newPos.Value;

        current_position_ = new StageLocate(stage, hasTicketPoint);
        destiny_position_ = current_position_;

        // false keeps a jump from starting a turn animation.
        UpdatePosition(false);
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // AdvanceMove sets hover_pos_, AdvanceDirection plays any running turn, and UpdatePosition
        // writes the result and may start a turn that plays from the next frame.
        AdvanceHover();
        AdvanceMove();
        AdvanceDirection();

        UpdatePosition(true);
    }

    private Vector3 ComputeLocalPos(Vector3 pos)
    {
        // A 0.3 Hz sine with 15% of Offset.y as amplitude, e.g. Offset.y 0.2 bobs ±0.03.
        float yHovering = Mathf.Sin(Mathf.PI * 2f * 0.3f * hover_elapsed_) * Offset.y * .15f;
        pos.x += Offset.x;
        pos.y += Offset.y + yHovering;

        return pos;
    }

    private void AdvanceHover()
    {
        hover_elapsed_ += Time.deltaTime;
    }

    // 도착 스테이지의 위치로 보간
    private void AdvanceMove()
    {
        if (false == IsMoving)
        {
            return;
        }
        float ratio = Time.timeSinceLevelLoad - move_start_time_;
        // Finishes when elapsed time reaches the total or is negative.
        if (move_total_time_ <= ratio ||
            ratio < 0f)
        {
            Vector3? o = FindStagePosition(DestinationPosition);
            hover_pos_ = (o.HasValue) ? o.Value : hover_pos_;
            InvokeArrivalEvent();
            StopMove();
        }
        else
        {
            const float easeStart = MOVE_EASE_TIME;
            const float easeDuration = MOVE_EASE_TIME;
            // For long moves the vehicle holds for MOVE_EASE_TIME, then covers the curve in the
            // rest; e.g. total 5 s and 2.9 s elapsed give (2.9 − 0.8) / 4.2 = 0.5. Shorter moves
            // use elapsed/total.
            if (MOVE_EASE_TIME + 0.001f <= move_total_time_ &&
                ratio + 0.001f <= easeStart)
            {
                return;
            }
            if (MOVE_EASE_TIME + 0.001f <= move_total_time_)
            {
                ratio = (ratio - easeStart) / (move_total_time_ - easeDuration);
            }
            else
            {
                ratio = ratio / move_total_time_;
            }
            ratio = Mathf.SmoothStep(0f, 1f, ratio);
            // Maps the eased 0–1 onto (n−1)/n of GetPoint's parameter, n being the curve's segment
            // count; n = 4 ends at 0.75.
            ratio *= (float)(locate_curve_.segments.Length - 1) / (float)locate_curve_.segments.Length;
            hover_pos_ = locate_curve_.GetPoint(ratio);
        }
    }

    private void AdvanceDirection()
    {
        if (0f == begin_rotation_)
        {
            return;
        }

        begin_rotation_ -= Time.deltaTime;

        if (begin_rotation_ < 0.001f)
        {
            begin_rotation_ = 0f;
            this.transform.localRotation = Quaternion.Euler(0, (face_right_ ? 0f : 180f), 0);
            return;
        }

        // Turning right, the y angle falls from 180 to 0 as the time left runs out; turning left
        // it rises from 0 to 180.
        float limit = 180f * begin_rotation_ / ROTATION_TIME;
        this.transform.localRotation = Quaternion.Euler(0, (face_right_ ? limit : 180f - limit), 0);
    }

    private void UpdatePosition(bool checkFaceRight)
    {
        Vector3 prevPos = this.transform.localPosition;
        Vector3 newPos = ComputeLocalPos(hover_pos_);
        // Keeps the transform's z so depth set elsewhere survives.
        newPos.z = prevPos.z;

        this.transform.localPosition = newPos;

        if (checkFaceRight &&
            0.0001f < Mathf.Abs(newPos.x - prevPos.x) &&
            face_right_ != (prevPos.x < newPos.x))
        {
            // Reversing mid-turn continues from the current angle: 0.2 s left turning right is
            // 72°, and 0.3 s left turning left is also 72°.
            begin_rotation_ = ROTATION_TIME - begin_rotation_;
            face_right_ = !face_right_;
        }
    }

    private void StopMove()
    {
        // A second call does nothing, so each move calls Unlock only once.
        if (false == IsMoving)
        {
            return;
        }
        current_position_ = destiny_position_;

        lock_button_.Unlock(HOVERING_PERIOD, "Vehicle StopMove");
    }

    private Vector3? FindStagePosition(StageLocate position)
    {
        // E.g. stage 7 looks up "Stage007".
        string stageName = string.Format("Stage{0:D3}", position.Stage);

        GameObject stage = GameObjectEx.Find("MapRoot", stageName);
        if (stage == null)
        {
            return null;
        }

        if (position.HasTicketPoint)
        {
            GameObject ticketPointObj = stage.GetChildByName("TicketPoint");
            // Summing the two local positions gives the ticket point in the stage's parent space
            // when the stage is neither rotated nor scaled.
            return stage.transform.localPosition + ticketPointObj.transform.localPosition;
        }
        else
        {
            return stage.transform.localPosition;
        }
    }

    private bool FindStageTangents(StageLocate stagePos,
        out Vector3 inTangent, out Vector3 outTangent)
    {
        string stageName = string.Format("Stage{0:D3}", stagePos.Stage);

        // Zeroed first so every false return leaves zero tangents.
        inTangent = Vector3.zero;
        outTangent = Vector3.zero;

        GameObject stage = GameObjectEx.Find("MapRoot", stageName);

        if (stage == null)
        {
            return false;
        }

        if (stagePos.HasTicketPoint)
        {
            GameObject ticketPointObj = stage.GetChildByName("TicketPoint");
            MapTicketPointSetup ticketPoint =
                ticketPointObj.GetComponent<MapTicketPointSetup>();

            if (ticketPoint == null)
            {
                return false;
            }

            inTangent = ticketPoint.InTangent;
            outTangent = ticketPoint.OutTangent;
        }
        else
        {
            MapStageSetup stagePoint = stage.GetComponent<MapStageSetup>();

            if (stagePoint == null)
            {
                return false;
            }

            // For plain stages the path rotations serve as the in and out tangents.
            inTangent = stagePoint.PathTipRotation;
            outTangent = stagePoint.PathTailRotation;
        }

        return true;
    }
}
