namespace Melvezo
{
    /// <summary>
    /// A unit of game logic that GameSystem updates each frame once registered.
    /// </summary>
    public interface IModule
    {
        void Update();

        void FixedUpdate();

        void LastUpdate();

        void OnRegistered();

        void OnUnregistering();
    }

    /// <summary>
    /// A behaviour of the boot scene that InitialExecution calls once, in ascending priority, before
    /// the modules are registered.
    /// </summary>
    public interface IFirstAwake
    {
        int FirstAwakePriority { get; }

        void FirstAwake();
    }

    /// <summary>
    /// Handler order within one message type: a lower value runs first; Default is the attribute's 3000.
    /// </summary>
    public enum HandlerPriority
    {
        Initial = 0,
        VeryEarly = 1000,
        Early = 2000,
        Default = 3000,
        Late = 4000,
        VeryLate = 5000,
        Last = 6000,
    }

    /// <summary>
    /// Module update order: a lower value updates first.
    /// </summary>
    public enum ModulePriority
    {
        Early = 1000,
        Default = 3000,
    }
}
