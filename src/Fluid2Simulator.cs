using System;

/// <summary>
/// The solver steps of a stable-fluids grid (semi-Lagrangian advection, implicit diffusion and a
/// pressure projection) on the padded fields that Fluid2 and Fluid2MT own: cell (x, y) lives at
/// x + 1 + (y + 1) * stride. Velocities are in cells per time unit. An obstacle flag holds bit 1
/// for a solid cell and 2, 4, 8, 16 for an open left, lower, right and upper side.
/// </summary>
public class Fluid2Simulator
{
    /// <summary> Implicit diffusion weight of the four neighbours against the cell itself. </summary>
    const float DIFFUSION = 0.1f;
    /// <summary> Over-relaxation of the pressure solve, so few iterations reach the far cells. </summary>
    const float OVER_RELAXATION = 1.8f;

    int width;
    int height;
    int stride;
    int iterations;

    public Fluid2Simulator(int width, int height, int stride, int iterations)
    {
        this.width = width;
        this.height = height;
        this.stride = stride;
        this.iterations = iterations;
    }

    int Index(int x, int y)
    {
        return x + 1 + (y + 1) * stride;
    }

    /// <summary>
    /// Moves the field d0 along the velocity (u, v) over dt into d: each cell takes the value found
    /// where its content came from. b names the field for the walls (0 scalar, 1 u, 2 v).
    /// </summary>
    public void Advect(int b, float[] d, float[] d0, float[] u, float[] v, float dt, int[] flags)
    {
        for (int y = 0; y < height; y++) {
            for (int x = 0; x < width; x++) {
                int i = Index(x, y);
                if ((flags[i] & 1) != 0) {
                    continue;
                }
                float px = Clamp(x - dt * u[i], -0.5f, width - 0.5f);
                float py = Clamp(y - dt * v[i], -0.5f, height - 0.5f);
                int x0 = (int)Math.Floor(px);
                int y0 = (int)Math.Floor(py);
                float s = px - x0;
                float t = py - y0;
                int j = Index(x0, y0);
                d[i] = (1 - s) * ((1 - t) * d0[j] + t * d0[j + stride])
                     + s * ((1 - t) * d0[j + 1] + t * d0[j + 1 + stride]);
            }
        }
        SetBoundary(b, d, flags);
    }

    /// <summary>
    /// Spreads the field x0 into x: each cell is solved against its neighbours, so the result holds
    /// the same total as x0 inside closed walls.
    /// </summary>
    public void Diffuse(int b, float[] x, float[] x0, int[] flags)
    {
        Array.Copy(x0, x, x.Length);
        for (int k = 0; k < iterations; k++) {
            Relax(x, x0, flags);
            SetBoundary(b, x, flags);
        }
    }

    /// <summary>
    /// Diffuse for both velocity components: u from u0 and v from v0.
    /// </summary>
    public void Diffuse2(float[] u, float[] u0, float[] v, float[] v0, int[] flags)
    {
        Array.Copy(u0, u, u.Length);
        Array.Copy(v0, v, v.Length);
        for (int k = 0; k < iterations; k++) {
            Relax(u, u0, flags);
            Relax(v, v0, flags);
            SetBoundary(1, u, flags);
            SetBoundary(2, v, flags);
        }
    }

    /// <summary>
    /// Makes (u, v) free of divergence: solves the pressure p from the divergence div (both scratch
    /// fields) and takes its gradient off the velocity.
    /// </summary>
    public void Project(float[] u, float[] v, float[] p, float[] div, int[] flags)
    {
        for (int y = 0; y < height; y++) {
            for (int x = 0; x < width; x++) {
                int i = Index(x, y);
                div[i] = -0.5f * (u[i + 1] - u[i - 1] + v[i + stride] - v[i - stride]);
                p[i] = 0;
            }
        }
        SetBoundary(0, div, flags);
        SetBoundary(0, p, flags);

        for (int k = 0; k < iterations; k++) {
            // Red cells, then black ones: the sweep has no direction to lean the flow toward.
            for (int parity = 0; parity < 2; parity++) {
                for (int y = 0; y < height; y++) {
                    for (int x = (y + parity) & 1; x < width; x += 2) {
                        int i = Index(x, y);
                        if ((flags[i] & 1) == 0) {
                            float solved = (div[i] + p[i - 1] + p[i + 1] + p[i - stride] + p[i + stride]) * 0.25f;
                            p[i] += OVER_RELAXATION * (solved - p[i]);
                        }
                    }
                }
            }
            SetBoundary(0, p, flags);
        }

        for (int y = 0; y < height; y++) {
            for (int x = 0; x < width; x++) {
                int i = Index(x, y);
                if ((flags[i] & 1) == 0) {
                    u[i] -= 0.5f * (p[i + 1] - p[i - 1]);
                    v[i] -= 0.5f * (p[i + stride] - p[i - stride]);
                }
            }
        }
        SetBoundary(1, u, flags);
        SetBoundary(2, v, flags);
    }

    /// <summary>
    /// Pushes water up out of the hole at cell (x, y): the column above it gains upward velocity
    /// (full in the middle, half at the sides) and the hole's cells gain density.
    /// </summary>
    public void Pump(int x, int y, float amount, float[] u, float[] v, float[] d)
    {
        for (int dy = 0; dy < 3; dy++) {
            for (int dx = -1; dx <= 1; dx++) {
                int cx = x + dx;
                int cy = y + dy;
                if (cx < 0 || cx >= width || cy < 0 || cy >= height) {
                    continue;
                }
                int i = Index(cx, cy);
                v[i] += (dx == 0) ? amount : amount * 0.5f;
                d[i] += amount;
            }
        }
    }

    void Relax(float[] x, float[] x0, int[] flags)
    {
        for (int parity = 0; parity < 2; parity++) {
            for (int y = 0; y < height; y++) {
                for (int xi = (y + parity) & 1; xi < width; xi += 2) {
                    int i = Index(xi, y);
                    if ((flags[i] & 1) == 0) {
                        x[i] = (x0[i] + DIFFUSION * (x[i - 1] + x[i + 1] + x[i - stride] + x[i + stride])) / (1 + 4 * DIFFUSION);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Walls: the padding ring mirrors the edge cells (the velocity across a wall turns around),
    /// and a solid cell takes the mean of its open neighbours the same way.
    /// </summary>
    void SetBoundary(int b, float[] x, int[] flags)
    {
        for (int y = 0; y < height; y++) {
            x[Index(-1, y)] = (b == 1) ? -x[Index(0, y)] : x[Index(0, y)];
            x[Index(width, y)] = (b == 1) ? -x[Index(width - 1, y)] : x[Index(width - 1, y)];
        }
        for (int xi = 0; xi < width; xi++) {
            x[Index(xi, -1)] = (b == 2) ? -x[Index(xi, 0)] : x[Index(xi, 0)];
            x[Index(xi, height)] = (b == 2) ? -x[Index(xi, height - 1)] : x[Index(xi, height - 1)];
        }
        x[Index(-1, -1)] = 0.5f * (x[Index(0, -1)] + x[Index(-1, 0)]);
        x[Index(width, -1)] = 0.5f * (x[Index(width - 1, -1)] + x[Index(width, 0)]);
        x[Index(-1, height)] = 0.5f * (x[Index(0, height)] + x[Index(-1, height - 1)]);
        x[Index(width, height)] = 0.5f * (x[Index(width - 1, height)] + x[Index(width, height - 1)]);

        for (int y = 0; y < height; y++) {
            for (int xi = 0; xi < width; xi++) {
                int i = Index(xi, y);
                int f = flags[i];
                if ((f & 1) == 0) {
                    continue;
                }
                float sum = 0;
                int n = 0;
                if ((f & 2) != 0) { sum += (b == 1) ? -x[i - 1] : x[i - 1]; n++; }
                if ((f & 8) != 0) { sum += (b == 1) ? -x[i + 1] : x[i + 1]; n++; }
                if ((f & 4) != 0) { sum += (b == 2) ? -x[i - stride] : x[i - stride]; n++; }
                if ((f & 16) != 0) { sum += (b == 2) ? -x[i + stride] : x[i + stride]; n++; }
                x[i] = (n > 0) ? sum / n : 0;
            }
        }
    }

    static float Clamp(float value, float min, float max)
    {
        return value < min ? min : (value > max ? max : value);
    }
}
