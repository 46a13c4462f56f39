using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Obstacle with child mesh renderers using a specific shader that will reveal the obstacle based on player position
    /// </summary>
    public class ObstacleDissolve : MonoBehaviour
    {
        /// <summary>
        /// Only materials using this shader name get the player position, and they are matched by
        /// exact string.
        /// </summary>
        private readonly string dissolveShader = "AdultLink/SphereDissolve_cutout";

        private MeshRenderer[] renderers;
        private Material[] dissolveMaterials;

        private PlayerController player;

        // Start is called before the first frame update
        void Start()
        {
            renderers = GetComponentsInChildren<MeshRenderer>();

            player = FindObjectOfType<PlayerController>();
            var materials = new List<Material>();
            foreach (MeshRenderer renderer in renderers)
            {
                // renderer.materials creates per-renderer instances, so the position set here
                // affects only this obstacle.
                foreach (var material in renderer.materials)
                {
                    if (material.shader.name == dissolveShader)
                    {
                        materials.Add(material);
                    }
                }
            }
            dissolveMaterials = materials.ToArray();

            if (player)
            {
                UpdatePlayerPositionInShader();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!player)
            {
                return;
            }

            // If obstacle is too far away, don't update scrolling mask
            if (Mathf.Abs(transform.position.x - player.transform.position.x) > 10f)
            {
                return;
            }

            UpdatePlayerPositionInShader();
        }

        /// <summary>
        /// Send player position to shader to reveal obstacle
        /// </summary>
        void UpdatePlayerPositionInShader()
        {
            foreach(Material material in dissolveMaterials)
            {
                // The reveal point is offset from the player by -3 on x and +1.9 on y.
                material.SetVector("_Position", new Vector4(player.transform.position.x - 3, player.transform.position.y + 1.9f, player.transform.position.z, 0));
            }
        }
    }
}
