/*
 * Cycles a Text component through texts, switching every delay seconds of scaled time and wrapping
 * back to the first entry. Enabling restarts at the first entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITextChanger : MonoBehaviour
{
    public string[] texts;
    public float delay = 4;

    private Text text;
    private float timer;
    private int currentTextIndex;

    // Start is called before the first frame update
    void Start()
    {
        text = transform.GetComponent<Text>();
        if(text)
        {
            text.text = texts[0];
        }
    }

    private void OnEnable()
    {
        if (!text)
        {
            return;
        }
        currentTextIndex = 0;
        text.text = texts[currentTextIndex];
        timer = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (!text)
        {
            return;
        }
        if (timer > delay)
        {
            // texts needs at least one entry. Example: with three texts, index 2 advances to
            // (2+1)%3 = 0.
            currentTextIndex = (currentTextIndex + 1) % texts.Length;
            text.text = texts[currentTextIndex];
            timer = 0;
        }
        timer += Time.deltaTime;
    }
}
