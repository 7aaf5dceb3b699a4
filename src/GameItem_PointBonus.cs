using UnityEngine;
using WaterToss;

/// <summary>
/// Doubles the gold of every token harvested for the rest of the stage.
/// </summary>
public class GameItem_PointBonus : GameItemBase, IGameItem
{
	const int POINT_RATIO = 2;
	const string POINT_ICON = "Item_PointBonus_Button";
	const string POINT_EFFECT = "Effect_Ring_ItemPoint_01";

	public GameItem_PointBonus() : base(Model.Data.pointBonus, POINT_ICON, POINT_EFFECT)
	{
	}
	public GameItemDurationType DurationType
	{
		get { return GameItemDurationType.OneTime; }
	}
	public override GameItemState IsUsable(WaterTank level)
	{
		GameItemState state = base.IsUsable(level);
		if (state != GameItemState.Ok)
			return state;

		// One use a stage: a second one would not double again.
		if (level.pointRatio != 1)
			return GameItemState.OneTimeUsed;

		return GameItemState.Ok;
	}
	public override void Begin(WaterTank level)
	{
		base.Begin(level);

		level.pointRatio = POINT_RATIO;
		FadeOutButton();
		DecreaseItemCount();
	}
	public bool ProcessInput(WaterTank level, Melvezo.UIEEventDispatcher.Pressed evt, RaycastHit hit)
	{
		return false;
	}
	GameData.Item IGameItem.ItemData
	{
		get { return this.data; }
	}
}
