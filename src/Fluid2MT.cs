/*
 * Runs a grid fluid simulation on a background thread and lets the main thread read smoothed
 * frames from it. The Worker loop advances workStep, copies each result into a pooled Step and
 * queues it in lastResults. Every frameInterval calls, Update takes one queued frame, shifts step
 * to prevStep and hands the displaced Step back to the worker's free list. Interpolate blends
 * prevStep and step into simStep, which the getters read. Fields use a padded layout with one
 * ghost cell around the w×h grid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class Fluid2MT {

	/// <summary>
	/// step is the newest frame taken from the worker and prevStep the one before it; simStep holds
	/// their blend.
	/// </summary>
	Fluid2MT.Step step;
	Fluid2MT.Step prevStep;
	Fluid2MT.Step simStep;
	/// <summary>
	/// Counts Update calls from 0 to frameInterval - 1; it sets when a frame is popped and the
	/// blend weight.
	/// </summary>
	int interpCounter;

	Fluid2MT.Config config;
	Fluid2MT.Worker worker;
	Thread thread;

	public Fluid2MT(int width, int height, int frameInterval, int iterations) {
		config = new Fluid2MT.Config(width, height, frameInterval, iterations);

		step = new Fluid2MT.Step(config);
		prevStep = new Fluid2MT.Step(config);
		simStep = new Fluid2MT.Step(config);
		interpCounter = 0;

		Reset();
	}

	public int width {
		get {
			return config.w;
		}
	}

	public int height {
		get {
			return config.h;
		}
	}

	public int stride {
		get {
			return config.stride;
		}
	}

	public int fieldSize {
		get {
			return config.fieldSize;
		}
	}

	public int frameInterval {
		get {
			return config.frameInterval;
		}
	}


	/// <summary>
	/// Maps cell (i, j) into the padded array; with width 4, stride is 6, so (0, 0) is index 7 and
	/// (-1, -1) is the ghost corner at 0.
	/// </summary>
	int Index(int i, int j) {
		return (i + 1) + (j + 1) * config.stride;
	}

	/// <summary>
	/// The worker waits on this event only while throttling, so it keeps producing until more than
	/// CACHE frames are queued.
	/// </summary>
	public void Pause() {
		worker.pauseEvent.Reset();
	}

	public void Resume() {
		worker.pauseEvent.Set();
	}

	public float GetDensity(int i, int j) {
		return simStep.d[Index(i, j)];
	}

	public float GetDensityEmboss(int i, int j) {
		return 0;
	}

	public float GetDensity(float nx, float ny) {
		float x = nx * width;
		float y = ny * height;
		return Bilerp(simStep.d, x, y);
	}
	
	/// <summary>
	/// Stage and air edits reach the simulation only after this recomputes the direction mask.
	/// </summary>
	public void UpdateBoundary() {
		worker.UpdateObstacles();
	}

	public void SetBoundaryStage(int i, int j, bool value) {
		worker.SetObstacleStage(i, j, value);
	}

	public bool GetBoundaryStage(int i, int j) {
		return worker.GetObstacleStage(i, j);
	}

	public void SetBoundaryAir(int i, int j, bool value) {
		worker.SetObstacleAir(i, j, value);
	}

	public bool GetBoundaryAir(int i, int j) {
		return worker.GetObstacleAir(i, j);
	}

	public bool GetBoundaryBase(int i, int j) {
		return worker.GetObstacleBase(i, j);
	}
	
	public Vector2 GetVelocity(float nx, float ny) {
		float x = nx * width;
		float y = ny * height;
		float u = Bilerp(simStep.u, x, y);
		float v = Bilerp(simStep.v, x, y);
		return new Vector2(u, v);
	}

	public Vector2 GetVelocity(int i, int j) {
		float u = simStep.u[Index(i, j)];
		float v = simStep.v[Index(i, j)];
		return new Vector2(u, v);
	}

	/// <summary>
	/// The weight is interpCounter / frameInterval because the fixed time step cancels; with
	/// frameInterval 4 and interpCounter 1, simStep = 0.75 * prevStep + 0.25 * step.
	/// </summary>
	public void Interpolate(float phi) {
		float newPhi = ((float)interpCounter) * Time.fixedDeltaTime / (config.frameInterval * Time.fixedDeltaTime);
		newPhi = newPhi - Mathf.Floor(newPhi);

		for (int c = 0; c < fieldSize; c++) {
			simStep.u[c] = (prevStep.u[c] * (1.0f - newPhi)) + (step.u[c] * newPhi);
			simStep.v[c] = (prevStep.v[c] * (1.0f - newPhi)) + (step.v[c] * newPhi);
			simStep.d[c] = (prevStep.d[c] * (1.0f - newPhi)) + (step.d[c] * newPhi);
		}
	}

	/// <summary>
	/// Every frameInterval calls one frame is taken; PopLastResult spins until the worker has one,
	/// so this can block the caller.
	/// </summary>
	public void Update(float dt) {
		worker.HoldPump();

		interpCounter++;
		if (interpCounter == config.frameInterval) {
			interpCounter = 0;
			Fluid2MT.Step nextFrame = worker.PopLastResult();
			if (nextFrame != null) {
				// The old prevStep is no longer referenced and returns to the worker's pool.
				Fluid2MT.Step tmp = prevStep;
				prevStep = step;
				step = nextFrame;
				worker.AddToFreeList(tmp);
			}
		}
	}

	/// <summary>
	/// The first call starts the worker on a background thread, which does not keep the process
	/// alive; later calls raise a flag the worker handles while throttling.
	/// </summary>
	public void Reset() {
		if (worker == null) {
			worker = new Fluid2MT.Worker(config);
			this.thread = new Thread(worker.DoWork);
			this.thread.IsBackground = true;
			this.thread.Start();
		} else {
			worker.TriggerReset();
		}
	}

	/// <summary>
	/// center is normalized, so with width 64 an x of 0.5 pumps column 32; pump2 of zero or less
	/// turns the pump off at once.
	/// </summary>
	public void Pump2(Vector2 center, float intensity, float pump2) {
		int i = (int)(center.x * width);
		int j = (int)(center.y * height);

		if(pump2 > 0.0f)
		{
			worker.EnablePump(i, j, intensity);
			Thread.Sleep(0);
		} else {
			worker.DisablePump();
		}
	}

	/// <summary>
	/// Clamping to width - 1.0005 keeps i + 1 inside the grid; x = 2.25, y = 1.5 mixes cells (2,1),
	/// (3,1), (2,2) and (3,2) with fx 0.25 and fy 0.5.
	/// </summary>
	float Bilerp(float[] field, float x, float y) {
		x = Mathf.Clamp(x, 0, this.width - 1.0005f);
		y = Mathf.Clamp(y, 0, this.height - 1.0005f);
		int i = (int)x;
		int j = (int)y;
		float fx = (x - i);
		float fy = (y - j);
		int id = (i + 1) + (j + 1) * this.stride;
		float a = field[id];
		float b = field[id + 1];
		float c = field[id + 1 + this.stride];
		float d = field[id + this.stride];
		float ab = (a * (1.0f - fx) + (b * fx));
		float dc = (d * (1.0f - fx) + (c * fx));
		float res = ab * (1.0f - fy) + dc * fy;
		return res;
	}

	public class Config {
		public int frameInterval;
		public int iter;
		public int w;
		public int h;
		public int stride;
		public int fieldSize;
		public float dt;

		public Config(int width, int height, int frameInterval, int iterations) {
			this.w = width;
			this.h = height;
			this.frameInterval = frameInterval;
			// The value passed as iterations is stored as the simulator's iteration count.
			this.iter = iterations;
			this.dt = 0.1f;
			// A 64×48 grid gives stride 66 and 66 * 50 = 3300 cells per field.
			stride = width + 2;
			fieldSize = (width + 2) * (h + 2);
		}
	}

	public class Step {
		public float[] d;
		public float[] u;
		public float[] v;

		public Step(Fluid2MT.Config config) {
			this.d = new float[config.fieldSize];
			this.u = new float[config.fieldSize];
			this.v = new float[config.fieldSize];
			this.ResetToZero();
		}

		/// <summary>
		/// Exchanges array references without copying, so both Steps must come from the same
		/// Config.
		/// </summary>
		public void Swap(Fluid2MT.Step step) {
			float[] tmp = d;
			d = step.d;
			step.d = tmp;

			tmp = u;
			u = step.u;
			step.u = tmp;

			tmp = v;
			v = step.v;
			step.v = tmp;
		}

		public void ResetToZero() {
			Array.Clear(d, 0, d.Length);
			Array.Clear(u, 0, u.Length);
			Array.Clear(v, 0, v.Length);
		}

		public void CopyTo(Fluid2MT.Step another) {
			Array.Copy(d, another.d, d.Length);
			Array.Copy(u, another.u, u.Length);
			Array.Copy(v, another.v, v.Length);
		}
	}

	public class Worker {
		Fluid2MT.Config config;

		Fluid2Simulator simulator;

		/// <summary>
		/// obstacle_in and obstacle_out hold 0 or 1 per cell; obstacle_shape and obstacle_direction
		/// are derived from them by UpdateObstacles.
		/// </summary>
		int[] obstacle_in;
		int[] obstacle_out;
		int[] obstacle_shape;
		int[] obstacle_direction;

		/// <summary>
		/// Mirrors lastResults.Count and is read without a lock as a cheap check before locking.
		/// </summary>
		int batchCount;

		List<Fluid2MT.Step> lastResults;
		List<Fluid2MT.Step> freeList;
		/// <summary>
		/// deltaStep is scratch cleared each step; workStep is the live state being advanced.
		/// </summary>
		Fluid2MT.Step deltaStep;
		Fluid2MT.Step workStep;

		object rollbackMutex;
		/// <summary>
		/// A queued frame the worker must restart from; while non-null, DoWork abandons its current
		/// step.
		/// </summary>
		Fluid2MT.Step rollbackStep;

		public ManualResetEvent pauseEvent;

		class Pumping {
			public int x;
			public int y;
			public float intensity;
		}

		Pumping pumping;

		/// <summary>
		/// pumpState is 0 off, 2 just enabled and 1 held from the previous tick.
		/// </summary>
		int pumpState;
		int stopped;
		int resetTrigger;

		int pumpingState {
			get {
				return Thread.VolatileRead(ref pumpState);
			}
		}

		int isStop {
			get {
				return Thread.VolatileRead(ref stopped);
			}
		}

		int isReset {
			get {
				return Thread.VolatileRead(ref resetTrigger);
			}
		}

		int Index(int i, int j) {
			return (i + 1) + (j + 1) * config.stride;
		}

		public Worker(Fluid2MT.Config config) {
			this.config = config;
			simulator = new Fluid2Simulator(config.w, config.h, config.stride, config.iter);

			batchCount = 0;
			lastResults = new List<Fluid2MT.Step>();
			freeList = new List<Fluid2MT.Step>();
			deltaStep = new Fluid2MT.Step(config);
			workStep = new Fluid2MT.Step(config);
			rollbackMutex = new object();
			rollbackStep = null;
			pauseEvent = new ManualResetEvent(true);

			obstacle_in = new int[config.fieldSize];
			obstacle_out = new int[config.fieldSize];
			obstacle_shape = new int[config.fieldSize];
			obstacle_direction = new int[config.fieldSize];
			for (int i = 0; i < config.fieldSize; i++) {
				obstacle_in[i] = 0;
				obstacle_out[i] = 0;
				obstacle_shape[i] = 0;
				obstacle_direction[i] = 0;
			}

			pumping = new Pumping();
			pumpState = 0;
			stopped = 0;
			resetTrigger = 0;
		}

		public void Stop() {
			Thread.VolatileWrite(ref stopped, 1);
		}

		/// <summary>
		/// When the pump was off (previous state 0) and more than two frames are queued, the oldest
		/// stays queued, the second becomes rollbackStep and the rest are pooled; with five queued,
		/// one stays, one is rolled back to and three are freed.
		/// </summary>
		public void EnablePump(int x, int y, float intensity) {
			lock (pumping) {
				pumping.x = x;
				pumping.y = y;
				pumping.intensity = intensity;
			}

			if (Interlocked.Exchange(ref pumpState, 2) == 0) {
				lock (lastResults) {
					if (batchCount > 2) {
						Fluid2MT.Step oldest = lastResults[0];

						lock (freeList) {
							lock (rollbackMutex) {
								rollbackStep = lastResults[1];
							}

							for (int i = 2; i < lastResults.Count; i++) {
								freeList.Add(lastResults[i]);
							}
						}

						lastResults.Clear();
						lastResults.Add(oldest);
						Thread.VolatileWrite(ref batchCount, 1);
					}
				}
			}
		}

		/// <summary>
		/// Ages the state once per Update: 1 becomes 0, then 2 becomes 1, so a pump enabled once
		/// stays on until the second following call.
		/// </summary>
		public void HoldPump() {
			Interlocked.CompareExchange(ref pumpState, 0, 1);
			Interlocked.CompareExchange(ref pumpState, 1, 2);
		}

		public void DisablePump() {
			Thread.VolatileWrite(ref pumpState, 0);
		}

		/// <summary>
		/// There is no bounds check, so i must lie in -1..w and j in -1..h.
		/// </summary>
		public void SetObstacleStage(int i, int j, bool value) {
			if (value) {
				if (obstacle_in[(i + 1) + (j + 1) * config.stride] < 1) {
					obstacle_in[(i + 1) + (j + 1) * config.stride] = 1;
				}
			} else {
				if (obstacle_in[(i + 1) + (j + 1) * config.stride] >= 1) {
					obstacle_in[(i + 1) + (j + 1) * config.stride] = 0;
				}
			}
		}

		public void SetObstacleAir(int i, int j, bool value) {
			if (value) {
				if (obstacle_out[(i + 1) + (j + 1) * config.stride] < 1) {
					obstacle_out[(i + 1) + (j + 1) * config.stride] = 1;
				}
			} else {
				if (obstacle_out[(i + 1) + (j + 1) * config.stride] >= 1) {
					obstacle_out[(i + 1) + (j + 1) * config.stride] = 0;
				}
			}
		}

		/// <summary>
		/// Cells outside the grid and side walls are blocked, and the walls thicken as j grows:
		/// BORDER columns below h * PUMP, one more below h * BASE, two more above. With w 64 and
		/// BORDER 2, the lowest band blocks columns 0, 1, 62 and 63.
		/// </summary>
		public bool GetObstacleBase(int i, int j) {
			if (i < 0 || i >= config.w) {
				return true;
			}

			if (j < 0 || j >= config.h) {
				return true;
			}

			if(j < config.h * Fluids2Option.instance.PUMP) {
				if(i < Fluids2Option.instance.BORDER) {
					return true;
				}
				if(i > config.w - 1 - Fluids2Option.instance.BORDER) {
					return true;
				}
			}
			else if(j < config.h * Fluids2Option.instance.BASE) {
				if(i < Fluids2Option.instance.BORDER + 1) {
					return true;
				}
				if(i > config.w - 1 - Fluids2Option.instance.BORDER - 1) {
					return true;
				}
			} else {
				if(i < Fluids2Option.instance.BORDER + 2) {
					return true;
				}
				if(i > config.w - 1 - Fluids2Option.instance.BORDER - 2) {
					return true;
				}
			}

			return false;
		}

		public bool GetObstacleStage(int i, int j) {
			if (i < 0 || i >= config.w) {
				return true;
			}

			if (j < 0 || j >= config.h) {
				return true;
			}

			return obstacle_in[(i + 1) + (j + 1) * config.stride] > 0;
		}

		public bool GetObstacleAir(int i, int j) {
			if (i < 0 || i >= config.w) {
				return true;
			}

			if (j < 0 || j >= config.h) {
				return true;
			}

			return obstacle_out[(i + 1) + (j + 1) * config.stride] > 0;
		}

		/// <summary>
		/// Each probe returns the larger of the two masks at the neighbour, or 4 outside the
		/// checked range, so edges read as solid.
		/// </summary>
		int oLeft(int i, int j) {
			if (i - 1 < 0) {
				return 4;
			}
			int id = Index(i - 1, j);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		int oRight(int i, int j) {
			if (i + 1 >= config.w + 1) {
				return 4;
			}
			int id = Index(i + 1, j);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		int oTop(int i, int j) {
			if (j - 1 < 0) {
				return 4;
			}
			int id = Index(i, j - 1);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		int oBottom(int i, int j) {
			if (j + 1 >= config.h + 1) {
				return 4;
			}
			int id = Index(i, j + 1);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		int oLeftTop(int i, int j) {
			if (i - 1 < 0 || j - 1 < 0) {
				return 4;
			}
			int id = Index(i - 1, j - 1);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		int oLeftBottom(int i, int j) {
			if (i - 1 < 0 || j >= config.h + 1) {
				return 4;
			}
			int id = Index(i - 1, j + 1);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		int oRightTop(int i, int j) {
			if (i >= config.w + 1 || j - 1 < 0) {
				return 4;
			}
			int id = Index(i + 1, j - 1);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		int oRightBottom(int i, int j) {
			if (i >= config.w + 1 || j >= config.h + 1) {
				return 4;
			}
			int id = Index(i + 1, j + 1);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		int oCenter(int i, int j) {
			int id = Index(i, j);
			return Math.Max(obstacle_in[id], obstacle_out[id]);
		}

		/// <summary>
		/// Pass one labels solid cells: 1 if any side neighbour is open, 2 if all sides are solid
		/// but a diagonal is open, and 4 if all eight are solid; open cells get 0.
		/// </summary>
		public void UpdateObstacles() {
			int[] direction = new int[config.fieldSize];
			for (int i = -1; i < config.w + 1; i++) {
				for (int j = -1; j < config.h + 1; j++) {
					int id = Index(i, j);
					direction[id] = 0;
					int center = oCenter(i, j);
					if (center > 0) {
						obstacle_shape[id] = 1;
						int left = oLeft(i, j);
						int top = oTop(i, j);
						int right = oRight(i, j);
						int bottom = oBottom(i, j);
						if (left > 0 && right > 0 && top > 0 && bottom > 0) {
							if (oLeftTop(i, j) > 0 && oRightTop(i, j) > 0 && oLeftBottom(i, j) > 0 && oRightBottom(i, j) > 0) {
								obstacle_shape[id] = 4;
							} else {
								obstacle_shape[id] = 2;
							}
						}
					} else {
						obstacle_shape[id] = 0;
					}
				}
			}

			// Pass two sets bit 1 for solid cells, and bits 2, 4, 8 and 16 for the left, top,
			// right and bottom neighbours, which count as open for shapes 1 and 4 and as not fully
			// enclosed for shape 2. A lone solid cell gets 31.
			for (int i = -1; i < config.w + 1; i++) {
				for (int j = -1; j < config.h + 1; j++) {
					int id = Index(i, j);
					int shape = obstacle_shape[id];
					int left = 0;
					int top = 0;
					int right = 0;
					int bottom = 0;
					// Neighbours outside columns 0..w and rows 0..h count as 4, so they never set
					// a bit.
					if (i - 1 < 0) {
						left = 4;
					} else {
						left = obstacle_shape[Index(i - 1, j)];
					}
					if (j - 1 < 0) {
						top = 4;
					} else {
						top = obstacle_shape[Index(i, j - 1)];
					}
					if (i >= config.w) {
						right = 4;
					} else {
						right = obstacle_shape[Index(i + 1, j)];
					}
					if (j >= config.h) {
						bottom = 4;
					} else {
						bottom = obstacle_shape[Index(i, j + 1)];
					}

					if (shape == 1 || shape >= 4) {
						direction[id] =
							1 | (left <= 0 ? 2 : 0) | (top <= 0 ? 4 : 0) | (right <= 0 ? 8 : 0) | (bottom <= 0 ? 16 : 0);
					} else if (shape > 1 && shape < 4) {
						direction[id] =
							1 | (left < 4 ? 2 : 0) | (top < 4 ? 4 : 0) | (right < 4 ? 8 : 0) | (bottom < 4 ? 16 : 0);
					}
				}
			}
			// The new array replaces the old one in a single atomic exchange, so each worker read
			// gets a complete mask.
			Interlocked.Exchange(ref obstacle_direction, direction);
		}

		public void TriggerReset() {
			Thread.VolatileWrite(ref resetTrigger, 1);
		}

		/// <summary>
		/// When the queue is empty, this yields with Sleep(0) until the worker stores a frame, then
		/// retries.
		/// </summary>
		public Fluid2MT.Step PopLastResult() {
			if (batchCount > 0) {
				lock (lastResults) {
					if (lastResults.Count > 0) {
						Interlocked.Decrement(ref batchCount);
						Fluid2MT.Step result = lastResults[0];
						lastResults.RemoveAt(0);
						return result;
					}
				}
			}

			while (batchCount == 0) {
				Thread.Sleep(0);
			}

			return PopLastResult();
		}

		public void AddToFreeList(Fluid2MT.Step step) {
			lock (freeList) {
				freeList.Add(step);
			}
		}

		static void Swap(ref float[] f1, ref float[] f2) {
			float[] tmp = f1;
			f1 = f2;
			f2 = tmp;
		}

		public void ProcessDensity(float[] dst, float[] src, float[] u, float[] v, float dt, int[] direction) {
			simulator.Diffuse(0, src, dst, direction);
			simulator.Advect(0, dst, src, u, v, dt, direction);
		}

		public void ProcessVelocity(float[] u, float[] v, float[] u0, float[] v0, float dt, int[] direction) {
			// These swaps only rebind the parameters: Diffuse2 and the first Project receive
			// deltaStep's arrays first, while after swapping back Advect and the final Project
			// receive workStep's.
			Swap(ref u, ref u0);
			Swap(ref v, ref v0);
			simulator.Diffuse2(u, u0, v, v0, direction);
			simulator.Project(u, v, u0, v0, direction);

			Swap(ref u, ref u0);
			Swap(ref v, ref v0);
			simulator.Advect(1, u, u0, u0, v0, dt, direction);
			simulator.Advect(2, v, v0, u0, v0, dt, direction);

			simulator.Project(u, v, u0, v0, direction);
		}

		/// <summary>
		/// rollbackStep is checked again under the lastResults lock, which EnablePump holds while
		/// setting it, so a frame from the discarded branch goes back to the pool.
		/// </summary>
		void StoreResult() {
			if (rollbackStep != null) {
				return;
			}

			Fluid2MT.Step step = null;
			lock (freeList) {
				if (freeList.Count == 0) {
					step = new Fluid2MT.Step(config);
				} else {
					step = freeList[freeList.Count - 1];
					freeList.RemoveAt(freeList.Count - 1);
				}
			}

			workStep.CopyTo(step);

			lock (lastResults) {
				if (rollbackStep != null) {
					lock (freeList) {
						freeList.Add(step);
					}
					return;
				}

				lastResults.Add(step);
				Interlocked.Increment(ref batchCount);
			}

			Thread.Sleep(0);
		}

		void MultiplyField(float[] b, float k) {
			for (int i = 0; i < config.fieldSize; i++) {
				b[i] = b[i] * k;
			}
		}

		/// <summary>
		/// The abandoned workStep is pooled, and clearing rollbackStep lets DoWork resume from the
		/// chosen frame.
		/// </summary>
		void ProcessRollback() {
			if (rollbackStep == null) {
				return;
			}

			lock (rollbackMutex) {
				Fluid2MT.Step tmp = workStep;
				workStep = rollbackStep;
				rollbackStep = null;

				lock (freeList) {
					freeList.Add(tmp);
				}
			}
		}

		void ProcessPump() {
			if (pumpingState > 0) {
				int x, y;
				float intensity;

				// Reading under the lock keeps x, y and intensity from a single EnablePump call.
				lock (pumping) {
					x = pumping.x;
					y = pumping.y;
					intensity = pumping.intensity;
				}
				simulator.Pump(x, y, intensity, workStep.u, workStep.v, workStep.d);
			}
		}

		void ProcessSimulation() {
			deltaStep.ResetToZero();
			ProcessVelocity(workStep.u, workStep.v, deltaStep.u, deltaStep.v, config.dt, obstacle_direction);
			ProcessDensity(workStep.d, deltaStep.d, workStep.u, workStep.v, config.dt, obstacle_direction);
			// Per-step damping: with VIS 0.01, velocity is scaled by 0.99 each step.
			MultiplyField(workStep.d, 1 - Fluids2Option.instance.DIFF);
			MultiplyField(workStep.u, 1 - Fluids2Option.instance.VIS);
			MultiplyField(workStep.v, 1 - Fluids2Option.instance.VIS);
		}

		/// <summary>
		/// After each stage the loop restarts if a rollback arrived, so no frame from the discarded
		/// branch is queued.
		/// </summary>
		public void DoWork() {
			while (isStop == 0) {
				ProcessRollback();
				if (rollbackStep != null) {
					continue;
				}

				ProcessPump();
				if (rollbackStep != null) {
					continue;
				}

				ProcessSimulation();
				if (rollbackStep != null) {
					continue;
				}

				StoreResult();
				// Pause, stop and reset are honoured only here, while more than CACHE frames are
				// queued.
				while (batchCount > Fluids2Option.instance.CACHE) {
					if (rollbackStep != null) {
						break;
					}
					Thread.Sleep(5);

					pauseEvent.WaitOne();
					if (isStop != 0) {
						break;
					}

					if (isReset != 0) {
						Thread.VolatileWrite(ref resetTrigger, 0);

						deltaStep.ResetToZero();
						workStep.ResetToZero();
						lock (lastResults) {
							Thread.VolatileWrite(ref batchCount, 0);
							lastResults.Clear();
						}
					}
				}
			}
		}
	}
}
