/*
 * Builds and applies the pair of choices shown on one gate: a left and a right equation whose
 * rounded result replaces the player's number. NewEquations picks the left operation from the
 * player's number and the recent streak kept by MathRunnerMinigame, then picks a right operation
 * that moves the number the same way. It sizes each operand, writes both texts and fades them in.
 * When the player reaches the gate, the minigame first reads GetOperation to record the streak and
 * then calls DoEquation for the new number. MathRunnerEquation evaluates and prints one operation,
 * and the extension methods sort operations into reducing and increasing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Mibelia
{
    public class MathRunnerGate : MonoBehaviour
    {
        /// <summary>
        /// Fully transparent white; texts are set to this before fading in, and BlankTexts resets
        /// them to it.
        /// </summary>
        private Color whiteClear = new Color(1f, 1f, 1f, 0f);
        public MathRunnerEquation leftEquation;
        public MathRunnerEquation rightEquation;
        public TextMeshPro leftText;
        public TextMeshPro rightText;
        public MathRunnerMinigame mathRunner;

        /// <summary>
        /// Returns the operation on the chosen side, where true means right; the minigame records
        /// it in its two-slot streak buffer before applying the equation.
        /// </summary>
        public MathRunnerOperation GetOperation(bool right)
        {
            if (right) return rightEquation.op;
            else return leftEquation.op;
        }
        /// <summary>
        /// Evaluates the chosen side, rounds it to the nearest integer and clamps it to at least 1,
        /// so the number never drops to zero or below: x - 12 on 10 gives -2, and x / 4 on 1 gives
        /// 0.25, which rounds to 0; both end as 1.
        /// </summary>
        public int DoEquation(bool right, int number)
        {
            if (right) return Mathf.Max(Mathf.RoundToInt(rightEquation.Run(number)), 1);
            else return Mathf.Max(Mathf.RoundToInt(leftEquation.Run(number)), 1);
        }
        public void NewEquations(int number)
        {
            MathRunnerOperation leftOp;
            MathRunnerOperation rightOp;

            // Only enum values below opMax can be drawn by the pickers. The range grows with the
            // number: 5 below 10, 7 below 50 and 11 from there up.
            int opMax = 5;
            if (number < 10) opMax = 5;
            else if (number < 50) opMax = 7;
            else opMax = 11;
            // A nonzero static limit from the minigame replaces the size-based range. The minigame
            // sets it to 5 outside hard mode and to 0 in hard mode.
            if(MathRunnerMinigame.maxOperationIndex > 0) opMax = MathRunnerMinigame.maxOperationIndex;


            // The left operation comes from the first rule that matches. Two increases in a row
            // force a reducing operation. Two reductions in a row with a number below 1,000,000
            // force an increasing one. A number below 7 forces increasing, and a number above
            // 1,000,000 forces reducing. Otherwise any allowed operation is drawn. Power is not
            // allowed from 500 upward.
            if (mathRunner.LastTwoOperationsIncrease())
            {
                //force reducing
                leftOp = GetNewReducingOperation(opMax);
            }
            else if(mathRunner.LastTwoOperationsReduce() && number < 1000000)
            {
                //force increasing
                leftOp = GetNewIncreasingOperation(opMax, number < 500);
            }
            else if(number < 7)
            {
                //force increasing
                leftOp = GetNewIncreasingOperation(opMax, number < 500);
            }
            else if(number > 1000000)
            {
                //force reducing
                leftOp = GetNewReducingOperation(opMax);
            }
            else
            {
                leftOp = GetNewOperation(opMax, number < 500);
            }

            // Equals sets the number outright, so its target is drawn here and the right side is
            // matched against it. If the target is above the current number, the right side also
            // increases; otherwise it decreases.
            if (leftOp == MathRunnerOperation.Equals)
            {
                float leftOperand;
                // Below 8 the target is 2 to 15, because the integer Random.Range excludes its
                // upper bound. Otherwise it uses integer halving and doubling, so 20 gives a
                // target from 10 to 39.
                if (number < 8)
                {
                    leftOperand = Random.Range(2, 16);
                }
                else
                {
                    //Max is either: Half of player number, or double.
                    leftOperand = Mathf.Max(Mathf.RoundToInt(Random.Range(number / 2, number * 2)), 1);
                }


                float rightOperand = 1f;
                // An increasing right side is Plus 5 to 15 or Times 2 to 4, with even odds. A
                // decreasing one is Minus 5 to 15 or Divided 2 to 4. All of these are integer
                // draws with exclusive upper bounds.
                if (leftOperand > number)
                {
                    if(Random.value < 0.5f)
                    {
                        //increasing
                        rightOp = MathRunnerOperation.Plus;
                        rightOperand = Random.Range(5, 16);
                    }
                    else
                    {
                        rightOp = MathRunnerOperation.Times;
                        rightOperand = Random.Range(2, 5);
                    }
                }
                else
                {
                    //decreasing
                    if (Random.value < 0.5f)
                    {
                        rightOp = MathRunnerOperation.Minus;
                        rightOperand = Random.Range(5, 16);
                    }
                    else
                    {
                        rightOp = MathRunnerOperation.Divided;
                        rightOperand = Random.Range(2, 5);
                    }
                }


                leftEquation.op = leftOp;
                leftEquation.operand = leftOperand;
                // Only Sin and Cos read operandOther, and neither is ever drawn here, so it is
                // zeroed.
                leftEquation.operandOther = 0f;

                rightEquation.op = rightOp;
                rightEquation.operand = rightOperand;
                rightEquation.operandOther = 0f;
            }
            else if (leftOp.IsReducing())
            {
                // A reducing left side gets a reducing right side, so the player chooses between
                // two ways of lowering the number.
                rightOp = GetNewReducingOperation(opMax);
                leftEquation.op = leftOp;
                leftEquation.operand = GetOperandForOperation(leftOp, number);
                leftEquation.operandOther = 0f;

                rightEquation.op = rightOp;
                rightEquation.operand = GetOperandForOperation(rightOp, number);
                rightEquation.operandOther = 0f;
            }
            else
            {
                // Only Equals, Sin and Cos are neither reducing nor increasing, and Sin and Cos
                // are never drawn. So the left side here is increasing, and the right side is
                // drawn from the increasing picker, which can also return Equals.
                rightOp = GetNewIncreasingOperation(opMax, number < 500);
                leftEquation.op = leftOp;
                leftEquation.operand = GetOperandForOperation(leftOp, number);
                leftEquation.operandOther = 0f;

                rightEquation.op = rightOp;
                rightEquation.operand = GetOperandForOperation(rightOp, number);
                rightEquation.operandOther = 0f;
            }

            //Gates fade in from clear
            leftText.color = whiteClear;
            rightText.color = whiteClear;

            // Texts are written while fully transparent and only become visible through the fade.
            leftText.text = leftEquation.EquationString();
            rightText.text = rightEquation.EquationString();
            StartCoroutine(FadeTextIn());
        }

        public void BlankTexts()
        {
            leftText.color = whiteClear;
            rightText.color = whiteClear;
        }


        /// <summary>
        /// Lerps both texts from clear to white over about one second of scaled time, then sets
        /// plain white, since the last step stops short of 1.
        /// </summary>
        private IEnumerator FadeTextIn()
        {
            float timer = 0f;
            while(timer < 1f)
            {
                leftText.color = Color.Lerp(whiteClear, Color.white, timer);
                rightText.color = Color.Lerp(whiteClear, Color.white, timer);

                timer += Time.deltaTime;
                yield return null;
            }
            leftText.color = Color.white;
            rightText.color = Color.white;
        }


        /// <summary>
        /// Draws an enum value below maxIndex and redraws by recursion while it is Sin or Cos, or
        /// Power when Power is not allowed.
        /// </summary>
        private MathRunnerOperation GetNewOperation(int maxIndex, bool allowPow = true)
        {
            MathRunnerOperation newOp = ((MathRunnerOperation)Random.Range(0, maxIndex));
            if (newOp == MathRunnerOperation.Power && allowPow == false || newOp == MathRunnerOperation.Sin || newOp == MathRunnerOperation.Cos)
            {
                return GetNewOperation(maxIndex, allowPow);
            }
            else
            {
                return newOp;
            }
        }
        /// <summary>
        /// Same redraw loop, keeping only reducing operations other than Sin and Cos.
        /// </summary>
        private MathRunnerOperation GetNewReducingOperation(int maxIndex)
        {
            MathRunnerOperation newOp = ((MathRunnerOperation)Random.Range(0, maxIndex));
            if (!newOp.IsReducing() || newOp == MathRunnerOperation.Sin || newOp == MathRunnerOperation.Cos)
            {
                return GetNewReducingOperation(maxIndex);
            }
            else
            {
                return newOp;
            }
        }
        /// <summary>
        /// Same redraw loop, rejecting reducing operations, Sin, Cos, and Power when it is not
        /// allowed; Equals passes this filter.
        /// </summary>
        private MathRunnerOperation GetNewIncreasingOperation(int maxIndex, bool allowPow = true)
        {
            MathRunnerOperation newOp = ((MathRunnerOperation)Random.Range(0, maxIndex));
            if ((newOp == MathRunnerOperation.Power && allowPow == false) || newOp.IsReducing() || newOp == MathRunnerOperation.Sin || newOp == MathRunnerOperation.Cos)
            {
                return GetNewIncreasingOperation(maxIndex, allowPow);
            }
            else
            {
                return newOp;
            }
        }
        /// <summary>
        /// Draws from all 11 values, excluding Power, Sin and Cos.
        /// </summary>
        private MathRunnerOperation GetNewOperationNoPow()
        {
            MathRunnerOperation newOp = ((MathRunnerOperation)Random.Range(0, 11));
            if (newOp == MathRunnerOperation.Power || newOp == MathRunnerOperation.Sin || newOp == MathRunnerOperation.Cos)
            {
                return GetNewOperationNoPow();
            }
            else
            {
                return newOp;
            }
        }

        //Depending on operation, return different values to make for more consistently difficult tasks.
        private float GetOperandForOperation(MathRunnerOperation operation, float number)
        {
            // Operands scale with the player's number for the additive and Equals cases and stay
            // small for multiplicative ones.
            switch (operation)
            {
                // The float Random.Range includes both ends, so 20 gives 10 to 40 before rounding.
                case MathRunnerOperation.Equals:
                    //Max is either: Half of player number, or double.
                    return Mathf.Max(Mathf.RoundToInt(Random.Range(number / 2f, number * 2f)), 1);
                // With 8, the range is 2 to 15, because the minimum upper bound of 15 replaces 12.
                case MathRunnerOperation.Plus:
                    //Increase player number between 1/4 and 1.5x (min 15)
                    return Random.Range(number / 4f, Mathf.Max(number * 1.5f, 15f));
                // With 100, the operand is 25 to 90, so the result lands between 10 and 75.
                case MathRunnerOperation.Minus:
                    //Reduce player number to between 1/4 and 9/10.
                    return Random.Range(number / 4f, number * 0.9f);
                case MathRunnerOperation.Times:
                    //Multiply between 2~9 (otherwise the number gets way too big far too fast)
                    return Random.Range(2, 10);
                case MathRunnerOperation.Divided:
                    // Integer draw from 2 up to, but not including, the rounded square root, which
                    // is at least 5: 100 gives 2 to 9, and 9 gives 2 to 4.
                    return Random.Range(2, Mathf.RoundToInt(Mathf.Max(Mathf.Sqrt(number), 5)));
                case MathRunnerOperation.SquareRoot:
                    // Square root, Log and Ln ignore the operand; Power always uses 2, so the gate
                    // offers x ^ 2.
                    return 1f;
                case MathRunnerOperation.Power:
                    return 2f;
                case MathRunnerOperation.Sin:
                    return 1f;
                case MathRunnerOperation.Cos:
                    return 1f;
                case MathRunnerOperation.Log:
                    return 1f;
                case MathRunnerOperation.Ln:
                    return 1f;
                default:
                    return 1f;
            }
        }
    }

    /// <summary>
    /// Serializable so Unity can store and show it as a field on the gate.
    /// </summary>
    [System.Serializable]
    public struct MathRunnerEquation
    {
        public MathRunnerOperation op;
        public float operand;
        /// <summary>
        /// Read only by Sin and Cos, as the factor on the angle term.
        /// </summary>
        public float operandOther;

        /// <summary>
        /// Evaluates in floating point, so Divided can give a fraction. Sin and Cos add
        /// operandOther times the sine or cosine of operand taken in degrees. DoEquation does the
        /// rounding and clamping.
        /// </summary>
        public float Run(int number)
        {
            switch (op)
            {
                case MathRunnerOperation.Equals:
                    return operand;
                case MathRunnerOperation.Plus:
                    return number + operand;
                case MathRunnerOperation.Minus:
                    return number - operand;
                case MathRunnerOperation.Times:
                    return number * operand;
                case MathRunnerOperation.Divided:
                    return number / operand;
                case MathRunnerOperation.SquareRoot:
                    return Mathf.Sqrt(number);
                case MathRunnerOperation.Power:
                    return Mathf.Pow(number, operand);
                case MathRunnerOperation.Sin:
                    return (number + (operandOther * Mathf.Sin(operand * Mathf.PI / 180f)));
                case MathRunnerOperation.Cos:
                    return (number + (operandOther * Mathf.Cos(operand * Mathf.PI / 180f)));
                case MathRunnerOperation.Log:
                    // Log is base 10 and Ln is the natural log; with the clamp in DoEquation, Log
                    // of 5 (0.70) rounds to 1.
                    return Mathf.Log10(number);
                case MathRunnerOperation.Ln:
                    return Mathf.Log(number);
                default:
                    return number;
            }
        }

        /// <summary>
        /// Gate text uses x for the player's number. Operands print with no decimals and the
        /// minigame's culture grouping, so a Plus operand of 12.6 shows as 13 while Run still adds
        /// 12.6.
        /// </summary>
        public string EquationString()
        {
            switch (op)
            {
                case MathRunnerOperation.Equals:
                    return string.Format("x = {0}", operand.ToString("N0", MathRunnerMinigame.numberCulture));
                case MathRunnerOperation.Plus:
                    return string.Format("x + {0}", operand.ToString("N0", MathRunnerMinigame.numberCulture));
                case MathRunnerOperation.Minus:
                    return string.Format("x - {0}", operand.ToString("N0", MathRunnerMinigame.numberCulture));
                case MathRunnerOperation.Times:
                    return string.Format("x * {0}", operand.ToString("N0", MathRunnerMinigame.numberCulture));
                case MathRunnerOperation.Divided:
                    return string.Format("x / {0}", operand.ToString("N0", MathRunnerMinigame.numberCulture));
                case MathRunnerOperation.SquareRoot:
                    return string.Format("Sqrt(x)");
                case MathRunnerOperation.Power:
                    return string.Format("x ^ {0}", operand.ToString("N0", MathRunnerMinigame.numberCulture));
                case MathRunnerOperation.Sin:
                    // Sin and Cos print raw float values without the culture format.
                    return string.Format("x + {0} * Sin({1})", operandOther, operand);
                case MathRunnerOperation.Cos:
                    return string.Format("x + {0} * Cos({1})", operandOther, operand);
                case MathRunnerOperation.Log:
                    return string.Format("Log(x)");
                case MathRunnerOperation.Ln:
                    return string.Format("Ln(x)");
                default:
                    return "NONE";
            }
        }
    }

    /// <summary>
    /// Equals, Sin and Cos belong to neither group, so they end a streak in the minigame's checks.
    /// </summary>
    static class MathRunnerOperationMethods
    {
        public static bool IsReducing(this MathRunnerOperation mro)
        {
            if (mro == MathRunnerOperation.Minus || mro == MathRunnerOperation.Divided || mro == MathRunnerOperation.SquareRoot || mro == MathRunnerOperation.Ln || mro == MathRunnerOperation.Log)
                return true;
            return false;
        }
        public static bool IsIncreasing(this MathRunnerOperation mro)
        {
            if (mro == MathRunnerOperation.Plus || mro == MathRunnerOperation.Times || mro == MathRunnerOperation.Power)
                return true;
            return false;
        }
    }
}
