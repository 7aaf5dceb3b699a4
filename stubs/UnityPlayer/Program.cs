// Stand-in for the Unity player executable: loads the boot view, runs frames and plays the commands read from standard input.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace UnityPlayer
{
    /// <summary>
    /// dotnet run --project stubs/UnityPlayer [-- SCENE]: loads SCENE (default Main), runs one frame, then runs
    /// one command a line from stdin: frames N · key KEYCODE (down for one frame, which runs) · tilt X Y Z ·
    /// sleep SECONDS (real time passes, no frame runs) · pause on|off (the app goes to the background and back) · quit ·
    /// plus every command in EngineLoop.Commands.
    /// Blank lines and # comments are skipped; end of input quits.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // The server stand-in keeps its store in a file beside the default save folder unless WATERTOSS_SERVER names one.
            if (Environment.GetEnvironmentVariable("WATERTOSS_SERVER") == null)
                Environment.SetEnvironmentVariable("WATERTOSS_SERVER", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WaterTossServer.json"));
            var cmds = EngineLoop.Commands;
            cmds.TryAdd("frames", a => EngineLoop.Frames(int.Parse(a, CultureInfo.InvariantCulture)));
            cmds.TryAdd("key", a => { Input.SimulateKey(ParseKey(a)); EngineLoop.Frame(); });
            cmds.TryAdd("tilt", a =>
            {
                var v = a.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                Input.SetAcceleration(new Vector3(F(v[0]), F(v[1]), F(v[2])));
            });
            cmds.TryAdd("sleep", a => System.Threading.Thread.Sleep(TimeSpan.FromSeconds(F(a))));
            cmds.TryAdd("pause", a => EngineLoop.Pause(a == "on" ? true : a == "off" ? false : throw new ArgumentException("pause on or pause off")));
            cmds.TryAdd("quit", a => Application.Quit());

            EngineLoop.LoadFirstScene(args.Length > 0 ? args[0] : "Main");
            EngineLoop.Frame();
            string line;
            while (!EngineLoop.HasQuit && (line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int sp = line.IndexOfAny(new[] { ' ', '\t' });
                string name = sp < 0 ? line : line.Substring(0, sp), rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
                Action<string> cmd;
                if (!cmds.TryGetValue(name, out cmd)) { Console.WriteLine("unknown command: " + name); continue; }
                try { cmd(rest); }
                catch (Exception e) { Console.WriteLine("command failed: " + line + ": " + e.Message); }
            }
            if (!EngineLoop.HasQuit) Application.Quit();
            return 0;
        }

        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
        static KeyCode ParseKey(string s)
        {
            KeyCode k;
            if (Enum.TryParse(s, true, out k) && Enum.IsDefined(typeof(KeyCode), k)) return k;
            throw new ArgumentException("no key named " + s);
        }
    }
}
