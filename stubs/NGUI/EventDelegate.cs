// Stand-in for NGUI's EventDelegate: a callback kept in a list (onFinished, onChange, ...), run by Execute; one-shot ones remove themselves.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback mCallback;
    public bool oneShot;

    public EventDelegate(Callback call) { mCallback = call; }

    public void Execute() { if (mCallback != null) mCallback(); }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }

    // The same callback is kept once; adding it again returns the entry already there.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null || callback == null) return null;
        foreach (EventDelegate d in list)
            if (d.mCallback == callback) return d;
        var ed = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(ed);
        return ed;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
            if (list[i].mCallback == callback) { list.RemoveAt(i); return true; }
        return false;
    }

    // Runs the delegates present when the call starts; one-shot ones are removed as they run.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray())
        {
            if (!list.Contains(d)) continue;
            if (d.oneShot) list.Remove(d);
            d.Execute();
        }
    }
}
