using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Shoot objects after a certain amount of time
    /// Can spawn different objects with collision colliders and normal colliders
    /// </summary>
    public class ObjectCannon : MonoBehaviour
    {
        /// <summary>
        /// enabled here hides MonoBehaviour.enabled; it gates shooting only and does not stop
        /// Update.
        /// </summary>
        [Header("Shooting options")]
        // Whether to shoot objects
        public bool enabled = true;

        public float shootForce = 15f;
        public float maxDir = 30f;

        // Whether to shoot objects with random orientation
        public bool randomObjectOrientation = true;

        [Header("Bullet options")]
        public GameObject[] bulletPrefabs;
        public bool isPhysicalObject = false;

        // Keep track of remaining bullets to shoot
        private int objectsToShoot;

        // Start is called before the first frame update
        void Start()
        {
            objectsToShoot = 0;
        }

        // Update is called once per frame
        void FixedUpdate()
        {
            // At most one bullet is fired per physics step, so a queued batch leaves over several
            // steps.
            Shoot();
        }

        private void Update()
        {
            // Testing purposes
            if (Input.GetKeyDown(KeyCode.Space))
            {
                objectsToShoot++;
            }
        }

        /// <summary>
        /// Decides later spawning of objects
        /// </summary>
        /// <param name="bulletsAmount">Amount of bullets to shoot</param>
        public void ShootObjects(int bulletsAmount)
        {
            objectsToShoot += bulletsAmount;
        }

        /// <summary>
        /// Spawn objects if there are bullets left to shoot
        /// Give bullets some direction and angular velocity
        /// </summary>
        private void Shoot()
        {
            if (objectsToShoot > 0 && enabled)
            {
                // Instantiate bullet
                GameObject currentBullet = InstantiateBullet(bulletPrefabs[Random.Range(0, bulletPrefabs.Length)]);

                // Randomize rotation of the cannon
                float randomX = Random.Range(-maxDir, maxDir);
                float randomY = Random.Range(-maxDir, maxDir);
                float randomZ = Random.Range(-maxDir, maxDir);
                // The cannon's forward direction is tilted by up to maxDir degrees on each axis.
                Vector3 randomRot = Quaternion.Euler(randomX, randomY, randomZ) * gameObject.transform.forward;

                // Keep bullet moving in the same direction that player is moving
                Vector3 playerMovement = Vector3.zero;
                if (gameObject.GetComponentInParent<Rigidbody>())
                {
                    var playerController = gameObject.GetComponentInParent<Rigidbody>().gameObject;
                    // This assumes a SplineFollower exists wherever a Rigidbody parent does;
                    // otherwise accessing followSpeed throws.
                    float splineFollowSpeed = gameObject.GetComponentInParent<Dreamteck.Splines.SplineFollower>().followSpeed;
                    // Adds 1.1 times the follow speed along the bullet's forward direction,
                    // rotated by the rigidbody owner, so bullets keep pace with the moving player.
                    playerMovement = playerController.transform.rotation * currentBullet.transform.forward * splineFollowSpeed * 1.1f;
                }

                // Apply forces
                currentBullet.GetComponent<Rigidbody>().AddForce(randomRot * shootForce + playerMovement, ForceMode.Impulse);

                // Give it some random angular velocity
                randomX = Random.Range(-maxDir, maxDir);
                randomY = Random.Range(-maxDir, maxDir);
                randomZ = Random.Range(-maxDir, maxDir);
                Vector3 randomAngVel = Quaternion.Euler(randomX, randomY, randomZ) * currentBullet.transform.forward;
                // The spin axis is randomised, and the negative scale makes it spin at 50 rad/s
                // around it, subject to the rigidbody's max angular velocity.
                currentBullet.GetComponent<Rigidbody>().angularVelocity = randomAngVel * -50f;

                // Bullets have been shot
                objectsToShoot--;
            }
        }


        /// <summary>
        /// Spawns a random object from a prefab list
        /// </summary>
        /// <param name="prefab">prefab of the object that needs to be spawned</param>
        /// <returns></returns>
        private GameObject InstantiateBullet(GameObject prefab)
        {
            GameObject currentBullet = GameObject.Instantiate(prefab);
            // Clearing the tag means a spawned copy no longer matches any tag checks the prefab
            // satisfies.
            currentBullet.tag = "Untagged";

            // Spawn at cannon tip
            currentBullet.transform.position = gameObject.transform.position;

            // Apply random rotation to the bullet
            if (randomObjectOrientation)
            {
                float randomX = Random.Range(-maxDir, maxDir);
                float randomY = Random.Range(-maxDir, maxDir);
                float randomZ = Random.Range(-maxDir, maxDir);
                currentBullet.transform.rotation = Quaternion.Euler(randomX, randomY, randomZ);
            }

            Rigidbody body = currentBullet.GetComponent<Rigidbody>();
            body.useGravity = true;
            body.constraints = RigidbodyConstraints.None;

            if (!isPhysicalObject)
            {
                // Disable sphere collider so that other objects can push it
                if (currentBullet.GetComponentInChildren<SphereCollider>())
                {
                    // Making the sphere a trigger means it no longer collides physically.
                    currentBullet.GetComponentInChildren<SphereCollider>().isTrigger = true;
                }
            }

            if (currentBullet.GetComponent<Gem>())
            {
                // Cannon-fired gems are kept instead of being removed after a delay.
                currentBullet.GetComponent<Gem>().destroyAfterAWhile = false;
            }

            // Return the instantiated object for randomization purposes
            return currentBullet;
        }
    }
}
