/*
 * Keeps a smoothed frame time. After F1 toggles it on, it draws a label over a semi-transparent
 * one-pixel background texture showing graphics frame time and the pose decoder's ups rate.
 */
using Mibelia;
using UnityEngine;

public class FPSDisplay : MonoBehaviour {
	float deltaTime = 0.0f;

    public Color textColor = Color.white;

    Texture2D bgTex;
    PoseNetPoseDecoder poseNet;

    bool enabled = false;

	void Start()
	{
        bgTex = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        bgTex.SetPixel(0, 0, new Color(0.1f, 0.1f, 0.1f, 0.5f));
        bgTex.Apply();

        poseNet = GameObject.FindObjectOfType<PoseNetPoseDecoder>();
    }

	void Update()
	{
		// Exponential moving average with weight 0.1: from a stored 0.02 at 60 fps, the value
		// moves to 0.02 + (0.0167 - 0.02) * 0.1 ≈ 0.0197.
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

        if (Input.GetKeyDown(KeyCode.F1))
        {
            enabled = !enabled;
        }
	}

	void OnGUI()
	{
        if(!enabled)
        {
            return;
        }

        // Nothing is drawn while time is slowed or paused.
        if(Time.timeScale < 1f)
        {
            return;
        }

        if (!bgTex)
        {
            return;
        }

        int width = Screen.width, height = Screen.height;

		GUIStyle style = new GUIStyle();

		// Integer arithmetic: on a 1080-pixel-high screen the bar is 1080*2/28 = 77 pixels tall
		// and the font is 1080*2/65 = 33.
		Rect rect = new Rect(0, 0, width, height * 2 / 28);
		style.alignment = TextAnchor.UpperLeft;
		style.fontSize = height * 2 / 65;
		style.normal.textColor = textColor;
        style.normal.background = bgTex;
        float msec = deltaTime * 1000.0f;
		float fps = 1.0f / deltaTime;

        var stats = $"Graphics: {msec:0.0} ms ({fps:0.} fps)\n"
            + $"Cloud computing: { 1f / poseNet.ups * 1000f:0.0} ms ({poseNet.ups:0.} ups)";

        GUI.Label(rect, stats, style);
	}
}
