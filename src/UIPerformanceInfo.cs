using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds text fields for performance figures; nothing is filled in yet.
/// </summary>
public class UIPerformanceInfo : MonoBehaviour
{
    public Text fpsText;
    public Text upsText;
    public Text cpuText;
    public Text ramText;

    private Mibelia.PoseNetPoseDecoder poseDecoder;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
