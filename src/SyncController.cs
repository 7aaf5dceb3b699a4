/*
 * Uploads locally held progress to the cloud, one sync at a time. A RequestSync sets isSyncing and
 * starts a loop: achievements, collections and costumes are uploaded while GameInfo has cleared
 * stages pending, then stored stage-clear records are sent, and each successful reply restarts the
 * loop until nothing remains. Every outcome ends as a SyncResponse dispatched to the request's
 * subject, and the early handler of that response clears or keeps the busy flag. Stage start and
 * end messages keep isPlayingStage current, so the record of a stage still in play is held back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud;
using Melvezo;
using WaterToss;
using Debug = UnityEngine.Debug;

public class SyncController : Module
{
    public class RequestSync : MessageBase
    {
        public int MessageArg;

        public Dictionary<string, object> NewAchievements;
        public Dictionary<string, object> IncreasedAchievements;
        public Dictionary<string, object> MaxAchievements;
    }

    public enum SyncError
    {
        /// <summary>
        /// Numbering starts at 1, and a SyncResponse defaults to Failed even on success, so
        /// receivers check Success before Error.
        /// </summary>
        Failed = 1,
        Syncing,
        Cheated,
    }

    public class SyncResponse : MessageBase
    {
        public bool Success;
        public bool Pending;
        public bool Uploaded;
        public SyncError Error = SyncError.Failed;
        public int Gold;
        public int Mileage;
        public Dictionary<string, object> MinItems;
    }

    public class NotSyncedForIdleMsg : MessageBase
    {
        public SyncError Error = SyncError.Failed;
    }

    [Injection(false)]
     ParseController parseController = null;
    [Injection(false)]
     LoginController loginController = null;

    bool isSyncing;    // During Syncing
    bool isPlayingStage;    // Exist Playing StageRecord
    Dictionary<string, object> bufferedNewAchievements;    // Buffered NewAchievements
    Dictionary<string, object> bufferedIncreasedAchievements;    // Buffered IncreasedAchievements
    Dictionary<string, object> bufferedMaxAchievements;    // Buffered MaxAchievements
    int bufferedSharkFeedingCount;    // Buffered SharkFeedingCount


    [Handler]
     void Handler_RequestSync(RequestSync request)
    {
        // A second request while one is running is answered with Syncing rather than queued.
        if (isSyncing)
        {
            ResponseFailed(request.Subject, SyncError.Syncing);
            return;
        }

        // A Login subject passes before login completes; any other subject needs an active login.
        if (Convert.ToString(request.Subject) != "Login" && !loginController.IsLoggedIn)
        {
            ResponseFailed(request.Subject, SyncError.Failed);
            return;
        }

        isSyncing = true;
        StartSync(request);
    }

    [Handler(HandlerPriority.Early)]
     void Handler_SyncResponse(SyncResponse response)
    {
        // Runs early so the flag is settled before other handlers see the reply.
        if (response.Success)
        {
            isSyncing = false;
        }
        else if (response.Error == SyncError.Syncing)
        {
            // A Syncing failure is the reply to a rejected duplicate request, so the sync already
            // running keeps the flag.
            isSyncing = true;
        }
        else
        {
            isSyncing = false;

            // 기다리던 Request에 NotSynced를 보냄 (a cheat's popup closes into ParseController's quit)
            var msg = new NotSyncedForIdleMsg { Error = response.Error };
            IdleMessageController.Enqueue(msg, response.Error == SyncError.Cheated ? "ParseController/Cheated" : null);

            // Buffers belonging to the failed sync are dropped, so a later request starts from its
            // own data.
            bufferedNewAchievements = null;
            bufferedIncreasedAchievements = null;
            bufferedMaxAchievements = null;
            bufferedSharkFeedingCount = 0;
        }
    }

    [Handler]
     void Handler_Cloud_RecordStageClear(Cloud.RecordStageClears.Response response)
    {
        // A non-negative code with no error means the records were accepted. The reply carries the
        // server's gold, mileage and item minimums.
        if (response.hasNoError && response.response >= 0)
        {
            SuccessUploadRecords(response);
            ResponseSuccess(response.Subject, true, response.Gold, response.Mileage, response.Items.dictionary);
        }
        else if (response.hasNoError)
        {
            if (response.response == -1)
            {
                // A code of -1 marks the records as cheated: GameInfo records the cheat and it is
                // saved immediately, before the Cheated failure is sent.
                Model.GameInfo.FoundCheatRecord();
                GameSystem.Dispatch(new StorageController.RequestSave { saveNow = true });
                ResponseFailed(response.Subject, SyncError.Cheated);
            }
        }
        else
        {
            ResponseFailed(response.Subject, SyncError.Failed);
        }
    }

    [Handler]
     void Handler_WaterTossController_StageStarted(WaterTossController.StageStarted message)
    {
        isPlayingStage = true;
    }

    [Handler]
    public void Handler_WaterTossController_StageFinished(WaterTossController.StageFinished message)
    {
        // Cleared finishes do nothing here; the StageClearRecord handler also resets the flag and
        // requests a sync.
        if (!message.clear)
        {
            isPlayingStage = false;
            GameSystem.Dispatch(new RequestSync(), "StageClearRecord");
        }
    }

    [Handler]
    public void Handler_UIController_GameStopped(UIController.GameStopped message)
    {
        isPlayingStage = false;
        GameSystem.Dispatch(new RequestSync(), "StageClearRecord");
    }

    [Handler]
    public void Handler_WaterTossController_StageClearRecord(WaterTossController.StageClearRecord message)
    {
        isPlayingStage = false;
        GameSystem.Dispatch(new RequestSync(), "StageClearRecord");
    }

    [Handler]
    public void Handler_AchievementUploaded(UploadAchievement.Response response)
    {
        if (!response.hasNoError)
        {
            // GameInfo is told the achievements were not synced, and the pending request fails.
            Model.GameInfo.UnsyncedAchievements();
            ResponseFailed(response.Subject, SyncError.Failed);
        }
        else
        {
            Model.GameInfo.SyncedAchievements();
            GameSystem.Dispatch(new StorageController.RequestSave { saveNow = true });

            // While GameInfo still reports cleared stages, the achievement upload repeats;
            // otherwise the loop moves on to stage records.
            if (Model.GameInfo.ClearStageCount > 0)
            {
                UploadAchievements(response.Subject);
            }
            else
            {
                UploadLocalRecord(response.Subject);
            }
        }
    }

    void SuccessUploadRecords(Cloud.RecordStageClears.Response response)
    {
        // The gem count is passed back unchanged; only gold and mileage come from the server.
        Model.GameInfo.SyncToServer(Model.GameInfo.gem, response.Gold, response.Mileage);
        Model.GameInfo.SetMinItemsFromParse(response.Items.dictionary);
        // AcceptCount tells GameInfo how many records the server took.
        Model.GameInfo.SyncedRecords(response.AcceptCount);
        GameSystem.Dispatch(new StorageController.RequestSave { saveNow = true });
    }

    void StartSync(RequestSync request)
    {
        // These buffers last only for this sync and are merged into every achievement upload pass
        // it makes.
        bufferedNewAchievements = request.NewAchievements;
        bufferedIncreasedAchievements = request.IncreasedAchievements;
        bufferedMaxAchievements = request.MaxAchievements;

        UploadAchievements(request.Subject);
    }

    void UploadAchievements(object arg)
    {
        // With no cleared stages pending, the achievement upload is skipped.
        if (Model.GameInfo.ClearStageCount == 0)
        {
            UploadLocalRecord(arg);
            return;
        }

        // achievements
        var achievements = Model.GameInfo.DictReadOnlyAchievementInfo.ToDictionary(a => a.Key.ToString(), a => true);
        // Keys from GameInfo come first, and buffered entries are merged in through AddIfNotExist.
        if (bufferedNewAchievements != null)
            foreach (var item in bufferedNewAchievements)
            {
                achievements.AddIfNotExist(item.Key.ToString(), true);
            }

        // collections
        var collections = Model.GameInfo.DictReadOnlyCollectionInfo.ToDictionary(a => a.Key.ToString(), a => a.Value.IsAcquired);
        if (bufferedIncreasedAchievements != null)
            foreach (var item in bufferedIncreasedAchievements)
            {
                var value = Convert.ToInt32(item.Value);
                collections.AddIfNotExist(item.Key.ToString(), value);
            }

        // costumes
        var costumes = Model.GameInfo.DictReadyonlyCostumeInfo.ToDictionary(a => a.Key.ToString(), a => a.Value.State.ToString());
        if (bufferedMaxAchievements != null)
            foreach (var item in bufferedMaxAchievements)
            {
                var value = Convert.ToString(item.Value);
                costumes.AddIfNotExist(item.Key.ToString(), value);
            }

        var sharkFeedingCount = Model.GameInfo.SharkFeedingCount;
        if (sharkFeedingCount == 0 && bufferedSharkFeedingCount > 0)
            sharkFeedingCount = bufferedSharkFeedingCount;

        // ResponseMessageId carries the request subject, so the reply handler can address the
        // final SyncResponse to it.
        UploadAchievement.CallAsync(achievements, collections, costumes, sharkFeedingCount).Response.ResponseMessageId = arg;
    }

    void UploadLocalRecord(object arg)
    {
        var records = Model.GameInfo.ReadOnlyLocalRecords;
        var recordList = records.ToList();

        if (!GameSystem.Config.GetBool("SideStage"))
        {
            // Side-stage records stay local unless the SideStage config flag is on.
            recordList.RemoveAll(record => record.stage >= GameData.SideStageStartIndex);
        }

        if (isPlayingStage && recordList.Count > 0)
        {
            // While a stage is in play, the last record is held back as the one still being
            // played.
            recordList.RemoveLast();
        }

        if (recordList.Count == 0)
        {
            // Having nothing to send ends the sync as a success with Uploaded false.
            ResponseSuccess(arg, false);
            return;
        }

        RecordStageClears.CallAsync(recordList).Response.ResponseMessageId = arg;
    }

    bool RemainRequests()
    {
        // Example: playing with one stored record and no cleared stages gives 1 > 1, which is
        // false, so the sync ends.
        int playingCount = isPlayingStage ? 1 : 0;
        if (Model.GameInfo.ClearStageCount > 0 || Model.GameInfo.ReadOnlyLocalRecords.Count > playingCount)
            return true;

        return false;
    }

    void ResponseSuccess(object arg, bool uploaded, int gold = 0, int mileage = 0, Dictionary<string, object> minItems = null)
    {
        // After an upload, remaining work restarts the loop instead of replying, so one request
        // can take several rounds.
        if (uploaded && RemainRequests())
            UploadAchievements(arg);
        else
        {
            var res = new SyncResponse()
            {
                Success = true, Uploaded = uploaded,
                Gold = gold, Mileage = mileage,
                MinItems = minItems
            };
            GameSystem.Dispatch(res, arg);
        }
    }

    void ResponseFailed(object arg, SyncError error = SyncError.Failed)
    {
        // Only Error is set, so Success stays false and the amounts stay zero.
        var res = new SyncResponse()
        {
            Error = error
        };
        GameSystem.Dispatch(res, arg);
    }
}
