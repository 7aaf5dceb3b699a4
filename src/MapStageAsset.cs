/*
 * Holds the serialized list of stage records for the map and loads it from Resources by name. Each
 * Data record carries a stage's position, path tangents, number and kind, plus a TicketPointData
 * when hasTicketPoint is set.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 맵 스테이지를 파일로 내보내고 불러오는 에셋.
/// </summary>
public class MapStageAsset : UnityEngine.ScriptableObject
{
    const string CONTAINER_PATH = "Assets/Watertoss/Resources/MapStagesBinary";
    const string CONTAINER_NAME = "MapStagesBinary";

    public List<Data> _data = new List<Data>();

    [System.Serializable]
    public class TicketPointData
    {
        public Vector3 PositionOffset;

        public Vector3 AngleTip;

        public Vector3 AngleTail;
    }

    [System.Serializable]
    public class Data
    {
        public TicketPointData TicketData;

        public Vector3 pos;

        public Vector3 offsetInterior;

        public Vector3 offsetExterior;

        public int number;

        public int level;

        public bool hasTicketPoint;

        public bool forceWirelessTower;

        public int constructLevel;	/**<건설 레벨(건설중인 스테이지 이전의 스테이지부터 현재 건설중인 스테이지까지 켜줌)*/
    };

    public static bool LoadMapStageAsset(out List<Data> data)
    {
        MapStageAsset asset = Resources.Load(CONTAINER_NAME, typeof(MapStageAsset)) as MapStageAsset;
        // With no asset of this type under the name, data is null and the result is false.
        if (asset == null)
        {
            data = null;
            return false;
        }

        // The list reference is taken before the asset is unloaded.
        data = asset._data;
        Resources.UnloadAsset(asset);

        return true;
    }
}
