/*
 * Builds a vertical column of star objects under this transform and rebuilds it whenever
 * ResetStars is called, as ResetGame does at the start of another run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    public class FlyWindmillStars : MonoBehaviour
    {
		public GameObject starPrefab;
		public List<GameObject> stars;

        public float startHeight = 3f;
        public float starGap = 2f;
        public float sidewaysAdjustment = 0.1f;

        public int starAmount = 30;

        // Start is called before the first frame update
        void Start()
        {
			ResetStars();
        }

		// Update is called once per frame
		void Update()
        {
        }

        /// <summary>
        /// Destroys the previous stars, then places star i at local height starGap*i, skipping any
        /// whose height plus this object's Y is not above startHeight. With the defaults and Y 0,
        /// indices 0 and 1 are skipped, leaving 28 stars.
        /// </summary>
        public void ResetStars() {
            if (stars != null) {
                foreach (GameObject r in stars) {
                    Destroy(r);
                }
            }

            // Generate new stars
            stars = new List<GameObject>();
            for (int i = 0; i < starAmount; i++) {
                if (transform.position.y + starGap * i > startHeight) {
                    var star = Instantiate(starPrefab, transform);
                    // Even indices sit at +sidewaysAdjustment and odd ones at -sidewaysAdjustment,
                    // which gives a zigzag.
                    star.transform.localPosition = new Vector3(sidewaysAdjustment + (i % 2) * -1 * (sidewaysAdjustment * 2f), starGap * i, 0f);
                    stars.Add(star);
                }
            }
        }
    }
}
