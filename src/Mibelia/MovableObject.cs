using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Object that can be moved by the player using two hands to hold it
    /// Must have colliders on hands with specific tags and colliders on the object
    /// </summary>
    public class MovableObject : MonoBehaviour
    {
        // Info for resetting object after round
        private Vector3 originalPosition;
        /// <summary>
        /// Rotation is stored in world space while position is stored local to the original parent,
        /// so a reset restores the same world orientation whatever the parent's rotation is.
        /// </summary>
        private Quaternion originalRotation;
        private Transform originalParent;

        private Rigidbody rb;

        private Renderer rend;

        /// <summary>
        /// moved is set while the object is held and stays set until it comes to rest after a throw
        /// or is reset; thrown blocks any new pickup until then.
        /// </summary>
        private bool moved;
        private bool thrown;

        // Hands colliding with movable object
        public bool rightHandColliding;
        public bool leftHandColliding;

        private Transform rightHand;
        private Transform leftHand;


        // Movable object on hand points
        private Vector3 pickupPoint;
        private Quaternion pickupRotation;
        private GameObject pickupHandle;

        // Variable waiting time between using two hands and opened hand
        private float latestTwoHandTime;
        /// <summary>
        /// With one hand still touching, a throw waits this long after the last two-hand frame;
        /// with both hands off it waits half as long, 0.1 s.
        /// </summary>
        private float graceTime = 0.2f;

        // Keep track of latest positions when object is moved, used for throwing after charging
        private Queue<Vector3> latestMoves;
        private Vector3 latestPosition;

        // Disable movable object after throwing it after a period of time, just a safeguard
        // Will disable rigidbody when the object goes to sleep after a period of time
        private float releaseTime;
        private readonly float releaseVelocity = 0.05f;
        private readonly float disableDelay = 10.0f;

        private void Start()
        {
            originalPosition = transform.localPosition;
            originalRotation = transform.rotation;
            originalParent = transform.parent;

            rb = GetComponent<Rigidbody>();
            rend = GetComponentInChildren<Renderer>();

            // Holds up to 12 per-physics-step displacements; GetAverageMovementVector needs at
            // least 8 of them before it returns anything other than zero.
            latestMoves = new Queue<Vector3>(12);
            releaseTime = 0f;
        }

        private void Update()
        {
            if (rightHandColliding && leftHandColliding)
            {
                if (!moved)
                {
                    // The colliding flags can be set while the hand references are null, for
                    // example after ResetMovable, so pickup is skipped rather than dereferencing
                    // them.
                    if (!leftHand || !rightHand)
                    {
                        Debug.Log("Movable error, no hands found");
                        return;
                    }

                    // Seeds the first AddMove so the first displacement is measured from the
                    // pickup point and not from the last throw.
                    latestPosition = transform.position;

                    leftHand.GetComponentInParent<PlayerController>()?.OnMovablePickup();

                    pickupPoint = ((leftHand.transform.position + rightHand.transform.position) * 0.5f) - transform.position;
                    pickupRotation = Quaternion.Lerp(leftHand.transform.rotation, rightHand.transform.rotation, 0.5f);

                    // The object is parented to a handle placed midway between the hands, so
                    // moving the handle each frame carries the object and keeps its offset from
                    // the grip.
                    pickupHandle = new GameObject("MovableHandle");
                    pickupHandle.transform.position = (leftHand.transform.position + rightHand.transform.position) * 0.5f;
                    pickupHandle.transform.rotation = pickupRotation;

                    transform.SetParent(pickupHandle.transform);
                }

                if (!thrown)
                {
                    pickupHandle.transform.position = (leftHand.transform.position + rightHand.transform.position) * 0.5f;
                    pickupHandle.transform.rotation = Quaternion.Lerp(leftHand.transform.rotation, rightHand.transform.rotation, 0.5f);

                    moved = true;

                    // Gravity and constraints are reapplied every held frame, so the physics body
                    // never drifts while the handle moves it.
                    rb.useGravity = false;
                    FreezeRigidBody(true);
                    latestTwoHandTime = Time.time;
                }
            }
            else if (rightHandColliding || leftHandColliding)
            {
                if (moved && !thrown)
                {
                    // Release empty hands and hands holding the object throw the object when grace time has passed
                    if (Time.time > latestTwoHandTime + graceTime)
                    {
                        // Before 8 samples have been collected this is a zero vector, so a quick
                        // release just drops the object in place.
                        ThrowMovable(GetAverageMovementVector());
                    }
                }
            }
            else
            {
                if (moved && !thrown)
                {
                    // Both hands have released the object, throw it after a shorter grace time
                    if (Time.time > latestTwoHandTime + graceTime * 0.5f)
                    {
                        ThrowMovable(GetAverageMovementVector());
                    }
                }
            }
        }

        private void FixedUpdate()
        {
            if (thrown)
            {
                // Disable the rigidbody when the object has stopped after throwing it
                if (Time.time > releaseTime + disableDelay)
                {
                    // After disableDelay seconds the body is frozen even if it never slept, but
                    // thrown stays true, so the object cannot be picked up again until
                    // ResetMovable.
                    FreezeRigidBody(true);
                    return;
                }

                // Only a sleeping body returns the object to the pickable state; hand references
                // are cleared so the next pickup needs fresh trigger entries.
                if (rb.IsSleeping())
                {
                    FreezeRigidBody(true);

                    thrown = false;
                    moved = false;

                    rightHandColliding = false;
                    leftHandColliding = false;

                    rightHand = null;
                    leftHand = null;

                    latestMoves.Clear();
                }
            }
            else
            {
                // Samples are taken only while at least one hand still touches, so a two-hand hold
                // that moves fast enough throws the object before it is released.
                if (moved && (rightHandColliding || leftHandColliding))
                {
                    AddMove();

                    Vector3 averageVelocity = GetAverageMovementVector();
                    // If moving faster than release velocity, throw the object
                    if (averageVelocity.magnitude > releaseVelocity)
                    {
                        ThrowMovable(averageVelocity);
                    }
                }
            }
        }

        /// <summary>
        /// Throw the movable object into the direction in the input
        /// </summary>
        /// <param name="velocity">Direction vector for throwing</param>
        private void ThrowMovable(Vector3 velocity)
        {
            Debug.Log("Throw velocity: " + velocity.ToString());

            thrown = true;

            rb.useGravity = true;
            FreezeRigidBody(false);

            transform.SetParent(null);
            // velocity is a per-step displacement averaged over samples; for example 0.06 units
            // per step gives a force of 210.
            rb.AddForce(velocity * 3500f);

            releaseTime = Time.time;

            // The hand is looked up through leftHand, so the drop notification depends on the left
            // hand reference still being set.
            leftHand.GetComponentInParent<PlayerController>()?.OnMovableDrop();
            if (pickupHandle)
            {
                // Destroy the parent object helping with picking the object
                Destroy(pickupHandle);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.transform.CompareTag("HandLeft"))
            {
                leftHandColliding = true;
                leftHand = other.transform;
            }

            if (other.transform.CompareTag("HandRight"))
            {
                rightHandColliding = true;
                rightHand = other.transform;
            }

            // Entering a MovableDrop trigger releases the object with zero force, so it falls
            // under gravity.
            if (other.transform.CompareTag("MovableDrop") && !thrown)
            {
                ThrowMovable(Vector3.zero);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.transform.CompareTag("HandLeft"))
            {
                leftHandColliding = false;
            }

            if (other.transform.CompareTag("HandRight"))
            {
                rightHandColliding = false;
            }
        }

        public bool IsThrown()
        {
            return thrown;
        }

        /// <summary>
        /// Reset movable object to original location, rotation and freeze rigidbody, disable throwing
        /// </summary>
        public void ResetMovable()
        {
            rightHandColliding = false;
            leftHandColliding = false;

            rb.useGravity = true;
            FreezeRigidBody(true);

            rightHand = null;
            leftHand = null;

            latestMoves.Clear();

            transform.SetParent(originalParent);
            // Position is applied after reparenting because it is a local offset relative to
            // originalParent.
            transform.localPosition = originalPosition;
            transform.rotation = originalRotation;

            moved = false;
            thrown = false;

            releaseTime = 0f;

            pickupPoint = Vector3.zero;
        }

        /// <summary>
        /// Either freeze or unfreeze movable object's rigidbody
        /// </summary>
        /// <param name="frozen">Freeze with true, unfreeze with false</param>
        public void FreezeRigidBody(bool frozen)
        {
            if (frozen)
            {
                // Freeze all movement and rotation
                rb.constraints = RigidbodyConstraints.FreezeAll;
            }
            else
            {
                // Reset constraints and let object be moved manually
                rb.constraints = RigidbodyConstraints.None;
            }
        }

        /// <summary>
        /// Add latest movement of the object for calculating momentum when charging
        /// </summary>
        private void AddMove()
        {
            // If queue size limit is met, dequeue the oldest movement vector
            if (latestMoves.Count >= 12)
            {
                // Dropping the oldest sample first keeps the window at 12 moves.
                latestMoves.Dequeue();
            }

            latestMoves.Enqueue(transform.position - latestPosition);

            latestPosition = transform.position;
        }

        /// <summary>
        /// Calculates the average movement vector of the object from the recorded movement vector queue
        /// </summary>
        /// <returns>Average movement vector</returns>
        private Vector3 GetAverageMovementVector()
        {
            Vector3 averageVector = Vector3.zero;

            // Requires 8 samples, which leaves at least 6 after the largest and smallest are
            // removed, so the divisor is never zero.
            if (latestMoves.Count < 8)
            {
                // Not enough samples
                return Vector3.zero;
            }

            Vector3 maxMagnitudeVector = Vector3.zero;
            // Starting the minimum at Vector3.one means a move is counted as the minimum only if
            // it is shorter than about 1.73 units; if none is, Vector3.one is what gets
            // subtracted.
            Vector3 minMagnitudeVector = Vector3.one;

            foreach (Vector3 move in latestMoves)
            {
                // Sum moves
                averageVector += move;

                // Find min and max magnitude vectors
                if (move.magnitude > maxMagnitudeVector.magnitude)
                    maxMagnitudeVector = move;
                if (move.magnitude < minMagnitudeVector.magnitude)
                    minMagnitudeVector = move;
            }

            // Remove min and max vectors
            averageVector -= maxMagnitudeVector;
            averageVector -= minMagnitudeVector;

            // Divide by sample count without min/max sample count
            averageVector /= (latestMoves.Count - 2);

            return averageVector;
        }
    }
}
