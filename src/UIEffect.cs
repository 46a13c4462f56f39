/*
 * Base for short-lived UI effects: when enabled with a non-zero duration, it starts a coroutine
 * that deactivates the object after that many real-time seconds, so Time.timeScale does not affect
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIEffect : MonoBehaviour
{
    public float duration = 0.5f;
    public float intensity = 1f;

    void OnEnable()
    {
        if (duration != 0)
        {
            DisableSelfAfterSec(duration);
        }
    }

    public void DisableSelfAfterSec(float seconds)
    {
        StartCoroutine(DisableSelfAfterSecCoroutine(seconds));
    }

    IEnumerator DisableSelfAfterSecCoroutine(float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);
        gameObject.SetActive(false);
    }
}
