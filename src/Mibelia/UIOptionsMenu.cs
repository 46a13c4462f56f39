using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Mibelia {
	public class UIOptionsMenu : MonoBehaviour {
		public GameObject menuObject;
		List<GameObject> options;

		// Start is called before the first frame update
		void Start() {
			options = new List<GameObject>();
		}

		// Update is called once per frame
		void Update() {
			
		}

		/// <summary>
		/// Each new entry is placed one stride further along y than the last. The third entry sits
		/// at 150.
		/// </summary>
		private void AddContent(string label) {
			GameObject newContent = new GameObject();
			options.Add(newContent);
			newContent.transform.parent = menuObject.transform;
			Vector2 pos = new Vector2(0, stride * options.Count);
			newContent.transform.localPosition = pos;
			newContent.AddComponent<TextMeshProUGUI>();
		}

		/// <summary>
		/// The vertical spacing between menu entries, in local units.
		/// </summary>
		float stride = 50f;

	}
}
