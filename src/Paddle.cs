/*
 * Positions a paddle between the two hands and aims it along the line from the left hand to the
 * right hand. It also flags each blade tip as in the water when the tip is below the parent's
 * height.
 */
using UnityEngine;

public class Paddle : MonoBehaviour {
    public Transform leftHand;
    public Transform rightHand;
    public Transform tipRight;
    public Transform tipLeft;
    public bool rightInWater = false;
    public bool leftInWater = false;
    public float smoothFactor = 8f;

    private void Start() {
    }

    private void Update() {
        Vector3 position = (leftHand.position + rightHand.position) * 0.5f;
        Quaternion rotation = Quaternion.LookRotation(rightHand.position - leftHand.position);
        // Smoothing uses deltaTime times smoothFactor as the blend amount. At 60 frames per second
        // with the default of 8, the paddle covers about 13 percent of the remaining gap each
        // frame.
        transform.position = Vector3.Lerp(transform.position, position, Time.deltaTime * smoothFactor);
        transform.rotation = Quaternion.Lerp(transform.rotation, rotation, Time.deltaTime * smoothFactor);


        if(tipRight) {
            
            // The parent's y position serves as the water line, so this component needs a parent.
            if(tipRight.position.y < transform.parent.position.y) {
                rightInWater = true;
            } else {
                rightInWater = false;
            }
        }

        if(tipLeft) {
            
            if(tipLeft.position.y < transform.parent.position.y) {
                leftInWater = true;
            } else {
                leftInWater = false;
            }
        }
    }
}
