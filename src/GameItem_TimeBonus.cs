/*
 * Clock item that can be used once per episode. Begin runs the button's time gauge for a fixed
 * span plus a buff bonus, spends one item, and sets the stage's time-extend and used flags. Update
 * clears the animation flag once the gauge stops. ProcessInput never consumes input, so Begin is
 * the only way to activate it.
 */
using UnityEngine;
using WaterToss;

public class GameItem_TimeBonus : GameItemBase, IGameItem
{
	const float DURATION = 10f;
	const string CLOCK_ICON = "Item_TimeBonus_Button";
	const string CLOCK_EFFECT = "Effect_Ring_ItemTimer_01";
	
	
	public GameItem_TimeBonus() : base(Model.Data.timeBonus, CLOCK_ICON, CLOCK_EFFECT)
	{
	}
	public GameItemDurationType DurationType
	{
		get { return GameItemDurationType.OneTime; }
	}
	public override GameItemState IsUsable(WaterTank level)
	{	
		// This check comes before the base checks, so a clock already used reports OneTimeUsed
		// even when its count has dropped to zero.
		if (Model.StageInfo.isItemUsedInThisEpisode)
			return GameItemState.OneTimeUsed;
		
		GameItemState state = base.IsUsable(level);
		if (state != GameItemState.Ok)
			return state;
		
		if (Model.StageInfo.isClearAnimationPlayed)
			return GameItemState.StageCleared;
		
		// Refused when the stage's remainTime is below 3.
		if (Model.StageInfo.remainTime < 3f)
			return GameItemState.Cant;
		
		return GameItemState.Ok;
	}
	public override void Reset()
	{
		base.Reset();
		
		Model.StageInfo.isTimeExpandAnimation = false;
	}
	public override void Begin(WaterTank level)
	{
		base.Begin(level);
		
		// Without a TimeGauge, only the base effect plays: no item is spent and no flag is set.
		if (this.timeGauge != null)
		{
			timeGauge.gameObject.SetActive(true);
			timeGauge.Start(DURATION + BuffEffectBuffer.g_BuffEffectBuffer.ClockDurationValue, true);
			FadeOutButton();
			DecreaseItemCount();
			
			Model.StageInfo.isTimeExpandAnimation = true;
			Model.StageInfo.isItemUsedInThisEpisode = true;
		}
	}
	public override void End(WaterTank level, bool killed)
	{
		base.End( level, killed );		
	}
	public bool ProcessInput(WaterTank level, Melvezo.UIEEventDispatcher.Pressed evt, RaycastHit hit)
	{
		return false;
	}
	public override void Update(WaterTank level, Camera camera, float dt)
	{
		base.Update(level, camera, dt);
		
		if (this.timeGauge != null && timeGauge.isRunning == false)
		{
			this.timeGauge.gameObject.SetActive(false);
			Model.StageInfo.isTimeExpandAnimation = false;
		}
	}
	GameData.Item IGameItem.ItemData
	{
		get { return this.data; }
	}
}
