// Stand-in for the Unity engine (not Unity's code): particle systems. Plain: the play state and the
// module values are kept, no particle is made or drawn.
using System.Linq;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        bool playing, paused;
        float startSpeed = 5f, rateOverTime = 10f;

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>Writes through to its system, as Unity's modules do.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve startSpeed { get => system.startSpeed; set => system.startSpeed = value.constant; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value.constant; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => playing;
        public bool isPaused => paused;
        public bool isEmitting => playing;
        public bool isStopped => !playing && !paused;
        public bool IsAlive(bool withChildren = true) => Family(withChildren).Any(p => !p.isStopped);

        // Unity's default system plays on awake (and loops).
        void Awake() => playing = true;

        ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        public void Play(bool withChildren = true) { foreach (var p in Family(withChildren)) { p.playing = true; p.paused = false; } }
        public void Pause(bool withChildren = true) { foreach (var p in Family(withChildren)) if (p.playing) { p.playing = false; p.paused = true; } }
        /// <summary>Stopped at once: no particles outlive the stop here.</summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Family(withChildren)) p.playing = p.paused = false;
        }
        public void Clear(bool withChildren = true) { }
        public void Emit(int count) { }
    }
}
