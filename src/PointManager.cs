/*
 * Spawns a point notification under this object with the given text and star visibility, reached
 * through the static instance.
 */
using UnityEngine;

public class PointManager : MonoBehaviour
{
    public static PointManager instance;

    public GameObject pointNotificationPrefab;

    void Awake()
    {
        instance = this;
    }

    public void ShowPoints(string value, bool image)
    {
        GameObject customNotification = Instantiate(pointNotificationPrefab, transform);
        customNotification.GetComponent<PointNotification>().SetText(value, image);
    }
}
