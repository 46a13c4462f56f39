using Dreamteck.Splines;
using UnityEngine;
using Mibelia;

/// <summary>
/// Moves the camera next to the player, moving at the same speed and keeping the same distance. Needs a SplineFollow and SplineComputer to move along.
/// </summary>
public class CameraFollow : MonoBehaviour
{

    public SplineFollower follower;
    public GameObject player;
    public SplineFollower playerFollower;
    public PlayerController playerController;

    public float playerDistance = 1f;
    private readonly float targetDistance;

    /// <summary>
    /// Until all four references are set, each frame searches for them again and does nothing else.
    /// </summary>
    void Update()
    {
        if (!player || !follower || !playerFollower || !playerController)
        {
            player = GameObject.FindWithTag("Player");
            follower = GetComponent<SplineFollower>();
            playerFollower = player.GetComponent<SplineFollower>();
            playerController = player.GetComponent<PlayerController>();
            return;
        }

        // Matching the player's speed keeps the gap on the spline steady. playerDistance is that
        // gap as a difference of spline percents.
        follower.followSpeed = playerFollower.followSpeed;
        playerDistance = (float)(playerFollower.clampedPercent - follower.clampedPercent);

        float playerDistanceDifference = Mathf.Abs(playerDistance - targetDistance);

        // While falling, the spline stops setting the height, and the camera copies the player's y
        // instead.
        if (playerController.falling)
        {
            follower.motion.applyPositionY = false;
            Vector3 newPos = transform.position;
            newPos.y = player.transform.position.y;
            transform.position = newPos;
        }
        else
        {
            follower.motion.applyPositionY = true;
        }
    }
}
