/*
 * Toggles an options panel on and off. If none is assigned, Awake uses the first UIOptionsPanel
 * found among the parent's children, including inactive ones.
 */
using UnityEngine;

namespace Mibelia {
	public class UIOptionsButton : MonoBehaviour {
		public GameObject optionsPanel;

		private void Awake() {
			if(optionsPanel == null) {
				optionsPanel = transform.parent.GetComponentInChildren<UIOptionsPanel>(true).gameObject;
			}
		}

		public void InvertOptionsPanelActivation() {
			// Uses activeInHierarchy, so a panel whose parent is inactive counts as hidden and
			// gets switched on.
			if(optionsPanel) optionsPanel.SetActive(!optionsPanel.activeInHierarchy);
		}
	}
}
