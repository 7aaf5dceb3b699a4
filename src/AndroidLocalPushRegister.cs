/*
 * Keeps one notification component per push type as a child of the transform given to Init, and
 * fills in its fields. The component then schedules the reminder itself when the app pauses or
 * quits. Init must run first, because both RegisterPush and UnregisterPush search that transform's
 * children for a component whose pushType matches.
 */
using UnityEngine;
using System;

public class AndroidLocalPushRegister : ILocalPushRegister
{
	private Transform PushTransform;

	public AndroidLocalPushRegister()
	{
	}
	
	public void Init(Transform pushTransform)
    {
		PushTransform = pushTransform;
	}
	
	public void Update()
    {
	}
	
	public void RegisterPush(LocalPushController.PushType pushType, string message, DateTime time)
    {
		ELANNotificationEx elanNotification = null;
		
		ELANNotificationEx[] elanNotificationExs = PushTransform.GetComponentsInChildren<ELANNotificationEx>();
		foreach (ELANNotificationEx elan in elanNotificationExs)
        {
			if (elan.pushType == pushType)
            {
				elanNotification = elan;
				break;
			}
		}
		
		if (elanNotification == null)
        {
			// With no match, a child named after the type, such as LocalPush_Heart, is created, so
			// later calls for that type find and reuse it.
			GameObject go = new GameObject();
			go.name = "LocalPush_" + pushType.ToString();
			go.transform.parent = PushTransform;

			elanNotification = go.AddComponent<ELANNotificationEx>();
		}
		
		elanNotification.pushType = pushType;
		
		// The Android id is the enum value (Heart 0, Ticket 1), so the two types never share an
		// id.
		elanNotification._idAndroid = (int)pushType;
		elanNotification._title = LocaleConfig.GAME_NAME;
		elanNotification._message = message;
		elanNotification.PushTime = time;
		elanNotification._timeType = EnumTimeType.Secs;
		elanNotification._notificationActivityFullName = "com.cyletix.melvezo.ringtoss.RingtossUnityActivity";
		elanNotification._forcePlayer = true;
		elanNotification._vibrateEx = true;
	}
	
	public void UnregisterPush(LocalPushController.PushType pushType)
    {
		ELANNotificationEx[] elanNotificationExs = PushTransform.GetComponentsInChildren<ELANNotificationEx>();
		foreach (ELANNotificationEx elan in elanNotificationExs)
        {
			if (elan.pushType == pushType)
            {
				elan.cancel();
				
				// Setting PushTime to DateTime.MinValue stops ELANNotificationEx from sending this
				// reminder again on the next pause or quit, because it sends only times later than
				// now.
				elan.PushTime = DateTime.MinValue;
				break;
			}
		}
	}
}
