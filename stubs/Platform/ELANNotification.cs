// Stand-in for ELAN (Easy Local Android Notifications)' ELANNotification component: send() records the scheduled
// notification in ELANNotification.Scheduled, cancel() removes it; each call prints a line; nothing reaches a device.
using System.Collections.Generic;
using UnityEngine;

public enum EnumTimeType { Secs }

public class ELANNotification : MonoBehaviour
{
	// One scheduled notification: Android id, title, text and the delay in seconds.
	public sealed record Entry(int id, string title, string message, int seconds);

	// The notifications scheduled now, oldest first; an id appears at most once, as on Android.
	public static readonly List<Entry> Scheduled = new List<Entry>();

	public int _idAndroid;
	public string _title;
	public string _message;
	public int _time_secs;
	public EnumTimeType _timeType;
	public string _notificationActivityFullName;
	public bool _forcePlayer;
	public bool _vibrateEx;

	// Schedules this notification; one already scheduled under the same id is replaced.
	public void send()
	{
		Scheduled.RemoveAll(e => e.id == _idAndroid);
		Scheduled.Add(new Entry(_idAndroid, _title, _message, _time_secs));
		System.Console.WriteLine("ELANNotification: schedule " + _idAndroid + " \"" + _message + "\" in " + _time_secs + " s");
	}

	public void cancel()
	{
		Scheduled.RemoveAll(e => e.id == _idAndroid);
		System.Console.WriteLine("ELANNotification: cancel " + _idAndroid);
	}
}
