// Stand-in for the Unity engine (not Unity's code): audio sources, the listener and mixers. Plain:
// values are kept, no sound is played (a source plays from Play until Stop or Pause).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>Plays when there is a clip, as Unity does.</summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        internal string path;
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        /// <summary>
        /// Stand-in only (Unity loads mixers from assets): a mixer whose groups are "Master" and the
        /// given paths below it, e.g. new AudioMixer("MasterMixer", "Sound", "Music").
        /// </summary>
        public AudioMixer(string name, params string[] groupPaths)
        {
            this.name = name;
            foreach (var p in new[] { "Master" }.Concat(groupPaths.Select(g => "Master/" + g)))
                groups.Add(new AudioMixerGroup { name = p.Substring(p.LastIndexOf('/') + 1), path = p, audioMixer = this });
        }

        /// <summary>The groups whose path holds <paramref name="subPath"/> as whole segments ("Master" gives all).</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
            => groups.Where(g => ("/" + g.path + "/").Contains("/" + subPath.Trim('/') + "/")).ToArray();
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }
}
