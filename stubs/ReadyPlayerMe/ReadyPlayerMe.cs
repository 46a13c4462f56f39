// Stand-in for the Ready Player Me SDK (not its code). Plain: nothing is downloaded. A load answers
// at the start of the next frame, as a finished download would: an avatar is an object named
// "Avatar" carrying the Animator the SDK sets up on it over a plain rig (an "Armature" of empty
// bones named as the engine stand-in's Animator finds them, the lower arms holding "LeftForeArm"
// and "RightForeArm" as the SDK's rig names the forearms), a render is a blank texture.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ReadyPlayerMe.Core
{
    public enum FailureType { None, Unknown }
}

namespace ReadyPlayerMe.Loader
{
    // Only the using directive of IdleScreenController.cs needs this namespace; nothing in it is called.
    public class AvatarLoaderSettings : ScriptableObject { }
}

namespace ReadyPlayerMe.AvatarLoader
{
    public enum AvatarRenderScene { Portrait, FullbodyPortraitAnimated }

    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar { get; set; }
        public string Url { get; set; }
    }

    public class AvatarObjectLoader
    {
        public AvatarObjectLoader(bool useEyeAnimations) { }
        public event EventHandler<CompletionEventArgs> OnCompleted;

        public void LoadAvatar(string url) => Engine.Post(() =>
        {
            var avatar = new GameObject("Avatar");
            avatar.AddComponent<Animator>();
            var armature = new GameObject("Armature").transform;
            armature.SetParent(avatar.transform, false);
            foreach (HumanBodyBones bone in Enum.GetValues(typeof(HumanBodyBones)))
                if (bone != HumanBodyBones.LastBone) new GameObject(bone.ToString()).transform.SetParent(armature, false);
            foreach (var side in new[] { "Left", "Right" }) new GameObject(side + "ForeArm").transform.SetParent(armature.Find(side + "LowerArm"), false);
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Url = url });
        });
    }

    public class AvatarRenderLoader
    {
        public event Action<Texture2D> OnCompleted;
        public event Action<Core.FailureType, string> OnFailed;

        public void LoadRender(string url, AvatarRenderScene renderScene, string renderBlendShapeMesh = null, Dictionary<string, float> renderBlendShapes = null)
            => Engine.Post(() => OnCompleted?.Invoke(new Texture2D(1, 1)));
    }
}
