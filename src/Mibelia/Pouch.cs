/*
 * Spawns collectable prefabs one at a time from this object's position. DropObjects only adds to a
 * pending count, and FixedUpdate spawns at most one object per physics step once dropTimeRate
 * seconds have passed since the last spawn. Each object gets a random prefab, orientation and
 * spin, plus gravity. It also gets an impulse along this object's up axis, tilted by up to
 * maxAngle per axis, plus an estimate of the carrying vehicle's forward motion. Setting DropTest
 * in the inspector queues testGemsAmount objects on the next frame.
 */
using System;
using UnityEngine;

namespace Mibelia{

    public class Pouch : MonoBehaviour{

        [Header("Runtime test gem drop")]
        public bool DropTest = false;
        public int testGemsAmount = 5;

        [Header("Collectable object options")]
        public GameObject[] collectablePrefabs;
        public float shootForce = 15f;
        public bool arePhysicsObjects = false;
        public bool randomObjectOrientation = true;
        public float maxAngle = 30f;

        public float dropTimeRate = 0.1f;

        [Space]
        [Header("Dropping options (shoots along Y-axis)")]
        public GameObject parent;
        public int remainingObjToShoot;

        float lastDropTime = 0;
        
        void Start(){
            // Zeroing here discards any drop requested before Start ran.
            remainingObjToShoot = 0;

            if (parent){
                gameObject.transform.parent = parent.transform;
            }
        }

        void FixedUpdate(){
            UpdateShooting();
        }

        void Update(){
            if (DropTest){
                DropObjects(testGemsAmount);
                DropTest = false;
            }
        }

        public void DropObjects(int objectsAmount){
            remainingObjToShoot += objectsAmount;
        }

        void UpdateShooting(){
            // Because the comparison with Time.time is strict, spawns are more than dropTimeRate
            // apart and rounded up to physics steps. With 0.1 and five queued objects, the five
            // spawns span at least 0.4 s.
            var next = lastDropTime + dropTimeRate;

            if (remainingObjToShoot > 0){
                if (next < Time.time){
                    // Each prefab must carry a Rigidbody, since both this method and
                    // InstantiateBullet use it.
                    int randomI = UnityEngine.Random.Range(0, collectablePrefabs.Length);
                    GameObject prefab = collectablePrefabs[randomI];
                    GameObject obj = InstantiateBullet(prefab, arePhysicsObjects);


                    #region Physics drop
                    float randomX = UnityEngine.Random.Range(-maxAngle, maxAngle);
                    float randomY = UnityEngine.Random.Range(-maxAngle, maxAngle);
                    float randomZ = UnityEngine.Random.Range(-maxAngle, maxAngle);

                    Vector3 randomDirection = Quaternion.Euler(randomX, randomY, randomZ) * gameObject.transform.up;
                    Vector3 followerRelativeVelocity = Vector3.zero;

                    // GetComponentInParent also checks this object. The object holding that
                    // Rigidbody must have a SplineFollower, whose followSpeed, scaled by 1.1, sets
                    // the added forward velocity.
                    if (gameObject.GetComponentInParent<Rigidbody>()){
                        GameObject vehicleGo = gameObject.GetComponentInParent<Rigidbody>().gameObject;
                        float dropZVelocity = vehicleGo.GetComponent<Dreamteck.Splines.SplineFollower>().followSpeed;

                        ///Z velocity is not directly added to the Rigidbody as it would alter the speed significantly, instead the object instantiation position is further away in
                        ///the Z direction and only an estimate of the relative X&Z velocity is then used to give it less of an "artificial" look when follower moves at higher speeds.
                        ///Vertical velocity is not taken into account.
                        followerRelativeVelocity = (vehicleGo.transform.rotation * obj.transform.forward * dropZVelocity) * 1.1f;
                    }

                    obj.GetComponent<Rigidbody>().AddForce(randomDirection * shootForce + followerRelativeVelocity, ForceMode.Impulse);

                    #endregion

                    #region Angular velocity

                    randomX = UnityEngine.Random.Range(-maxAngle, maxAngle);
                    randomY = UnityEngine.Random.Range(-maxAngle, maxAngle);
                    randomZ = UnityEngine.Random.Range(-maxAngle, maxAngle);
                    Vector3 torqueDirection = Quaternion.Euler(randomX, randomY, randomZ) * obj.transform.forward;

                    // The spin axis is the object's forward axis tilted randomly by up to maxAngle
                    // per axis, with magnitude 50 rad/s in the reversed direction.
                    obj.GetComponent<Rigidbody>().angularVelocity = torqueDirection * (-50);

                    #endregion

                    remainingObjToShoot--;
                    lastDropTime = Time.time;
                }
            }
        }

        GameObject InstantiateBullet(GameObject prefab, bool arePhysicsObjects){
            GameObject obj;
            obj = Instantiate(prefab);
            obj.tag = "Untagged";
            obj.transform.position = gameObject.transform.position;

            if (randomObjectOrientation){
                float randomX = UnityEngine.Random.Range(-maxAngle, maxAngle);
                float randomY = UnityEngine.Random.Range(-maxAngle, maxAngle);
                float randomZ = UnityEngine.Random.Range(-maxAngle, maxAngle);
                obj.transform.rotation = Quaternion.Euler(randomX, randomY, randomZ);
            }

            Rigidbody rigidbody = obj.GetComponent<Rigidbody>();
            rigidbody.useGravity = true;
            // Gravity and free constraints are forced on regardless of the prefab's settings, so
            // every drop falls and tumbles.
            rigidbody.constraints = RigidbodyConstraints.None;

            // In the default ForceMode.Force this acts only during the next physics step, adding a
            // small extra downward push.
            rigidbody.AddForce(Physics.gravity * 0.7f);

            // Unless arePhysicsObjects is set, the first child SphereCollider becomes a trigger,
            // so drops pass through other colliders.
            if (!(arePhysicsObjects) && obj.GetComponentInChildren<SphereCollider>()){
                obj.GetComponentInChildren<SphereCollider>().isTrigger = true;
            }

            if (obj.GetComponent<Gem>()){
                obj.GetComponent<Gem>().destroyAfterAWhile = false;
            }

            return obj;
        }
    }
}
