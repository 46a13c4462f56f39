/*
 * Pages through program category screens with matching page-indicator sprites, and turns a
 * button's int into a Program. SelectProgram stores the Program in MibevikData, hands it to the
 * PlayerController and raises the static selected flag. ProgramMethods adds extension methods that
 * map each Program to a duration, a category number and string, a difficulty string and number,
 * and a level key. Any value other than the six listed programs, such as Casual, falls through to
 * the category 3 defaults.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIProgramSelection : MonoBehaviour
    {
        /// <summary>
        /// Static bool used on UIController to see if player should automatically be
        /// switched to already created Playthroug view.
        /// </summary>
        public static bool selected = false;

		// Category 1 = Sqatting down to floor
		// Category 2 = Squatting to chair
		// Category 3 = Casual
        public GameObject[] categories;
        /// <summary>
        /// Matched to categories by index; every index is given the unselected sprite except the
        /// current one.
        /// </summary>
        public Image[] pageIndicators;
        public Sprite selectedPage;
        public Sprite unselectedPage;
        private int categoryIndex = 0;

        /// <summary>
        /// Each enable clears selected and returns to the first category, so categories must not be
        /// empty.
        /// </summary>
        private void OnEnable()
        {
            selected = false;
            categoryIndex = 0;
            for (int i = 0; i < categories.Length; i++)
            {
                if (i == categoryIndex)
                {
                    categories[i].SetActive(true);
                }
                else
                {
                    categories[i].SetActive(false);
                }
            }
            for (int i = 0; i < pageIndicators.Length; i++)
            {
                if (i == categoryIndex)
                {
                    pageIndicators[i].sprite = selectedPage;
                }
                else
                {
                    pageIndicators[i].sprite = unselectedPage;
                }
            }
        }

        /// <summary>
        /// Wraps by jumping to the far end instead of by remainder. With 3 categories, index 0 and
        /// move -1 gives 2, and index 2 and move +1 gives 0. A larger step also lands on an end:
        /// from 0, move -5 gives 2 and move +5 gives 0.
        /// </summary>
        public void ScrollIndex(int move)
        {
            categories[categoryIndex].SetActive(false);
            categoryIndex += move;
            if (categoryIndex < 0)
                categoryIndex = categories.Length - 1;
            if (categoryIndex >= categories.Length)
                categoryIndex = 0;
            categories[categoryIndex].SetActive(true);
            for(int i = 0; i < pageIndicators.Length; i++)
            {
                if(i == categoryIndex)
                {
                    pageIndicators[i].sprite = selectedPage;
                }
                else
                {
                    pageIndicators[i].sprite = unselectedPage;
                }
            }
        }

        /// <summary>
        /// An int that Program does not define, such as 99, logs an error and becomes Casual.
        /// </summary>
        public void SelectProgram(int prog)
        {
            Program program;
            if (Enum.IsDefined(typeof(Program), prog))
            {
                program = (Program)prog;
            }
            else
            {
                Debug.LogError("Unknown program value: " + prog);
                program = Program.Casual;
            }

            MibevikData.Instance.program = program;
            Debug.Log("Selecting program " + program);

            // If no PlayerController exists, only an error is logged; MibevikData already holds
            // the program and selected is still set.
            PlayerController pc = FindObjectOfType<PlayerController>();
            if (pc == null)
            {
                Debug.LogError("Could not find player to set program");
            }
            else
            {
                pc.SetProgram(program);
            }
            selected = true;

        }
    }

    static class ProgramMethods
    {

        /// <summary>
        /// Returns 180 for Sit, Stand and Walk, 600 for Easy, Normal and Advanced, and -1 for
        /// anything else, Casual included.
        /// </summary>
        public static float GetDuration(this Program p)
        {
            switch (p)
            {
                case Program.Sit:
                case Program.Stand:
                case Program.Walk:
                    return 180.0f;
                case Program.Easy:
                case Program.Normal:
                case Program.Advanced:
                    return 600.0f;
            }
            return -1.0f;
        }

        /// <summary>
        /// The strings match GetCategory's numbers: 1, 2 and 3 for the same groups.
        /// </summary>
        public static string GetCategoryString(this Program p)
        {
            switch (p)
            {
                case Program.Sit:
                case Program.Stand:
                case Program.Walk:
                    return "Category1";
                case Program.Easy:
                case Program.Normal:
                case Program.Advanced:
                    return "Category2";
            }
            return "Category3";
        }

        public static int GetCategory(this Program p)
        {
            switch (p)
            {
                case Program.Sit:
                case Program.Stand:
                case Program.Walk:
                    return 1;
                case Program.Easy:
                case Program.Normal:
                case Program.Advanced:
                    return 2;
            }
            return 3;
        }

        /// <summary>
        /// Each key joins the category number, the program's position within it and its name;
        /// anything outside the six gives the Casual key.
        /// </summary>
        public static string GetDifficultyString(this Program p)
        {

            switch (p)
            {
                case Program.Sit:
                    return "Category11Sit";
                case Program.Stand:
                    return "Category12Stand";
                case Program.Walk:
                    return "Category13Walk";
                case Program.Easy:
                    return "Category21Easy";
                case Program.Normal:
                    return "Category22Normal";
                case Program.Advanced:
                    return "Category23Advanced";
            }
            return "Category3Casual";
        }

        /// <summary>
        /// Sit, Stand, Walk and Easy give 1, Normal gives 3 and Advanced gives 5, within the same 1
        /// to 5 range that UIOptionsPanel writes to difficultyLevel.
        /// </summary>
        public static int GetDifficulty(this Program p)
        {

            switch (p)
            {
                case Program.Sit:
                case Program.Stand:
                case Program.Walk:
                    return 1;
                case Program.Easy:
                    return 1;
                case Program.Normal:
                    return 3;
                case Program.Advanced:
                    return 5;
            }
            return 1;
        }

        /// <summary>
        /// Gives a P_ key per program, with P_CASUAL for any other value.
        /// </summary>
        public static string GetLevelKey(this Program p)
        {
            switch (p)
            {
                case Program.Sit:
                    return "P_SIT";
                case Program.Stand:
                    return "P_STAND";
                case Program.Walk:
                    return "P_WALK";
                case Program.Easy:
                    return "P_EASY";
                case Program.Normal:
                    return "P_NORMAL";
                case Program.Advanced:
                    return "P_ADVANCED";
            }
            return "P_CASUAL";
        }
    }
}
