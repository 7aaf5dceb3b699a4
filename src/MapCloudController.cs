/*
 * Spawns, drifts and recycles cloud sprites on the map layer as the map camera pans and zooms.
 * Each Update runs UpdateCloud, which compares the camera's world rectangle with the one kept from
 * the last frame and estimates the strip of newly exposed area. For each of the three cloud kinds
 * it spawns a random number of groups in that strip; CreateCloudGroup builds each group from
 * clouds that CreateCloud takes from a per-kind pool. Every live cloud then drifts, and a cloud is
 * deactivated and pooled again once it leaves a widened camera rectangle. OnRegistered must run
 * before the first UpdateCloud so the per-kind lists and the previous rectangle exist.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

public class MapCloudController : Module
{
    /// <summary>
    /// Scales the pixel sizes of the cloud art into world units for CLOUD_BOUND_SIZE.
    /// </summary>
    private const float PIXEL_SIZE = 0.00078125f;
    private const int CLOUD_KIND_COUNT = 3;
    /// <summary>
    /// Together with MAX_RATIO, the range of the random factor applied to a cloud's bounds diagonal
    /// to get its distance from the group's first cloud.
    /// </summary>
    private const float MIN_RATIO = 0.4f;   // 일정 간격 이상으로 인접해 있어야 보기 좋음
    private const float MAX_RATIO = 0.7f;   // 일정 간격 이하로 인접해 있어야 보기 좋음
    /// <summary>
    /// With DEPTH_PER_Y, turns a cloud's x and y into its z, so z grows with y and more weakly with
    /// x.
    /// </summary>
    private const float DEPTH_PER_X = 0.033333335f;
    private const float DEPTH_PER_Y = 0.044444446f;
    /// <summary>
    /// Scales the per-cloud drift correction that UpdateCloud applies on frames where the zoom
    /// changed.
    /// </summary>
    private const float COMPANSATE = 0.5f;

    /// <summary>
    /// A pooled cloud; UpdateCloud moves it through Transform.
    /// </summary>
    private class Cloud
    {
        public Transform Transform;
        public tk2dSprite Sprite;
    }

    /// <summary>
    /// Clouds created together, with a box around them in CloudLayer-local coordinates.
    /// </summary>
    private class CloudGroup
    {
        public Bounds BoundingBox = new Bounds();
        public List<Cloud> Clouds = new List<Cloud>();
    }

    /// <summary>
    /// Indexed by cloud kind, like CLOUD_BOUND_SIZE, CLOUD_TRY_MIN, CLOUD_TRY_MAX,
    /// CLOUD_AREA_DIVIDER and both per-kind lists; all must have CLOUD_KIND_COUNT entries.
    /// </summary>
    private static readonly string[] CLOUD_RESNAME_PATTERN = {
        "Cloud01_Prefab",
        "Cloud02_Prefab",
        "RainCloud01_Prefab",
    };

    private static readonly Vector2[] CLOUD_BOUND_SIZE = {
        new Vector2(173f * PIXEL_SIZE, 172f * PIXEL_SIZE),
        new Vector2(387f * PIXEL_SIZE, 236f * PIXEL_SIZE),
        new Vector2(387f * PIXEL_SIZE, 236f * PIXEL_SIZE),
    };

    /// <summary>
    /// Inclusive range of clouds per group: kind 0 gets 1 to 4, kind 1 exactly 1, kind 2 from 2 to
    /// 5.
    /// </summary>
    private static readonly int[] CLOUD_TRY_MIN = {
         1,
         1,
         2,
    };

    private static readonly int[] CLOUD_TRY_MAX = {
        4,
        1,
        5,
    };

    /// <summary>
    /// Half of 1.4 times the widest cloud: with widths 173, 387 and 387 pixels this is 270.9
    /// pixels' worth of world units.
    /// </summary>
    private static readonly float BOUND_MARGIN_X = 1.4f * Mathf.Max(CLOUD_BOUND_SIZE[0].x, CLOUD_BOUND_SIZE[1].x, CLOUD_BOUND_SIZE[2].x) * .5f;
    private static readonly float BOUND_MARGIN_Y = 1.4f * Mathf.Max(CLOUD_BOUND_SIZE[0].y, CLOUD_BOUND_SIZE[1].y, CLOUD_BOUND_SIZE[2].y) * .5f;
    private static readonly Vector3 CLOUD_MOVE_SPEED = new Vector3(0.1f, 0f, 0f); // 타일 / 초
    /// <summary>
    /// Exposed area per spawned group of each kind; a smaller divider spawns more groups, so kind 1
    /// is the most frequent.
    /// </summary>
    private readonly float[] CLOUD_AREA_DIVIDER = new float[] {
        2.44140625f,
        0.6103515625f,
        15.2587890625f,
    };

    [Melvezo.SceneInjection("MapRoot", "tk2dCamera")]
    private tk2dCamera MapCamera;
    [Melvezo.SceneInjection("MapRoot", "CloudLayer")]
    private Transform CloudLayer;
    /// <summary>
    /// Previous frame's rectangle as (left, bottom, right, top).
    /// </summary>
    private Vector4 old_camera_bounds_;
    private float old_cam_zoom_;
    /// <summary>
    /// Inactive clouds per kind, waiting for reuse by CreateCloud.
    /// </summary>
    private List<List<Cloud>> cloud_pools = new List<List<Cloud>>();
    /// <summary>
    /// Active clouds per kind, tracked one by one rather than by group.
    /// </summary>
    private List<List<Cloud>> existing_cloud_collections_ = new List<List<Cloud>>();

    /// <summary>
    /// Reused by every CreateCloudGroup call, so a returned group is only valid until the next
    /// call.
    /// </summary>
    private CloudGroup tmp_cloud_group_ = new CloudGroup();
    /// <summary>
    /// Clouds to retire are gathered here first so the active list is not changed while it is being
    /// walked by index.
    /// </summary>
    private List<Cloud> tmp_cloud_list_ = new List<Cloud>();
    private Vector3[] corners = new Vector3[4];
    /// <summary>
    /// Writes the viewport corners bottom-left, top-left, top-right, bottom-right at mid clip depth
    /// into the shared buffer and returns that same array; entries 0 and 2 give the rectangle's min
    /// and max.
    /// </summary>
    private Vector3[] GetWorldCorners(Camera camera)
    {
        var corners = this.corners;

        var z = Mathf.Lerp(camera.nearClipPlane, camera.farClipPlane, 0.5f);
        corners[0] = camera.ViewportToWorldPoint(new Vector3(0f, 0f, z));
        corners[1] = camera.ViewportToWorldPoint(new Vector3(0f, 1f, z));
        corners[2] = camera.ViewportToWorldPoint(new Vector3(1f, 1f, z));
        corners[3] = camera.ViewportToWorldPoint(new Vector3(1f, 0f, z));

        return corners;
    }
    /// <summary>
    /// Creates one pool and one active list per kind and records the starting rectangle and zoom,
    /// so the first UpdateCloud measures motion from the real initial view instead of from zero.
    /// </summary>
    public override void OnRegistered()
    {
        for(int i = 0; i < CLOUD_RESNAME_PATTERN.Length; i++)
        {
            cloud_pools.Add(new List<Cloud>());
            existing_cloud_collections_.Add(new List<Cloud>());
        }
        corners = GetWorldCorners(this.MapCamera.camera);
        old_camera_bounds_ = new Vector4(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        old_cam_zoom_ = MapCamera.zoomFactor;
    }

    /// <summary>
    /// Turns the whole cloud layer on or off following the event's isVisible flag.
    /// </summary>
    [Melvezo.Handler("Map")]
    public void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed evt)
    {
        CloudLayer.gameObject.SetActive(evt.isVisible);
    }
    /// <summary>
    /// Places trial clouds around a first cloud at the local origin. Each next cloud turns the
    /// angle by 66.6% to 100% of 360/(trial−1) degrees and sits 0.4 to 0.7 bounds diagonals away,
    /// e.g. trial 3 turns 79.9° to 120° per step. With trial 1 only the first cloud is made, so
    /// trial−1 is never used as a divisor.
    /// </summary>
    private CloudGroup CreateCloudGroup(int kind, int trial)
    {
        var g = tmp_cloud_group_;
        g.BoundingBox = new Bounds();
        g.Clouds.Clear();
        float angle = 0f;
        float length = 0f;
        const float RANDOMNESS = 0.666f;
        const float Y_DEPTH_ORDER_STRENGTH = 0.1f;
        for (int j = 0; j < trial; ++j)
        {
            var c = CreateCloud(kind, CloudLayer);
            if (j == 0)
                angle = 0;
            else
                angle += UnityEngine.Random.Range(360f / (trial - 1) * RANDOMNESS, 360f / (trial - 1) * 1f) * Mathf.Deg2Rad;

            if (j == 0)
                length = 0;
            else
                length = c.Transform.renderer.bounds.size.magnitude * UnityEngine.Random.Range(MIN_RATIO, MAX_RATIO);

            float cx = Mathf.Cos(angle) * length;
            // The y offset is scaled by the cloud's height-to-width ratio so the spread follows
            // the cloud's shape.
            float cy = Mathf.Sin(angle) * length * c.Transform.renderer.bounds.size.y / c.Transform.renderer.bounds.size.x;
            // Same depth rule as the spawn position in UpdateCloud, shrunk tenfold, so clouds
            // within a group differ only slightly in z.
            float cz = (DEPTH_PER_Y * cy + DEPTH_PER_X * cx * Y_DEPTH_ORDER_STRENGTH - 1.2f) * 0.1f;
            c.Transform.localPosition = new Vector3(cx, cy, cz);
            Bounds cloudBounds = c.Transform.renderer.bounds;
            // Keeps the world-space size of the renderer bounds but centres them on the local
            // position, so the group box is in CloudLayer-local terms.
            cloudBounds.center = c.Transform.localPosition;
            g.BoundingBox.Encapsulate(cloudBounds);
            g.Clouds.Add(c);
        }
        return g;
    }

    // 구름 생성 함수
    private Cloud CreateCloud(int kind, Transform parent)
    {
        // Kinds at or past CLOUD_KIND_COUNT produce null.
        if (kind >= CLOUD_KIND_COUNT)
        {
            return null;    // 종류가 더 있으면 범위를 벗어남
        }

        // Takes the pool's last entry so removal shifts nothing, and reactivates it because
        // retired clouds were deactivated.
        if (cloud_pools[kind].Count > 0)    // 남은 재고가 있으면
        {
            var c = cloud_pools[kind][cloud_pools[kind].Count - 1];
            cloud_pools[kind].RemoveAt(cloud_pools[kind].Count - 1);    // 재고에서 찾은 뒤 재고에서 삭제
            c.Transform.gameObject.SetActive(true);
            c.Transform.parent = parent;    // parent의 자식으로 넣음
            return c;   // 생산
        }

        // With an empty pool, a new object is made from the kind's resource name; CreateCloudGroup
        // sets its position afterwards.
        GameObject cloudObj = Repository.Instantiate(CLOUD_RESNAME_PATTERN[kind]);
        var cloud = new Cloud()
        {
            Transform = cloudObj.transform,
            Sprite = cloudObj.GetComponent<tk2dSprite>(),
        };
        cloud.Transform.parent = parent;
        return cloud;
    }
    /// <summary>
    /// Skipped frames keep the stored rectangle, so edge motion is measured against the last frame
    /// that ran.
    /// </summary>
    private void UpdateCloud()
    {
        // 구름 업데이트 함수

        // 0. 스테이지 맵 스크롤에 따른 구름 이동
        corners = GetWorldCorners(this.MapCamera.camera);
        Vector4 camera_bounds = new Vector4(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
        // Camera edge velocity in units per second. A zero deltaTime frame is skipped so the
        // camera motion is carried into the next running frame.
        if (Time.deltaTime <= 0f)
            return;
        // Per-edge velocity; e.g. a pan 0.2 units right in a 0.02 s frame gives 10 units/s in x
        // and z, while zooming out makes x and y negative and z and w positive.
        Vector4 delta_bounds = (camera_bounds - old_camera_bounds_) / Time.deltaTime;
        Bounds b;
        b = new Bounds();
        // The visible rectangle with z from −1 to 1, so intersection tests depend only on x and y;
        // its size also scales the zoom correction.
        b.min = new Vector3(camera_bounds.x, camera_bounds.y, -1f);
        b.max = new Vector3(camera_bounds.z, camera_bounds.w, +1f);
        Bounds b_wide;
        b_wide = new Bounds();
        // A band around the view inside which clouds stay alive.
        b_wide.min = new Vector3(camera_bounds.x - BOUND_MARGIN_X, camera_bounds.y - BOUND_MARGIN_Y, -1f);
        b_wide.max = new Vector3(camera_bounds.z + BOUND_MARGIN_X, camera_bounds.w + BOUND_MARGIN_Y, +1f);
        // 뷰포트의 리프레이밍 방향
        float x_frame_l = (-CLOUD_MOVE_SPEED.x + delta_bounds.x) * Time.deltaTime;
        float y_frame_b = (-CLOUD_MOVE_SPEED.y + delta_bounds.y) * Time.deltaTime;
        float x_frame_r = (-CLOUD_MOVE_SPEED.x + delta_bounds.z) * Time.deltaTime;
        float y_frame_t = (-CLOUD_MOVE_SPEED.y + delta_bounds.w) * Time.deltaTime;

        // 구름을 그리지 말아야할 범위 면적 찾기
        float unseen_width = old_camera_bounds_.z - old_camera_bounds_.x;
        float unseen_height = old_camera_bounds_.w - old_camera_bounds_.y;
        float unseen_left = Mathf.Min(0f, x_frame_l);
        float unseen_bottom = Mathf.Min(0f, y_frame_b);
        float unseen_right = unseen_width + Mathf.Max(0f, x_frame_r);
        float unseen_top = unseen_height + Mathf.Max(0f, y_frame_t);
        float spawn_area = (unseen_right - unseen_left) * (unseen_top - unseen_bottom) - (unseen_width * unseen_height);

        // 각 구름 종류별로
        for (int i = 0; i < CLOUD_KIND_COUNT; i++)
        {
            // 영역 넓이 / 종류별 구간으로 나눈 개수 = 구름 생성 횟수
            float cloud_prev_count_value = spawn_area / CLOUD_AREA_DIVIDER[i];
            // E.g. area 0.6 for kind 1 gives 0.983, so no group is sure and one appears with 98.3%
            // chance; zero area never passes the random test, so the loop below never runs with
            // both margins zero.
            int cloud_prev_count = Mathf.FloorToInt(cloud_prev_count_value);
            cloud_prev_count_value -= cloud_prev_count;
            // 나머지는 랜덤에 따라 생성/미생성
            cloud_prev_count += UnityEngine.Random.Range(0f, 1f) < cloud_prev_count_value ? 1 : 0;

            Vector3 center_move_direction = Vector3.zero;
            for (int j = 0; j < cloud_prev_count; j++)
            {
                // Total width of the left and right strips and total height of the bottom and top
                // strips.
                float margin_x = Mathf.Abs(unseen_right - unseen_width - unseen_left);
                float margin_y = Mathf.Abs(unseen_top - unseen_height - unseen_bottom);
                // Strip areas, with the corner pieces shared half and half; a side is picked with
                // probability proportional to its area, e.g. margin_x 0.1, margin_y 0 and height 6
                // always choose the horizontal case.
                float horizontal_weight = margin_x * margin_y * 0.5f + margin_x * unseen_height;
                float vertical_weight = margin_x * margin_y * 0.5f + margin_y * unseen_width;
                float xs = 0f;
                float ys = 0f;
                switch (UnityEngine.Random.Range(0f, 1f) <= horizontal_weight / (horizontal_weight + vertical_weight))
                {
                    case (true):
                        {
                            float move_x = UnityEngine.Random.Range(0f, 1f);
                            // A point across the combined horizontal margin starting at
                            // unseen_left: negative values fall in the left strip, positive ones
                            // are moved past the old width into the right strip. E.g. margins −0.1
                            // and +0.2 with move_x 0.5 give 0.05, then 8.05.
                            xs = move_x * (unseen_right - unseen_width - unseen_left) + unseen_left;
                            xs += xs > 0f ? unseen_width : 0f;
                            ys = UnityEngine.Random.Range(0f, unseen_height) +
                                move_x * (unseen_top - unseen_height - unseen_bottom);
                            center_move_direction.x = xs < 0f ? -1 : 1;
                            break;
                        }
                    case (false):
                        {
                            float move_y = UnityEngine.Random.Range(0f, 1f);
                            xs = UnityEngine.Random.Range(0f, unseen_width) +
                                move_y * (unseen_right - unseen_width - unseen_left);
                            // Same as the horizontal case along y: negative values lie below the
                            // view, positive ones above it.
                            ys = move_y * (unseen_top - unseen_height - unseen_bottom) + unseen_bottom;
                            ys += ys > 0f ? unseen_height : 0f;
                            center_move_direction.y = ys < 0f ? -1 : 1;
                            break;
                        }
                }
                int cloud_count = UnityEngine.Random.Range(CLOUD_TRY_MIN[i], CLOUD_TRY_MAX[i] + 1);
                var cloud_group = CreateCloudGroup(i, cloud_count);
                Vector3 pos = Vector3.zero;
                // Depth follows the same y and x weighting as within groups.
                pos = new Vector3(xs, ys, DEPTH_PER_Y * ys + DEPTH_PER_X * xs * 0.1f - 1.2f);
                // The offsets were relative to the view's bottom-left corner; adding that corner
                // and subtracting the layer's world position gives layer-local coordinates when
                // the layer is not rotated or scaled.
                pos += corners[0] - CloudLayer.transform.position;   // 뷰포트 포함 조건 추가
                // The push is one group-box size per axis in the chosen side's direction.
                pos += Vector3.Scale(cloud_group.BoundingBox.size, center_move_direction);    // 해상도에 상관없이 생성 범위를 넘어서는 일 없도록 추가
                foreach (Cloud c in cloud_group.Clouds)
                {
                    // Clouds already hold their offsets within the group, so adding pos keeps the
                    // group's shape.
                    c.Transform.localPosition += pos;
                }
                foreach (Cloud c in cloud_group.Clouds)
                {
                    existing_cloud_collections_[i].Add(c);    // 모인 구름들은 관리를 위해 옵셔너리에 추가
                }
            }

            tmp_cloud_list_.Clear();
            for (int j = 0; j < existing_cloud_collections_[i].Count; j++)
            {
                Cloud c = existing_cloud_collections_[i][j];
                Vector3 offset_from_center = (c.Transform.localPosition - MapCamera.transform.localPosition);
                Vector3 move_speed = CLOUD_MOVE_SPEED;
                // On zoom frames each cloud moves against the velocity of the edge on its side,
                // scaled by its distance from the camera over half the view size; e.g. view width
                // 8, cloud 2 right, right edge at 1/s gives 0.1 − 1 × 0.5 × 2/4 = −0.15.
                if (old_cam_zoom_ != MapCamera.zoomFactor)    // 줌 변화 시 튀는 편차 줄여주기 위해 만들어짐
                {
                    if (offset_from_center.x < 0f)
                        move_speed.x -= delta_bounds.x * COMPANSATE *
                            Mathf.Abs(offset_from_center.x) / (b.size.x * 0.5f);
                    else
                        move_speed.x -= delta_bounds.z * COMPANSATE *
                            Mathf.Abs(offset_from_center.x) / (b.size.x * 0.5f);

                    if (offset_from_center.y < 0f)
                        move_speed.y -= delta_bounds.y * COMPANSATE *
                            Mathf.Abs(offset_from_center.y) / (b.size.y * 0.5f);
                    else
                        move_speed.y -= delta_bounds.w * COMPANSATE *
                            Mathf.Abs(offset_from_center.y) / (b.size.y * 0.5f);
                }
                else
                {
                    // Otherwise a pan of 2 units/s to the right gives 0.1 − 1 = −0.9 units/s.
                    move_speed.x -= delta_bounds.x * 0.5f;
                    move_speed.y -= delta_bounds.y * 0.5f;
                }

                c.Transform.localPosition += move_speed * Time.deltaTime;
                Bounds cBound = c.Transform.renderer.bounds;
                // Flattens z to match b_wide and doubles the extents, so a cloud is kept until a
                // box twice its size around its centre no longer touches b_wide.
                cBound.min = new Vector3(cBound.min.x, cBound.min.y, -1f);
                cBound.max = new Vector3(cBound.max.x, cBound.max.y, +1f);
                cBound.extents *= 2f;
                if (false == b_wide.Intersects(cBound))
                {
                    // 제거
                    tmp_cloud_list_.Add(c);
                }
            }

            // Retired clouds are deactivated and pooled for CreateCloud to reuse.
            for (int j = 0; j < tmp_cloud_list_.Count; j++)
            {
                Cloud c = tmp_cloud_list_[j];
                existing_cloud_collections_[i].Remove(c);         // 기존에 모아두었던 구름 콜렉션에서 삭제
                c.Transform.gameObject.SetActive(false);
                cloud_pools[i].Add(c);
            }
        }

        old_camera_bounds_ = camera_bounds;
        old_cam_zoom_ = MapCamera.zoomFactor;
    }
    /// <summary>
    /// All cloud spawning, motion and recycling happens in UpdateCloud.
    /// </summary>
    public override void Update()
    {
        UpdateCloud();
    }
}
