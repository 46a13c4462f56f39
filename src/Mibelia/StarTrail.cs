/*
 * Fades in a trail sprite and a spot sprite below the parent Gem once the player comes within
 * range. Each frame Update first hides this object if the gem is collected or missed. It then
 * checks the x gap to GemController.playerController: 5 units in Walk mode, 10 otherwise.
 * PlayerInRange sizes and places both sprites from gem.offset.y and starts a 0.15 s alpha fade
 * that Update advances.
 */
using UnityEngine;

namespace Mibelia
{
    public class StarTrail : MonoBehaviour
    {
        public SpriteRenderer starTrail;
        public SpriteRenderer starSpot;

        float rangeLimit = 10f; //distance away from gem it should have light start
        float lightUpTime = .15f;
        Gem gem;
        bool inRange = false;
        float timer = 0f;
        bool animating = false;
        // Start is called before the first frame update
        void Start()
        {
            gem = transform.parent.GetComponent<Gem>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!gem)
            {
                return;
            }

            if (gem.IsCollectedOrMissed())
            {
                gameObject.SetActive(false);
            }

            if (!inRange && GemController.playerController != null)
            {
                if (GemController.playerController.game == Game.Walk)
                {
                    // The gap is signed, so a player who is already past the gem also counts as in
                    // range.
                    if ((transform.position.x - GemController.playerController.transform.position.x) < rangeLimit * 0.5f)
                    {
                        PlayerInRange();    
                    }
                }
                else
                {
                    //player and gems are on same axis, so just need to check difference
                    if ((transform.position.x - GemController.playerController.transform.position.x) < rangeLimit)
                    {
                        PlayerInRange();
                    }
                }
                
            }

            if (animating)
            {
                timer += Time.deltaTime;
                // Alpha rises linearly, so it is 0.5 at 0.075 s, and is held at 1 once the fade
                // ends.
                float a = timer / lightUpTime;
                if (a > 1)
                {
                    a = 1;
                    animating = false;
                }

                starTrail.color = new Color(1, 1, 1, a);
                starSpot.color = new Color(1, 1, 1, a);
            }
        }

        void PlayerInRange()
        {
            //start making visible
            starTrail.enabled = true;
            starSpot.enabled = true;
            starTrail.color = new Color(1, 1, 1, 0);

            // Centres the trail halfway between the gem and the point offset.y below it.
            starTrail.transform.localPosition = new Vector3(0, -gem.offset.y * 0.5f, 0);
            // Stretches the sprite so its height equals gem.offset.y: a sprite 0.5 units tall with
            // an offset of 2 gives a factor of 4.
            float scale_factor = gem.offset.y / starTrail.bounds.size.y; //sprite renderer starts with image size, but doesn't know actual size
            starTrail.transform.localScale = new Vector3(starTrail.transform.localScale.x, starTrail.transform.localScale.y * scale_factor, starTrail.transform.localScale.z);
            
            starSpot.color = new Color(1, 1, 1, 0);
            // Puts the spot at the bottom end of the trail, 0.02 units up.
            starSpot.transform.localPosition = new Vector3(0, -gem.offset.y + 0.02f, 0);
            animating = true;
        }
    }
}
