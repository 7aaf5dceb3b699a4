// Stand-in addition the player's UI commands need from the engine loop: Start for the behaviours enabled since the last frame.
namespace UnityEngine
{
    public static partial class EngineLoop
    {
        // The engine starts newly enabled behaviours before the Update in which NGUI's UICamera handles a
        // touch; a command between frames runs those Starts first, so a widget shown last frame is ready.
        internal static void StartPending()
        {
            for (int i = 0; i < behaviours.Count; i++)
            {
                var mb = behaviours[i];
                if (mb.live && !mb.started) { mb.started = true; Messages.Send(mb, "Start"); }
            }
        }
    }
}
