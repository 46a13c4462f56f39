using UnityEngine;

/// <summary>
/// Both Unity callbacks are empty, so adding this changes no behaviour.
/// </summary>
public class CollectBall : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
