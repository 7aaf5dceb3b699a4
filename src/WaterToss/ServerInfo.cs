/*
 * Keeps server-driven state for the session: throttling timestamps for permit queries and status
 * refreshes, the next daily relogin moment, the events from Parse keyed by Id, and the attendance
 * reward table. The attendance table is filled either from Parse reward JSON or from the saved
 * JSON written by Serialize, and the two JSON methods mirror each other's shape. The Can* checks
 * compare elapsed UTC time against their intervals, while the relogin check uses local time.
 */
using Cloud;
using Melvezo;
using Newtonsoft.Json;
using Parse;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WaterToss
{
	public class ServerEventInfo
	{
		public string Id;

		public DateTime BeginTime;

		public DateTime EndTime;

		public string Message;

		/// <summary>
		/// The message text comes through ParseController.LocaleText rather than a plain column
		/// read.
		/// </summary>
		public static ServerEventInfo From(ParseObject parseObject)
		{
			return new ServerEventInfo
			{
				Id = parseObject.GetOrDefault<string>("Id"),
				BeginTime = parseObject.GetOrDefault<DateTime>("BeginTime"),
				EndTime = parseObject.GetOrDefault<DateTime>("EndTime"),
				Message = ParseController.LocaleText(parseObject, "Message")
			};
		}
	}

	public class AttendanceInfo
	{
		public AttendanceType Type;

		public int Count;
	}

	public class ServerInfo
	{
		public const string ShopButtonTooltipEventId = "ShopButtonTooltip";

		public const string ReviewEventId = "Review";

		/// <summary>
		/// The local hour of day at which UpdateReloginTime schedules the next relogin.
		/// </summary>
		public const int ReloginHour = 4;

		public DateTime LastQueryPermitTime;

		public DateTime LastRefreshStatusTime;

		/// <summary>
		/// Uses the same LastRefreshStatusTime as the automatic refresh; only the threshold
		/// differs, 10 seconds against 900.
		/// </summary>
		public float ManualRefreshInterval = 10f;

		public float QueryPermitInterval = 10f;

		public float RefreshStatusInterval = 900f;

		public DateTime ReloginTime;

		/// <summary>
		/// The number of minutes in 24 hours.
		/// </summary>
		public int DayMinutes = 1440;

		public string Note;

		public string Label;

		public int Limit = 100;

		public List<AttendanceInfo> Attendances = new List<AttendanceInfo>(28);

		public string Extra = string.Empty;

		public Dictionary<string, ServerEventInfo> Events = new Dictionary<string, ServerEventInfo>();

		public void Deserialize(JsonTextReader reader)
		{
			// The list is cleared only when the saved table exists; otherwise the current entries
			// stay as they are.
			if (reader.FindProperty("AttendanceTable", true))
			{
				this.Attendances.Clear();
				int num = 0;
				// The saved count decides how many entries are read; a count of 0 leaves the list
				// empty.
				reader.FindObject("Count", out num);
				if (reader.FindProperty("Attendance", true))
				{
					for (int i = 0; i < num; i++)
					{
						AttendanceInfo attendanceInfo = new AttendanceInfo();
						int num2 = 0;
						// Each entry reads "Type" and then "Count" in the order Serialize wrote
						// them.
						reader.FindObject("Type", out num2);
						attendanceInfo.Type = (AttendanceType)num2;
						int num3 = 0;
						reader.FindObject("Count", out num3);
						attendanceInfo.Count = num3;
						this.Attendances.Add(attendanceInfo);
					}
				}
			}
		}

		public void Serialize(JsonTextWriter writer)
		{
			// Writes the shape that Deserialize reads back: a count followed by an array of type
			// and count pairs.
			writer.WriteStartObject("AttendanceTable");
			writer.WriteKeyValue<int>("Count", this.Attendances.Count);
			writer.WriteStartArray("Attendance");
			for (int i = 0; i < this.Attendances.Count; i++)
			{
				AttendanceInfo attendanceInfo = this.Attendances[i];
				writer.WriteStartObject();
				writer.WriteKeyValue<int>("Type", (int)attendanceInfo.Type);
				writer.WriteKeyValue<int>("Count", attendanceInfo.Count);
				writer.WriteEndObject();
			}
			writer.WriteEndArray();
			writer.WriteEndObject();
		}

		public void UpdateQueryPermitTime()
		{
			this.LastQueryPermitTime = DateTime.UtcNow;
		}

		public void UpdateRefreshStatusTime()
		{
			this.LastRefreshStatusTime = DateTime.UtcNow;
		}

		public bool CanQueryPermit()
		{
			// A timestamp never updated is DateTime.MinValue, so the first check passes; after an
			// update 12 seconds ago with the 10-second interval, the check passes again.
			return DateTime.UtcNow.Subtract(this.LastQueryPermitTime).TotalSeconds > (double)this.QueryPermitInterval;
		}

		public bool CanRefreshStatus()
		{
			return DateTime.UtcNow.Subtract(this.LastRefreshStatusTime).TotalSeconds > (double)this.RefreshStatusInterval;
		}

		public bool CanRefreshStatusManually()
		{
			return DateTime.UtcNow.Subtract(this.LastRefreshStatusTime).TotalSeconds > (double)this.ManualRefreshInterval;
		}

		public void UpdateReloginTime()
		{
			// Uses local time, so the relogin falls at 04:00 on the device clock.
			DateTime now = DateTime.Now;
			this.ReloginTime = new DateTime(now.Year, now.Month, now.Day);
			if (now.Hour >= ReloginHour)
			{
				// At 03:30 the target is 04:00 the same day; at 04:00 or later it moves to 04:00
				// the next day.
				this.ReloginTime = this.ReloginTime.AddDays(1.0);
			}
			this.ReloginTime = this.ReloginTime.AddHours(ReloginHour);
		}

		public bool IsNeedRelogin()
		{
			// True once local time passes ReloginTime, and also before UpdateReloginTime has ever
			// run, since ReloginTime is then DateTime.MinValue.
			return DateTime.Now.Subtract(this.ReloginTime).TotalSeconds > 0.0;
		}

		public void SetEventsFromParse(List<ParseObject> events)
		{
			// Clears first, so a null list leaves no events rather than stale ones.
			this.Events.Clear();
			if (events == null)
			{
				return;
			}
			for (int i = 0; i < events.Count; i++)
			{
				ServerEventInfo serverEventInfo = ServerEventInfo.From(events[i]);
				// Events are keyed by their Id for FindEvent.
				this.Events.AddOrUpdate(serverEventInfo.Id, serverEventInfo);
			}
		}

		public ServerEventInfo FindEvent(string id)
		{
			return this.Events.GetOrDefault(id);
		}

		public void SetAttendancesFromParse(List<Json> rewards)
		{
			this.Attendances.Clear();
			foreach (Json current in rewards)
			{
				AttendanceInfo attendanceInfo = new AttendanceInfo();
				// A reward string not listed below leaves Type at the default value of
				// AttendanceType, and the entry is still added.
				string reward = current.GetString("reward");
				if (reward == "mileage")
				{
					attendanceInfo.Type = AttendanceType.Mileage;
				}
				else if (reward == "cash")
				{
					attendanceInfo.Type = AttendanceType.Gem;
				}
				else if (reward == "magnet")
				{
					attendanceInfo.Type = AttendanceType.Magnet;
				}
				else if (reward == "vortex")
				{
					attendanceInfo.Type = AttendanceType.Vortex;
				}
				else if (reward == "clock")
				{
					attendanceInfo.Type = AttendanceType.Clock;
				}
				else if (reward == "gold")
				{
					attendanceInfo.Type = AttendanceType.Gold;
				}
				else if (reward == "blue_staff")
				{
					attendanceInfo.Type = AttendanceType.BlueStaff;
				}
				attendanceInfo.Count = current.GetInt("count");
				this.Attendances.Add(attendanceInfo);
			}
		}
	}
}
