using UnityEngine;

/// <summary>
/// Moves the sea along negative x to simulate swimming. Completed gestures that match the bothArms
/// mode add to speed, and each frame speed pushes the sea and then decays toward zero. Gestures are
/// registered with GestureManager at Start only if its instance exists.
/// </summary>
public class SwimDetector : MonoBehaviour, GestureListener
{

    public GameObject sea;
    public bool bothArms = true;
    private float speed;

    // Start is called before the first frame update
    void Start()
    {
        if (GestureManager.instance)
        {
            GestureManager.instance.RegisterListener(this);
            GestureManager.instance.RegisterGesture(new SwimBothArmsGesture());
            GestureManager.instance.RegisterGesture(new SwimGesture());
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (speed > 0) {
            sea.transform.position = new Vector3(sea.transform.position.x - speed*Time.deltaTime, sea.transform.position.y, sea.transform.position.z);
            // Above 1, speed decays by half of itself per second; at or below 1, it drops by a
            // flat 0.5 per second, so it reaches zero instead of shrinking forever.
            if (speed > 1) {
                speed -= 0.5f * speed * Time.deltaTime;
            } else {
                speed -= 0.5f * Time.deltaTime;
            }
            if (speed < 0) {
                speed = 0;
            }
            if (bothArms) {
                Debug.Log(GestureManager.instance.GetGestureProgress("swimBothArms"));
            } else {
                Debug.Log(GestureManager.instance.GetGestureProgress("swim"));
            }
        }
    }
    /// <summary>
    /// Each call adds 1 to speed, so repeated gestures stack.
    /// </summary>
    public void Swim() {
        speed += 1;
        // performs some swim forward
    }

    public void OnGestureCompleted(GenericGesture gesture)
    {
        if (gesture.Name == "swimBothArms" && bothArms)
        {
            Swim();
        }
        if (gesture.Name == "swim" && !bothArms)
        {
            Swim();
        }
    }

    public void OnGestureEnded(GenericGesture gesture)
    {
        if (gesture.Name == "swimBothArms" && bothArms)
        {
        }

        if (gesture.Name == "swim" && !bothArms)
        {
        }
    }
}
