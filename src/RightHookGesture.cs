/*
 * Builds a decaying score from leftward (negative x) right-hand motion and returns it as progress,
 * so a fast sweep raises it and it drains by 10 per second otherwise.
 */
using TMPro;
using UnityEngine;

public class RightHookGesture : GenericGesture
{
    public TextMeshProUGUI debugText;

    private Vector3 previousHandPos;
    private float movementReduction = 10f;
    private float movementMultiplier = 8f;
    private float movement = 0f;

    public string Name { get { return "righthook"; } }

    public float GetProgress(GenericPoseData pose)
    {
        Vector2 handPos = pose.joints[(int)Joints.RightHand].position.ToVector2();
        // Decay comes first and is floored at zero. Then 8 times the drop in x since the last call
        // is added; rightward motion adds nothing.
        movement = Mathf.Max(movement - movementReduction * Time.deltaTime, 0);
        movement += Mathf.Max(previousHandPos.x - handPos.x, 0) * movementMultiplier;
        // The stored position starts at the origin, so the first call measures from there.
        previousHandPos = handPos;
       
        if(debugText)
        {
            debugText.text = movement.ToString();
        }
        
        return movement;
    }
}
