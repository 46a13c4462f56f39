/*
 * Runs a scripted frame-rate measurement. After two seconds of real time it switches the idle
 * screen to the game and turns on auto-walk and keyboard input, then waits two more seconds. It
 * then counts frames in Update for thirty seconds of unscaled time and logs frames divided by
 * elapsed seconds. Update also sets the found player's invincible flag on every frame of the run.
 */
using System.Collections;
using UnityEngine;
using Mibelia;

public class Benchmark : MonoBehaviour
{

    private bool countFrames = false;
    private float startTime, endTime;
    private int numFrames;

    private PlayerController player;

    void Start()
    {
        StartCoroutine(StartBenchmarkDelayed());
    }

    // Update is called once per frame
    void Update()
    {
        if (!player)
        {
            player = FindObjectOfType<PlayerController>();
        }

        player.invincible = true;

        // Frames count only while the flag is up between the start and end of the thirty-second
        // window.
        if (countFrames) numFrames++;
    }

    IEnumerator StartBenchmarkDelayed()
    {
        // wait for full loaded scene
        yield return new WaitForSecondsRealtime(2);

        // put player into walking mode
        FindObjectOfType<IdleScreenController>().ChangeToGame();
        FindObjectOfType<PlayerController>().autoWalk = true;
        GenericPoseManager.instance.keyboardEnabled = true;

        // settle down with time
        yield return new WaitForSecondsRealtime(2);

        // start benchmark
        countFrames = true;
        startTime = Time.unscaledTime;
        Debug.Log("Benchmark started.");

        yield return new WaitForSecondsRealtime(30);

        // end benchmark
        countFrames = false;
        endTime = Time.unscaledTime;
        // For example, 1800 counted frames over 30 seconds logs an average of 60.
        Debug.Log("Benchmark completed. Average FPS: " + (numFrames / (endTime - startTime)));
    }

}
