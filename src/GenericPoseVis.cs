/*
 * Shows the current pose as one marker per joint under this object, next to Kinect and PoseNet
 * marker sets. Start creates three markers for each Joints value in enum order. Update moves them
 * to the x, y positions of the matching joints.
 */
using UnityEngine;
using System.Collections.Generic;

public class GenericPoseVis : MonoBehaviour
{
    public GameObject markerPrefab;
    public GameObject kinectMarkerPrefab;
    public GameObject poseNetMarkerPrefab;

    List<GameObject> markers;
    List<GameObject> kinectMarkers;
    List<GameObject> poseNetMarkers;

    // Start is called before the first frame update
    void Start()
    {
        markers = new List<GameObject>();
        kinectMarkers = new List<GameObject>();
        poseNetMarkers = new List<GameObject>();

        foreach (Joints j in System.Enum.GetValues(typeof(Joints)))
        {
            markers.Add(Instantiate(markerPrefab, transform));
            // Indexing by (int)j right after Add relies on the enum values matching the order in
            // which markers are added.
            markers[(int)j].name = j.ToString();

            kinectMarkers.Add(Instantiate(kinectMarkerPrefab, transform));
            kinectMarkers[(int)j].name = "Kinect_" + j.ToString();

            poseNetMarkers.Add(Instantiate(poseNetMarkerPrefab, transform));
            poseNetMarkers[(int)j].name = "PoseNet_" + j.ToString();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Needs the pose manager singleton to exist by the first Update.
        GenericPoseData pose = GenericPoseManager.instance.Pose;
        GenericPoseData kinectPose = new GenericPoseData();
        GenericPoseData poseNetPose = new GenericPoseData();

        foreach (Joints j in System.Enum.GetValues(typeof(Joints)))
        {
            // ToVector drops z, so the markers lie on this object's local x-y plane.
            markers[(int)j].transform.localPosition = pose.joints[(int)j].position.ToVector();
            kinectMarkers[(int)j].transform.localPosition = kinectPose.joints[(int)j].position.ToVector();
            poseNetMarkers[(int)j].transform.localPosition = poseNetPose.joints[(int)j].position.ToVector();
        }
    }
}
