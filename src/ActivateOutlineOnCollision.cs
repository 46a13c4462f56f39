/*
 * Turns on the Outline found on or under a Gem-tagged object while that object is in contact with
 * this one, and turns it off again when the contact ends.
 */
using UnityEngine;
using cakeslice;

public class ActivateOutlineOnCollision : MonoBehaviour {
    private void OnCollisionEnter(Collision other) {
        if(other.gameObject.tag == "Gem") {
            Outline outline = other.gameObject.GetComponentInChildren<Outline>();
            // Gems without an Outline are skipped, so untagged outlines and missing components
            // never throw.
            if(outline) {
                outline.enabled = true;
            }
        }
    }

    private void OnCollisionExit(Collision other) {
        if(other.gameObject.tag == "Gem") {
            Outline outline = other.gameObject.GetComponentInChildren<Outline>();
            if(outline) {
                outline.enabled = false;
            }
        }
    }
}
