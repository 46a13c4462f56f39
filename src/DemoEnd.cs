using UnityEngine;
using UnityEngine.SceneManagement;

public class DemoEnd : MonoBehaviour {
	public string demoScene = "Scenes/Calvato/Demo";

	// Start is called before the first frame update
	void Start() {
		// The cursor is made visible when this scene starts.
		Cursor.visible = true;

	}

	// Update is called once per frame
	void Update() {

	}

	public void Restart() {
		// Scene path without extension; it must be included in the build.
		SceneManager.LoadScene(demoScene);
	}
}
