/*
 * Runs a small 2D particle fluid of pooled metaball transforms inside a box spanning x -1..1 and y
 * 0..2. The constructor places every ball at random and spawns its transform. Each Update adds
 * gravity and moves each ball. It then gathers wall and overlap corrections in velocityDelta,
 * using a grid rebuilt on every call to limit neighbour checks. A second pass applies those
 * corrections and copies positions to the transforms, and Click adds a radial push that the next
 * Update applies.
 */
using UnityEngine;
using System.Collections.Generic;
using PathologicalGames;
using Melvezo;

public class Aqua
{
	/// <summary>
	/// Per-ball state; velocityDelta gathers corrections during the first pass of Update and is
	/// reset to zero once applied.
	/// </summary>
	private class MetaBall
	{
		public Vector2 position;
		public Vector2 velocity;
		public Vector2 velocityDelta;
		public Transform transform;
	}

	private List<MetaBall> metaballs = new List<MetaBall>();
	/// <summary>
	/// 21 by 21 buckets of balls, emptied and refilled on every Update; each cell is centred on a
	/// multiple of GRID_WIDTH.
	/// </summary>
	private Melvezo.List2D<List<MetaBall>> ballsInGrid = new Melvezo.List2D<List<MetaBall>>();

	private const int METABALL_MAX = 1600;
	private const float PADDING = 0.025f;

	private const float MIN_DIST_BALLS = 0.05f;
	private const float GRAVITY = -0.0005f;
	private const float MIN_X = -1.0f;
	private const float MAX_X = 1.0f;
	private const float MIN_Y = 0.0f;
	private const float MAX_Y = 2.0f;
	private const float MOTIION_RATIO = 0.25f;
	private const float GRID_WIDTH = 0.1f;

	private const int GRID_X = 21;
	private const int GRID_Y = 21;

	public Aqua()
	{
		Init(METABALL_MAX);
	}

	public void Update(float delta)
	{
		//-- 1. grid 초기화
		//--
		foreach (List<MetaBall> _grid in ballsInGrid)
			_grid.Clear();

		for (int _i = 0; _i < metaballs.Count; ++_i)
		{
			MetaBall _metaBall = metaballs[_i];

			//-- 1. 중력에 의한 속도 변화
			//-- 2. 이동
			//--
			_metaBall.velocity += new Vector2(0.0f, GRAVITY);
			_metaBall.position += _metaBall.velocity;
			// A ball past a padded wall gets its penetration depth as a correction, e.g. x = -0.99
			// gives -0.975 - (-0.99) = +0.015 back inward.
			if (_metaBall.position.x < MIN_X + PADDING)
				_metaBall.velocityDelta += new Vector2(MIN_X + PADDING - _metaBall.position.x, 0.0f);
			else if (_metaBall.position.x > MAX_X - PADDING)
				_metaBall.velocityDelta += new Vector2(MAX_X - PADDING - _metaBall.position.x, 0.0f);
			if (_metaBall.position.y < MIN_Y + PADDING)
				_metaBall.velocityDelta += new Vector2(0.0f, MIN_Y + PADDING - _metaBall.position.y);
			else if (_metaBall.position.y > MAX_Y - PADDING)
				_metaBall.velocityDelta += new Vector2(0.0f, MAX_Y - PADDING - _metaBall.position.y);


			//-- 1. grid idx 계산
			//--
			int _gridX = (int)Mathf.Round((_metaBall.position.x - MIN_X) / GRID_WIDTH);
			int _gridY = (int)Mathf.Round((_metaBall.position.y - MIN_Y) / GRID_WIDTH);
			_gridX = Mathf.Clamp(_gridX, 0, GRID_X - 1);
			_gridY = Mathf.Clamp(_gridY, 0, GRID_Y - 1);

			//-- 2. 주변 Grid 에 있는 공들과 비교
			//--
			for (int _dy = -1; _dy <= 1; ++_dy)
			{
				int _y = _gridY + _dy;
				if (_y < 0 || _y >= ballsInGrid.Height)
					continue;

				for (int _dx = -1; _dx <= 1; ++_dx)
				{
					int _x = _gridX + _dx;
					if (_x < 0 || _x >= ballsInGrid.Width)
						continue;

					List<MetaBall> _grid = ballsInGrid[_x, _y];
					// The grid holds only balls inserted earlier in this call, so each pair is
					// compared once, from the later ball's side.
					foreach (var _gridMetaBall in _grid)
					{
						Vector2 _dir = _gridMetaBall.position - _metaBall.position;
						float _dirLength = _dir.magnitude;
						if (_dirLength < MIN_DIST_BALLS)
						{
							// The push grows linearly with overlap: at distance 0.03 the factor is
							// (0.05 - 0.03) / 0.05 * 0.25 = 0.1, so each ball moves 0.003 apart;
							// balls at the same spot get a zero push.
							_dir *= (MIN_DIST_BALLS - _dirLength) / MIN_DIST_BALLS * MOTIION_RATIO;
							_metaBall.velocityDelta -= _dir;
							_gridMetaBall.velocityDelta += _dir;
						}
					}
				}
			}

			//-- ballsInGrid 에 메타볼 추가
			//--
			ballsInGrid[_gridX, _gridY].Add(_metaBall);
		}

		foreach (var _metaBall in metaballs)
		{
			// The correction goes into velocity as well as position, so wall and overlap responses
			// carry into later motion.
			_metaBall.position += _metaBall.velocityDelta;
			_metaBall.velocity += _metaBall.velocityDelta;
			_metaBall.velocityDelta = Vector2.zero;
			_metaBall.transform.localPosition = _metaBall.position;
		}
	}

	public void Click(Vector2 position)
	{
		foreach (var _metaBall in metaballs)
		{
			Vector2 _dir = _metaBall.position - position;
			float _dirLength = _dir.magnitude;
			
			// Balls within 0.4 of the click are pushed along the unit direction away from it with
			// strength (0.4 - d) * 0.0625.
			if (_dirLength < 0.4f)
				_metaBall.velocityDelta += _dir / _dirLength * (0.4f - _dirLength) * MOTIION_RATIO * MOTIION_RATIO;
		}
	} 

	////////////////////////////////////////////////////////////////////////////////////////////////////

	private void Init(int metaballNumber)
	{
		ballsInGrid.SetSize(GRID_X, GRID_Y);

		for (int _i = 0; _i < metaballNumber; ++_i)
		{
			float _x = Random.Range(-0.9f, 0.9f);
			float _y = Random.Range(0.1f, 1.9f);

			var _metaBall = new MetaBall();
			_metaBall.position = new Vector2(_x, _y);
			metaballs.Add(_metaBall);

			// Needs a pool named "All" that can spawn this prefab; the spawned transform stays
			// bound to its ball.
			Transform _transform = PoolManager.Pools["All"].Spawn("MetaBall_Prefab", _metaBall.position, Quaternion.identity);
			_metaBall.transform = _transform;
		}
	}
}
