using UnityEngine;
using TMPro;

/// <summary>
/// Holds the bowling score texts and writes strings into them by frame index, reached through the
/// static instance; Start anchors the board according to screen shape.
/// </summary>
public class BowlingScoreboard : MonoBehaviour
{
    public static BowlingScoreboard instance;

    [System.Serializable]
    public struct Frame
    {
        public TMP_Text[] scores;
    }
    public Frame[] frames;
    public TMP_Text[] totalScores;

    private RectTransform rectTransform;

    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // Landscape screens anchor the board to the top-right corner; portrait screens anchor it
        // to top-center, scale it up twice and place it at the anchor.
        if((float)Screen.width / (float)Screen.height > 1)
        {
            rectTransform.anchorMin = Vector2.one;
            rectTransform.anchorMax = Vector2.one;
        }
        else
        {
            rectTransform.anchorMin = new Vector2(0.5f, 1);
            rectTransform.anchorMax = new Vector2(0.5f, 1);
            rectTransform.localScale = new Vector3(2, 2, 0);
            rectTransform.anchoredPosition = Vector3.zero;
        }
    }

    public void UpdateTotalScore(int frame, int score)
    {
        totalScores[frame].text = $"{score}";
    }

    /// <summary>
    /// t picks a throw slot within the frame; both indexes must fall inside the arrays assigned in
    /// the Inspector.
    /// </summary>
    public void UpdateThrowScore(int frame, int t, string score)
    {
        frames[frame].scores[t].text = score;
    }
}
