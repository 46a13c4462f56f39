/*
 * Fires camera-shake animator triggers: HeadCollision sets the vertical trigger and SideCollision
 * the horizontal one, using hashes cached once in fields. Start fills a missing animator from this
 * GameObject, and both calls do nothing while none is set.
 */
using UnityEngine;

public class CameraAnimator : MonoBehaviour
{
    public Animator animator;
    private readonly int shakeHorizontal = Animator.StringToHash("ShakeHorizontal");
    private readonly int shakeVertical = Animator.StringToHash("ShakeVertical");

    void Start()
    {
        if (!animator)
        {
            animator = GetComponent<Animator>();
        }
    }

    public void HeadCollision()
    {
        if (!animator)
        {
            return;
        }

        animator.SetTrigger(shakeVertical);
    }
    public void SideCollision()
    {
        if (!animator)
        {
            return;
        }

        animator.SetTrigger(shakeHorizontal);
    }
}
