/*
 * Runs a grid fluid simulation of density and a two-component velocity. The values sit in flat
 * arrays with a one-cell padding ring, so cell (x, y) lives at x + 1 + (y + 1) * stride. Each
 * Update call runs one step of a cycle whose length Fluids2Option.STEP picks (one, two or three
 * steps), and Fluid2Simulator does the diffusion, advection, projection and pumping, with
 * obstacleFlags describing the walls. In the two- and three-step cycles the last step calls
 * PostUpdate, which keeps the two latest completed states in the From and To buffers, and
 * Interpolate blends them into the View buffers that the read methods return. Obstacles marked
 * with SetObstacle reach the simulator only after UpdateObstacles, or UpdateBoundary, turns them
 * into flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Fluid2 {
    public int width;
    public int height;
    public int iterations;
    /// <summary>
    /// Row length of the padded arrays, width + 2; moving one row up adds stride to an index.
    /// </summary>
    public int stride;
    /// <summary>
    /// Every field array has this length, so loops over cellCount also touch the padding ring.
    /// </summary>
    public int cellCount;
    /// <summary>
    /// Fixed integration step passed to every Advect call.
    /// </summary>
    float timeStep;
    float[] density;
    float[] densityPrev;
    float[] velocityX;
    float[] velocityXPrev;
    float[] velocityY;
    float[] velocityYPrev;
    /// <summary>
    /// State published one cycle before the To buffers; PostUpdate rotates the two sets.
    /// </summary>
    float[] velocityXFrom;
    float[] velocityYFrom;
    float[] densityFrom;
    float[] velocityXTo;
    float[] velocityYTo;
    float[] densityTo;
    /// <summary>
    /// Blend of From and To written by Interpolate; the read methods return these when stepCount is
    /// not 1.
    /// </summary>
    float[] velocityXView;
    float[] velocityYView;
    float[] densityView;
    /// <summary>
    /// Per-cell solidity: 0 is free and 1 is marked by SetObstacle. UpdateObstacles raises a marked
    /// cell to 2 when its four edge neighbours are solid, or to 4 when the four diagonals are solid
    /// too.
    /// </summary>
    int[] obstacles;
    /// <summary>
    /// Bitmask built by UpdateObstacles for the simulator: 1 means solid, and 2, 4, 8 and 16 mark
    /// an open left, down, right or up side.
    /// </summary>
    int[] obstacleFlags;
    /// <summary>
    /// One entry per solid cell from the last UpdateObstacles: x, y, the count of open sides, then
    /// side codes 0 left, 1 right, 2 down, 3 up.
    /// </summary>
    IList<IList<int>> boundaryCells;
    /// <summary>
    /// Index of the step the next Update runs; 0 means a cycle is about to start.
    /// </summary>
    int currentStep;
    int stepCount;

    UpdateFunctor[] updateSteps;
    Fluid2Simulator simulator;

    public Fluid2(int gridWidth, int gridHeight) {
        // STEP sets the cycle length, and only the values 1, 2 and 3 get step delegates below.
        stepCount = Fluids2Option.instance.STEP;

        iterations = Fluids2Option.instance.ITER;
        currentStep = 0;
        timeStep = 0.1f;

        updateSteps = new UpdateFunctor[stepCount];
        if (stepCount == 1) {
            updateSteps[0] = Update_1_1;
        } else if (stepCount == 2) {
            updateSteps[0] = Update_1_2;
            updateSteps[1] = Update_2_2;
        } else if (stepCount == 3) {
            updateSteps[0] = Update_1_3;
            updateSteps[1] = Update_2_3;
            updateSteps[2] = Update_3_3;
        }

        width = gridWidth;
        height = gridHeight;
        // The two extra columns and rows form the padding ring, so public x and y run from 0 to
        // width - 1 and height - 1 and are shifted by one when indexing.
        stride = width + 2;
        cellCount = (width + 2) * (height + 2);

        simulator = new Fluid2Simulator(width, height, stride, iterations);

        // Reset sizes every array from cellCount, so the grid sizes must be set before it.
        Reset();
    }

    public void Pause() {
    }

    public void Resume() {
    }

    public void SetDensity(int x, int y, float value) {
        density[x + 1 + (y + 1) * stride] = value;
    }

    public void AddDensity(int x, int y, float amount) {
        density[x + 1 + (y + 1) * stride] += amount;
    }

    /// <summary>
    /// With more than one step the live density is mid-cycle, so the interpolated view is returned;
    /// that view changes only when Interpolate runs.
    /// </summary>
    public float GetDensity(int x, int y) {
        if (stepCount == 1) {
            return density[x + 1 + (y + 1) * stride];
        }
        return densityView[x + 1 + (y + 1) * stride];
    }


    /// <summary>
    /// Neighbours on the +x and -y side weigh +1 and those on the -x and +y side weigh -1, so
    /// uniform density gives 0 and edges show as relief. This always reads the live density, even
    /// in multi-step mode.
    /// </summary>
    public float GetDensityEmboss(int x, int y) {
        int index = x + 1 + (y + 1) * stride;
        float result = 
                0 * density[index - 1 - stride] + 1 * density[index - stride] + 1 * density[index + 1 - stride] +
                   -1 * density[index - 1] + 0 * density[index] + 1 * density[index + 1] +
                   -1 * density[index - 1 + stride] - 1 * density[index + stride] + 0 * density[index + 1 + stride];
        ;
        return result;
    }

    /// <summary>
    /// x and y are fractions of the grid size: (0.5, 0.25) on a 100 by 40 grid truncates to cell
    /// (50, 10). There is no clamping, so 1.0 lands in the padding column or row.
    /// </summary>
    public void SetVelocity(float x, float y, float vx, float vy) {
        int cellX = (int)(x * width);
        int cellY = (int)(y * height);
        velocityX[cellX + 1 + (cellY + 1) * stride] = vx;
        velocityY[cellX + 1 + (cellY + 1) * stride] = vy;
    }

    public void AddVelocity(float x, float y, float vx, float vy) {
        int cellX = (int)(x * width);
        int cellY = (int)(y * height);
        velocityX[cellX + 1 + (cellY + 1) * stride] += vx;
        velocityY[cellX + 1 + (cellY + 1) * stride] += vy;
    }

    public void SetVelocity(int x, int y, float vx, float vy) {
        velocityX[x + 1 + (y + 1) * stride] = vx;
        velocityY[x + 1 + (y + 1) * stride] = vy;
    }

    public void AddVelocity(int x, int y, float vx, float vy) {
        velocityX[x + 1 + (y + 1) * stride] += vx;
        velocityY[x + 1 + (y + 1) * stride] += vy;
    }


    /// <summary>
    /// Reads the live field, not the interpolated view that GetVelocity uses in multi-step mode.
    /// </summary>
    public float GetXVelocity(int x, int y) {
        return velocityX[x + 1 + (y + 1) * stride];
    }

    public float GetYVelocity(int x, int y) {
        return velocityY[x + 1 + (y + 1) * stride];
    }


    /// <summary>
    /// Side walls widen as y rises: by BORDER cells in the lowest band, one cell more in the middle
    /// band, and two more above it. Those cells count as blocked whatever the obstacle array holds.
    /// </summary>
    public bool GetObstacle(int x, int y) {
        // PUMP and BASE are scaled by height: with height 100 and PUMP 0.2, rows 0 to 20 fall in
        // the lowest band.
        if (y <= height * Fluids2Option.instance.PUMP) {
            if (x < Fluids2Option.instance.BORDER) return true;
            if (x > width - 1 - Fluids2Option.instance.BORDER) return true;
        } else if (y <= height * Fluids2Option.instance.BASE) {
            if (x < Fluids2Option.instance.BORDER + 1) return true;
            if (x > width - 1 - Fluids2Option.instance.BORDER - 1) return true;
        } else {
            if (x < Fluids2Option.instance.BORDER + 2) return true;
            if (x > width - 1 - Fluids2Option.instance.BORDER - 2) return true;
        }


        // Outside the wall bands only the obstacle array decides. The widened walls are never
        // written to obstacles, so UpdateObstacles and the simulator do not see them.
        return obstacles[x + 1 + (y + 1) * stride] > 0;
    }

    public void UpdateBoundary() {
        UpdateObstacles();
    }

    /// <summary>
    /// Forwards to SetObstacle, so passing false never clears a cell.
    /// </summary>
    public void SetBoundaryStage(int x, int y, bool blocked) {
        SetObstacle(x, y, blocked);
    }

    public bool GetBoundaryStage(int x, int y) {
        return GetObstacle(x, y);
    }

    /// <summary>
    /// Always false; no base or air boundary is kept.
    /// </summary>
    public bool GetBoundaryBase(int x, int y) {
        return false;
    }

    public bool GetBoundaryAir(int x, int y) {
        return false;
    }

    public void SetBoundaryAir(int x, int y, bool blocked) {
    }

    /// <summary>
    /// Rebuilds obstacleFlags and boundaryCells from obstacles and reclassifies solid cells in
    /// place. Run it after any SetObstacle so the simulator sees the change.
    /// </summary>
    public void UpdateObstacles() {
        
        // A new list on each call, so entries from earlier calls are dropped.
        IList<IList<int>> cells = new List<IList<int>>();
        boundaryCells = cells;

        IntFromInt2 indexOf = (cx, cy) => {
            return cx + 1 + (cy + 1) * stride;
        };

        IntFromVoid IsOb_Left, IsOb_Right, IsOb_Up, IsOb_Down;
        IntFromVoid IsOb_LU, IsOb_LD, IsOb_RU, IsOb_RD;
        IntFromVoid IsOb_All4;

        // x and y run from -1 to width and height, so the padding ring is scanned as well.
        for (int x = -1; x < width + 1; x++) {
            for (int y = -1; y < height + 1; y++) {

                // Each neighbour read reports 4, the fully solid value, when the neighbour passes
                // the limit that lambda tests, so those grid edges count as walls. The lambdas
                // capture the loop variables and are invoked within the same iteration.
                IsOb_Left = () => {
                    if (x - 1 < 0) { return 4; }
                    return obstacles[indexOf(x - 1, y)];
                };

                IsOb_Right = () => {
                    if (x + 1 >= (width + 1)) { return 4; }
                    return obstacles[indexOf(x + 1, y)];
                };

                IsOb_Down = () => {
                    if (y - 1 < 0) { return 4; }
                    return obstacles[indexOf(x, y - 1)];
                };

                IsOb_Up = () => {
                    if (y + 1 >= (height + 1)) { return 4; }
                    return obstacles[indexOf(x, y + 1)];
                };

                IsOb_LD = () => {
                    if (x - 1 < 0 || y - 1 < 0) { return 4; }
                    return obstacles[indexOf(x - 1, y - 1)];
                };

                IsOb_LU = () => {
                    if (x - 1 < 0 || y + 1 >= (height + 1)) { return 4; }
                    return obstacles[indexOf(x - 1, y + 1)];
                };

                IsOb_RD = () => {
                    if (x + 1 >= (width + 1) || y - 1 < 0) { return 4; }
                    return obstacles[indexOf(x + 1, y - 1)];
                };

                IsOb_RU = () => {
                    if (x + 1 >= (width + 1) || y + 1 >= (height + 1)) { return 4; }
                    return obstacles[indexOf(x + 1, y + 1)];
                };

                IsOb_All4 = () => {
                    return obstacles[indexOf(x, y)];
                };

                // The array is updated during the scan, so later cells read the new values of
                // their left and lower neighbours. Values only move between positive numbers here,
                // so the > 0 tests are unaffected.
                if (IsOb_All4.Invoke() > 0 && IsOb_Left.Invoke() > 0 && IsOb_Right.Invoke() > 0 && IsOb_Up.Invoke() > 0 && IsOb_Down.Invoke() > 0) {
                    if (IsOb_LU.Invoke() > 0 && IsOb_RD.Invoke() > 0 && IsOb_LD.Invoke() > 0 && IsOb_RU.Invoke() > 0) {
                        obstacles[indexOf(x, y)] = 4;
                    } else {
                        obstacles[indexOf(x, y)] = 2;
                    }

                }

                // Cells at 1 or 4 flag sides whose neighbour is free, while cells at 2 or 3 flag
                // sides whose neighbour is below 4. A cell at 1 with free left and up gets 1 | 2 |
                // 16 = 19. Free cells are not written.
                if (IsOb_All4.Invoke() == 1 || IsOb_All4.Invoke() >= 4) {
                    obstacleFlags[indexOf(x, y)] = 1 | (IsOb_Left.Invoke() <= 0 ? 2 : 0) | (IsOb_Down.Invoke() <= 0 ? 4 : 0) | (IsOb_Right.Invoke() <= 0 ? 8 : 0) | (IsOb_Up.Invoke() <= 0 ? 16 : 0);
                } else if (IsOb_All4.Invoke() > 1 && IsOb_All4.Invoke() < 4) {
                    obstacleFlags[indexOf(x, y)] = 1 | (IsOb_Left.Invoke() < 4 ? 2 : 0) | (IsOb_Down.Invoke() < 4 ? 4 : 0) | (IsOb_Right.Invoke() < 4 ? 8 : 0) | (IsOb_Up.Invoke() < 4 ? 16 : 0);
                }

                if (IsOb_All4.Invoke() == 1 || IsOb_All4.Invoke() >= 4) {
                    // Side codes are appended in the order down, left, right, up, so a cell with
                    // free left and up gives [x, y, 2, 0, 3].
                    IList<int> cell = new List<int>();

                    cell.Add(x); cell.Add(y); cell.Add(0);
                    if (IsOb_Down.Invoke() <= 0) cell.Add(2);
                    if (IsOb_Left.Invoke() <= 0) cell.Add(0);
                    if (IsOb_Right.Invoke() <= 0) cell.Add(1);
                    if (IsOb_Up.Invoke() <= 0) cell.Add(3);
                    // Stores how many side codes follow; with none it stays 0.
                    if (cell.Count > 3) cell[2] = cell.Count - 3;
                    boundaryCells.Add(cell);
                } else if (IsOb_All4.Invoke() > 1 && IsOb_All4.Invoke() < 4) {
                    IList<int> cell = new List<int>();
                    cell.Add(x); cell.Add(y); cell.Add(0);
                    if (IsOb_Down.Invoke() < 4) cell.Add(2);
                    if (IsOb_Left.Invoke() < 4) cell.Add(0);
                    if (IsOb_Right.Invoke() < 4) cell.Add(1);
                    if (IsOb_Up.Invoke() < 4) cell.Add(3);
                    if (cell.Count > 3) cell[2] = cell.Count - 3;
                    boundaryCells.Add(cell);
                }
            }
        }
    }

    /// <summary>
    /// Only raises a cell to 1, keeping values 2 and 4 set by UpdateObstacles; false is ignored.
    /// </summary>
    public void SetObstacle(int x, int y, bool blocked) {
        if (blocked) {
            IntFromInt2 indexOf = (cx, cy) => {
                return cx + 1 + (cy + 1) * stride;
            };
            if (obstacles[indexOf(x, y)] < 1) {
                obstacles[indexOf(x, y)] = 1;
            }
        }
    }

    /// <summary>
    /// Takes fractions of the grid size and samples with Bilerp, reading the view buffers when
    /// stepCount is not 1.
    /// </summary>
    public float GetDensity(float x, float y) {
        float gridX = x * width;
        float gridY = y * height;
        if (stepCount == 1) {
            return Bilerp(density, gridX, gridY);
        } else {
            return Bilerp(densityView, gridX, gridY);
        }
    }

    public Vector2 GetVelocity(float x, float y) {
        float gridX = x * width;
        float gridY = y * height;
        if (stepCount == 1) {
            float vx = Bilerp(velocityX, gridX, gridY);
            float vy = Bilerp(velocityY, gridX, gridY);
            return new Vector2(vx, vy);
        } else {
            float vx = Bilerp(velocityXView, gridX, gridY);
            float vy = Bilerp(velocityYView, gridX, gridY);
            return new Vector2(vx, vy);
        }
    }

    public Vector2 GetVelocity(int x, int y) {
        if (stepCount == 1) {
            float vx = velocityX[x + 1 + (y + 1) * stride];
            float vy = velocityY[x + 1 + (y + 1) * stride];
            return new Vector2(vx, vy);
        } else {
            float vx = velocityXView[x + 1 + (y + 1) * stride];
            float vy = velocityYView[x + 1 + (y + 1) * stride];
            return new Vector2(vx, vy);
        }
    }

    public void Interpolate(float time) {
        // One-step mode has no view buffers to fill; the read methods use the live arrays.
        if (stepCount == 1) {
            return;
        }
        // fixedDeltaTime cancels, leaving currentStep / stepCount, which is below 1, so the Floor
        // step leaves it unchanged. With 3 steps and currentStep 1, t is 1/3 and each view cell is
        // 2/3 From plus 1/3 To.
        float t = (currentStep * Time.fixedDeltaTime) / (stepCount * Time.fixedDeltaTime);

        t = t - Mathf.Floor(t);

        for (int i = 0; i < cellCount; i++) {
            velocityXView[i] = velocityXFrom[i] * (1 - t) + velocityXTo[i] * (t);
            velocityYView[i] = velocityYFrom[i] * (1 - t) + velocityYTo[i] * (t);
            densityView[i] = densityFrom[i] * (1 - t) + densityTo[i] * (t);
        }
    }

    /// <summary>
    /// First of three steps. These Swap calls exchange the fields themselves, so afterwards
    /// velocityX and velocityY are the zeroed buffers and the Prev fields hold the velocity.
    /// Update_2_3 swaps them again, so the buffer roles depend on running the steps in order.
    /// </summary>
    public void Update_1_3() {
        ZeroField(velocityXPrev);
        ZeroField(velocityYPrev);
        ZeroField(densityPrev);

        Swap(ref velocityX, ref velocityXPrev);
        Swap(ref velocityY, ref velocityYPrev);

        simulator.Diffuse2(velocityX, velocityXPrev, velocityY, velocityYPrev, obstacleFlags);           //Velocity...
        simulator.Project(velocityX, velocityY, velocityXPrev, velocityYPrev, obstacleFlags);
    }
    public void Update_2_3() {
        Swap(ref velocityX, ref velocityXPrev);
        Swap(ref velocityY, ref velocityYPrev);

        // velocityXPrev and velocityYPrev are passed both as the field being moved and as the
        // velocity that moves it.
        simulator.Advect(1, velocityX, velocityXPrev, velocityXPrev, velocityYPrev, timeStep, obstacleFlags);
        simulator.Advect(2, velocityY, velocityYPrev, velocityXPrev, velocityYPrev, timeStep, obstacleFlags);
        simulator.Project(velocityX, velocityY, velocityXPrev, velocityYPrev, obstacleFlags);
    }
    /// <summary>
    /// Damping by DIFF and VIS is applied once per full cycle, here at its last step.
    /// </summary>
    public void Update_3_3() {
        // densityPrev was last zeroed by Update_1_3 and is the buffer between the two density
        // passes.
        simulator.Diffuse(0, densityPrev, density, obstacleFlags);                   //Density...
        simulator.Advect(0, density, densityPrev, velocityX, velocityY, timeStep, obstacleFlags);

        //Postprocess
        MultiplyField(density, (1 - Fluids2Option.instance.DIFF));
        MultiplyField(velocityX, (1 - Fluids2Option.instance.VIS));
        MultiplyField(velocityY, (1 - Fluids2Option.instance.VIS));
        // Publishes the finished cycle to the To buffers for Interpolate.
        PostUpdate();
    }


    /// <summary>
    /// First of two steps: clears the Prev buffers, then diffuses, projects and advects velocity.
    /// ProcessVelocity1 swaps only its parameters, so the fields keep their roles.
    /// </summary>
    public void Update_1_2() {
        ZeroField(velocityXPrev);
        ZeroField(velocityYPrev);
        ZeroField(densityPrev);
        ProcessVelocity1(velocityX, velocityY, velocityXPrev, velocityYPrev, timeStep);

    }
    /// <summary>
    /// Second step: projects velocity, moves density, damps, and publishes the result.
    /// </summary>
    public void Update_2_2() {
        ProcessVelocity2(velocityX, velocityY, velocityXPrev, velocityYPrev, timeStep);
        ProcessDensity(density, densityPrev, velocityX, velocityY, timeStep);

        ProcessAttenuation();

        PostUpdate();
    }
    /// <summary>
    /// Rotates From and To so that From holds the previously published state, then copies the live
    /// arrays into To, so Interpolate blends the last two completed cycles.
    /// </summary>
    public void PostUpdate() {
        float[] temp = densityFrom;
        densityFrom = densityTo;
        densityTo = temp;

        temp = velocityXFrom;
        velocityXFrom = velocityXTo;
        velocityXTo = temp;

        temp = velocityYFrom;
        velocityYFrom = velocityYTo;
        velocityYTo = temp;

        CopyField(densityTo, density);
        CopyField(velocityXTo, velocityX);
        CopyField(velocityYTo, velocityY);
    }




    /// <summary>
    /// The whole pipeline in one step; Update_OLD integrates with the timeStep field.
    /// </summary>
    public void Update_1_1() {
        Update_OLD(0.1f);
    }

    /// <summary>
    /// Scales every cell, padding included, by 1 - DIFF and 1 - VIS; with VIS at 0.01, velocity
    /// drops to 99% on each call.
    /// </summary>
    public void ProcessAttenuation() {
        MultiplyField(density, 1 - Fluids2Option.instance.DIFF);
        MultiplyField(velocityX, 1 - Fluids2Option.instance.VIS);
        MultiplyField(velocityY, 1 - Fluids2Option.instance.VIS);
    }

    public void Update_OLD(float deltaTime) {
        ZeroField(velocityXPrev);
        ZeroField(velocityYPrev);
        ZeroField(densityPrev);

        ProcessVelocity(velocityX, velocityY, velocityXPrev, velocityYPrev, timeStep);
        ProcessDensity(density, densityPrev, velocityX, velocityY, timeStep);
        ProcessAttenuation();
    }

    /// <summary>
    /// Runs the step at currentStep and wraps the index: with 3 steps the sequence is 0, 1, 2, 0.
    /// </summary>
    public void Update(float deltaTime) {
        updateSteps[currentStep]();
        currentStep = (currentStep + 1) % stepCount;
    }

    /// <summary>
    /// Allocates new zeroed arrays, dropping obstacles and flags too, so obstacles must be set and
    /// UpdateObstacles run again. currentStep and boundaryCells keep their values.
    /// </summary>
    public void Reset() {
        density = new float[cellCount];

        densityPrev = new float[cellCount];
        velocityX = new float[cellCount];
        velocityXPrev = new float[cellCount];
        velocityY = new float[cellCount];
        velocityYPrev = new float[cellCount];

        velocityXFrom = new float[cellCount];
        velocityYFrom = new float[cellCount];
        densityFrom = new float[cellCount];
        velocityXTo = new float[cellCount];
        velocityYTo = new float[cellCount];
        densityTo = new float[cellCount];

        velocityXView = new float[cellCount];
        velocityYView = new float[cellCount];
        densityView = new float[cellCount];

        obstacles = new int[cellCount];
        obstacleFlags = new int[cellCount];

        for (int i = 0; i < cellCount; i++) {
            densityPrev[i] = velocityXPrev[i] = velocityYPrev[i] = density[i] = velocityX[i] = velocityY[i] = 0;
            velocityXFrom[i] = velocityYFrom[i] = densityFrom[i] = velocityXTo[i] = velocityYTo[i] = densityTo[i] = velocityXView[i] = velocityYView[i] = densityView[i] = 0;
            obstacles[i] = 0;
            obstacleFlags[i] = 0;
        }

    }


    public void Pump2(Vector2 position, float amount, float reserved) {
        // Injects only when currentStep is 0, so pumping lands between cycles and every step of a
        // cycle sees the same input; in one-step mode it always applies.
        if (currentStep != 0) return;
        if (amount <= 0) return;

        // Position is a fraction of the grid, and the cell comes from truncation with no clamping.
        float gridX = position.x * width;
        float gridY = position.y * height;
        int cellX = (int)gridX;
        int cellY = (int)gridY;
        simulator.Pump(cellX, cellY, amount, velocityX, velocityY, density);
    }

    void ProcessDensity(float[] dens, float[] densPrev, float[] vx, float[] vy, float dt) {
        simulator.Diffuse(0, densPrev, dens, obstacleFlags);                   //Density...
        simulator.Advect(0, dens, densPrev, vx, vy, dt, obstacleFlags);
    }

    /// <summary>
    /// Swap here exchanges local parameters only. Diffusion and the first projection get the Prev
    /// arrays in first place, then the second swaps restore the order for advection and the final
    /// projection.
    /// </summary>
    void ProcessVelocity(float[] vx, float[] vy, float[] vxPrev, float[] vyPrev, float dt) {
        Swap(ref vx, ref vxPrev);
        Swap(ref vy, ref vyPrev);

        simulator.Diffuse2(vx, vxPrev, vy, vyPrev, obstacleFlags);           //Velocity...
        simulator.Project(vx, vy, vxPrev, vyPrev, obstacleFlags);

        Swap(ref vx, ref vxPrev);
        Swap(ref vy, ref vyPrev);

        simulator.Advect(1, vx, vxPrev, vxPrev, vyPrev, dt, obstacleFlags);
        simulator.Advect(2, vy, vyPrev, vxPrev, vyPrev, dt, obstacleFlags);
        simulator.Project(vx, vy, vxPrev, vyPrev, obstacleFlags);
    }

    /// <summary>
    /// Like ProcessVelocity without the closing projection, which Update_2_2 supplies through
    /// ProcessVelocity2, so the two must run in that order.
    /// </summary>
    void ProcessVelocity1(float[] vx, float[] vy, float[] vxPrev, float[] vyPrev, float dt) {
        Swap(ref vx, ref vxPrev);
        Swap(ref vy, ref vyPrev);

        simulator.Diffuse2(vx, vxPrev, vy, vyPrev, obstacleFlags);           //Velocity...
        simulator.Project(vx, vy, vxPrev, vyPrev, obstacleFlags);

        Swap(ref vx, ref vxPrev);
        Swap(ref vy, ref vyPrev);

        simulator.Advect(1, vx, vxPrev, vxPrev, vyPrev, dt, obstacleFlags);
        simulator.Advect(2, vy, vyPrev, vxPrev, vyPrev, dt, obstacleFlags);
    }
    void ProcessVelocity2(float[] vx, float[] vy, float[] vxPrev, float[] vyPrev, float dt) {
        simulator.Project(vx, vy, vxPrev, vyPrev, obstacleFlags);
    }

    /// <summary>
    /// Marks cells solid where an unseeded System.Random draws above 0.1, about nine in ten, then
    /// rebuilds the flags.
    /// </summary>
    void SetBorderObstacle() {
        System.Random random = new System.Random();
        for (int y = 1; y <= height; y++) {
            int index = y * stride;
            index++;
            for (int x = 1; x <= width; x++) {
                if (random.NextDouble() > 0.1) {
                    index++;
                    obstacles[index] = 1;
                } else {
                    index++;
                    obstacles[index] = 0;
                }
            }
        }

        UpdateObstacles();
    }

    /// <summary>
    /// x and y are grid coordinates with cell i at i. The clamp to width - 1.0005 keeps x0 + 1 in
    /// the interior, so padding is never sampled. For (3.25, 7.5), x0 is 3, fx 0.25, y0 7 and fy
    /// 0.5, giving weights 0.375, 0.125, 0.125 and 0.375.
    /// </summary>
    float Bilerp(float[] field, float x, float y) {
        x = Mathf.Clamp(x, 0, width - 1.0005f);
        y = Mathf.Clamp(y, 0, height - 1.0005f);

        int x0 = (int)(x);
        int y0 = (int)(y);
        float fx = (float)(x - (double)x0);
        float fy = (float)(y - (double)y0);
        int index = x0 + 1 + ((y0 + 1) * stride);
        float v00 = field[index];
        float v10 = field[index + 1];
        float v11 = field[index + 1 + stride];
        float v01 = field[index + stride];
        float result = ((v00 * (1F - fx) * (1F - fy)) + (v10 * fx * (1F - fy)))
                + ((v11 * fx * fy) + (v01 * (1F - fx) * fy));
        return result;
    }

    void ZeroField(float[] field) {
        Array.Clear(field, 0, field.Length);
    }

    void MultiplyAddField(float[] target, float[] source, float scale) {
        for (int i = 0; i < cellCount; i++) {
            target[i] = target[i] + (scale * source[i]);
        }
    }

    /// <summary>
    /// Copies source.Length items, so target must be at least as long; all fields share cellCount.
    /// </summary>
    void CopyField(float[] target, float[] source) {
        Array.Copy(source, target, source.Length);
    }


    /// <summary>
    /// Takes refs, so it exchanges what the passed variables point at: fields when given fields,
    /// and locals when given parameters.
    /// </summary>
    static void Swap(ref float[] first, ref float[] second) {
        float[] temp = first;
        first = second;
        second = temp;
    }

    void MultiplyField(float[] field, float factor) {
        for (int i = 0; i < cellCount; i++) {
            field[i] = field[i] * factor;
        }
    }

    /// <summary>
    /// Type of the index lambdas in UpdateObstacles and SetObstacle.
    /// </summary>
    private delegate int IntFromInt2(int x, int y);
    private delegate int IntFromVoid();
    /// <summary>
    /// Signature of the per-step methods stored in updateSteps.
    /// </summary>
    private delegate void UpdateFunctor();
}
