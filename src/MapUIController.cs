/*
 * Drives the world map screen: touch input on a screen collider becomes drags, flings and pinch
 * zoom, and taps on stage or ticket-point objects become selection, camera centering and
 * ticket-check message chains. Every frame Update runs UpdateZoomAndScroll, which ends in
 * MoveCamera; MoveCamera first advances three nested helpers (vehicle follow, stage centering,
 * zoom tween), each driven by its own countdown timer, and then clamps the map root's position to
 * bounds that scale with zoom. A shared counter, m_lock_stage, is raised by LockStageButton and
 * lowered by UnlockStageButton messages, and taps only reach stage objects while it is zero or
 * below. A ticket check is a chain: sync request, then a "NeedTicket" sync response, then a permit
 * query, then StagePermitted, which opens the ticket UI. Nothing in Update runs until Init has
 * run, either on registration or after login preparation, depending on LocaleConfig.delayInit.
 */
using System;
using WaterToss;
using Melvezo;
using PathologicalGames;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable 0414

public class MapUIController : Module
{
    [Injection(false)]
    private MapController m_map_controller;
    [Injection(false)]
    private SystemMessageController m_system_message_controller;
    [Injection(false)]
    private LoginController m_login_controller;
    [SceneInjection("UIRoot", "Camera")]
    private UICamera m_ui_camera;
    [SceneInjection("MapRoot", "tk2dCamera")]
    private tk2dCamera m_map_camera;
    /// <summary>
    /// Bound to the same scene object as m_map_camera, so this is the camera's own transform;
    /// panning the map means moving this transform, and the helpers below all write its
    /// localPosition.
    /// </summary>
    [SceneInjection("MapRoot", "tk2dCamera")]
    private Transform m_map_root;
    [SceneInjection("MapRoot", "StageStartHelp")]
    private GameObject m_stage_start_help;
    [SceneInjection("MapRoot", "StageStartHelp", "Text1")]
    private TextMesh m_stage_start_text_1;
    [SceneInjection("MapRoot", "StageStartHelp", "Text2")]
    private TextMesh m_stage_start_text_2;
    [SceneInjection("MapRoot", "StageStartHelp", "Text3")]
    private TextMesh m_stage_start_text_3;
    [SceneInjection("UIRoot", "Map_Panel")]
    private UIPanel m_map_panel;
    /// <summary>
    /// The same WhereAmI object is injected twice: as a GameObject to toggle its visibility, and as
    /// a Transform whose world position feeds GetViewportWhereAmI.
    /// </summary>
    [SceneInjection("UIRoot", "Map_Panel", "WhereAmI")]
    private GameObject m_where_amI_prefab;
    [SceneInjection("UIRoot", "Map_Panel", "WhereAmI")]
    private Transform m_position_of_where_amI;
    [SceneInjection("UIRoot", "Map_Panel", "Airplane_Sprite")]
    private TweenScale m_airplane_tween_scale;
    [SceneInjection("UIRoot", "Map_Panel", "RotateObject")]
    private Transform m_rotate_object;
    [SceneInjection("UIRoot", "Map_Panel", "AreaName")]
    private UILabel m_area_name_label;
    [SceneInjection("UIRoot", "Map_Panel", "AreaPercentAndStar")]
    private UILabel m_area_percent_and_star;
    [SceneInjection("UIRoot", "Map_Panel", "ShopEvent_Sprite")]
    private GameObject m_shop_event_sprite;

	/// <summary>
	/// Queued through the idle message queue after a stage is clicked or a vehicle arrives, and
	/// routed by Handler_MapUIController_StageSelected to the pinball or normal selection UI.
	/// </summary>
	public class StageSelected : MessageBase
	{
        public int m_stage_num;
	}

	/// <summary>
	/// Dispatching this releases the single lock that Handler_StageCleared takes after a first
	/// clear of the last stage.
	/// </summary>
	public class StageClearedLockUnlock : MessageBase
	{
    }

    /// <summary>
    /// Used for the first-clear lock, so that one source can add at most one count to m_lock_stage,
    /// however many times it is triggered.
    /// </summary>
    public OneLockStageButton m_stage_button_lock = new OneLockStageButton();

	/// <summary>
	/// Keeps a local flag so calls must alternate Lock, Unlock, Lock. A repeated call logs a
	/// warning, dispatches nothing and returns false, which keeps this owner's share of
	/// m_lock_stage at zero or one.
	/// </summary>
	public class OneLockStageButton
	{
        public bool Lock(string message)
        {
            if(m_is_locked == false)
            {
                GameSystem.Dispatch(new LockStageButton(message));
                m_is_locked = true;
                return true;
            }
        
            Debug.LogWarning("-=-=- duplicated LockStageButton try: " + message);
            return false;
        }
        public bool Unlock(string message)
        {
            if(m_is_locked == true)
            {
                // The unlock message is reserved 0.1 s ahead, so presses in that short window are
                // still ignored even though the local flag already reads unlocked.
                GameSystem.ReserveDispatch(0.1f, new UnlockStageButton(message));
                m_is_locked = false;
                return true;
            }
        
            Debug.LogWarning("-=-=- duplicated UnlockStageButton try: " + message);
            return false;
        }

        /// <summary>
        /// The flag flips at once, even though the lock message only arrives after reservedDelay,
        /// so a second Lock during the delay is already refused.
        /// </summary>
        public bool Lock(float reservedDelay, string message)
        {
            if(m_is_locked == false)
            {
                GameSystem.ReserveDispatch(reservedDelay, new LockStageButton(message));
                m_is_locked = true;
                return true;
            }
        
            Debug.LogWarning("-=-=- duplicated LockStageButton try: " + message);
            return false;
        }
        public bool Unlock(float reservedDelay, string message)
        {
            if(m_is_locked == true)
            {
                // Delayed by the caller's delay plus the same 0.1 s tail the immediate Unlock
                // uses; for example, a delay of 1 s sends the message after 1.1 s.
                GameSystem.ReserveDispatch(reservedDelay + 0.1f, new UnlockStageButton(message));
                m_is_locked = false;
                return true;
            }
        
            Debug.LogWarning("-=-=- duplicated UnlockStageButton try: " + message);
            return false;
        }

        /// <summary>
        /// True while this instance owes exactly one UnlockStageButton.
        /// </summary>
        private bool m_is_locked = false;
	}
	/// <summary>
	/// Each instance raises m_lock_stage by one in Handler_LockStageButton; the matching
	/// UnlockStageButton lowers it by one.
	/// </summary>
	public class LockStageButton : MessageBase
    {
        public string m_message;
        public LockStageButton(string name) { m_message = name; }
    }
    
    public class UnlockStageButton : MessageBase
    {
        public string m_message;
        public UnlockStageButton(string name) { m_message = name; }
    }

	/// <summary>
	/// Dispatched from HandleStageButtonPushed when a stage that cannot be selected is clicked; a
	/// listener can read FormattedText to get the localized text for the case.
	/// </summary>
	public class DisabledStageClicked : MessageBase
	{
		public enum StageType
        {
			PinballPrev,
            PinballNext,
            Normal,
        }

        public DisabledStageClicked(StageType stage_type) { m_stage_type = stage_type; }

        public string FormattedText
        {
            get
            {
                if(m_stage_type == StageType.PinballPrev)
                    return Model.Localization.Format(1451711872u);
                else if(m_stage_type == StageType.PinballNext)
                    return Model.Localization.Format(1223376107u);
                else if(m_stage_type == StageType.Normal)
                    return Model.Localization.Format(2071663673u);
                // Any value outside the three listed cases yields an empty string.
                return string.Empty;
            }
        }
    
        private StageType m_stage_type;
	}

	public class NotLoggedWhenTicketPopup : MessageBase
	{
	}

	/// <summary>
	/// Raised for a raycast hit on the map. m_pressed is true on touch-down and false on release,
	/// and the release is what HandleStageButtonPushed treats as a click.
	/// </summary>
	public class PressedMapObject : MessageBase
	{
        public bool m_pressed;
        public Transform m_pressed_target;
	}

    /// <summary>
    /// Result of GetViewingRegion; Stage is checked first, so it wins when both targets are on
    /// screen.
    /// </summary>
    public enum ViewingRegion
    {
        None,
        Stage,
        SouthEast,
    }
    
    /// <summary>
    /// True while at least one lock is outstanding. The counter starts at 1, so the map stays
    /// locked until the first unlock, for example the "Map Layer On" unlock reserved when the map
    /// layer is shown.
    /// </summary>
    public
    bool
    IsLockedMap
    {
        get
        {
            return m_lock_stage > 0;
        }
    }

    const float ms_time_of_finger_velocity_record = 0.5f;
    /// <summary>
    /// Zoom clamps the zoom factor to the range 0.3 to 1.2; UpdateZoomAndScroll then eases it back
    /// toward the range 0.333 to 1 when fewer than two fingers are down.
    /// </summary>
    const float ms_zoom_out_scale = 1.2f;
    const float ms_zoom_in_scale = 0.3f;
    const float ms_time_of_stop_scroll = 1;
    const float ms_time_of_shopevent_view_second = 0.333f;
	const float ms_time_of_show_shopevent = 5.0f;
    const float ms_select_bgm_play_delay = 1.0f;
    const string ms_select_effect_name = "Effect_Ring_Select_01";
    const float ms_select_effect_z = -0.5f;
    /// <summary>
    /// Reference view of 720x1280 pixels. Half of it (360, 640) plus the margin (128, 0) gives the
    /// inset (488, 640) that the scroll bounds keep from the world edges, scaled by inverseZoom.
    /// </summary>
    static readonly Vector2 ms_view_size = new Vector2(720, 1280);
	static readonly Vector2 ms_view_center = ms_view_size / 2;
    static readonly Vector2 ms_view_margin = new Vector2(128, 0);
    static readonly Vector2 ms_where_ami_gap = new Vector2(100, 100);

	/// <summary>
	/// Net count of down events minus up events on the screen collider. It is reset to 0 on pause
	/// and when the map layer shows, so a lost release cannot leave it stuck above zero.
	/// </summary>
	int m_tap_count;

	Vector2 m_finger_velocity = Vector2.zero;

	/// <summary>
	/// Latches true once two or more fingers are down and stays true until every finger is lifted;
	/// while true, drags do not scroll and releases are not taps.
	/// </summary>
	bool m_map_pinch;
	bool m_is_touching;

	/// <summary>
	/// Fling window: m_last_leftbutton_up_time marks the final release, and m_stop_scroll_timer
	/// marks when the fling stops, 0.5 s later.
	/// </summary>
	float m_stop_scroll_timer;
	float m_last_leftbutton_up_time;

    /// <summary>
    /// Outstanding lock count; taps reach stage objects only while it is zero or below.
    /// </summary>
    int m_lock_stage = 1;

    /// <summary>
    /// Stage whose permit is queried once the "NeedTicket" sync response arrives; it must be set
    /// before the sync is requested.
    /// </summary>
    int m_query_stage_number;
    /// <summary>
    /// Stage or ticket point currently shown as pressed; -1 means none, and it is cleared whenever
    /// a touch event is not treated as a tap.
    /// </summary>
    int m_cached_stage_number = -1;
    int m_cached_ticketpoint_number = -1;
    bool m_shop_event_is_visible;

	/// <summary>
	/// One recorded drag delta and the level time at which it was recorded, used for fling
	/// averaging.
	/// </summary>
	struct Touch
	{
		public Vector2 value;
		public float timestamp;
	}
	List<Touch> m_touch_history = new List<Touch>();

    VehicleCameraManager m_vehicle_camera_manager = new VehicleCameraManager();
    CenterStageCameraManager m_center_stage_camera_manager = new CenterStageCameraManager();
	CameraZoomManager m_camera_zoom_manager = new CameraZoomManager();

    int m_cache_near_stage_number;


	/// <summary>
	/// Hard scroll limits, in pixel coordinates. As an example, if inverseZoom were 2, the
	/// lower-left limit would be WorldMin + (488, 640) * 2 = WorldMin + (976, 1280). The camera
	/// position can never pass these limits.
	/// </summary>
	Vector2 m_virtual_leftbottom { get { return MapController.MapCoord_WorldMin + (ms_view_center + ms_view_margin) * m_map_controller.inverseZoom; } }
	Vector2 m_virtual_righttop { get { return MapController.MapCoord_WorldMax - (ms_view_center + ms_view_margin) * m_map_controller.inverseZoom; } }
	/// <summary>
	/// Soft limits, inset a further 100 px times inverseZoom from the hard ones. While no finger is
	/// down, MoveCamera pulls the camera back whenever it sits between a soft and a hard limit.
	/// </summary>
	Vector2 m_real_lefttop { get { return m_virtual_leftbottom + ms_where_ami_gap*m_map_controller.inverseZoom; } }
	Vector2 m_real_rightbottom { get { return m_virtual_righttop - ms_where_ami_gap*m_map_controller.inverseZoom; } }

    /// <summary>
    /// Overshooting ease-out for value in 0..1: value/1-1 maps the input to -1..0. For example,
    /// value 0.5 gives about 1.088 of the way from start to end before settling at exactly end when
    /// value is 1.
    /// </summary>
    static float easeOutBack(float start, float end, float value)
    {
        float s = 1.70158f;
        end -= start;
        value = value / 1 - 1;
        return end * (value * value * ((s + 1) * value + s) + 1) + start;
    }

    /// <summary>
    /// Cubic ease-out for value in 0..1; value 0.5 gives 1 - 0.125 = 0.875 of the way from start to
    /// end.
    /// </summary>
    static float easeOutCubic(float start, float end, float value)
    {
        value--;
        end -= start;
        return end * (value * value * value + 1) + start;
    }


    /// <summary>
    /// Makes the camera follow the airplane or balloon vehicle. m_time counts down through three
    /// phases: above 0.667 s the camera only records where it is, between 0 and 0.667 s it blends
    /// back onto the vehicle, and at 0 or below it sits on the vehicle.
    /// </summary>
    class VehicleCameraManager
    {
        private MapController m_map_controller;
        private MapUIController m_map_ui_controller;
        private Transform m_map_root;

        private float m_time;
        private Vector3 m_start_vehicle_pos = Vector3.zero;

        private MapVehicle.VehicleType m_cached_vehicle_type;

        static readonly float ms_time_for_stop = 2.0f;
        static readonly float ms_time_for_fadeout = 0.667f;

        public void Initialize(MapController controller, MapUIController ui_controller, Transform map_root)
        {
            m_map_controller = controller;
            m_map_ui_controller = ui_controller;
            m_map_root = map_root;
            m_start_vehicle_pos = m_map_root.localPosition;
        }

        public void Stop()
        {
            m_time = 0;
        }

        public void Update()
        {
            // Does nothing while the Map layer is hidden, and also does nothing before Initialize
            // has set the controller and root.
            if(!UIELayerManager.GetVisible("Map"))
                return;

            if(m_map_controller == null || m_map_root == null)
                return;

            // With the timer spent and neither vehicle moving, there is nothing to follow, so the
            // camera is left to the user.
            if(m_time <= 0)
            {
                if(m_map_controller.AirplaneVehicle == null || !m_map_controller.AirplaneVehicle.IsMoving)
                {
                    if(m_map_controller.BalloonVehicle == null || !m_map_controller.BalloonVehicle.IsMoving)
                        return;
                }
            }

            // Uses the type cached by the last Started call, so Started must have run for the
            // vehicle that is moving.
            MapVehicle vehicle = m_map_controller.GetVehicle(m_cached_vehicle_type);

            float interpolate_advance_delta = 0.0f;

            // During a user interruption, the position is captured each frame instead of being
            // changed, so the blend later starts from wherever the user left the map.
            if(m_time >= ms_time_for_fadeout) // when start stopping
            {
                interpolate_advance_delta = 0.0f;
                m_start_vehicle_pos = m_map_root.localPosition;
            }
            else if(m_time <= 0) // when it's finished
            {
                interpolate_advance_delta = 1.0f;
                
                // Only x and y follow the vehicle; z is kept so the camera's depth never changes.
                var destination = new Vector3(
                    vehicle.hover_pos_.x + vehicle.Offset.x, 
                    vehicle.hover_pos_.y + vehicle.Offset.y,
                    m_map_root.localPosition.z);

                m_map_root.localPosition = destination;
            }
            else // when the camera is following
            {
                // Fraction of the blend already done; for example, m_time 0.2 of 0.667 gives 1 -
                // 0.3 = 0.7, before easing.
                interpolate_advance_delta = 1 - (m_time / ms_time_for_fadeout);
                interpolate_advance_delta = Mathf.Clamp(interpolate_advance_delta, 0, 1);
            
                var destination = new Vector3(
                    vehicle.hover_pos_.x + vehicle.Offset.x, 
                    vehicle.hover_pos_.y + vehicle.Offset.y,
                    m_map_root.localPosition.z);
            
                // easeOutBack lets the camera slightly pass the vehicle before it settles on it.
                interpolate_advance_delta = easeOutBack(0, 1, interpolate_advance_delta);

                m_map_root.localPosition = m_start_vehicle_pos * (1-interpolate_advance_delta) + destination * interpolate_advance_delta;

                // Forces the where-am-I indicator to refresh, because the camera moves here
                // without any touch.
                m_map_ui_controller.UpdateMapIndicator(true);
            }

            m_time -= Time.deltaTime;
        }

        /// <summary>
        /// Called on every drag or scroll. If the vehicle is moving, the camera is left to the user
        /// for 2 s and then blends back over 0.667 s (a total of 2.667 s).
        /// </summary>
        public void Interrupted()
        {
            MapVehicle vehicle = m_map_controller.GetVehicle(m_cached_vehicle_type);

            if(vehicle != null && vehicle.IsMoving)
            {
                m_start_vehicle_pos = m_map_root.localPosition;
                m_time = ms_time_for_stop + ms_time_for_fadeout;
            }
        }

        /// <summary>
        /// Snaps the camera onto the vehicle immediately and resets the timer, so the next Update
        /// follows it directly.
        /// </summary>
        public void Started(MapVehicle.VehicleType type)
        {
            MapVehicle vehicle = m_map_controller.GetVehicle(type);
            m_map_root.localPosition = new Vector3(vehicle.hover_pos_.x + vehicle.Offset.x, vehicle.hover_pos_.y + vehicle.Offset.y, m_map_root.localPosition.z);
            m_start_vehicle_pos = m_map_root.localPosition;
            m_time = 0;

            m_cached_vehicle_type = type;
        }

        /// <summary>
        /// When the vehicle lands during an interruption, the waiting time is cut so the blend back
        /// starts at once.
        /// </summary>
        public void Arrived()
        {
            if(m_time > ms_time_for_fadeout)
                m_time = ms_time_for_fadeout;
        }

    }

    /// <summary>
    /// Tweens the map root from its current position to a stage, a stage's ticket point, or an
    /// arbitrary position. m_mode is -1 when idle, 0 for a position target and the stage number for
    /// a stage target.
    /// </summary>
    class CenterStageCameraManager
    {
        private MapController m_map_controller;
        private Transform m_map_root;

        private Vector3 m_start_position = Vector3.zero;
        private Vector3 m_end_position = Vector3.zero;
        private Easing m_easing;

        private int m_mode = -1;

        float m_time;
        float m_time_duration = 1.0f;

        public enum Easing
        {
            EaseOutBack, EaseOutCubic
        }

        public void Initialize(MapController controller, Transform map_root)
        {
            m_map_controller = controller;
            m_map_root = map_root;
            m_start_position = m_map_root.localPosition;
        }

        public void Stop()
        {
            m_time = 0;
        }

        public void Update()
        {
            if(m_map_controller == null || m_map_root == null)
                return;

            // A stage-number run stops as soon as m_time reaches zero, leaving the last blended
            // position. Only a position run (mode 0) goes on to the branch below, which snaps
            // exactly to m_end_position and returns to idle.
            if(m_mode != 0 && m_time <= 0)
                return;

            float interpolate = 0.0f;
            
            if(m_time >= 0)
            {
                // Elapsed fraction; for example, duration 1 and m_time 0.25 gives 0.75 before
                // easing.
                interpolate = (m_time_duration - m_time)/m_time_duration;
                interpolate = Mathf.Clamp(interpolate, 0, 1);
            
                if(m_easing == Easing.EaseOutBack)
                    interpolate = easeOutBack(0, 1, interpolate);
                else
                    interpolate = easeOutCubic(0, 1, interpolate);

                m_map_root.localPosition = m_start_position * (1-interpolate) + m_end_position * interpolate;
            }
            else
            {
                m_map_root.localPosition = m_end_position;
                m_mode = -1;
                m_time = 0;
            
                return;
            }

            m_time -= Time.deltaTime;
        }

        /// <summary>
        /// For a ticket target, the TicketPoint child's local offset is added to the stage
        /// position, so the camera centers on the ticket point rather than on the stage.
        /// </summary>
        public void Start(int number, bool is_for_using_ticket, Easing easing)
        {
            m_mode = number;

            Transform start = m_map_controller.GetStageTransform(m_mode);

            m_start_position = m_map_root.localPosition;
            
            if(is_for_using_ticket)
                m_end_position = start.localPosition + start.gameObject.GetChildByName("TicketPoint").transform.localPosition;
            else
                m_end_position = start.localPosition;
            // z is copied from the start position so the tween only moves in x and y.
            m_end_position.z = m_start_position.z;
            
            // Duration and remaining time are set together, so the interpolation in Update starts
            // at 0.
            m_time_duration = m_time = GetFadeTime(easing);
            m_easing = easing;
        }

        public void Start(Vector3 position, Easing easing)
        {
            m_mode = 0;
            
            m_start_position = m_map_root.localPosition;
            
            m_end_position = position;
            m_end_position.z = m_start_position.z;
            
            m_time_duration = m_time = GetFadeTime(easing);
            m_easing = easing;
        }

        /// <summary>
        /// EaseOutBack runs for 1 s and EaseOutCubic for 0.75 s; any other value keeps the last
        /// duration.
        /// </summary>
        float
        GetFadeTime(
            Easing easing)
        {
            switch(easing) {
                case Easing.EaseOutBack: return 1.0f;
                case Easing.EaseOutCubic: return 0.75f;
                default: return m_time_duration;
            }
        }

    }

    /// <summary>
    /// Animates the map camera's m_cam_size_scale between preset values, with an optional delay
    /// before the tween starts.
    /// </summary>
    class CameraZoomManager
    {
        #region Types

        private enum
        Mode
        {
            None,
            ExitStage,
            EnterStage,
        }

        #endregion

        tk2dCamera m_map_camera;

        Mode m_zoom_manager_mode = Mode.None;
        float m_time = 0.0f;
        float m_sec = 0.0f;
        float m_spare_sec = 0.0f;
        float m_scale_from = 1.0f;
        float m_scale_to = 1.0f;


        public
        void
        Initialize(
            tk2dCamera map_camera)
        {
            m_map_camera = map_camera;
            // Starting scale; ExitStage later tweens toward this same 0.5.
            m_map_camera.m_cam_size_scale = 0.5f;
        }

        public
        void
        Update()
        {
            if(m_zoom_manager_mode == Mode.None)
                return;

            // m_spare_sec is a pre-delay: EnterStage waits 0.4 s before any scale change.
            if(m_spare_sec <= 0.0f) {
                // When the time runs out, the mode returns to None, but this frame still writes
                // the final scale, with interpolate clamped to 1.
                if(m_time <= 0.0f) {
                    m_time = 0.0f;
                    m_zoom_manager_mode = Mode.None;
                }

                // For example, m_sec 1 and m_time 0.4 give 0.6, which easeOutCubic turns into
                // 0.936 of the way from m_scale_from to m_scale_to.
                float interpolate = 1.0f - m_time/m_sec;
                interpolate = Mathf.Clamp(interpolate, 0, 1);

                float scale = easeOutCubic(m_scale_from, m_scale_to, interpolate);

                m_map_camera.m_cam_size_scale = scale;

                m_time -= Time.deltaTime;
            } else {
                m_spare_sec -= Time.deltaTime;
            }
        }

        public
        void
        Interrupted()
        {
            m_zoom_manager_mode = Mode.None;
        }

        public
        void
        ExitStage()
        {
            m_zoom_manager_mode = Mode.ExitStage;
            m_sec = 1.0f;
            m_time = m_sec;
            m_spare_sec = 0.0f;
            // The exit tween always starts at 0.333, whatever the current scale is, and ends at
            // 0.5.
            m_scale_from = 0.333f;
            m_scale_to = 0.5f;
        }

        public
        void
        EnterStage()
        {
            m_zoom_manager_mode = Mode.EnterStage;
            m_sec = 1.0f;
            m_time = m_sec;
            m_spare_sec = 0.4f;
            // The enter tween starts from the current scale and ends at 1.0, after the 0.4 s
            // pre-delay.
            m_scale_from = m_map_camera.m_cam_size_scale;
            m_scale_to = 1.0f;
        }
    }


	public override void Update()
	{
		// Skipped while the map panel is inactive or before Init has run.
		if(m_map_panel.gameObject.activeSelf == false || !m_initialized)
			return;

		UpdateZoomAndScroll();

        // Cached here for UpdateMapIndicator and GetViewportSEAsia, which both read it later in
        // the same frame.
        m_cache_near_stage_number = m_map_controller.GetNearestStageNumber();
        UpdateAreaInfo(true);
		UpdateMapIndicator();
	}

	private bool m_initialized = false;
	public override void OnRegistered()
	{
		// When delayInit is set, initialization waits for the login PrepareSync handler instead;
		// Init returns early on any second call.
		if(!LocaleConfig.delayInit)
			Init();
	}
	[Handler(HandlerPriority.Late)]
	public void Handler_LoginController_PrepareSync(LoginController.PrepareSync message)
	{
        if(LocaleConfig.delayInit)
            Init();
    }

    [Handler(HandlerPriority.Last)]
    private void
    Handler_StageCleared(
        WaterTossController.StageFinished message)
    {
        // Only a clear that is also a new record, on the stage Model.Data reports as the last
        // stage, takes the first-clear lock; StageClearedLockUnlock releases it.
        if(message.new_record && message.clear) {
            if(Model.Data.IsLastStage(Model.StageInfo.stageId)) {
                m_stage_button_lock.Lock("Stage First Clear Lock");
            }
        }
    }

    [Handler]
    private
    void
    Handler_StageClearedLock_Unlock(
        StageClearedLockUnlock message)
    {
        m_stage_button_lock.Unlock("Stage First Clear Lock");
    }

	[Handler("Map_Panel/Screen_Collider")]
	public void Handler_Screen_Collider_Pressed(UIEEventDispatcher.Pressed message)
	{
		// A down event adds one and an up event subtracts one, so this tracks how many fingers are
		// on the collider.
		m_tap_count += message.isDown ? 1 : -1;

		m_is_touching = m_tap_count > 0;

		bool has_event_call_timer_started_before = m_map_pinch;

		// For example, two fingers down gives a count of 2 and a pinch. Lifting one gives a count
		// of 1, and the pinch stays because it was already on and a finger remains. Lifting the
		// last finger ends it. A single finger from the start never sets it.
		m_map_pinch = 1 < m_tap_count || (m_map_pinch && 0 < m_tap_count);

        bool stage_param_changed_this_frame = false;

        // A press or release counts as a tap only if the finger has dragged less than the scroll
        // gap since touch-down, no pinch was on before this event or is on now, and no locks are
        // outstanding. Because the pinch state before this event is checked, the release that ends
        // a pinch is not a tap.
        if(m_last_touch_position.magnitude < TempVariable.SET_4.m_scroll_gap &&
            !has_event_call_timer_started_before && 
            !m_map_pinch && 
            m_lock_stage <= 0) {
            
            var trans = GetPressedMapButton();
            if(trans != null) {
                GameSystem.Dispatch(
                    new PressedMapObject { 
                        m_pressed_target = trans,
                        m_pressed = message.isDown,
                    });
            }

            // Marks that the pressed-state caches are to be kept for this event rather than
            // cleared below.
            stage_param_changed_this_frame = true;
        }

        // Any finger on the screen cancels a running fling.
        if (m_tap_count > 0)
            m_finger_velocity = Vector2.zero;

		// On the final release, a fling starts from the recent drag speed, and the drag history
		// and drag distance are reset for the next touch.
		if (!message.isDown && m_tap_count == 0)
		{
			const float t_frame_rate = 4.5f;
			// Scales the fling by zoom; for example, zoom 0.5 gives a gain of 1/4.5, about 0.222,
			// and zoom 1 gives about 0.111.
			float gain = 1f / t_frame_rate / (m_map_controller.zoom / 0.5f);

			m_finger_velocity = CalculateLastDragVelocity() * gain;

			m_touch_history.Clear();
			m_last_touch_position = Vector2.zero;

			m_last_leftbutton_up_time = Time.timeSinceLevelLoad;
			float timer = 0.5f;
			// The fling lasts 0.5 s after release; CalculateCurrentScrollVelocity spreads the
			// travel over that window.
			m_stop_scroll_timer = m_last_leftbutton_up_time + timer;
		}

		// When the event was not a tap, any stage or ticket point left shown as pressed is reset
		// to normal.
		if(stage_param_changed_this_frame == false)
        {
            if(m_cached_stage_number >= 0) 
            {
                m_map_controller.UpdateStageState(m_cached_stage_number, false, false);
                m_cached_stage_number = -1;
            }

            if(m_cached_ticketpoint_number >= 0) 
            {
                m_map_controller.UpdateTicketPointState(m_cached_ticketpoint_number, false);
                m_cached_ticketpoint_number = -1;
            }
        }
	}
    
    [Handler]
    public void
    Handler_ScreenPressed(
        PressedMapObject message)
    {
        HandleStageButtonPushed(message.m_pressed_target, message.m_pressed);
    }

    /// <summary>
    /// Handles a raycast hit. Objects named "Stage..." get a selection check on release, objects
    /// named "TicketPoint..." may start a ticket check, and any other object clears the pressed
    /// highlights. The return value is the pressed flag for stage and ticket hits and false
    /// otherwise.
    /// </summary>
    private
    bool
    HandleStageButtonPushed(
        Transform trans, bool pressed)
	{
        if(trans.name.StartsWith("Stage"))
        {
            // The text after the five-letter "Stage" prefix is parsed as the stage number.
            string suffix = trans.name.Substring(5);
            int number = suffix.ToInt(1);

            // pressed is false on release, which is the moment treated as a click.
            if(pressed == false) // clicked
            {
                Vibration.Play(VibrationLevel.Low);

                tk2dSprite sprite_comp = trans.GetComponent<tk2dSprite>();
                // A stage showing the "UnderConstructionStage" sprite does nothing on click.
                if(sprite_comp != null && sprite_comp.CurrentSprite.name != "UnderConstructionStage")
                {
                    bool is_stage_selectable = true;

                    // Stage 1 is always selectable. Any other stage goes through three checks in
                    // turn: a cleared pinball stage while pinball is closed, a stage that is not
                    // playable, and the next stage while the previous stage's ticket point has not
                    // been passed. Any failing check makes it unselectable, and no later check
                    // sets it back.
                    if(number != 1)
                    {
                        bool is_cleared_stage = Model.GameInfo.IsClearedStage(number);
                        if(is_cleared_stage)
                        {
                            bool is_pinball = m_map_controller.GetStage(number).Setup.Type == MapStageSetup.StageKind.Pinball;
                            if(is_pinball && !DayEffect.Instance.IsPinballOpen)
                                is_stage_selectable = false;
                        }

                        bool is_unlocked_stage = Model.GameInfo.IsPlayableStage(number);
                        if(!is_unlocked_stage)
                            is_stage_selectable = false;

                        bool is_ticketing_ui = (number == Model.GameInfo.NextStage);
                        if(is_ticketing_ui)
                        {
                            int prev_number = number - 1;

                            bool prev_stage_ticketable = m_map_controller.GetStage(prev_number).Setup.hasTicketPoint;
                            if(prev_stage_ticketable)
                            {
                                bool ticket_passed = Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(prev_number);
                                if(!ticket_passed)
                                    is_stage_selectable = false;
                            }
                        }
                    }

                    // A selectable stage centers the camera, blocks stage buttons for 1.5 s, plays
                    // a sound, queues StageSelected after the 1 s BGM delay, and spawns the
                    // selection ring effect at the sprite.
                    if(is_stage_selectable) {
                        m_center_stage_camera_manager.Start(number, false, CenterStageCameraManager.Easing.EaseOutBack);
                        
                        var message = new StageSelected();
                        message.m_stage_num = number;

                        if(Model.GameInfo.NextStage == 1)
                            m_stage_start_help.SetActive(false);

                        // Dispatched directly rather than through m_stage_button_lock; the
                        // reserved unlock 1.5 s later balances this one increment.
                        GameSystem.Dispatch(new LockStageButton("Stage Clicked"));
                        GameSystem.ReserveDispatch(1.5f, new UnlockStageButton("Stage Clicked"));
                        
                        MasterAudio.PlaySound("Effect_Fireworks2");

                        var request_message = new IdleMessageController.RequestEnqueue {
                            message = message
                        };
                        GameSystem.ReserveDispatch(ms_select_bgm_play_delay, request_message);

                        {
                            var sp = PoolManager.Pools["All"];
                            Vector3 cache = sprite_comp.transform.position;
                            // The effect is spawned at z -0.5 with the sprite's x and y.
                            cache.z = ms_select_effect_z;
                            var p = Repository.FindComponentOf<ParticleSystem>(ms_select_effect_name);
                            sp.Spawn(p, cache, Quaternion.identity);
                        }

                    } else {
                        
                        // A stage at or beyond NextStage reports PinballNext or Normal. An earlier
                        // stage reports PinballPrev only if it is a pinball stage; an earlier
                        // normal stage produces no message.
                        if(number >= Model.GameInfo.NextStage) {

                            if(m_map_controller.GetStageTransform(number).gameObject.GetComponent<MapStageSetup>().Type == MapStageSetup.StageKind.Pinball) {
                                GameSystem.Dispatch(new DisabledStageClicked(DisabledStageClicked.StageType.PinballNext));    
                            } else {
                                GameSystem.Dispatch(new DisabledStageClicked(DisabledStageClicked.StageType.Normal));
                            }

                        }
                        else if(number < Model.GameInfo.NextStage && m_map_controller.GetStageTransform(number).gameObject.GetComponent<MapStageSetup>().Type == MapStageSetup.StageKind.Pinball) {
                            
                            GameSystem.Dispatch(new DisabledStageClicked(DisabledStageClicked.StageType.PinballPrev));    
                        }

                    }
                }
            }


            // Records which stage is shown as pressed so a later non-tap event can reset it.
            if(number > 0)
            {
                if(pressed)
                    m_cached_stage_number = number;
                else m_cached_stage_number = -1;

                m_map_controller.UpdateStageState(number, pressed, false);
            }

			return pressed;
		}
		else if(trans.name.StartsWith("TicketPoint"))
		{
            var tp = trans.GetComponent<MapTicketPointSetup>();

            // Only the ticket point of the stage just before NextStage reacts, and only while its
            // ticket has not been passed.
            if(tp != null && 
               tp.StageNumber == Model.GameInfo.NextStage - 1 && 
               !Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(tp.StageNumber)) 
            {
                if(!pressed) {
                    m_center_stage_camera_manager.Start(tp.StageNumber, true, CenterStageCameraManager.Easing.EaseOutBack);

                    Vibration.Play(VibrationLevel.Low);

                    // Without login, a popup is raised and the method returns before the pressed
                    // highlight is updated.
                    if(!m_login_controller.IsLoggedIn)
                    {
                        GameSystem.Dispatch(new NotLoggedWhenTicketPopup());
                        return pressed;
                    }

                    // The loading indicator shows its description only when more than one local
                    // record exists.
                    bool need_server_check = Model.GameInfo.GetCountLocalRecord() > 1;

                    // Before check stage, must do sync
                    m_query_stage_number = tp.StageNumber;
                    GameSystem.Dispatch(new SystemMessageController.ShowLoadingIndicator { mShowIndicator = true, mShowDescription = need_server_check });
                    SyncController.RequestSync request = new SyncController.RequestSync();
                    // Tagged "NeedTicket", so the response lands in
                    // Handler_SyncController_SyncResponse, which then queries the permit for
                    // m_query_stage_number.
                    GameSystem.Dispatch(request, "NeedTicket", this);
                }

                int number = tp.StageNumber;
                if(number > 0)
                {
                    if(pressed)
                        m_cached_ticketpoint_number = number;
                    else m_cached_ticketpoint_number = -1;

                    m_map_controller.UpdateTicketPointState(number, pressed);
                }
            }

			return pressed;
		}
        else
        {
            // A hit on some other object releases any stage or ticket point still shown as
            // pressed.
            if(m_cached_stage_number >= 0) { 
                m_map_controller.UpdateStageState(m_cached_stage_number, false, false);
                m_cached_stage_number = -1;
            }

            if(m_cached_ticketpoint_number >= 0) { 
                m_map_controller.UpdateTicketPointState(m_cached_ticketpoint_number, false);
                m_cached_ticketpoint_number = -1;
            }
        }

		return false;
    }

	[Handler("Map_Panel/Screen_Collider")]
	public void Handler_Screen_Collider_Dragged(UIEEventDispatcher.Dragged message)
	{
		// Any drag hands camera control back to the user for the vehicle follow's interruption
		// window.
		m_vehicle_camera_manager.Interrupted();

		if (!m_map_pinch)
		{
			// The delta is negated so the map moves with the finger, and it is recorded for fling
			// averaging before the camera moves.
			RecordDrag(-message.delta);
			MoveCamera(-message.delta);
		}
	}
	[Handler("Map_Panel/Screen_Collider")]
	public void Handler_Screen_Collider_Scrolled(UIEEventDispatcher.Scrolled message)
	{
        // Scrolling stops both the vehicle follow and any zoom tween in progress, so they do not
        // fight the manual zoom.
        m_vehicle_camera_manager.Interrupted();
		m_camera_zoom_manager.Interrupted();

		Zoom(message.delta);
	}

    /// <summary>
    /// Marks the stage the airplane currently stands on as having a passed ticket, then rebuilds
    /// the path and stage states so the next stage opens.
    /// </summary>
    [Handler]
    public
    void
    Handler_NeedTicketUIController_Permitted(
        NeedTicketUIController.Permitted message)
    {
        Model.GameInfo.AddPassedTicket(m_map_controller.AirplaneVehicle.CurrentPosition.Stage);
        m_map_controller.DeployPath();
        m_map_controller.RefreshStageActiveStatus();
    }

	[Handler("Map")]
	public void Handler_Map_UIELayerManager_Showing(UIELayerManager.Showing message)
	{
		if(message.isVisible)
		{
            m_map_controller.RefreshStageActiveStatus();
        }
    }

	[Handler]
	public void Handler_InitialExecution_Paused(InitialExecution.Paused message)
	{
		// Clears the finger count so a release lost during the pause cannot leave touches counted.
		m_tap_count = 0;
	}

	[Handler("Map")]
	public void Handler_UIELayerManager_Enabled(UIELayerManager.Showed message)
	{
		// Showing the map resets touches, plays the zoom-out tween and reserves the unlock that
		// balances the lock dispatched when the map was hidden, or the initial count of 1.
		if(message.isVisible)
		{
			m_tap_count = 0;
            
            m_camera_zoom_manager.ExitStage();

            GameSystem.ReserveDispatch(0.5f, new UnlockStageButton("Map Layer On"));

			// Caps NextStage at the playable maximum; for example, NextStage 12 with a maximum of
			// 10 refreshes stage 10.
			int prev_max_stage = System.Math.Min(Model.GameInfo.NextStage, Model.GameInfo.MaximumPlayableStageCount);
            UpdateAreaInfo(true);

            m_map_controller.UpdateNextPinballStageState(true);
            m_map_controller.UpdateStageState(prev_max_stage, false, false);


            m_map_camera.gameObject.SetActive(true);

            // The start help and its three texts are shown only before the first stage has been
            // reached.
            m_stage_start_help.SetActive(Model.GameInfo.NextStage == 1);

            if(m_stage_start_help.activeSelf) {
                m_stage_start_text_1.text = Model.Localization.Format(3538533443u);
                m_stage_start_text_2.text = Model.Localization.Format(514015711u);
                m_stage_start_text_3.text = Model.Localization.Format(3720671906u);
            }

            ShowShopEvent();
        }
        else
        {
            // Hiding the map hides the shop tooltip, adds one lock and turns the map camera off.
            if(m_shop_event_is_visible == true)
                m_shop_event_sprite.SetActive(false);

            GameSystem.Dispatch(new LockStageButton("Map Layer Off"));

            m_map_camera.gameObject.SetActive(false);
        }
    }

    [Handler("Map_Panel/Shop_Button")]
    public void Handler_MapPanel_ShopButton(UIEEventDispatcher.Clicked message)
    {
        // Ignored during multi-touch so that a pinch over the button does not act as a click.
        if(Input.touchCount >= 2)
            return;

        if(m_shop_event_sprite.activeSelf == true) {
            // Fades the tooltip out over 0.333 s and deactivates it when the fade ends.
            var alpha = TweenAlpha.Begin(m_shop_event_sprite, ms_time_of_shopevent_view_second, 1);
            alpha.delay = 0;
            alpha.from = 1.0f;
            alpha.to = 0.0f;
    
            EventDelegate.Add(alpha.onFinished, delegate() {
                m_shop_event_sprite.SetActive(false);
            }, true);
        }
    }

    [Handler]
    void Handler_ParseController_QueryStagePermitted(ParseController.StagePermitted message)
    {
        // Closes the indicator opened when the ticket check started, before either outcome is
        // handled.
        m_system_message_controller.ShowWaitingIndicator(false, false);

        if(!message.success)
        {
            // A failed query, including the failure sent from the sync handler, ends in a network
            // error popup.
            GameSystem.Dispatch(new PopupController.NetworkFailed());
            return;
        }

        var stage = m_map_controller.GetStage(message.stageIndex);
        // The stage's time constraint is passed on as the ticket time, together with the server
        // fields, to the ticket UI.
        var access_limit = stage.Setup.TimeConstraint;

        NeedTicketUIController.OpenNeedTicketUI open_message = 
            new NeedTicketUIController.OpenNeedTicketUI
            {
                stageno = message.stageIndex, 
                current = message.joinTime, 
                dateget = message.publishTime,
                permitpersons = message.friendIds,
                currentpersonid = message.requestInterval,
                tickettime = access_limit,
            };
        GameSystem.Dispatch(open_message);
    }
    
    [Handler("Map_Panel/WhereAmI_Button")]
    void Handler_MapUIController_WhereAmIButton(UIEEventDispatcher.Clicked message)
    {
        if(Input.touchCount >= 2)
            return;

        MasterAudio.PlaySound("ButtonPressed");

        // Sets the fling end time to the current Time.time, which also lets UpdateMapIndicator
        // stop refreshing once no finger is down.
        m_stop_scroll_timer = Time.time;

        m_where_amI_prefab.SetActive(false);

        MoveToStage();
    }

    [Handler("SelectStageUI_Panel/Start_Button")]
    void Handler_MapUIController_Panel_GameStartButton(UIEEventDispatcher.Clicked message)
	{
		// Starts the zoom-in tween toward scale 1 and hides the area label at once.
		m_camera_zoom_manager.EnterStage();
        
        UpdateAreaInfo(false);
	}
    [Handler]
    public void Handler_MapUIController_StageSelected(StageSelected message)
    {
        // Stages that are not playable are dropped; pinball stages open their own selection UI and
        // other stages open the normal one.
        if(!Model.GameInfo.IsPlayableStage(message.m_stage_num))
            return;

        var stage = m_map_controller.GetStage(message.m_stage_num);

        if(stage == null)
            return;

        if(stage.Setup.Type == MapStageSetup.StageKind.Pinball) {
            SelectPinballUIController.SelectStage select = new SelectPinballUIController.SelectStage(){ StageNo = message.m_stage_num };
            GameSystem.Dispatch(select);
        } else {
            SelectStageUIController.SelectStage select = new SelectStageUIController.SelectStage { stageNumber = message.m_stage_num };
            GameSystem.Dispatch(select);
        }
    }

    [Handler]
	public void Handler_MapVehicleArrived(MapVehicle.Arrived message)
	{
        // Arrival first cuts any remaining camera interruption time.
        m_vehicle_camera_manager.Arrived();

		// A stop at a ticket point, while the map is shown and the ticket UI is not, starts the
		// same sync-then-query chain as tapping the ticket point. Here every step goes through the
		// idle message queue.
		if(message.HasTicketPoint)
		{
            if(UIELayerManager.GetVisible("Map") && !UIELayerManager.GetVisible("NeedTicketUI"))
            {
                // Only applies when the destination stage is below the playable maximum.
                if(message.ToStage < Model.GameInfo.MaximumPlayableStageCount)
                {
                    if(!m_login_controller.IsLoggedIn)
                    {
                        var caming_soon_message = new NotLoggedWhenTicketPopup();
                        GameSystem.ReserveDispatch(0, new IdleMessageController.RequestEnqueue{
                            message = caming_soon_message,
                        });
                    }
                    else
                    {
                        bool need_server_check = Model.GameInfo.GetCountLocalRecord() > 1;
                        
                        GameSystem.ReserveDispatch(0, new IdleMessageController.RequestEnqueue{
                            message = new SystemMessageController.ShowLoadingIndicator { mShowIndicator = true, mShowDescription = need_server_check },
                        });

                        // Before check stage, must do sync
                        m_query_stage_number = message.ToStage;
                        GameSystem.ReserveDispatch(0, new IdleMessageController.RequestEnqueue{
                            message = new SyncController.RequestSync(),
                        }, "NeedTicket", this);
                    }
                }
            }
        }
        else if(UIELayerManager.GetVisible("Map") && !UIELayerManager.GetVisible("SelectStageUI"))
        {
            // A stop without a ticket point queues the destination stage's selection when that
            // stage is below the playable maximum or is the next side stage.
            if(message.ToStage < Model.GameInfo.MaximumPlayableStageCount || message.ToStage == Model.GameInfo.GetNextSideStage())
            {
                var stage_message = new StageSelected {
                    m_stage_num = message.ToStage
                };

                GameSystem.ReserveDispatch(0, new IdleMessageController.RequestEnqueue {
                    message = stage_message,
                });
            }
        }
    }

	[Handler]
    public void Handler_MapVehicleStarted(MapVehicle.Started message)
    {
        m_vehicle_camera_manager.Started(message.VehicleType);
    }

    [Handler("NeedTicket")]
    void Handler_SyncController_SyncResponse(SyncController.SyncResponse message)
    {
        // On sync failure, a failed StagePermitted is dispatched so the same failure path (the
        // network popup) runs.
        if(!message.Success)
        {
            m_system_message_controller.ShowWaitingIndicator(false, false);
            ParseController.StagePermitted permitted = new ParseController.StagePermitted{ success = false };
            GameSystem.Dispatch(permitted);
            return;
        }

        ParseController.QueryStagePermit query = new ParseController.QueryStagePermit { stageIndex = m_query_stage_number };
        GameSystem.Dispatch(query);
    }

    [Handler]
    public void Handler_ParseController_LoginFinished(LoginController.LoginFinished message)
    {
        if(message.Success)
            ShowShopEvent();
    }

	/// <summary>
	/// One-time setup; later calls return at once.
	/// </summary>
	public void Init()
	{
		if(m_initialized)
			return;

        // Bit mask of the "Map" layer, used by GetPressedMapButton's raycast.
        m_map_layer = 1 << LayerMask.NameToLayer("Map");

		// Start position
		MoveCameraTo(m_map_controller.UnitToPixelCoord((Vector2)m_map_controller.EndPointPosition));
        
        m_vehicle_camera_manager.Initialize(m_map_controller, this, m_map_root);
        m_camera_zoom_manager.Initialize(m_map_camera);
        m_center_stage_camera_manager.Initialize(m_map_controller, m_map_root);


        UpdateAreaInfo(true);

		int stage_number = System.Math.Min(Model.GameInfo.NextStage, Model.GameInfo.MaximumPlayableStageCount);
		m_map_controller.UpdateStageState(stage_number, false, false);


        m_cache_near_stage_number = m_map_controller.GetNearestStageNumber();
        UpdateMapIndicator(true);

		m_shop_event_sprite.SetActive(false);
		
		m_initialized = true;
	}

    /// <summary>
    /// Shows the nearest area's name and star text while the map moves. When area_tween_update is
    /// false, the label is simply hidden.
    /// </summary>
    public void UpdateAreaInfo(bool area_tween_update)
    {
        GameObject binder_obj = m_area_name_label.gameObject.transform.parent.gameObject;

        if(area_tween_update)
        {
            bool update_colored = true;
            bool update_exact = false;

            // Movement of more than 0.01 units since the last refresh (a squared length above
            // 0.0001) counts as moving.
            if((m_cached_map_root_local_position - m_map_root.localPosition).sqrMagnitude > 0.0001f) {
                int stages = 0;
                string area_name = string.Empty;
                string stage_blank = string.Empty;

                // Texts are only reassigned when they differ, avoiding label rebuilds. If no area
                // is found, the timer is not refreshed, so the label can fade out while the map
                // moves.
                if(m_map_controller.GetNearestAreaInfo(out stages, out area_name, out stage_blank)) {
                    if(m_area_name_label.text != area_name)
                        m_area_name_label.text = area_name;

                    if(m_area_percent_and_star.text != stage_blank)
                        m_area_percent_and_star.text = stage_blank;

                    update_colored = true;
                } else {
                    update_colored = false;
                }
                    
                update_exact = true;

                m_cached_map_root_local_position = m_map_root.localPosition;

                if(update_colored) {
                    if(!binder_obj.activeSelf) {
                        // Alpha is set to 0 before activating, so the fade-in over 0.5 s starts
                        // from transparent.
                        binder_obj.GetComponent<UIWidget>().alpha = 0.0f;
                        
                        m_colored_area_time = ms_time_of_colored_area_minimum_second;

                        var gray_to_color = TweenAlpha.Begin(binder_obj, ms_time_of_fade_gray_to_color, 0.0f);
                        gray_to_color.gameObject.SetActive(true);
                        gray_to_color.from = 0.0f;
                        gray_to_color.to = 1.0f;
                        gray_to_color.delay = 0;
                        gray_to_color.method = UITweener.Method.EaseIn;

                        EventDelegate.Add(gray_to_color.onFinished, delegate() {
                            m_colored_area_time = ms_time_of_colored_area_minimum_second;
                        }, true);
                    }
                
                    // Each move over an area restarts the 2 s hold, so the label stays visible
                    // while scrolling continues.
                    m_colored_area_time = ms_time_of_colored_area_minimum_second;
                }
            }
            else
            {
                update_exact = false;
            }

            if(update_colored || update_exact)
            {
                if(m_colored_area_time > 0)
                    m_colored_area_time -= Time.deltaTime;

                if(m_colored_area_time <= 0) {
                    if(binder_obj.activeSelf) {
                        var color_to_gray = binder_obj.GetComponent<TweenAlpha>();
                        // The EaseOut method marks a fade-out already running, so it is not
                        // restarted every frame; the fade-in uses EaseIn.
                        if(color_to_gray.method != UITweener.Method.EaseOut) {

                            binder_obj.GetComponent<UIWidget>().alpha = 1.0f;
                            color_to_gray = TweenAlpha.Begin(binder_obj, ms_time_of_fade_color_to_gray, 0.0f);
                            color_to_gray.from = 1.0f;
                            color_to_gray.to = 0.0f;
                            color_to_gray.delay = 0;
                            color_to_gray.method = UITweener.Method.EaseOut;
    
                            EventDelegate.Add(color_to_gray.onFinished, delegate() {
                                // When the 0.5 s fade-out finishes, the label group is
                                // deactivated, so the next move fades it back in.
                                color_to_gray.gameObject.SetActive(false);
                            }, true);
                        }
                    }
                }
            }
        }
        else 
        {
            binder_obj.SetActive(false);
        }
    }

    public ViewingRegion 
	GetViewingRegion()
	{
		Vector2 mystage = GetViewportMyStage();
		// Viewport coordinates strictly between 0 and 1 mean on screen; GetViewportSEAsia returns
		// (0, 0) when there is no side stage, which fails this test.
		if(mystage.x > 0 && mystage.x < 1 && mystage.y > 0 && mystage.y < 1)
            return ViewingRegion.Stage;
        
		Vector2 seasia = GetViewportSEAsia();
		if(seasia.x > 0 && seasia.x < 1 && seasia.y > 0 && seasia.y < 1)
			return ViewingRegion.SouthEast;

        return ViewingRegion.None;
	}

	Vector3 m_cached_map_root_local_position = Vector3.zero;
	
	const float ms_time_of_colored_area_minimum_second = 2.0f;
	const float ms_time_of_fade_gray_to_color = 0.5f;
	const float ms_time_of_fade_color_to_gray = 0.5f;
	float m_colored_area_time = 0.0f;
	int m_map_layer;

    public void MoveToStage()
    {
        // Centers on the map controller's end point with the 0.75 s cubic ease.
        m_center_stage_camera_manager.Start(m_map_controller.EndPointPosition, CenterStageCameraManager.Easing.EaseOutCubic);
    }

    public void MoveToSideStage()
    {
        var t = m_map_controller.GetStageTransform(Model.GameInfo.GetNextSideStage());
        // Nothing happens when no transform exists for the next side stage.
        if(t == null)
            return;

        m_center_stage_camera_manager.Start(t.localPosition, CenterStageCameraManager.Easing.EaseOutCubic);
    }

    void UpdateZoomAndScroll()
    {
        // Pinch zoom runs only when both touches moved this frame.
        if (Input.touchCount == 2)
        {
            UnityEngine.Touch t0 = Input.GetTouch(0);
            UnityEngine.Touch t1 = Input.GetTouch(1);

            if (t0.phase == TouchPhase.Moved && t1.phase == TouchPhase.Moved)
            {
                Vector2 before = t0.position - t1.position;
                // "before" actually holds the current finger separation, and "current" holds the
                // separation one frame earlier, found by subtracting the deltas. Fingers moving
                // apart give a positive offset; for example, 200 px growing to 210 px gives 10
                // times the sensitivity.
                Vector2 current = before - (t0.deltaPosition - t1.deltaPosition);

                float offset = before.magnitude - current.magnitude;
                float zoom = offset * TempVariable.SET_4.m_zoom_sensitivity;
                Zoom(zoom);
            }
        }
        
        // With fewer than two fingers, zoom drifts back into the range 0.333 to 1 by a factor of
        // (1 + 0.6 * dt) per frame, about 1% at 60 fps.
        if(Input.touchCount < 2)
        {
            const float ms_zoom_distance = 0.333f;
            const float ms_move_coefficient = 0.6f;

            float scrollspeed = ms_move_coefficient * Time.deltaTime;

            if(m_map_controller.zoom < ms_zoom_distance)
                Zoom(scrollspeed);
            else if(m_map_controller.zoom > 1)
                Zoom(-scrollspeed);
        }

        // Applies this frame's share of the fling; this MoveCamera call is also what ticks the
        // three camera helpers each frame.
        Vector2 vec = CalculateCurrentScrollVelocity() * Time.deltaTime;
        MoveCamera(vec);
    }

	void RecordDrag(Vector2 v)
	{
		// The history holds at most m_max_history entries, and the oldest entry is dropped first.
		if (m_touch_history.Count >= TempVariable.SET_4.m_max_history)
			m_touch_history.RemoveAt(0);

		var t = new Touch();
		t.timestamp = Time.timeSinceLevelLoad;
		t.value = v;
		m_touch_history.Add(t);

		// The running sum of drag deltas is what the tap test compares with the scroll gap.
		m_last_touch_position += v;
	}

	Vector2 m_last_touch_position = Vector2.zero;
	/// <summary>
	/// Sums the deltas recorded within the averaging window and divides by the time since the
	/// oldest of them. For example, deltas of 10 and 20 recorded 0.1 s and 0.05 s ago give 30 / 0.1
	/// = 300 units per second. With no entries in the window, diff is 0 and the result is zero.
	/// </summary>
	Vector2 CalculateLastDragVelocity()
	{
		Vector2 v = Vector2.zero;
		float now = Time.timeSinceLevelLoad;
		float history_min_time = now - TempVariable.SET_4.m_average_duration;
		float history_max_time = now;

		for (int i = 0; i < m_touch_history.Count; ++i)
		{
			if (m_touch_history[i].timestamp > history_min_time)
			{
				v += m_touch_history[i].value;

				if (m_touch_history[i].timestamp < history_max_time)
					history_max_time = m_touch_history[i].timestamp;
			}
		}

		float diff = now - history_max_time;
		if (diff > 0)
			v /= diff; // stop the screen if leave finger for a while and scroll slowly

		return v;
	}

	/// <summary>
	/// Ticks the helpers, converts the delta into zoom-scaled pixel coordinates, clamps to the hard
	/// limits, and, while no finger is down, springs back toward the soft limits.
	/// </summary>
	public void MoveCamera(Vector2 delta)
	{
        m_vehicle_camera_manager.Update();
        m_center_stage_camera_manager.Update();
        m_camera_zoom_manager.Update();
		
        // The screen delta is scaled by inverseZoom, so one finger pixel moves a matching amount
        // of map at any zoom.
        delta *= m_map_controller.inverseZoom;

		Vector2 camera_pos = m_map_controller.UnitToPixelCoord(m_map_root.localPosition);
        
		camera_pos.x += delta.x;
		camera_pos.y += delta.y;

		camera_pos.x = Mathf.Clamp(camera_pos.x, m_virtual_leftbottom.x, m_virtual_righttop.x);
		camera_pos.y = Mathf.Clamp(camera_pos.y, m_virtual_leftbottom.y, m_virtual_righttop.y);

        if(!m_is_touching) {
            if(camera_pos.x < m_real_lefttop.x) {
                // Pulls back in proportion to the overshoot; for example, 50 px past the limit
                // with power 5 and dt 0.02 moves 5 px back. The fling on that axis is also halved
                // each frame.
                camera_pos.x -= (camera_pos.x - m_real_lefttop.x) * TempVariable.SET_4.m_scroll_bounceback_power * Time.deltaTime;
                m_finger_velocity.x *= 0.5f;
            }
            if(m_real_rightbottom.x < camera_pos.x) {
                camera_pos.x -= (camera_pos.x - m_real_rightbottom.x) * TempVariable.SET_4.m_scroll_bounceback_power * Time.deltaTime;
                m_finger_velocity.x *= 0.5f;
            }
            if(camera_pos.y < m_real_lefttop.y) {
                camera_pos.y -= (camera_pos.y - m_real_lefttop.y) * TempVariable.SET_4.m_scroll_bounceback_power * Time.deltaTime;
                m_finger_velocity.y *= 0.5f;
            }
            if(m_real_rightbottom.y < camera_pos.y) {
                camera_pos.y -= (camera_pos.y - m_real_rightbottom.y) * TempVariable.SET_4.m_scroll_bounceback_power * Time.deltaTime;
                m_finger_velocity.y *= 0.5f;
            }
        }

		Vector2 unit = m_map_controller.PixelToUnitCoord(camera_pos);
		// Only x and y are written; z keeps the camera depth.
		m_map_root.localPosition = new Vector3(unit.x, unit.y, m_map_root.localPosition.z);
	}

	void Zoom(float amount)
	{
		// Zoom is multiplicative; an amount of 0.1 multiplies zoom by 1.1 before the clamp to the
		// range 0.3 to 1.2.
		amount = 1 + amount;
		m_map_controller.zoom = Mathf.Clamp(m_map_controller.zoom * amount, ms_zoom_in_scale, ms_zoom_out_scale);

		// Re-clamps the position, because the scroll limits depend on the new zoom.
		MoveCamera(Vector2.zero);
	}

	void MoveCameraTo(Vector2 destination)
	{
		Vector2 unit = m_map_controller.PixelToUnitCoord(destination);
		// Places the camera directly, then re-clamps it into the scroll limits through MoveCamera.
		m_map_root.localPosition = new Vector3(unit.x, unit.y, m_map_root.localPosition.z);

		MoveCamera(Vector2.zero);
	}

    float InterpolateFunction(float f)
    {
        // Cubic ease-out for f in 0..1; 0.5 maps to 0.875.
        return Mathf.Pow(f - 1, 3) + 1;
    }

	/// <summary>
	/// Returns the fling velocity for this frame: the change in eased position from the previous
	/// frame to now, divided by dt. The total travel over the window therefore equals
	/// m_finger_velocity times the duration, and most of it happens early.
	/// </summary>
	Vector2 CalculateCurrentScrollVelocity()
	{
		float duration = m_stop_scroll_timer - m_last_leftbutton_up_time;
		if(duration <= 0)
			return Vector2.zero;

		float now = Time.timeSinceLevelLoad;
		// Fraction of the fling window elapsed; once both this and the previous frame's fraction
		// reach 1, the two positions match and the velocity is zero.
		float time_factor = (now - m_last_leftbutton_up_time) / duration;
		time_factor = Mathf.Clamp01(time_factor );

		float before_time = Time.timeSinceLevelLoad - Time.deltaTime;
		float before_time_factor = (before_time - m_last_leftbutton_up_time) / duration;
		before_time_factor = Mathf.Clamp01(before_time_factor );

		// For example, a fling velocity of 600 and a 0.5 s window give a total travel of 300.
		Vector2 length = m_finger_velocity * duration;
		Vector2 before_target_position = InterpolateFunction(before_time_factor) * length;
		Vector2 target_position = InterpolateFunction(time_factor) * length;

		// Guards against dividing by zero on a frame with no elapsed time.
		if(Time.deltaTime <= 0f)
			return Vector2.zero;
		Vector2 distance_flow = (target_position - before_target_position) / Time.deltaTime;

		return distance_flow;
	}

	/// <summary>
	/// Cubic ease-in-out for time in 0..1, split at 0.5; for example, time 0.25 gives 0.0625 of the
	/// change.
	/// </summary>
	Vector2 EaseInOutCubic(Vector2 begin, Vector2 end, float time )
	{
		time /= 0.5f;
		
		var change = end - begin;

		if(time < 1f)
		{
			return change/2 * time * time * time + begin;
		}
		
		time -= 2;
		return change/2 * ( time * time * time + 2) + begin;
	}

	void UpdateMapIndicator(bool forcely = false)
	{
        // Skipped unless forced, a finger is down, or the fling window has not yet ended.
        if(!forcely && !m_is_touching && m_stop_scroll_timer - Time.time <= 0)
            return;

        var center = GetViewportMyStage();
        
        // A positive cached nearest-stage number hides the indicator; otherwise it is shown, with
        // a scale pop when it appears.
        if(m_cache_near_stage_number > 0)
        {
            if(m_where_amI_prefab.activeSelf == true)
                m_where_amI_prefab.SetActive(false);
        }
        else
        {
            if(m_where_amI_prefab.activeSelf == false) {
                m_where_amI_prefab.SetActive(true);
                
                m_airplane_tween_scale.ResetToBeginning();
                m_airplane_tween_scale.PlayForward();
            }

            Vector2 cpoint = GetViewportWhereAmI();

            // The angle from the indicator toward the player's stage, measured from vertical, is
            // turned into degrees; the z rotation works out to the negated angle. A target
            // straight above gives 0.
            float ang = Mathf.Atan2(center.x - 0.5f, center.y - cpoint.y);
            float angle4 = 180 + ang * 180 / Mathf.PI;

            Vector3 angles = m_rotate_object.localEulerAngles;
            angles.z = 180 - angle4;

            m_rotate_object.localEulerAngles = angles;
        }
	}

	UnityEngine.Vector2 GetViewportMyStage()
	{
		var trans = m_map_controller.GetStageTransform(Model.GameInfo.NextStage);
        int number = Model.GameInfo.NextStage;

        // When the previous stage has a ticket point that has not been passed, that ticket point
        // is the player's position instead of the next stage.
        if(number > 1) // Some ticketing stage needs the location of its ticket point
        {
            number -= 1;
            var stage = m_map_controller.GetStage(number);
            if(stage.Setup.hasTicketPoint && !Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(number)) {
                MapTicketPointSetup ticket = stage.Root.gameObject.GetComponentInChildren<MapTicketPointSetup>();

                if(ticket) {
                    trans = ticket.transform;
                }
            }
        }

        // Projected through the map camera, while the indicator is projected through the UI
        // camera, so the two are compared in viewport space.
        Vector2 play = m_map_camera.camera.WorldToViewportPoint(trans.position);

		return play;
	}

	UnityEngine.Vector2 GetViewportWhereAmI()
	{
		Vector2 play = (Vector2)UICamera.mainCamera.WorldToViewportPoint(
			m_position_of_where_amI.position);

		return play;
	}

	UnityEngine.Vector2 GetViewportSEAsia()
	{
        // Below the side-stage start index, there is no side stage to project, and (0, 0) is
        // returned.
        if(m_cache_near_stage_number < GameData.SideStageStartIndex)
			return Vector2.zero;

		Transform trans = m_map_controller.GetStageTransform(m_cache_near_stage_number);
		return m_map_camera.camera.WorldToViewportPoint(trans.position);
	}

	float GetRealScreenWidth()
	{
		// Computed once and cached: the screen width scaled to a height of 1280; for example,
		// 1080x1920 gives 720.
		if(m_real_screen_width <= 0)
		{
			float ratio = 1280f / Screen.height;
			
			m_real_screen_width = Screen.width * ratio;
		}

		return m_real_screen_width;
	}

	float m_real_screen_width = 0;

	[Handler]
	public void Handler_LockStageButton(LockStageButton message)
    {
        ++m_lock_stage;
    }

    [Handler]
    public void Handler_UnlockStageButton(UnlockStageButton message)
    {
        // Not clamped: the count can go negative, only a warning is logged, and a negative count
        // still lets taps through because the tap test allows zero or below.
        --m_lock_stage;
        if(m_lock_stage < 0) {
            Debug.LogWarning("-=-=-=-=-  Unlock Error!!!!!! " + m_lock_stage);
        }
    }

    void ShowShopEvent()
    {
        // Once shown, the visible flag stays true in this class, so later calls return here and
        // the tooltip appears at most once.
        if(m_shop_event_is_visible == true)
            return;

        if(!m_login_controller.IsLoggedIn)
            return;
            
        // No tooltip appears unless the server provides a "ShopButtonTooltip" event.
        var touch_events = Model.ServerInfo.FindEvent("ShopButtonTooltip");
        if(touch_events == null)
            return;

        m_shop_event_sprite.SetActive(true);

        var sprite = m_shop_event_sprite.GetComponent<UISprite>();
        var text = m_shop_event_sprite.GetChildByName("Text").GetComponent<UILabel>();
        var arrow = m_shop_event_sprite.GetChildByName("Arrow").GetComponent<UISprite>();

        // Alphas are reset to 1 in case an earlier fade left them transparent.
        sprite.alpha = 1;
        text.alpha = 1;
        arrow.alpha = 1;

        // The tooltip stays fully visible for 5 s, fades out over 0.333 s and is then deactivated.
        var alpha = TweenAlpha.Begin(m_shop_event_sprite, ms_time_of_shopevent_view_second, 1);
        alpha.delay = ms_time_of_show_shopevent;
        alpha.from = 1.0f;
        alpha.to = 0.0f;

        EventDelegate.Add(alpha.onFinished, delegate() {
            m_shop_event_sprite.SetActive(false);
        }, true);

        text.text = touch_events.Message;
        m_shop_event_is_visible = true;
    }

    Transform GetPressedMapButton()
    {
        // Casts a ray from the current UI touch position through the map camera, up to 30 units,
        // against the Map layer only; null means nothing was hit.
        Vector2 cursor_position = UICamera.currentTouch.pos;
        Ray ray = m_map_camera.ScreenCamera.ScreenPointToRay(cursor_position);

        RaycastHit hit_info;
        if(Physics.Raycast(ray, out hit_info, 30f, m_map_layer))
            return hit_info.transform;

        return null;
    }
}
