/*
 * Holds the signed-in player's own account data on top of Person: friend and ignored-friend id
 * lists, the time a heart was last sent to each id, play streak counts, block info and several
 * account strings. From sets Id and then fills the rest through UpdateFrom from a server record.
 * Serialize and Deserialize round-trip only the profile fields and the three collections, each
 * written as an object with a Count followed by an array that is read back by that Count. The
 * streak, block and account string fields are filled only by UpdateFrom.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Parse;
using Newtonsoft.Json;
using Melvezo;
using System;

public class Me : Person
{
	public int dailyCombo;
	// 연속접속일 수
	public int accPlayDay;
	//Block
	public DateTime blockTime;

	public List<string> friendIds = new List<string>();
	public List<string> ignoredFriendIds = new List<string>();
	public Dictionary<string, DateTime> heartSentTimeById = new Dictionary<string, DateTime>();

	public string blockReason = string.Empty;
	public string referer = string.Empty;
	public string npsN = string.Empty;
	public string calsariaAccessToken = string.Empty;
	public string calsariaDeviceId = string.Empty;

	/// <summary>
	/// Instances come only from From, Deserialize or a subclass.
	/// </summary>
	protected Me() { }

	public static Me From(ParseObject obj)
	{
		Me me = new Me();

		me.Id = obj.GetOrDefault<string>("Id");
		me.UpdateFrom(obj);

		return me;
	}

	public override void Serialize(JsonTextWriter writer)
	{
		writer.WriteStartObject("UserData");

		writer.WriteKeyValue("Id", Id);
		writer.WriteKeyValue("Name", Name);
		writer.WriteKeyValue("MaxStage", MaxStage);
		writer.WriteKeyValue("ImageUrl", ImageUrl);

		writer.WriteKeyValue("FacebookId", FacebookId);
		writer.WriteKeyValue("TwitterId", TwitterId);
		writer.WriteKeyValue("WelsaRaId", WelsaRaId);

		// Count is written before the array so Deserialize knows how many items to read.
		writer.WriteStartObject("FriendIds");
		writer.WriteKeyValue("Count", friendIds.Count);
		writer.WriteStartArray("Friend");
		for (int i = 0; i < friendIds.Count; ++i)
			writer.WriteValue(friendIds[i]);
		writer.WriteEndArray();
		writer.WriteEndObject();

		writer.WriteStartObject("IgnoredFriendIds");
		writer.WriteKeyValue("Count", ignoredFriendIds.Count);
		writer.WriteStartArray("IgnoredFriend");
		for (int i = 0; i < ignoredFriendIds.Count; ++i)
			writer.WriteValue(ignoredFriendIds[i]);
		writer.WriteEndArray();
		writer.WriteEndObject();

		writer.WriteStartObject("HeartSentTimes");
		writer.WriteKeyValue("Count", heartSentTimeById.Count);
		writer.WriteStartArray("SentTime");
		for (int i = 0; i < heartSentTimeById.Count; ++i)
		{
			// Each entry becomes an object with Id and Time, the time stored as a ToBinary string
			// like in HeartMail.
			var pair = heartSentTimeById.ElementAt(i);

			writer.WriteStartObject();
			writer.WriteKeyValue("Id", pair.Key);
			writer.WriteKeyValue("Time", pair.Value.ToBinary().ToString());
			writer.WriteEndObject();
		}
		writer.WriteEndArray();
		writer.WriteEndObject();

		writer.WriteEndObject();
	}

	public static Me Deserialize(JsonTextReader jsonReader)
	{
		Me me = new Me();

		string facebookId = string.Empty;

		string name = string.Empty;
		string imageUrl = string.Empty;

		jsonReader.FindObject("Id", out me.Id);
		jsonReader.FindObject("Name", out name);
		jsonReader.FindObject("MaxStage", out me.MaxStage);
		jsonReader.FindObject("ImageUrl", out imageUrl);
		jsonReader.FindObject("FacebookId", out me.FacebookId);
		jsonReader.FindObject("TwitterId", out me.TwitterId);
		jsonReader.FindObject("WelsaRaId", out me.WelsaRaId);

		// Name and ImageUrl are read into locals and applied through the Name member and
		// UpdateImageUrl.
		me.Name = name;
		me.FacebookId = facebookId;
		me.UpdateImageUrl(imageUrl);

		// Each collection block is optional; when its property is absent, that collection stays
		// empty.
		if (jsonReader.FindProperty("FriendIds"))
		{
			int count = 0;
			jsonReader.FindObject("Count", out count);

			if (jsonReader.FindProperty("Friend"))
			{
				// FindProperty leaves the reader on the array start, so each Read in the loop moves
				// onto the next item and the Read after the loop consumes the array end.
				for (int i = 0; i < count; ++i)
				{
					var read = jsonReader.Read();

					// An item that reads with a null Value is skipped but still uses up one of
					// Count.
					if (read && jsonReader.Value == null)
						continue;

					var id = jsonReader.Value as string;

					// Null and empty ids are dropped, so Count 3 over ["a", null, ""] leaves
					// friendIds as ["a"].
					if (!id.IsNullOrEmpty())
						me.friendIds.Add(id);
				}

				jsonReader.Read();
			}
		}

		if (jsonReader.FindProperty("IgnoredFriendIds"))
		{
			int count = 0;
			jsonReader.FindObject("Count", out count);

			if (jsonReader.FindProperty("IgnoredFriend"))
			{
				for (int i = 0; i < count; ++i)
				{
					var read = jsonReader.Read();

					if (read && jsonReader.Value == null)
						continue;

					var id = jsonReader.Value as string;

					if (!id.IsNullOrEmpty())
						me.ignoredFriendIds.Add(id);
				}

				jsonReader.Read();
			}
		}

		if (jsonReader.FindProperty("HeartSentTimes"))
		{
			int count = 0;
			jsonReader.FindObject("Count", out count);

			if (jsonReader.FindProperty("SentTime"))
			{
				// Each iteration takes the next Id and Time pair through FindObject.
				for (int i = 0; i < count; ++i)
				{
					string toId;
					string timeStr;
					DateTime time = DateTime.MinValue;

					jsonReader.FindObject("Id", out toId);
					jsonReader.FindObject("Time", out timeStr);

					// A missing or empty Time leaves DateTime.MinValue for that id.
					if (!string.IsNullOrEmpty(timeStr))
					{
						time = DateTime.FromBinary(Int64.Parse(timeStr));
					}

					// Dictionary.Add throws ArgumentException if the same id appears twice.
					me.heartSentTimeById.Add(toId, time);
				}
			}
		}

		return me;
	}

	/// <summary>
	/// Replaces the three collections with new ones built from the record instead of merging.
	/// Cast&lt;string&gt; and the DateTime cast throw InvalidCastException if a stored element has
	/// another type.
	/// </summary>
	public override void UpdateFrom(ParseObject obj)
	{
		base.UpdateFrom(obj);
		friendIds = obj.GetOrDefault<List<object>>("Friends").Cast<string>().ToList();
		ignoredFriendIds = obj.GetOrDefault<List<object>>("IgnoredFriends").Cast<string>().ToList();
		heartSentTimeById = obj.GetOrDefault<Dictionary<string, object>>("HeartSentTime").ToDictionary(a => a.Key, a => (DateTime)a.Value);
		dailyCombo = obj.GetOrDefault<int>("DailyCombo");
		accPlayDay = obj.GetOrDefault<int>("AccPlayDay");
		blockTime = obj.GetOrDefault<DateTime>("BlockTime");
		blockReason = obj.GetOrDefault<string>("BlockReason");
		this.referer = obj.GetOrDefault<string>("Referer");
		this.npsN = obj.GetOrDefault<string>("Npsn");
		this.calsariaAccessToken = obj.GetOrDefault<string>("CalsariaAccessToken");
		this.calsariaDeviceId = obj.GetOrDefault<string>("CalsariaDeviceId");
	}
}
