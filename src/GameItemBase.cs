using Melvezo;
using PathologicalGames;
using UnityEngine;
using WaterToss;

/// <summary>
/// Shared button, count, badge and gauge handling for in-game items; the derived class decides when
/// isFinished becomes true.
/// </summary>
public abstract class GameItemBase
{
	static readonly Color DISABLED_COLOR = ColorEx.FromInt(135, 178, 178);

	GameData.Item	_data;
	GameObject _buttons;
	UISprite _button;
	UILabel	_countLabel;
	TimeGauge _timeGauge;
	UISprite _shopSprite;
	bool _isFinished;

	string _buttonsName;
	ParticleSystem _useEffectPrefab;

	protected GameItemBase(GameData.Item data, string buttonsName, string effectName)
	{
		this.data = data;
		// Runs before the button name is stored, so any later clientId check uses the replacement
		// item data when one exists.
		UpdateItemData();
		this._buttonsName = buttonsName;
		if (effectName != null)
			this._useEffectPrefab = Repository.FindComponentOf<ParticleSystem>(effectName);
	}

	/// <summary>
	/// 아이템 구매한 데이터
	/// </summary>
	public GameData.Item data
	{
		get { return this._data; }
		private set { this._data = value; }
	}

	/// <summary>
	/// 버튼패널 Hierarchy에서 최상단 GameObject
	/// </summary>
	protected GameObject buttonsGO { get { return this._buttons; } private set { this._buttons = value; } }

	/// <summary>
	/// 아이템 버튼 spr
	/// </summary>
	protected UISprite itemButton { get { return this._button; } private set { this._button = value; } }

	/// <summary>
	/// 버튼 밑에 [숫자] 보여주는 Label
	/// </summary>
	protected UILabel countLabel { get { return this._countLabel; } private set { this._countLabel = value; } }

	/// <summary>
	/// 버튼 위에 시간 채우기 표시
	/// </summary>
	protected TimeGauge timeGauge { get { return this._timeGauge; } private set { this._timeGauge = value; } }

	/// <summary>
	/// 아이템 버튼 옆에 상점이동 표시
	/// </summary>
	protected UISprite shopSprite { get { return this._shopSprite; } private set { this._shopSprite = value; } }

	/// <summary>
	/// 아이템 사용 가능 여부 반환
	/// </summary>
	/// <param name='level'>
	/// Level.
	/// </param>
	public virtual GameItemState IsUsable(WaterTank level)
	{
		// An episode reward item bypasses the lock, CanItemUse and count checks entirely.
		if (IsUnlimitedStageItem())
			return GameItemState.Ok;
		
		if ( !Model.GameInfo.IsItemUnlocked(this.data))
			return GameItemState.Cant;
		if ( !Model.StageInfo.CanItemUse)
			return GameItemState.Cant;
		if ( GetItemCount() == 0)
			return GameItemState.ZeroCount;
		if ( this.data.isInfinity)		// 무제한인 아이템은 상점 화살표 표시X
			return GameItemState.Ok;
		
		return GameItemState.Ok;
	}

	/// <summary>
	/// 아이템 사용 종료 여부 반환
	/// </summary>
	public virtual bool isFinished
	{
		get { return this._isFinished; }
		protected set { this._isFinished = value; }
	}
	/// <summary>
	/// 레벨 시작시 초기화
	/// </summary>
	public virtual void Reset()
	{
		UpdateItemData();
		ResetButtons();
	}
	/// <summary>
	/// 아이템 사용 효과 보여줄때 불려짐
	/// </summary>
	public virtual void Begin(WaterTank level)
	{
		if (this.itemButton != null && this._useEffectPrefab != null)
		{
			// The use effect spawns at the button's world position, so it plays over the UI
			// button.
			Vector3 position = this.itemButton.transform.position;

			ParticleSystem go = PoolManager.Pools[ "All" ].Spawn( this._useEffectPrefab, position, Quaternion.identity);

			if (this.itemButton.panel != null)
			{
				int baseRenderQueue = this.itemButton.panel.renderQueue + 1; // NGUI 자체 renderQueue보다 높여준다.
				// Uses .material, which gives each renderer its own material instance, so raising
				// the queue does not touch the shared asset.
				foreach (Renderer poof in go.GetComponentsInChildren<Renderer>())
				{
					poof.material.renderQueue = baseRenderQueue;
				}
			}
		}
	}
	/// <summary>
	/// 아이템 사용 효과 없앨때 불려짐
	/// </summary>
	public virtual void End(WaterTank level, bool killed)
	{
		this.isFinished = false;
	}
	/// <summary>
	/// Update.
	/// </summary>
	public virtual void Update(WaterTank level, Camera camera, float dt)
	{
		// The gauge advances only while its object is active; hiding it pauses the countdown.
		if (this.timeGauge != null && this.timeGauge.gameObject.activeSelf)
			this.timeGauge.Advance(dt);
	}
	/// <summary>
	/// 아이템 버튼에 붙어 있는 sprite 들을 즉시 회색 sprite로 전환
	/// </summary>
	public void FadeOutButton()
	{
		if (this.buttonsGO != null)
		{
			UISprite[] sprites = this.buttonsGO.GetComponentsInChildren<UISprite>();

			foreach (UISprite sprite in sprites)
			{
			    // Lock, gauge and shop badges and their children keep their own colours while the
			    // button greys out.
			    if(!NeedFading(sprite)) continue;

				FadeOutSprite(sprite);
			}
		}
	}

	/// <summary>
	/// 아이템 버튼에 붙어 있는 sprite 들을 투명하게 나타나기(원색복귀)
	/// </summary>
	public void FadeInButton()
	{
		if (this.buttonsGO != null)
		{
			UISprite[] sprites = this.buttonsGO.GetComponentsInChildren<UISprite>();

			foreach (UISprite sprite in sprites)
			{
				if(!NeedFading(sprite)) continue;

				FadeInSprite(sprite);
			}
		}
	}

	public void ResetButtonFading()
	{
		if (this.buttonsGO != null)
		{
			UISprite[] sprites = this.buttonsGO.GetComponentsInChildren<UISprite>();

			foreach (UISprite sprite in sprites)
			{
			    if(!NeedFading(sprite)) continue;

				ResetSpriteFading(sprite);
			}
		}
	}

	/// <summary>
	/// 아이템 개수 반환
	/// </summary>
	/// <returns>
	/// The item count.
	/// </returns>
	public int GetItemCount()
	{
		GameInfo.ItemInfo itemInfo;
		// An item missing from the mall's list counts as zero instead of failing.
		if (!Model.GameInfo.DictionaryReadOnlyItemInfo.TryGetValue(this.data.id, out itemInfo))
			return 0;

		return itemInfo.Count;
	}

	protected void DecreaseItemCount()
	{
		// Episode reward items are never consumed and their label stays as the infinity sign.
		if (IsUnlimitedStageItem())	//에피소드(스테이지) 전용 무한 아이템일 경우
			return;
		
		Model.GameInfo.DecreaseItemCount(this.data);
		int itemCount = GetItemCount();
		
		if (this.countLabel != null)
			this.countLabel.text = GetItemCountText(itemCount);

		bool isItemUnlocked = Model.GameInfo.IsItemUnlocked(this.data);
		if (this.shopSprite != null)
			this.shopSprite.gameObject.SetActive( isItemUnlocked && (itemCount == 0) );
	}

	/// <summary>
	/// 에피소드(스테이지) 전용 무한 아이템(퍼즐 보상)인가?
	/// </summary>
	/// <returns></returns>
	protected bool IsUnlimitedStageItem()
	{
		// The stage's item is an unlimited one, 100 above its base item's id (see GetUnlimitedItem);
		// the base item stands for it while the player owns no unlimited one.
		int stageItemId = Model.Data.FindCity(Model.StageInfo.stageId).unlimitedItemId;
		return stageItemId != 0 && (stageItemId == this.data.id || stageItemId == this.data.id + 100);
	}

	/// <summary>
	/// 무한 아이템 데이터로 갱신
	/// </summary>
	void UpdateItemData()
	{
		GameData.Item unlimitedItem = Model.GameInfo.GetUnlimitedItem(this.data);

		// When the mall offers an unlimited variant it replaces the data, so later count and
		// clientId lookups use that item.
		if (unlimitedItem != null)
			this.data = unlimitedItem;
	}

	/// <summary>
	/// 아이템 개수에 따른 label 표시 문자 반환
	/// </summary>
	/// <param name='itemCount'>
	/// Item count.
	/// </param>
	private string GetItemCountText(int itemCount)
	{
		if (this.data.isInfinity || IsUnlimitedStageItem())
			return "∞";
		else
			return itemCount.ToString();
	}

	/// <summary>
	/// 버튼 reset
	/// </summary>
	private void ResetButtons()
	{
		// Child lookups run once and are cached; the badge and gauge lookups below repeat on every
		// Reset.
		if (this.buttonsGO == null)
		{
			const string UI_PANEL = "UI_Panel";

			this.buttonsGO = GameObjectEx.Find( UI_PANEL, this._buttonsName, false);
			if (this.buttonsGO == null)
			{
				return;
			}

			this.itemButton = this.buttonsGO.GetComponentInChildren<UISprite>();
			if (this.itemButton == null)
			{
				return;
			}

			// Item Count Label
			Transform labelTransform = this.buttonsGO.transform.FindChild("Count_Label");
			if (labelTransform != null)
			{
				this.countLabel = labelTransform.GetComponent<UILabel>();
			}
		}

		// Covers the case where the first lookup failed; a later Reset will try the search again.
		if (this.buttonsGO == null)
			return;

		// reset disabled sprites
		ResetButtonFading();

		// item count
		int itemCount = GetItemCount();

		// Locked Sprite
		bool isItemUnlocked = Model.GameInfo.IsItemUnlocked(this.data);

		// 개수가 없으면 버튼을 없애버린다.
		bool isUnlimitedStageItem = IsUnlimitedStageItem();
		
		// The button is hidden only when all three hold: not a reward item, still locked and
		// empty.
		if (!isUnlimitedStageItem && !isItemUnlocked && itemCount == 0 )
		{
			this.buttonsGO.SetActive(false);
			return;
		}
		else
		{
			this.buttonsGO.SetActive(true);

			if (!isUnlimitedStageItem)
			{
				if ( !isItemUnlocked || itemCount == 0 || !Model.StageInfo.CanItemUse )
				{
					FadeOutButton();
				}
			}
		}

		// item count label
		if (this.countLabel != null)
			this.countLabel.text = GetItemCountText(itemCount);

		// lock
		Transform lockTransform = this.buttonsGO.transform.FindChild("Locked_Sprite");
		if (lockTransform != null)
		{
			UISprite lockSprite = lockTransform.GetComponent<UISprite>();
			if (lockSprite != null)
			{
				lockSprite.gameObject.SetActive(!isUnlimitedStageItem && (!isItemUnlocked || !Model.StageInfo.CanItemUse));
			}
		}
		// Time Gauge
		Transform timegaugeTransform = this.buttonsGO.transform.FindChild("TimeGauge");
		if (timegaugeTransform != null)
		{
			this.timeGauge = timegaugeTransform.GetComponent<TimeGauge>();
			if (this.timeGauge != null)
			{
				// The gauge starts hidden; items show it only while their effect is running.
				this.timeGauge.gameObject.SetActive(false);
			}
		}

		// shop sign
		Transform shopTransform = this.buttonsGO.transform.FindChild("Shop_Sprite");
		if (shopTransform != null)
		{
			this.shopSprite = shopTransform.GetComponent<UISprite>();
			if (this.shopSprite != null)
			{
				this.shopSprite.gameObject.SetActive(!isUnlimitedStageItem && isItemUnlocked && (itemCount == 0) );
			}
		}
	}

	void FadeOutSprite(UISprite spr)
	{
		if (spr != null)
		{
			TweenColor tweenColor = TweenColor.Begin(spr.gameObject, 0.1f, DISABLED_COLOR);
			// Setting from explicitly makes every fade start at white, even when a fade-in was
			// interrupted.
			tweenColor.from = Color.white;
			tweenColor.method = UITweener.Method.EaseIn;
		}
	}

	void FadeInSprite(UISprite spr)
	{
		if (spr != null)
		{
			TweenColor tweenColor = TweenColor.Begin(spr.gameObject, 0.1f, Color.white);
			tweenColor.method = UITweener.Method.EaseIn;
		}
	}

	void ResetSpriteFading(UISprite spr)
	{
		if (spr != null)
		{
			TweenColor tweenColor = spr.GetComponent<TweenColor>();
			if (tweenColor != null)
				tweenColor.enabled = false;

			spr.color = Color.white;
		}
	}
	/// <summary>
	/// 버튼 fade 필요한가?
	/// </summary>
	/// <param name="spr"></param>
	/// <returns></returns>
	bool NeedFading(UISprite spr)
	{
		// Checks the sprite and its direct parent; a sprite at the hierarchy root would have a
		// null parent here.
		if (spr.name.Contains("Locked") || spr.name.Contains("Gauge") || spr.name.Contains("Shop"))
			return false;

		if (spr.transform.parent.name.Contains("Locked") || spr.transform.parent.name.Contains("Gauge") || spr.transform.parent.name.Contains("Shop"))
			return false;

		return true;
	}
}
