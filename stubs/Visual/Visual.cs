// Stand-in for plain visual libraries (not their code): cakeslice outlines, Coffee UI particles,
// AnimationSequencer, NiceVibrations, Skinner, the PostProcessing profile, and namespaces the game
// names in a using directive only. Plain: values are kept, nothing is drawn or played.
using System;
using UnityEngine;

namespace cakeslice
{
    public class Outline : MonoBehaviour
    {
        public int color;
    }

    public class OutlineEffect : MonoBehaviour
    {
        public Color lineColor0;
        public float fillAmount;
    }
}

// The namespaces below are named by a using directive only; each holds the library's main type, empty.
namespace Coffee.UIExtensions
{
    public class UIParticle : MonoBehaviour { }
}

namespace BrunoMikoski.AnimationSequencer
{
    public class AnimationSequencerController : MonoBehaviour { }
}

namespace MoreMountains.NiceVibrations
{
    public static class MMVibrationManager { }
}

namespace Skinner
{
    public class SkinnerTrail : MonoBehaviour { }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILeaderboard { }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.Profiling
{
    public static class Profiler { }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : ScriptableObject
    {
        public VignetteModel vignette = new VignetteModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class VignetteModel
    {
        public struct Settings
        {
            public Color color;
            public float intensity;
        }
        public Settings settings { get; set; }
    }

    public class ColorGradingModel
    {
        public struct BasicSettings
        {
            public float temperature;
        }

        public struct Settings
        {
            public BasicSettings basic;
        }
        public Settings settings { get; set; }
    }
}
