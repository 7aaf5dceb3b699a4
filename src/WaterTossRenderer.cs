using Melvezo;
using UnityEngine;

/// <summary>
/// Shows the tank: sets the water surface to the city's water level and, for developers, draws the
/// fluid's flow (velocity lines) and the hint from a ring to the tapped goal.
/// </summary>
public class WaterTossRenderer : Module
{
    /// <summary> Velocity lines are drawn for every this many cells. </summary>
    const int VELOCITY_STEP = 2;
    const float VELOCITY_SCALE = 0.2f;

    [SceneInjection("Machine", "WaterSurface")]
    Transform waterSurface;

    [SceneInjection("Machine", "WaterUnderSurface")]
    MeshRenderer waterUnderSurfaceRenderer;

    bool showFluid = true;
    bool showFluidVelocity;

    public override void Update()
    {
        WaterTank tank = WaterToss.Model.WaterTank;
        if (tank.fluid == null)
        { return; }

        if (tank.hintGoal != null && tank.hintToken != null)
        {
            Debug.DrawLine(tank.hintToken.transform.position, tank.hintGoal.transform.position, Color.red);
        }

        if (!showFluidVelocity)
        { return; }

        Fluid2 fluid = tank.fluid;
        Rect area = tank.area;
        for (int y = 0; y < fluid.height; y += VELOCITY_STEP)
        {
            for (int x = 0; x < fluid.width; x += VELOCITY_STEP)
            {
                Vector3 from = new Vector3(area.xMin + (x + 0.5f) * area.width / fluid.width, area.yMin + (y + 0.5f) * area.height / fluid.height, 0.0f);
                Vector3 to = from + (Vector3)(fluid.GetVelocity(x, y) * VELOCITY_SCALE);
                Debug.DrawLine(from, to, Color.blue);
            }
        }
    }

    /// <summary>
    /// The water stands at the city's water level: that fraction of the tank's height.
    /// </summary>
    public void SetupStage(WaterToss.GameData.City city)
    {
        if (waterSurface == null)
        { return; }

        Rect area = WaterToss.Model.WaterTank.area;
        Vector3 position = waterSurface.position;
        position.y = area.yMin + area.height * city.waterLevel;
        waterSurface.position = position;
    }

    public void Dev_ToggleFluid()
    {
        showFluid = !showFluid;
        if (waterSurface != null)
        {
            waterSurface.gameObject.SetActive(showFluid);
        }
        if (waterUnderSurfaceRenderer != null)
        {
            waterUnderSurfaceRenderer.enabled = showFluid;
        }
    }

    public void Dev_ToggleFluidVelocity()
    {
        showFluidVelocity = !showFluidVelocity;
    }
}
