using UnityEngine;
using Melvezo;

/// <summary>
/// Registers the device for remote pushes with the locale's GCM sender id. As with the local
/// reminders, only the Android service is used.
/// </summary>
public class PushNotificationController : Module
{
	public PushNotificationController()
	{
	}

	public override void OnRegistered()
	{
		GCM.Register(LocaleConfig.GCM_SENDER_ID);
	}
}
