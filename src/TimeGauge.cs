/*
 * Drives a gauge shader. Start(duration) begins a run, and Advance(dt), called by the owning item
 * each frame, sets ratio to elapsed/duration and writes it to the material's _Gauge float. The run
 * stops once the ratio passes 0.999. When started with isBuffed, the background turns red and a
 * sound plays once as remaining time falls below 5 seconds.
 */
using UnityEngine;

public class TimeGauge : MonoBehaviour
{
	const float MIN_GAUGE = 0.001f;
	const float MAX_GAUGE = 0.999f;
	const float BUFF_TIME = 5f;	//TimeGauge 시간이 지나기 5초전에 깜빡합니다.
	public UISprite gaugeAtlas;

	Material gaugeMaterial;
	UISprite backgroundSprite;
	bool isStarted;

	bool isBuffed;
	bool isBuffing;

	float duration;
	float durationCounter;
	float buffTime;

	float ratio = MIN_GAUGE;

	public float ratioOfGauge
	{
		get { return this.ratio; }
	}

	public bool isRunning
	{
		get { return this.isStarted; }
	}

	public bool isBuffWorking
	{
		get { return this.isBuffing; }
	}

	public float elapsedTime
	{
		get { return this.durationCounter; }
	}

	void Start()
	{
		UpdateMaterial();
		SetGauge( this.ratio );

		Transform background = this.transform.FindChild("Background_Sprite");

		if (background != null)
		{
			this.backgroundSprite = background.GetComponent<UISprite>();
		}
	}

	/// <summary>
	/// This overloads Unity's parameterless Start, which Unity calls once; items call this one for
	/// each use.
	/// </summary>
	public void Start(float duration, bool isBuffed = false)
	{
		this.isStarted = true;
		this.isBuffing = false;	// 버프가 발생했는지? 점멸 체크
		this.durationCounter = 0f;
		this.ratio = MIN_GAUGE;
		this.duration = duration;
		this.buffTime = isBuffed ? BUFF_TIME : 0f;

		// 즉시 끝나버리지 않나 의심될 때
		if (duration < MIN_GAUGE)
		{
			// A duration under 0.001 shows the gauge full and stops at once, so the owner sees
			// isRunning as false on its next Update.
			this.ratio = MAX_GAUGE;
			this.isStarted = false;
		}

		SetGauge( this.ratio );

		// 글로우 색 초기화
		if (this.backgroundSprite != null)
			this.backgroundSprite.color = Color.white;
	}

	public void Advance(float dt)
	{
		if (this.isStarted == false)
			return;
		this.durationCounter += dt;

		// For example, with duration 10, 4 s elapsed gives 0.4; past 9.99 s the ratio exceeds
		// 0.999, is clamped, and the gauge stops.
		this.ratio = this.durationCounter / this.duration;

		if (MAX_GAUGE < this.ratio)
		{
			this.ratio = MAX_GAUGE;
			this.isStarted = false;
		}
		
		SetGauge( this.ratio );

		float remainTime_ = this.duration - this.durationCounter;
		// 글로우 발광 처리
		if ( 0f < this.buffTime  && this.isBuffing == false && remainTime_ < this.buffTime)
		{
			// Latches until the next Start, so the red glow and sound happen only once per run.
			this.isBuffing = true;
			if (this.backgroundSprite != null)
				this.backgroundSprite.color = Color.red;

			MasterAudio.PlaySound("Item_Clock_Done");
		}
	}

	void UpdateMaterial()
	{
		if (this.gaugeAtlas == null)
		{
			return;
		}

		UISpriteData spr = this.gaugeAtlas.GetAtlasSprite();

		if (spr == null)
		{
			return;
		}

		Rect uv = new Rect( spr.x, spr.y, spr.width, spr.height );

		// 픽셀 단위의 uv 좌표체계 -> 텍스처 기준 0~1의 uv 체계로 바꿔줘야한다.
		uv = NGUIMath.ConvertToTexCoords( uv, this.gaugeAtlas.mainTexture.width, this.gaugeAtlas.mainTexture.height );

		// Reading .material gives this renderer its own material instance, so the shader values
		// set here affect only this gauge.
		this.gaugeMaterial = this.GetComponentInChildren<Renderer>().material;
		this.gaugeMaterial.SetTexture( "_GaugeTex", this.gaugeAtlas.mainTexture );
		this.gaugeMaterial.SetVector( "_GaugeUV", new Vector4(uv.x, uv.y, uv.width, uv.height) );
	}

	void SetGauge(float gaugeRatio)
	{
		if (this.gaugeMaterial == null)
			return;
		
		this.gaugeMaterial.SetFloat( "_Gauge", gaugeRatio );
	}
}
