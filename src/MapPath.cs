using Melvezo;
using WaterToss;
using UnityEngine;
using System;
using System.Collections.Generic;

public static class MapPath
{
    /// <summary>
    /// 포장 길의 중심 지점 마진.
    /// </summary>
    const float CIRCLE_PADDING = 0.3f;
    /// <summary>
    /// 패스 길이(unit:m).
    /// </summary>
    const float PATH_LENGHT = 1.0f;
    /// <summary>
    /// 스플라인 점간의 세분 점당 찾는 횟수.
    /// </summary>
    const int PATH_SEGMENT_COUNT = 10;
    /// <summary>
    /// 선과 선의 얼마나 보간할 것인지 설정.
    /// </summary>
    const int RAGESPLINE_SEGMENTS = 10;
    /// <summary>
    /// 티켓 포인트 꼬리 부분의 두께.
    /// </summary>
    const float TICKETPOINT_TAIL_WIDTH = 1.0f;

    public class Path
    {
        public Transform Container;
        public RageSpline Spline;
    }

    /// <summary>
    /// 맵에서 경로를 구성한다.
    /// </summary>
    /// <param name="spline">경로로 사용할 스플라인.</param>
    /// <param name="parent">경로가 배치될 부모.</param>
    /// <param name="isStatic">경로가 스태틱 되어야 하는지 설정.</param>
    /// <param name="value">스플라인 옵션 값.</param>
    public static Path MakePath(RageSpline spline, Transform parent, bool isStatic, float value)
    {
        UpdateSpline(spline, value);
        return NewPath(spline, parent, isStatic);
    }

    public static GameObject SpawnPathObject(Material material, Transform parent, string objectName)
    {
        GameObject pathObject = Helper.SpawnPooledPrefabObject("UI", "Path_Prefab", "MapController.DeployPathSegment()");
        pathObject.name = objectName;

        Transform objectTransform = pathObject.transform;
        objectTransform.parent = parent;
        objectTransform.localPosition = new Vector3(0, 0, 0.1f);
        pathObject.renderer.material = material;

        return pathObject;
    }

    /// <summary>
    /// 스플라인 저수준 점을 생성한다.
    /// </summary>
    /// <param name="curve">스플라인 점을 저장할 커브.</param>
    /// <param name="stages">작업하려는 스테이지 점들의 컨테이너.</param>
    /// <param name="from">점을 만드려는 시작 스테이지.</param>
    /// <param name="isFromTicketPoint">점을 만드려는 시작 스테이지의 티켓 포인트 점을 추가할지 설정.</param>
    /// <param name="to">점을 만드려는 종료 스테이지.</param>
    /// <param name="isToTicketPoint">점을 만드려는 종료 스테이지의 티켓 포인트 점을 추가할지 설정.</param>
    public static void CreateCurvePoint(RageCurve curve, List<MapController.Stage> stages, int from, bool isFromTicketPoint, int to, bool isToTicketPoint)
    {
        // Size is one slot per stage in from..to, plus one trailing slot when the end ticket point
        // is added. A start ticket point adds no slot: it takes index 0, and the loop then skips
        // the from stage itself.
        curve.points = new RageSplinePoint[to - from + 1 + (isToTicketPoint ? 1 : 0)];

        // 스플라인 만들기(포인트 집어넣기)
        MapController.Stage tempStage = null;
        for (int i = from; i <= to; i++) {
            // An i past the end falls back to the last stage before any indexing.
            if (i >= stages.Count) {
                tempStage = stages[stages.Count - 1];
            } else {
                tempStage = stages[i];
            }

            // 출발 스테이지의 티켓 포인트 찍기
            if (i == from && isFromTicketPoint) {
                GameObject ticketPointObject = tempStage.Root.gameObject.FindChildByName("TicketPoint", false);
                if (ticketPointObject != null) {
                    MapTicketPointSetup ticketPointSetup = ticketPointObject.GetComponent<MapTicketPointSetup>();
                    curve.points[0]= new RageSplinePoint
                    (
                        ( tempStage.Root.localPosition + ticketPointObject.transform.localPosition ) + ticketPointSetup.PathToNextStageLocation,
                        ticketPointSetup.InTangent,
                        ticketPointSetup.OutTangent,
                        TICKETPOINT_TAIL_WIDTH
                    );
                }

                // The start ticket point fills slot 0, so the loop moves on to the next stage.
                // That stage's point then lands at i - from = 1. With from == to this reads one
                // stage past the range.
                i++;
                tempStage = stages[Math.Min(i, stages.Count - 1)];
            }

            // 스테이지 지점 찍기
            curve.points[i - from] = new RageSplinePoint
            (
                ( tempStage.Root.localPosition + tempStage.Setup.PathPositionOffset ),
                tempStage.Setup.PathTipRotation, 
                tempStage.Setup.PathTailRotation,
                TICKETPOINT_TAIL_WIDTH
            );

            // 종료 스테이지의 티켓 포인트 찍기
            if (i == to && isToTicketPoint) {
                // If the end stage has no "TicketPoint" child, the last slot stays null while the
                // array still counts it.
                GameObject ticketPointObject = tempStage.Root.gameObject.FindChildByName("TicketPoint", false);
                if (ticketPointObject != null) {
                    MapTicketPointSetup ticketPointSetup = ticketPointObject.GetComponent<MapTicketPointSetup>();
                    // The index to - from + 1 is the extra slot reserved by the array size above.
                    curve.points[to - from + 1]= new RageSplinePoint
                    (
                        ( tempStage.Root.localPosition + ticketPointObject.transform.localPosition ) + ticketPointSetup.PathToNextStageLocation,
                        ticketPointSetup.InTangent, 
                        ticketPointSetup.OutTangent,
                        TICKETPOINT_TAIL_WIDTH
                    );
                }
            }
        }
    }

    /// <summary>
    /// 주머니에서 일반 스테이지에서 일반 스테이지로 갈 수 있도록 스테이지 하나로만 스플라인 곡선 만들기.
    /// </summary>
    public static void CreateCurvePointStretchSide(RageCurve curve, MapController.Stage from, MapController.Stage to)
    {
        curve.points = new RageSplinePoint[2];

        curve.points[0] = new RageSplinePoint
        (
            from.Root.localPosition + from.Setup.PathPositionOffset,
            from.Setup.PathTipRotation,
            from.Setup.PathTailRotation,
            TICKETPOINT_TAIL_WIDTH
        );

        curve.points[1] = new RageSplinePoint
        (
            to.Root.localPosition + to.Setup.PathPositionOffset,
            to.Setup.PathTipRotation,
            to.Setup.PathTailRotation,
            TICKETPOINT_TAIL_WIDTH
        );
    }

    public static bool IsAnimating(List<MapController.Stage> _stages, int limit, bool isSideStages, bool isNormalStage, bool isLastStage)
    {
        bool hasLife = false;

        if (isSideStages) // 보너스 스테이지에 의해 외길 주머니 스테이지 갯수가 변해버리는 경우.
        {
            // For side stages the path animates when the next level has a side-stage entry, or
            // when limit + 2 is still below the last cleared stage number.
            hasLife = Model.GameInfo.ReadyonlyClearedSideStages.Contains(limit + 1) || limit + 1 + 1 < Model.GameInfo.NextStage;
        }
        else if (isNormalStage && isLastStage) // 만약 출발 스테이지가 지역의 마지막 일반 스테이지이고 또한 주머니를 가지고 있다면 주머니의 마지막 인덱스를 찾아준다.
        {
            MapController.Stage tempStage = _stages[limit];
            hasLife = Model.GameInfo.ReadyonlyClearedSideStages.Contains(tempStage.StageNumber);
        }
        else
        {
            // This is true when stage index limit + 1 is at most LastClearStageNumber - 1. For
            // example, limit 3 with LastClearStageNumber 5 gives 4 <= 4, so it is true.
            hasLife = (limit + 1) <= Model.GameInfo.NextStage - 1;
        }

        return hasLife;
    }

    public static float GetAlpha(List<MapController.Stage> stages, int i, bool isSideStages, int limit, bool isSideStagesMode)
    {
        float result = 1.0f;
        // A path only fades in the mode it belongs to. Paths from the other mode stay fully
        // opaque.
        if (isSideStages != isSideStagesMode) // 모드가 다르면 알파값을 바꾸지 않는다.
        {
            return 1.0f;
        }

        int sindex = 0;
        int eindex = 0;
        if (isSideStages)
        {
            MapController.Stage tempStage = stages[i];
            int[] range = Model.Data.GetStartAndEndIndices(tempStage.StageNumber);
            if (range == null)
            {
                // A side stage with no start/end range is drawn at the faded floor alpha.
                return 0.3f;
            }

            int selectedSideStagesRangeEndIndex = range[0];
            // This keeps the last listed side stage that falls inside the range, not the largest
            // one. If none match, it stays at range[0].
            foreach (int sideStageLobbyNumber in Model.GameInfo.ReadyonlyClearedSideStages)
            {
                if (sideStageLobbyNumber >= range[0] && sideStageLobbyNumber <= range[1])
                {
                    selectedSideStagesRangeEndIndex = sideStageLobbyNumber;
                }
            }

            sindex = tempStage.StageNumber;
            eindex = selectedSideStagesRangeEndIndex;
        }
        else
        {
            sindex = i + 1;
            eindex = Model.GameInfo.NextStage - 1;
        }

        // A path up to the reached end is opaque. Past it, the path fades by distance.
        if (sindex <= eindex)
        {
            result = 1.0f;
        }
        else
        {
            float outRUnlockCounterMinAlpha = 0.3f;
            float outRUnlockCounterMaxAlpha = 0.7f;

            // 지나가고 난뒤 카운터에 따른 알파값의 강도가 낮아지도록 한다.
            result = 1.0f - Mathf.Clamp((sindex - eindex) / 10.0f, outRUnlockCounterMinAlpha, outRUnlockCounterMaxAlpha);
        }

        return result;
    }

    public static string GetName(bool isAnim, int rIndex, bool isFromTicketPoint, bool isFromSideStage, int lIndex, bool isToTicketPoint, bool isToSideStage)
    {
        // The indices become 1-based and zero-padded to three digits. For example rIndex 4 to
        // lIndex 5 from a ticket point gives "Path_005tp_006".
        string result = string.Format("Path{0}_{1:D03}{2}{3}_{4:D03}{5}{6}", 
                                      isAnim ? "Ani" : string.Empty, 
                                      rIndex + 1, 
                                      isFromTicketPoint ? "tp" : string.Empty, 
                                      isFromSideStage ? "side" : string.Empty, 
                                      lIndex + 1, 
                                      isToTicketPoint ? "tp" : string.Empty, 
                                      isToSideStage ? "side" : string.Empty
                                      );
        return result;
    }

    /// <summary>
    /// 스플라인을 갱신한다.
    /// </summary>
    /// <param name="spline">스프라인.</param>
    /// <param name="value">스플라인 옵션 값.</param>
    static void UpdateSpline(RageSpline spline, float value)
    {
        // 스플라인의 점을 찌른다.
        for (int i = 0; i < spline.GetPointCount() - 1; i++) {
            // These are normalized spline parameters of the current and next control points,
            // recomputed whenever a point is added.
            float pointIndex = (float)(i) / (float)(spline.GetPointCount() - 1);
            float nextIndex = (float)(i + 1) / (float)(spline.GetPointCount() - 1);

            Vector3 prevPosition = spline.GetPosition(i);
            Vector3 nextPosition = spline.GetPosition(i + 1);

            // Spans shorter than 0.5 units (squared length 0.25) are left unsplit.
            if ((nextPosition - prevPosition).sqrMagnitude < 0.25f) {
                continue;
            }

            float realDistance = 0.0f;
            // The arc length is approximated by summing PATH_SEGMENT_COUNT chords along the span.
            for (int k = 0; k < PATH_SEGMENT_COUNT; k++) {
                Vector3 btwPosition = spline.GetPosition((k + 1) / (float)PATH_SEGMENT_COUNT * (nextIndex - pointIndex) + pointIndex);
                realDistance += (btwPosition - prevPosition).magnitude;
                prevPosition = btwPosition;
            }

            // Length 3.2 gives count 4, so 3 points are inserted and the span is cut into 4
            // pieces.
            int count = Mathf.CeilToInt(realDistance / PATH_LENGHT);
            for (int j = 0; j < count - 1; j++) {
                // Each point is placed at 1/(count - j) of the span that remains. The index then
                // advances past the new point, and the parameters are renormalized for the larger
                // point count.
                spline.AddPoint((nextIndex - pointIndex) / (count - j) + pointIndex);

                i++;
                pointIndex = (float)(i) / (float)(spline.GetPointCount() - 1);
                nextIndex = (float)(i + 1) / (float)(spline.GetPointCount() - 1);
            }
        }

        // 스플라인 옵션
        spline.param.value = value;
        spline.segmentCount = RAGESPLINE_SEGMENTS;

        // 스플라인 새로 고침
        spline.RefreshMesh();
    }

    /// <summary>
    /// 스플라인의 설정러들을 가진 새로운 경로 인스턴스를 만든다.
    /// </summary>
    /// <param name="spline">생성될 스플라인.</param>
    /// <param name="parent">경로가 배치될 부모.</param>
    /// <param name="isStatic">경로가 스태틱 되어야 하는지 설정.</param>
    static Path NewPath(RageSpline spline, Transform parent, bool isStatic)
    {
        Path result = new Path();
        result.Container = parent;
        result.Spline = spline;
        // The flag is applied inverted: isStatic true leaves the container non-static, and false
        // marks it static.
        if( !isStatic )
        {
            result.Container.gameObject.isStatic = true;
        }
        else
        {
            result.Container.gameObject.isStatic = false;
        }

        return result;
    }
}
