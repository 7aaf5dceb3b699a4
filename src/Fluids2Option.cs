/// <summary>
/// Settings of the grid fluid that Fluid2 and Fluid2MT run: how a simulation step is spread over
/// updates, solver iterations, the tank's side walls by height band, damping, and how far the
/// worker thread may run ahead. One shared instance.
/// </summary>
public class Fluids2Option
{
    public static Fluids2Option instance = new Fluids2Option();

    /// <summary> Fluid2: updates one simulation step is spread over (1, 2 or 3). </summary>
    public int STEP = 1;
    /// <summary> Gauss-Seidel iterations of the diffusion and pressure solves. </summary>
    public int ITER = 20;
    /// <summary> Side wall cells in the lowest band; one more in the middle band, two above. </summary>
    public int BORDER = 1;
    /// <summary> Top of the lowest (pump) band, as a fraction of the height. </summary>
    public float PUMP = 0.25f;
    /// <summary> Top of the middle (base) band, as a fraction of the height. </summary>
    public float BASE = 0.5f;
    /// <summary> Fraction of the density lost every step. </summary>
    public float DIFF = 0.01f;
    /// <summary> Fraction of the velocity lost every step. </summary>
    public float VIS = 0.02f;
    /// <summary> Fluid2MT: frames the worker computes ahead before it waits. </summary>
    public int CACHE = 4;
}
