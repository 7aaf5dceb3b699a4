/*
 * Holds global tuning values as public static IntVariable and FloatVariable fields, each built
 * from three ascending numbers with the middle one the default. FluidOption covers fluid
 * simulation and water-body forces. GraphicOption holds the vortex item's offset and force cap and
 * the gyro view scales. DebugOption holds three switches. The first three classes are empty.
 * Because every field is a shared static, a change applies to all readers at once.
 */
using UnityEngine;
using Melvezo;

public class GameOption
{
}
public class UITouchOption
{
}
public class UIOption
{
}
public class FluidOption
{
	public static Melvezo.IntVariable stepVol = new Melvezo.IntVariable(1, 3, 6);
	public static Melvezo.IntVariable stepSeed = new Melvezo.IntVariable(10, 16, 70);

	public static Melvezo.FloatVariable stepSeedWeight	= new Melvezo.FloatVariable(0.90f, 0.95f, 1.00f);
	public static Melvezo.FloatVariable particleGravity	= new Melvezo.FloatVariable(0.90f, 0.93f, 1.00f);

	public static Melvezo.FloatVariable particleRadius	= new Melvezo.FloatVariable(1f, 3.5f, 20f); 
	/// <summary>
	/// The defaults keep minDensity (2) below maxDensity (2.5), though both allow the same 0.1 to 5
	/// range.
	/// </summary>
	public static Melvezo.FloatVariable minDensity		= new Melvezo.FloatVariable(0.1f, 2f, 5f);
	public static Melvezo.FloatVariable maxDensity		= new Melvezo.FloatVariable(0.1f, 2.5f, 5f);
	public static Melvezo.FloatVariable repulRadius		= new Melvezo.FloatVariable(0f, 12f, 20f);
	public static Melvezo.FloatVariable particleDaput	= new Melvezo.FloatVariable(0f, 0.2f, 1f);
	public static Melvezo.FloatVariable particlePressure = new Melvezo.FloatVariable(0f, 0.5f, 1f);
	public static Melvezo.FloatVariable particleViscosity= new Melvezo.FloatVariable(0f, 12f, 20f);
	public static Melvezo.FloatVariable particleCohesion = new Melvezo.FloatVariable(0f, 15f, 20f);
	public static Melvezo.FloatVariable surfaceTension	= new Melvezo.FloatVariable(0f, 12f, 20f);

	public static Melvezo.FloatVariable surfaceThreshold		= new Melvezo.FloatVariable(10f, 42f, 100f);
	public static Melvezo.FloatVariable speed				= new Melvezo.FloatVariable(0f, 1f, 10f);
	/// <summary>
	/// Gyro multiplies its gravity vector by this value, so the default makes keyboard gravity 2
	/// units long.
	/// </summary>
	public static Melvezo.FloatVariable actuatorRadius		= new Melvezo.FloatVariable(0f, 2f, 5f);
	public static Melvezo.FloatVariable actuatorStrength		= new Melvezo.FloatVariable(0f, 0.15f, 2f);
	public static Melvezo.FloatVariable actuatorSkin			= new Melvezo.FloatVariable(0f, 0.2f, 2f);

	// Tuning values the debug menu's sliders set (MainMenuController); the drags go to the water
	// bodies through DevCommandController.
	public static Melvezo.IntVariable InterpolationCount		= new Melvezo.IntVariable(1, 1, 6);
	public static Melvezo.IntVariable IterationCount			= new Melvezo.IntVariable(1, 20, 40);
	public static Melvezo.FloatVariable VelocityLongevity		= new Melvezo.FloatVariable(0.9f, 0.99f, 1f);
	public static Melvezo.FloatVariable InkLongevity			= new Melvezo.FloatVariable(0.9f, 0.99f, 1f);
	public static Melvezo.FloatVariable FluidForceScale		= new Melvezo.FloatVariable(0f, 1f, 10f);
	public static Melvezo.FloatVariable BoxForceScale			= new Melvezo.FloatVariable(0f, 1f, 10f);
	public static Melvezo.FloatVariable DirectForceScale		= new Melvezo.FloatVariable(0f, 1f, 10f);
	public static Melvezo.FloatVariable BoxForce				= new Melvezo.FloatVariable(0f, 0.25f, 2f);
	public static Melvezo.FloatVariable BoxForceFade2			= new Melvezo.FloatVariable(0f, 0.5f, 1f);
	public static Melvezo.FloatVariable VelocityToForce		= new Melvezo.FloatVariable(0f, 1f, 10f);
	public static Melvezo.FloatVariable GravityMultiplier		= new Melvezo.FloatVariable(0f, 1f, 10f);
	public static Melvezo.FloatVariable Gravity				= new Melvezo.FloatVariable(0f, 0.93f, 2f);
	public static Melvezo.FloatVariable ObjectDrag				= new Melvezo.FloatVariable(0f, 0f, 10f);
	public static Melvezo.FloatVariable ObjectAngularDrag		= new Melvezo.FloatVariable(0f, 0.05f, 10f);
	public static Melvezo.FloatVariable DirectForceRandomScale	= new Melvezo.FloatVariable(0f, 0f, 1f);
}
public class GraphicOption
{
	/// <summary>
	/// GameItem_Vortex adds this to the touch point's y before pulling tokens, so by default the
	/// pull point sits 0.025 higher.
	/// </summary>
	public static Melvezo.FloatVariable vortexYOffset	= new Melvezo.FloatVariable(-0.2f,	0.025f, 0.2f);
	public static Melvezo.FloatVariable vacuumYOffset	= new Melvezo.FloatVariable(-0.2f,	0.025f, 0.2f);
	/// <summary>
	/// Caps the length of the vortex pull offset before it is scaled by dt*40 in GameItem_Vortex.
	/// </summary>
	public static Melvezo.FloatVariable vortexMaxForce	= new Melvezo.FloatVariable(0.5f,	0.8f,	10f);

	// Gyro view tuning the debug menu's sliders set (MainMenuController).
	public static Melvezo.FloatVariable BackgroundGyroScale	= new Melvezo.FloatVariable(0f, 1f, 5f);
	public static Melvezo.FloatVariable GlassGyroScale		= new Melvezo.FloatVariable(0f, 1f, 5f);
	public static Melvezo.FloatVariable GyroYScale			= new Melvezo.FloatVariable(0f, 1f, 5f);
}
public class DebugOption
{
	/// <summary>
	/// Plain public static bools, all on by default, that any code can change at run time.
	/// </summary>
	public static bool	spamWaterToss	= true;
	public static bool	spamWsEpisode	= true;
	public static bool	spamItem		= true;
}
