/*
 * Keeps one star-count marker above each cleared stage on the map and keeps those markers in step
 * with the player's clear records. Markers are pooled prefab objects parented under the Stars
 * transform and tracked by stage id in mapMyStarObjects. Registration, and a login that creates a
 * new account, despawn every marker and rebuild the set from the stored clear records. A cleared
 * stage either spawns a marker, when the result is a new record, or raises the star count of the
 * existing one. The whole Stars root is shown and hidden together with the Map layer.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Melvezo;
using WaterToss;

public class MapInfoController : Melvezo.Module
{
    const float AddPosY = 0.061f;
    const float StarAddPosY = 0.03f;
    private const float FriendAdd = 0.0675f;

    [Injection(false)] MapController ctrlMap;
    [Injection(false)] MapFriendController ctrlMapFriend;
    /// <summary>
    /// Parent of every marker; its active state follows the Map layer, while each marker keeps its
    /// own active flag.
    /// </summary>
    [SceneInjection("MapRoot", "Stars")] Transform transMyStars;

    /// <summary>
    /// Maps stage id to its marker component, so later events can find a marker to update and a
    /// reset can despawn them all.
    /// </summary>
    Dictionary<int, UIMapStarInfoObject> mapMyStarObjects = new Dictionary<int, UIMapStarInfoObject>();

    public MapInfoController () : base() {}

    public override void OnRegistered ()
    {
        // Passing true despawns any existing markers before placing fresh ones from the clear
        // records.
        base.OnRegistered ();
        // stage objectを配置し、starを貼る。
        AddMyStarsObjects (true);
        WaterToss.Model.ServerInfo.UpdateRefreshStatusTime ();
    }

    [Handler("Map")]
    public void Handler_Map_UIELayerManager_Showed(UIELayerManager.Showed ev)
    {
        // Only the shared root is toggled, so markers hidden because their stage frame is inactive
        // stay hidden when the map reappears.
        transMyStars.gameObject.SetActive (ev.isVisible);
    }

    [Handler]
    public void Handler_ParseController_DidFinishLogin(LoginController.LoginFinished ev)
    {
        // Only a new account rebuilds markers from the local records.
        if (ev.IsNewAccount)
        {
            // 新規ユーザーはサーバから転送されたステージデータはないので、調べ直す。
            AddMyStarsObjects (true);
        }
    }

    [Handler(HandlerPriority.Late)]
    void Handler_StageCleared(WaterTossController.StageFinished ev)
    {
        // A failed run leaves every marker unchanged.
        if (!ev.clear) return;

        StageRecord record;
        // The clear record for the current stage must already exist; if it is missing, a warning
        // is logged and nothing else happens.
        if (!Model.GameInfo.DictReadOnlyClearRecordInfo.TryGetValue(Model.StageInfo.stageId, out record))
        {
            Debug.LogWarning ("MapController.Handler_StageCleared() : clear record not found : stage " + Model.StageInfo.stageId);
            return;
        }

        // Only a new record spawns a marker; otherwise the existing marker's count may be raised
        // below.
        if (ev.new_record)
        {
            AddMyStarObject(Model.StageInfo.stageId, record);
        }
        UpdateMyStarObject(Model.StageInfo.stageId, record);
    }

    /// <summary>
    /// Places a single marker the same way as the batch loop, but it stores the marker with
    /// AddOrUpdate and also asks the friend controller to update that stage when it has friends.
    /// </summary>
    void AddMyStarObject (int key, StageRecord val)
    {
        // stage位置情報と同じ情報を持っているフレームを探す。
        MapController.Stage mapFrame = ctrlMap.GetStage (key);
        if (mapFrame == null) return;
        // PINBALLは対象外
        if (mapFrame.Setup.Type == MapStageSetup.StageKind.Pinball) return;

        // 生成
        GameObject infoObject = Helper.SpawnPooledPrefabObject("UI", "MapStarInfo_Prefab", "MapController.AddMyStarObject()");
        infoObject.transform.parent = transMyStars;
        // プレハブのコピー元対象が非表示の場合ローカル位置情報を移してきてしまうので行わない
        // DemoDataで101が見えない原因
        bool isMapPosObjectActive = mapFrame.Root.gameObject.activeSelf;
        Vector3 pos = mapFrame.Root.localPosition;
        // The marker sits slightly above the stage frame: a frame at local (0.5, 0.2, 0) gives a
        // marker at (0.5, 0.261, 0).
        pos.y += AddPosY;
        infoObject.transform.localPosition = pos;

        // Copies the frame's own active flag, so a marker for a hidden frame is spawned inactive.
        infoObject.SetActive(isMapPosObjectActive);

        UIMapStarInfoObject infoCompo = infoObject.GetComponent<UIMapStarInfoObject>();
        infoCompo.StarCount = val.star;
        mapMyStarObjects.AddOrUpdate (key, infoCompo);

        if (ctrlMapFriend.HasFriends (key))
        {
            ctrlMapFriend.UpdatePos(key);
        }
    }

    void UpdateMyStarObject(int key, StageRecord val)
    {
        // A stage with no marker is ignored.
        if (!mapMyStarObjects.ContainsKey (key)) return;
        int maxScore = mapMyStarObjects[key].StarCount;
        // The count never goes down: a marker showing 2 stays at 2 for a record of 1 and becomes 3
        // for a record of 3.
        mapMyStarObjects [key].StarCount = Math.Max (maxScore, val.star);
    }

    void AddMyStarsObjects (bool reset = false)
    {
        if (reset)
        {
            foreach (var item in mapMyStarObjects) {
                Helper.DespawnPooledPrefabObject("UI", item.Value.gameObject);
            }
            mapMyStarObjects.Clear ();
        }

        // 削除しやすいように値を保持しておく。
        var tempRecords = new Dictionary<int,StageRecord> ();
        foreach (var record in Model.GameInfo.DictReadOnlyClearRecordInfo)
        {
            // Without a reset, only stages that lack a marker get one; ids of zero or below are
            // skipped on the next line.
            if (mapMyStarObjects.ContainsKey (record.Key)) continue;
            if (record.Key <= 0) continue;
            tempRecords.Add (record.Key, record.Value);
        }

        foreach (var kv in tempRecords)
        {
            // stage位置情報と同じ情報を持っているフレームを探す。
            MapController.Stage mapFrame = this.ctrlMap.GetStage (kv.Key);
            if (mapFrame == null) continue;
            // PINBALLは対象外
            if (mapFrame.Setup.Type == MapStageSetup.StageKind.Pinball) continue;

            // 生成
            GameObject infoObject = Helper.SpawnPooledPrefabObject("UI", "MapStarInfo_Prefab", "MapController.AddMyStarObject()");
            infoObject.transform.parent = transMyStars;

            // プレハブのコピー元対象が非表示の場合ローカル位置情報を移してきてしまうので行わない
            // DemoDataで101が見えない原因
            bool isMapPosObjectActive = mapFrame.Root.gameObject.activeSelf;
            Vector3 pos = mapFrame.Root.localPosition;
            pos.y += AddPosY;
            infoObject.transform.localPosition = pos;

            infoObject.SetActive(isMapPosObjectActive);

            UIMapStarInfoObject infoCompo = infoObject.GetComponent<UIMapStarInfoObject>();
            infoCompo.StarCount = kv.Value.star;
            // Keys already present were filtered out above, so Add never meets a duplicate here.
            mapMyStarObjects.Add (kv.Key, infoCompo);
        }
    }
}
