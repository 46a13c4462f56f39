/*
 * Fires the Animator trigger named "trigger" each time W is pressed down.
 */
using UnityEngine;

public class TestAnimation : MonoBehaviour
{
    public Animator animator;
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.W)) {animationn();}

    }
    void animationn()
    {
        animator.SetTrigger("trigger");
    }
}
