using UnityEngine;

/// <summary>
/// Moves the player along its forward direction when a sphere cast from this object, aimed along
/// that direction, hits something closer than moveDistance.
/// </summary>
public class CameraCollisionFix: MonoBehaviour
{
    public Transform player;
    public float moveDistance = 0.1f;
    public float castRadius = 0.1f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void FixedUpdate()
    {
        Vector3 direction = player.forward;
        RaycastHit rayCollisionHit;
        if (Physics.SphereCast(transform.position, castRadius, direction, out rayCollisionHit))
        {
            float distanceFromRay = Vector3.Distance(transform.position, rayCollisionHit.point);
            if (distanceFromRay < moveDistance)
            {
                // The shift equals the shortfall; for example, a hit 0.04 away with moveDistance
                // 0.1 moves the player 0.06.
                player.position += direction * (moveDistance - distanceFromRay);
            }
        }
    }
}
