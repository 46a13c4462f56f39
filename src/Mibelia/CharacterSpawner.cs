/*
 * Spawns the player avatar once in Awake and points its SplineFollower at startSpline. If
 * MibevikData.locationName matches an entry in locations (ignoring case), a random prefab is taken
 * from the CharacterList at the same index, so locations and locationAvatars are parallel lists.
 * Otherwise a non-empty ReadyPlayerMe URL instantiates readyPlayerMePrefab and passes its
 * PlayerController to readyPlayerMeSpawner. Failing both, the stored character id indexes
 * avatarPrefabs.
 */
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;
using ReadyPlayerMe;

namespace Mibelia
{
    public class CharacterSpawner : MonoBehaviour
    {
        public SplineComputer startSpline;
        public List<GameObject> avatarPrefabs;
        public List<string> locations;
        public List<CharacterList> locationAvatars;
        public GameObject readyPlayerMePrefab;
        public ReadyPlayerMeSpawner readyPlayerMeSpawner;
        public Mesh editorMesh;
        void Awake()
        {
            //check if there is a recorded location to spawn at
            for (int i = 0; i < locations.Count; i++)
            {
                if (MibevikData.locationName.ToLower() == locations[i].ToLower())
                {
                    SpawnAvatar(locationAvatars[i]);
                    return;
                }
            }

            // With an empty avatarPrefabs, the non-location paths spawn nothing, even when a
            // ReadyPlayerMe URL is set.
            if (avatarPrefabs.Count == 0)
            {
                return;
            }

            //check for ReadyPlayerMe avatar first
            if (MibevikData.readyPlayerMeUrl != null && MibevikData.readyPlayerMeUrl.Length > 0)
            {
                SpawnReadyPlayerMe();
                return;
            }

            //failing that, check for other Mibevik avatars
            SpawnAvatar(avatarPrefabs[MibevikData.characterId]);
        }

        private void OnDrawGizmos()
        {
            // Draws editorMesh at the spawner's pose in the Scene view only, with a fixed -90/90
            // degree rotation added.
            Gizmos.DrawWireMesh(editorMesh, transform.position, transform.rotation * Quaternion.Euler(-90, 90, 0f), transform.localScale);
        }

        void SpawnReadyPlayerMe()
        {
            GameObject avatartSpawn = Instantiate(readyPlayerMePrefab);
            readyPlayerMeSpawner.LoadAvatar(avatartSpawn.GetComponent<PlayerController>());
            avatartSpawn.GetComponent<SplineFollower>().computer = startSpline;
        }

        void SpawnAvatar(GameObject prefab)
        {
            GameObject avatartSpawn = Instantiate(prefab);
            SplineFollower avatarFollower = avatartSpawn.GetComponent<SplineFollower>();
            avatarFollower.computer = startSpline;
        }

        void SpawnAvatar(CharacterList prefabs)
        {
            // A missing or empty list falls back to the first avatarPrefabs element.
            if (prefabs == null || prefabs.characterPrefabs == null || prefabs.characterPrefabs.Count == 0)
            {
                SpawnAvatar(avatarPrefabs[0]);
                return;
            }

            // Integer Random.Range excludes the upper bound, so with 3 prefabs the index is 0, 1
            // or 2.
            GameObject characterPrefab = prefabs.characterPrefabs[Random.Range(0, prefabs.characterPrefabs.Count)];
            if (characterPrefab == null)
            {
                SpawnAvatar(avatarPrefabs[0]);
            }
            else
            {
                Debug.Log("Selected avatar: " + characterPrefab.transform.name);
                SpawnAvatar(characterPrefab);
            }
        }
    }

    [System.Serializable]
    public class CharacterList
    {
        public List<GameObject> characterPrefabs;
    }
}
