// Stand-in for the Unity engine (not Unity's code): Animator, the legacy Animation and their clips.
// Plain: parameters and the state played are kept, nothing is animated; a state's normalized time
// runs with game time (at the animator's speed, over a clip of one second).
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's numbering for the bones the game names.
    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftUpperArm = 13, RightUpperArm = 14, LeftLowerArm = 15, RightLowerArm = 16,
        LeftHand = 17, RightHand = 18, LeftIndexProximal = 27, RightIndexProximal = 42, UpperChest = 54, LastBone = 55
    }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }

    public class AnimationClip : Object
    {
        /// <summary>Settable here (no clip is loaded): one second unless set.</summary>
        public float length { get; set; } = 1f;
    }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        readonly int nameHash;
        internal AnimatorStateInfo(string name, float normalizedTime) { nameHash = Animator.StringToHash(name); this.normalizedTime = normalizedTime; }
        public float normalizedTime { get; }
        public bool IsName(string name) => Animator.StringToHash(name) == nameHash;
    }

    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip) { this.clip = clip; }
        public AnimationClip clip { get; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
        readonly AnimationClip stateClip = new AnimationClip();
        string state = "";
        float stateTime, mark, speedField = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public bool applyRootMotion { get; set; }
        public float speed { get => speedField; set { Elapsed(); speedField = value; } }

        /// <summary>A stable hash (CRC-32) of the name; the int overloads take it in place of the name.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (char ch in name ?? "")
            {
                crc ^= (byte)ch;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? crc >> 1 ^ 0xEDB88320 : crc >> 1;
            }
            return (int)~crc;
        }

        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        /// <summary>A trigger stays set (GetBool reads it) until ResetTrigger; nothing consumes it.</summary>
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => parameters[id] = true;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => parameters[id] = false;

        float Elapsed()
        {
            stateTime += (Time.time - mark) * speedField;
            mark = Time.time;
            return stateTime;
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            state = stateName;
            stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * stateClip.length;
            mark = Time.time;
        }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
            => Play(stateName, layer, normalizedTimeOffset);
        /// <summary>The state last played (by Play or CrossFade), with the time since then.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo(state, Elapsed() / stateClip.length);
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new[] { new AnimatorClipInfo(stateClip) };

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { }

        /// <summary>The first object below this one named as the bone (e.g. "LeftUpperArm"), or null when the rig has none.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => Find(transform, humanBoneId.ToString());
        static Transform Find(Transform t, string name)
        {
            foreach (Transform child in t)
            {
                if (child.name == name) return child;
                var found = Find(child, name);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class AnimationState
    {
        public float speed { get; set; } = 1f;
    }

    /// <summary>The legacy animation component.</summary>
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>The state of the named clip (made on first use: no clips are loaded here).</summary>
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : states[name] = new AnimationState();
        public bool Play() => isPlaying = clip != null;
    }
}
