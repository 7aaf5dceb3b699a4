/*
 * Schedules or cancels local push messages per PushType, with Init and Update hooks.
 */
using UnityEngine;
using System;

public interface ILocalPushRegister 
{
	void Init(Transform root);
	void Update();

	void RegisterPush(LocalPushController.PushType type, string message, DateTime time);
	void UnregisterPush(LocalPushController.PushType type);
}
