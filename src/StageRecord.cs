/*
 * Maps Parse stage results into StageRecord objects, and reduces either a Parse result or a full
 * record to a StageConciseRecord holding only the id, stage number and time.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using Parse;

public class StageRecord
{
	public string	recordId;
	public int		stage;
	public float	time;
	public int		star;

	public int		climateID;
	public int		presentID;
	public DateTime firstClearTm;
	public DateTime	lastPlayTime;
	public int		replayCount;
	public int		EarnedGold;
	public int		EarnedMileage;

	public Dictionary<string, int>	usedItems;

	public StageRecord()
	{
		this.usedItems = new Dictionary<string, int>();
	}

	public static StageRecord From(ParseObject tParseRes)
	{
		StageRecord info = new StageRecord();
		info.recordId			= tParseRes.GetOrDefault<string>("Id");
		info.stage			= tParseRes.GetOrDefault<int>("Stage");
		info.time			= tParseRes.GetOrDefault<float>("Time");
		info.star			= tParseRes.GetOrDefault<int>("Star");
		// A stored star count below 1, including a missing one read as 0, is raised to 1.
		info.star			= Math.Max(info.star, 1);
		info.firstClearTm	= tParseRes.GetOrDefault<DateTime>("FirstClearTime");
		// A missing first-clear time comes back as MinValue and is replaced by the current UTC
		// time.
		if (info.firstClearTm == DateTime.MinValue) {
			info.firstClearTm = DateTime.UtcNow;
		}

		return info;
	}
}

public class StageConciseRecord
{
	public string recordId;
	public int stage;
	public float time;

	public static StageConciseRecord From(ParseObject node)
	{
		return new StageConciseRecord() {
			recordId = node.GetOrDefault<string>("Id"),
			stage = node.GetOrDefault<int>("Stage"),
			time = node.GetOrDefault<float>("Time"),
		};
	}

	/// <summary>
	/// Copies the three shared fields, so a full record and a Parse result give the same concise
	/// form.
	/// </summary>
	public static StageConciseRecord From(StageRecord stageRecord)
	{
		return new StageConciseRecord() {
			recordId	= stageRecord.recordId,
			stage		= stageRecord.stage,
			time		= stageRecord.time,
		};
	}
}
