using UnityEngine;

namespace Melvezo
{
    /// <summary>
    /// A last-resort screen for errors that come before the UI exists: it keeps the text and draws
    /// it over everything.
    /// </summary>
    public class CrashScreen : MonoBehaviour
    {
        public static string Text { get; private set; }

        public static void Print(string text)
        {
            Text = text;
            if (FindObjectOfType<CrashScreen>() == null)
            {
                var go = new GameObject("CrashScreen");
                DontDestroyOnLoad(go);
                go.AddComponent<CrashScreen>();
            }
            Debug.LogError("CrashScreen: " + text);
        }

        void OnGUI()
        {
            GUI.Label(new Rect(0, 0, Screen.width, Screen.height), Text);
        }
    }

    /// <summary>
    /// The debug link's listening end: a debug client connects to it over TCP.
    /// </summary>
    public class DebugServerChannel : TcpChannelListener
    {
        public DebugServerChannel() : base("DebugServer")
        {
        }
    }
}
