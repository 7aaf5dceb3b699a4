/*
 * Batches save requests so that storage is written at most once per waiting window, and can block
 * the main save. RequestSave either saves at once or marks a pending save that Update runs once
 * more than waitingTimeForSave seconds have passed since the first request. The lock flag makes
 * Save drop the pending request without writing. The IAP, language and binding handlers write
 * their own storages directly, whatever the lock.
 */
using UnityEngine;


// FrameWork에서 사용되는 파일을 저장하는 클래스
public class StorageController : Melvezo.Module
{
    public class RequestIAPSave : Melvezo.MessageBase { };
    public class RequestLanguageSave : Melvezo.MessageBase { };
    public class RequestCalsariaBindingSave : Melvezo.MessageBase { };

    #region fields

    /// <summary>
    /// Example: a request at Time.time 10.0 is saved on the first Update where Time.time exceeds
    /// 11.0.
    /// </summary>
    public const float waitingTimeForSave = 1.0f;
    // saveRequestedTimeSaveRequestedFlag
    bool m_isSaveRequested;
    float m_saveRequestedTime;
    // 저장작업 진행여부
    bool m_isSaveLocked = false;
    #endregion


    public override void OnRegistered()
    {
        base.OnRegistered();
    }

    public override void Update()
    {
        base.Update();

        // save 요청후 waitingTimeForSave 기다린 후 실행
        if (m_isSaveRequested && Time.time > (m_saveRequestedTime + waitingTimeForSave))
        {
            Save();
        }
    }



    #region Messages

    public class RequestSave : Melvezo.MessageBase
    {
        // 이 값이 true면 기다리지 않고 즉시 저장한다.
        public bool saveNow = false;
    }

    public class RequestLock : Melvezo.MessageBase
    {
        public bool isLock = false;
    }
    
    [Melvezo.Handler]
    void Handler_StorageController(StorageController.RequestSave msg)
    {
        if (msg.saveNow == true)
        {
            Save();
        }
        else
        {
            // save 는 최대 waitingTimeForSave 이후에 일어난다.
            // save가 요청된 이후라면, time은 리셋되지 않는다.
            if (m_isSaveRequested == false)
            {
                // The time is only taken on the first request, so a burst of requests still saves
                // one second after the first one.
                m_isSaveRequested = true;
                m_saveRequestedTime = Time.time;
            }
        }
    }

    // IAP(인앱결제) 관련 세이브
    [Melvezo.Handler]
    public void Handler_RequestIAPSave(StorageController.RequestIAPSave msg)
    {
        WaterToss.Model.IAPStorage.Save();
    }

    // 언어 관련 세이브
    [Melvezo.Handler]
    public void Handler_RequestIAPSave(StorageController.RequestLanguageSave msg)
    {
        WaterToss.Model.LanguageStorage.Save();
    }

    [Melvezo.Handler]
    public void Handler_RequestCalsariaBindingSave(StorageController.RequestCalsariaBindingSave msg)
    {
        WaterToss.Model.RestoreStorage.Save();
    }

    [Melvezo.Handler]
    public void Handler_Lock(StorageController.RequestLock msg)
    {
        // Locking does not clear a pending request; Save discards it once the wait has passed.
        m_isSaveLocked = msg.isLock;

        // 잠금이 해제된 경우 저장 안함..
        if (msg.isLock == false)
        {
            // Releasing the lock also drops any pending request, so nothing queued before or
            // during the lock is saved.
            m_isSaveRequested = false;
        }
    }
    #endregion


    void Save()
    {
        // When locked the request is dropped, not kept for later.
        if (m_isSaveLocked == true)
        {
            m_isSaveRequested = false;
        }
        else
        {
            WaterToss.Model.Storage.Save();

            // init flag
            m_isSaveRequested = false;
        }
    }
}
