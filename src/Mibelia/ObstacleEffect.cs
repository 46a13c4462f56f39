using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using cakeslice;

namespace Mibelia
{
    /// <summary>
    /// Obstacle with effects for highlighting, before and after passing
    /// </summary>
    public class ObstacleEffect : MonoBehaviour
    {
        public GameObject HitParticlePrefab;
        // Additional offset to adjust particle effect for cross block etc.
        public Vector3 HitParticelOffset = Vector3.zero;

        public MeshRenderer[] renderers;
        public Color[] originalColors;

        public Outline[] outlines;

        // Standard specific obstacle flash effect
        public Color flashColor = Color.white;
        /// <summary>
        /// true means the colour is written to "_Color"; false means it goes to "_Albedo_tint".
        /// </summary>
        private bool[] standardShader;
        private bool flash;
        private float timer;

        // Start is called before the first frame update
        void Start()
        {
            renderers = GetComponentsInChildren<MeshRenderer>();

            originalColors = new Color[renderers.Length];
            standardShader = new bool[renderers.Length];

            // Obstacles have a mix of standard and urp shaders
            // Store original colors for flashing obstacles
            for (int i = 0; i < renderers.Length; i++)
            {
                // Original colours come from sharedMaterial, but the flash writes through
                // .material, which creates an instance per renderer on the first write.
                if (renderers[i].sharedMaterial.shader.name == "Standard")
                {
                    originalColors[i] = renderers[i].sharedMaterial.color;
                    standardShader[i] = true;
                }
                else if (renderers[i].sharedMaterial.shader.name == "Mibevik/Diffuse Color")
                {
                    // Assume mibevik/diffuse color is the life indicator of obstacles
                    // The life indicator is named pill
                    // Standard shader has _Color parameter instead of urp's _Albedo_tint
                    originalColors[i] = renderers[i].sharedMaterial.GetColor("_Color");
                    standardShader[i] = true;
                }
                else if (renderers[i].transform.name.Contains("Text"))
                {
                    // Assume this is a text renderer
                    // Skip coloring attempts for these as they fail
                    originalColors[i] = Color.white;
                    standardShader[i] = true;
                    // The renderer is nulled, so later loops must skip null entries; this includes
                    // the outline search below.
                    renderers[i] = null;
                }
                else
                {
                    // _Albedo_tint is a urp shader
                    originalColors[i] = renderers[i].sharedMaterial.GetColor("_Albedo_tint");
                    standardShader[i] = false;
                }
            }

            // Set outlines for highlighting obstacles
            if (outlines == null || outlines.Length == 0)
            {
                List<Outline> foundObstacleOutlines = new List<Outline>();
                foreach (MeshRenderer renderer in renderers)
                {
                    // Renderers nulled above are skipped.
                    if (renderer == null)
                    {
                        continue;
                    }

                    Outline o = renderer.GetComponent<Outline>();
                    if (o == null)
                    {
                        // Create new outline for a renderer that doesn't already have one and disable it
                        o = renderer.gameObject.AddComponent<Outline>();
                        o.enabled = false;
                    }

                    foundObstacleOutlines.Add(o);
                }

                outlines = foundObstacleOutlines.ToArray();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (flash)
            {
                timer += Time.deltaTime;

                // Lerp the original color to flash color and back within 0.5 seconds
                if (timer < 0.5f)
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        if (renderers[i] == null)
                        {
                            continue;
                        }

                        if (standardShader[i])
                        {
                            // Over 0.5 s, timer * 2 rises from 0 to 1, so the colour reaches the
                            // flash colour halfway through the 1 s cycle.
                            renderers[i].material.SetColor("_Color", Color.Lerp(originalColors[i], flashColor, timer * 2f));
                        }
                        else
                        {
                            renderers[i].material.SetColor("_Albedo_tint", Color.Lerp(originalColors[i], flashColor, timer * 2f));
                        }
                    }
                }
                else if (timer < 1f)
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        if (renderers[i] == null)
                        {
                            continue;
                        }

                        if (standardShader[i])
                        {
                            renderers[i].material.SetColor("_Color", Color.Lerp(flashColor, originalColors[i], (timer - 0.5f) * 2f));
                        }
                        else
                        {
                            // (timer - 0.5) * 2 goes from 0 to 1 across the second half; for
                            // example timer 0.75 gives 0.5, an even mix.
                            renderers[i].material.SetColor("_Albedo_tint", Color.Lerp(flashColor, originalColors[i], (timer - 0.5f) * 2f));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < renderers.Length; i++)
                    {
                        if (renderers[i] == null)
                        {
                            continue;
                        }

                        if (standardShader[i])
                        {
                            // The exact original colour is written at the end, because the last
                            // lerp frame may stop short of it.
                            renderers[i].material.SetColor("_Color", originalColors[i]);
                        }
                        else
                        {
                            renderers[i].material.SetColor("_Albedo_tint", originalColors[i]);
                        }
                    }

                    flash = false;
                }
            }
        }

        /// <summary>
        /// Change color towards passed in color then back towards original color
        /// </summary>
        /// <param name="color">Color to flash the obstacle into</param>
        public void FlashColor(Color color)
        {
            // Calling this during a flash restarts it from the current colour state.
            flashColor = color;

            timer = 0f;
            flash = true;
        }

        /// <summary>
        /// Spawn hit particle for certain distance from obstacle
        /// </summary>
        public void HitParticles()
        {
            if (!HitParticlePrefab)
            {
                return;
            }

            GameObject particles = Instantiate(HitParticlePrefab, transform);
            particles.transform.position = transform.position;
            // The offset is added in local space after placing the particles at the obstacle's
            // origin, so it rotates with the obstacle.
            particles.transform.localPosition += HitParticelOffset;

            Destroy(particles, 5f);
        }

        public void PassParticles()
        {
        }

        /// <summary>
        /// When succesfully passing an obstacle, run effect to highlight every obstacle in the spadge
        /// </summary>
        /// <param name="outlineEffect"></param>
        public void SuccessfulPass(OutlineEffect outlineEffect)
        {
            // A new pass cancels a running highlight, so its outlines stay enabled until this
            // coroutine turns them off.
            StopAllCoroutines();
            StartCoroutine(SuccessfulPassFlash(outlineEffect));
        }

        /// <summary>
        /// Coroutine for highlighting all obstacles using outline post-processing
        /// </summary>
        /// <param name="outlineEffect">Outline effect outside of coroutine for extra parameter to change</param>
        /// <returns>nothing</returns>
        IEnumerator SuccessfulPassFlash(OutlineEffect outlineEffect)
        {
            // Add rest of the obstacles to outline effect
            string parentName = transform.parent.name;

            Transform spadgeInstance = null;
            if (transform.parent?.parent?.parent)
            {
                for (int i = 0; i < transform.parent.parent.parent.childCount; i++)
                {
                    // The matching obstacle is found by mirroring this obstacle's parent name and
                    // sibling index under the sibling group named "Rocks_more".
                    if (transform.parent.parent.parent.GetChild(i).name == "Rocks_more")
                    {
                        spadgeInstance = transform.parent?.parent?.parent?.GetChild(i);
                        break;
                    }

                }
            }

            if (spadgeInstance != null)
            {
                Transform spadgePart = null;
                for (int i = 0; i < spadgeInstance.childCount; i++)
                {
                    if (spadgeInstance.GetChild(i).name == parentName)
                    {
                        spadgePart = spadgeInstance.GetChild(i);
                        break;
                    }
                }

                if (spadgePart != null && transform.GetSiblingIndex() < spadgePart.childCount)
                {
                    Outline[] newOutlines = spadgePart.GetChild(transform.GetSiblingIndex()).GetComponentsInChildren<Outline>();

                    // Add all new outlines to the outline effect
                    var array = new Outline[outlines.Length + newOutlines.Length];
                    System.Array.Copy(outlines, array, outlines.Length);
                    System.Array.Copy(newOutlines, 0, array, outlines.Length, newOutlines.Length);
                    // The outlines array grows permanently with each call, so repeated passes can
                    // add duplicate entries.
                    outlines = array;
                }
            }

            // Enable and set outline colors and parameters
            for (int i = 0; i < outlines.Length; i++)
            {
                if (outlines[i] == null)
                {
                    continue;
                }

                outlines[i].enabled = true;
                // Outline colour index 1 selects an entry from OutlineEffect's colour slots.
                outlines[i].color = 1;

                outlineEffect.fillAmount = 0f;
            }

            // Clear outlines in 1 sec
            float timer = 0f;
            while (timer < 1f)
            {
                if (timer < 0.333f)
                {
                    foreach(Outline outline in outlines)
                    {
                        // fillAmount rises from 0 to about 0.67 over the first third of a second,
                        // then falls back to about 0 by 0.666 s.
                        outlineEffect.fillAmount = timer * 2f;
                    }
                }
                else if (timer < 0.666f)
                {
                    foreach (Outline outline in outlines)
                    {
                        outlineEffect.fillAmount = 0.666f - ((timer * 2f) - 0.666f);
                    }
                }

                timer += Time.deltaTime;

                yield return null;
            }

            // The outlines stay visible one more second after the fill animation before they are
            // disabled.
            yield return new WaitForSeconds(1f);

            // Disable outlines for better performance
            for (int i = 0; i < outlines.Length; i++)
            {
                if (outlines[i] == null)
                {
                    continue;
                }

                outlines[i].enabled = false;
            }
        }
    }
}
