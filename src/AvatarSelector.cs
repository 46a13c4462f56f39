/*
 * Each physics step, enables only the avatar whose list index matches the selected pose decoder,
 * and disables all others.
 */
using System.Collections.Generic;
using UnityEngine;

public class AvatarSelector : MonoBehaviour {
	public List<MonoBehaviour> avatars;

	private PoseDecoderSelector decoder;

	void FixedUpdate() {
		// The decoder is found lazily on first use, so it may be created after this component.
		if(!decoder) {
			decoder = FindObjectOfType<PoseDecoderSelector>();
		}
		for(int i = 0; i < avatars.Count; i++) {
			if(i == decoder.selectedDecoderIndex) {
				avatars[i].enabled = true;
			} else {
				avatars[i].enabled = false;
			}
		}
	}
}
