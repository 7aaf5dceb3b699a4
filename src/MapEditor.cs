/*
 * Holds an editor font and the stage-layout JSON path.
 */
using UnityEngine;


public class MapEditor : MonoBehaviour
{
    public Font font_;  // 폰트

    public string stageLocateSchemaFile = "Assets/WaterToss/Resources/MapStages.json";
}
