/*
 * Contract for a game item acting on a WaterTank: a usability check, Begin, per-frame input and
 * Update with a camera, and End with a cancel flag.
 */
using Melvezo;
using UnityEngine;

public interface IGameItem
{
    GameItemDurationType DurationType { get; }

    WaterToss.GameData.Item ItemData { get; }

    GameItemState IsUsable(WaterTank tank);

    void Reset();
    bool isFinished { get; }

    void Begin(WaterTank tank);
    void End(WaterTank tank, bool cancel);
    bool ProcessInput(WaterTank tank, UIEEventDispatcher.Pressed msg, RaycastHit raycastResult);
    void Update(WaterTank tank, Camera camera, float deltaTime);
}
