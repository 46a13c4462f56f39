/*
 * Makes a target pulse, scaling it by plus or minus five percent around scaleMultiplier. For
 * example, a multiplier of 2 swings between 1.9 and 2.1.
 */
using UnityEngine;

public class BoxingTarget : MonoBehaviour {
    public float scaleMultiplier = 1f;
    private float scale = 1f;

    private void Update() {
        scale = (1f + Mathf.Sin(Time.time * 10f) * 0.05f) * scaleMultiplier;
        transform.localScale = new Vector3(scale, scale, scale);
    }
}
