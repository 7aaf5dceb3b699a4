/*
 * Loads the Background, Tutorial and Costume downloadable resource sets and turns their image
 * files into textures for the scene. On registration it takes material instances from the injected
 * renderers and builds a sorted list of numbers parsed from the background file names. At stage
 * start it picks the background for the stage number, applies it to every material that samples
 * the backdrop, and sets the city's glass scratch texture or the default one. Costume textures are
 * cached per costume id with a set of owner ids and destroyed when the last owner releases them.
 * Two menu buttons download a numbered test background and apply it directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Melvezo;
using WaterToss;
using static WaterToss.GameData;

public class BackgroundController : Module
{
	private const string REPOSITORY_URL	= "https://repository.example/test/background";
	private const string LIVE_URL		= "http://cdn.example/RingToss/Testing/Background";

	[Injection(false)]
	private DLCModule m_dlcModule;
	[Injection(false)]
	private WebModule m_webModule;

	[SceneInjection("3DRoot", "BackgroundPlane")]
	private MeshRenderer m_backgroundRenderer;
	[SceneInjection("Machine", "GlassHalfFront")]
	private MeshRenderer m_glassHalfFrontRenderer;
	[SceneInjection("ParticleBasis", "AirBlobParticles")]
	private ParticleSystem m_airBlobParticles;
	[SceneInjection("Machine", "WaterSurface")]
	private MeshRenderer m_waterSurfaceRenderer;
	[SceneInjection("Machine", "WaterUnderSurface")]
	private MeshRenderer m_waterUnderSurfaceRenderer;
	[SceneInjection("3DRoot", "StageBase001", "FrameBottom")]
	private MeshRenderer m_frameBottomMeshRenderer;		//-- 청동 바닥이 있어야 물 비춰보여도 됨.

	private Material m_backgroundMat;
	private Material m_glassHalfFrontMat;
	private Material m_airBlobParticlesMat;
	private Material m_waterSurfaceMat;
	private Material m_waterUnderSurfaceMat;
	private Material m_frameBottomMat;

	/// <summary>
	/// Sorted numbers taken from the background file names; each is the first stage that uses that
	/// image.
	/// </summary>
	private List<int> m_backgroundList = new List<int>();
	/// <summary>
	/// Starts at -1 so that the first lookup always reads a file.
	/// </summary>
	private int m_currentBackground = -1;
	private Dictionary<string, CachedCostume> m_costumeTextures = new Dictionary<string, CachedCostume>();

	/// <summary>
	/// A costume texture plus the ids of the owners using it; an owner added twice counts once, and
	/// Clear destroys the texture.
	/// </summary>
	private class CachedCostume
	{
		public Texture			texture;
		private List<string>	refer = new List<string>();

		public CachedCostume(Texture2D tex, string id)
		{
			texture = tex;
			AddRef(id);
		}

		public void AddRef(string id)
		{
			refer.AddIfNotExist(id);
		}

		public void RemoveRef(string id)
		{
			refer.Remove(id);
		}

		public void Clear()
		{
			refer.Clear();
			if (texture)
			{
				Object.Destroy(texture);
				texture = null;
			}
		}

		public bool IsNotRefered()
		{
			return (refer.Count == 0);
		}
	}

	//--

	public bool isDone_Background
	{
		get{ return m_resourcesBackground.IsLoaded; }
	}

	public bool isDone_Tutorial
	{
		get{ return m_resourcesTutorial.IsLoaded; }
	}

	public bool isDone_Costume
	{
		get{ return m_resourcesCostume.IsLoaded; }
	}

	public bool isDone
	{
		// True only when all three resource sets report themselves loaded.
		get{ return (isDone_Background && isDone_Tutorial && isDone_Costume); }
	}

	//--

	Melvezo.DLC m_resourcesBackground;
	Melvezo.DLC m_resourcesTutorial;
	Melvezo.DLC m_resourcesCostume;

	Texture2D m_backgroundTexture;
	Texture2D m_scratchBackgroudTexture;
	Texture2D m_scratchTexture;
	Texture2D m_tutorialTexture;

	public override void Update()
	{
	}

	public override void OnRegistered()
	{
		//-- default values.
		m_scratchTexture = Resources.Load<Texture2D>("GlassScratch");

		//--
		m_backgroundMat = m_backgroundRenderer.material;
		m_glassHalfFrontMat = m_glassHalfFrontRenderer.material;
		m_airBlobParticlesMat = m_airBlobParticles.renderer.material;
		m_waterSurfaceMat = m_waterSurfaceRenderer.material;
		m_waterUnderSurfaceMat = m_waterUnderSurfaceRenderer.material;
		m_frameBottomMat = m_frameBottomMeshRenderer.material;

		LoadDLCSet();
	}

	[Handler]
	public void Handler_DownloadCompleted(DLCModule.DownloadCompleted completed)
	{
		if (!completed.Result)
			return;

		// Only the background set carries the number list, so other finished downloads are ignored
		// here.
		if (m_resourcesBackground == completed.Dlc)
		{
			ParseBackgroundListFile();
		}
	}

	[Handler]
	public void Handler_SelectStageUIController_StageStart(SelectStageUIController.StartStage stageStart)
	{
		var _tex = FindBackgroundTexture(stageStart.stageNumber);
		if (_tex != null)
		{
			ApplyBackgroundImage(_tex);
		}

		// Falls back to the default scratch from Resources when the city names none or its image
		// fails to load.
		Texture2D _scratchTexture = null;
		City _city = Model.Data.FindCity(stageStart.stageNumber);
		if (_city != null && !string.IsNullOrEmpty(_city.glassScratchImageName))
		{
			_scratchTexture = GetScratchTexture(_city.glassScratchImageName);
		}
		ApplyScratchTexture(_scratchTexture ?? m_scratchTexture);
	}

	[Handler("MainMenu_Panel/B91_Button")]
	public void Handler_B91_Button_Clicked(UIEEventDispatcher.Clicked click)
	{
		DownloadTestBackground(REPOSITORY_URL);
	}

	[Handler("MainMenu_Panel/B92_Button")]
	public void Handler_B92_Button_Clicked(UIEEventDispatcher.Clicked click)
	{
		DownloadTestBackground(LIVE_URL);
	}

	public Texture2D GetTutorialTexture(int tutorialId)
	{
		if (!isDone_Tutorial)
			return null;

		// E.g. id 3 reads Tutorial_Image_03.png.
		string _fileName = string.Format("Tutorial_Image_{0:D2}.png", tutorialId);
		string _path = m_resourcesTutorial.GetFileLocalPath(_fileName);

		if (File.Exists(_path))
		{
			var _binary = ResourcesEx.LoadBinaryFromHDD(_path);

			var _tex = new Texture2D(4, 4, TextureFormat.PVRTC_RGB4, false);
			_tex.LoadImage(_binary);

			// Only the latest tutorial texture is kept, and the previous one is destroyed, so a
			// texture returned earlier is not valid after the next call.
			if (m_tutorialTexture != null)
				Object.Destroy(m_tutorialTexture);
			m_tutorialTexture = _tex;

			PrintTextureCount("TutorialTex");
			return m_tutorialTexture;
		}

		return null;
	}

	public Texture2D FindBackgroundTexture(int stageNumber)
	{
		if (!isDone_Background)
			return null;

		//-- 스테이지 번호에 따른 배경화면 번호 운영
		int _backgroundIdx = 0;
		// Picks the largest listed number not above the stage: with [1, 10, 25] and stage 12 the
		// result is 10, and for a stage below every entry it stays 0.
		for (int _i = 0; _i < m_backgroundList.Count; ++_i)
		{
			if (m_backgroundList[_i] > stageNumber)
				break;

			_backgroundIdx = m_backgroundList[_i];
		}

		// Files are read only when the chosen number changes, and otherwise the cached texture is
		// returned. The number is recorded before loading, so a missing or rejected file is not
		// read again for the same number.
		if (m_currentBackground != _backgroundIdx)
		{
			m_currentBackground = _backgroundIdx;
			
			string _fileName = string.Format("Background{0:D3}.png", _backgroundIdx);
			// A four-digit number uses a four-digit name, e.g. 1003 gives Background1003.png while
			// 10 gives Background010.png.
			if (_backgroundIdx >= 1000)
				_fileName = string.Format("Background{0:D4}.png", _backgroundIdx);

			string _path = Path.Combine(m_resourcesBackground.LocalPath, _fileName);

			if (File.Exists(_path))
			{
				var _binaryData = ResourcesEx.LoadBinaryFromHDD(_path);
				
				var _tex = new Texture2D(4, 4, TextureFormat.PVRTC_RGB4, false);
				// LoadImage resizes the texture to the decoded image, replacing the 4x4 starting
				// size.
				_tex.LoadImage(_binaryData);

				// An image that is not 512 pixels wide is discarded, and the previous background
				// stays in use.
				if (_tex.width != 512)
				{
					Object.Destroy(_tex);
					_tex = null;
				}

				if (_tex != null)
				{
					if (m_backgroundTexture != null)
						Object.Destroy(m_backgroundTexture);
					m_backgroundTexture = _tex;

					PrintTextureCount("BackgroundTex");
				}
			}
		}

		return m_backgroundTexture;
	}

	public Texture GetCostumeTexture(string costumeId, string ownerId)
	{
		if (!isDone_Costume)
			return null;

		// A cached costume gains the owner as a reference and is returned without reading the
		// disk.
		if (m_costumeTextures.ContainsKey(costumeId))
		{
			m_costumeTextures[costumeId].AddRef(ownerId);
			return m_costumeTextures[costumeId].texture;
		}

		string _path = m_resourcesCostume.GetFileLocalPath(costumeId + ".png");

		if (File.Exists(_path))
		{
			var _binaryData = ResourcesEx.LoadBinaryFromHDD(_path);

			var _format = TextureFormat.DXT5;

			var _tex = new Texture2D(4, 4, _format, false);
			_tex.anisoLevel = 0;
			_tex.LoadImage(_binaryData);
			_tex.wrapMode = TextureWrapMode.Clamp;

			// Owners release it through RemoveCachedCostume or RemoveCachedCostumes using the same
			// owner id.
			m_costumeTextures.AddIfNotExist(costumeId, new CachedCostume(_tex, ownerId));

			PrintTextureCount("CostumeTex");
			return _tex;
		}

		// The not-found texture is neither cached nor reference counted.
		return Model.ResInfo.NotFoundTexture();
	}

	public void RemoveCachedCostume(string costumeId, string ownerId)
	{
		if (m_costumeTextures.ContainsKey(costumeId))
		{
			var _cache = m_costumeTextures[costumeId];
			_cache.RemoveRef(ownerId);

			// The texture is destroyed and the entry dropped once no owner remains.
			if (_cache.IsNotRefered())
			{
				_cache.Clear();
				m_costumeTextures.Remove(costumeId);
			}
		}
	}

	public void RemoveCachedCostumes(string ownerId)
	{
		// Keys are gathered and removed after the loop, because changing a Dictionary while
		// enumerating it throws.
		var _keys = new List<string>();
		foreach (var _pair in m_costumeTextures)
		{
			_pair.Value.RemoveRef(ownerId);

			if (_pair.Value.IsNotRefered())
			{
				_pair.Value.Clear();
				_keys.Add(_pair.Key);
			}
		}

		foreach (var _key in _keys)
			m_costumeTextures.Remove(_key);

		PrintTextureCount("CostumeTex Removed");
	}

	public void RemoveAllCachedCostumes()
	{
		foreach (var _pair in m_costumeTextures)
		{
			_pair.Value.Clear();
		}

		m_costumeTextures.Clear();
	}

	int ParseStageNumber(string str)
	{
		//-- Background003.png, Background1003.png 형식의 파일명 대응
		string _str = str.Substring(10, 3);
		if (str.Length > 17)
			_str = str.Substring(10, 4);

		int _number = _str.ToInt(0);
		// A number that cannot be parsed or is not positive becomes 0 after logging.
		if (_number <= 0)
		{
			Debug.Log("BackgroundController.ParseStageNumber(): Fail: " + str);
			_number = 0;
		}
		return _number;
	}

	void ParseBackgroundListFile()
	{
		m_backgroundList.Clear();

		if (!m_resourcesBackground.IsLoaded)
			return;

		for (int _i = 0; _i < m_resourcesBackground.Files.Count; ++_i)
		{
			string _fileName = m_resourcesBackground.Files[_i];
			int _number = ParseStageNumber(_fileName);
			m_backgroundList.Add(_number);
		}

		// Sorting lets FindBackgroundTexture stop at the first number above the stage.
		m_backgroundList.Sort();
	}

	Texture2D GetScratchTexture(string scratchInfo)
	{
		if (!isDone_Tutorial)
			return null;

		string _fileName = scratchInfo + ".jpg";
		string _path = m_resourcesTutorial.GetFileLocalPath(_fileName);

		if (File.Exists(_path))
		{
			var _binaryData = ResourcesEx.LoadBinaryFromHDD(_path);

			var _tex = new Texture2D(4, 4, TextureFormat.PVRTC_RGB4, false);
			_tex.LoadImage(_binaryData);

			// Same 512-width rule as for backgrounds; when an image is rejected, the scratch
			// texture kept earlier is still returned.
			if (_tex.width != 512)
			{
				Object.Destroy(_tex);
				_tex = null;
			}

			if (_tex != null)
			{
				// Only one scratch texture is kept, and loading another destroys the previous one.
				if (m_scratchBackgroudTexture != null)
					Object.Destroy(m_scratchBackgroudTexture);
				m_scratchBackgroudTexture = _tex;

				PrintTextureCount("ScratchTex");
			}

			return m_scratchBackgroudTexture;
		}

		return null;
	}

	void ApplyBackgroundImage(Texture2D background)
	{
		// The same image feeds the backdrop plane and the shaders that show it through the glass,
		// the water and the particles.
		m_backgroundMat.SetTexture("_MainTex", background);
		m_glassHalfFrontMat.SetTexture("_MainTex", background);
		m_airBlobParticlesMat.SetTexture("_BGTex", background);
		m_waterSurfaceMat.SetTexture("_BGTex", background);
		m_waterUnderSurfaceMat.SetTexture("_BGTex", background);
		m_frameBottomMat.SetTexture("_MainTex", background);
	}

	void ApplyScratchTexture(Texture2D scratch)
	{
		m_waterSurfaceMat.SetTexture("_ScratchTex", scratch);
		m_waterUnderSurfaceMat.SetTexture("_ScratchTex", scratch);
	}

	void LoadDLCSet()
	{
		// A set already present locally is parsed now; otherwise parsing waits for the
		// DownloadCompleted handler.
		m_resourcesBackground = m_dlcModule.Load("Background", false);
		if (m_resourcesBackground.IsLoaded)
			ParseBackgroundListFile();

		m_resourcesTutorial = m_dlcModule.Load("Tutorial", false);
		m_resourcesCostume = m_dlcModule.Load("Costume", false);
	}

	void DownloadTestBackground(string url)
	{
		UIPopupList _numberPopup = GameObjectEx.FindComponent<UIPopupList>("MainMenu_Panel", "Number_PopupList", false);
		// A selection that cannot be parsed falls back to 1; e.g. 7 appends _07.png to the base
		// address.
		int num = _numberPopup.selection.ToInt(1);
		string _bgURL = url + string.Format("_{0:D2}.png", num);

		m_webModule.Download(_bgURL, TestBackgroundDownloaded, false, false, "TestBackground.png");
	}

	void TestBackgroundDownloaded(bool isSuccess, WWW www)
	{
		if (!isSuccess)
		{
			Debug.LogError("BackgroundController.TestBackgroundDownloaded(): FAIL");
			return;
		}

		// The downloaded texture is applied as it is, without the 512-width check used for
		// packaged backgrounds.
		ApplyBackgroundImage(www.texture);
	}

	void PrintTextureCount(string label)
	{
	}
}
