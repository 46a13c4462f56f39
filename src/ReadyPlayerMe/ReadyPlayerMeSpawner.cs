/*
 * Loads the avatar at the saved Ready Player Me URL and turns it into the player's body. The
 * completion callback adds the pose-driven avatar component with IK and assigns the animator
 * controller. It also attaches collider objects to named bones and adds run, graphics and dust
 * components. Finally it parents the avatar under the player at 1.1 scale and writes the avatar,
 * graphics and animator into the player. The method returns the avatar field as it stands when it
 * returns; the callback updates the player independently of that return value.
 */
using Mibelia;
using UnityEngine;
using ReadyPlayerMe.AvatarLoader;

namespace ReadyPlayerMe
{
    public class ReadyPlayerMeSpawner : MonoBehaviour
    {
        public RuntimeAnimatorController animatorController;
        GameObject avatar;
        public GameObject LoadAvatar(PlayerController player)
        {
            string url = MibevikData.readyPlayerMeUrl;
            AvatarObjectLoader avatarLoader = new AvatarLoader.AvatarObjectLoader(true);
            avatarLoader.OnCompleted += (_, args) =>
            {
                avatar = args.Avatar;

                // GenericAvatar goes on the avatar root, so its GetComponent finds the Animator on
                // that same object.
                GenericAvatar genericAvatar = avatar.AddComponent<GenericAvatar>();
                genericAvatar.trackFeet = false;
                genericAvatar.keepGrounded = true;
                genericAvatar.useIK = true;
                Animator animator = genericAvatar.GetComponent<Animator>();
                animator.runtimeAnimatorController = animatorController;
                // Root motion is off so animations do not move the transform; the player's parent
                // transform does.
                animator.applyRootMotion = false;

                // Each collider object is found by bone name with a recursive search under the
                // avatar, then parented to that bone. Its local position, rotation and scale are
                // set after parenting, so they are relative to that bone.
                GameObject leftLeg = new GameObject("ColliderPlacer");
                leftLeg.layer = 10;
                CapsuleCollider capsuleLeftLeg = leftLeg.AddComponent<CapsuleCollider>();
                // Direction 0 is the X axis, so the 1.54 height runs along the object's local x,
                // which the 90° y rotation swings onto the parent's z axis.
                capsuleLeftLeg.direction = 0;
                capsuleLeftLeg.radius = 0.33f;
                capsuleLeftLeg.height = 1.54f;
                leftLeg.transform.parent = avatar.transform.FindChildByRecursive("Armature");
                leftLeg.transform.localPosition = new Vector3(0f, 0f, 1f);
                leftLeg.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
                leftLeg.transform.localScale = Vector3.one;

                GameObject leftFoot = new GameObject("ColliderPlacer");
                CapsuleCollider capsuleLeftFoot = leftFoot.AddComponent<CapsuleCollider>();
                capsuleLeftFoot.direction = 0;
                capsuleLeftFoot.radius = 0.15f;
                capsuleLeftFoot.height = 0.7f;
                leftFoot.transform.parent = avatar.transform.FindChildByRecursive("Hips");
                leftFoot.transform.localPosition = new Vector3(0f, 0.23f, 0f);
                leftFoot.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                leftFoot.transform.localScale = Vector3.one;

                GameObject skull = new GameObject("ColliderPlacer");
                SphereCollider headSphere = skull.AddComponent<SphereCollider>();
                headSphere.radius = 0.19f;
                skull.layer = 9;
                // A 0.19 sphere lifted 0.085 above the head bone.
                skull.transform.parent = avatar.transform.FindChildByRecursive("Head");
                skull.transform.localPosition = new Vector3(0f, 0.085f, 0f);
                skull.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                skull.transform.localScale = Vector3.one;

                GameObject lvbow = new GameObject("ColliderPlacer");
                SphereCollider soxleft = lvbow.AddComponent<SphereCollider>();
                soxleft.radius = 0.2f;
                lvbow.transform.parent = avatar.transform.FindChildByRecursive("LeftForeArm");
                lvbow.transform.localPosition = new Vector3(0f, 0.3f, 0f);
                lvbow.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                lvbow.transform.localScale = Vector3.one;
                // The forearm spheres share this tag so collision code can tell them apart from
                // other colliders.
                lvbow.tag = "GoalKeeper";

                GameObject handcolliderL = new GameObject("HandColliderLeft");
                handcolliderL.tag = "HandLeft";
                handcolliderL.layer = 11;
                SphereCollider BlockCollider = handcolliderL.AddComponent<SphereCollider>();
                BlockCollider.radius = 0.12f;
                // Hand colliders are triggers: they report overlaps without physically pushing
                // other bodies.
                BlockCollider.isTrigger = true;
                handcolliderL.transform.parent = avatar.transform.FindChildByRecursive("LeftHand");
                handcolliderL.transform.localPosition = new Vector3(0f, 0.12f, 0f);
                handcolliderL.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                handcolliderL.transform.localScale = Vector3.one;

                GameObject rvbow = new GameObject("ColliderPlacer");
                SphereCollider soxright = rvbow.AddComponent<SphereCollider>();
                soxright.radius = 0.2f;
                rvbow.tag = "GoalKeeper";
                rvbow.transform.parent = avatar.transform.FindChildByRecursive("RightForeArm");
                rvbow.transform.localPosition = new Vector3(0f, 0.3f, 0f);
                rvbow.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                rvbow.transform.localScale = Vector3.one;

                GameObject handcolliderR = new GameObject("HandColliderRight");
                handcolliderR.tag = "HandRight";
                handcolliderR.layer = 11;
                SphereCollider BlockColliderR = handcolliderR.AddComponent<SphereCollider>();
                BlockColliderR.radius = 0.12f;
                BlockColliderR.isTrigger = true;
                handcolliderR.transform.parent = avatar.transform.FindChildByRecursive("RightHand");
                handcolliderR.transform.localPosition = new Vector3(0f, 0.12f, 0f);
                handcolliderR.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                handcolliderR.transform.localScale = Vector3.one;

                // Run, graphics and dust components are added after the colliders; only the
                // PlayerGraphics reference is kept for the player.
                avatar.AddComponent<RunAnimation>();

                PlayerGraphics playerGraphics = avatar.AddComponent<PlayerGraphics>();

                avatar.AddComponent<StepDustEmitter>();

                // Parented under the player and reset, so it sits at the player's origin facing
                // the player's forward, scaled up 10%.
                avatar.transform.parent = player.transform;
                avatar.transform.localPosition = Vector3.zero;
                avatar.transform.localRotation = Quaternion.identity;
                avatar.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
                player.avatar = avatar;
                player.playerGraphics = playerGraphics;
                player.animator = animator;
            };
            avatarLoader.LoadAvatar(url);
            return avatar;
        }
    }
}
