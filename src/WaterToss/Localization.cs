/*
 * Loads the current language's strings from a JSON resource into one table per Tag, keyed by a
 * uint parsed from an 8-digit hex key, and formats them with arguments. Initialize must run before
 * any Format call, because the tables are null until it creates them and Load fills them.
 * ReplaceNGUI walks a transform tree. It turns label text that is a hex key into the translated
 * string, scales Thai sizes, and sets replacement fonts when the language needs them.
 * ReplaceRepository applies this to repository prefabs, and ApplyMapFont points TextMesh
 * components at the replacement dynamic font. Active and the chosen language are saved and
 * restored through Serialize and Deserialize.
 */
using Melvezo;
using MiniJSON;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using WaterToss;

namespace WaterToss
{
	public class Localization
	{
		/// <summary>
		/// Each value indexes one table in LocalizationDatas, whose length comes from the enum's
		/// name count.
		/// </summary>
		public enum Tag
		{
			None,
			Subscript,
			Table,
		}

		/// <summary>
		/// Filled with the language enum name, so EN loads the resource Localization_EN.
		/// </summary>
		private const string CachingFileFormat = "Localization_{0}";
		private const string KR_FONT_B = "Font_B";
		private const string KR_FONT_BL = "Font_BL";
		/// <summary>
		/// Thai label and TextMesh sizes are multiplied by this and truncated, so 15 becomes 19.
		/// </summary>
		private const float TH_FONT_SIZE_MULTIPLIER = 1.3f;

		/// <summary>
		/// Checks only characters; VerifyKeyFormat checks the length.
		/// </summary>
		private static readonly Regex HEX = new Regex("^[0-9A-Fa-f]+$", RegexOptions.Compiled);
		public bool Active;

		public string CurrencyString { get { return GetCurrencyString(LocaleConfig.CurrentLanguageType); } }

		private UIFont KRFontB;
		private UIFont KRFontBL;
		private UIFont PreloadFontB;
		private UIFont PreloadFontBL;

		/// <summary>
		/// Elements stay null until Initialize creates them.
		/// </summary>
		Dictionary<uint, LocalizationData>[] LocalizationDatas = new Dictionary<uint, LocalizationData>[Enum.GetNames(typeof(Tag)).Length];

		public Localization()
		{

		}

		/// <summary>
		/// On a missing or empty resource, Load logs and returns, leaving the new tables empty, so
		/// every lookup yields NODATA text.
		/// </summary>
		public void Initialize()
		{
			LocaleConfig.LanguageType language = LocaleConfig.CurrentLanguageType;

			foreach (Tag value in Enum.GetValues(typeof(Tag)))
			{
				LocalizationDatas[(int)value] = new Dictionary<uint, LocalizationData>();
			}

			Load(string.Format(CachingFileFormat, language));
		}

		public void Deserialize(JsonTextReader jsonReader)
		{
			if (jsonReader.FindProperty("LanguageInfo"))
			{
				// An absent flag resets Active to false.
				if (!jsonReader.FindObject("IsLanguageSelected", out Active))
					Active = false;

				string language;
				if (jsonReader.FindObject("Language", out language))
				{
					// Enum.Parse throws when the stored name is not a LanguageType value.
					LocaleConfig.CurrentLanguageType = (LocaleConfig.LanguageType)Enum.Parse(typeof(LocaleConfig.LanguageType), language);
				}
			}
		}

		public void Serialize(JsonTextWriter writer)
		{
			writer.WriteStartObject("LanguageInfo");
			writer.WriteKeyValue("IsLanguageSelected", Active);
			// The language is stored by enum name so Deserialize can parse it back.
			writer.WriteKeyValue("Language", LocaleConfig.CurrentLanguageType.ToString());
		}


		public string Format(Tag tag, uint key, params object[] args)
		{
			var datas = LocalizationDatas[(int)tag];
			LocalizationData localizationData;

			// A missing key logs and returns the key as eight uppercase hex digits plus the
			// arguments: key 0x1A2B3C4D with 5 and "x" gives "NODATA1A2B3C4D: 5, x".
			if (!datas.TryGetValue(key, out localizationData))
			{
				Debug.LogError(string.Format("Localization.Format(): key not found \"{0:X08}\"", key));

				string ret = string.Format("NODATA{0:X08}: ", key);
				for (int i = 0; i < args.Length; ++i)
					ret += string.Format("{0}{1}", (0 < i) ? ", " : string.Empty, args[i]);

				return ret;
			}

			// Korean formatting goes through KoreanFormatter.MyFormatter as the format provider;
			// other languages use the default.
			if (LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.KR)
				return string.Format(KoreanFormatter.MyFormatter, localizationData.text, args);
			else
				return string.Format(localizationData.text, args);
		}

		public string Format(Tag tag, string keyStr, params object[] args)
		{
			// An empty Table key returns an empty string without logging, while any other
			// malformed key logs and also returns empty.
			if (tag == Tag.Table && string.IsNullOrEmpty(keyStr))
				return string.Empty;
			if (!VerifyKeyFormat(keyStr))
			{
				Debug.LogError("Localization.Format(): invalid key str: " + keyStr);
				return string.Empty;
			}

			// For example "0000001F" becomes 31.
			var key = ConvertKey(keyStr);
			return Format(tag, key, args);
		}

		public string Format(uint key, params object[] args)
		{
			return Format(Tag.None, key, args);
		}

		public string Format(string keyStr, params object[] args)
		{
			return Format(Tag.None, keyStr, args);
		}

		/// <summary>
		/// Accepts exactly eight hex digits: "0A1B2C3D" passes, while "A1B2C3D" and "0A1B2C3G"
		/// fail.
		/// </summary>
		public bool VerifyKeyFormat(string str)
		{
			if(str == null)
				return false;

			if (str.Length != 8)
				return false;

			return HEX.Match(str).Success;
		}

		/// <summary>
		/// JP and CN share the yen sign; languages not listed get an empty string.
		/// </summary>
		public static string GetCurrencyString(LocaleConfig.LanguageType lang)
		{
			switch (lang)
			{
				case LocaleConfig.LanguageType.KR:
					return "₩";
				case LocaleConfig.LanguageType.EN:
					return "$";
				case LocaleConfig.LanguageType.JP:
					return "¥";

				case LocaleConfig.LanguageType.CN:
					return "¥";
				default:
					return string.Empty;
			}
		}


		private void Load(string path)
		{
			TextAsset s_data = Resources.Load(path) as TextAsset;

			if (!s_data || s_data.text.Length == 0)
			{
				Debug.LogError("Localization.Load(): invalid data : " + path);
				return;
			}

			// Tables are cleared only after a usable resource is found.
			foreach (var value in LocalizationDatas)
				value.Clear();

			string lang_code = LocaleConfig.CurrentLanguageType.ToString();

			// Expects a root Localization array whose entries hold Key, Tag and one text column
			// per language enum name.
			var pairs = Json.Deserialize(s_data.text) as Dictionary<string, object>;
			var languages = pairs["Localization"] as List<object>;

			foreach (var pair in languages)
			{
				var lInfo = pair as Dictionary<string, object>;

				LocalizationData localiztionData = new LocalizationData();

				uint key = ConvertKey((string)lInfo["Key"]);

				Tag tag = Tag.None;
				// An empty Tag files the entry under None; otherwise it must name a Tag value or
				// Enum.Parse throws.
				string tagStr = (string)lInfo["Tag"];
				if (!string.IsNullOrEmpty(tagStr))
				{
					tag = (Tag)Enum.Parse(typeof(Tag), tagStr);
				}

				// An entry without a column for the current language makes the indexer throw.
				localiztionData.text = (string)lInfo[lang_code];

				// Add throws on a key repeated within one tag, while the same key may appear under
				// different tags.
				LocalizationDatas[(int)tag].Add(key, localiztionData);
			}
		}

		class LocalizationData
		{
			public string text;
		}

		private bool Contains(Tag tag, uint key)
		{
			return LocalizationDatas[(int)tag].ContainsKey(key);
		}

		private uint ConvertKey(string keyStr)
		{
			// Throws on non-hex input; Format and ReplaceNGUITexts check VerifyKeyFormat first,
			// Load does not.
			return Convert.ToUInt32(keyStr, 16);
		}

		/// <summary>
		/// Texts are always replaced; fonts are swapped only for NGUI when the language needs other
		/// fonts, and in the editor labels are also relinked.
		/// </summary>
		public void ReplaceNGUI(Transform tr)
		{
			ReplaceNGUITexts(tr);

			if (LocaleConfig.IsNGUI == false)
				return;

			if (LocaleConfig.IsNeedReplaceFont())
			{
				ReplaceDefaultFont();
				if (Application.isEditor)
					ReplaceFontReferenceForEditor(tr);
			}
		}

		public void ReplaceRepository(Transform tr)
		{
			// In the editor copies of the prefabs are localized and registered; in a build the
			// repository objects are processed directly.
			if (Application.isEditor)
			{
				ReplaceRepositoryForEditor(tr);
			}
			else
			{
				foreach (var pair in Repository.Instance.DatabaseByName)
				{
					GameObject go = pair.Value as GameObject;

					if (go != null)
					{
						var uiLabel = go.GetComponent<UILabel>();
						// includeInactive true lets labels on inactive children count.
						var uiLabels = go.GetComponentsInChildren<UILabel>(true);
						bool containText = uiLabel || uiLabels.Length > 0;

						if (!containText)
							continue;

						ReplaceNGUI(go.transform);
					}
				}
			}
		}

		public void ApplyMapFont(Transform root)
		{
			if (LocaleConfig.IsNeedReplaceFont())
			{
				ReplaceDefaultFont();
			}
			else
			{
				CachingDefaultFonts();
			}

			ApplyAllTextMeshFonts(root);
		}

		/// <summary>
		/// Day names come from the Tag.None table through Model.Localization.
		/// </summary>
		public string GetDayOfWeek(DayOfWeek dayOfWeek)
		{
			switch (dayOfWeek)
			{
				case DayOfWeek.Monday:
					return Model.Localization.Format(334015706);
				case DayOfWeek.Tuesday:
					return Model.Localization.Format(334011738);
				case DayOfWeek.Wednesday:
					return Model.Localization.Format(334016806);
				case DayOfWeek.Thursday:
					return Model.Localization.Format(333990005);
				case DayOfWeek.Friday:
					return Model.Localization.Format(333993238);
				case DayOfWeek.Saturday:
					return Model.Localization.Format(334011758);
				case DayOfWeek.Sunday:
					return Model.Localization.Format(334015554);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Caches the base fonts, loads each language font once from a path like Font_B_JP, and
		/// sets it as the base font's replacement.
		/// </summary>
		public void ReplaceDefaultFont()
		{
			CachingDefaultFonts();

			if (!PreloadFontB)
			{
				string preloadFontBPath = KR_FONT_B + "_" + LocaleConfig.CurrentLanguageType;

				GameObject fontPrefab = Resources.Load(preloadFontBPath) as GameObject;

				if (fontPrefab == null)
					Debug.LogError("Localization : PreloadFont -> " + preloadFontBPath + " doesn't exists.");

				PreloadFontB = fontPrefab.GetComponent<UIFont>();

				if (PreloadFontB == null)
					Debug.LogError("Localization : PreloadFont -> " + preloadFontBPath + " doesn't exists.");
			}

			if (!PreloadFontBL)
			{
				string preloadFontBLPath = KR_FONT_BL + "_" + LocaleConfig.CurrentLanguageType;

				GameObject fontPrefab = Resources.Load(preloadFontBLPath) as GameObject;

				if (fontPrefab == null)
					Debug.LogError("Localization : PreloadFont -> " + preloadFontBLPath + " doesn't exists.");

				PreloadFontBL = fontPrefab.GetComponent<UIFont>();

				if (PreloadFontBL == null)
					Debug.LogError("Localization : PreloadFont -> " + preloadFontBLPath + " doesn't exists.");
			}

			KRFontB.replacement = PreloadFontB;
			KRFontBL.replacement = PreloadFontBL;
		}

		/// <summary>
		/// In the editor the cached base fonts are instantiated copies, so labels named Font_B or
		/// Font_BL are pointed at those copies, which carry the replacement.
		/// </summary>
		public void ReplaceFontReferenceForEditor(Transform tr)
		{
			foreach (Transform child in tr)
			{
				UILabel label = child.GetComponent<UILabel>();
				if (label != null)
				{
					if (label.bitmapFont.name == KR_FONT_B)
						label.bitmapFont = KRFontB;
					else if (label.bitmapFont.name == KR_FONT_BL)
						label.bitmapFont = KRFontBL;
				}
				ReplaceFontReferenceForEditor(child);
			}
		}

		/// <summary>
		/// Instantiates each label-bearing prefab under tr, localizes the whole tree in one
		/// ReplaceNGUI pass, then deactivates each copy and registers it under the prefab's key.
		/// </summary>
		void ReplaceRepositoryForEditor(Transform tr)
		{
			Dictionary<string, GameObject> newLabelInstances = new Dictionary<string, GameObject>();

			//replace and override to instance
			foreach (var pair in Repository.Instance.DatabaseByName)
			{
				GameObject go = pair.Value as GameObject;

				if (go != null)
				{
					var uiLabel = go.GetComponent<UILabel>();
					var uiLabels = go.GetComponentsInChildren<UILabel>(true);
					bool containText = uiLabel || uiLabels.Length > 0;

					if (!containText)
						continue;

					GameObject newPrefab = UnityEngine.Object.Instantiate(go) as GameObject;

					tr.AttachChild(newPrefab.transform);

					newLabelInstances.AddOrUpdate(pair.Key, newPrefab);
				}
			}

			ReplaceNGUI(tr);

			//map to repository
			foreach (var pair in newLabelInstances)
			{
				GameObject newPrefab = pair.Value;

				newPrefab.SetActive(false);

				Repository.ReplacePrefabToInstance(pair.Key, newPrefab);
			}
		}


		private void ReplaceNGUITexts(Transform tr)
		{
			if (tr == null)
				return;

			// The Thai scale is applied on each pass, so a tree processed twice is scaled twice.
			for (int i = 0; i < tr.childCount; i++)
			{
				Transform child = tr.GetChild(i);
				UILabel label = child.GetComponent<UILabel>();
				if (label != null)
				{
					if (LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.TH)
					{
						label.fontSize = (int)(label.fontSize * TH_FONT_SIZE_MULTIPLIER);

						if (label.overflowMethod == UILabel.Overflow.ClampContent || label.overflowMethod == UILabel.Overflow.ShrinkContent)
						{
							// For clamped or shrunk labels, maxLineWidth is raised to at least the
							// new font size.
							if (label.fontSize > label.maxLineWidth)
								label.maxLineWidth = label.fontSize;
						}
					}

					if (VerifyKeyFormat(label.text))
					{
						var key = ConvertKey(label.text);

						// The Subscript table takes precedence over None when both hold the key.
						if (Contains(Tag.Subscript, key))
							label.text = Format(Tag.Subscript, key);
						else
							label.text = Format(key);
					}
				}
				ReplaceNGUITexts(child);
			}
		}


		private void ApplyAllTextMeshFonts(Transform tr)
		{
			if (tr == null)
				return;

			foreach (Transform child in tr)
			{
				TextMesh textMesh = child.GetComponent<TextMesh>();
				if (textMesh != null)
				{
					// Every TextMesh gets the dynamic font of the BL replacement, along with its
					// material.
					textMesh.font = KRFontBL.replacement.dynamicFont;
					textMesh.renderer.material = KRFontBL.replacement.dynamicFont.material;

					if (LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.TH)
					{
						textMesh.fontSize = (int)(textMesh.fontSize * TH_FONT_SIZE_MULTIPLIER);
					}
				}
				ApplyAllTextMeshFonts(child);
			}
		}

		/// <summary>
		/// Points sprites whose atlas name contains Localization_KR at the current language's
		/// atlas, loaded once at the top call and passed down the recursion; KR trees are left as
		/// they are.
		/// </summary>
		private void ReplaceNGUISprites(Transform tr, UIAtlas lanAtlas = null)
		{
			if (LocaleConfig.CurrentLanguageType == LocaleConfig.LanguageType.KR)
				return;

			if (tr == null)
				return;

			if (lanAtlas == null)
			{
				string atlasPath = "Localization_" + LocaleConfig.CurrentLanguageType.ToString();

				lanAtlas = Resources.Load(atlasPath, typeof(UIAtlas)) as UIAtlas;
				if (lanAtlas == null)
				{
					Debug.LogError(atlasPath + " doesn't exists.");
					return;
				}
			}

			string searchKRSpriteKeyword = "Localization_" + LocaleConfig.LanguageType.KR.ToString();

			foreach (Transform child in tr)
			{
				UISprite sprite = child.GetComponent<UISprite>();
				if (sprite != null)
				{
					if (sprite.atlas.name.Contains(searchKRSpriteKeyword))
						sprite.atlas = lanAtlas;
				}
				ReplaceNGUISprites(child, lanAtlas);
			}
		}

		/// <summary>
		/// Each base font is fetched only while its field is unset, through Repository.Instantiate
		/// in the editor and Repository.Find in a build.
		/// </summary>
		private void CachingDefaultFonts()
		{
			if (!KRFontB)
			{
				GameObject fontPrefab;

				if (Application.isEditor)
					fontPrefab = Repository.Instantiate(KR_FONT_B);
				else
					fontPrefab = Repository.Find<GameObject>(KR_FONT_B);

				KRFontB = fontPrefab.GetComponent<UIFont>();
			}
			if (!KRFontBL)
			{
				GameObject fontPrefab;

				if (Application.isEditor)
					fontPrefab = Repository.Instantiate(KR_FONT_BL);
				else
					fontPrefab = Repository.Find<GameObject>(KR_FONT_BL);

				KRFontBL = fontPrefab.GetComponent<UIFont>();
			}
		}
	}
}
