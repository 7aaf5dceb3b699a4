/*
 * Turns server records into mail objects. Mail.From reads the record's Type and hands it to the
 * matching subclass factory. Each factory creates an instance and calls the shared UpdateFrom to
 * fill id, sender, receiver, time and type, then reads its own Content fields. HeartMail can also
 * round-trip through JSON, storing its time as the ToBinary Int64 in string form.
 */
using Melvezo;
using Newtonsoft.Json;
using Parse;
using System;
using System.Collections.Generic;
using UnityEngine;
using WaterToss;

public class Mail
{
	public string mailId;
	public string senderId;
	public string receiverId;
	public DateTime createTime;
	public string type;
	public Person sender;

	/// <summary>
	/// Types other than heart, permitRequest and message log an error and return null, so callers
	/// must handle a null mail.
	/// </summary>
	public static Mail From(ParseObject parseObj)
	{
		string typeStr = parseObj.GetOrDefault<string>("Type");
		switch (typeStr)
		{
			case "heart": return HeartMail.From(parseObj);
			case "permitRequest": return PermitRequestMail.From(parseObj);
			case "message": return MessageMail.From(parseObj);
			default:
				Debug.LogError("Mail.From(): Unknown Type: " + typeStr);
				return null;
		}
	}

	protected void UpdateFrom(ParseObject parseObj)
	{
		this.mailId = parseObj.ObjectId;
		this.senderId = parseObj.GetOrDefault<string>("Sender");
		this.receiverId = parseObj.GetOrDefault<string>("Receiver");
		// A record with no creation time gets DateTime.MinValue rather than a null.
		this.createTime = (parseObj.CreatedAt != null) ? parseObj.CreatedAt.Value : DateTime.MinValue;
		this.type = parseObj.GetOrDefault<string>("Type");
		// When no person matches the sender id, this falls back to the person under a fixed id;
		// sender is still null if that lookup also finds nothing.
		this.sender = Model.UserInfo.FindPerson(senderId) ?? Model.UserInfo.FindPerson("321654987");
	}
}

public class HeartMail : Mail
{
	public static HeartMail From(ParseObject parseObj)
	{
		var mail = new HeartMail();
		mail.UpdateFrom(parseObj);
		return mail;
	}

	public void Serialize(JsonTextWriter jsonWriter)
	{
		jsonWriter.WriteStartObject("HeartMail");
		jsonWriter.WriteKeyValue("ObjectId", this.mailId);
		jsonWriter.WriteKeyValue("SenderId", this.senderId);
		jsonWriter.WriteKeyValue("ReceiverId", this.receiverId);
		// ToBinary keeps the DateTime Kind, and Deserialize reverses it with Int64.Parse and
		// DateTime.FromBinary.
		jsonWriter.WriteKeyValue("Time", this.createTime.ToBinary().ToString());
		jsonWriter.WriteEndObject();
	}

	/// <summary>
	/// Reads back the keys Serialize writes; type is not stored, so it is set to "heart" here.
	/// </summary>
	public static HeartMail Deserialize(JsonTextReader jsonReader)
	{
		var mail = new HeartMail();

		jsonReader.FindObject("ObjectId", out mail.mailId);
		jsonReader.FindObject("SenderId", out mail.senderId);
		jsonReader.FindObject("ReceiverId", out mail.receiverId);

		string timeStr;
		jsonReader.FindObject("Time", out timeStr);
		mail.createTime = DateTime.FromBinary(Int64.Parse(timeStr));

		mail.type = "heart";
		mail.sender = Model.UserInfo.FindPerson(mail.senderId) ?? Model.UserInfo.FindPerson("321654987");
		return mail;
	}
}

public class PermitRequestMail : Mail
{
	public int requestStage;

	public static PermitRequestMail From(ParseObject parseObj)
	{
		var mail = new PermitRequestMail();
		mail.UpdateFrom(parseObj);

		var kv = parseObj.GetOrDefault<Dictionary<string, object>>("Content");
		// Stage must exist in Content, since the dictionary indexer throws on a missing key;
		// Convert.ToInt32 accepts any numeric type the decoded value may have.
		mail.requestStage = Convert.ToInt32(kv["Stage"]);

		return mail;
	}
}

public class MessageMail : Mail
{
	public string title;
	public string text;
	public bool notice;
	public int cash;
	public int mileage;
	public int magnet;
	public int vortex;
	public int clock;
	public int gold;
	public int bstaff;

	/// <summary>
	/// True when any reward count is above zero, so a mail with all counts at 0 or below carries no
	/// gift.
	/// </summary>
	public bool hasGift { get { return cash > 0 || mileage > 0 || magnet > 0 || vortex > 0 || clock > 0 || gold > 0 || bstaff > 0; } }

	public static MessageMail From(ParseObject parseObj)
	{
		var mail = new MessageMail();
		mail.UpdateFrom(parseObj);

		var kv = parseObj.GetOrDefault<Dictionary<string, object>>("Content");
		// The raw Content title is only the fallback handed to LocaleText along with the record.
		var defaultText = Convert.ToString(kv.GetOrDefault("Title"));
		mail.title = ParseController.LocaleText(parseObj, "Title", defaultText);
		defaultText = Convert.ToString(kv.GetOrDefault("Text"));
		mail.text = ParseController.LocaleText(parseObj, "Text", defaultText);
		// Convert.ToBoolean and Convert.ToInt32 turn a null value into false and 0.
		mail.notice = Convert.ToBoolean(kv.GetOrDefault("Notice"));

		mail.cash = Convert.ToInt32(kv.GetOrDefault("cash"));
		mail.mileage = Convert.ToInt32(kv.GetOrDefault("mileage"));
		mail.magnet = Convert.ToInt32(kv.GetOrDefault("magnet"));
		mail.vortex = Convert.ToInt32(kv.GetOrDefault("vortex"));
		mail.clock = Convert.ToInt32(kv.GetOrDefault("clock"));
		mail.gold = Convert.ToInt32(kv.GetOrDefault("gold"));
		// The stored key blue_staff fills the bstaff field.
		mail.bstaff = Convert.ToInt32(kv.GetOrDefault("blue_staff"));

		return mail;
	}
}
