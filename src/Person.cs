/*
 * Holds a player profile built from a Parse row or from saved JSON, and produces the profile
 * picture shown for it. From and Deserialize both end by running the Name setter, which derives
 * DisplayName from the name or, when the name is empty, from a masked Id. GetProfileTexture
 * returns a cached texture, or a bundled portrait for Nana's id, or starts one download of
 * ImageUrl. When the download ends, DownloadFinished stores the texture and dispatches
 * ProfileLoaded, so callers re-query once that message arrives.
 */
using Melvezo;
using static Melvezo.WebModule;
using Newtonsoft.Json;
using Parse;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Person
{
	/// <summary>
	/// Dispatched by DownloadFinished after every download, successful or not, with the person
	/// whose texture has just been set.
	/// </summary>
	public class ProfileLoaded : MessageBase
	{
		public Person Profile;
	}

	/// <summary>
	/// Nana returns this when it is set; otherwise Nana builds a new instance on each call.
	/// </summary>
	private static Person cachedNana = null;

	public const string NanaId = "321654987";

	public string Id;

	public int MaxStage;

	public string FacebookId;

	public string TwitterId;

	public string WelsaRaId;

	private string name;

	/// <summary>
	/// Stays true while a request is in flight, so repeated GetProfileTexture calls send only one
	/// DownloadRequest.
	/// </summary>
	private bool isDownloading;

	/// <summary>
	/// Cached result of GetProfileTexture; UpdateImageUrl clears it when the URL changes, so the
	/// next call fetches again.
	/// </summary>
	private Texture2D profileTexture;

	private string imageUrl;

	private string displayName;

	public string ImageUrl
	{
		get
		{
			return this.imageUrl;
		}
		private set
		{
			this.imageUrl = value;
		}
	}

	public string Name
	{
		get
		{
			return this.name;
		}
		// The setter reads Id, so Id must be assigned before Name; the Nana initializer, From and
		// Deserialize all assign Id first.
		set
		{
			this.name = value;
			if (this.name.IsNullOrEmpty())
			{
				if (this.Id.IsNullOrEmpty() || this.Id.Length < 6)
				{
					this.DisplayName = WaterToss.Model.UserInfo.MyNameNull;
				}
				else
				{
					// Masks all but the first six characters, e.g. Id "321654987" gives
					// "321,654,***".
					this.DisplayName = this.Id.Substring(0, 3) + ',' + this.Id.Substring(3, 3) + ",***";
				}
			}
			else
			{
				this.DisplayName = Helper.Unescape(this.name);
			}
		}
	}

	public string DisplayName
	{
		get
		{
			return this.displayName;
		}
		private set
		{
			this.displayName = value;
		}
	}

	protected Person()
	{
	}

	public static Person Nana()
	{
		return (Person.cachedNana != null) ? Person.cachedNana : new Person
		{
			Id = "321654987",
			Name = "나나"
		};
	}

	public static Person From(ParseObject parseObject)
	{
		Person person = new Person();
		// Id is set before UpdateFrom runs, because UpdateFrom rejects any row whose Id differs
		// from the current one.
		person.Id = parseObject.GetOrDefault<string>("Id");
		person.UpdateFrom(parseObject);
		return person;
	}

	public virtual void Serialize(JsonTextWriter writer)
	{
		writer.WriteKeyValue<string>("Id", this.Id);
		writer.WriteKeyValue<string>("Name", this.Name);
		writer.WriteKeyValue<int>("MaxStage", this.MaxStage);
		writer.WriteKeyValue<string>("ImageUrl", this.ImageUrl);
		writer.WriteKeyValue<string>("FacebookId", this.FacebookId);
		writer.WriteKeyValue<string>("TwitterId", this.TwitterId);
		writer.WriteKeyValue<string>("WelsaRaId", this.WelsaRaId);
	}

	public static Person Deserialize(JsonTextReader reader)
	{
		Person person = new Person();
		string value = string.Empty;
		reader.FindObject<string>("Id", out person.Id);
		// Writes the backing field directly; the Name setter runs further down, once Id is loaded,
		// to compute DisplayName.
		reader.FindObject<string>("Name", out person.name);
		reader.FindObject("MaxStage", out person.MaxStage);
		reader.FindObject<string>("ImageUrl", out value);
		reader.FindObject<string>("FacebookId", out person.FacebookId);
		reader.FindObject<string>("TwitterId", out person.TwitterId);
		reader.FindObject<string>("WelsaRaId", out person.WelsaRaId);
		// Goes through UpdateImageUrl rather than the setter, so any cached texture is dropped
		// when the URL differs.
		person.UpdateImageUrl(value);
		person.Name = person.name;
		return person;
	}

	public virtual void UpdateFrom(ParseObject parseObject)
	{
		string text = parseObject.GetOrDefault<string>("Id");
		// A mismatched row is logged and ignored, leaving every field unchanged.
		if (this.Id != text)
		{
			Debug.LogError("Person.UpdateFrom(): Id is different: " + this.Id + " / " + text);
			return;
		}
		this.Id = text;
		Dictionary<string, object> @object = parseObject.GetOrDefault<Dictionary<string, object>>("MaxStage");
		// The stage sits inside a nested "MaxStage" map under "Stage"; Convert.ToInt32 accepts
		// whichever boxed numeric type the map holds.
		this.MaxStage = System.Convert.ToInt32(@object["Stage"]);
		this.Name = parseObject.GetOrDefault<string>("Name");
		this.FacebookId = parseObject.GetOrDefault<string>("FacebookId");
		this.TwitterId = parseObject.GetOrDefault<string>("TwitterId");
		// The WelsaRa id is read from the "CalsariaId" column.
		this.WelsaRaId = parseObject.GetOrDefault<string>("CalsariaId");
	}

	public Texture2D GetProfileTexture()
	{
		if (this.profileTexture != null)
		{
			return this.profileTexture;
		}
		// Nana's id always gets the bundled portrait and never downloads.
		if (this.Id == "321654987")
		{
			this.profileTexture = Repository.Find<Texture2D>("Nana_Portrait");
			return this.profileTexture;
		}
		if (!this.ImageUrl.IsNullOrEmpty())
		{
			if (!this.isDownloading)
			{
				this.isDownloading = true;
				DownloadRequest message = new DownloadRequest
				{
					url = this.ImageUrl,
					cacheFileName = this.ImageUrl.GetHashCode() + ".png",
					cbCompleted = new WebRequest.Callback(this.DownloadFinished)
				};
				GameSystem.Dispatch(message, null, null);
			}
			// Returns null on a first call, because the texture arrives later through
			// DownloadFinished.
			return this.profileTexture;
		}
		this.profileTexture = this.DefaultTexture(this.Id);
		return this.profileTexture;
	}

	private void DownloadFinished(bool success, WWW www)
	{
		this.isDownloading = false;
		if (success)
		{
			this.profileTexture = www.textureNonReadable;
		}
		else
		{
			// A failed download falls back to the default picture, so GetProfileTexture stops
			// retrying until the URL changes.
			this.profileTexture = this.DefaultTexture(this.Id);
		}
		GameSystem.Dispatch(new Person.ProfileLoaded
		{
			Profile = this
		}, null, null);
	}

	private Texture2D DefaultTexture(string id)
	{
		if (LocaleConfig.IsTwLocale)
		{
			return this.CalsariaGuestTexture();
		}
		return this.CatTexture(id);
	}

	private Texture2D CatTexture(string id)
	{
		if (!id.IsNullOrEmpty())
		{
			// Masking with 2147483647 clears the sign bit, so the remainder is 0–9 and num is
			// 1–10; a hash of 23 gives 4 and the name "Cat_04".
			int num = (id.GetHashCode() & 2147483647) % 10 + 1;
			return Repository.Find<Texture2D>(string.Format("Cat_{0:D2}", num));
		}
		return Repository.Find<Texture2D>("NoImage");
	}

	private Texture2D CalsariaGuestTexture()
	{
		Texture2D texture2D = Repository.Find<Texture2D>("Calsaria_Guest_Default");
		// Falls back to "NoImage" when the guest texture is missing.
		return (null != texture2D) ? texture2D : Repository.Find<Texture2D>("NoImage");
	}

	public void UpdateImageUrl(string url)
	{
		// An unchanged URL keeps the current texture and any download already under way.
		if (this.ImageUrl != url)
		{
			this.profileTexture = null;
			this.ImageUrl = url;
		}
	}
}
