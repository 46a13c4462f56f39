/*
 * Detects a fast leftward right-hand swipe by comparing the current x with a reference position
 * taken from a 0.2-second window of timestamped samples.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One timestamped sample of a single coordinate.
/// </summary>
struct HistoryPoint
{
    public float position;
    public float time;

    public HistoryPoint(float position, float time)
    {
        this.position = position;
        this.time = time;
    }
}

public class SwipeLeftGesture : GenericGesture
{
    private float swipeMaxTime = 0.2f;
    private float sensitivity = 2f;

    public string Name { get { return "swipeLeft"; } }

    private Queue<HistoryPoint> rightHandXHistory = new Queue<HistoryPoint>();

    private float swipeStartTime;
    private float rightHandLastX;

    public float GetProgress(GenericPoseData pose)
    {
        float rightHandX = pose.joints[(int)Joints.RightHand].position.x;

        // remove old points
        while (rightHandXHistory.Count > 0 && rightHandXHistory.Peek().time < Time.unscaledTime - swipeMaxTime) {
            // The last sample dequeued here is the newest one older than the window, and it
            // becomes the reference; until a sample ages out, the reference stays 0.
            rightHandLastX = rightHandXHistory.Dequeue().position;
        }

        rightHandXHistory.Enqueue(new HistoryPoint(rightHandX, Time.unscaledTime));

        // With sensitivity 2, x falling more than 0.5 below the reference returns 1.
        if ((rightHandX - rightHandLastX) * sensitivity < -1f)
        {
            return 1f;
        }

        return 0f;
    }
}
