/*
 * Drives the world map screen. It collects the stage markers under the injected Stages transform
 * into sorted main and side lists, groups them into regions, brightens a tile-map colour channel
 * around opened stages, lays spline paths between stages, and moves an airplane and a balloon
 * marker as progress advances. Init must run once before anything else: every query reads main
 * stages by stage number minus one, and path deployment reads the materials that PreparePath
 * creates. Later progress arrives through the message handlers and RefreshStageActiveStatus, which
 * update stages, paths and fog step by step using the prev* counters. Changes to the colour
 * channel only set NeedPreFogMap, and Update rebuilds the tile map once while the Map layer is
 * visible.
 */
using UnityEngine;

using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Parse;

using Melvezo;

using WaterToss;


/// <summary>
/// A Module that GameSystem can look up, as the static GetStageName does; the methods marked
/// [Handler] take the messages it reacts to.
/// </summary>
public class MapController : Module
{
    #region Map Coordinate Calcurations

    // pixel

    public static readonly Vector2 MapCoord_PixelMin = new Vector2(   0.0f,   0.0f);
    /// <summary>
    /// These values are multiplied by MAP_TILE_WIDTH (96) to give world pixel bounds, so they count
    /// tiles: (400, 300) becomes (38400, 28800).
    /// </summary>
    public static readonly Vector2 MapCoord_PixelMax = new Vector2( 400.0f, 300.0f);

    /// <summary>
    /// Static readonly fields initialise in textual order, so each of these must stay below the
    /// fields it reads; the constants they use are compile-time values, so the constants' position
    /// does not matter.
    /// </summary>
    public static readonly Vector2 MapCoord_WorldMin = MapCoord_PixelMin * MAP_TILE_WIDTH;
    public static readonly Vector2 MapCoord_WorldMax = MapCoord_PixelMax * MAP_TILE_WIDTH;

    public static readonly Vector2 MapCoord_WorldDelta = MapCoord_WorldMax - MapCoord_WorldMin;

    // unit

    public static readonly Vector2 MapCoord_UnitMin = new Vector2( 0, 0);
    /// <summary>
    /// Unit bounds are the world pixel span divided by MAP_TILE_SIZE: 38400 / 1280 = 30 and 28800 /
    /// 1280 = 22.5. Units are what UpdateFog takes stage localPosition values to be.
    /// </summary>
    public static readonly Vector2 MapCoord_UnitMax = MapCoord_UnitMin + MapCoord_WorldDelta / MAP_TILE_SIZE;

    public static readonly Vector2 MapCoord_UnitDelta = MapCoord_UnitMax - MapCoord_UnitMin;

    #endregion

    #region Pixel <-> Unit Converters

    public Vector2 PixelToUnitCoord(Vector2 pixel)
    {
        // Inverse of UnitToPixelCoord. With both minimums at zero it is a plain division, e.g.
        // pixel (3840, 1920) gives unit (3, 1.5).
        return (pixel - MapCoord_WorldMin) / MAP_TILE_SIZE + MapCoord_UnitMin;
    }

    public Vector2 UnitToPixelCoord(Vector2 unit)
    {
        // UpdateFog calls this with a stage's localPosition, whose z is dropped by the Vector3 to
        // Vector2 conversion; unit (3, 1.5) becomes pixel (3840, 1920).
        return (unit - MapCoord_UnitMin) * MAP_TILE_SIZE + MapCoord_WorldMin;
    }

    #endregion

    #region Constants

    /// <summary>
    /// UpdateFog also divides pixels by this width to find tile indices.
    /// </summary>
    public const float MAP_TILE_WIDTH = 96.0f; // pixel
    public const float MAP_TILE_SIZE  = 1280.0f; // pixel per unit
    public const float MAP_MIN_ZOOMS  = 13.333333f; // zoom

    private const string EFFECT_NEXT_STAGE = "Effect_Ring_NextStage_01";

    /// <summary>
    /// Number of stage indices after NextStage that IsCanDeploy links one by one; stages farther
    /// ahead are bridged in longer jumps.
    /// </summary>
    private const int PATH_DEPLOY_RANGE = 10;

    /// <summary>
    /// (-30, 30) pixels expressed in units, about (-0.023, 0.023), given to both vehicles as their
    /// Offset.
    /// </summary>
    private static readonly Vector2 MAP_VEHICLE_OFFSET = new Vector2(-30.0f, 30.0f) / MAP_TILE_SIZE;

    #endregion

    #region Color Constants

    private static readonly Color MAP_STAGE_REVEAL_COLOR = ColorEx.FromInt( 56, 123, 123); // #387B7B
    /// <summary>
    /// White minus the reveal colour, so REVEAL + FOG * alpha in UpdateFog runs, in each colour
    /// channel, from the reveal colour at alpha 0 to white at alpha 1.
    /// </summary>
    private static readonly Color MAP_STAGE_FOG_COLOR    = Color.white - MAP_STAGE_REVEAL_COLOR;

    #endregion

    #region Injected Camera

    [SceneInjection("MapRoot", "tk2dCamera")]
    private tk2dCamera MapCamera;
    public float zoom
    {
        get { return MapCamera.zoomFactor; }
        set { MapCamera.zoomFactor = value; }
    }
    public float inverseZoom { get { return 1.0f / zoom; } }

    /// <summary>
    /// Uses the same injection path as MapCamera but is bound as a Transform. SetCameraPos moves
    /// this transform.
    /// </summary>
    [SceneInjection("MapRoot", "tk2dCamera")]
    private Transform MapCameraTransform;

    #endregion

    #region Injected Grid

    [SceneInjection("MapRoot", "TileMap")]
    private tk2dTileMap MapTileMap;

    #endregion

    #region Injected Showcase

    [SceneInjection("MapRoot", "Showcase")]
    private GameObject Showcase;

    #endregion

    #region Injected Stages

    [SceneInjection("MapRoot", "Stages")]
    private Transform Stages;

    #endregion

    #region Injected TileMap

    [SceneInjection("MapRoot", "TileMap Render Data")]
    private GameObject TileMapRenderData;

    /// <summary>
    /// The renderer whose shared material gets the vignetting shader in PrepareVignetting and the
    /// default shader back in RestoreVignetting.
    /// </summary>
    [SceneInjection("MapRoot", "Tile Layer 1", "Chunk 0 0")]
    private MeshRenderer TileMapRenderer;

    [SceneInjection("MapRoot", "Vehicles")]
    private Transform Vehicles;

    #endregion

    #region Private Fields

    /// <summary>
    /// Main stages, sorted by stage number after PrepareStages. GetStage and many loops assume
    /// stage N sits at index N - 1, so the numbers are expected to run 1..Count without gaps.
    /// </summary>
    private List<Stage> MainStageList = new List<Stage>();
    /// <summary>
    /// Side stages, sorted by number. Their numbers do not map to indices, so they are searched by
    /// value.
    /// </summary>
    private List<Stage> SideStageList = new List<Stage>();

    /// <summary>
    /// Highest main stage number already refreshed; RefreshMainStages starts from here. PrepareFog
    /// sets it first.
    /// </summary>
    private int prevStageCount = 0;
    /// <summary>
    /// Length of the cleared side stage list at the last RefreshSideStages call.
    /// </summary>
    private int prevStageCount2 = 0;
    private int prevStageCount3 = 0;

    /// <summary>
    /// Live path segments. The public DeployPath moves them into a reuse pool before each redeploy.
    /// </summary>
    private List<MapPath.Path> MapPathList = new List<MapPath.Path>();

    /// <summary>
    /// Copies owned by this controller. UpdatePath scrolls the texture offset of the animated ones
    /// only.
    /// </summary>
    private List<Material> MapPathMaterialList_Static = new List<Material>();
    private List<Material> MapPathMaterialList_Animated = new List<Material>();

    /// <summary>
    /// Set whenever the tile-map colour channel changes. Update consumes it with one ForceBuild, so
    /// several changes in one frame cost a single rebuild.
    /// </summary>
    private bool NeedPreFogMap = false;

    /// <summary>
    /// Makes Init do its setup once, whichever of OnRegistered or the PrepareSync handler calls it
    /// first.
    /// </summary>
    private bool MapPrepared = false;

    /// <summary>
    /// The single next-stage ring effect; UpdateParticles destroys it before creating another.
    /// </summary>
    private ParticleSystem currentStageEffect;

    private MapInfoController InfoController;
    private MapFriendController FriendController;

    /// <summary>
    /// Seconds accumulated since the animated path textures last moved; UpdatePath resets it when
    /// it applies a step.
    /// </summary>
    private float BGOffsetX = 0;

    /// <summary>
    /// One entry per run of consecutive stages that map to the same region table row, main ones
    /// first, then side ones; RegionIndex is the entry's position in this list.
    /// </summary>
    private List<Region> RegionList = new List<Region>();

    private MapVehicle airplaneVehicle;
    public MapVehicle AirplaneVehicle
    {
        get { return airplaneVehicle; }
        set { airplaneVehicle = value; }
    }

    private MapVehicle balloonVehicle;
    public MapVehicle BalloonVehicle
    {
        get { return balloonVehicle; }
        set { balloonVehicle = value; }
    }

    #endregion

    #region Constructor/Destructor

    public MapController()
        : base()
    {

    }

    #endregion

    #region Property

    public List<Region> RegionListProp
    {
        get { return RegionList; }
    }

    /// <summary>
    /// The airplane's proper location. maxOpenStage is the last cleared stage (NextStage - 1). If
    /// that stage has a ticket point whose ticket is not passed, the location is that ticket point.
    /// Otherwise it is NextStage, capped at MaximumPlayableStageCount - 1, so the last main stage
    /// is never the location. Example: NextStage 5 and stage 4 with an unpassed ticket give (4,
    /// true); once the ticket is passed they give (5, false). The index maxOpenStage - 1 requires
    /// maxOpenStage to be no more than the main stage count.
    /// </summary>
    public MapVehicle.StageLocate CurrentLocationStage
    {
        get
        {
            int maxOpenStage = Model.GameInfo.NextStage - 1;
            if (maxOpenStage >= 1 && MainStageList[maxOpenStage - 1].Setup.hasTicketPoint)
            {
                if (Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(maxOpenStage) == true)
                {
                    int currentMaxOpenStage = Math.Min(Model.GameInfo.MaximumPlayableStageCount - 1, Model.GameInfo.NextStage);
                    return new MapVehicle.StageLocate(currentMaxOpenStage, false);
                }
                return new MapVehicle.StageLocate(maxOpenStage, true);
            }
            int nextMaxOpenStage = Math.Min(Model.GameInfo.MaximumPlayableStageCount - 1, Model.GameInfo.NextStage);
            return new MapVehicle.StageLocate(nextMaxOpenStage, false);
        }
    }

    /// <summary>
    /// World position of the current location: the stage root's world position, plus the
    /// TicketPoint child's localPosition when the location is a ticket point. The stage must exist.
    /// UpdateParticles uses this when nothing is cleared yet.
    /// </summary>
    public Vector3 EndPointLocation
    {
        get
        {
            if (CurrentLocationStage.HasTicketPoint)
            {
                Stage stage = GetStage(CurrentLocationStage.Stage);
                Transform ticketPointTransform = stage.Root.FindChildByName("TicketPoint");
                return stage.Root.position + ticketPointTransform.transform.localPosition;
            }
            else
            {
                return GetStageTransform(CurrentLocationStage.Stage).position;
            }
        }
    }

    /// <summary>
    /// The same point as EndPointLocation, but in the local space of the Stages parent, since stage
    /// roots are its direct children. Returns Vector3.zero when the stage is missing.
    /// </summary>
    public Vector3 EndPointPosition
    {
        get
        {
            if (CurrentLocationStage.HasTicketPoint)
            {
                Stage stage = GetStage(CurrentLocationStage.Stage);
                if (stage == null)
                {
                    return Vector3.zero;
                }
                Transform ticketPointTransform = stage.Root.FindChildByName("TicketPoint");
                return stage.Root.localPosition + ticketPointTransform.transform.localPosition;
            }
            else
            {
                Transform stage = GetStageTransform(CurrentLocationStage.Stage);
                if (stage == null)
                {
                    return Vector3.zero;
                }
                return stage.localPosition;
            }
        }
    }

    /// <summary>
    /// Both module getters look the module up on first use and cache it. While the lookup returns
    /// null it is retried on every access, so callers must accept null, as UpdateStageState does
    /// for Friend.
    /// </summary>
    private MapInfoController Infomation
    {
        get
        {
            if (InfoController == null)
            {
                InfoController = GameSystem.FindModule<MapInfoController>();
            }
            return InfoController;
        }
    }

    private MapFriendController Friend
    {
        get
        {
            if (FriendController == null)
            {
                FriendController = GameSystem.FindModule<MapFriendController>();
            }
            return FriendController;
        }
    }

    #endregion

    /// <summary>
    /// One map marker: its transform, sprite and MapStageSetup component, plus the city data
    /// attached by AddStage (possibly null) and the region attached by PrepareRegionsAndCities.
    /// </summary>
    public class Stage
    {
        public int StageNumber;

        public Transform Root;

        public tk2dSprite tk2dSpriteProp;

        public MapStageSetup Setup;

        public Region Region;

        public WaterToss.GameData.City City;

        /// <summary>
        /// Compares against GameData.SideStageStartIndex, whereas AddStage and most other code ask
        /// Model.Data.IsSideStageNumber.
        /// </summary>
        public bool IsSideStage()
        {
            return StageNumber >= GameData.SideStageStartIndex;
        }

    }
    /// <summary>
    /// Progress summary for one region table row. StageCount is fixed at creation from the row's
    /// range, while UpdateRegion recomputes ClearStageCount, GoalStep and GainedStar.
    /// </summary>
    public class Region
    {
        public int RegionIndex;

        public int RegionName;

        public WaterToss.GameData.Region Core;

        public int StageCount;

        public int ClearStageCount;

        public int GoalStep;

        public int GainedStar;

        /// <summary>
        /// Empty when there is no region data. The name becomes each stage's countryLabelText,
        /// which the area queries compare.
        /// </summary>
        public string CodeName
        {
            get { return Core != null ? Core.name : string.Empty; }
        }

    }


    /// <summary>
    /// While the Map layer is hidden nothing runs, so path scrolling pauses and a pending rebuild
    /// waits until the map is shown.
    /// </summary>
    public override void Update()
    {
        if (UIELayerManager.GetVisible("Map") == false)
        {
            return;
        }

        UpdatePath();

        if ( NeedPreFogMap == true )
        {
            NeedPreFogMap = false;

            MapTileMap.ForceBuild();
        }
    }

    /// <summary>
    /// Alternates blue and red each time countryLabelText changes between consecutive stages. The
    /// running kind starts at Blue and flips on the first new label, so labels A, A, B, C, C give
    /// Red, Red, Blue, Red, Red.
    /// </summary>
    public void UpdateStageAreaColors(List<Stage> stageList)
    {
        MapStageSetup.AreaKind areaKind = MapStageSetup.AreaKind.Blue;
        string prevCityCodeName = string.Empty;
        for (int i = 0; i < stageList.Count; ++i)
        {
            MapStageSetup setup = stageList[i].Setup;
            if (prevCityCodeName != setup.Info.countryLabelText)
            {
                prevCityCodeName = setup.Info.countryLabelText;
                areaKind = (areaKind == MapStageSetup.AreaKind.Blue) ? MapStageSetup.AreaKind.Red : MapStageSetup.AreaKind.Blue;
            }
            setup.SetStageAreaColor(areaKind);
        }
    }

    /// <summary>
    /// Init runs here unless LocaleConfig.delayInit defers it to the PrepareSync handler below.
    /// </summary>
    public override void OnRegistered()
    {
        if (LocaleConfig.delayInit == false)
        {
            Init();
        }
    }

    /// <summary>
    /// The tile renderer's shared material keeps the vignetting shader set in PrepareVignetting, so
    /// the default shader is put back when the module is removed.
    /// </summary>
    public override void OnUnregistering()
    {
        RestoreVignetting();
    }

    [Handler]
    public void Handler_LoginController_PrepareSync(LoginController.PrepareSync message)
    {
        if (LocaleConfig.delayInit == false)
            return;

        Init();
    }

    /// <summary>
    /// Order matters. PrepareMapParts hides the map first. PrepareStages builds and sorts the stage
    /// lists and sets MaximumPlayableStageCount, which CurrentLocationStage reads in PrepareFog.
    /// PreparePath must create the path materials before DeployPath looks them up by index.
    /// Vehicles are placed last, from the finished stage lists. Anything reading countryLabelText
    /// before PrepareRegionsAndCities sees the value already on the setup.
    /// </summary>
    public void Init()
    {
        if (MapPrepared == true)
        {
            return;
        }

        PrepareMapParts();
        zoom = MapCamera.zoomFactor;
        PrepareVignetting();
        PrepareStages();
        // Clears the whole colour channel, so fog revealed by the UpdateStageState calls inside
        // PrepareStages is redone here for stages up to the current location.
        PrepareFog();
        Timer timer = new Timer();
        PrepareRegionsAndCities();
        Debug.Log(String.Format("MapController.PrepareRegions(): {0:F3}s Elapsed", timer.Elapsed));
        PreparePath();
        DeployPath();
        CreateVehicles();

        MapPrepared = true;
    }

    /// <summary>
    /// Only x and y are taken; the camera keeps its own z.
    /// </summary>
    public void SetCameraPos(Vector3 pos)
    {
        MapCameraTransform.localPosition = new Vector3(pos.x, pos.y, MapCameraTransform.localPosition.z);
    }

    /// <summary>
    /// Lays the paths again, refreshes only the main stages from prevStageCount on and newly
    /// cleared side stages, then flags a tile-map rebuild for the next visible Update.
    /// </summary>
    public void RefreshStageActiveStatus()
    {
        DeployPath();
        RefreshMainStages();
        RefreshSideStages();
        NeedPreFogMap = true;
    }

    public int GetStageCount()
    {
        return MainStageList.Count;
    }

    /// <summary>
    /// Main stage numbers 1..Count are read straight from index number - 1. Any other number,
    /// including 0 and negatives, is searched in the side list by value, and null means not found.
    /// With 120 main stages, 5 returns index 4, and 121 is searched among the side stages.
    /// </summary>
    public Stage GetStage(int stageNumber)
    {
        int number = stageNumber;
        if (0 < number && number <= MainStageList.Count)
        {
            return MainStageList[number - 1];
        }

        Stage stage = SideStageList.Find(p => p.StageNumber == number);
        return stage;
    }

    public Transform GetStageTransform(int stageNumber)
    {
        Stage stage = GetStage(stageNumber);
        if (stage != null)
        {
            return stage.Root;
        }
        return null;
    }

    /// <summary>
    /// Returns a main index, a side list index, or -1. The two ranges overlap, so the caller must
    /// know which list the number belongs to.
    /// </summary>
    public int GetStageIndex(int stageNumber)
    {
        int number = stageNumber;
        if (0 < number && number <= MainStageList.Count)
        {
            return number - 1;
        }
        int num = SideStageList.FindIndex(p => p.StageNumber == number);
        return num;
    }

    public List<Stage> GetMajorCities()
    {
        // Only main stages are searched, and FindAll returns a new list.
        return MainStageList.FindAll(stage => stage.Setup.Type.Equals(MapStageSetup.StageKind.Major));
    }

    /// <summary>
    /// Finds main pinball stages numbered at or before pinballStageNumber, newest first. It scores
    /// the stages between the newest one and the one before it, or from stage 1 when there is only
    /// one. With pinballs 10 and 20 and input 20, the range is 11..19: count 9, rangeOfCountSum 27.
    /// If all 9 are cleared with 18 stars, ratio = ((18 - 9) / 18)^2 + 1 = 1.25; three stars each
    /// gives 2.0. The buff percentage is then added and the result rounded to two decimals.
    /// </summary>
    public void GetPinballBonusMultiplier(int pinballStageNumber, out int rangeOfCountSum, out int clearStarsSum, out float bonusRatio)
    {
		int currentStageNumber = pinballStageNumber;
        rangeOfCountSum = 1;
        clearStarsSum = 0;
        bonusRatio = 1f;
        List<Stage> stageList = MainStageList.FindAll(p => p.Setup.Type == MapStageSetup.StageKind.Pinball && currentStageNumber >= p.Setup.Number);
        stageList.Sort((x, y) => y.Setup.Number.CompareTo(x.Setup.Number));
        // With no matching pinball, the outputs keep 1, 0 and 1.
        if (stageList.Count == 0)
        {
            return;
        }

        int start;
        int end;
        if (stageList.Count == 1)
        {
            start = 1;
            end = stageList[0].StageNumber - 1;
        }
        else
        {
            start = stageList[1].StageNumber + 1;
            end = stageList[0].StageNumber - 1;
        }

        // If two pinball stages are next to each other, or stage 1 is one, count is 0 and the
        // ratio below stays 1 before the occupation effect.
        int count = end - start + 1;
        int clearedCount = 0;
        int starSum = 0;
        for (int i = start; i <= end; i++)
        {
            StageRecord record;
            if (Model.GameInfo.DictReadOnlyClearRecordInfo.TryGetValue(i, out record))
            {
                clearedCount++;
                starSum += record.star;
            }
        }
        rangeOfCountSum = count * 3;
        clearStarsSum = starSum;
        // (stars - cleared) counts the stars above one per cleared stage. Dividing by 2 * count
        // maps it to 0..1 when every stage is cleared, and squaring keeps the ratio near 1 until
        // the range is close to perfect.
        bonusRatio = count > 0 ? Mathf.Pow((float)(starSum - clearedCount) / (float)(2 * count), 2f) + 1f : 1f;
        bonusRatio += BuffEffectBuffer.g_BuffEffectBuffer.BonusGameMultiplierValue * 0.01f;
        bonusRatio = (float)Math.Round(bonusRatio, 2);
    }

    /// <summary>
    /// A static helper that finds this module itself and returns empty when the module or stage is
    /// missing. It gives "area-city name", or "area-E" plus the number for stages without city
    /// data.
    /// </summary>
    public static string GetStageName(int stageNumber)
    {
        MapController mapController = GameSystem.FindModule<MapController>();
        if (mapController == null)
        {
            return string.Empty;
        }
        Stage stage = mapController.GetStage(stageNumber);
        if (stage == null)
        {
            return string.Empty;
        }
        MapStageSetup mapStageSetup = stage.Setup;
        if (stage.City != null)
        {
            return string.Format("{0}-{1}", mapStageSetup.Info.countryLabelText, stage.City.name);
        }
        return string.Format("{0}-E{1}", mapStageSetup.Info.countryLabelText, stageNumber);
    }

    public void UpdateAllRegions()
    {
        // Recomputes every region from current game info. GetNearestAreaInfo and
        // GetTotalGainedStarCount read these cached totals.
        RegionListProp.ForEach(region => UpdateRegion(region));
    }

    /// <summary>
    /// Decides whether a stage is shown as open, then passes that to MapStageSetup.UpdateStage.
    /// Playable stages, and the one numbered MaximumPlayableStageCount, start open. Pinball stages
    /// are reconsidered: only the first pinball at or after NextStage stays open, and a side
    /// pinball stays open only when no later pinball lies before its range end. forceOpen, or
    /// friends on the stage, then force it open. The stage must exist, because the result of
    /// GetStage is used directly.
    /// </summary>
    public void UpdateStageState(int stageNumber, bool use, bool forceOpen = false)
    {
        Stage stage = GetStage(stageNumber);
        bool flag = Model.GameInfo.IsPlayableStage(stageNumber) || stageNumber == Model.GameInfo.MaximumPlayableStageCount;
        if (stage.Setup.Type == MapStageSetup.StageKind.Pinball)
        {
            flag = true;
            if (Model.Data.IsSideStageNumber(stageNumber))
            {
                int[] startAndEndIndices = Model.Data.GetStartAndEndIndices(stageNumber);
                if (startAndEndIndices == null)
                {
                    flag = false;
                }
                else
                {
                    // Checks stages stageNumber + 1 through the range end value; any pinball there
                    // closes this one.
                    for (int i = stageNumber; i < startAndEndIndices[1]; i++)
                    {
                        Stage stage2 = GetStage(i + 1);
                        if (stage2 != null && stage2.Setup.Type == MapStageSetup.StageKind.Pinball)
                        {
                            flag = false;
                            break;
                        }
                    }
                }
            }
            else if (stageNumber >= Model.GameInfo.NextStage)
            {
                // Example: NextStage 12 with pinballs at 15 and 25. Stage 15 finds none in 12..14
                // and stays open; stage 25 meets 15 and closes.
                for (int j = Model.GameInfo.NextStage; j < stageNumber; j++)
                {
                    if (MainStageList[j - 1].Setup.Type == MapStageSetup.StageKind.Pinball)
                    {
                        flag = false;
                        break;
                    }
                }
            }
            if (flag)
            {
                bool flag2 = true;
                if (!Model.Data.IsSideStageNumber(stageNumber))
                {
                    for (int k = stageNumber - 1; k >= Model.GameInfo.NextStage && k >= 1; --k)
                    {
                        if (MainStageList[k - 1].Setup.Type == MapStageSetup.StageKind.Pinball)
                        {
                            flag2 = false;
                            break;
                        }
                    }
                }
                // An open pinball is activated, animated and shows the current gold; the other
                // branch labels it RINGTOSS instead.
                if (flag2)
                {
                    stage.Setup.gameObject.SetActive(true);
                    stage.Setup.StartPinballStageAnimation();
                    stage.Setup.SetGoldText(string.Format("{0:n0}G", Model.GameInfo.Gold));
                }
                else
                {
                    stage.Setup.SetGoldText("RINGTOSS");
                }
            }
        }
        if (forceOpen == true)
        {
            flag = true;
        }
        MapFriendController friend = Friend;
        if (friend != null && friend.HasFriends(stageNumber))
        {
            flag = true;
        }
        stage.Setup.UpdateStage(flag, use);
        if (Model.Data.IsSideStageNumber(stageNumber))
        {
            string stageLabel = Model.Data.GetStageLabel(stageNumber);
            if (!StringExtMethod.IsNullOrEmpty(stageLabel))
            {
                stage.Setup.SetStageLabel(stageLabel);
            }
        }
        // Only open stages reveal fog; a closed stage leaves the colour channel unchanged.
        if (flag)
        {
            UpdateFog(stageNumber);
        }
    }

    /// <summary>
    /// Stages up to NextStage show their TicketPoint child with the sprite state given by open, and
    /// later ones hide it; stages without a ticket point are untouched. The TicketPoint child must
    /// exist when hasTicketPoint is set.
    /// </summary>
    public void UpdateTicketPointState(int currentStageNumber, bool open)
    {
        Stage stage = GetStage(currentStageNumber);
        if (stage.Setup.hasTicketPoint == true)
        {
            GameObject ticketPoint = stage.Root.gameObject.FindChildByName("TicketPoint");
            if (currentStageNumber <= Model.GameInfo.NextStage)
            {
                ticketPoint.SetActive(true);
                MapTicketPointSetup ticketPointSetup = ticketPoint.GetComponent<MapTicketPointSetup>();
                ticketPointSetup.UpdateSprite(open);
            }
            else
            {
                ticketPoint.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Refreshes only the first pinball at or after NextStage, the one that carries the gold text.
    /// </summary>
    public void UpdateNextPinballStageState(bool isShowcaseProgress)
    {
        for (int i = Model.GameInfo.NextStage; i <= MainStageList.Count; ++i)
        {
            if (MainStageList[i - 1].Setup.Type == MapStageSetup.StageKind.Pinball)
            {
                UpdateStageState(i, false, false);
                break;
            }
        }
        if (isShowcaseProgress == true)
        {
            NeedPreFogMap = true;
        }
    }

    public Material FindPathMaterial(MapStageSetup.PathKind kind, bool animation)
    {
        if (kind == MapStageSetup.PathKind.DoNotNeedTicket)
        {
            // Index 0 is the path without a ticket and index 1 is the path with a ticket. The static
            // and animated lists are filled in PreparePath.
            return (!animation) ? MapPathMaterialList_Static[0] : MapPathMaterialList_Animated[0];
        }
        if (kind == MapStageSetup.PathKind.NeedTicket)
        {
            return (!animation) ? MapPathMaterialList_Static[1] : MapPathMaterialList_Animated[1];
        }
        // Any other kind returns null, and DeployPathSegment then lays no segment.
        return null;
    }

    /// <summary>
    /// The area is the run of consecutive main stages sharing this stage's countryLabelText. The
    /// walk goes backward from the stage, then restarts forward from the stage after it, stopping
    /// at a different label or the end of the list. Example: stages 8..12 share a label and 10 is
    /// given, so it visits 10, 9, 8, then 11, 12. Pinball stages count toward the total and clear
    /// counts but not toward stars, and maxStar is 3 per non-pinball stage.
    /// </summary>
    public void GetAreaInfoFromStage(int stageNumber, out int totalCountOut, out int clearCountOut, out int gainedStarOut, out int maxStarOut)
    {
        string areaCodeName = MainStageList[stageNumber - 1].Setup.Info.countryLabelText;
        totalCountOut = 0;
        clearCountOut = 0;
        gainedStarOut = 0;
        maxStarOut = 0;

        int totalCountOfStage = 0;
        int starStageCount = 0;

        int currentIndex = stageNumber - 1;
        bool forwardSearch = false;

        while (true)
        {
            if (currentIndex < 0 || currentIndex >= MainStageList.Count || MainStageList[currentIndex].Setup.Info.countryLabelText != areaCodeName)
            {
                if (forwardSearch == true)
                {
                    break;
                }
                forwardSearch = true;
                currentIndex = stageNumber - 1;
                currentIndex++;
                continue;
            }

            if (MainStageList[currentIndex].Setup.Type != MapStageSetup.StageKind.Pinball)
            {
                starStageCount++;
                if (Model.GameInfo.DictReadOnlyClearRecordInfo.ContainsKey(currentIndex + 1))
                {
                    gainedStarOut += Model.GameInfo.DictReadOnlyClearRecordInfo[currentIndex + 1].star;
                }
            }

            // A stage counts as cleared when its number is below NextStage, pinballs included.
            if (currentIndex + 1 < Model.GameInfo.NextStage)
            {
                clearCountOut++;
            }

            totalCountOfStage++;

            if (forwardSearch == false)
                currentIndex--;
            else
                currentIndex++;
        }

        totalCountOut = totalCountOfStage;
        maxStarOut = starStageCount * 3;
    }

    /// <summary>
    /// Uses the cached region figures rather than the label walk. The rate is a truncated integer
    /// percentage, so 7 of 9 gives 77. At 100 the text shows either the perfect-clear line or the
    /// star tally; below 100 it shows a localized rate line plus the star tally. Returns false with
    /// empty strings when no stage is near the camera.
    /// </summary>
    public bool GetNearestAreaInfo(out int nearestStageNumberOut, out string areaName, out string areaInfo)
    {
        nearestStageNumberOut = -1;
        areaName = string.Empty;
        areaInfo = string.Empty;

        nearestStageNumberOut = GetNearestStageNumber();
        if (nearestStageNumberOut == -1)
        {
            return false;
        }

        areaName = GetStage(nearestStageNumberOut).Setup.Info.countryLabelText;
        int maxClearCountOut = 0;
        int clearCountOut2 = 0;
        int gainedStar = 0;
        int goalStep = 0;
        GetAreaInfoFromStageAndRegionInfo(nearestStageNumberOut, out maxClearCountOut, out clearCountOut2, out gainedStar, out goalStep);

        int rate;
        if (0 < maxClearCountOut)
        {
            rate = 100 * clearCountOut2 / maxClearCountOut;
        }
        else
        {
            rate = 0;
        }

        int percentage = rate;
        if (percentage == 100 && gainedStar == goalStep)
        {
            areaInfo = "★ PERFECT CLEAR ★";
        }
        else if (percentage == 100 && gainedStar < goalStep)
        {
            areaInfo = string.Format("★ {0}/{1}", gainedStar, goalStep);
        }
        else
        {
            areaInfo = Model.Localization.Format(3292453239u, new object[] { percentage }) + string.Format("\r\n★ {0}/{1}", gainedStar, goalStep);
        }
        return true;
    }

    /// <summary>
    /// Finds the stage nearest the camera in the x-y plane; each stage's z is copied into the probe
    /// before measuring. The limit is a squared distance of 0.25 / zoomFactor: at zoom 0.5 that is
    /// 0.5, a radius of about 0.71 units. Main stages up to NextStage, never the last one, are
    /// tried first from the highest number down, and strict &lt; keeps the first of equal
    /// distances. Side stages are searched only when no main stage is in range, and -1 means
    /// nothing qualified.
    /// </summary>
    public int GetNearestStageNumber()
    {
        Vector3 location = MapCamera.transform.localPosition;

        float minDistance = 0.25f / MapCamera.zoomFactor;
        int num = -1;
        for (int i = Mathf.Min(Model.GameInfo.MaximumPlayableStageCount - 2, Model.GameInfo.NextStage - 1); i >= 0; i--)
        {
            location.z = MainStageList[i].Root.localPosition.z;
            float sqrMagnitude = (MainStageList[i].Root.localPosition - location).sqrMagnitude;
            if (sqrMagnitude < minDistance)
            {
                minDistance = sqrMagnitude;
                num = i + 1;
            }
        }
        if (num != -1)
        {
            return num;
        }
        if (Model.Data.sideCityTable_StartEndPairs.Count > 0)
        {
            for (int j = 0; j < Model.Data.sideCityTable_StartEndPairs.Count; ++j)
            {
                // Each side range is scanned from its start value up to the next side stage to
                // play; numbers with no stage are skipped.
                int k = Model.Data.sideCityTable_StartEndPairs[j][0];
                int l = k;
                while (l <= Model.GameInfo.GetNextSideStage())
                {
                    Transform stageTransform = GetStageTransform(l);
                    if (stageTransform == null)
                    {
                        l++;
                    }
                    else
                    {
                        location.z = stageTransform.localPosition.z;
                        float sqrMagnitude2 = (stageTransform.localPosition - location).sqrMagnitude;
                        if (sqrMagnitude2 < minDistance)
                        {
                            minDistance = sqrMagnitude2;
                            num = l;
                        }
                        l++;
                    }
                }
            }
        }
        return num;
    }

    /// <summary>
    /// The first region whose row range contains the stage wins, and all outputs are 0 when none
    /// does. The figures are as fresh as the last UpdateRegion.
    /// </summary>
    public void GetAreaInfoFromStageAndRegionInfo(int stageNumber, out int goalCountOut, out int clearCountOut, out int gainedStarOut, out int goalStepOut)
    {
        foreach (Region region in RegionListProp)
        {
            if (region.Core.stageFrom <= stageNumber && stageNumber <= region.Core.stageTo)
            {
                goalCountOut = region.StageCount;
                clearCountOut = region.ClearStageCount;
                gainedStarOut = region.GainedStar;
                goalStepOut = region.GoalStep;
                return;
            }
        }
        goalCountOut = 0;
        clearCountOut = 0;
        gainedStarOut = 0;
        goalStepOut = 0;
    }

    /// <summary>
    /// Sums each region's cached GainedStar, so it reflects the last UpdateRegion calls rather than
    /// live records.
    /// </summary>
    public int GetTotalGainedStarCount()
    {
        int num = 0;
        foreach (Region region in RegionListProp)
        {
            num += region.GainedStar;
        }
        return num;
    }

    /// <summary>
    /// Like GetNearestAreaInfo, but for a given main stage and using the label walk of
    /// GetAreaInfoFromStage. The rate is a truncated integer percentage, and 0 for an empty area.
    /// </summary>
    public void GetNearestAreaInfoWithStage(int stageNumber, out string areaName, out int nearestRateOut, out int gainedStarOut)
    {
        areaName = MainStageList[stageNumber - 1].Setup.Info.countryLabelText;
        int totalCount = 0;
        int clearCount = 0;
        int maxStar = 0;
        GetAreaInfoFromStage(stageNumber, out totalCount, out clearCount, out gainedStarOut, out maxStar);
        int nearestRate;
        if (0 < totalCount)
        {
            nearestRate = 100 * clearCount / totalCount;
        }
        else
        {
            nearestRate = 0;
        }
        nearestRateOut = nearestRate;
    }

    /// <summary>
    /// Rebuilds every path segment. All current paths go into removedPathList, which the private
    /// overloads use as a reuse pool: a segment whose name matches a pooled path takes it back
    /// instead of spawning a new one. Whatever stays unmatched is returned to the UI pool. Fewer
    /// than two main stages logs an error and leaves the paths as they are.
    /// </summary>
    public void DeployPath()
    {
        if (MainStageList.Count < 2)
        {
            Debug.LogError("MapController.DeployPath(): Stage Count < 2");
            return;
        }
        List<MapPath.Path> removedPathList = new List<MapPath.Path>();
        for (int i = 0; i < MapPathList.Count; ++i)
        {
            MapPath.Path path = MapPathList[i];
            removedPathList.Add(path);
        }
        MapPathList.Clear();
        DeployPath(MainStageList, ref removedPathList, false);
        DeployPath(SideStageList, ref removedPathList, true);
        for (int j = 0; j < removedPathList.Count; ++j)
        {
            MapPath.Path path = removedPathList[j];
            Helper.DespawnPooledPrefabObject("UI", path.Container.gameObject);
        }
    }

    /// <summary>
    /// Either vehicle can be null when its creation returned nothing; the balloon is also null when
    /// the SideStage option is off.
    /// </summary>
    public MapVehicle GetVehicle(MapVehicle.VehicleType vehicleType)
    {
        switch (vehicleType)
        {
            case MapVehicle.VehicleType.Airplane:
                return AirplaneVehicle;
            case MapVehicle.VehicleType.Balloon:
                return BalloonVehicle;
        }
        return null;
    }

    /// <summary>
    /// Walks the children of Stages whose names start with Stage. It destroys main stages numbered
    /// above StageLimit + 1, and all side stages when the SideStage option is off; the rest become
    /// Stage entries. With StageLimit 30, main stages 1..31 stay. Object.Destroy is deferred to the
    /// end of the frame, so childCount and GetChild stay valid during the loop. Sorting must come
    /// before UpdateStages, because GetStage reads main stages by index.
    /// </summary>
    private void PrepareStages()
    {
        int stageLimit = 999999;
        // A StageLimit entry that exists but is empty counts as absent, leaving the limit at
        // 999999.
        bool stageLimitExist = GameSystem.Config.Contain("StageLimit") && !GameSystem.Config["StageLimit"].IsNullOrEmpty();
        if (stageLimitExist == true)
        {
            stageLimit = GameSystem.Config.GetInt("StageLimit");
        }
        for (int i = 0; i < Stages.childCount; ++i)
        {
            Transform child = Stages.GetChild(i);
            if (!child.name.StartsWith("Stage"))
            {
                continue;
            }
            MapStageSetup mapStageSetup = child.GetComponent<MapStageSetup>();
            int stageIndex = mapStageSetup.Number;
            bool isSideStage = Model.Data.IsSideStageNumber(stageIndex);
            if (isSideStage == false && stageLimitExist == true && stageIndex > stageLimit + 1)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
            else if (isSideStage == true && GameSystem.Config.GetBool("SideStage") == false)
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
            else
            {
                Stage stage = AddStage(child, stageIndex);
                RemoveEditorPath(stage);
            }
        }
        // Counts the kept main stages. CurrentLocationStage and the vehicle targets cap against
        // this value minus one.
        Model.GameInfo.MaximumPlayableStageCount = MainStageList.Count;
        SortStages(MainStageList);
        SortStages(SideStageList);

        UpdateStageAreaColors(MainStageList);
        UpdateStageAreaColors(SideStageList);

        UpdateStages(MainStageList);
        UpdateStages(SideStageList);
        NeedPreFogMap = true;
    }

    /// <summary>
    /// Each repository material is copied with new Material, so scrolling the animated copies
    /// leaves the shared assets alone. The order of the Add calls fixes the indices that
    /// FindPathMaterial uses.
    /// </summary>
    private void PreparePath()
    {
        Material item = Repository.Find("Path00_Mat") as Material;
        Material material = new Material(item);
        MapPathMaterialList_Static.Add(material);
        Material item2 = Repository.Find("Path02_Mat") as Material;
        Material material2 = new Material(item2);
        MapPathMaterialList_Static.Add(material2);
        Material item3 = Repository.Find("AniPath01_Mat") as Material;
        Material material3 = new Material(item3);
        MapPathMaterialList_Animated.Add(material3);
        Material item4 = Repository.Find("AniPath03_Mat") as Material;
        Material material4 = new Material(item4);
        MapPathMaterialList_Animated.Add(material4);
    }

    /// <summary>
    /// Chains stages greedily: from index i it tries each later j until TryDeployPath lays
    /// something, then continues from j. With no ticket points, NextStage 5 and 100 main stages,
    /// index 0 links to 4, indices 4..14 link one by one, then 14 links to 46, 46 to 78 and 78 to
    /// 99, per IsCanDeploy.
    /// </summary>
    private void DeployPath(List<Stage> startStageList, ref List<MapPath.Path> removedPathList, bool isSideStage = false)
    {
        int i = 0;
        while (i < startStageList.Count - 1)
        {
            for (int j = i + 1; j < startStageList.Count; j++)
            {
                if (TryDeployPath(startStageList, i, j, ref removedPathList, isSideStage))
                {
                    i = j;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when at least one segment was laid. A ticket point on stage a gets a segment
    /// from the ticket point to a + 1, and a moves on so later segments start there. If b has a
    /// ticket point and b + 1 is not NextStage, the path runs from a to b's ticket point.
    /// Otherwise, when IsCanDeploy allows, a plain a-to-b segment is laid (unless a has caught up
    /// with b), plus a segment from b to its own ticket point.
    /// </summary>
    private bool TryDeployPath(List<Stage> stageList, int a, int b, ref List<MapPath.Path> removedPathList, bool isSideStage)
    {
        bool flag = false;
        if (isSideStage)
        {
            // For side lists, a segment from a to b is laid first whenever the side data gives a
            // range for b's stage and b does not exceed its end value.
            int[] startAndEndIndices = Model.Data.GetStartAndEndIndices(stageList[b].StageNumber);
            if (startAndEndIndices != null && a < b && b <= startAndEndIndices[1])
            {
                DeployPathSegment(stageList, a, false, isSideStage, b, false, isSideStage, ref removedPathList, true);
                flag = true;
            }
        }
        if (stageList[a].Setup.hasTicketPoint)
        {
            DeployPathSegment(stageList, a, true, isSideStage, a + 1, false, isSideStage, ref removedPathList, false);
            a++;
            flag = true;
        }
        if (stageList[b].Setup.hasTicketPoint && b + 1 != Model.GameInfo.NextStage)
        {
            DeployPathSegment(stageList, a, false, isSideStage, b, true, isSideStage, ref removedPathList, false);
            flag = true;
        }
        else if (IsCanDeploy(stageList, a, b))
        {
            if (a < b)
            {
                DeployPathSegment(stageList, a, false, isSideStage, b, false, isSideStage, ref removedPathList, false);
                flag = true;
            }
            if (stageList[b].Setup.hasTicketPoint)
            {
                DeployPathSegment(stageList, b, false, isSideStage, b, true, isSideStage, ref removedPathList, false);
                flag = true;
            }
        }
        return flag;
    }

    /// <summary>
    /// Allows a link when b is 32 or more indices past a, is the last index, is the index of stage
    /// NextStage, lies in the PATH_DEPLOY_RANGE indices after it, or when either end has a ticket
    /// point.
    /// </summary>
    private bool IsCanDeploy(List<Stage> stageList, int a, int b)
    {
        if (b >= a + 32)
        {
            return true;
        }
        if (b == stageList.Count - 1)
        {
            return true;
        }
        if (b == Model.GameInfo.NextStage - 1)
        {
            return true;
        }
        if (b >= Model.GameInfo.NextStage && b < Model.GameInfo.NextStage + PATH_DEPLOY_RANGE)
        {
            return true;
        }
        if (stageList[a].Setup.hasTicketPoint)
        {
            return true;
        }
        if (stageList[b].Setup.hasTicketPoint)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Segments are keyed by the name that MapPath.GetName builds. A pooled path with that name is
    /// reused: its spline parameter takes the new alpha, and it is deactivated and reactivated,
    /// which runs its disable and enable callbacks again. A new path uses the ticket material when
    /// it starts at a ticket point. When the two ends are in different lists, startStageIndexA
    /// indexes MainStageList and nextStageIndexB indexes SideStageList.
    /// </summary>
    private void DeployPathSegment(List<Stage> startStageList, int startStageIndexA, bool startStageTicketMode, bool startStageSideMode, int nextStageIndexB, bool nextStageTicketMode2, bool nextStageSideMode, ref List<MapPath.Path> removedPathList, bool needMinigame = false)
    {
        float alpha = MapPath.GetAlpha(startStageList, startStageIndexA, startStageSideMode, nextStageIndexB, nextStageSideMode);
        bool isAnimating = MapPath.IsAnimating(startStageList, startStageIndexA, startStageTicketMode, startStageSideMode, nextStageSideMode);
        string text = MapPath.GetName(isAnimating, startStageIndexA, startStageTicketMode, startStageSideMode, nextStageIndexB, nextStageTicketMode2, nextStageSideMode);
        int count = removedPathList.Count;
        for (int i = 0; i < count; i++)
        {
            if (removedPathList[i].Container.gameObject.name == text)
            {
                removedPathList[i].Spline.param.value = alpha;
                removedPathList[i].Container.gameObject.SetActive(false);
                removedPathList[i].Container.gameObject.SetActive(true);
                MapPathList.Add(removedPathList[i]);
                // Taking the path out of the pool stops one pooled object from serving two
                // segments.
                removedPathList.RemoveAt(i);
                return;
            }
        }
        Material material = FindPathMaterial(MapStageSetup.PathKind.DoNotNeedTicket, isAnimating);
        if (startStageTicketMode)
        {
            material = FindPathMaterial(MapStageSetup.PathKind.NeedTicket, isAnimating);
        }
        if (material == null)
        {
            return;
        }
        GameObject go = MapPath.SpawnPathObject(material, Stages, text);
        RageSpline component = go.GetComponent<RageSpline>();
        RageCurve points = component.points;
        points.ClearPoints();
        if (startStageSideMode != nextStageSideMode)
        {
            Stage stage = MainStageList[startStageIndexA];
            Stage stage2 = SideStageList[nextStageIndexB];
            MapPath.CreateCurvePointStretchSide(points, stage, stage2);
        }
        else
        {
            if (startStageSideMode)
            {
                MapPath.CreateCurvePoint(points, SideStageList, startStageIndexA, startStageTicketMode, nextStageIndexB, nextStageTicketMode2);
            }
            else
            {
                MapPath.CreateCurvePoint(points, MainStageList, startStageIndexA, startStageTicketMode, nextStageIndexB, nextStageTicketMode2);
            }
        }
        MapPath.Path item = MapPath.MakePath(component, go.transform, isAnimating, alpha);
        MapPathList.Add(item);
    }

    /// <summary>
    /// Scrolls the animated path textures. Below zoom 0.4 nothing moves and no time accrues. The
    /// speed factor is 0 at zoom 0.4, 0.5 at 0.45, and 1 from 0.5 up. Time accumulates until the
    /// pending step reaches 0.02 / zoom, then the whole step is applied at once, so at zoom 1 the
    /// texture moves in steps of at least 0.02.
    /// </summary>
    private void UpdatePath()
    {
        if (MapCamera.zoomFactor < 0.4f)
        {
            return;
        }
        float zoomSwitchingFactor = 1f - Mathf.Clamp((0.5f - MapCamera.zoomFactor) / (0.5f - 0.4f), 0f, 1f);
        BGOffsetX += Time.deltaTime;
        float num = BGOffsetX * TempVariable.SET_4.BG_moveSpeed * zoomSwitchingFactor;
        if (num < 0.02f / MapCamera.zoomFactor)
        {
            return;
        }
        BGOffsetX = 0f;
        for (int i = 0; i < MapPathMaterialList_Animated.Count; ++i)
        {
            Material material = MapPathMaterialList_Animated[i];
            Vector2 mainTextureOffset = material.mainTextureOffset;
            mainTextureOffset.x -= num;
            // A single +1 brings the offset back into [0, 1) for any step no larger than 1.
            if (mainTextureOffset.x < 0f)
            {
                mainTextureOffset.x += 1f;
            }
            material.mainTextureOffset = mainTextureOffset;
        }
    }

    /// <summary>
    /// Starts the whole channel at the reveal colour, then brightens around main stages
    /// 1..CurrentLocationStage.Stage, recording that count in prevStageCount for RefreshMainStages.
    /// </summary>
    private void PrepareFog()
    {
        Timer timer = new Timer();
        MapTileMap.ColorChannel.Clear(MAP_STAGE_REVEAL_COLOR);
        for (int i = 0; i < MainStageList.Count; ++i)
        {
            if (i + 1 > CurrentLocationStage.Stage)
            {
                break;
            }
            UpdateFog(i + 1);
            prevStageCount = i + 1;
        }
        NeedPreFogMap = true;
        Debug.Log("MapController.PrepareFog(): " + timer.Elapsed + "s Elapsed");
    }

    /// <summary>
    /// Brightens tile colours in a 19 by 19 tile square centred on the stage's tile, skipping
    /// indices outside the map. The squared pixel distance d2 from each tile corner to the stage
    /// gives alpha = 1 - d2 / 746496, and tiles at or beyond that value are skipped. Each channel
    /// keeps the larger of the old colour and reveal + fog * alpha, so overlapping stages never
    /// darken each other. A stage at unit (3, 1.5) sits in tile (40, 20), which gets alpha 1
    /// (white); tile (41, 20) is 96 pixels away and gets about 0.988.
    /// </summary>
    private void UpdateFog(int stageNumber)
    {
        Stage stage = GetStage(stageNumber);
        Vector2 pixelCoord = UnitToPixelCoord(stage.Root.localPosition);
        int num = Mathf.FloorToInt(pixelCoord.x / MAP_TILE_WIDTH);
        int num2 = Mathf.FloorToInt(pixelCoord.y / MAP_TILE_WIDTH);
        for (int i = num2 - 9; i < num2 + 9 + 1; ++i)
        {
            if (i < 0 || MapTileMap.height <= i)
            {
                continue;
            }
            for (int j = num - 9; j < num + 9 + 1; ++j)
            {
                if (j < 0 || MapTileMap.width <= j)
                {
                    continue;
                }
                Vector2 lhs = new Vector2(j * MAP_TILE_WIDTH, i * MAP_TILE_WIDTH);
                Vector2 vector = lhs - pixelCoord;
                float sqrMagnitude = vector.sqrMagnitude;
                if (sqrMagnitude >= 746496f)
                {
                    continue;
                }
                float alpha = sqrMagnitude / 746496f;
                alpha = 1 - alpha;
                Color color = MapTileMap.ColorChannel.GetColor(j, i);
                Color color2 = MAP_STAGE_REVEAL_COLOR + MAP_STAGE_FOG_COLOR * alpha * 1f;
                color.r = Mathf.Max(color.r, color2.r);
                color.g = Mathf.Max(color.g, color2.g);
                color.b = Mathf.Max(color.b, color2.b);
                MapTileMap.ColorChannel.SetColor(j, i, color);
            }
        }
    }

    /// <summary>
    /// Swaps the shader on the shared material, so every renderer that uses that material sees the
    /// change.
    /// </summary>
    private void PrepareVignetting()
    {
        TileMapRenderer.sharedMaterial.shader = Shader.Find("WaterToss/VignettingTile");
    }

    private void RestoreVignetting()
    {
        TileMapRenderer.sharedMaterial.shader = Shader.Find("tk2d/BlendVertexColor");
    }

    /// <summary>
    /// The airplane is placed at CurrentLocationStage. The balloon is created only with the
    /// SideStage option and is shown at the next side stage only when IsCanSouthEastAsiaStage
    /// accepts NextStage; otherwise it starts hidden, and UpdateVehicles may show it later.
    /// </summary>
    private void CreateVehicles()
    {
        MapVehicle mapVehicle = MapVehicle.Instantiate(MapVehicle.VehicleType.Airplane, Vehicles);
        if (mapVehicle != null)
        {
            AirplaneVehicle = mapVehicle;
            AirplaneVehicle.Offset = MAP_VEHICLE_OFFSET;
            AirplaneVehicle.gameObject.SetActive(true);
            AirplaneVehicle.Locate(CurrentLocationStage.Stage, CurrentLocationStage.HasTicketPoint);
        }
        if (GameSystem.Config.GetBool("SideStage") == true)
        {
            MapVehicle mapVehicle2 = MapVehicle.Instantiate(MapVehicle.VehicleType.Balloon, Vehicles);
            if (mapVehicle2 != null)
            {
                BalloonVehicle = mapVehicle2;
                BalloonVehicle.Offset = MAP_VEHICLE_OFFSET;
                if (Model.Data.IsCanSouthEastAsiaStage(Model.GameInfo.NextStage) == true)
                {
                    BalloonVehicle.gameObject.SetActive(true);
                    BalloonVehicle.Locate(Model.GameInfo.GetNextSideStage(), false);
                }
                else
                {
                    BalloonVehicle.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// A vehicle that is already moving never needs a move. An idle airplane whose destination has
    /// a ticket point moves when that destination differs from CurrentLocationStage; otherwise it
    /// moves while its destination is below NextStage capped at MaximumPlayableStageCount - 1. An
    /// idle balloon moves while its destination is below the next side stage.
    /// </summary>
    private bool NeedMoveVehicle(MapVehicle.VehicleType p_targetVehicle)
    {
        switch (p_targetVehicle)
        {
            case MapVehicle.VehicleType.Airplane:
                if (AirplaneVehicle.IsMoving == false)
                {
                    if (MainStageList[AirplaneVehicle.DestinationPosition.Stage - 1].Setup.hasTicketPoint == true)
                    {
                        return !AirplaneVehicle.DestinationPosition.IsSame(CurrentLocationStage);
                    }

                    int maxaccess = Math.Min(Model.GameInfo.NextStage, Model.GameInfo.MaximumPlayableStageCount - 1);
                    return AirplaneVehicle.DestinationPosition.Stage < maxaccess;
                }
                break;
            case MapVehicle.VehicleType.Balloon:
                if (BalloonVehicle.IsMoving == false)
                {
                    int nextSideStage = Model.GameInfo.GetNextSideStage();
                    return BalloonVehicle.DestinationPosition.Stage < nextSideStage;
                }
                break;
        }
        return false;
    }

    /// <summary>
    /// Runs on each idle notification. A hidden airplane is shown and snapped to the current
    /// location before the check. A needed move is queued as an IdleMessage_MoveVehicle, and the
    /// move itself starts in Handler_IdleMessage. The balloon is handled only with the SideStage
    /// option, and only while IsCanSouthEastAsiaStage accepts the current location stage.
    /// </summary>
    private void UpdateVehicles()
    {
        if (!(AirplaneVehicle == null) && 0 < Model.GameInfo.NextStage)
        {
            if (!AirplaneVehicle.GameObject.activeSelf)
            {
                AirplaneVehicle.GameObject.SetActive(true);
                AirplaneVehicle.Locate(CurrentLocationStage.Stage, CurrentLocationStage.HasTicketPoint);
            }
            if (NeedMoveVehicle(MapVehicle.VehicleType.Airplane))
            {
                IdleMessageController.Enqueue(new IdleMessage_MoveVehicle(), null, null);
            }
        }
        if (GameSystem.Config.GetBool("SideStage") != true)
            return;

        if (!(BalloonVehicle == null))
        {
            if (Model.Data.IsCanSouthEastAsiaStage(CurrentLocationStage.Stage) == true)
            {
                if (!BalloonVehicle.GameObject.activeSelf)
                {
                    BalloonVehicle.GameObject.SetActive(true);
                    BalloonVehicle.Locate(Model.GameInfo.GetNextSideStage(), false);
                }
                if (NeedMoveVehicle(MapVehicle.VehicleType.Balloon))
                {
                    IdleMessageController.Enqueue(new IdleMessage_MoveVehicle
                    {
                        VehicleType = MapVehicle.VehicleType.Balloon
                    }, null, null);
                }
            }
        }
    }

    /// <summary>
    /// Queued to request a vehicle move; VehicleType selects which vehicle.
    /// </summary>
    public class IdleMessage_MoveVehicle : MessageBase
    {
        public MapVehicle.VehicleType VehicleType;
    }

    /// <summary>
    /// Only the first pinball after the current location shows the gold amount, so only its label
    /// is updated. Index i = CurrentLocationStage.Stage is stage number Stage + 1.
    /// </summary>
    [Handler]
    private void Handler_MapController_GoldChanged(GameInfo.GoldChanged message)
    {
        for (int i = CurrentLocationStage.Stage; i < MainStageList.Count; i++)
        {
            if (MainStageList[i].Setup.Type == MapStageSetup.StageKind.Pinball)
            {
                MainStageList[i].Setup.SetGoldText(string.Format("{0:n0}G", Model.GameInfo.Gold));
                break;
            }
        }
    }

    /// <summary>
    /// Failed plays change nothing. On a clear, the played stage's region is recomputed from
    /// Model.GameInfo; a stage without a region passes null, which UpdateRegion ignores.
    /// </summary>
    [Handler(HandlerPriority.Late)]
    private void Handler_StageCleared(WaterTossController.StageFinished message)
    {
        if (message.clear == false)
        {
            return;
        }
        Stage targetStage = GetStage(Model.StageInfo.stageId);
        if (targetStage != null)
        {
            UpdateRegion(targetStage.Region);
        }
    }

    [Handler]
    public void Handler_IdleMessageController(IdleMessageController.Idle otherMessage)
    {
        UpdateVehicles();
    }

    /// <summary>
    /// The airplane's target is NextStage capped at MaximumPlayableStageCount - 1, and it moves at
    /// speed 6.5 only when idle and behind that target. If stage NextStage - 1 has a ticket point,
    /// the airplane stops at that ticket point until the ticket is passed. Example: NextStage 8 and
    /// stage 7 with an unpassed ticket give StartMove(7, true); once the ticket is passed,
    /// StartMove(8, false). The index NextStage - 2 requires NextStage to be at least 2.
    /// </summary>
    [Handler]
    public void Handler_IdleMessage(IdleMessage_MoveVehicle message)
    {
        switch (message.VehicleType)
        {
            case MapVehicle.VehicleType.Airplane:
                int stageNumber = Math.Min(Model.GameInfo.NextStage, Model.GameInfo.MaximumPlayableStageCount - 1);
                if (AirplaneVehicle.DestinationPosition.Stage < stageNumber)
                {
                    if (AirplaneVehicle.IsMoving == false)
                    {
                        if (MainStageList[Model.GameInfo.NextStage - 1 - 1].Setup.hasTicketPoint == true)
                        {
                            if (Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(stageNumber - 1) == true)
                            {
                                AirplaneVehicle.StartMove(stageNumber, false, 6.5f);
                            }
                            else
                            {
                                AirplaneVehicle.StartMove(stageNumber - 1, true, 6.5f);
                            }
                        }
                        else
                        {
                            AirplaneVehicle.StartMove(stageNumber, false, 6.5f);
                        }
                    }
                }
                break;
            case MapVehicle.VehicleType.Balloon:
                if (BalloonVehicle.IsMoving == false)
                {
                    int nextSideStage = Model.GameInfo.GetNextSideStage();
                    BalloonVehicle.StartMove(nextSideStage, false, 6.5f);
                }
                break;
        }
    }

    /// <summary>
    /// Removes the showcase object and hides the stages, tile render data and vehicles; they appear
    /// again when the Map layer reports itself visible.
    /// </summary>
    private void PrepareMapParts()
    {
        UnityEngine.Object.Destroy(Showcase);
        Showcase = null;
        ActivateMapParts(false);
    }

    private void ActivateMapParts(bool isParts)
    {
        Stages.gameObject.SetActive(isParts);
        TileMapRenderData.SetActive(isParts);
        Vehicles.gameObject.SetActive(isParts);
    }

    /// <summary>
    /// The map parts and the next-stage effect follow the Map layer's visibility.
    /// </summary>
    [Handler("Map")]
    public void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed message)
    {
        ActivateMapParts(message.isVisible);
        UpdateParticles(message.isVisible);
    }

    /// <summary>
    /// At most one ring effect exists. With nothing cleared (NextStage 1) it goes to
    /// EndPointLocation. Otherwise it goes to stage NextStage's sprite, or to the previous stage's
    /// ticket point while that ticket is unpassed; an index outside the list leaves the position at
    /// the origin. z is set to -0.5 before spawning, and the effect loops.
    /// </summary>
    private void UpdateParticles(bool isShow)
    {
        if (currentStageEffect != null)
        {
            UnityEngine.Object.Destroy(currentStageEffect.gameObject);
            currentStageEffect = null;
        }
        if (isShow)
        {
            Vector3 vector = Vector3.zero;
            if (Model.GameInfo.NextStage - 1 == 0)
            {
                vector = EndPointLocation;
            }
            else
            {
                // The last cleared stage (NextStage - 1) + 1 - 1 is the index of the stage after
                // it, so the effect marks the next stage to play.
                int idx = (Model.GameInfo.NextStage - 1) + 1 - 1;
                if (0 <= idx && idx < MainStageList.Count)
                {
                    vector = MainStageList[idx].tk2dSpriteProp.transform.position;
                    if (idx > 0 && MainStageList[idx - 1].Setup.hasTicketPoint && !Model.GameInfo.DictReadyonlyPassedTicket.ContainsKey(idx))
                    {
                        GameObject ticketPoint = MainStageList[idx - 1].Setup.gameObject.FindChildByName("TicketPoint", false);
                        vector = MainStageList[idx - 1].Root.position + ticketPoint.transform.localPosition;
                    }
                }
            }
            UnityEngine.Object effectObject = Repository.Find(EFFECT_NEXT_STAGE);
            if (effectObject != null)
            {
                vector.z = -0.5f;
                GameObject effectGameObject = (GameObject)UnityEngine.Object.Instantiate(effectObject, vector, Quaternion.identity);
                if (effectGameObject != null)
                {
                    currentStageEffect = effectGameObject.GetComponent<ParticleSystem>();
                    currentStageEffect.loop = true;
                }
            }
        }
    }

    /// <summary>
    /// Main stages are processed before side ones, so main regions come first in RegionList and
    /// RegionIndex follows that order.
    /// </summary>
    private void PrepareRegionsAndCities()
    {
        PrepareRegionsAndCitiesFromStage(MainStageList, false);
        PrepareRegionsAndCitiesFromStage(SideStageList, true);
    }

    /// <summary>
    /// For each stage, finds the first region table row whose stageFrom..stageTo contains its
    /// number, and starts a new Region whenever that row differs from the previous stage's, so a
    /// row interrupted by another yields two Region entries. Main lists skip their last stage,
    /// which gets no region; side lists process every stage. Each stage takes the current Region,
    /// its name as countryLabelText, and city texts when city data exists. An unmatched number only
    /// logs an error and leaves the stage without a region.
    /// </summary>
    private void PrepareRegionsAndCitiesFromStage(List<Stage> stageList, bool isSideStage = false)
    {
        int targetIndex = -1;
        List<KeyValuePair<int, WaterToss.GameData.Region>> list = Model.Data.regionTable.ToList();
        int num;
        if (isSideStage)
        {
            num = stageList.Count;
        }
        else
        {
            num = stageList.Count - 1;
        }
        for (int i = 0; i < num; ++i)
        {
            Stage stage = stageList[i];
            MapStageSetup mapStageSetup = stage.Setup;
            int num2 = list.FindIndex((KeyValuePair<int, WaterToss.GameData.Region> p) => p.Value.stageFrom <= mapStageSetup.Number && mapStageSetup.Number <= p.Value.stageTo);
            if (num2 == -1)
            {
                Debug.LogError(string.Format("MapController.PrepareRegions() : invalid region found. StageNumber = {0}", mapStageSetup.Number));
            }
            else
            {
                if (targetIndex != num2)
                {
                    targetIndex = num2;
                    Region region = new Region
                    {
                        RegionIndex = RegionListProp.Count
                    };
                    RegionListProp.Add(region);
                    region.RegionName = list[num2].Key;
                    region.Core = list[num2].Value;
                    region.StageCount = region.Core.stageTo - region.Core.stageFrom + 1;
                    UpdateRegion(region);
                }
                stage.Region = RegionListProp[RegionListProp.Count - 1];
                mapStageSetup.Info.countryLabelText = stage.Region.CodeName;
                // A stage without city data keeps no city texts (GetStageName names it by number).
                if (stage.City != null)
                {
                    mapStageSetup.Info.dotExcelKey = stage.City.baseName;
                    mapStageSetup.Info.cityLabelText = stage.City.name;
                    mapStageSetup.Info.triviaText = stage.City.trivia;
                }
            }
        }
        // Checks each region, stopping at the first whose range passes StageLimit. It logs when
        // the region's end stages are missing or belong to another Region, or when its range is
        // inverted; the problems are logged only, and nothing is corrected.
        for (int j = 0; j < RegionListProp.Count; ++j)
        {
            Region region2 = RegionListProp[j];
            if(GameSystem.Config.Contain("StageLimit") && !GameSystem.Config["StageLimit"].IsNullOrEmpty())
            {
                int stageLimit = GameSystem.Config.GetInt("StageLimit");
                if (stageLimit < region2.Core.stageFrom || stageLimit < region2.Core.stageTo)
                {
                    break;
                }
            }
            Stage stage2 = GetStage(region2.Core.stageFrom);
            Stage stage3 = GetStage(region2.Core.stageTo);
            if (stage2 == null || stage2.Region != region2)
            {
                Debug.LogError(string.Format("MapController.PrepareRegions() : invalid region stagefrom value. name = {0}", region2.Core.stageFrom));
            }
            if (stage3 == null || stage3.Region != region2)
            {
                Debug.LogError(string.Format("MapController.PrepareRegions() : invalid region stageto value. name = {0}", region2.Core.stageTo));
            }
            if (region2.Core.stageTo < region2.Core.stageFrom)
            {
                Debug.LogError(string.Format("MapController.PrepareRegions() : invalid region stage count. name = {0}", region2.Core.name));
            }
        }
    }

    /// <summary>
    /// Both loops stop before the last stage of each list.
    /// </summary>
    public void UpdateStageNameLabel()
    {
        for (int i = 0; i < MainStageList.Count - 1; i++)
        {
            MapStageSetup setup = MainStageList[i].Setup;
            setup.UpdateStageNameLabel();
        }
        for (int j = 0; j < SideStageList.Count - 1; j++)
        {
            MapStageSetup setup = SideStageList[j].Setup;
            setup.UpdateStageNameLabel();
        }
    }

    /// <summary>
    /// Recomputes the region totals from Model.GameInfo; null regions and regions without data are
    /// ignored, and missing stages are skipped. A stage counts as cleared when its number is below
    /// NextStage or it appears in the cleared side list. Each non-pinball stage adds 3 to GoalStep
    /// and its record's stars to GainedStar. Example: range 1..5, stage 3 a pinball, NextStage 4,
    /// and records of 3 and 2 stars for stages 1 and 2 give ClearStageCount 3, GoalStep 12 and
    /// GainedStar 5.
    /// </summary>
    private void UpdateRegion(Region regionInfo)
    {
        if (regionInfo == null || regionInfo.Core == null)
        {
            return;
        }
        regionInfo.ClearStageCount = 0;
        regionInfo.GoalStep = 0;
        regionInfo.GainedStar = 0;

        for (int index = regionInfo.Core.stageFrom; index <= regionInfo.Core.stageTo; index++)
        {
            Stage stage = GetStage(index);
            if (stage == null)
            {
                continue;
            }

            if (index < Model.GameInfo.NextStage)
            {
                regionInfo.ClearStageCount++;
            }
            else if (Model.GameInfo.ReadyonlyClearedSideStages.Contains(index))
            {
                regionInfo.ClearStageCount++;
            }

            if (stage.Setup.Type != MapStageSetup.StageKind.Pinball)
            {
                regionInfo.GoalStep += 3;
                StageRecord record;
                if (Model.GameInfo.DictReadOnlyClearRecordInfo.TryGetValue(index, out record))
                {
                    regionInfo.GainedStar += record.star;
                }
            }
        }
    }

    /// <summary>
    /// Wraps a stage child in a Stage with its sprite, MapStageSetup and optional city data, adds
    /// the name label for major stages, and files it by Model.Data.IsSideStageNumber. The lists
    /// stay unsorted until PrepareStages sorts them.
    /// </summary>
    private Stage AddStage(Transform stageRoot, int stageNumber)
    {
        Stage stage = new Stage();
        stage.Root = stageRoot;
        stage.StageNumber = stageNumber;
        stage.tk2dSpriteProp = stageRoot.GetComponent<tk2dSprite>();
        stage.Setup = stageRoot.GetComponent<MapStageSetup>();
        stage.City = Model.Data.FindCity(stageNumber);
        if (stage.Setup.Type == MapStageSetup.StageKind.Major)
        {
            stage.Setup.AddMajorStageNameLabel();
        }
        if (Model.Data.IsSideStageNumber(stageNumber))
        {
            SideStageList.Add(stage);
        }
        else
        {
            MainStageList.Add(stage);
        }
        return stage;
    }

    /// <summary>
    /// Destroys every RageSpline under the stage, inactive ones included, so the map shows only
    /// paths laid by DeployPath.
    /// </summary>
    private void RemoveEditorPath(Stage stage)
    {
        RageSpline[] componentsInChildren = stage.Root.GetComponentsInChildren<RageSpline>(true);
        if (componentsInChildren != null && componentsInChildren.Length > 0)
        {
            RageSpline[] array = componentsInChildren;
            for (int i = 0; i < array.Length; i++)
            {
                UnityEngine.Object.Destroy(array[i].gameObject);
            }
        }
    }

    /// <summary>
    /// Ascending by stage number; main lists need this order for GetStage's index lookup.
    /// </summary>
    private void SortStages(List<Stage> stageList)
    {
        stageList.Sort((x, y) => x.StageNumber - y.StageNumber);
    }

    /// <summary>
    /// Applies the open state and a closed ticket sprite to every stage in the list; PrepareStages
    /// calls it once for each list.
    /// </summary>
    private void UpdateStages(List<Stage> stageList)
    {
        for (int i = 0; i < stageList.Count; i++)
        {
            UpdateStageState(stageList[i].StageNumber, false, false);
            UpdateTicketPointState(stageList[i].StageNumber, false);
        }
    }

    /// <summary>
    /// Refreshes main stages from prevStageCount up to the current location, both ends included, so
    /// the last stage handled by the previous call is handled again. It then refreshes the next
    /// pinball and moves prevStageCount up to the current location.
    /// </summary>
    private void RefreshMainStages()
    {
        for (int i = prevStageCount; i <= CurrentLocationStage.Stage; i++)
        {
            UpdateStageState(i, false, false);
            UpdateTicketPointState(i, false);
            UpdateFog(i);
        }
        UpdateNextPinballStageState(false);
        prevStageCount = CurrentLocationStage.Stage;
    }

    /// <summary>
    /// While IsCanSouthEastAsiaStage accepts NextStage, the first side stage is refreshed and
    /// revealed on every call, because opening it depends on main progress rather than on the
    /// cleared side list.
    /// </summary>
    private void RefreshSideStages()
    {
        if (Model.Data.IsCanSouthEastAsiaStage(Model.GameInfo.NextStage) == true)
        {
            int overOpenStage = Model.Data.GetFirstSideStageNumber();
            if (overOpenStage > 0)
            {
                UpdateStageState(overOpenStage, false, false);
                UpdateTicketPointState(overOpenStage, false);
                UpdateFog(overOpenStage);
            }
        }
        ReadOnlyCollection<int> clearedSideStages = Model.GameInfo.ReadyonlyClearedSideStages;
        int clearedSideStageCount = clearedSideStages.Count;
        // Side stages are refreshed only when the cleared list length has changed since the last
        // call. Each entry opens the stage right after it.
        if (prevStageCount2 != clearedSideStageCount)
        {
            for (int i = 0; i < clearedSideStageCount; i++)
            {
                int nextSideStage = clearedSideStages[i] + 1;
                Stage stage = GetStage(nextSideStage);
                if (stage != null)
                {
                    UpdateStageState(nextSideStage, false, false);
                    UpdateTicketPointState(nextSideStage, false);
                    UpdateFog(nextSideStage);
                }
            }
            prevStageCount2 = clearedSideStageCount;
        }
    }
}
