/*
 * Plays the game-over popup. On enable it grows scaleTransform from a tiny scale to full size,
 * holds it for waitDuration seconds, then resets it to the tiny scale and deactivates itself.
 * Meanwhile a coroutine switches on the death particle objects one at a time. When none are
 * assigned, the particles are taken from the UIController instance's canvas particles. All of them
 * are switched off on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UIGameOver : MonoBehaviour
{
    public TextMeshProUGUI text;
    public Transform scaleTransform;
    public float scaleSpeed = 3;
    public float waitDuration = 1.6f;
    public GameObject[] deathParticles;
    private readonly float deathParticleDelay = 0.2f;

    private bool growing = false;
    private bool waiting = false;
    private float scale = 1;
    private float timeStamp;

    private void OnEnable()
    {
        if (deathParticles == null || deathParticles.Length == 0)
        {
            deathParticles = Mibelia.UIController.instance.canvasParticles?.gameOverParticles;
        }
        scale = 0.0001f;
        growing = true;
        scaleTransform.localScale = new Vector3(scale, scale, scale);

        if (deathParticles != null && deathParticles.Length > 0)
        {
            StartCoroutine(DeathParticles());
        }
    }

    private void OnDisable()
    {
        if (deathParticles != null)
        {
            foreach (GameObject particle in deathParticles)
            {
                particle.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (growing)
        {
            // Uses scaled time, so the popup freezes while Time.timeScale is 0. With scaleSpeed 3
            // it reaches full size in about a third of a second.
            scale += Time.deltaTime * scaleSpeed;
            if (scale > 1)
            {
                scale = 1;
                growing = false;
                waiting = true;
                timeStamp = Time.time;
            }
            scaleTransform.localScale = new Vector3(scale, scale, scale);
        }
        else if (waiting && (Time.time > timeStamp + waitDuration))
        {
            waiting = false;
            scaleTransform.localScale = new Vector3(0.0001f, 0.0001f, 0.0001f);
            gameObject.SetActive(false);
        }
    }

    public void SetText(string text)
    {
        this.text.text = text;
    }

    IEnumerator DeathParticles()
    {
        for (int i = 0; i < deathParticles.Length; i++)
        {
            deathParticles[i].SetActive(true);
            // Each particle object is enabled 0.2 s after the previous one.
            yield return new WaitForSeconds(deathParticleDelay);
        }
    }
}
