/*
 * Walks an animal sideways and removes it after its lifespan. Hard mode doubles its speed from 1.5
 * to 3.
 */
using UnityEngine;

public class Animal : MonoBehaviour {
    public float animationSpeed = 1f;
    private float spawnTime;
    private float speed = 1.5f;
    private float lifeSpan = 13f;

    private void Start() {
        spawnTime = Time.time;
        // Hard mode also forces the walk animation back to normal speed, overriding any inspector
        // value.
        if(Mibelia.MibevikData.Instance.elderHardMode) {
            speed = 3f;
            animationSpeed = 1f;
        }
        GetComponent<Animation>()["walk_1"].speed = animationSpeed;
    }

    private void Update() {
        transform.Translate(-transform.right * speed * Time.deltaTime);
        // With a 13 second lifespan, an animal spawned at time 20 is destroyed on the first frame
        // after time 33.
        if(Time.time > spawnTime + lifeSpan) {
            Destroy(gameObject);
        }
    }
}
