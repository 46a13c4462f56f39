/*
 * Moves a camera rig after the first-course ball. Until MinigolfCollisionCheck sets
 * switchcamangle, the rig keeps the offset from the ball that it had at Start. After that, it sits
 * 3 units behind the ball, on the line from the hole through the ball, and 3 units up, with the
 * camera looking at the ball. Every frame, the camera is kept at a height of at least 2.08.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mibelia
{
    public class MinigolfCameraFollow : MonoBehaviour
    {
        public MinigolfMinigame minigolfminigame;
        public MinigolfCollisionCheck collisioncheck;
        public Camera cam;


        private Vector3 initaloffset;
        private Vector3 camposition;
        void Start()
        {
            // The offset is captured once, so placing the rig in the editor defines the follow
            // distance for the whole round.
            initaloffset = transform.position - minigolfminigame.ball.transform.position;
        }

        // Update is called once per frame
        void Update()
        {
            if (!collisioncheck.switchcamangle)
            {
                camposition = minigolfminigame.ball.transform.position + initaloffset;
                transform.position = camposition;

            }


            if (collisioncheck.switchcamangle) {
                // Direction from hole to ball. For a ball at (0,0,5) and a hole at (0,0,0), the
                // rig goes to (0,0,8) and then to (0,3,8).
                Vector3 getArea = (minigolfminigame.ball.transform.position - minigolfminigame.hole.transform.position);
                camposition = minigolfminigame.ball.transform.position + (getArea.normalized * 3);
                camposition += (Vector3.up * 3);
                transform.position = camposition;
                cam.transform.LookAt(minigolfminigame.ball.transform.position);

            }

           // The clamp acts on cam, not on this transform, and runs after either branch, so it
           // overrides any lower height they produced.
           if (cam.transform.position.y <= 2.08f)
            {
                Vector3 newpos = cam.transform.position;
                newpos.y = 2.08f;
                cam.transform.position = newpos;
            }

        }
    }

}
