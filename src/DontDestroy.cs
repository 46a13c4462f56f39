using UnityEngine;

/// <summary>
/// Marks the object so it survives later scene loads.
/// </summary>
public class DontDestroy : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
        // Runs in Start, so the object is kept only from its first frame.
        DontDestroyOnLoad(this.gameObject);
    }
}
