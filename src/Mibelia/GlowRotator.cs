using UnityEngine;

namespace Mibelia {
    public class GlowRotator : MonoBehaviour {
        public float rotationSpeed = 15;

        //optional, rotate towards player
        public Transform player;
        public bool facePlayer;

        // Use this for initialization
        void Start () {
		}
		
		// Update is called once per frame
		void Update () {
            if (player && facePlayer)
            {
                // The player position is used as a direction, not as a target point relative to
                // this object.
                Vector3 targetDir = Vector3.RotateTowards(transform.forward, player.position, 1f, 0.0f);
                transform.rotation = Quaternion.LookRotation(targetDir);
            }
            // Spins about local z at rotationSpeed degrees per second.
            transform.Rotate(new Vector3(0, 0, Time.deltaTime* rotationSpeed), Space.Self);
        }
    }
}
