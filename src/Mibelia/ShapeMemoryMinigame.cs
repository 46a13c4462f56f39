/*
 * Runs a short memory quiz: a sequence of colored shapes is shown and spoken one at a time, then
 * one yes/no statement about the sequence is posed and answered through a hand-raise prompt.
 * StartGame, called directly or once the tutorial is closed, picks a random mode and sequence with
 * ChooseShapes and starts the ShapeGame coroutine. ShapeGame shows the shapes, builds the
 * statement text and voice, polls the prompt, gives feedback, and then either starts another round
 * or ends the game. Text comes from LocalizationManager and audio from AudioController; the name
 * arrays are rebuilt from localized text in Start, so ShapeGame relies on Start having run. The
 * score builds up in points and is handed to ShapeMemoryManager at the end.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class ShapeMemoryMinigame : MonoBehaviour
    {
        /// <summary>
        /// Chooses what the closing statement is about: the shape and color at one position (three
        /// items shown), how many times one shape appeared, or how many items had one color (four
        /// items shown for the last two).
        /// </summary>
        enum ShapeGameMode
        {
            RememberShape,
            RememberSame,
            RememberColor
        }

        public Image shapeImage;
        public Transform shapeBox;
        public AudioListener audioListener;

        public TextMeshProUGUI questionMark;
        public TextMeshProUGUI portraitQuestion;
        public TextMeshProUGUI landscapeQuestion;
        public TextMeshProUGUI questionCorrect;

        /// <summary>
        /// Yes/no answer prompt; ShapeGame polls its selection, selectionDone and timedOut members.
        /// </summary>
        public UIQuestionFlexible handRaiseQuestion;

        /// <summary>
        /// Lookup tables indexed by the shape and color numbers stored in shapeOrder. SetNames
        /// replaces shapeNames, colorNames and ordinals with localized text, so any inspector
        /// values for those three are overwritten.
        /// </summary>
        public Sprite[] shapeSprites;
        public string[] shapeNames;
        public Color[] colors;
        public string[] colorNames;
        public string[] ordinals;

        /// <summary>
        /// The question label that matches the screen orientation; Awake chooses it and every
        /// prompt and caption writes to it.
        /// </summary>
        TextMeshProUGUI currentQuestionText;
        /// <summary>
        /// At 1, ShapeGame ends the game after its first round instead of starting another.
        /// </summary>
        int roundsInGame = 1;

        /// <summary>
        /// Session score, 15 per correct answer, passed on in GameEnding.
        /// </summary>
        int points;
        int round;

        /// <summary>
        /// True while the tutorial loop runs; TutorialCloseChecker polls only while it is set.
        /// </summary>
        bool tutorialShowing;

        /// <summary>
        /// When set, Start shows the tutorial; when clear, Start disables the audio listener and
        /// nothing starts until ShowTutorial or StartGame is called.
        /// </summary>
        public bool standalone;

        PoseNetPoseDecoder poseNet;

        ShapeGameMode mode;
        /// <summary>
        /// Sequence for the current round: x indexes shapeSprites and shapeNames, y indexes colors
        /// and colorNames.
        /// </summary>
        Vector2Int[] shapeOrder;

        float shapeTimer;

        /// <summary>
        /// End-screen and tutorial canvas taken from UIController; GameEnding, Tutorial,
        /// TutorialCloseChecker and StartGame use it without a null check.
        /// </summary>
        UIMinigameCanvas minigameCanvas;

        void Awake()
        {
            if (UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }

            // Width over height decides the layout. For example, 1920x1080 gives about 1.78, which
            // picks the landscape label and scales the shape box by 1.25; a square or taller
            // screen keeps the portrait label.
            float ratio = (float)Screen.width / Screen.height;
            if (ratio > 1)
            {
                currentQuestionText = landscapeQuestion;
                landscapeQuestion.gameObject.SetActive(true);
                portraitQuestion.gameObject.SetActive(false);
                shapeBox.localScale = new Vector3(1.25f, 1.25f, 1.0f);
            }
            else
            {
                currentQuestionText = portraitQuestion;
                landscapeQuestion.gameObject.SetActive(false);
                portraitQuestion.gameObject.SetActive(true);
            }
        }

        // Start is called before the first frame update
        void Start()
        {

            // A non-standalone instance only turns off the audio listener here and leaves the
            // start to the public ShowTutorial or StartGame.
            if (standalone)
            {
                ShowTutorial();
            }
            else
            {
                audioListener.enabled = false;
            }
            // The question mark stays hidden until a statement is asked.
            questionMark.enabled = false;
            SetNames();
        }

        /// <summary>
        /// Must run before ShapeGame reads the names. The three shape names and four color names
        /// use the same indices as shapeSprites and colors, and the five ordinals cover the longest
        /// sequence of four. ConjugateShape and ConjugateColor compare against these exact strings.
        /// </summary>
        private void SetNames()
        {
            shapeNames = new string[]
            {
                LocalizationManager.instance.GetText("I_SHAPE_CIRCLE"),
                LocalizationManager.instance.GetText("I_SHAPE_SQUARE"),
                LocalizationManager.instance.GetText("I_SHAPE_TRIANGLE")
            };

            colorNames = new string[]
            {
                LocalizationManager.instance.GetText("I_SHAPE_RED"),
                LocalizationManager.instance.GetText("I_SHAPE_BLUE"),
                LocalizationManager.instance.GetText("I_SHAPE_GREEN"),
                LocalizationManager.instance.GetText("I_SHAPE_YELLOW"),
            };

            ordinals = new string[] {
                LocalizationManager.instance.GetText("I_ORDINAL1"),
                LocalizationManager.instance.GetText("I_ORDINAL2"),
                LocalizationManager.instance.GetText("I_ORDINAL3"),
                LocalizationManager.instance.GetText("I_ORDINAL4"),
                LocalizationManager.instance.GetText("I_ORDINAL5")
                };
        }

        // Update is called once per frame
        void Update()
        {

        }

        void ChooseShapes()
        {
            // Integer Random.Range excludes its upper bound, so modeInt is 0, 1 or 2, one value
            // per enum member.
            int modeInt = UnityEngine.Random.Range(0, 3);
            mode = (ShapeGameMode)modeInt;

            switch (mode)
            {
                case ShapeGameMode.RememberShape:
                    // The position mode shows three items; both counting modes show four.
                    shapeOrder = new Vector2Int[3];
                    break;
                case ShapeGameMode.RememberSame:
                    shapeOrder = new Vector2Int[4];
                    break;
                case ShapeGameMode.RememberColor:
                    shapeOrder = new Vector2Int[4];
                    break;
            }

            int lastShape = -1;
            int lastColor = -1;

            int index = 0;
            // Only the previous item is compared, so a value can come back after a gap: with three
            // sprites the shapes 0, 1, 0 are allowed, but 0, 0 is not.
            for (int i = 0; i < shapeOrder.Length; i++)
            {
                index = UnityEngine.Random.Range(0, shapeSprites.Length);
                // A repeated shape moves to the next index with wraparound; with three sprites, 2
                // becomes (2 + 1) % 3 = 0.
                if (index == lastShape)
                {
                    index = (index + 1) % (shapeSprites.Length);
                }

                int colorIndex = UnityEngine.Random.Range(0, colors.Length);
                // A repeated color gets the same step-and-wrap treatment.
                if (colorIndex == lastColor)
                {
                    colorIndex = (colorIndex + 1) % (shapeSprites.Length);
                }

                shapeOrder[i] = new Vector2Int(index, colorIndex);
                lastColor = colorIndex;
                lastShape = index;
            }
        }

        /// <summary>
        /// Maps a count to a voice clip key; counts 0 to 5 have clips and any other count yields an
        /// empty key.
        /// </summary>
        string VoiceForNumber(int number)
        {
            switch (number)
            {
                case 0:
                    return "ShapeMemory_None";
                case 1:
                    return "ShapeMemory_NumOne";
                case 2:
                    return "ShapeMemory_NumTwo";
                case 3:
                    return "ShapeMemory_NumThree";
                case 4:
                    return "ShapeMemory_NumFour";
                case 5:
                    return "ShapeMemory_NumFive";
            }

            return "";
        }
        /// <summary>
        /// One-based position 1 to 5 to its voice key, so callers add 1 to the zero-based index.
        /// </summary>
        string VoiceForOrdinal(int number)
        {
            switch (number)
            {
                case 1:
                    return "ShapeMemory_First";
                case 2:
                    return "ShapeMemory_Second";
                case 3:
                    return "ShapeMemory_Third";
                case 4:
                    return "ShapeMemory_Fourth";
                case 5:
                    return "ShapeMemory_Fifth";
            }
            return "";
        }
        /// <summary>
        /// Any count other than 1, including 0, picks the plural clip, matching how counts are read
        /// out in the counting statements.
        /// </summary>
        string VoiceForColor(int number, int color)
        {
            bool plural = number != 1;
            switch (color)
            {
                case 0:
                    if (!plural)
                        return "ShapeMemory_Red";
                    else
                        return "ShapeMemory_Reds";
                case 1:
                    if (!plural)
                        return "ShapeMemory_Blue";
                    else
                        return "ShapeMemory_Blues";
                case 2:
                    if (!plural)
                        return "ShapeMemory_Green";
                    else
                        return "ShapeMemory_Greens";
                case 3:
                    if (!plural)
                        return "ShapeMemory_Yellow";
                    else
                        return "ShapeMemory_Yellows";
            }
            return "";
        }
        /// <summary>
        /// Shape index 3 has no sprite; it selects the generic word for shape, which the color
        /// statement uses as its noun.
        /// </summary>
        string VoiceForShape(int number, int shape)
        {
            bool plural = number != 1;
            switch (shape)
            {
                case 0:
                    if (!plural)
                        return "ShapeMemory_Circle";
                    else
                        return "ShapeMemory_Circles";
                case 1:
                    if (!plural)
                        return "ShapeMemory_Square";
                    else
                        return "ShapeMemory_Squares";
                case 2:
                    if (!plural)
                        return "ShapeMemory_Triangle";
                    else
                        return "ShapeMemory_Triangles";
                case 3:
                    if (!plural)
                        return "ShapeMemory_TheShape";
                    else
                        return "ShapeMemory_Shapes";
            }
            return "";
        }
        /// <summary>
        /// Speaks the color and then the shape, starting the shape clip 0.1 s before the color clip
        /// ends so the two words run together.
        /// </summary>
        IEnumerator CurrentShapeVoice(string number, string color, string shape)
        {

            float clipLength = AudioController.instance.PlayLocalizedVoice(color);

            yield return new WaitForSeconds(clipLength - 0.1f);

            clipLength = AudioController.instance.PlayLocalizedVoice(shape);
            yield return null;
        }

        /// <summary>
        /// One full round; callers run ChooseShapes first so that mode and shapeOrder are set.
        /// Timing is a 3 s instruction, a 1 s pause, 3.5 s per item, then 1 s before the statement,
        /// so four items are on screen for 14 s.
        /// </summary>
        IEnumerator ShapeGame()
        {
            // Hides any feedback left over from a previous round before the instruction appears.
            questionMark.enabled = false;
            questionCorrect.enabled = false;
            shapeImage.enabled = false;

            currentQuestionText.text = LocalizationManager.instance.GetText("I_SHAPE_REMEMBER");
            yield return new WaitForSeconds(3.0f);
            currentQuestionText.text = "";

            yield return new WaitForSeconds(1.0f);

            shapeImage.enabled = true;


            for (int i = 0; i < shapeOrder.Length; ++i)
            {
                int shape = shapeOrder[i].x;
                int color = shapeOrder[i].y;


                shapeImage.sprite = shapeSprites[shape];
                shapeImage.color = colors[color];

                // The caption reads like "2: <color> <shape>", numbering items from one in step
                // with the spoken number key.
                currentQuestionText.text = string.Format("{0}: {1} {2}", (i + 1).ToString(), colorNames[color], shapeNames[shape]);
                // The voice runs as its own coroutine, so it plays during the 3.5 s display
                // instead of delaying it.
                StartCoroutine(CurrentShapeVoice(VoiceForNumber(i + 1), VoiceForColor(1, color), VoiceForShape(1, shape)));
                yield return new WaitForSeconds(3.5f);
            }
            currentQuestionText.text = "";
            shapeImage.enabled = false;
            yield return new WaitForSeconds(1.0f);


            // truth records whether the statement about to be shown is accurate; the player's
            // yes/no answer is scored against it.
            bool truth = true;
            int correctNumber = 1;
            int askIndex = 0;

            questionMark.enabled = true;
            switch (mode)
            {
                case ShapeGameMode.RememberShape:
                    // About 80% of the time the last item cannot be asked: with three items,
                    // Range(0, 2) gives position 0 or 1. Otherwise any of the three positions can
                    // come up.
                    if (UnityEngine.Random.value > 0.2f)
                    {
                        askIndex = UnityEngine.Random.Range(0, shapeOrder.Length - 1);
                    }
                    else
                    {
                        askIndex = UnityEngine.Random.Range(0, shapeOrder.Length);
                    }

                    int shape = shapeOrder[askIndex].x;
                    int color = shapeOrder[askIndex].y;

                    // About 40% of the time the statement is made false by swapping in a different
                    // shape. The color is re-rolled freely and may match, but the shape always
                    // differs, so the statement stays false.
                    if (UnityEngine.Random.value > 0.6f)
                    {
                        truth = false;
                        int choiceIndex = UnityEngine.Random.Range(0, shapeSprites.Length);
                        if (choiceIndex == shape)
                        {
                            choiceIndex = (choiceIndex + 1) % (shapeSprites.Length);
                        }
                        shape = choiceIndex;

                        color = UnityEngine.Random.Range(0, colors.Length);
                    }

                    handRaiseQuestion.EnableWithQuestion("shape", null, false, MibevikData.Instance.verticalSelection);

                    // The localized template uses digits as placeholders: 1 becomes the ordinal, 2
                    // the color name and 3 the shape name.
                    currentQuestionText.text = LocalizationManager.instance.GetText("I_SHAPE_QUESTION_1")
                        .Replace("1", ordinals[askIndex])
                        .Replace("2", colorNames[color])
                        .Replace("3", shapeNames[shape]);

                    // The ordinal key is one-based, hence askIndex + 1.
                    StartCoroutine(QuestionVoice(mode, VoiceForOrdinal(askIndex + 1), VoiceForColor(1, color), VoiceForShape(1, shape)));
                    break;
                case ShapeGameMode.RememberSame:
                    // Any of the three shapes may be asked, even one absent from the sequence; in
                    // that case the true count is 0.
                    askIndex = UnityEngine.Random.Range(0, shapeNames.Length);

                    if (UnityEngine.Random.value > 0.6f)
                    {
                        truth = false;
                    }

                    correctNumber = 0;
                    for (int i = 0; i < shapeOrder.Length; ++i)
                    {
                        if (shapeOrder[i].x == askIndex)
                        {
                            correctNumber++;
                        }
                    }

                    handRaiseQuestion.EnableWithQuestion("shape", null, false, MibevikData.Instance.verticalSelection);


                    // The offered wrong count always differs from the true count by one: 0 gives
                    // 1, 1 gives 2, 2 gives 1 and 3 gives 2.
                    int wrongChoice = correctNumber >= 2 ? correctNumber - 1 : correctNumber + 1;
                    if (truth)
                    {
                        // Placeholder 2 is filled before 1 because 1 is replaced with the digit
                        // count; replacing 1 first would turn a count of 2 into a digit that the
                        // following pass for 2 rewrites.
                        currentQuestionText.text = LocalizationManager.instance.GetText("I_SHAPE_QUESTION_2")
                            .Replace("2", ConjugateShape(correctNumber, shapeNames[askIndex]))
                            .Replace("1", correctNumber.ToString());
                    }
                    else
                    {
                        currentQuestionText.text = LocalizationManager.instance.GetText("I_SHAPE_QUESTION_2")
                            .Replace("2", ConjugateShape(wrongChoice, shapeNames[askIndex]))
                            .Replace("1", wrongChoice.ToString());
                    }

                    // The RememberSame branch of QuestionVoice ignores the empty third key.
                    StartCoroutine(QuestionVoice(mode, VoiceForNumber(truth ? correctNumber : wrongChoice), VoiceForShape(truth ? correctNumber : wrongChoice, askIndex), ""));

                    break;
                case ShapeGameMode.RememberColor:
                    // Any of the four colors may be asked; a color missing from the sequence gives
                    // a count of 0.
                    askIndex = UnityEngine.Random.Range(0, colorNames.Length);

                    if (UnityEngine.Random.value > 0.6f)
                    {
                        truth = false;
                    }

                    correctNumber = 0;
                    for (int i = 0; i < shapeOrder.Length; ++i)
                    {
                        if (shapeOrder[i].y == askIndex)
                        {
                            correctNumber++;
                        }
                    }

                    handRaiseQuestion.EnableWithQuestion("shape", null, false, MibevikData.Instance.verticalSelection);

                    wrongChoice = correctNumber >= 2 ? correctNumber - 1 : correctNumber + 1;
                    if (truth)
                    {
                        // Placeholder 1 takes the count and is filled last, after 2 and 3, so an
                        // inserted count of 2 or 3 is not mistaken for a placeholder. Placeholder
                        // 3 becomes the singular or plural word for shape.
                        currentQuestionText.text = LocalizationManager.instance.GetText("I_SHAPE_QUESTION_3")
                            .Replace("2", ConjugateColor(correctNumber, colorNames[askIndex]))
                            .Replace("3", correctNumber == 1 ? LocalizationManager.instance.GetText("I_SHAPE_SHAPE") : LocalizationManager.instance.GetText("I_SHAPE_SHAPES"))
                            .Replace("1", correctNumber.ToString());
                    }
                    else
                    {
                        currentQuestionText.text = LocalizationManager.instance.GetText("I_SHAPE_QUESTION_3")
                            .Replace("2", ConjugateColor(wrongChoice, colorNames[askIndex]))
                            .Replace("3", wrongChoice == 1 ? LocalizationManager.instance.GetText("I_SHAPE_SHAPE") : LocalizationManager.instance.GetText("I_SHAPE_SHAPES"))
                            .Replace("1", wrongChoice.ToString());
                    }

                    // Shape index 3 selects the generic shape noun, made plural or singular by the
                    // same count.
                    StartCoroutine(QuestionVoice(mode, VoiceForNumber(truth ? correctNumber : wrongChoice), VoiceForColor(truth ? correctNumber : wrongChoice, askIndex), VoiceForShape(truth ? correctNumber : wrongChoice, 3)));

                    break;
            }

            // Polls the prompt once per frame until an answer arrives; a timeout hides the prompt
            // and skips scoring and item feedback.
            bool timeout = false;
            while (!handRaiseQuestion.selectionDone)
            {
                if (handRaiseQuestion.timedOut)
                {

                    handRaiseQuestion.gameObject.SetActive(false);
                    timeout = true;
                    break;
                }
                yield return null;
            }
            if (!timeout)
            {
                questionMark.enabled = false;
                questionCorrect.enabled = true;

                // selection is the player's yes or no, and it is right when it equals truth.
                if (handRaiseQuestion.selection == truth)
                {
                    // Correct!
                    questionCorrect.text = LocalizationManager.instance.GetText("I_CORRECT");
                    AudioController.instance.PlayLocalizedVoice("GroceryUnpack_Correct");
                    points += 15;
                }
                else
                {
                    // Wrong...
                    questionCorrect.text = LocalizationManager.instance.GetText("I_INCORRECT");
                    AudioController.instance.PlayLocalizedVoice("GroceryUnpack_Incorrect");
                }

                switch (mode)
                {
                    case ShapeGameMode.RememberShape:
                        // Shows the real item at askIndex again, not the possibly altered one from
                        // the statement.
                        currentQuestionText.text = LocalizationManager.instance.GetText("I_SHAPE_CORRECT_SHAPE");
                        shapeImage.enabled = true;

                        shapeImage.sprite = shapeSprites[shapeOrder[askIndex].x];
                        shapeImage.color = colors[shapeOrder[askIndex].y];

                        // The spoken correction plays only when a false statement was accepted,
                        // after a 0.95 s pause behind the correct/incorrect voice.
                        if (handRaiseQuestion.selection != truth)
                        {
                            if (!truth) // false-negative assertion
                            {
                                yield return new WaitForSeconds(0.95f);

                                float clipLen = AudioController.instance.PlayLocalizedVoice("ShapeMemory_CorrectWas");

                                yield return new WaitForSeconds(clipLen);
                                // Plays the color clip and then the shape clip, overlapping by 0.1
                                // s as in CurrentShapeVoice.
                                clipLen = AudioController.instance.PlayLocalizedVoice(VoiceForColor(1, shapeOrder[askIndex].y));
                                yield return new WaitForSeconds(clipLen - 0.1f);
                                clipLen = AudioController.instance.PlayLocalizedVoice(VoiceForShape(1, shapeOrder[askIndex].x));
                            }
                        }
                        break;
                    case ShapeGameMode.RememberSame:
                        // Shows the asked shape sprite in white, with the true count on the
                        // question mark label.
                        if (mode == ShapeGameMode.RememberSame)
                        {
                            shapeImage.enabled = true;

                            shapeImage.sprite = shapeSprites[askIndex];
                            shapeImage.color = Color.white;
                            questionMark.enabled = true;
                            questionMark.text = correctNumber.ToString();
                        }
                        else if (mode == ShapeGameMode.RememberColor)
                        {
                            shapeImage.enabled = true;

                            shapeImage.sprite = shapeSprites[0];
                            shapeImage.color = colors[askIndex];
                            questionMark.enabled = true;
                            questionMark.text = correctNumber.ToString();
                        }

                        // As in the position mode, the spoken count is added only when a false
                        // count was accepted.
                        if (handRaiseQuestion.selection != truth)
                        {
                            if (!truth) // false-negative assertion
                            {
                                questionMark.text = correctNumber.ToString();

                                yield return new WaitForSeconds(0.95f);

                                float clipLength = AudioController.instance.PlayLocalizedVoice("ShapeMemory_CorrectAmountWas");

                                yield return new WaitForSeconds(clipLength);

                                clipLength = AudioController.instance.PlayLocalizedVoice(VoiceForNumber(correctNumber));
                            }
                        }

                        break;
                    case ShapeGameMode.RememberColor:
                        if (mode == ShapeGameMode.RememberSame)
                        {
                            shapeImage.enabled = true;

                            shapeImage.sprite = shapeSprites[askIndex];
                            shapeImage.color = Color.white;
                            questionMark.enabled = true;
                            questionMark.text = correctNumber.ToString();
                        }
                        else if (mode == ShapeGameMode.RememberColor)
                        {
                            // In this case the color branch runs: the first sprite is tinted with
                            // the asked color and the true count is shown.
                            shapeImage.enabled = true;

                            shapeImage.sprite = shapeSprites[0];
                            shapeImage.color = colors[askIndex];
                            questionMark.enabled = true;
                            questionMark.text = correctNumber.ToString();
                        }

                        // Same spoken correction as in the shape-counting case.
                        if (handRaiseQuestion.selection != truth)
                        {
                            if (!truth) // false-negative assertion
                            {
                                questionMark.text = correctNumber.ToString();

                                yield return new WaitForSeconds(0.95f);

                                float clipLength = AudioController.instance.PlayLocalizedVoice("ShapeMemory_CorrectAmountWas");

                                yield return new WaitForSeconds(clipLength);

                                clipLength = AudioController.instance.PlayLocalizedVoice(VoiceForNumber(correctNumber));
                            }
                        }
                        break;
                }
            }
            else
            {
                // A timeout gives no points and no item replay, only a timeout message and voice.
                questionMark.enabled = false;
                currentQuestionText.text = LocalizationManager.instance.GetText("I_TIMEOUT");
                AudioController.instance.PlayLocalizedVoice("ShapeMemory_TimeOut");
            }

            // Feedback stays up for 4 s. The display is then reset, including the question mark
            // text that the counting modes replaced with a number.
            yield return new WaitForSeconds(4);

            shapeImage.enabled = false;
            questionMark.enabled = false;
            questionCorrect.enabled = false;
            questionMark.text = "?";
            currentQuestionText.text = "";

            // With roundsInGame at 1, the first round always ends the game; a higher value would
            // choose a new mode and sequence and restart this coroutine.
            round++;
            if (round >= roundsInGame)
            {
                OnGameEnd();
            }
            else
            {
                ChooseShapes();
                StartCoroutine(ShapeGame());
            }
        }

        /// <summary>
        /// Chains the statement's clips, starting each one endOverlap seconds before the previous
        /// one ends. Language ID 0 uses a 0.4 s overlap and others 0.05 s, so a 1.2 s clip is
        /// followed after 0.8 s or 1.15 s.
        /// </summary>
        IEnumerator QuestionVoice(ShapeGameMode mode, string voice1, string voice2, string voice3)
        {
            float clipLength;
            float endOverlap = 0.05f;

            if (LocalizationManager.instance.currentLanguageID == 0)
            {
                endOverlap = 0.4f;
            }

            switch (mode)
            {
                // Spoken order for the position statement: a lead-in, the ordinal, the word for
                // shape, then the color and shape names.
                case ShapeGameMode.RememberShape://assertion
                    clipLength = AudioController.instance.PlayLocalizedVoice("ShapeMemory_WasThe");

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice(voice1);

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice("ShapeMemory_TheShape");

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice(voice2);

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice(voice3);
                    break;
                // Counting by shape: a lead-in, the count, then the shape name matched to that
                // count.
                case ShapeGameMode.RememberSame:
                    clipLength = AudioController.instance.PlayLocalizedVoice("ShapeMemory_WasInSeries");

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice(voice1);

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice(voice2);
                    break;
                // Counting by color: a lead-in, the count, the color, then the generic shape noun.
                case ShapeGameMode.RememberColor:
                    clipLength = AudioController.instance.PlayLocalizedVoice("ShapeMemory_WasInSeries");

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice(voice1);

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice(voice2);

                    yield return new WaitForSeconds(clipLength - endOverlap);

                    clipLength = AudioController.instance.PlayLocalizedVoice(voice3);
                    break;
            }

            yield return null;
        }

        private void OnGameEnd()
        {
            StartCoroutine(GameEnding());
        }

        /// <summary>
        /// Shows the end screen for 3 s with stars from points, then reports points to the
        /// ShapeMemoryManager found in the scene. It passes an empty string when anything was
        /// scored and a single space when nothing was.
        /// </summary>
        private IEnumerator GameEnding()
        {
            minigameCanvas.EnableCanvas();

            if (points > 0)
            {
                minigameCanvas.OpenEndScreen("");
            }
            else
            {
                minigameCanvas.OpenEndScreen(" ");
            }
            minigameCanvas.SetEndStars(points);

            yield return new WaitForSeconds(3);

            minigameCanvas.DisableCanvas();

            FindObjectOfType<ShapeMemoryManager>().MinigameEnd((int)points);
        }

        /// <summary>
        /// A count of 0 also takes the plural path. Language ID 0 appends a suffix; other languages
        /// map only the three exact names listed to fixed forms, and any other name yields a
        /// generic word, so the names must match the localized text from SetNames exactly.
        /// </summary>
        string ConjugateShape(int number, string shape) //adds an s in the end if the number is more than one
        {
            if (number == 1)
            {
                return shape;
            }
            if (LocalizationManager.instance.currentLanguageID == 0)
            {
                return string.Format("{0}s", shape);
            }
            else
            {
                switch (shape)
                {
                    case "Ympyrä":
                        return "Ympyrää";
                    case "Kolmio":
                        return "Kolmiota";
                    case "Neliö":
                        return "Neliötä";
                }
                return "Kuviota";
            }
        }

        /// <summary>
        /// Same scheme as ConjugateShape: a count of 1 or language ID 0 returns the name unchanged,
        /// while other languages map the four listed names and fall back to a generic word.
        /// </summary>
        string ConjugateColor(int number, string color)
        {
            if (number == 1)
            {
                return color;
            }

            if (LocalizationManager.instance.currentLanguageID == 0)
            {
                return color; //in english all colors are uninflected.
            }
            else
            {
                switch (color)
                {
                    case "Punainen":
                        return "Punaista";
                    case "Sininen":
                        return "Sinistä";
                    case "Vihreä":
                        return "Vihreää";
                    case "Keltainen":
                        return "Keltaista";
                }
                return "Väriä";
            }
        }

        /// <summary>
        /// Re-fetches the canvas in case Awake found no UIController, then runs the looping
        /// tutorial together with a checker that starts the game once the player closes it.
        /// </summary>
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        /// <summary>
        /// Polls the canvas once per frame, starting one frame later, and calls StartGame as soon
        /// as the player closes the tutorial.
        /// </summary>
        IEnumerator TutorialCloseChecker()
        {
            yield return null;
            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    StartGame();
                    yield break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Repeats a three-step, 12 s cycle with no exit of its own; it stops only when StartGame
        /// calls StopAllCoroutines. Realtime waits keep it running at any Time.timeScale.
        /// </summary>
        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.EnableCanvas();
            minigameCanvas.OpenTutorial();

            while (true)
            {
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_SHAPE_TUTORIAL_TITLE"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_SHAPE_TUTORIAL_LOOK"));
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("DartThrow");
                AudioController.instance.PlayLocalizedVoice("ShapeMemory_TryToRememberShapesAndColors");

                yield return new WaitForSecondsRealtime(4);

                minigameCanvas.ShowTutorialCustomImage(shapeSprites[0]);
                AudioController.instance.PlayLocalizedVoice("ShapeMemory_TryToRemember");

                yield return new WaitForSecondsRealtime(4);

                minigameCanvas.ShowRaiseHandPrompt();

                yield return new WaitForSecondsRealtime(4);
            }
        }

        public void StartGame()
        {
            // Ends the tutorial loop, its checker and any running round or voice chain before a
            // fresh round is set up.
            StopAllCoroutines();
            tutorialShowing = false;
            minigameCanvas.CloseTutorial();
            minigameCanvas.DisableCanvas();

            ChooseShapes();
            StartCoroutine(ShapeGame());
        }

        /// <summary>
        /// Halts whatever round, voice chain or tutorial coroutine is running; the UI is left as it
        /// is.
        /// </summary>
        public void StopGame()
        {
            StopAllCoroutines();
        }
    }
}
