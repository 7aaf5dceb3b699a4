using UnityEngine;

/// <summary>
/// Vibrates the device for a feedback effect, by the effect's number, when the player's option
/// allows it.
/// </summary>
public static class Vibration
{
    public static class Effect
    {
        public const int MARBLE_TOSS_CONVERT = 7;
    }

    public static void Play(int effect)
    {
        if (!WaterToss.Model.OptionInfo.Vibrate)
        { return; }

        Handheld.Vibrate();
    }

    public static void Play(VibrationLevel level)
    {
        Play((int)level);
    }
}

public enum VibrationLevel
{
    Low = 6,
}
