/*
 * Scores upward right-hand motion as a decaying accumulator. The score is cleared while leftward
 * hook motion builds, and it is reported only while the hand is above a point 0.1 below the
 * spine-shoulder joint.
 */
using TMPro;
using UnityEngine;

public class RightJabGesture : GenericGesture
{
    public TextMeshProUGUI debugText;

    private Vector3 previousHandPos;
    private float movementReduction = 10f;
    private float movementMultiplier = 8f;
    private float movement = 0f;

    private float hookMovementReduction = 10f;
    private float hookMovementMultiplier = 8f;
    private float hookMovement = 0f;

    public string Name { get { return "rightjab"; } }

    public float GetProgress(GenericPoseData pose)
    {
        Vector2 handPos = pose.joints[(int)Joints.RightHand].position.ToVector2();
        Vector2 neckPos = pose.joints[(int)Joints.SpineShoulder].position.ToVector2();

        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0);
        movement += Mathf.Max(handPos.y - previousHandPos.y, 0) * movementMultiplier;

        hookMovement = Mathf.Max(hookMovement - hookMovementReduction * Time.deltaTime, 0);
        hookMovement += Mathf.Max(previousHandPos.x - handPos.x, 0) * hookMovementMultiplier;

        // A hook score above 0.5, for example a 0.0625 leftward step times 8, clears the jab score
        // on this call.
        if(hookMovement > 0.5f)
        {
            movement = 0;
        }

        previousHandPos = handPos;
       
        if(debugText)
        {
            debugText.text = movement.ToString();
        }
        
        // Below that height the score keeps accumulating, but 0 is returned.
        if(handPos.y > neckPos.y - 0.1f) return movement;

        return 0f;
    }
}
