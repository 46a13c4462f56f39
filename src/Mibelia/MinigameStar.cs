/*
 * Hides this object on collision with any tag listed in disableOnCollisionTags. An empty array
 * means it never hides.
 */
using UnityEngine;

namespace Mibelia
{
    public class MinigameStar : MonoBehaviour
    {
        public string[] disableOnCollisionTags;

        private void OnCollisionEnter(Collision collision)
        {
            for (int i = 0; i < disableOnCollisionTags.Length; i++)
            {
                if (collision.transform.CompareTag(disableOnCollisionTags[i]))
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
}
