using UnityEngine;
using WaterToss;

/// <summary>
/// Samples device tilt on each Detect call. The accelerometer, or arrow and page keys when it
/// reports zero, gives a gravity vector scaled by actuatorRadius. Then filtered gyro-like and
/// acceleration vectors are updated. Pinball stages use the raw acceleration's x and y, normalized,
/// as gravity. Other stages pass all the vectors to UCHook.AdjustPhysicsGravity, whose result
/// becomes Gravity.
/// </summary>
public class Gyro
{
	Vector3 gravity;

	Vector3 gyroDelta;
	Vector3 gyroDeltaFilter;

	Vector3 gyroDeltaRot;
	Vector3 gyroDeltaRotFilter;

	Vector3 accel;
	Vector3 accelFilter;

	public Vector3 Gravity { get { return this.gravity; } }
	public Vector3 gyroDeltaP { get { return this.gyroDelta; } private set { this.gyroDelta = value; } }
	public Vector3 gyroDeltaFilterP { get { return this.gyroDeltaFilter; } private set { this.gyroDeltaFilter = value; } }
	public Vector3 gyroDeltaRotP { get { return this.gyroDeltaRot; } private set { this.gyroDeltaRot = value; } }
	public Vector3 gyroDeltaRotFilterP { get { return this.gyroDeltaRotFilter; } private set { this.gyroDeltaRotFilter = value; } }
	public Vector3 accelP { get { return this.accel; } private set { this.accel = value; } }
	public Vector3 accelFilterP { get { return this.accelFilter; } private set { this.accelFilter = value; } }

	/// <summary>
	/// Tilted past 30 degrees the water climbs the side of the tank; past 60 degrees it reaches
	/// the top.
	/// </summary>
	public bool touchingWater { get { return Mathf.Abs(this.gravity.x) > 0.5f * this.gravity.magnitude; } }
	/// <summary>
	/// 0.866 is sin 60°, just as 0.5 above is sin 30°.
	/// </summary>
	public bool touchingWaterMuch { get { return Mathf.Abs(this.gravity.x) > 0.866f * this.gravity.magnitude; } }

	public void Detect()
	{
		DetectByAccelerometer();
		// Must run after the accelerometer step, because in the editor the gyro step copies the
		// gravity just computed into accel.
		DetectByGyro();

		if (Model.StageInfo.type == WaterTank.SimulationType.Pinball)
		{
			// z is dropped, so tilting toward or away from the screen has no effect here. The
			// normalized result has length 1, not actuatorRadius.
			Vector3 pinballGravity = new Vector3(this.accel.x, this.accel.y, 0);
			this.gravity = pinballGravity.normalized;
		}
		else
		{
			this.gravity = UCHook.AdjustPhysicsGravity(gravity, gyroDelta, gyroDeltaFilter, gyroDeltaRot, gyroDeltaRotFilter, accel, accelFilter);
		}
	}

	void DetectByAccelerometer()
	{
		if (Input.acceleration.sqrMagnitude > 0f)
		{
			gravity.x = Input.acceleration.x;
			gravity.y = Input.acceleration.y;
			gravity.z = -Input.acceleration.z;
		}
		else
		{
			gravity = Vector2.zero;				// Unity Editor Keyboard 환경

			if (Input.GetKey(KeyCode.UpArrow))
				gravity.y++;

			if (Input.GetKey(KeyCode.DownArrow))
				gravity.y--;

			if (Input.GetKey(KeyCode.LeftArrow))
				gravity.x--;

			if (Input.GetKey(KeyCode.RightArrow))
				gravity.x++;

			if (Input.GetKey(KeyCode.PageUp))
				gravity.z++;

			if (Input.GetKey(KeyCode.PageDown))
				gravity.z--;

			// 방향키가 하나도 안눌렀을때 벡터 길이가 0으로 바뀌어서 파편이 다 시공간으로 사라지는 문제.
			if (gravity.sqrMagnitude == 0)
			{
				gravity = new Vector3(0, -1, 0);
			}

			gravity = gravity.normalized;
		}

		// For example, with only Up held and the default radius 2, gravity becomes (0, 1, 0)
		// normalized times 2 = (0, 2, 0).
		gravity *= FluidOption.actuatorRadius;
	}

	void DetectByGyro()
	{
		if (Application.isEditor)
		{
			gyroDeltaP	= Vector3.zero;
			gyroDeltaRotP = Vector3.zero;
			gyroDeltaFilterP = Vector3.zero;
			gyroDeltaRotFilterP = Vector3.zero;
			accelP			= gravity;
			accelFilterP	= accelP;
		}
		else
		{
			float filter = TempVariable.SET_4.accelSensitivity;

			float invFilter = 1 - filter;


			Vector3 a = Input.acceleration;

			Vector3 gyro;
			// These values are remapped and scaled from raw acceleration, not read from a
			// gyroscope.
			gyro.x = -a.z * 1.7f;
			gyro.y = a.x * 1.3f;
			gyro.z = a.y * 1.3f;
			gyroDelta = gyro;
			
			
			// Exponential low-pass filter. With a sensitivity of 0.9, each sample moves the
			// filtered value 10% of the way toward the new reading.
			gyroDeltaFilter = filter * gyroDeltaFilter + invFilter * gyroDelta;

			// The rotation delta is always zero here, so its filtered value only decays toward
			// zero.
			gyroDeltaRot = Vector3.zero;
			gyroDeltaRotFilter = filter * gyroDeltaRotFilter + invFilter * gyroDeltaRot;

			accel = Input.acceleration;

			accelFilter = filter * accelFilter + invFilter * accel;
		}
	}
}
