using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Developer tool (F11 with DebugMenu): while the key is held the tank writes every force it puts
/// into the water (pump and finger) into the recording Push hands out; Release closes it and logs
/// what it took.
/// </summary>
public static class ForceRecorder
{
    public class Entry
    {
        public float time;
        public Vector2 position;
        public float amount;
    }

    public class Recording
    {
        public List<Entry> entries = new List<Entry>();
        public bool isOpen = true;

        public void Add(float time, Vector2 position, float amount)
        {
            if (isOpen)
            {
                entries.Add(new Entry { time = time, position = position, amount = amount });
            }
        }
    }

    static Recording current;

    public static Recording Push()
    {
        current = new Recording();
        return current;
    }

    public static void Release()
    {
        if (current == null)
        { return; }

        current.isOpen = false;
        Debug.Log("ForceRecorder.Release(): " + current.entries.Count + " forces");
        current = null;
    }
}
