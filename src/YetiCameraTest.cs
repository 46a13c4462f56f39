/*
 * Drives an Android Java client object through its lifecycle. On start it creates the object,
 * passes it the current Unity activity and calls getPose once. After a two-second delay it calls
 * start, and on destroy it calls destroy.
 */
using UnityEngine;

public class YetiCameraTest : MonoBehaviour
{
    AndroidJavaObject cloudClient;

    // Start is called before the first frame update
    void Start()
    {
        cloudClient = new AndroidJavaObject(
           "com.serenegiant.opencvwithuvc.CloudClient");

        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        cloudClient.Call("create", currentActivity, currentActivity);
        cloudClient.Call<string>("getPose");

        Invoke("StartUsbMonitor", 2);
    }

    void StartUsbMonitor()
    {
        cloudClient.Call("start");
    }

    private void OnDestroy()
    {
        cloudClient.Call("destroy");
    }

    // Update is called once per frame
    void Update()
    {
    }
}
