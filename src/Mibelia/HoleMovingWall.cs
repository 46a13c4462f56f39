/*
 * One wall segment of the tube. It fades its transparent parts as it nears the player and reports
 * a body collision to the minigame as a hit before hiding itself. While the player is inside its
 * trigger, it has the rotation arrows shown. HoleInTheWallMinigame moves and recycles these
 * segments and reads isPassable when building rings.
 */
using UnityEngine;

namespace Mibelia
{
    public class HoleMovingWall : MonoBehaviour
    {
        public bool isPassable = true;

        private HoleInTheWallMinigame holeMinigame;
        MeshRenderer[] transparentWalls;
        readonly float playerZ = -7f;

        void Start()
        {
            holeMinigame = FindObjectOfType<HoleInTheWallMinigame>();
            transparentWalls = this.transform.GetComponentsInChildren<MeshRenderer>();
        }

        void Update()
        {
            if (transparentWalls != null)
            {
                // Fading starts once the segment passes world z -4.
                if (this.transform.position.z < -4)
                {
                    for (int i = 0; i < transparentWalls.Length; i++)
                    {
                        float opacityMultiplier = 0.33333f;
                        if (transparentWalls[i].material.name.Contains("transparent"))
                        {
                            // Alpha drops by a third per unit toward playerZ, with a floor of 0.1:
                            // z -4 gives 1, z -5.5 gives 0.5, and z -7 or beyond gives 0.1.
                            // Reading .material gives this renderer its own material instance, so
                            // other segments sharing the asset are unaffected.
                            transparentWalls[i].material.color = new Color(transparentWalls[i].material.color.r, transparentWalls[i].material.color.g, transparentWalls[i].material.color.b, Mathf.Max(0.1f, (this.transform.position.z - playerZ) * opacityMultiplier));
                        }
                    }
                }
            }
        }

        

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.CompareTag("Player"))
            {
                if (holeMinigame != null)
                {
                    holeMinigame.WallHit();
                }
                // The hidden segment keeps being moved by the minigame and is replaced when it is
                // recycled.
                gameObject.SetActive(false);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                Debug.Log("Player");
                if (holeMinigame != null)
                {
                    holeMinigame.ShowArrows();
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.gameObject.CompareTag("Player"))
            {
                if (holeMinigame != null)
                {
                    holeMinigame.HideArrows();
                }
            }
        }

        public void ResetWall()
        {
            gameObject.SetActive(true);
        }

    }

}
