using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Mibelia
{
    /// <summary>
    /// Spawns a random obstacle from prefabs with fixed weights
    /// </summary>
    public class ObstacleSpawner : MonoBehaviour
    {
        // Obstacle types to be spawned in order from coin-collectible to hardest obstacle
        public List<GameObject> obstaclePrefabs;

        // Start is called before the first frame update
        void Start()
        {
            // Make sure track difficulty is found
            var trackDifficulty = TrackDifficulty.instance;
            if (!trackDifficulty)
            {
                // Falls back to a scene search when the singleton has not been set yet, for
                // example when Start runs before it.
                trackDifficulty = FindObjectOfType<TrackDifficulty>();
            }

            // probabilities used for randomly spawning obstacles
            List<float> probabilities = new List<float>() { 0.8f, 0.1f, 0.1f };

            // If track difficulty exists and is adjusting difficulty, spawn harder blocks
            // after a certain amount of spadges passed
            if (trackDifficulty && trackDifficulty.adjustDifficulty)
            {
                // Harder blocks start from index 2
                if (trackDifficulty.SplinesPassedDifficulty >= 3)
                {
                    // This is the same weighting as the default; below 3 splines passed, only the
                    // first prefab can spawn.
                    probabilities = new List<float>() { 0.8f, 0.1f, 0.1f };
                }
                else
                {
                    // Only spawn the first obstacle type
                    probabilities = new List<float>() { 1f, 0f, 0f };
                }
            }

            // Different chances for spawning obstacles
            if (trackDifficulty && !trackDifficulty.randomObstacles)
            {
                probabilities = new List<float>() { 1f, 0f, 0f };
            }

            // Destroy is deferred, so existing children are still present until the end of the
            // frame, alongside the new spawn.
            foreach (Transform t in transform)
            {
                GameObject.Destroy(t.gameObject);
            }

            if (obstaclePrefabs == null)
            {
                // No obstacles to be spawned
                return;
            }

            if (probabilities == null)
            {
                probabilities = new List<float>();
            }

            // Add more chances for obstacles if there aren't enough for each prefab
            while (probabilities.Count < obstaclePrefabs.Count)
            {
                // Each extra prefab beyond three gets weight 0.5 before normalising; for example
                // four prefabs sum to 1.5, which gives the fourth a chance of 1/3.
                probabilities.Add(0.5f);
            }

            // Spawn obstacles based on random number
            var random = Random.value;
            var percentageSum = probabilities.Sum();
            for (int i = 0; i < probabilities.Count; i++)
            {
                // Weights are normalised and turned into a running sum; with 0.8, 0.1, 0.1 the
                // thresholds are 0.8, 0.9 and 1.0.
                probabilities[i] = probabilities[i] / percentageSum;
                if (i > 0)
                {
                    probabilities[i] += probabilities[i - 1];
                }

                // Random.value can be exactly 1, and if float rounding leaves the last sum just
                // under it, nothing spawns.
                if (probabilities[i] > random)
                {
                    var obj = GameObject.Instantiate(obstaclePrefabs[i], transform.position, transform.rotation, transform);
                    return;
                }
            }
        }
    }
}
