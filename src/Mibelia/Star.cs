/*
 * Colours a star's first child renderer in one of two modes, chosen by useSolidColors. In solid
 * mode a MaterialPropertyBlock sets _Color and leaves the shared material untouched. Otherwise one
 * of colorMaterials is assigned, and its instance's emission colour is kept in startColor, which
 * Update then pulses. The pulse runs only after RandomColor or SetColor has set currentMaterial in
 * material mode.
 */
using UnityEngine;

namespace Mibelia
{
    public class Star : MonoBehaviour
    {
        public Material[] colorMaterials;
        public Material currentMaterial;
        public Color[] colors;

        float glowSpeed = 3f;
        Color startColor;

        public bool useSolidColors = true;

        private void Update()
        {
            if (!currentMaterial || useSolidColors)
            {
                return;
            }

            // The brightness factor is (sin + 1)*0.25 + 0.5, which runs from 0.5 at sin = -1 to
            // 1.0 at sin = 1. At glowSpeed 3 one cycle takes 2π/3, about 2.1 s.
            currentMaterial.SetColor("_EmissionColor", startColor * ((Mathf.Sin(Time.time * glowSpeed) + 1f) * 0.25f + 0.5f));
        }

        public void RandomColor()
        {
            if (useSolidColors)
            {
                if (colors == null || colors.Length == 0)
                {
                    return;
                }

                Renderer rend = GetComponentInChildren<Renderer>(true);
                if (rend)
                {
                    MaterialPropertyBlock props = new MaterialPropertyBlock();
                    // In solid mode RandomColor always applies colors[0].
                    props.SetColor("_Color", colors[0]);
                    rend.SetPropertyBlock(props);
                }
            }
            else
            {
                if (colorMaterials == null || colorMaterials.Length == 0)
                {
                    return;
                }

                Renderer rend = GetComponentInChildren<Renderer>(true);
                if (rend)
                {
                    rend.sharedMaterial = colorMaterials[UnityEngine.Random.Range(0, colorMaterials.Length)];
                    // Reading .material after setting sharedMaterial makes an instance for this
                    // renderer, so the pulse does not change the asset used by other stars.
                    currentMaterial = rend.material; //we need a ref to the current material instance for modifying color emission
                    startColor = currentMaterial.GetColor("_EmissionColor");
                }
            }
        }

        public void SetColor(int colorIndex)
        {
            if (useSolidColors)
            {
                // Indices at or beyond the array length leave the star unchanged.
                if (colors == null || colors.Length == 0 || colorIndex >= colors.Length)
                {
                    return;
                }

                Renderer rend = GetComponentInChildren<Renderer>(true);
                if (rend)
                {
                    MaterialPropertyBlock props = new MaterialPropertyBlock();
                    props.SetColor("_Color", colors[colorIndex]);
                    rend.SetPropertyBlock(props);
                }
            }
            else
            {
                if (colorMaterials == null || colorMaterials.Length == 0 || colorIndex >= colorMaterials.Length)
                {
                    return;
                }

                Renderer rend = GetComponentInChildren<Renderer>(true);
                if (rend)
                {
                    rend.sharedMaterial = colorMaterials[colorIndex];
                    // startColor is refreshed here, so the glow uses the emission of the new
                    // material.
                    currentMaterial = rend.material; //we need a ref to the current material instance for modifying color emission
                    startColor = currentMaterial.GetColor("_EmissionColor");
                }
            }
        }
    }
}
