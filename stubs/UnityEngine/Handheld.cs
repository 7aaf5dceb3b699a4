// Stand-in for Unity's Handheld (device vibration) and Debug.DrawLine: a device with no motor and no
// scene view; the calls are taken, vibrations are counted.
namespace UnityEngine
{
    public static class Handheld
    {
        public static int Vibrations { get; private set; }

        public static void Vibrate() { Vibrations++; }
    }

    public static partial class Debug
    {
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }
}
