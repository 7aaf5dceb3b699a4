using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System;

namespace Melvezo
{
public class Config
{
	/// <summary>
	/// Initializes a new instance of the <see cref="Config"/> class.
	/// Config's constructor does not initialize the value internally.
	/// This is because there are some settings that can not be considered in the constructor.
	/// </summary>
	public Config() {}

	/// <summary>
	/// Add key-value.
	/// </summary>
	/// <param name="key">Key name</param>
	/// <param name="value">The value</param>
	public void Add(string key, string value)
	{
		// Dictionary.Add throws if the key already exists; use Set to add or replace.
		dictionary.Add(key, value);
	}

	/// <summary>
	/// Rename a key.
	/// </summary>
	/// <param name="oldKey">Old key name</param>
	/// <param name="newKey">New key name</param>
	public bool Rename(string oldKey, string newKey)
	{
		return dictionary.Rename(oldKey, newKey);
	}

	public bool Remove(string key)
	{
		return dictionary.Remove(key);
	}

	public bool Contain(string key)
	{
		return dictionary.ContainsKey(key);
	}

	public bool IsBool(string key)
	{
		// A missing key goes in as null, so what IsBoolString does with null decides the result.
		return dictionary.GetOrDefault(key).IsBoolString();
	}

	public string Get(string key)
	{
		return dictionary.GetOrDefault(key);
	}

	public bool Set(string key, string value)
	{
		return dictionary.AddOrUpdate(key, value);
	}

	public bool GetBool(string key)
	{
		var value = dictionary.GetOrDefault(key);
		if (value == null)
			throw new Exception("No Such Key: " + key);
		// Only "True" or "true" read as true; any other text, "1" included, reads as false.
		return (value == "True" || value == "true");
	}

	public int GetInt(string key)
	{
		var value = dictionary.GetOrDefault(key);
		if (value == null)
			throw new Exception("No Such Key: " + key);
		// int.Parse throws on text that isn't a number, even though the key exists.
		return int.Parse(value);
	}

	public float GetFloat(string key)
	{
		var value = dictionary.GetOrDefault(key);
		if (value == null)
			throw new Exception("No Such Key: " + key);
		// float.Parse uses the invariant culture, so a decimal point is read the same in every
		// locale.
		return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Gets value of key. If it doesn't exist, return defaultValue.
	/// </summary>
	/// <param name="key">Key name</param>
	/// <param name="defaultValue">The new value. Default value when the key does not exist</param>
	public bool GetBool(string key, bool defaultValue)
	{
		var value = dictionary.GetOrDefault(key);
		// The default is returned only when the key is missing or its value is null; bad text
		// still throws on parsing.
		if (value == null)
			return defaultValue;
		return (value == "True" || value == "true");
	}

	/// <summary>
	/// Gets value of key. If it doesn't exist, return defaultValue.
	/// </summary>
	/// <param name="key">Key name</param>
	/// <param name="defaultValue">The new value. Default value when the key does not exist</param>
	public int GetInt(string key, int defaultValue)
	{
		var value = dictionary.GetOrDefault(key);
		if (value == null)
			return defaultValue;
		return int.Parse(value);
	}

	/// <summary>
	/// Gets value of key. If it doesn't exist, return defaultValue.
	/// </summary>
	/// <param name="key">Key name</param>
	/// <param name="defaultValue">The new value. Default value when the key does not exist</param>
	public float GetFloat(string key, float defaultValue)
	{
		var value = dictionary.GetOrDefault(key);
		if (value == null)
			return defaultValue;
		return float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Merge the list of key - value not owned by the other one to the list of received ones.
	/// if isOverwrite is true then all items to be overwritten at the destination.
	/// </summary>
	/// <param name="other">Other.</param>
	public void MergeTo(Config other, bool isOverwrite = true)
	{
		// This copies from this config into other, never the reverse.
		foreach(var kv in dictionary)
		{
			if (isOverwrite)
				other.dictionary.AddOrUpdate(kv.Key, kv.Value);
			else {
				if (other.dictionary.ContainsKey(kv.Key) == false) {
					other.dictionary.Add(kv.Key, kv.Value);
				}
			}	// if
		}	// foreach
	}

	/// <summary>
	/// Loads the supplied KeyValueAsset into the running configure.
	/// </summary>
	/// <param name="asset">Asset.</param>
	/// <param name="isOverwrite">isOverwrite == true means all KeyValue pair of asset's will replace current one</param>
	public void Load(ConfigAsset asset, bool isOverwrite = false)
	{
		for(int i=0; i < asset.valueList.Count; i++)
		{
			var kv = asset.valueList[i];
			// Either the caller's flag or the entry's own overload flag replaces an existing
			// value; otherwise an existing key wins.
			if (isOverwrite || kv.overload) {
				dictionary.AddOrUpdate(kv.key, kv.value);
			}	else {
				dictionary.AddIfNotExist(kv.key, kv.value);
			}
		}
	}

	public void Dump()
	{
		var sb = new StringBuilder();
		sb.AppendLine(GetType().Name + ".Dump():");
		foreach(var kv in dictionary)
		{
			sb.AppendLine(kv.Key + " / " + kv.Value);
		}
		Debug.Log(sb.ToString());
	}

	/// <summary>
	/// Sets the value of the toggle key.
	/// If the key is a new one, it is added.
	/// </summary>
	/// <param name="key">Key name</param>
	/// <returns><c>true</c>, if the key already exist a <c>false</c> otherwise.</returns>
	public bool SetBool(string key, bool value)
	{
		// Bools are stored as "True" or "False", which GetBool reads back.
		return dictionary.AddOrUpdate(key, value ? "True" : "False");
	}

	/// <summary>
	/// Inversion of key toggle.
	/// </summary>
	/// <param name="key">Key name</param>
	public bool ToggleBool(string key)
	{
		// This throws when the key is missing; use the overload with a default to create it.
		var value = !GetBool(key);
		dictionary.AddOrUpdate(key, value ? "True" : "False");
		return value;
	}

	/// <summary>
	/// Inversion of key toggle.
	/// If the key does not exist, it will be added and the supplied initial value will be applied.
	/// </summary>
	/// <param name="key">Key name</param>
	/// <param name="defaultValue">If the key does not exist, it is added with this value.</param>
	public bool ToggleBool(string key, bool defaultValue)
	{
		var value = !GetBool(key, defaultValue);
		dictionary.AddOrUpdate(key, value ? "True" : "False");
		return value;
	}

	public string this[string key]
	{
		// The indexer returns null for a missing key rather than throwing, unlike the typed
		// getters.
		get { return dictionary.GetOrDefault(key); }
		set { dictionary.AddOrUpdate(key, value); }
	}

	public Dictionary<string, string> dictionary = new Dictionary<string, string>();
}
}
