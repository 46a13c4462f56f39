/*
 * Fills the portrait and landscape option labels with the names of the configured difficulty
 * levels each time the panel is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Mibelia
{
    public class UIConfigurationSelection : MonoBehaviour
    {
        public List<TextMeshProUGUI> portraitTexts;
        public List<TextMeshProUGUI> landscapeTexts;

        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
        
        }

        void OnEnable()
        {
            // The loop stops at the shortest of the three lists, so extra labels keep their old
            // text and extra levels go unshown.
            for (int i = 0; i < MibevikData.Instance.DifficultyLevels.Count && (i < portraitTexts.Count) && (i < landscapeTexts.Count); i++)
            {
                DifficultyData data = MibevikData.Instance.DifficultyLevels[i];

                portraitTexts[i].text = data.name;
                landscapeTexts[i].text = data.name;
            }
        }
    }
}
