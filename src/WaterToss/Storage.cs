using UnityEngine;
using Melvezo;
using Newtonsoft.Json;

namespace WaterToss {
	/// <summary>
	/// Main save file. The six model sections are written and read in the same fixed order.
	/// </summary>
	public class Storage : LocalJsonStorage
	{
		public Storage ()
			: base()
		{
		}

		// Properties

		public override string path {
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
			// Nothing is saved until a device id exists; the caller gets false.
			if (string.IsNullOrEmpty (GameSystem.Config [GameDataKey.deviceId]) == true) {
				return false;
			}
			if (base.Save () == false) {
				return false;
			}
			return true;
		} // ~ Save ()

		public string GetRawContent ()
		{
			return this.filePath.LoadTextFromHDD (); 
		}

		public void Delete ()
		{
			// File.Delete does not throw when the file is absent.
			System.IO.File.Delete (this.filePath);
		}

		// Private Methods

		protected override void Serialize (JsonTextWriter writer)
		{
			writer.Formatting = Formatting.Indented;
			writer.WriteStartObject ();
			writer.WriteStartObject("Storage");

			// This order must match Deserialize.
			Model.instpr.Serialize (writer);
			Model.instgcData.Serialize (writer);
			Model.instCityUI.Serialize (writer);
			Model.instbfData.Serialize (writer);
			Model.instdyData.Serialize (writer);
			Model.instavData.Serialize (writer);

			writer.WriteEndObject ();
			writer.WriteEndObject ();
		} // ~Serialize ()

		protected override void Deserialize (JsonTextReader reader)
		{
			if(reader.FindProperty("Storage"))
			{
				Model.instpr.Deserialize (reader);
				Model.instgcData.Deserialize (reader);
				Model.instCityUI.Deserialize (reader);
				Model.instbfData.Deserialize (reader);
				Model.instdyData.Deserialize (reader);
				Model.instavData.Deserialize (reader);
			}
		}
	} // ~ Storage	

	/// <summary>
	/// Each subclass keeps the device-id check in Save but uses its own file and content.
	/// </summary>
	public class IAPStorage : Storage
	{
		public IAPStorage ()
			: base()
		{
		}

		// Properties

		public override string path {
			get { return "WaterTossIAPStorage.json"; }
		}

		// Private Methods

		protected override void Serialize (JsonTextWriter writer)
		{
			writer.WriteStartObject ();
			writer.WriteStartObject("Storage");
			Model.instShopInfo.Serialize (writer);
			writer.WriteEndObject ();
		} // ~Serialize ()

		protected override void Deserialize (JsonTextReader reader)
		{
			if(reader.FindProperty("Storage"))
			{
				Model.instShopInfo.Deserialize (reader);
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

		public override string path {
			get { return "WaterTossLanguageStorage.json"; }
		}

		// Private Methods

		protected override void Serialize (JsonTextWriter writer)
		{
			// Without a locale resource, nothing is written or read.
			if (LocaleConfig.hasLocaleResource == false) {
				return;
			}

			writer.WriteStartObject ();
			writer.WriteStartObject("Storage");
			Model.instlc.Serialize (writer);
			writer.WriteEndObject ();
		} // ~Serialize ()

		protected override void Deserialize (JsonTextReader reader)
		{
			if (LocaleConfig.hasLocaleResource == false) {
				return;
			}

			if(reader.FindProperty("Storage"))
			{
				Model.instlc.Deserialize (reader);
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

		public override string path {
			get { return "WaterTossRestoreStorage.json"; }
		}

		// Private Methods

		protected override void Serialize (JsonTextWriter writer)
		{
			// This file is used only on the Korea IAP path, the same flag under which ShopInfo
			// skips the IAP init.
			if (LocaleConfig.isIAPRequestForKorea == false) {
				return;
			}
			writer.WriteStartObject ();
			writer.WriteStartObject("Storage");
			Model.instCityStage.Serialize (writer);
			writer.WriteEndObject ();
		} // ~Serialize ()

		protected override void Deserialize (JsonTextReader reader)
		{
			if (LocaleConfig.isIAPRequestForKorea == false) {
				return;
			}
			if(reader.FindProperty("Storage"))
			{
				Model.instCityStage.Deserialize (reader);
			}
		}
	} // ~ RestoreStorage	
} // ~ WaterToss
