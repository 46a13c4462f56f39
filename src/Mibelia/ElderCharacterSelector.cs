using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Shows exactly one character, chosen by day of year modulo the count.
    /// </summary>
    public class ElderCharacterSelector : MonoBehaviour
    {
        public GameObject[] playerCharacters;

        private void Awake()
        {
            // Runs at load with tomorrow's date. A later call to SelectCharacter switches to
            // today.
            SelectCharacterForDay(System.DateTime.Now.AddDays(1)); //pre-select the next day's character
        }

        public void SelectCharacter(){
            //selects a character for the current day
            SelectCharacterForDay(System.DateTime.Now);
        }

        public void SelectCharacterForDay(System.DateTime day){
            if (playerCharacters == null || playerCharacters.Length == 0){
                Debug.LogError("No characters to enable");
                return;
            }

            int dayOfYear = day.DayOfYear;
            //the idea is that they can sign up using the same day, and the next day (i.e. if there are 3 characters, they can sign up for today, and tomorrow, so no two people with same character)
            int characterIndex = dayOfYear % playerCharacters.Length;
            for (int i = 0; i < playerCharacters.Length; i++){
                if (i == characterIndex){
                    playerCharacters[i].SetActive(true);
                }else{
                    playerCharacters[i].SetActive(false);
                }
            }
        }

    }
}
