/*
 * Reports where a thrown dart lands to the DartThrowMinigame in the scene, at most once per dart.
 * A hit on an Obstacle-tagged object counts only if one of its contacts belongs to the tip
 * collider. In that case the dart is frozen and its distance from the target's position in the XY
 * plane is sent along with the contact point. A hit on a Warning-tagged object reports a miss
 * instead.
 */
using UnityEngine;

namespace Mibelia
{
    public class DartThrowDart : MonoBehaviour
    {
        public Collider tipCollider;
        public Collider bounceCollider;

        private bool distanceSent = false;

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.transform.CompareTag("Obstacle"))
            {
                if (!distanceSent)
                {
                    // Dart successfully stuck to wall

                    // obtain collider contact point
                    ContactPoint[] points = new ContactPoint[collision.contactCount];
                    // GetContacts fills the array, sized to contactCount, and returns how many
                    // entries it wrote; the loop uses that count.
                    int pointsAmt = collision.GetContacts(points);

                    Vector3 point = Vector3.zero;

                    bool found = false;

                    for (int i = 0; i < pointsAmt; i++)
                    {
                        ContactPoint p = points[i];

                        if (p.thisCollider == tipCollider)
                        {
                            found = true;
                            point = p.point;
                            break;
                        }
                    }

                    // Without a tip contact, such as when only the bounce collider touched,
                    // nothing is reported and the dart keeps moving, so a later tip hit can still
                    // count.
                    if (found)
                    {
                        GetComponent<Rigidbody>().isKinematic = true;

                        // z is dropped from both positions, so depth does not affect the distance:
                        // a dart at (0.3, 0.4, 5) and a wall at (0, 0, 10) give 0.5.
                        Vector3 wallPosition = collision.transform.position;
                        wallPosition.z = 0;
                        Vector3 dartPosition = transform.position;
                        dartPosition.z = 0;

                        DartThrowMinigame dartThrow = FindObjectOfType<DartThrowMinigame>();

                        if (dartThrow != null)
                        {
                            dartThrow.DartHitDistance((dartPosition - wallPosition).magnitude, point);
                        }

                        distanceSent = true;
                    }
                }
            }

            if (collision.transform.CompareTag("Warning"))
            {
                if (!distanceSent)
                {
                    // Dart missed, but still hit the wall collider covering the rest of the cave
                    DartThrowMinigame dartThrow = FindObjectOfType<DartThrowMinigame>();

                    if (dartThrow != null)
                    {
                        dartThrow.DartMiss();
                    }

                    distanceSent = true;
                }
            }
        }
    }
}
