// Stand-in for Master Audio's EventSounds component: only its settings enums, which the project's audio event data uses.
using UnityEngine;

public class EventSounds : MonoBehaviour
{
    public enum VariationType { PlaySpecific, PlayRandom }
    public enum PreviousSoundStopMode { None, Stop, FadeOut }
    public enum RetriggerLimMode { FrameBased, TimeBased }
}
