/*
 * Saves and restores which account provider is bound, as its enum name under
 * "CurrentBindingProvider".
 */
using Newtonsoft.Json;
using System;

public class RestoreInfo
{
	public WelsaRaConstants.Provider CurrentProvider = WelsaRaConstants.Provider.Guest;

	public void Deserialize(JsonTextReader reader)
	{
		string value;
		// Enum.Parse is case-sensitive and throws on a name not in Provider.
		if (reader.FindObject<string>("CurrentBindingProvider", out value))
		{
			// Writes to Model.RestoreInfo rather than this instance's field.
			WaterToss.Model.RestoreInfo.CurrentProvider = (WelsaRaConstants.Provider)Enum.Parse(typeof(WelsaRaConstants.Provider), value);
		}
	}

	public void Serialize(JsonTextWriter writer)
	{
		// Also reads Model.RestoreInfo, not this instance, so both directions go through that
		// shared object.
		writer.WriteKeyValue<string>("CurrentBindingProvider", WaterToss.Model.RestoreInfo.CurrentProvider.ToString());
	}
}
