/*
 * Saves and restores social login flags under a "SNSInfoes" object, with separate groups for
 * Facebook, Twitter and WelsaRa. The Twitter token, secret, id and screen name are read and
 * written straight from the fields of Twitter.Instance, so loading this object also updates that
 * shared instance. Deserialize reads each group only if its property is found.
 */
using Newtonsoft.Json;

/// <summary>
/// Social login state, with Twitter credentials kept on the shared Twitter.Instance object.
/// </summary>
public class SNSInfo
{
	public bool FacebookLogged;

	public string FacebookName;

	public bool TwitterLogged;

	public bool WelsaRaLogged;

	public string Extra;

	public void Deserialize(JsonTextReader reader)
	{
		if (reader.FindProperty("SNSInfoes", true))
		{
			// A group that is missing leaves the current values of its fields unchanged.
			if (reader.FindProperty("FacebookInfoes", true))
			{
				reader.FindObject<bool>("FacebookLogged", out this.FacebookLogged);
				reader.FindObject<string>("FacebookName", out this.FacebookName);
			}
			if (reader.FindProperty("TwitterInfoes", true))
			{
				// The out arguments write straight into the Twitter.Instance fields, replacing any
				// credentials it already holds.
				Twitter twitter = Twitter.Instance;
				reader.FindObject<bool>("TwitterLogged", out this.TwitterLogged);
				reader.FindObject<string>("AccessToken", out twitter.access_token);
				reader.FindObject<string>("AccessTokenSecret", out twitter.access_token_secret);
				reader.FindObject<string>("Id", out twitter.twitter_id);
				reader.FindObject<string>("ScreenName", out twitter.screen_name);
			}
			if (reader.FindProperty("WelsaRaInfoes", true))
			{
				// Read last, to match the order in which Serialize writes this group.
				reader.FindObject<bool>("WelsaRaLogged", out this.WelsaRaLogged);
			}
		}
	}

	public void Serialize(JsonTextWriter writer)
	{
		// Each WriteStartObject here has no matching WriteEndObject, so the Twitter and WelsaRa
		// objects are written nested inside the previous ones.
		writer.WriteStartObject("SNSInfoes");
		writer.WriteStartObject("FacebookInfoes");
		writer.WriteKeyValue<bool>("FacebookLogged", this.FacebookLogged);
		writer.WriteKeyValue<string>("FacebookName", this.FacebookName);
		writer.WriteStartObject("TwitterInfoes");
		Twitter twitter = Twitter.Instance;
		writer.WriteKeyValue<bool>("TwitterLogged", this.TwitterLogged);
		writer.WriteKeyValue<string>("AccessToken", twitter.access_token);
		writer.WriteKeyValue<string>("AccessTokenSecret", twitter.access_token_secret);
		writer.WriteKeyValue<string>("Id", twitter.twitter_id);
		writer.WriteKeyValue<string>("ScreenName", twitter.screen_name);
		writer.WriteStartObject("WelsaRaInfoes");
		writer.WriteKeyValue<bool>("WelsaRaLogged", this.WelsaRaLogged);
	}
}
