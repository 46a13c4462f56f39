/*
 * Same camera-rig logic as the first course, but for ball2 and hole2, driven by
 * MinigolfCollisionCheck2's switchcamangle flag. In hole mode, the rig sits only 1 unit behind the
 * ball and 3 units up. The camera is kept at a height of at least 2.08.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mibelia
{
    public class MinigolfCameraFollow2 : MonoBehaviour
    {
        public MinigolfMinigame minigolfminigame;
        public MinigolfCollisionCheck2 collisioncheck;
        public Camera cam;


        private Vector3 initaloffset;
        private Vector3 camposition;
        void Start()
        {
            initaloffset = transform.position - minigolfminigame.ball2.transform.position;
        }

        // Update is called once per frame
        void Update()
        {
            if (!collisioncheck.switchcamangle)
            {
                camposition = minigolfminigame.ball2.transform.position + initaloffset;
                transform.position = camposition;

            }

            if (collisioncheck.switchcamangle)
            {
                Vector3 getArea = (minigolfminigame.ball2.transform.position - minigolfminigame.hole2.transform.position);
                // Offset of 1 unit, not 3. For a ball at (2,0,0) and a hole at the origin, the rig
                // ends at (3,3,0). If the ball sits on the hole, the normalized vector is zero and
                // the rig goes straight above it.
                camposition = minigolfminigame.ball2.transform.position + (getArea.normalized);
                camposition += (Vector3.up * 3);
                transform.position = camposition;
                cam.transform.LookAt(minigolfminigame.ball2.transform.position);

            }

            // Applied after both branches, so it also raises the camera in hole mode when the ball
            // is low.
            if (cam.transform.position.y <= 2.08f)
            {
                Vector3 newpos = cam.transform.position;
                newpos.y = 2.08f;
                cam.transform.position = newpos;
            }

        }
    }

}
