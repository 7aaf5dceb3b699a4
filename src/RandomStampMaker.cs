/*
 * Picks random looks for stamp widgets: a tint from a fixed palette, a tilted Z angle and one of
 * four stamp names, all through one instance created on first access. The seeded overload makes a
 * widget's look repeatable for the same seed.
 */
using UnityEngine;

public class RandomStampMaker
{
	private const float colorMax = 255f;
	private const float minRotate = 5f;
	private const float maxRotate = 20f;
	private const string stampFormat = "Stamp_Immigration{0}";
	private const int stampCount = 4;

	/// <summary>
	/// Channels are on a 0–255 scale. GetRandomColor divides by colorMax, so 237 becomes about 0.93
	/// and alpha becomes 1.
	/// </summary>
	private readonly Color[] colorPallet = new Color[]{
		new Color(117, 128, 158, colorMax),
		new Color(237, 142, 142, colorMax),
		new Color(131, 154, 178, colorMax),
		new Color(105, 178, 171, colorMax),
		new Color(118, 168, 165, colorMax),
		new Color(227, 124, 151, colorMax),
		new Color(132, 142, 150, colorMax),
		new Color(176, 132, 175, colorMax),
		new Color(204, 158, 204, colorMax),
	};

	private int lastStampIndex = 0;

	// private instance constructor
	private RandomStampMaker()
	{
	}

	// private static instance
	private static RandomStampMaker _instance = null;
	// static instance getter
	public static RandomStampMaker instance
	{
		get
		{
			if (_instance == null) {
				_instance = new RandomStampMaker ();
			}
			return _instance;
		}
	}

	public void ApplyRandomStamp(UIWidget widget, int seed)
	{
		// Restoring the previous seed keeps the fixed seed from changing later random draws
		// elsewhere.
		int beforeSeed = Random.seed;

		Random.seed = seed;
		ApplyRandomStamp (widget);

		Random.seed = beforeSeed;
	}

	public void ApplyRandomStamp(UIWidget widget)
	{
		widget.color = GetRandomColor ();
		Vector3 eulerAngles = widget.transform.localEulerAngles;
		widget.transform.localEulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, GetRandomZRotate());
	}

	public Color GetRandomColor()
	{
		int max = colorPallet.Length;
		int colorIndex = Random.Range (0, max);

		return colorPallet [colorIndex] / colorMax;
	}

	public float GetRandomZRotate()
	{
		float result = Random.Range (minRotate, maxRotate);

		if (Random.Range (0, 2) == 0) {
			result = -result;
		}

		return result;
	}

	public string GetRandomStampName() {
		int stampIndex = Random.Range(0, stampCount);

		// A repeat is bumped to the next index, so two calls in a row never return the same name.
		// With lastStampIndex 3 and a draw of 3, index 0 gives "Stamp_Immigration1".
		if (lastStampIndex == stampIndex) {
			stampIndex = (stampIndex + 1) % stampCount;
		}

		string name = string.Format (stampFormat, stampIndex + 1);
		lastStampIndex = stampIndex;

		return name;
	}
}
