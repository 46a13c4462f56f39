/*
 * Publishes this object's world position and its two bending settings as global shader values
 * every frame.
 */
namespace FAE
{
    using UnityEngine;

    public class FoliageBender : MonoBehaviour
    {
        [Range(0f, 100f)] public float strength = 20f;

        [Range(0, 5f)] public float radius = 1.5f;

        void Update()
        {
            // These globals are shared by all shaders, so with several instances the one updated
            // last each frame wins.
            Shader.SetGlobalVector("_ObstaclePosition", transform.position);
            Shader.SetGlobalFloat("_BendingStrength", strength);
            Shader.SetGlobalFloat("_BendingRadius", radius);
        }
    }
}
