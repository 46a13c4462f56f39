using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UISquatCounter : MonoBehaviour
    {
        ScoreController scoreController;
        Text text;
        // Start is called before the first frame update
        void Start()
        {
            // Looked up again each frame while missing, since the controller may be created later.
            scoreController = FindObjectOfType<ScoreController>();
            text = GetComponent<Text>();
        }

        // Update is called once per frame
        void Update()
        {
            if (!scoreController)
            {
                scoreController = FindObjectOfType<ScoreController>();
                if (!scoreController) return;
            }

            int squats = scoreController.squats;

            text.text = squats.ToString();
        }
    }
}
