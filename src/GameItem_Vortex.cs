using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using Melvezo;
using WaterToss;

/// <summary>
/// Whirlpool item. Begin only grays the button. The first press on the tank's input frame spawns a
/// pooled whirlpool effect, starts a timed gauge and spends one item. Each Update then follows the
/// touch and pulls every token's rigidbody toward that point. The item finishes when the gauge
/// stops, the touch is lost, or the press count returns to zero. End then despawns the effect,
/// resets the state and restores the button's color if any count remains or the item is the stage's
/// unlimited one.
/// </summary>
public class GameItem_Vortex : GameItemBase, IGameItem
{
	const float VORTEX_EFFECT_DURATION = 6f;


	const string VORTEX_EFFECT = "Effect_Ring_Whirlpool_01";
	const string VORTEX_INDICATOR = "Effect_Ring_ItemWirlpool_01";
	const string VORTEX_ICON = "Item_Vortex_Button";
	const string VORTEX_SOUND = "Item_Vortex";
	
	List<Rigidbody> rigidbodiesCache = new List<Rigidbody>();
	Vector3 vortexPos;
	bool isVortexMode = false;
	ParticleSystem vortexPrefab;
	Transform vortexEffect;
	/// <summary>
	/// Net count of press-downs minus releases. Only the press that brings it to 1 activates the
	/// vortex, so extra fingers don't trigger it again.
	/// </summary>
	int indicatorCount = 0;
	bool isBuffedByPuzzle = false;

	public GameItem_Vortex() : base(Model.Data.vortex, VORTEX_ICON, VORTEX_INDICATOR)
	{	
		this.vortexPrefab = Repository.FindComponentOf<ParticleSystem>(VORTEX_EFFECT);		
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

		return GameItemState.Ok;
	}
	public override void Begin(WaterTank level)
	{
		base.Begin(level);

		FadeOutButton();
	}
	public override void End(WaterTank level, bool killed)
	{
		base.End(level, killed);
		
		this.rigidbodiesCache.Clear();
		this.isVortexMode = false;

		if (vortexEffect != null)
		{
			PoolManager.Pools[ "All" ].Despawn( vortexEffect );
			vortexEffect = null;
		}

		this.indicatorCount = 0;
		
		if (0 < GetItemCount() || IsUnlimitedStageItem())
			FadeInButton();

		if (this.timeGauge != null)
		{
			this.timeGauge.gameObject.SetActive(false);
		}
	}
	public bool ProcessInput(WaterTank level, Melvezo.UIEEventDispatcher.Pressed evt, RaycastHit hit)
	{
		this.indicatorCount += evt.isDown ? 1 : -1;

		// 화면에 놓을 수 있는 상태면 실행한다.
		if (hit.collider != null && hit.collider.name == "FrameBoxInput" &&
			evt.isDown && this.indicatorCount == 1)
		{
			MasterAudio.PlaySound(VORTEX_SOUND);
			this.isVortexMode = true;
			this.vortexPos = hit.point;

			if (this.vortexPrefab != null)
			{
				ParticleSystem go = PoolManager.Pools[ "All" ].Spawn( this.vortexPrefab , vortexPos, Quaternion.identity);

				if (go != null)
				{
					this.vortexEffect = go.transform;
				}
			}
			
			if (this.timeGauge != null)
			{
				this.timeGauge.gameObject.SetActive(true);
				this.timeGauge.Start(VORTEX_EFFECT_DURATION + BuffEffectBuffer.g_BuffEffectBuffer.VortexDurationValue);
			}

			DecreaseItemCount();
						
			return true;
		}
		else if (isVortexMode && this.indicatorCount == 0)	// "내려놓기" 모션
		{
			// A release that brings the count back to 0 while the vortex is active ends the item.
			this.isFinished = true;
			return true;
		}

		return false;
	}
	public override void Update(WaterTank level, Camera camera, float dt)
	{
		base.Update(level, camera, dt);

		// TimeGauge 끝나는 시점에 아이템 발동 종료
		if (this.isVortexMode && this.timeGauge != null && timeGauge.isRunning == false)
		{ 
			// The gauge has run out, because Advance stopped it, so the item ends.
			this.isFinished = true;
			return;
		}

		if (!this.isVortexMode)
			return;

		UICamera.MouseOrTouch touch = GameItemUtil.GetInput();

		if (touch == null)
		{
			// Losing the touch also ends the item.
			this.isFinished = true;
			return;
		}
	
		Vector2 inputPoint = touch.pos;
		
		Ray ray = camera.ScreenPointToRay( inputPoint );
		RaycastHit hit;

		// On a miss the previous point is kept, so the pull stays where it was.
		if (GameItemUtil.Raycast(ray, out hit))
		{
			this.vortexPos = hit.point;
		}

		Vector3 actuatorPos = this.vortexPos;		
		actuatorPos.y += GraphicOption.vortexYOffset;

		for (int i = 0; i < level.tokenInfos.Count; i ++)
		{
			WaterTank.TokenInfo info = level.tokenInfos[ i ];			
			Rigidbody rigidbody = info.body;

			Vector3 diff = (actuatorPos - rigidbody.position);
			
			float distance = diff.magnitude;
			// 클릭한 곳 기준으로 반지금 1.5는 제일 작은 링 기준
			const float RADIUS = 1.5f;
			if ( distance < RADIUS )
			{
				// Damping falls off linearly inside the radius. For example, at distance 0.75
				// magnitude is 0.5, so half of the token's velocity is removed this step.
				float magnitude = (1 - distance/ RADIUS);
				rigidbody.AddForce(rigidbody.velocity * -magnitude, ForceMode.VelocityChange);
			}
			
			// Every token is pulled, whatever its distance. The offset is capped at
			// vortexMaxForce, then scaled by dt*40. For example, an offset of length 2 with the
			// default cap 0.8 and dt 0.02 gives a velocity change of 0.8*0.02*40 = 0.64 toward the
			// point.
			Vector3 force = Vector3.ClampMagnitude(diff, GraphicOption.vortexMaxForce) * dt * 40f;
			rigidbody.AddForce(force, ForceMode.VelocityChange);
		}

		if (vortexEffect != null)
		{
			// Lerp with 0.8 moves the effect 80% of the remaining way each frame, so it trails the
			// touch slightly.
			vortexEffect.position = Vector3.Lerp(vortexEffect.position, actuatorPos, 0.8f);
		}
	}
	GameData.Item IGameItem.ItemData
	{
		get { return this.data; }
	}
}
