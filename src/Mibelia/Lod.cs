/*
 * Lod shows one child level-of-detail object at a time, picked by camera depth. It gathers
 * children whose names start with LOD, keeps at most one active chosen by distance band, and hides
 * all of them beyond the culling distance. AnimalsManager activates the animal minigame's objects
 * and stores its end callback. AnimalsMinigame loops an intro until the player closes it, then
 * spawns animals with narrated names and asks a yes/no question about them. OnYes and OnNo score
 * the answer from the question state set by StartRound and ShowQuestion, then report points to
 * AnimalsManager.MinigameEnd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mibelia
{
    /// <summary>
    /// Runs in the editor too, so switching is visible while editing through OnDrawGizmos.
    /// </summary>
    [ExecuteInEditMode]
    public class Lod : MonoBehaviour
    {
        /// <summary>
        /// Width of each distance band: depth 0 to 20 uses index 0, 20 to 40 uses index 1, and so
        /// on, capped at the last child.
        /// </summary>
        public float distanceThreshold = 20f;
        /// <summary>
        /// Beyond this depth every LOD child is inactive.
        /// </summary>
        public float cullingDistance = 70f;
        /// <summary>
        /// Index of the active child, or -1 when none has been activated since OnEnable.
        /// </summary>
        int lastLod = -1;

        /// <summary>
        /// These fields are public for inspection and are overwritten on every update.
        /// </summary>
        [Header("Debug")]
        public List<GameObject> lodObjects;
        public float distance;
        public int lod;
        public bool isCulled;

        void OnEnable()
        {
            // The list is rebuilt on each enable, and every matching child is hidden. State starts
            // as culled, so the next update activates a child from scratch.
            lodObjects = new List<GameObject>();
            lastLod = -1;
            isCulled = true;
            foreach (Transform child in transform)
                if (child.name.ToUpper().StartsWith("LOD"))
                {
                    lodObjects.Add(child.gameObject);
                    child.gameObject.SetActive(false);
                }
            // After sorting, the list index is the level number used by the distance bands below.
            lodObjects.Sort(new LodComparer());
        }

        void FixedUpdate()
        {
            // Runs on the fixed physics step, not on every rendered frame.
            UpdateLod();
        }

        void OnDrawGizmos ()
        {
            UpdateLod();
        }

        void UpdateLod ()
        {
            Camera cam = Camera.main;
            // Without a main camera, or with no LOD children, nothing changes.
            if (cam == null)
                return;
            if (lodObjects == null || lodObjects.Count == 0)
                return;
            // The z of the screen point is depth along the camera's forward axis in world units,
            // not straight-line distance. Points behind the camera give negative z, which is
            // clamped to index 0 below.
            distance = cam.WorldToScreenPoint(transform.position).z;

            try{
            // Going from visible to culled hides the active child but keeps lastLod, so un-culling
            // shows the same child again.
            if (!isCulled)
                if (distance > cullingDistance && lastLod >= 0)
                {
                    isCulled = true;
                    lodObjects[lastLod].SetActive(false);
                    return;
                }
            // Going from culled to visible shows index 0 the first time, and the band is corrected
            // later in the same call. A distance exactly equal to cullingDistance changes neither
            // state.
            if (isCulled)
                if (distance < cullingDistance)
                {
                    isCulled = false;
                    if (lastLod < 0)
                    {
                        lod = 0;
                        lastLod = 0;
                    }
                    lodObjects[lastLod].SetActive(true);
                }
            }
            catch(ArgumentOutOfRangeException)
            {
            // An out-of-range index is logged with the indices and count, and the update goes on.
            Debug.Log(lastLod);
            Debug.Log(lod);
            Debug.Log(lodObjects.Count);
            }
            if (isCulled)
                return;
            // The cast truncates: distance 45 with threshold 20 gives 2. That stays 2 with three
            // children and is clamped to 1 with two.
            lod = (int)(distance / distanceThreshold);
            lod = Mathf.Min(Math.Max(0, lod), lodObjects.Count - 1);
            // No SetActive calls happen when the band is unchanged.
            if (lod == lastLod)
                return;
            if (lastLod < 0)
                lastLod = lod;
            try{
            // The old child is hidden before the new one is shown, so only one stays active.
            lodObjects[lastLod].SetActive(false);
            lodObjects[lod].SetActive(true);
            }
            catch(ArgumentOutOfRangeException)
            {
            Debug.Log(lastLod);
            Debug.Log(lod);
            Debug.Log(lodObjects.Count);
            }
            lastLod = lod;
        }
    }

    /// <summary>
    /// Activates the animal game's objects on start and forwards the final score to the callback
    /// given then.
    /// </summary>
    public class AnimalsManager : MinigameManager
    {
        public GameObject[] minigameObjects;

        Action<int> onEndAction;
        public override void StartMinigame(Action<int> endAction, ExerciseCustom exercise = null)
        {
            onEndAction = endAction;

            // Each listed object is activated; none are deactivated here.
            foreach (var go in minigameObjects)
                go.SetActive(true);

            var loader = FindObjectOfType<MinigameLoader>();
            // This only clears the loader's request. AnimalsMinigame.Start begins its intro
            // whatever the flag was.
            if(loader && loader.showTutorial)
                loader.showTutorial = false;
        }

        public override void MinigameEnd(int points)
        {
            // Does nothing if the game was never started through StartMinigame.
            onEndAction?.Invoke(points);
        }

        void OnEnable()
        {

        }

        void OnDisable()
        {

        }
    }

    public class AnimalsMinigame : MonoBehaviour
    {

        /// <summary>
        /// Clip keys by sequence position, indexed by questionSequenceIndex; the five entries match
        /// numAnimals.
        /// </summary>
        private string[] ordinalClips = new string[]{
            "Animals_First",
            "Animals_Second",
            "Animals_Third",
            "Animals_Fourth",
            "Animals_Fifth",
        };
        /// <summary>
        /// Indexed by prefab index, so animalPrefabs must not have more entries than this array.
        /// </summary>
        private string[] animalClips = new string[]{
            "Animals_Moose",
            "Animals_Fox",
            "Animals_Deer",
        };
        /// <summary>
        /// Indexed by questionFoxColorIndex, in the same order as colors.
        /// </summary>
        private string[] foxColorClips = new string[]{
            "Animals_Fox_Orange",
            "Animals_Fox_Gray",
        };

        /// <summary>
        /// In the colour round, prefab index 1 gets a fox material on its first Renderer.
        /// </summary>
        public List<GameObject> animalPrefabs;
        public List<string> animalNames;
        public List<Material> foxMaterials;
        public Transform spawnPoint;
        public GameObject question;
        public TMPro.TextMeshProUGUI questionText;
        public TMPro.TextMeshProUGUI pointsText;
        public Sprite customSprite;

        /// <summary>
        /// Prefab indexes in the order shown in a position round; it stays empty in colour rounds.
        /// </summary>
        List<int> sequence;
        /// <summary>
        /// Index into colors and foxMaterials painted on the fox this round.
        /// </summary>
        int foxColor;

        /// <summary>
        /// Nine entries, though question positions only reach numAnimals − 1 = 4.
        /// </summary>
        List<string> ordinals;
        List<string> colors;

        /// <summary>
        /// Fixed spawn order for the colour round, as prefab indexes; its length must be at least
        /// numAnimals.
        /// </summary>
        int[] foxColorQuestionSequence = new int[]{
            0,
            1,
            2,
            0,
            2,
        };

        /// <summary>
        /// One round of one question: after the first answer currentQuestion 1 and currentRound 1
        /// both fail their checks, so the game ends.
        /// </summary>
        int numRounds = 1;
        int numQuestions = 1;
        int numAnimals = 5;

        int points;
        int currentRound;
        int currentQuestion;

        /// <summary>
        /// 0 asks about a position in the sequence, 1 asks about the fox colour; it is picked at
        /// random each round.
        /// </summary>
        int questionType;
        int questionAnimalIndex;
        int questionSequenceIndex;
        int questionFoxColorIndex;

        UIMinigameCanvas minigameCanvas;
        void Awake()
        {
            if (UIController.instance != null)
            {
                // Fetched early here; ShowIntro tries again if it is still null.
                minigameCanvas = UIController.instance.GetMinigameCanvas();
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // Localized names in the same index order as animalClips, used to fill in the question
            // text.
            animalNames = new List<string>
            {
            LocalizationManager.instance.GetText("I_ANIMAL_MOOSE"),
            LocalizationManager.instance.GetText("I_ANIMAL_FOX"),
            LocalizationManager.instance.GetText("I_ANIMAL_DEER"),
            };

            ordinals = new List<string>
            {
            LocalizationManager.instance.GetText("I_ORDINAL1"),
            LocalizationManager.instance.GetText("I_ORDINAL2"),
            LocalizationManager.instance.GetText("I_ORDINAL3"),
            LocalizationManager.instance.GetText("I_ORDINAL4"),
            LocalizationManager.instance.GetText("I_ORDINAL5"),
            LocalizationManager.instance.GetText("I_ORDINAL6"),
            LocalizationManager.instance.GetText("I_ORDINAL7"),
            LocalizationManager.instance.GetText("I_ORDINAL8"),
            LocalizationManager.instance.GetText("I_ORDINAL9"),
            };

            colors = new List<string>
            {
            LocalizationManager.instance.GetText("I_COLOR_ORANGE"),
            LocalizationManager.instance.GetText("I_COLOR_GRAY"),
            };

            sequence = new List<int>();

            // Both run together; the checker's StartGame stops the intro.
            StartCoroutine(ShowIntro());
            StartCoroutine(TutorialCloseChecker());
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void AddPoints(int pointsToAdd)
        {
            points += pointsToAdd;

            // The points label is optional.
            if (pointsText)
                pointsText.text = points.ToString();
        }

        IEnumerator EndGameDelayed(float delay)
        {
            minigameCanvas.OpenEndScreen("");
            // The end screen is shown with stars hidden, then after the delay the canvas is closed
            // and points are reported.
            minigameCanvas.HideEndStars();
            yield return new WaitForSeconds(delay);
            OnGameEnd();
        }

        void OnGameEnd()
        {
            minigameCanvas.DisableCanvas();
            FindObjectOfType<AnimalsManager>()?.MinigameEnd(points);
        }

        IEnumerator TutorialCloseChecker()
        {
            // Checks once per frame with no other exit, so this loop runs until the player closes
            // the tutorial.
            yield return null;
            while (true)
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

        IEnumerator ShowIntro()
        {
            if (minigameCanvas == null)
            {
                if (UIController.instance != null)
                {
                    minigameCanvas = UIController.instance.GetMinigameCanvas();
                }
            }

            minigameCanvas.EnableCanvas();

            minigameCanvas.OpenTutorial();
            // Repeats every 14 s of real time: 10 s with narration replayed each loop, then 4 s of
            // the raise-hand prompt.
            while (true)
            {
                minigameCanvas.ShowTutorialCustomImage(customSprite);
                minigameCanvas.SetTutorialTitle(LocalizationManager.instance.GetText("I_MEMORY_GAME"));
                minigameCanvas.SetTutorialExplanation(LocalizationManager.instance.GetText("I_MEMORY_DESC"));
                UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Intro"));
                yield return new WaitForSecondsRealtime(10);
                minigameCanvas.ShowRaiseHandPrompt();
                yield return new WaitForSecondsRealtime(4);
            }
        }

        void StartGame()
        {
            StopAllCoroutines();
            StartCoroutine(StartRound());
        }

        IEnumerator StartRound()
        {
            // On later rounds the previous question stays up 3 s to show its result, then is
            // hidden.
            if (question.activeSelf)
            {
                yield return new WaitForSeconds(3);
                question.SetActive(false);
            }

            currentRound++;
            // The integer overload excludes the upper bound, so this yields 0 or 1.
            questionType = UnityEngine.Random.Range(0, 2);
            currentQuestion = 0;

            sequence.Clear();

            // Each animal takes a wait, its name clip, then another wait: 10 s per animal, so 50 s
            // for five. Hard mode halves this to 25 s.
            float waitTime = 5;

            if (MibevikData.Instance.elderHardMode)
            {
                waitTime = 2.5f;
            }

            if (questionType == 1)
            {
                foxColor = UnityEngine.Random.Range(0, colors.Count);
                for (int i = 0; i < numAnimals; i++)
                {
                    // All animals spawn at the same point and are not tracked or destroyed here.
                    var animal = UnityEngine.Object.Instantiate(
                    animalPrefabs[foxColorQuestionSequence[i]],
                    spawnPoint.position,
                    spawnPoint.rotation
                    );
                    if (foxColorQuestionSequence[i] == 1)
                    {
                        var renderer = animal.GetComponentInChildren<Renderer>();
                        renderer.material = foxMaterials[foxColor];
                    }
                    yield return new WaitForSeconds(waitTime);
                    UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip(animalClips[foxColorQuestionSequence[i]]));
                    yield return new WaitForSeconds(waitTime);
                }
            }
            else
            {
                for (int i = 0; i < numAnimals; i++)
                {
                    // Drawn with repetition, so the same animal can appear more than once.
                    int animalIndex = UnityEngine.Random.Range(0, animalPrefabs.Count);
                    sequence.Add(animalIndex);
                    var animal = UnityEngine.Object.Instantiate(
                    animalPrefabs[animalIndex],
                    spawnPoint.position,
                    spawnPoint.rotation
                    );
                    yield return new WaitForSeconds(waitTime);
                    UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip(animalClips[animalIndex]));
                    yield return new WaitForSeconds(waitTime);
                }
            }
            // The question comes 3 s after the last animal's slot ends.
            StartCoroutine(ShowQuestion(3));
        }

        IEnumerator ShowQuestion(float delay)
        {
            // Counted before the delay, so an answer given during it already sees this question
            // counted.
            currentQuestion++;
            yield return new WaitForSeconds(delay);
            UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("QuestionInstructions"));
            // The animal and the position are drawn separately. With sequence [2,0,0,1,2],
            // position 3 and animal 1, the right answer is yes.
            questionAnimalIndex = UnityEngine.Random.Range(0, animalPrefabs.Count);
            questionSequenceIndex = UnityEngine.Random.Range(0, numAnimals);
            UIQuestionFlexible questionFlexible = question.GetComponent<UIQuestionFlexible>();
            switch (questionType)
            {
                case 0:
                    var cText = LocalizationManager.instance.GetText("I_CORRECT");
                    var iText = LocalizationManager.instance.GetText("I_INCORRECT");
                    // Every "1" in the localized template becomes the ordinal, then every "2"
                    // becomes the animal name.
                    var text = LocalizationManager.instance.GetText("I_ANIMAL_QUESTION_1").Replace("1", ordinals[questionSequenceIndex]).Replace("2", animalNames[questionAnimalIndex]);
                    questionFlexible.EnableWithQuestion(text, "", false, MibevikData.Instance.verticalSelection);
                    // After 5 s the ordinal is narrated, then the animal name 1.7 s later. Each
                    // clip is skipped if the player already answered or the question is hidden.
                    yield return new WaitForSeconds(5);
                    if (question.activeSelf)
                        if(!questionFlexible.selectionDone)
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip(ordinalClips[questionSequenceIndex]));
                    yield return new WaitForSeconds(1.7f);
                    if (question.activeSelf)
                        if(!questionFlexible.selectionDone)
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip(animalClips[questionAnimalIndex]));
                    break;
                case 1:
                    // Drawn separately from foxColor, so with two colours yes is right half the
                    // time.
                    questionFoxColorIndex = UnityEngine.Random.Range(0, colors.Count);
                    var txt = LocalizationManager.instance.GetText("I_ANIMAL_QUESTION_2").Replace("1", colors[questionFoxColorIndex]);
                    questionFlexible.EnableWithQuestion(txt, "", false, MibevikData.Instance.verticalSelection);
                    yield return new WaitForSeconds(5);
                    // The colour is narrated only if nothing else is playing on the UI audio
                    // source.
                    if (question.activeSelf)
                        if (!UIController.instance.GetComponent<AudioSource>().isPlaying)
                            UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip(foxColorClips[questionFoxColorIndex]));
                    break;
            }

        }

        /// <summary>
        /// Yes is right when the statement asked is true. Scoring is followed by the next question,
        /// the next round, or the end. The question panel is not hidden here; StartRound hides it.
        /// </summary>
        public void OnYes()
        {
            switch (questionType)
            {
                case 0:
                    if (sequence[questionSequenceIndex] == questionAnimalIndex)
                    {
                        // Stopping the source cuts off any narration still playing before the
                        // feedback clip.
                        UIController.instance.GetComponent<AudioSource>().Stop();
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Correct"));
                        questionText.text = LocalizationManager.instance.GetText("I_CORRECT");
                        AddPoints(25);
                    }
                    else
                    {
                        UIController.instance.GetComponent<AudioSource>().Stop();
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Incorrect"));
                        questionText.text = LocalizationManager.instance.GetText("I_INCORRECT");
                    }
                    break;
                case 1:
                    if (foxColor == questionFoxColorIndex)
                    {
                        UIController.instance.GetComponent<AudioSource>().Stop();
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Correct"));
                        questionText.text = LocalizationManager.instance.GetText("I_CORRECT");
                        AddPoints(25);
                    }
                    else
                    {
                        UIController.instance.GetComponent<AudioSource>().Stop();
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Incorrect"));
                        questionText.text = LocalizationManager.instance.GetText("I_INCORRECT");
                    }
                    break;
                default:
                    break;
            }
            // Progression is shared with OnNo: more questions first, then more rounds, then the
            // end screen.
            if (currentQuestion < numQuestions)
                StartCoroutine(ShowQuestion(1.5f));
            else if (currentRound < numRounds)
                StartCoroutine(StartRound());
            else
                StartCoroutine(EndGameDelayed(1.5f));
        }

        /// <summary>
        /// Mirrors OnYes with the outcomes swapped: no is right when the statement is false.
        /// </summary>
        public void OnNo()
        {
            switch (questionType)
            {
                case 0:
                    if (sequence[questionSequenceIndex] == questionAnimalIndex)
                    {
                        UIController.instance.GetComponent<AudioSource>().Stop();
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Incorrect"));
                        questionText.text = LocalizationManager.instance.GetText("I_INCORRECT");
                    }
                    else
                    {
                        UIController.instance.GetComponent<AudioSource>().Stop();
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Correct"));
                        questionText.text = LocalizationManager.instance.GetText("I_CORRECT");
                        AddPoints(25);
                    }
                    break;
                case 1:
                    if (foxColor == questionFoxColorIndex)
                    {
                        UIController.instance.GetComponent<AudioSource>().Stop();
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Incorrect"));
                        questionText.text = LocalizationManager.instance.GetText("I_INCORRECT");
                    }
                    else
                    {
                        UIController.instance.GetComponent<AudioSource>().Stop();
                        UIController.instance.GetComponent<AudioSource>().PlayOneShot(LocalizationManager.instance.GetLocalizedClip("Animals_Correct"));
                        questionText.text = LocalizationManager.instance.GetText("I_CORRECT");
                        AddPoints(25);
                    }
                    break;
                default:
                    break;
            }
            if (currentQuestion < numQuestions)
                StartCoroutine(ShowQuestion(1.5f));
            else if (currentRound < numRounds)
                StartCoroutine(StartRound());
            else
                StartCoroutine(EndGameDelayed(1.5f));
        }


    }
}
