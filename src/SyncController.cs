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
        public int ServerValue1;
        public int ServerValue2;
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
    int bufferedCoin;    // Buffered Coin


    [Handler]
     void Handler_RequestSync(RequestSync request)
    {
        if (isSyncing)
        {
            ResponseFailed(request.bbs, SyncError.Syncing);
            return;
        }

        if (Convert.ToString(request.bbs) != "Login" && !loginController.jpr)
        {
            ResponseFailed(request.bbs, SyncError.Failed);
            return;
        }

        isSyncing = true;
        StartSync(request);
    }

    [Handler(HandlerPriority.Early)]
     void Handler_SyncResponse(SyncResponse response)
    {
        if (response.Success)
        {
            isSyncing = false;
        }
        else if (response.Error == SyncError.Syncing)
        {
            isSyncing = true;
        }
        else
        {
            isSyncing = false;

            // 기다리던 Request에 NotSynced를 보냄
            var msg = new NotSyncedForIdleMsg { Error = response.Error };
            IdleMessageController.Enqueue(msg);

            bufferedNewAchievements = null;
            bufferedIncreasedAchievements = null;
            bufferedMaxAchievements = null;
            bufferedCoin = 0;
        }
    }

    [Handler]
     void Handler_Cloud_RecordStageClear(Cloud.RecordStageClears.Response response)
    {
        if (response.jpq && response.elh >= 0)
        {
            SuccessUploadRecords(response);
            ResponseSuccess(response.bbs, true, response.ena, response.enb, response.ࢊ.elf);
        }
        else if (response.jpq)
        {
            if (response.elh == -1)
            {
                Model.fnt.FoundCheatRecord();
                GameSystem.Dispatch(new StorageController.RequestSave { fxw = true });
                ResponseFailed(response.bbs, SyncError.Cheated);
            }
        }
        else
        {
            ResponseFailed(response.bbs, SyncError.Failed);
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
        if (!message.ࠨ)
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
        if (!response.jpq)
        {
            Model.fnt.UnsyncedAchievements();
            ResponseFailed(response.bbs, SyncError.Failed);
        }
        else
        {
            Model.fnt.SyncedAchievements();
            GameSystem.Dispatch(new StorageController.RequestSave { fxw = true });

            if (Model.fnt.jtl > 0)
            {
                UploadAchievements(response.bbs);
            }
            else
            {
                UploadLocalRecord(response.bbs);
            }
        }
    }

    void SuccessUploadRecords(Cloud.RecordStageClears.Response response)
    {
        Model.fnt.SyncToServer(Model.fnt.ࢍ, response.ena, response.enb);
        Model.fnt.SetMinItemsFromParse(response.ࢊ.elf);
        Model.fnt.SyncedRecords(response.enc);
        GameSystem.Dispatch(new StorageController.RequestSave { fxw = true });
    }

    void StartSync(RequestSync request)
    {
        bufferedNewAchievements = request.NewAchievements;
        bufferedIncreasedAchievements = request.IncreasedAchievements;
        bufferedMaxAchievements = request.MaxAchievements;

        UploadAchievements(request.bbs);
    }

    void UploadAchievements(object arg)
    {
        if (Model.fnt.jtl == 0)
        {
            UploadLocalRecord(arg);
            return;
        }

        // achievements
        var achievements = new Dictionary<string, bool>(Model.fnt.ࡓ.iqf);
        if (bufferedNewAchievements != null)
            foreach (var item in bufferedNewAchievements)
            {
                achievements.AddIfNotExist(item.Key.ToString(), true);
            }

        // collections
        var collections = new Dictionary<string, int>(Model.fnt.jtd.iqf);
        if (bufferedIncreasedAchievements != null)
            foreach (var item in bufferedIncreasedAchievements)
            {
                var value = Convert.ToInt32(item.Value);
                collections.AddIfNotExist(item.Key.ToString(), value);
            }

        // costumes
        var costumes = new Dictionary<string, string>(Model.fnt.jtf.iqf);
        if (bufferedMaxAchievements != null)
            foreach (var item in bufferedMaxAchievements)
            {
                var value = Convert.ToString(item.Value);
                costumes.AddIfNotExist(item.Key.ToString(), value);
            }

        var coin = Model.fnt.jtc;
        if (coin == 0 && bufferedCoin > 0)
            coin = bufferedCoin;

        UploadAchievement.CallAsync(achievements, collections, costumes, coin).ࡽ.bbs = arg;
    }

    void UploadLocalRecord(object arg)
    {
        var records = Model.fnt.jtg;
        var recordList = records.ToList();

        if (!GameSystem.Config.GetBool("SideStage"))
        {
            recordList.RemoveAll(record => record.fjo >= 5000);
        }

        if (isPlayingStage && recordList.Count > 0)
        {
            recordList.RemoveLast();
        }

        if (recordList.Count == 0)
        {
            ResponseSuccess(arg, false);
            return;
        }

        RecordStageClears.CallAsync(recordList).ࡽ.bbs = arg;
    }

    bool RemainRequests()
    {
        int playingCount = isPlayingStage ? 1 : 0;
        if (Model.fnt.jtl > 0 || Model.fnt.jtg.Count > playingCount)
            return true;

        return false;
    }

    void ResponseSuccess(object arg, bool uploaded, int serverValue1 = 0, int serverValue2 = 0, Dictionary<string, object> minItems = null)
    {
        if (uploaded && RemainRequests())
            UploadAchievements(arg);
        else
        {
            var res = new SyncResponse()
            {
                Success = true, Uploaded = uploaded,
                ServerValue1 = serverValue1, ServerValue2 = serverValue2,
                MinItems = minItems
            };
            GameSystem.Dispatch(res, arg);
        }
    }

    void ResponseFailed(object arg, SyncError error = SyncError.Failed)
    {
        var res = new SyncResponse()
        {
            Error = error
        };
        GameSystem.Dispatch(res, arg);
    }
}
