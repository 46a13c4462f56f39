/*
 * Tilts a surfboard child around z when its collider overlaps one of the colliders given to
 * SetColliders. Update does nothing until the board has a Collider and SetColliders has supplied a
 * non-empty array. Each frame it first changes zrotation from the overlap found on the previous
 * frame and applies it as the board's local rotation. Then it scans checkColliders again for the
 * next frame. An overlapping collider with a higher z than this object tilts the board toward plus
 * or minus maxRotation, by the sign of its parent's local z. Otherwise the board returns to level
 * at twice turnSpeed.
 */
using UnityEngine;
namespace Mibelia
{
    public class Surfboard : MonoBehaviour
    {

        public GameObject surfboard; //just need reference to rotate the board sideways when obstuction is detected
        Collider surfboardCollider;
        public float turnSpeed = 1f;
        public float maxRotation = 45f;
        Collider[] checkColliders;
        Collider intersectionCollider;
        bool intersecting = false;
        float zrotation = 0f;

        // Start is called before the first frame update
        void Start()
        {
            surfboardCollider = surfboard.GetComponent<Collider>();

        }

        // Update is called once per frame
        void Update()
        {
            if (!surfboardCollider)
            {
                return;
            }

            if (checkColliders == null || checkColliders.Length == 0)
            {
                return;
            }

            if (intersecting)
            {
                if (intersectionCollider != null)
                {
                    if ((intersectionCollider.transform.position.z - transform.position.z) > 0) //if intersection above player
                    {
                        if (intersectionCollider.transform.parent.transform.localPosition.z > 0) //barrier on board left
                        {
                            // Degrees per second: at turnSpeed 1, reaching 45 takes 45 s. The
                            // limit is checked before adding, so the angle can pass maxRotation by
                            // up to one frame's step.
                            if (zrotation < maxRotation)
                                zrotation += Time.deltaTime * turnSpeed;
                        }
                        else //barrier on board right
                        {
                            if (zrotation > -maxRotation)
                                zrotation -= Time.deltaTime * turnSpeed;
                        }
                    }
                    else
                    {
                        // Returning to level runs at double speed and stops at 0. For example,
                        // from -0.01 with a 0.02 s step and turnSpeed 1, adding 0.04 gives +0.03,
                        // which is set to 0.
                        if (zrotation < 0f) //if tilted left
                        {
                            zrotation += Time.deltaTime * turnSpeed * 2;
                            if (zrotation > 0) //go back to zero
                            {
                                zrotation = 0f;
                            }
                        }
                        else if (zrotation > 0f)
                        {
                            zrotation -= Time.deltaTime * turnSpeed * 2;
                            if (zrotation < 0) //go back to zero
                            {
                                zrotation = 0f;
                            }
                        }
                    }
                }
                else
                {
                    if (zrotation < 0f) //if tilted left
                    {
                        zrotation += Time.deltaTime * turnSpeed * 2;
                        if (zrotation > 0) //go back to zero
                        {
                            zrotation = 0f;
                        }
                    }
                    else if (zrotation > 0f)
                    {
                        zrotation -= Time.deltaTime * turnSpeed * 2;
                        if (zrotation < 0) //go back to zero
                        {
                            zrotation = 0f;
                        }
                    }
                }
            }
            else
            {
                if (zrotation < 0f) //if tilted left
                {
                    zrotation += Time.deltaTime * turnSpeed * 2;
                    if (zrotation > 0) //go back to zero
                    {
                        zrotation = 0f;
                    }
                }
                else if (zrotation > 0f)
                {
                    zrotation -= Time.deltaTime * turnSpeed * 2;
                    if (zrotation < 0) //go back to zero
                    {
                        zrotation = 0f;
                    }
                }
            }
            
            // The rotation is applied before this frame's overlap scan, so the tilt reacts one
            // frame late.
            surfboard.transform.localRotation = Quaternion.Euler(0f, 0f, zrotation);

            // Returns on the first overlap, so only the earliest overlapping collider in the array
            // is tracked. When none overlap, intersecting ends false and the old
            // intersectionCollider is kept but not read. Bounds.Intersects compares axis-aligned
            // boxes.
            foreach (Collider col in checkColliders)
            {
                intersecting = false;
                if (surfboardCollider.bounds.Intersects(col.bounds))
                {
                    intersectionCollider = col;
                    intersecting = true;
                    return;
                }
            }
        }
        
        public void SetColliders(Collider[] colliders){
            // Keeps the caller's array reference rather than a copy, so later changes to that
            // array change what is scanned.
            checkColliders = colliders;
        }
    }
}
