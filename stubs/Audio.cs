// Stand-in for Unity's audio (UnityEngine): AudioSource, AudioClip and AudioListener. The loudspeaker is
// standard output: a source that plays prints "[audio] <clip name>".
using System;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }

        // A disabled source, or one on an inactive object, or one without a clip plays nothing.
        public void Play()
        {
            if (clip != null && isActiveAndEnabled)
                Console.WriteLine($"[audio] {clip.name}");
        }
    }

    public class AudioClip : Object
    {
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name };
    }

    public class AudioListener : Behaviour { }
}
