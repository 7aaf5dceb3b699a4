/*
 * Runs one timed use of the item. IsUsable allows it only when the base checks pass and the stage
 * has blue walls. Begin lowers the walls, spends one item and starts the gauge. Update marks the
 * use finished once the gauge stops, and End raises the walls and brings the button back. The
 * isStaffMode flag links these calls, so End raises only walls that Begin lowered.
 */
using UnityEngine;
using WaterToss;

/// <summary>
/// Lowers the stage's blue walls while its gauge runs, so water and tokens pass where they stood.
/// </summary>
public class GameItem_BlueStaff : GameItemBase, IGameItem
{
	const float BLUE_STAFF_DURATION = 8f;
	const string BLUE_STAFF_ICON = "Item_BlueStaff_Button";
	const string BLUE_STAFF_EFFECT = "Effect_Ring_ItemBlueStaff_01";

	bool isStaffMode = false;

	public GameItem_BlueStaff() : base(Model.Data.blueStaff, BLUE_STAFF_ICON, BLUE_STAFF_EFFECT)
	{
	}
	public GameItemDurationType DurationType
	{
		get { return GameItemDurationType.FixedLength; }
	}
	public override GameItemState IsUsable(WaterTank level)
	{
		GameItemState state = base.IsUsable(level);
		if (state != GameItemState.Ok)
			return state;

		if (!level.HasBlueWalls())
			return GameItemState.NoBlueWalls;

		return GameItemState.Ok;
	}
	public override void Begin(WaterTank level)
	{
		base.Begin(level);

		this.isStaffMode = true;
		level.SetBlueWallsDown(true);
		FadeOutButton();
		DecreaseItemCount();

		if (this.timeGauge != null)
		{
			this.timeGauge.gameObject.SetActive(true);
			this.timeGauge.Start(BLUE_STAFF_DURATION);
		}
	}
	public override void End(WaterTank level, bool killed)
	{
		base.End(level, killed);

		// The walls stand again whether the gauge ran out or the use was cut short.
		if (this.isStaffMode)
			level.SetBlueWallsDown(false);
		this.isStaffMode = false;

		// The button returns only while items remain or IsUnlimitedStageItem holds.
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

		// With no gauge this check never passes, so nothing in this class ends the use.
		if (this.isStaffMode && this.timeGauge != null && timeGauge.isRunning == false)
		{
			this.isFinished = true;
		}
	}
	GameData.Item IGameItem.ItemData
	{
		get { return this.data; }
	}
}
