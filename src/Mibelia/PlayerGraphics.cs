/*
 * Drives the player's outline effect through three timed modes, flash, blink and highlight, which
 * Update advances each frame. FlashColor and Highlight turn on all child outlines with a color
 * index and pick a mode, and a finished flash hands over to blink. Blink toggles the outlines
 * while the PlayerController reports invincibility, then clears them. All modes share the one
 * timer and the scene-wide OutlineEffect fill, so each entry point resets the timer and the other
 * flags. Start must have run first, because it gathers the outlines, including inactive ones, and
 * finds both scene objects.
 */
using cakeslice;
using UnityEngine;

namespace Mibelia{

    public class PlayerGraphics : MonoBehaviour{
        public Renderer[] renderers;
        float blinkSpeed = 0.25f;
        public Outline[] outlines;
        public OutlineEffect outlineEffect;
        public Color flashColor, highlightColor;
        public ParticleSystem highlightParticles;

        PlayerController playerController;
        Material[][] materials;
        Color[][] originalColors;

        bool flash, blink, highlight;
        float timer;

        void Start(){
            outlines = GetComponentsInChildren<Outline>(true);
            foreach (Outline outline in outlines){
                outline.enabled = false;
            }
            outlineEffect = FindObjectOfType<OutlineEffect>();
            playerController = FindObjectOfType<PlayerController>();
        }

        void Update(){
            if (flash){
                timer += Time.deltaTime;

                // Fill rises from 0 to about 1 over the first third of a second and falls back to
                // about 0 by 0.666 s; for example, timer 0.5 gives 1 - 0.167 * 3 = 0.5.
                if (timer < 0.333f){
                    outlineEffect.fillAmount = timer * 3;
                }
                else if (timer < 0.666f){
                    outlineEffect.fillAmount = 1 - (timer - 0.333f) * 3;
                }
                else{
                    outlineEffect.fillAmount = 0.1f;
                    foreach (Outline outline in outlines){
                        outline.enabled = false;
                    }
                    flash = false;
                    // The timer is reset so blink measures its first toggle interval from zero.
                    timer = 0;
                    blink = true;
                }
            }
            
            if (blink){
                if (playerController.invincible){
                    timer += Time.deltaTime;

                    // With blinkSpeed 0.25 the outlines flip visibility about four times a second
                    // until invincibility ends.
                    if (timer > blinkSpeed){
                        timer = 0;
                        OutlineSwapToOpposite();
                    }
                }
                else{
                    outlineEffect.fillAmount = 0;
                    DisableOutline();
                    blink = false;
                }
            }

            if (highlight){
                timer += Time.deltaTime;
                outlineEffect.fillAmount = 0.1f;
                outlineEffect.lineColor0.a = 1 - timer;

                if (timer >= 1){
                    outlineEffect.fillAmount = 0;
                    DisableOutline();
                    timer = 0;
                    highlight = false;
                }
            }
        }

            public void FlashColor()
            {
            foreach (Outline outline in outlines)
            {
                outline.enabled = true;
                outline.color = 2;
            }
            timer = 0f;
    
            flash = true;
            blink = false;
            highlight = false;
            }

            /// <param name="intensity"> 0 to 1, 1 being the most intense </param>
         public void Highlight(float intensity){
            foreach (Outline outline in outlines)
            {
                outline.enabled = true;
                outline.color = 0;
            }
            // Starting the timer at 1 - intensity makes the line alpha in Update begin at
            // intensity and fade to 0, so the highlight lasts intensity seconds. For example, 0.8
            // gives timer 0.2 and alpha 0.8, and the highlight stops 0.8 s later; it also plays
            // the particles because 0.8 is at least 0.75.
            timer = 1 - intensity;

            flash = false;
            blink = false;
            highlight = true;

            if (intensity >= 0.75){
                highlightParticles.gameObject.SetActive(true);
                highlightParticles.Play();
            }
        }

        public void StopEffects(){
            DisableOutline();
            timer = 0;
            flash = false;
            blink = false;
            highlight = false;
        }

        public void DisableOutline(){
            foreach (Outline outline in outlines){
                outline.enabled = true;
            }
            foreach (Outline outline in outlines){
                outline.enabled = false;
            }
        }

        void OutlineSwapToOpposite(){
            foreach (Outline outline in outlines){
                outline.enabled = !outline.enabled;
            }
        }
    }
}
