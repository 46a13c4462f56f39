/*
 * The hook gesture's decaying accumulator, mirrored. Rightward right-hand motion adds 8 times its
 * size, and the score loses 10 per second, floored at zero.
 */
using TMPro;
using UnityEngine;

public class RightOutwardSwing : GenericGesture
{
    public TextMeshProUGUI debugText;

    private Vector3 previousHandPos;
    private float movementReduction = 10f;
    private float movementMultiplier = 8f;
    private float movement = 0f;

    public string Name { get { return "rightoutwardswing"; } }

    public float GetProgress(GenericPoseData pose)
    {
        Vector2 handPos = pose.joints[(int)Joints.RightHand].position.ToVector2();
        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0);
        // A rightward step of 0.05 adds 0.4; a leftward step adds nothing.
        movement += Mathf.Max(handPos.x - previousHandPos.x, 0) * movementMultiplier;
        previousHandPos = handPos;
       
        if(debugText)
        {
            debugText.text = movement.ToString();
        }
        
        return movement;
    }
}
