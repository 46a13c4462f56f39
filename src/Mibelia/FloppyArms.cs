/*
 * Drives physics-based arms from the tracked hands of the primary pose user. Start fills
 * leftRigidbodies and rightRigidbodies with the Rigidbody of each of the five ancestors above each
 * hand, replacing any values set in the inspector. Each physics step takes the change in offset
 * hand height since the last step, held in prevLeft and prevRight. It turns that change into
 * forces on the hand and, scaled down along the chain, on its ancestors. Nothing runs until
 * GenericPoseManager has a nonzero primaryUser and a FlySwimMinigame is on the same object.
 */
using UnityEngine;

namespace Mibelia
{
    public class FloppyArms : MonoBehaviour
    {

        public bool updateArms = true;
        public Transform leftHand;
        public Transform rightHand;
        Rigidbody leftHandRigidbody;
        Rigidbody rightHandRigidbody;
        public Rigidbody[] leftRigidbodies; //hands and forearms and upper arms?
        public Rigidbody[] rightRigidbodies; //hands and forearms and upper arms?

        /// <summary>
        /// Large because the per-step height change is small and is also multiplied by
        /// fixedDeltaTime: a 0.01 rise with a 0.02 s step gives 0.01*0.02*600000 = 120 on the hand.
        /// </summary>
        float moveForce = 600000f;
        /// <summary>
        /// Number of parent levels above each hand that get scaled forces.
        /// </summary>
        int depthAdjust = 5;
        float prevLeft = 0;
        float prevRight = 0;
        float prevHorizontalLeft = 0;
        float prevHorizontalRight = 0;
        FlySwimMinigame player;
        void Start()
        {
            player = GetComponent<FlySwimMinigame>();
            leftHandRigidbody = leftHand.GetComponent<Rigidbody>();
            rightHandRigidbody = rightHand.GetComponent<Rigidbody>();
            leftRigidbodies = new Rigidbody[depthAdjust];
            rightRigidbodies = new Rigidbody[depthAdjust];

            Transform leftTransform = leftHand;
            // Index 0 is the hand's direct parent; the hand itself is driven separately through
            // leftHandRigidbody.
            for (int i =0; i < depthAdjust; i++)
            {
                leftRigidbodies[i] = leftTransform.parent.GetComponent<Rigidbody>();
                leftTransform = leftTransform.parent;
            }

            Transform rightTransform = rightHand;
            for (int i = 0; i < depthAdjust; i++)
            {
                rightRigidbodies[i] = rightTransform.parent.GetComponent<Rigidbody>();
                rightTransform = rightTransform.parent;
            }
        }
        private void FixedUpdate()
        {
            if (!updateArms)
            {
                return;
            }

            // A primaryUser of 0 is treated as no tracked user.
            if (GenericPoseManager.instance == null || GenericPoseManager.instance.primaryUser == 0)
            {
                return;
            }

            if (!player)
            {
                return;
            }

            // Lowers the tracked hand height by 1.2 units in the danger area and by 1 unit
            // otherwise.
            float adj = -1f;
            float diff;
            if (player.InDangerArea())
            {
                //adjust downwards to add force (i.e. flap property)
                diff = (GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser].joints[(int)Joints.LeftHand].position.y + (adj * 1.2f)) - prevLeft;
                // Storing the offset height makes the next diff a per-step change. The offset
                // differs between branches, so the first step after moving into the danger area
                // sees an extra -0.2 in diff, and leaving it adds +0.2. The first step ever
                // compares against 0, so it sees the whole offset height.
                prevLeft = GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser].joints[(int)Joints.LeftHand].position.y + (adj * 1.2f);
                leftHandRigidbody.AddForce(Vector3.up * Time.fixedDeltaTime * diff * moveForce);
                leftHandRigidbody.AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * diff * moveForce);

                for (int i = 0; i < depthAdjust; i++)
                {
                    // Force falls off linearly up the chain: amt is 5/5, 4/5, 3/5, 2/5 and 1/5 for
                    // parents 0 to 4.
                    float amt = (depthAdjust - i) / (float)depthAdjust;
                    leftRigidbodies[i].AddForce(Vector3.up * Time.fixedDeltaTime * diff * moveForce * amt);
                    leftRigidbodies[i].AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * diff * moveForce * amt);
                }

                diff = (GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser].joints[(int)Joints.RightHand].position.y + (adj * 1.2f)) - prevRight;
                prevRight = GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser].joints[(int)Joints.RightHand].position.y + (adj * 1.2f);
                rightHandRigidbody.AddForce(Vector3.up * Time.fixedDeltaTime * diff * moveForce);
                rightHandRigidbody.AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * diff * moveForce);

                for (int i = 0; i < depthAdjust; i++)
                {
                    float amt = (depthAdjust - i) / (float)depthAdjust;
                    rightRigidbodies[i].AddForce(Vector3.up * Time.fixedDeltaTime * diff * moveForce * amt);
                    rightRigidbodies[i].AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * diff * moveForce * amt);
                }
            }
            else
            {
                //keep them in the middle - adjust downwards
                diff = (GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser].joints[(int)Joints.LeftHand].position.y + (adj)) - prevLeft;
                prevLeft = GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser].joints[(int)Joints.LeftHand].position.y + (adj);
                // Outside the danger area the hand itself gets only the forward push; the upward
                // force goes to its ancestors.
                leftHandRigidbody.AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * diff * moveForce);

                for (int i = 0; i < depthAdjust; i++)
                {
                    float amt = (depthAdjust - i) / (float)depthAdjust;
                    leftRigidbodies[i].AddForce(Vector3.up * Time.fixedDeltaTime * diff * moveForce * amt);
                    leftRigidbodies[i].AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * diff * moveForce * amt);
                }

                diff = (GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser].joints[(int)Joints.RightHand].position.y + (adj)) - prevRight;
                prevRight = GenericPoseManager.instance.poses[GenericPoseManager.instance.primaryUser].joints[(int)Joints.RightHand].position.y + (adj);
                rightHandRigidbody.AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * diff * moveForce);
                for (int i = 0; i < depthAdjust; i++)
                {
                    float amt = (depthAdjust - i) / (float)depthAdjust;
                    rightRigidbodies[i].AddForce(Vector3.up * Time.fixedDeltaTime * diff * moveForce * amt);
                    rightRigidbodies[i].AddRelativeForce(Vector3.forward * Time.fixedDeltaTime * diff * moveForce * amt);
                }
            }
        }
    }
}
