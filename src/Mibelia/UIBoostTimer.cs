/*
 * Fills an hourglass image with the share of a 5-minute boost interval that has passed since the
 * saved last boost time, checking at the physics rate. Until firstGameOfTheDay is set, each check
 * reads the save and updates the fill. Once the interval has passed, it stamps the save with the
 * current time.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIBoostTimer : MonoBehaviour
    {
        public Image hourGlass;
        public SaveController saveController;

        DateTime lastBoost;
        DateTime nextBoost;
        /// <summary>
        /// Built from the static fields, which are initialized before any instance exists, so it is
        /// 0 h 5 min 0 s; changing those fields later does not rebuild it.
        /// </summary>
        TimeSpan timeSpan = new TimeSpan(hours, minutes, seconds);
        public bool firstGameOfTheDay;
        public static int hours = 0;
        public static int minutes = 5;
        public static int seconds = 0;

        // Start is called before the first frame update
        void Start()
        {
            if (saveController == null)
                saveController = FindObjectOfType(typeof(SaveController)) as SaveController;
        }

        private void FixedUpdate()
        {
            CheckBoostTime();
        }

        private void OnEnable()
        {
            if (saveController == null)
                saveController = FindObjectOfType(typeof(SaveController)) as SaveController;
        }

        public void CheckBoostTime()
        {
            if (firstGameOfTheDay == false)
            {
                lastBoost = saveController.gameSave.playDateOverall.lastTimeBoost;
                TimeSpan timePassed = System.DateTime.Now.Subtract(lastBoost);
                // Example: 150 seconds since the last boost, divided by 300 seconds, gives a fill
                // of 0.5.
                hourGlass.fillAmount = (float)(timePassed.TotalSeconds / timeSpan.TotalSeconds); 
                
                if (hourGlass.fillAmount == 1)
                {
                    firstGameOfTheDay = true;
                }

                if (timePassed >= timeSpan)
                {
                    saveController.gameSave.playDateOverall.lastTimeBoost = System.DateTime.Now;
                }
            }
        }
    }
}
