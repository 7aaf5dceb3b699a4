/*
 * Sends the stored reminder only while the app is in the background: pausing or quitting sends it
 * if PushTime is still ahead, and resuming cancels it.
 */
using UnityEngine;
using System;

public class ELANNotificationEx : ELANNotification
{
    public LocalPushController.PushType pushType;

    private DateTime _pushTime;
    public DateTime PushTime
    {
        get 
        {
            return _pushTime;
        }
        set
        {
            _pushTime = value;
        }
    }
	
    void Update()
    {
    }
	
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            RegisterPush();
        }
        else
        {
            cancel();
        }
    }
	
    void OnApplicationQuit()
    {
        RegisterPush();
    }

    void RegisterPush()
    {
        DateTime now = DateTime.Now;
        if (PushTime > now)
        {
            // Delay from now in whole seconds; a time 90.6 seconds ahead gives 91, because
            // Convert.ToInt32 rounds to the nearest value.
            _time_secs = Convert.ToInt32(PushTime.Subtract(now).TotalSeconds);
            UpdateId();
            send();
        }
    }

    void UpdateId()
    {
        // Restores the id to the push type's value before each send.
        if (_idAndroid != (int)pushType)
        {
            _idAndroid = (int)pushType;
        }
    }
}
