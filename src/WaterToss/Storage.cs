/*
 * Persists game model data as local JSON files through the LocalJsonStorage base, with one
 * subclass per file. Storage writes user, game, option, server, IAP and SNS data under a Storage
 * object and reads them back in the same order. IAPStorage holds the shop catalogue,
 * LanguageStorage the localization data and RestoreStorage the restore data. Each subclass changes
 * only the file name and which model section is written and read, and inherits Save's device-id
 * check.
 */
using UnityEngine;
using Melvezo;
using Newtonsoft.Json;

namespace WaterToss {
	public class Storage : LocalJsonStorage
	{
		public Storage ()
			: base()
		{
		}

		// Properties

		public override string FileName {
			get { return "WaterTossStorage.json"; }
		}

		// Public Methods

		public override bool Load ()
		{
			if (base.Load () == false) {
				return false;
			}
			return true;
		} // ~Load ()

		public override bool Save ()
		{
			// Saving is refused while the device id is empty, returning false without writing.
			if (string.IsNullOrEmpty (Model.UserInfo.DeviceId) == true) {
				return false;
			}
			if (base.Save () == false) {
				return false;
			}
			return true;
		} // ~ Save ()

		public string GetRawContent ()
		{
			// Returns the file text as stored, without parsing it into the models.
			return ResourcesEx.LoadTextFromHDD (this.FilePath); 
		}

		public void Delete ()
		{
			System.IO.File.Delete (this.FilePath);
		}

		// Private Methods

		protected override void Serialize (JsonTextWriter writer)
		{
			writer.Formatting = Formatting.Indented;
			writer.WriteStartObject ();
			writer.WriteStartObject("Storage");

			Model.UserInfo.Serialize (writer);
			Model.GameInfo.Serialize (writer);
			Model.OptionInfo.Serialize (writer);
			Model.ServerInfo.Serialize (writer);
			Model.IAPInfo.Serialize (writer);
			Model.SNSInfo.Serialize (writer);

			writer.WriteEndObject ();
			writer.WriteEndObject ();
		} // ~Serialize ()

		protected override void Deserialize (JsonTextReader reader)
		{
			// When the Storage property is absent, the models keep their current values.
			if(reader.FindProperty("Storage"))
			{
				Model.UserInfo.Deserialize (reader);
				Model.GameInfo.Deserialize (reader);
				Model.OptionInfo.Deserialize (reader);
				Model.ServerInfo.Deserialize (reader);
				Model.IAPInfo.Deserialize (reader);
				Model.SNSInfo.Deserialize (reader);
			}
		}
	} // ~ Storage	

	public class IAPStorage : Storage
	{
		public IAPStorage ()
			: base()
		{
		}

		// Properties

		public override string FileName {
			get { return "WaterTossIAPStorage.json"; }
		}

		// Private Methods

		protected override void Serialize (JsonTextWriter writer)
		{
			writer.WriteStartObject ();
			writer.WriteStartObject("Storage");
			Model.ShopInfo.Serialize (writer);
			writer.WriteEndObject ();
		} // ~Serialize ()

		protected override void Deserialize (JsonTextReader reader)
		{
			if(reader.FindProperty("Storage"))
			{
				// Fills the shop catalogue from the cache, merging into the entries already held.
				Model.ShopInfo.Deserialize (reader);
			}
		}
	} // ~ IAPStorage	

	public class LanguageStorage : Storage
	{
		public LanguageStorage ()
			: base()
		{
		}

		// Properties

		public override string FileName {
			get { return "WaterTossLanguageStorage.json"; }
		}

		// Private Methods

		protected override void Serialize (JsonTextWriter writer)
		{
			// When no different language is in use, nothing is written and nothing is read back.
			if (LocaleConfig.UseDifferentLanguage == false) {
				return;
			}

			writer.WriteStartObject ();
			writer.WriteStartObject("Storage");
			Model.Localization.Serialize (writer);
			writer.WriteEndObject ();
		} // ~Serialize ()

		protected override void Deserialize (JsonTextReader reader)
		{
			if (LocaleConfig.UseDifferentLanguage == false) {
				return;
			}

			if(reader.FindProperty("Storage"))
			{
				Model.Localization.Deserialize (reader);
			}
		}
	} // ~ LanguageStorage	

	public class RestoreStorage : Storage
	{
		public RestoreStorage ()
			: base()
		{
		}

		// Properties

		public override string FileName {
			get { return "WaterTossRestoreStorage.json"; }
		}

		// Private Methods

		protected override void Serialize (JsonTextWriter writer)
		{
			// Restore data is written and read only in the KR locale; elsewhere both methods
			// return before handling RestoreInfo.
			if (LocaleConfig.IsKRLocale == false) {
				return;
			}
			writer.WriteStartObject ();
			writer.WriteStartObject("Storage");
			Model.RestoreInfo.Serialize (writer);
			writer.WriteEndObject ();
		} // ~Serialize ()

		protected override void Deserialize (JsonTextReader reader)
		{
			if (LocaleConfig.IsKRLocale == false) {
				return;
			}
			if(reader.FindProperty("Storage"))
			{
				Model.RestoreInfo.Deserialize (reader);
			}
		}
	} // ~ RestoreStorage	
} // ~ WaterToss
