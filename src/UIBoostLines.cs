/*
 * Spins its RectTransform to a random z angle every physics step, with the inherited intensity
 * scaling the range, until the UIEffect timer deactivates it.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UIBoostLines : UIEffect
{

    private RectTransform rectTtransform;

    void Awake()
    {
        rectTtransform = gameObject.GetComponent<RectTransform>();
        
    }

    void FixedUpdate()
    {
        Quaternion rot = Quaternion.Euler(rectTtransform.rotation.x, rectTtransform.rotation.y, Random.Range(0, 360f*intensity));
        rectTtransform.rotation = rot;
    }
}
