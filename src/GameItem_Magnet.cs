using UnityEngine;
using WaterToss;

/// <summary>
/// Draws every ring toward the nearest open goal and every gold piece toward the nearest pocket
/// while its gauge runs.
/// </summary>
public class GameItem_Magnet : GameItemBase, IGameItem
{
	const float MAGNET_DURATION = 8f;
	/// <summary> Velocity per second the pull adds to a token. </summary>
	const float MAGNET_STRENGTH = 3f;
	const string MAGNET_ICON = "Item_Magnet_Button";
	const string MAGNET_EFFECT = "Effect_Ring_ItemMagnet_01";

	bool isMagnetMode = false;

	public GameItem_Magnet() : base(Model.Data.magnet, MAGNET_ICON, MAGNET_EFFECT)
	{
	}
	public GameItemDurationType DurationType
	{
		get { return GameItemDurationType.FixedLength; }
	}
	public override void Begin(WaterTank level)
	{
		base.Begin(level);

		this.isMagnetMode = true;
		FadeOutButton();
		DecreaseItemCount();

		if (this.timeGauge != null)
		{
			this.timeGauge.gameObject.SetActive(true);
			this.timeGauge.Start(MAGNET_DURATION + BuffEffectBuffer.g_BuffEffectBuffer.MagnetDurationValue);
		}
	}
	public override void End(WaterTank level, bool killed)
	{
		base.End(level, killed);

		this.isMagnetMode = false;

		if (0 < GetItemCount() || IsUnlimitedStageItem())
			FadeInButton();

		if (this.timeGauge != null)
		{
			this.timeGauge.gameObject.SetActive(false);
		}
	}
	public bool ProcessInput(WaterTank level, Melvezo.UIEEventDispatcher.Pressed evt, RaycastHit hit)
	{
		return false;
	}
	public override void Update(WaterTank level, Camera camera, float dt)
	{
		base.Update(level, camera, dt);

		if (!this.isMagnetMode)
			return;

		// The pull ends with the gauge; without a gauge it lasts until the button is pressed again.
		if (this.timeGauge != null && timeGauge.isRunning == false)
		{
			this.isFinished = true;
			return;
		}

		level.Attract(MAGNET_STRENGTH, dt);
	}
	GameData.Item IGameItem.ItemData
	{
		get { return this.data; }
	}
}
