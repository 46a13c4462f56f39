/*
 * Runs a short two-choice quiz that the player answers by raising a hand. Start picks the layout
 * by screen orientation, builds the full question pool and draws a random subset; ShowTutorial or
 * StartGame then begins play. Update works as a state machine: while a question is open it waits
 * for the hand-raise widget to report a choice or a timeout and scores it, then after five seconds
 * asks the next question. When no questions are left it shows the result and reports points times
 * five to the QuizManager. Answer order is shuffled per question, and the spoken prompts follow
 * the on-screen order.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Mibelia
{
    public class QuizMinigame : MonoBehaviour
    {
        public GameObject tutorial;
        public GameObject portraitQuiz;
        public GameObject landscapeQuiz;
        public TextMeshProUGUI portraitQuestion;
        public TextMeshProUGUI landscapeQuestion;
        public TextMeshProUGUI portraitAnswerA;
        public TextMeshProUGUI portraitAnswerB;
        public TextMeshProUGUI landscapeAnswerA;
        public TextMeshProUGUI landscapeAnswerB;
        public TextMeshProUGUI questionCorrect;
        public UIQuestionFlexible handRaiseQuestion;
        GameObject currentQuiz;
        TextMeshProUGUI currentQuestionText;
        TextMeshProUGUI currentAnswerA;
        TextMeshProUGUI currentAnswerB;

        int points;
        bool tutorialShowing;
        bool gamePlaying;
        bool askingQuestion;
        float waitTimer;
        QuizQuestion[] questionsAll;
        public QuizQuestion[] questions;
        int questionIndex;
        public bool standalone;
        PoseNetPoseDecoder poseNet;
        bool verticalAnswers;
        void Awake()
        {
            // The canvas is fetched early so ShowTutorial and StartGame can use it even if they
            // are called before Start.
            if (UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
        }
        void Start()
        {
            if (standalone)
            {
                if (!poseNet)
                {
                    poseNet = FindObjectOfType<PoseNetPoseDecoder>();
                }
                if (poseNet)
                {
                    poseNet.LaunchPoseNet();
                }
            }
            // Landscape means width over height above 1. The chosen panel's text fields become the
            // current ones that NextQuestion writes to.
            if ((float)Screen.width / (float)Screen.height > 1) //Landscape
            {
                portraitQuiz.SetActive(false);
                landscapeQuiz.SetActive(true);

                currentQuestionText = landscapeQuestion;
                currentAnswerA = landscapeAnswerA;
                currentAnswerB = landscapeAnswerB;
                currentQuiz = landscapeQuiz;
            }
            else //Portrait
            {
                portraitQuiz.SetActive(true);
                landscapeQuiz.SetActive(false);

                currentQuestionText = portraitQuestion;
                currentAnswerA = portraitAnswerA;
                currentAnswerB = portraitAnswerB;
                currentQuiz = portraitQuiz;
            }

            // The verdict label stays hidden until the first answer is checked.
            questionCorrect.enabled = false;

            // Every entry carries a voice clip key; PlayQuestionVoice builds the answer clip names
            // from it by adding _Correct and _Other.
            questionsAll = new QuizQuestion[]
            {
                new QuizQuestion("Paljonko suomalainen juo kahvia vuodessa?", "10 kiloa", "6 kiloa", "Quiz_Q_FinDrinkCoffeeYearly"),
                new QuizQuestion("Milloin kahvi saapui Suomeen?", "1700-luvulla", "1800-luvulla", "Quiz_Q_FinCoffeeArrival"),
                new QuizQuestion("Kuinka korkeaksi kahvipensas voi kasvaa?", "10 metriä", "2 metriä", "Quiz_Q_CoffeeBushHeight"),
                new QuizQuestion("Mistä maasta kahvi on kotoisin?", "Etiopiasta", "Kolumbiasta", "Quiz_Q_CoffeeOriginCountry"),
                new QuizQuestion("Kuinka monta kertaa kahvi on ollut Suomessa kielletty?", "Kolme kertaa", "Ei kertaakaan", "Quiz_Q_CoffeeBannedFinland"),
                new QuizQuestion("Minkä niminen ”kapeikko” on Vaasan kohdalla?", "Merenkurkku", "Suomenlahti", "Quiz_Q_VaasaSea"),
                new QuizQuestion("Mihin Ounasjoki laskee?", "Kemijokeen", "Torniojokeen", "Quiz_Q_Ounasjoki"),
                new QuizQuestion("Missä Mannerheim syntyi?", "Louhisaaren kartanossa", "Kätilöopiston sairaalassa", "Quiz_Q_MannerheimBirth"),
                new QuizQuestion("Kenelle Mannerheim hävisi ensimmäisissä pres. vaaleissa 1919?", "K. J. Ståhlbergille", "Risto Rytille", "Quiz_Q_MannerheimElection"),
                new QuizQuestion("Montako elokuvaa Tauno Palo ja Ansa Ikonen tekivät yhdessä?", "12", "6", "Quiz_Q_TaunoPaloAnsaIkonen"),
                new QuizQuestion("Montako Pekka Puupää -elokuvaa tehtiin?", "13", "9", "Quiz_Q_PekkaPuupaaMovies"),
                new QuizQuestion("Kuka sai ensimmäisenä elokuva-alan Jussi-palkinnon naispääosastaan?", "Ansa Ikonen", "Regina Linnanheimo", "Quiz_Q_FirstFemaleJussi"),
                new QuizQuestion("Kumpi elokuvista on kaikkien aikojen yleisö- ja arvostelumenestys?", "Edvin Laineen ohjaama Tuntematon sotilas", "Kulkurin valssi", "Quiz_Q_BestRatedFinMovie"),
                new QuizQuestion("Milloin Suomessa alkoivat ensimmäiset radiolähetykset?", "1920-luvulla", "1930-luvulla", "Quiz_Q_FinFirstRadioBroadcasts"),
                new QuizQuestion("Missä sijaitsivat Yleisradion ensimmäiset radiomastot?", "Lahdessa", "Turussa", "Quiz_Q_YleFirstRadioMast"),
                new QuizQuestion("Mikä oli ensimmäisen radiolähetyksen sisältö?", "Gramofonikonsertti", "Uutiset", "Quiz_Q_FirstRadioBroadcastContent"),
                new QuizQuestion("Milloin radiolupamaksu poistettiin?", "1970-luvulla", "1950-luvulla", "Quiz_Q_RadioPermitEnd"),
                new QuizQuestion("Kuinka monta vähintään 500 neliömetrin kokoista järveä on Suomessa?", "168 000", "90 000", "Quiz_Q_Fin500SqmLakeAmount"),
                new QuizQuestion("Kuinka suuri osa täysikasvuisen ihmisen painosta on vettä?", "Kaksi kolmasosaa", "Puolet", "Quiz_Q_HumanWaterContent"),
                new QuizQuestion("Paljonko maapallon vedestä on makeaa vettä?", "Alle 3%", "Noin 6%", "Quiz_Q_WorldFreshWaterPercentage"),
                new QuizQuestion("Mistä alkuaineista vesi koostuu?", "Vety ja happi", "Vety ja typpi", "Quiz_Q_WaterElements"),
                new QuizQuestion("Kuinka korkea Suomalainen kerrostalo on tyypillisesti?", "3-4-kerroksinen", "5-6-kerroksinen", "Quiz_Q_FinApartmentBuildingHeight"),
                new QuizQuestion("Missä sijaitsee Suomen tiettävästi ensimmäinen kerrostalo?", "Helsingissä", "Turussa", "Quiz_Q_FinFirstApartmentBuilding"),
                new QuizQuestion("Mikä on maailman korkein rakennus?", "Burj Khalifa", "Taipei 101", "Quiz_Q_HighestBuilding"),
                new QuizQuestion("Mikä on nimeltään Lontoon läpi virtaava joki?", "Thames", "Seine", "Quiz_Q_LondonRiver"),
                new QuizQuestion("Mitä yhteistä on pohjoismaiden lipuilla?", "Niissä kaikissa on risti", "Niissä kaikissa on sinistä", "Quiz_Q_NordicFlag"),
                new QuizQuestion("Kuka alun perin ehdotti Suomen lipun väreiksi sinistä ja valkoista?", "Zachris Topelius", "Johan Ludvig Runeberg", "Quiz_Q_FinFlagColorSuggest"),
                new QuizQuestion("Mikä suomalaisista koiraroduista on kansalliskoiramme?", "Suomenpystykorva", "Suomenajokoira", "Quiz_Q_FinNationalDogBreed"),
                new QuizQuestion("Mikä on koiran tärkein aisti?", "Hajuaisti", "Kuulo", "Quiz_Q_DogMainSense"),
                new QuizQuestion("Kuinka monta tuntia aikuinen kissa nukkuu vuorokaudessa?", "12-16 tuntia", "8 tuntia", "Quiz_Q_CatSleep"),
            };

            // A new random subset is drawn each time Start runs.
            SelectQuestions();
        }

        // Update is called once per frame
        void Update()
        {
            // Nothing advances while the tutorial is up or no user is tracked; the timer between
            // questions pauses too.
            if (tutorialShowing)
            {
                return;
            }
            if (!GenericPoseManager.instance.UserDetected)
            {
                return;
            }
            if (gamePlaying)
            {
                if (askingQuestion)
                {
                    if (handRaiseQuestion.selectionDone)
                    {
                        // After scoring, waitTimer restarts so the verdict stays visible for five
                        // seconds before the next question.
                        CheckAnswer();
                        waitTimer = 0;
                        askingQuestion = false;
                    }
                    else if (handRaiseQuestion.timedOut)
                    {
                        // On a timeout the widget is hidden here; after a completed selection it
                        // is left as it is.
                        handRaiseQuestion.gameObject.SetActive(false);
                        CheckAnswer();
                        waitTimer = 0;
                        askingQuestion = false;
                    }
                }
                else
                {
                    waitTimer += Time.deltaTime;
                    if (waitTimer > 5)
                    {
                        waitTimer = 0;
                        // NextQuestion returns false after the last question, which hides the quiz
                        // and starts the end sequence.
                        if (!NextQuestion())
                        {
                            currentQuiz.SetActive(false);
                            currentQuestionText.text = "";
                            gamePlaying = false;
                            OnGameEnd();
                        }
                    }
                }
            }
        }

        void LoadQuestions()
        {
        }

        void SelectQuestions()
        {
            // Two questions normally and four in hard mode, drawn without repeats by removing each
            // pick from a working copy of the pool.
            int questionCount = 2;

            if (MibevikData.Instance.elderHardMode)
            {
                questionCount = 4;
            }

            questions = new QuizQuestion[questionCount];

            List<QuizQuestion> unusedQuesstions = new List<QuizQuestion>(questionsAll);
            int index = 0;

            for (int i = 0; i < questionCount; i++)
            {
                // Random.Range with int bounds excludes the upper bound, so the index is always
                // valid for the shrinking list.
                index = Random.Range(0, unusedQuesstions.Count);
                questions[i] = unusedQuesstions[index];
                unusedQuesstions.RemoveAt(index);
            }
        }

        void CheckAnswer()
        {
            // Stops the question voice coroutine so narration does not keep playing over the
            // verdict.
            StopAllCoroutines();
            AudioController.StopClip2d();
            verticalAnswers = handRaiseQuestion.IsVertical();

            // A timeout is checked first and scores nothing, whatever selection holds.
            if (handRaiseQuestion.timedOut)
            {
                questionCorrect.text = "Ohi";
            }
            else if (handRaiseQuestion.selection == correctOnRight)
            {
                // Reached when selection equals correctOnRight, which NextQuestion set to true
                // when it placed the correct answer in slot B. Only this branch adds a point.
                questionCorrect.text = "Oikein";
                AudioController.instance.PlayLocalizedVoice("Animals_Correct");
                points++;
            }
            else
            {
                questionCorrect.text = "Väärin";
                AudioController.instance.PlayLocalizedVoice("Animals_Incorrect");
            }
            questionCorrect.enabled = true;
        }

        /// <summary>
        /// True means the correct answer sits in answer B. NextQuestion sets it for each question,
        /// and CheckAnswer and PlayQuestionVoice read it.
        /// </summary>
        bool correctOnRight = true;
        bool NextQuestion()
        {
            // StartGame sets the index to −1, so the first call lands on question 0.
            questionIndex++;

            if (questionIndex >= questions.Length)
            {
                Debug.Log("End of questions");
                return false;
            }

            // A coin flip decides which slot gets the correct answer.
            if (Random.value > 0.5f)
            {
                correctOnRight = true;
                currentAnswerA.text = questions[questionIndex].otherAnswer;
                currentAnswerB.text = questions[questionIndex].correctAnswer;
            }
            else
            {
                correctOnRight = false;
                currentAnswerA.text = questions[questionIndex].correctAnswer;
                currentAnswerB.text = questions[questionIndex].otherAnswer;
            }
            currentQuestionText.text = questions[questionIndex].question;

            // The narration runs as a coroutine, so the question is open for answering while it
            // plays.
            StartCoroutine(PlayQuestionVoice(questions[questionIndex].audioClip));

            string vertText = "Vasen";
            string horText = "Oikea";
            // The widget gets fixed option labels rather than the answer texts; the orientation
            // setting comes from MibevikData.
            handRaiseQuestion.EnableWithQuestion(vertText, horText, false, MibevikData.Instance.verticalSelection);
            questionCorrect.enabled = false;
            askingQuestion = true;
            return true;
        }

        IEnumerator PlayQuestionVoice(string questionClip)
        {
            // A question with a null or empty clip key skips all narration.
            if (questionClip == null || questionClip.Length == 0)
            {
                yield break;
            }

            AudioController.StopClip2d();
            float delay = AudioController.instance.PlayLocalizedVoice(questionClip);

            // Each wait uses the clip length returned by PlayLocalizedVoice plus a fixed pause, so
            // the prompts do not overlap.
            yield return new WaitForSeconds(delay);
            yield return new WaitForSeconds(1);

            // Narration follows the screen: when the correct answer is in slot A it is read after
            // the A prompt; otherwise the other answer is read first.
            if (!correctOnRight)
            {
                delay = AudioController.instance.PlayLocalizedVoice("Quiz_A");
                yield return new WaitForSeconds(delay);
                yield return new WaitForSeconds(0.5f);
                delay = AudioController.instance.PlayLocalizedVoice(questionClip + "_Correct");
                yield return new WaitForSeconds(delay);
                yield return new WaitForSeconds(1);

                delay = AudioController.instance.PlayLocalizedVoice("Quiz_B");
                yield return new WaitForSeconds(delay);
                yield return new WaitForSeconds(0.5f);
                delay = AudioController.instance.PlayLocalizedVoice(questionClip + "_Other");
                yield return new WaitForSeconds(delay);
            }
            else
            {
                delay = AudioController.instance.PlayLocalizedVoice("Quiz_A");
                yield return new WaitForSeconds(delay);
                yield return new WaitForSeconds(0.5f);
                delay = AudioController.instance.PlayLocalizedVoice(questionClip + "_Other");
                yield return new WaitForSeconds(delay);
                yield return new WaitForSeconds(1);

                delay = AudioController.instance.PlayLocalizedVoice("Quiz_B");
                yield return new WaitForSeconds(delay);
                yield return new WaitForSeconds(0.5f);
                delay = AudioController.instance.PlayLocalizedVoice(questionClip + "_Correct");
                yield return new WaitForSeconds(delay);
            }
        }

        void OnGameEnd()
        {
            questionCorrect.enabled = true;
            // Shows the number of correct answers over the number of questions asked, for example
            // 3/4.
            questionCorrect.text = "Minipeli ohi.\nOikein: " + points + "/" + questions.Length;
            StartCoroutine(GameEnding());
        }

        IEnumerator GameEnding()
        {
            yield return new WaitForSeconds(3);
            minigameCanvas.DisableCanvas();
            // Each correct answer is worth 5 points, so 3 correct answers report 15.
            FindObjectOfType<QuizManager>().MinigameEnd(points * 5);
        }
        UIMinigameCanvas minigameCanvas;
        public void ShowTutorial()
        {
            if (minigameCanvas == null && UIController.instance != null)
            {
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
            minigameCanvas.EnableCanvas();
            StartCoroutine(Tutorial());
            StartCoroutine(TutorialCloseChecker());
        }

        IEnumerator TutorialCloseChecker()
        {
            // Checking starts from the next frame, once Tutorial has set tutorialShowing.
            yield return null;

            while (tutorialShowing)
            {
                if (minigameCanvas.PlayerClosedTutorial())
                {
                    minigameCanvas.CloseTutorial();
                    StartGame();
                    break;
                }

                yield return null;
            }
        }

        IEnumerator Tutorial()
        {
            tutorialShowing = true;
            minigameCanvas.OpenTutorial();
            // The loop normally ends through StartGame's StopAllCoroutines. If tutorialShowing is
            // cleared some other way, the lines after the loop close the tutorial and start the
            // game.
            while (tutorialShowing)
            {
                minigameCanvas.SetTutorialTitle("TIETOVISA");
                minigameCanvas.SetTutorialExplanation("Vastaa kysymyksiin");
                minigameCanvas.ShowTutorialExerciseInstruction();
                minigameCanvas.GetTutorialExerciseAnimator().SetTrigger("MenuArmRaise");
                // Realtime waits keep the tutorial timing independent of the time scale.
                yield return new WaitForSecondsRealtime(0.5f);
                AudioController.instance.PlayLocalizedVoice("Quiz_Instruction");
                yield return new WaitForSecondsRealtime(5.5f);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
            minigameCanvas.CloseTutorial();
            tutorialShowing = false;
            StartGame();
        }

        public void StartGame()
        {
            StopAllCoroutines();
            minigameCanvas.CloseTutorial();
            tutorialShowing = false;
            // Set to −1 so that NextQuestion's increment lands on question 0.
            questionIndex = -1;
            NextQuestion();
            // gamePlaying is set after the first question is already open, so Update starts in the
            // answering state.
            gamePlaying = true;
        }
    }

    /// <summary>
    /// Marked serializable so the public questions array can appear in the inspector.
    /// </summary>
    [System.Serializable]
    public class QuizQuestion
    {
        public string question;
        public string correctAnswer;
        public string otherAnswer;
        public string audioClip;

        /// <summary>
        /// This form leaves audioClip null, which PlayQuestionVoice treats as having no narration.
        /// </summary>
        public QuizQuestion(string question, string correctAnswer, string otherAnswer)
        {
            this.question = question;
            this.correctAnswer = correctAnswer;
            this.otherAnswer = otherAnswer;
            this.audioClip = null;
        }

        public QuizQuestion(string question, string correctAnswer, string otherAnswer, string audioClip)
        {
            this.question = question;
            this.correctAnswer = correctAnswer;
            this.otherAnswer = otherAnswer;
            this.audioClip = audioClip;
        }
    }
}
