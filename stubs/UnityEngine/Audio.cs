// Stand-in for UnityEngine's audio components (AudioSource and the Audio*Filter effects): settings kept, no sound device.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    public sealed partial class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
    }

    public sealed partial class AudioChorusFilter : Behaviour { }
    public sealed partial class AudioDistortionFilter : Behaviour { }
    public sealed partial class AudioEchoFilter : Behaviour { }
    public sealed partial class AudioHighPassFilter : Behaviour { }
    public sealed partial class AudioLowPassFilter : Behaviour { }
    public sealed partial class AudioReverbFilter : Behaviour { }
}
