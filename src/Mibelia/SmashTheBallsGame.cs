/*
 * Runs a timed cube-smashing round in four levels. Recursive coroutines spawn cubes at random
 * spawn points faster and faster, and CubeMove instances read this component's public flags to
 * pick their speed. Start opens the tutorial at once. Closing it calls StartGame, which starts the
 * 158-second countdown, the music and level 1. Each level hands over to the next after a fixed
 * number of cubes, clearing a waitonce flag and raising musicpitch. The round ends with the end
 * screen and the score through GenericMinigameManager, after the last level or when the timer runs
 * out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TMPro;
using System.Globalization;


namespace Mibelia
{
    public class SmashTheBallsGame : MonoBehaviour, GestureListener, IMinigame
    {
        public float starttime;
        public bool gamestarting = false;

        public bool gamestarted = false;

        public bool gameended = false;

        public bool tutorialshowing = false;

        public UIMinigameCanvas minigamecanvas;

        public int scoretextint = 0;

        PoseNetPoseDecoder posenet;

        public TextMeshProUGUI notification;

        public bool customerrighthandOK = false;

        public bool customerlefthandOK = false;

        public bool callgameend;

        public int gametime;
        private bool cubespawned = false;

        /// <summary>
        /// Update copies this to the audio source every frame, so the level coroutines only need to
        /// change this field to retune the music.
        /// </summary>
        public float musicpitch = 1f;

        /// <summary>
        /// These and waitonce start true in Start and are cleared as levels 2, 3 and 4 begin.
        /// CubeMove reads them to raise cube speed to 3, 3.5 and 4.
        /// </summary>
        public bool waitonceforlevel3;
        public bool waitonceforlevel4;


        public GameObject[] spawnpoints;
        public GameObject cube1, cube2, cube3, cube4;
        int level1index = 0;
        public int level2index = 0;
        public int level3index = 0;
        public int level4index = 0;
        public bool waitonce;

        public AudioSource audiosource;
        

    private void Start()
        {


            if (!posenet) posenet = FindObjectOfType<PoseNetPoseDecoder>();

            // The tutorial starts before the canvas is fetched below, so ShowTutorial fetches the
            // canvas itself.
            ShowTutorial();

            posenet.LaunchPoseNet(-1);
            GenericPoseManager.instance?.Recalibrate();

            // Get reference to minigame canvas
            if (minigamecanvas == null && UIController.instance != null)
            {
                minigamecanvas = UIController.instance.GetMinigameCanvas();
            }


            customerlefthandOK = true;
            customerrighthandOK = true;
            waitonce = true;
            waitonceforlevel3 = true;
            waitonceforlevel4 = true;

            audiosource.pitch = musicpitch;

            audiosource.Stop();

            callgameend = true;

            gameended = false;

            // The level sequence takes about 156 seconds: level 1 takes 8×4 plus 7, i.e. 39. Level
            // 2 takes 11 plus 10×3, i.e. 41. Level 3 takes 13 plus 12×2, i.e. 37. Level 4 takes 12
            // plus 14×1.5 plus 6, i.e. 39. That is just under this 158-second timer.
            gametime = 158;

        }

        // Update is called once per frame
        void Update()
        {

            if(gamestarted)
            {
                Timer();

            }

        if(audiosource != null)
                {
                audiosource.pitch = musicpitch;
                }
    }


    /// <summary>
    /// Each run spawns one cube and waits 4 seconds, then starts a fresh copy of itself rather than
    /// looping. After the 8th cube (index 8 &gt; 7) a 7-second pause leads into level 2.
    /// </summary>
    IEnumerator SpawnCubesForLevel1()  //ensimäisellä kierroksella... 7 palloa olevat kierrosta...
    {
        level1index = level1index + 1;

        // The integer Range excludes its upper bound, so this picks index 0 to 3. spawnpoints
        // needs at least four entries.
        int randomorigin = UnityEngine.Random.Range(0, 4);

        GameObject s = spawnpoints[randomorigin];
        
        Instantiate(cube1, s.transform.position, Quaternion.identity);

        cube1.transform.position = s.transform.position;

        cubespawned = true;
        yield return new WaitForSeconds(4f);
        cubespawned = false;

        if (level1index > 7)
        {
            yield return new WaitForSeconds(7f);
            StopAllCoroutines();
            StartCoroutine(SpawnCubesForLevel2());
        }
        else
        {
            StartCoroutine(SpawnCubesForLevel1());
        }
    }

    IEnumerator SpawnCubesForLevel2()   //toisella kierroksella... 9 palloa olevat kierrosta...
    {

        Debug.Log("waitonce: " + waitonce);
        // Only the first run of level 2 takes this branch: a 9-second gap, the higher pitch, the
        // "Level2" banner for 2 seconds, then waitonce is cleared. That clearing also speeds up
        // CubeMove.
        if (waitonce == true)
        {

            yield return new WaitForSeconds(9f);
            musicpitch = 1.1f;
            notification.text = "Level2";
            notification.gameObject.SetActive(true);
            yield return new WaitForSeconds(2f);
            notification.gameObject.SetActive(false);
            waitonce = false;


        }
        
        level2index = level2index + 1;

        int randomorigin = UnityEngine.Random.Range(0, 4);

        Instantiate(cube2, spawnpoints[randomorigin].transform.position, Quaternion.identity);

        cubespawned = true;

        yield return new WaitForSeconds(3f);
        cubespawned = false;

        // Level 2 spawns one cube every 3 seconds and moves to level 3 after the 10th cube.
        if (level2index > 9)
        {

            StopAllCoroutines();
            StartCoroutine(SpawnCubesForLevel3());


        }
        else
        {

            Debug.Log("START");
            StartCoroutine(SpawnCubesForLevel2());
        }
    }

    IEnumerator SpawnCubesForLevel3()  //kolmannella kierroksella on 11 palloa olevat kierrosta...
    {

        // The first run of level 3 pauses 11 seconds, raises the pitch to 1.14 and shows its
        // banner before clearing the flag.
        if (waitonceforlevel3)
        {

            yield return new WaitForSeconds(11f);
            musicpitch = 1.14f;
            notification.text = "Level3";
            notification.gameObject.SetActive(true);
            yield return new WaitForSeconds(2f);
            notification.gameObject.SetActive(false);
            waitonceforlevel3 = false;


        }


        level3index = level3index + 1;

        int randomorigin = UnityEngine.Random.Range(0, 4);

        Instantiate(cube3, spawnpoints[randomorigin].transform.position, Quaternion.identity);

        cubespawned = true;
        yield return new WaitForSeconds(2f);
        cubespawned = false;

        // Level 3 spawns one cube every 2 seconds and moves to level 4 after the 12th cube.
        if (level3index > 11)
        {

            StopAllCoroutines();
            StartCoroutine(SpawnCubesForLevel4());


        }
        else
        {

            StartCoroutine(SpawnCubesForLevel3());
        }
    }

    IEnumerator SpawnCubesForLevel4()
    {

        // The first run of level 4 pauses 10 seconds and raises the pitch to 1.19 before clearing
        // the flag. Clearing it moves CubeMove to speed 4.
        if (waitonceforlevel4)
        {

            yield return new WaitForSeconds(10f);
            musicpitch = 1.19f;
            notification.text = "Level4";
            notification.gameObject.SetActive(true);
            yield return new WaitForSeconds(2f);
            notification.gameObject.SetActive(false);
            waitonceforlevel4 = false;


        }

        level4index = level4index + 1;

        int randomorigin = UnityEngine.Random.Range(0, 4);

        Instantiate(cube4, spawnpoints[randomorigin].transform.position, Quaternion.identity);
        cubespawned = true;
        yield return new WaitForSeconds(1.5f);

        cubespawned = false;

        // After the 14th cube at 1.5-second intervals, a 6-second wait lets the last cubes travel
        // before the round ends.
        if (level4index > 13)
        {
            yield return new WaitForSeconds(6f);
            OnGameEnd();

        }
        else
        {

            StartCoroutine(SpawnCubesForLevel4());
        }




    }


    public void ShowTutorial()
    {

        // Get reference to minigame canvas
        if (minigamecanvas == null && UIController.instance != null)
        {
            minigamecanvas = UIController.instance.GetMinigameCanvas();
        }

        // Start the tutorial
        StartCoroutine(Tutorial());
        StartCoroutine(TutorialCloseChecker());

    }

    // Tutorial
    IEnumerator Tutorial()
    {
        tutorialshowing = true;

        minigamecanvas.EnableCanvas();
        minigamecanvas.OpenTutorial();

        // Loops until StartGame stops all coroutines: 4 seconds of instruction, then 4 seconds of
        // raise-hand prompt. Realtime waits ignore the time scale.
        while (true)
        {
            minigamecanvas.ShowTutorialExerciseInstruction();
            minigamecanvas.SetTutorialTitle("Ninja game");
            minigamecanvas.SetTutorialExplanation("Ninja game");



            yield return new WaitForSecondsRealtime(4f);
            minigamecanvas.ShowRaiseHandPrompt();

            yield return new WaitForSecondsRealtime(4f);
        }
    }

    IEnumerator TutorialCloseChecker()
    {
        // Skips one frame before polling, so the tutorial is open before the first check.
        yield return null;


        while (tutorialshowing)
        {

            if (minigamecanvas.PlayerClosedTutorial())
            {
                StartGame();

                yield break;
            }

            yield return null;
        }

    }


    public void StartGame()
    {
        // Stops the tutorial loop and the close checker before the game coroutines start.
        StopAllCoroutines();
        StartCoroutine(StartGameDelayed());
        StartCoroutine(SpawnCubesForLevel1());

        audiosource.Play();

        // Here the countdown starts immediately with the music and level 1, while the game screen
        // and timer text are set up in StartGameDelayed.
        gamestarted = true;

        starttime = Time.time;
    }

    IEnumerator StartGameDelayed()
    {
        minigamecanvas.OpenGameScreen();
        minigamecanvas.HideHearts();

        minigamecanvas.ShowTimer();
        minigamecanvas.SetTimerText(gametime.ToString("F1", CultureInfo.InvariantCulture));

        minigamecanvas.GetCornerExerciseAnimator().SetTrigger("MenuArmRaise");
        minigamecanvas.SetCornerExerciseText("Destroy cubes with swords");

        yield return new WaitForSeconds(1f);

        // Clearing this after 1 second ends the TutorialCloseChecker loop if it is still running.
        tutorialshowing = false;
        yield return new WaitForSeconds(2f);
    }

        IEnumerator GameEnding()
        {
            // Setting gameended first makes every CubeMove stop on its next frame while the end
            // screen is shown.
            gameended = true;

            //Game ended and start off by showing how many points were garnered
            minigamecanvas.OpenEndScreen("");
            minigamecanvas.SetEndStars(scoretextint);
            yield return new WaitForSeconds(3);

            // The score reaches the shared flow only if a GenericMinigameManager sits on this same
            // object. Otherwise the end screen stays open.
            this.GetComponent<GenericMinigameManager>()?.MinigameEnd(scoretextint);
        }
       



    public void StopGame()
    {
        StopAllCoroutines();
    }

    public void OnGameEnd()
    {
        // Stops the spawning coroutines, so no new cubes appear after the game ends.
        StopAllCoroutines();
        StartCoroutine(GameEnding());
    }

    void OnDestroy()
    {
        // Unregister from gesture manager
        if (GestureManager.instance)
        {
            GestureManager.instance.RemoveListener(this);
        }
    }
    void Timer()
    {
        // E.g. with gametime 158 and starttime 20, at Time.time 100 the else branch shows "78.0".
        // From Time.time 178 on, this branch runs.
        if ((Time.time - starttime) >= gametime) // MYÖS NÄYTTÖ MERKIN PÄIVITYS
        {
            minigamecanvas.SetTimerText("0.0");
            // The flag limits the timer to one OnGameEnd call, since Timer keeps running every
            // frame while gamestarted stays true.
            if (callgameend == true)
            {
                OnGameEnd();
                callgameend = false;
            }

        }
        else
        {
            minigamecanvas.SetTimerText((gametime - (Time.time - starttime)).ToString("F1", CultureInfo.InvariantCulture));
        }
    }

    public void OnGestureCompleted(GenericGesture gesture)
    {
    }

    public void OnGestureEnded(GenericGesture gesture)
    {

    }


}

}
