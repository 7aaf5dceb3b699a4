/*
 * Shows a sliding detail window for one souvenir or one hero costume. A RequestCollectionInfoUI
 * message stores the item and makes the CollectionInfoUI layer visible. The layer's Showed message
 * then fills either the Collection or the Nana sub-object and slides the window in. On hide, the
 * same handler releases the cached costume texture and the pooled premium effect. The costume
 * button writes Model.OptionInfo.SelectedCostumeId and broadcasts CostumeSelectionChanged, and the
 * slider turns the hero model through nanaController.
 */
using UnityEngine;

using Melvezo;
using Color = UnityEngine.Color;
using WaterToss;
using static WaterToss.GameData;
using static WaterToss.GameInfo;


using System.Text;


//---------------------------------------------------------------------------------------------------
// CollectionInfoUIController
//---------------------------------------------------------------------------------------------------

public class CollectionInfoUIController : SlidingPanelUIController
{
	/// <summary>
	/// The sender fills this before dispatch. Souvenir is read only for the Souvenir type and Nana
	/// only for the Costume type. The senders in CollectionUIController leave the other field null.
	/// </summary>
	public class RequestCollectionInfoUI : MessageBase
	{
		public CollectionType CollectionType;
		public Nana Nana;
		public Collection Souvenir;
	}

	/// <summary>
	/// Sent after the worn costume is toggled. It has no payload, so listeners must read
	/// Model.OptionInfo.SelectedCostumeId themselves.
	/// </summary>
	public class CostumeSelectionChanged : MessageBase
	{
	}

	/// <summary>
	/// Selects which sub-object InitCollectionInfo fills. Stamp has no case there, so a Stamp
	/// request fills neither sub-object.
	/// </summary>
	public enum CollectionType
	{
		Stamp,
		Souvenir,
		Costume
	}

#pragma warning disable 0169, 0414, 0219
	/// <summary>
	/// Hands out costume textures keyed by resource name and panel name, and releases them by the
	/// same keys.
	/// </summary>
	[Injection(false)] BackgroundController		backgroundController;
	/// <summary>
	/// Scene hero model that the rotate slider turns through SetAngle.
	/// </summary>
	[SceneInjection("NanaRoot")] NanaController	nanaController;

	[SceneInjection("UIRoot", "CollectionInfoUI_Panel")]										UIPanel		mPanel;
	[SceneInjection("UIRoot", "CollectionInfoUI_Panel", "Window")]								GameObject	mWindowObject;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Window/Title_Label")]						UILabel		mWindowTitleLabel;
	[SceneInjection("UIRoot", "CollectionInfoUI_Panel", "Background_Sprite")]					UISprite	mBackgroundSprite;
	
	[SceneInjection("UIRoot", "CollectionInfoUI_Panel", "Collection")]					GameObject	mCollectionObject;
	[SceneInjection("UIRoot", "CollectionInfoUI_Panel", "Nana")]								GameObject	mNanaObject;

	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Collection/Collection_Sprite")]			UISprite	mCollectionSprite;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Collection/Collection_Name_Label")]		UILabel		mCollectionNameLabel;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Collection/Collection_Count_Label")]		UILabel		mCollectionCountLabel;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Collection/Collection_Close_Label")]		UILabel		mCollectionCloseLabel;
	
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Nana/Nana_Costume_Button")]				UIEButtonForm	mNanaCostumeButton;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Nana/Nana_Name_Label")]					UILabel			mNanaNameLabel;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Nana/Nana_Costume_Label")]				UILabel			mNanaCostumeLabel;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Nana/Nana_Ok_Label")]					UILabel			mNanaOkLabel;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Nana/Nana_Texture")]						UITexture		mNanaTexture;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Nana/Nana_RotateSlider")]				UISlider		mNanaRotateSlider;
	[SceneInjection("UIRoot/CollectionInfoUI_Panel/Nana/Nana_Buff_Label")]					UILabel			mNanaBuffLabel;

#pragma warning restore 0169, 0414, 0219

	/// <summary>
	/// Black at alpha 200. It is used only to darken a souvenir sprite or hero texture the player
	/// does not own.
	/// </summary>
	private static readonly Color	buttonPressedLabelColor								= ColorEx.FromInt(0, 0, 0, 200);				// UILabel Color
	/// <summary>
	/// Half-transparent white. It fades a known but unowned hero, or a souvenir whose drop range
	/// lies below NextStage.
	/// </summary>
	private static readonly Color	kUnknownWindowButtonColor							= ColorEx.FromInt(255, 255, 255, 127);			// UISprite Color
	private static readonly Color	kOwnWindowButtonColor								= Color.white;									// UISprite Color

	private static readonly Color	kUnknownCollectionColor			= ColorEx.FromInt(255, 255, 255, 127);			// UISprite Color
	private static readonly Color	kOwnCollectionColor				= Color.white;									// UISprite Color

	private CollectionType			mCollectionType;
	private Nana					mNana;
	private Collection				mCollection;

	private Vector3					mCostumePivot;

	/// <summary>
	/// Pooled sprite spawned for premium heroes. It is reused across InitCostume calls and returned
	/// to the pool when the layer hides.
	/// </summary>
	private UISprite				mNanaPremiumEffect = null;

	/// <summary>
	/// Label color while a button is released; the next color is used while it is held.
	/// </summary>
	private static readonly Color mNanaBelongColor = ColorEx.FromInt(47, 65, 74);
	private static readonly Color mNanaNotBelongColor = Color.black;



	/// <summary>
	/// The empty body does not call base.Update, so the base class's per-frame work never runs for
	/// this panel.
	/// </summary>
	public override void Update() { }

	public override void OnRegistered()
	{
		base.OnRegistered();

		// Uses the same "CollectionInfoUI" name that Handler_OpenCollectionInfoUI passes to
		// UIELayerManager.SetVisible.
		InitSlidingPanel("CollectionInfoUI", mWindowObject, mBackgroundSprite, true);	
	}

	[Handler]
	private void Handler_OpenCollectionInfoUI(RequestCollectionInfoUI requestMessage)
	{
		// This only stores the request. Filling happens in the Showed handler once the layer is
		// visible, so these fields must be set before SetVisible.
		mCollectionType = requestMessage.CollectionType;
		mNana			= requestMessage.Nana;
		mCollection	= requestMessage.Souvenir;

		UIELayerManager.SetVisible("CollectionInfoUI", true);
	}

	[Handler("CollectionInfoUI")]
	public void Handler_UIELayerManager_Enabled(UIELayerManager.Showed message)
	{
		// On hide, the costume texture cached under mNana's resource name is released and the pooled premium
		// effect is returned. If that effect were not returned, the next premium costume would
		// spawn another one.
		if (message.isVisible)
		{
			// Content is filled before the slide-in starts, so the window never animates in
			// showing the previous item.
			InitCollectionInfo();
			BeginPanelInnerTween(true, true, -1500f);
		}
		else
		{
			// A souvenir request stores a null Nana, so in that case nothing costume-related was
			// cached.
			if (mNana != null)
			{
				mNanaTexture.mainTexture = null;
				// Uses the same resourceName and panelName key that InitCostume passed to
				// GetCostumeTexture.
				backgroundController.RemoveCachedCostume(mNana.resourceName, panelName);

				if (mNanaPremiumEffect != null)
				{
					Helper.DespawnPooledPrefabObject("UI", mNanaPremiumEffect.gameObject);
					mNanaPremiumEffect = null;
				}
			}
		}
	}

	[Handler("CollectionInfoUI_Panel/Exit_Button")]
	private void Handler_CollectionInfoUI_Panel_ExitButton(UIEEventDispatcher.Clicked message)
	{
		// Plays a different sound from the close and Ok buttons, but closes the window the same
		// way.
		MasterAudio.PlaySound("Popup_Closed");

		BeginPanelOuterTween(true, 1500f);
	}

	[Handler("CollectionInfoUI_Panel/Collection_Close_Button")]
	private void Handler_CollectionInfoUI_Panel_CollectionCloseButton_Pressed(UIEEventDispatcher.Pressed message)
	{
		// Darkens the label while the button is held and restores it on release.
		UpdateLabelColor(mCollectionCloseLabel, message.isDown);
	}

	[Handler("CollectionInfoUI_Panel/Collection_Close_Button")]
	private void Handler_CollectionInfoUI_Panel_CollectionCloseButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		BeginPanelOuterTween(true, 1500f);
	}

	[Handler("CollectionInfoUI_Panel/Nana_Ok_Button")]
	private void Handler_CollectionInfoUI_Panel_NanaOkButton_Pressed(UIEEventDispatcher.Pressed message)
	{
		UpdateLabelColor(mNanaOkLabel, message.isDown);
	}

	[Handler("CollectionInfoUI_Panel/Nana_Ok_Button")]
	private void Handler_CollectionInfoUI_Panel_NanaOkButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		BeginPanelOuterTween(true, 1500f);
	}

	[Handler("CollectionInfoUI_Panel/Nana_Costume_Button")]
	private void Handler_CollectionInfoUI_Panel_NanaCostumeButton(UIEEventDispatcher.Clicked message)
	{
		MasterAudio.PlaySound("ButtonPressed");

		// mNana is null when the window shows a souvenir, so the button then does nothing beyond
		// its sound.
		if (mNana != null)
		{
			// Pressing the button again on the hero already worn clears the choice (id 0).
			// Pressing it on another hero makes that hero the worn one.
			if (Model.OptionInfo.SelectedCostumeId == mNana.id)
			{
				Model.OptionInfo.SelectedCostumeId = 0;
			}
			else
			{
				Model.OptionInfo.SelectedCostumeId = mNana.id;
			}

			// Relabels the button at once, because the selected id has just changed.
			UpdateCostumeButton();

			// Dispatched after the id is written, so listeners read the new value.
			GameSystem.Dispatch(
				new CostumeSelectionChanged(),
				null,
				null
			);
		}
	}

	[Handler("CollectionInfoUI_Panel/Nana_RotateSlider")]
	private void Handler_CollectionInfoUI_Panel_NanaRotateSlider(UIEEventDispatcher.SliderChanged message)
	{
		// Maps slider 0..1 onto 360..0 degrees. For example, 0 gives 360, the centre 0.5 gives
		// 180, and 1 gives 0.
		float angle = 180f + 360 * (message.current - 0.5f) * -1;
		nanaController.SetAngle(angle);
	}

	private void InitCollectionInfo()
	{
		switch (mCollectionType)
		{
			case CollectionType.Souvenir:
				InitSouvenir();
				break;
			case CollectionType.Costume:
				InitCostume();
				break;
		}
	}
	private void InitSouvenir()
	{
		// The rotate slider belongs to the hero view, so it is hidden for souvenirs.
		mNanaRotateSlider.gameObject.SetActive(false);

		mCollectionObject.SetActive(true);
		mNanaObject.SetActive(false);

		mCollectionSprite.spriteName = mCollection.spriteName;

		CollectionInfo collectionInfo;

		// An entry in the collection infos means the item is owned. The count label is shown only
		// for duplicates, so a count of 1 shows nothing.
		if (Model.GameInfo.DictReadOnlyCollectionInfo.TryGetValue(mCollection.id, out collectionInfo))
		{
			mCollectionSprite.color = kOwnCollectionColor;

			mCollectionNameLabel.text = mCollection.name;
			// IsAcquired is used as the owned count; a value of 3 shows "x3".
			if (1 < collectionInfo.IsAcquired)
			{
				mCollectionCountLabel.text = string.Format("x{0}", collectionInfo.IsAcquired);
				mCollectionCountLabel.gameObject.SetActive(true);
			}
			else
			{
				mCollectionCountLabel.gameObject.SetActive(false);
			}
		}
		else
		{
			// Worked example: with dropStageEnd 4 and NextStage 5, the sprite gets the faded
			// color. With dropStageEnd 5 or more, it gets the dark color.
			if (mCollection.dropStageEnd < Model.GameInfo.NextStage)
			{
				mCollectionSprite.color = kUnknownWindowButtonColor;
			}
			else
			{
				mCollectionSprite.color = buttonPressedLabelColor;
			}
			// The name stays hidden until the item is owned.
			mCollectionNameLabel.text = "???";
			mCollectionCountLabel.gameObject.SetActive(false);
		}
		
		// The title comes from a localization entry, with the collection id as its argument.
		mWindowTitleLabel.text = Model.Localization.Format(3159033636, mCollection.id);

		// FillCostumeDesc writes this label only for heroes that have effects. The label is
		// cleared so an earlier hero's buffs do not remain.
		mNanaBuffLabel.text = string.Empty;
		FillCollectionDesc(mCollectionType, mCollection.id, mCollectionObject);
	}
	private void InitCostume()
	{
		mCollectionObject.SetActive(false);
		mNanaObject.SetActive(true);
		
		// With no hero, only the texture is hidden and the labels keep their previous text.
		if (mNana == null)
		{
			mNanaTexture.cachedGameObject.SetActive(false);
			return;
		}

		// The texture is cached under this panel's name and released in the Showed handler on
		// hide.
		Texture nanaTexture = backgroundController.GetCostumeTexture(mNana.resourceName, panelName);

		// Uses Unity's implicit bool on Object, so a destroyed texture counts as missing as well
		// as null. The object is deactivated when the texture is missing and reactivated otherwise.
		if (!nanaTexture)
		{
			mNanaTexture.cachedGameObject.SetActive(false);
		}
		else
		{
			mNanaTexture.mainTexture = nanaTexture;
			mNanaTexture.cachedGameObject.SetActive(true);
		}
		
		mNanaNameLabel.text = mNana.name;
		mWindowTitleLabel.text = Model.Localization.Format(735318221, mNana.id);

		CostumeInfo costumeInfo = null;
		// TryGetValue leaves costumeInfo null when there is no entry, which selects the first
		// branch below.
		Model.GameInfo.DictReadyonlyCostumeInfo.TryGetValue(mNana.id, out costumeInfo);

		bool isPremium = mNana.classType == CostumeClassType.Premium;

		// The effect is spawned only when none is held. It is parented to the hero texture with a
		// reset transform and its pixel-perfect size.
		if (isPremium && mNanaPremiumEffect == null)
		{
			GameObject obj = Helper.SpawnPooledPrefabObject("UI", "Nana_Premium_Effect_Prefab", "UINanaSetCell");
			obj.transform.parent = mNanaTexture.transform;
			Helper.InitTransform(obj.transform);
			mNanaPremiumEffect = obj.GetComponent<UISprite>();
			mNanaPremiumEffect.MakePixelPerfect();
		}

		// No info entry means a dark texture, isTurnOff false and no rotate slider.
		if (costumeInfo == null)
		{
			mNanaTexture.color = buttonPressedLabelColor;
			mNanaCostumeButton.isTurnOff = false;
			mNanaRotateSlider.gameObject.SetActive(false);

			if (mNanaPremiumEffect != null)
			{
				mNanaPremiumEffect.color = kOwnWindowButtonColor;
			}
		}
		else if (costumeInfo.State == CostumeInfo.CostumeState.Known)
		{
			mNanaTexture.color = kUnknownWindowButtonColor;
			mNanaCostumeButton.isTurnOff = false;
			mNanaRotateSlider.gameObject.SetActive(false);

			if (mNanaPremiumEffect != null)
			{
				mNanaPremiumEffect.color = kUnknownCollectionColor;
			}
		}
		else
		{
			// Any other state gets full color, isTurnOff true, and the slider reset to 0.5, which
			// faces the model at 180 degrees.
			mNanaTexture.color = kOwnWindowButtonColor;
			mNanaCostumeButton.isTurnOff = true;
			mNanaRotateSlider.gameObject.SetActive(true);
			mNanaRotateSlider.sliderValue = 0.5f;

			if (mNanaPremiumEffect != null)
			{
				mNanaPremiumEffect.color = kOwnCollectionColor;
			}
		}

		if (mNanaPremiumEffect != null)
		{
			// Deactivating then activating the effect gives its components OnDisable and OnEnable
			// after the color change.
			mNanaPremiumEffect.cachedGameObject.SetActive(false);
			mNanaPremiumEffect.cachedGameObject.SetActive(true);
		}

		mNanaBuffLabel.text = string.Empty;
		
		// The button label is refreshed to match the current selection on every opening.
		UpdateCostumeButton();
		// mNana.id is the key into both the player's costume infos and costumeTable.
		FillCollectionDesc(CollectionType.Costume, mNana.id, mNanaObject);
	}

	private void UpdateCostumeButton()
	{
		if (mNana == null)
		{
			return;
		}

		// Shows one of two localization entries, depending on whether this hero is the one
		// currently worn.
		if (mNana.id == Model.OptionInfo.SelectedCostumeId)
		{
			mNanaCostumeLabel.text = Model.Localization.Format(2278440417);
		}
		else
		{
			mNanaCostumeLabel.text = Model.Localization.Format(3874799541);
		}
	}

	private void UpdateLabelColor(UILabel targetLabel, bool pressed)
	{
		if (pressed)
		{
			targetLabel.color = mNanaNotBelongColor;
		}
		else
		{
			targetLabel.color = mNanaBelongColor;
		}
	}

	/// <summary>
	/// Returns text for drop levels 0 to 4; any other level gives an empty string.
	/// </summary>
	public static string DropLevelDesc(int dropLevel)
	{
		switch (dropLevel)
		{
			case 0:
				return Model.Localization.Format(2311405376);
			case 1:
				return Model.Localization.Format(2332952322);
			case 2:
				return Model.Localization.Format(2083851084);
			case 3:
				return Model.Localization.Format(2332952110);
			case 4:
				return Model.Localization.Format(438386496);		
		}
		return string.Empty;
	}
	private static void FillSouvenirDesc(int value, GameObject parentObject)
	{
		if (parentObject == null)
		{
			return;
		}

		// Labels are found by child name on each call. If either is missing, nothing is written.
		UILabel mLocation		= parentObject.FindChildComponent<UILabel>("Collection_Area_Label", false);
		UILabel mDropLevel	= parentObject.FindChildComponent<UILabel>("Collection_Difficult_Label", false);

		if (mLocation == null || mDropLevel == null)
		{
			return;
		}

		Collection collection;

		// An id not in collectionTable blanks both labels.
		if (!Model.Data.collectionTable.TryGetValue(value, out collection))
		{
			mLocation.text = string.Empty;
			mDropLevel.text = string.Empty;
			return;
		}

		// For example, begin 3 and end 7 show "3~7"; begin and end both 5 show "5".
		if (collection.dropStageBegin != collection.dropStageEnd)
		{
			mLocation.text = string.Format("{0}~{1}", collection.dropStageBegin, collection.dropStageEnd);
		}
		else
		{
			mLocation.text = string.Format("{0}", collection.dropStageBegin);
		}

		mDropLevel.text = DropLevelDesc(collection.dropLevel);
	}
	private static void FillCostumeDesc(int value, GameObject parentObject)
	{
		if (parentObject == null)
		{
			return;
		}

		UILabel mCondition = parentObject.FindChildComponent<UILabel>("Nana_Condition_Label", false);
		UILabel mMyCondition = parentObject.FindChildComponent<UILabel>("Nana_MyCondition_Label", false);

		if (mCondition == null || mMyCondition == null)
		{
			return;
		}

		// The default condition text is written before the lookups, so every early return below
		// leaves that text and an empty achievement label.
		mCondition.text = Model.Localization.Format(1894811845);
		mMyCondition.text = string.Empty;

		CostumeInfo costumeInfo;

		if (!Model.GameInfo.DictReadyonlyCostumeInfo.TryGetValue(value, out costumeInfo))
		{
			return;
		}

		Nana nana;

		if (!Model.Data.costumeTable.TryGetValue(value, out nana))
		{
			return;
		}

		string condition;
		// The condition comes from the static costume data. The achievement text is built from
		// that data together with the player's CostumeInfo.
		ModelUtility.BuildCondition(nana, out condition);
		string achievementRate;
		int rate;
		ModelUtility.BuildAchievementRate(nana, costumeInfo, out achievementRate, out rate);

		mCondition.text = condition;
		mMyCondition.text = achievementRate;

		// Writes one line per effect. Assumes effectParams is at least as long as effects.
		if (Model.Data.HasEffect(value))
		{
			// If the buff label is missing, the condition and achievement text have already been
			// written.
			UILabel mBuffDesc = parentObject.FindChildComponent<UILabel>("Nana_Buff_Label", false);

			if (mBuffDesc == null)
			{
				return;
			}

			StringBuilder sb = new StringBuilder();

			for (int index = 0; index < nana.effects.Length; ++index)
			{
				BuffEffectType type = nana.effects[index];
				float effectValue = nana.effectParams[index];

				sb.AppendLine(BuffEffect.Get(type).GetDescription(effectValue));
			}

			mBuffDesc.text = sb.ToString();

		}
	}

	/// <summary>
	/// Public entry point that picks a filler by type. A null parent or the Stamp type writes
	/// nothing.
	/// </summary>
	public static void FillCollectionDesc(CollectionType collectionType, int value, GameObject parentObject)
	{
		if (parentObject == null)
		{
			return;
		}

		switch (collectionType)
		{
			case CollectionType.Souvenir:
				FillSouvenirDesc(value, parentObject);
				break;
			case CollectionType.Costume:
				FillCostumeDesc(value, parentObject);
				break;
		}
	}
}
