/*
 * Runs the loop shown while nobody plays, and the greeting shown once a person is seen. IdleText
 * and UserVisibleText are the two entry points. Each one stops the other mode's coroutines, hides
 * every panel and starts IdleTextChanger or UserTextChanger. The idleRunning and userRunning flags
 * turn repeat calls into no-ops until another entry point, GameStart or OnEnable clears them.
 * IdleTextChanger alternates a robot typing sleep lines with a timed slideshow of scores, ads,
 * promotions, full-screen media, date, name days and weather, driven by JSONHandler config and
 * UIController data. Separately, Update uses GenericPoseManager to show camera views for a user
 * outside the play area.
 */
using System.Collections;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibelia
{
    public class UIIdleScreen : MonoBehaviour
    {
        /// <summary>
        /// Minimum seconds of unscaled time between two remote score fetches started by
        /// LoadScoresDelayed.
        /// </summary>
        private readonly float scoreLoadWait = 60f;

        public TextMeshProUGUI greenText;
        public TextMeshProUGUI normalText;

        public UIAnimatorEffect normalTextBounce;
        public UIGlowFlash uiGlowFlash;
        public GameObject[] scoreListParticles;

        public GameObject adScreen;
        UIAdScreen uiAdScreen;

        public GameObject fullScreenImageObject;
        public Image fullScreenImage;

        public GameObject specialPromotion;
        UISpecialPromotion uiSpecialPromotion;

        public GameObject videoPlayer;
        UIIdleVideo idleVideo;
        
        public GameObject nightlyBlank;
        public UIIdleBlank idleBlank;

        public GameObject nameDays;

        public GameObject weatherObject;
        public UIWeather uiWeather;

        public GameObject cameraSetup;
        public GameObject cornerCamera;
        public RawImage webcamImage;
        bool cameraSetupDone;

        /// <summary>
        /// idleRunning is set by IdleTextChanger and userRunning by UserTextChanger; neither
        /// coroutine clears its own flag, so each stays set until another entry point, GameStart or
        /// OnEnable resets it, and repeated calls into a running mode return early.
        /// </summary>
        bool idleRunning;
        bool userRunning;

        string[] sleepTextKeys;
        string[] introTextKeys;

        RobotController robotController;
        UIScoreList uiScoreList;
        UIScoreListGeneric scoreGeneric;
        ParticleSystem sleepParticles;
        /// <summary>
        /// Unscaled time of the last remote score fetch; zero means no fetch yet, which
        /// LoadScoresDelayed treats as due.
        /// </summary>
        private float lastScoreLoadTime;

        int programIndex;
        Program[] programs;

        /// <summary>
        /// Seconds a detected user has spent outside the play area; reset to zero as soon as no
        /// user is detected.
        /// </summary>
        float userSeenTimer;

        Coroutine idleCoroutine;

        PoseNetPoseDecoder posenet;

        private void Awake()
        {
            sleepTextKeys = new string[] { "I_IDLE0", "I_IDLE1", "I_IDLE2", "I_IDLE3" };
            introTextKeys = new string[] { "I_INTRO0" };

            // The true argument includes inactive children, so the list is found even while it is
            // hidden.
            uiScoreList = transform.parent.GetComponentInChildren<UIScoreList>(true); 

            // scoreGeneric is only captured here; if the controller or score canvas is missing at
            // Awake, LoadScoresDelayed later does nothing.
            if (UIController.instance && UIController.instance.GetScoreCanvas())
            {
                scoreGeneric = UIController.instance.GetScoreCanvas().scoreList;
            }

            programs = new Program[] { Program.Sit, Program.Stand, Program.Walk, Program.Easy, Program.Normal, Program.Advanced, Program.Casual };

            if (adScreen != null)
            {
                uiAdScreen    = adScreen.GetComponent<UIAdScreen>();
            }

            if (specialPromotion != null)
            {
                uiSpecialPromotion = specialPromotion.GetComponent<UISpecialPromotion>();
            }
        }

        private void OnEnable()
        {
            if (sleepParticles == null)
            {
                // Both lookups need an IdleScreenController in the scene; without one the member
                // access throws.
                sleepParticles = FindObjectOfType<IdleScreenController>().sleepParticles;
            }

            

            if (robotController == null)
            {
                robotController = FindObjectOfType<IdleScreenController>().robotController;
            }

            UIController.instance.uiLogo.SetActive(false);
            uiGlowFlash.gameObject.SetActive(false);

            // Stopping coroutines and clearing both flags before IdleText makes every re-enable
            // restart idle mode from the beginning, since IdleText returns early while idleRunning
            // is set.
            StopAllCoroutines();
            idleRunning = false;
            userRunning = false;

            IdleText();
        }

        private void Update()
        {
            // Retried every frame until a decoder exists.
            if (!posenet)
            {
                posenet = FindObjectOfType<PoseNetPoseDecoder>();
            }


            // show the camera preview and then the camera setup while a user is detected outside the play area
            if (!GenericPoseManager.instance.UserInPlayArea)
            {
                if (!GenericPoseManager.instance.UserDetected)
                {
                    cameraSetup.SetActive(false);
                    userSeenTimer = 0;

                    cornerCamera.SetActive(false);
                }
                else
                {
                    // Example: a user standing just outside the area for 1 s gets the corner
                    // webcam preview; once the timer passes 3 s the preview is replaced by the
                    // camera setup panel.
                    userSeenTimer += Time.deltaTime;

                    if (userSeenTimer > 0.5f && userSeenTimer < 3)
                    {
                        cornerCamera.SetActive(true);
                        // Uses the local camera texture when the decoder has one, otherwise
                        // requests a fresh remote frame and shows the remote texture.
                        if (posenet.cam)
                        {
                            webcamImage.texture = posenet.cam;
                        }
                        else
                        {
                            posenet.RequestImage();
                            webcamImage.texture = posenet.remoteCam;
                        }
                    }
                    else if (userSeenTimer > 3)
                    {
                        cameraSetup.SetActive(true);
                        cornerCamera.SetActive(false);
                    }
                }
            }
            else
            {
                // Inside the play area both views are hidden but userSeenTimer is kept, so leaving
                // the area again after more than 3 s goes straight to the setup panel.
                cameraSetup.SetActive(false);
                cornerCamera.SetActive(false);
            }
        }

        public void GameStart()
        {
            // Clears both mode flags so the next IdleText or UserVisibleText call runs in full,
            // and hides score particles the slideshow may have left on.
            StopAllCoroutines();
            idleRunning = false;
            userRunning = false;

            foreach (GameObject particle in scoreListParticles)
            {
                particle.SetActive(false);
            }
        }

        public void IdleText()
        {
            // StartCoroutine runs IdleTextChanger up to its first yield at once, which sets
            // idleRunning, so any later call while idle mode is active returns here.
            if (idleRunning)
            {
                return;
            }

            if (UIController.instance != null)
            {
                UIController.instance.EnableUiCursor(false);
                UIController.instance.SetBackgroundActive(false);
            }

            if (UIController.instance.uiTrail1 && UIController.instance.uiTrail2)
            {
                UIController.instance.uiTrail1?.SetActive(false);
                UIController.instance.uiTrail2?.SetActive(false);
            }

            // Stops every coroutine on this component, including a running UserTextChanger and a
            // pending LoadScoresDelayed, before hiding all slideshow panels.
            StopAllCoroutines();
            adScreen.SetActive(false);
            specialPromotion?.SetActive(false);
            videoPlayer.SetActive(false);
            nameDays.SetActive(false);
            weatherObject.SetActive(false);
            fullScreenImageObject.SetActive(false);

            userRunning = false;

            normalText.gameObject.SetActive(false);
            greenText.gameObject.SetActive(true);

            if (robotController)
            {
                robotController.gameObject.SetActive(true);
                robotController.FaceToFrameInstant(3);
                robotController.Idle();
            }

            // The handle is kept so UserVisibleText can stop just this coroutine.
            idleCoroutine = StartCoroutine(IdleTextChanger()); 

            // Scores load 2 s of real time after idle mode starts.
            StartCoroutine(LoadScoresDelayed(2f));
        }

        public void UserVisibleText(bool recentlyPlayed)
        {
            // Runs before the guard, so the score canvas is hidden on every call even when user
            // mode is already active.
            UIController.instance.GetScoreCanvas().DisableCanvas();

            if (userRunning)
            {
                return;
            }

            foreach (GameObject particle in scoreListParticles)
            {
                particle.SetActive(false);
            }

            if (UIController.instance != null)
            {
                UIController.instance.SetBackgroundActive(false);
            }

            if (UIController.instance.uiTrail1 && UIController.instance.uiTrail2)
            {
                UIController.instance.uiTrail1?.SetActive(true);
                UIController.instance.uiTrail2?.SetActive(true);
            }

            // Stops idle mode and the date display's coroutines before switching panels; the
            // idleRunning reset below lets IdleText start again later.
            if (idleCoroutine != null) StopCoroutine(idleCoroutine);
            StopCoroutine("UserTextChanger");

            nameDays.GetComponent<UINameDays>().StopAllCoroutines();

            adScreen.SetActive(false);
            specialPromotion?.SetActive(false);
            videoPlayer.SetActive(false);
            fullScreenImageObject.SetActive(false);
            nameDays.SetActive(false);
            weatherObject.SetActive(false);

            idleRunning = false;

            greenText.gameObject.SetActive(false);
            normalText.gameObject.SetActive(true);

            if (robotController)
            {
                robotController.gameObject.SetActive(true);
                robotController.FaceToFrameInstant(0);
                robotController.Idle();
            }

            // Cleared first so no old text shows during UserTextChanger's initial half-second
            // wait.
            normalText.text = "";
            StartCoroutine(UserTextChanger(recentlyPlayed));
        }

        IEnumerator LoadScoresDelayed(float delay)
        {
            yield return new WaitForSecondsRealtime(delay);

            if (scoreGeneric)
            {
                if (RestNetwork.instance != null)
                {
                    // Remote scores are skipped in pro mode and throttled by scoreLoadWait: with
                    // the last fetch at 100 s, calls before 160 s of unscaled time do nothing,
                    // while a call at 161 s fetches and records 161. Without RestNetwork, local
                    // scores are loaded on every call.
                    if (!MibevikData.Instance.ProMode && (lastScoreLoadTime == 0 || lastScoreLoadTime + scoreLoadWait < Time.unscaledTime))
                    {
                        StartCoroutine(RestNetwork.instance.GetScores(MibevikData.leaderboardId, scoreGeneric.PopulateScoreListWithQuery));
                        lastScoreLoadTime = Time.unscaledTime;
                    }
                }
                else
                {
                    scoreGeneric.PopulateScoreListWithLocalScores();
                }
            }
        }

        /// <summary>
        /// Loops while idleRunning holds, in two phases: a speech phase typing one sleep line per
        /// pass, and, once every line has been shown, one pass of the slideshow, after which speech
        /// resumes if the config allows it. Its waits end early only when an entry point stops the
        /// coroutine.
        /// </summary>
        IEnumerator IdleTextChanger()
        {
            idleRunning = true;
            int index = 0;
            WaitForSeconds wait = new WaitForSeconds(2f);
            string originalString = "";
            greenText.text = "";
            float startTime = Time.time;
            greenText.enabled = true;

            yield return wait;

            // Sometimes Awake is not called before this method.
            if (robotController == null)
            {
                robotController = FindObjectOfType<IdleScreenController>().robotController;
            }
            // With robot speech off in the config, the loop starts directly in the slideshow
            // phase.
            bool showSpeech = JSONHandler.instance.currentConfig.AdditionalSettings.showRobotSpeech;
            if (!showSpeech)
            {
                robotController?.gameObject.SetActive(false);
            }
            
            bool robotIdled = false;
            while (idleRunning)
            {
                // closeGameWhenIdleAfter is in minutes, measured from the start of this coroutine:
                // 15 quits once 900 s of game time have passed, checked once per loop pass.
                if (JSONHandler.instance.currentConfig.AdditionalSettings.closeGameWhenIdle &&
                    Time.time - startTime > JSONHandler.instance.currentConfig.AdditionalSettings.closeGameWhenIdleAfter * 60)
                {
                    Debug.Log("Idle timeout reached. Closing game.");
                    Application.Quit();
                }

                // While the blank flag is set the nightly blank object is shown, and the loop
                // below polls every frame, holding everything else, until the object is turned off
                // elsewhere or the flag is cleared.
                if (UIController.instance.blankIdle && !nightlyBlank.activeSelf)
                {
                    if (UIIdleBlank.latestBlankEnd != 0 && Time.deltaTime - UIIdleBlank.latestBlankEnd < 60f)
                    {
                        yield return new WaitForSeconds(Mathf.Min((UIIdleBlank.latestBlankEnd + 60f) - Time.deltaTime, 60f));
                    }
                    nightlyBlank.SetActive(true);
                }

                if (!UIController.instance.blankIdle)
                {
                    nightlyBlank.SetActive(false);
                }

                if (nightlyBlank.activeSelf)
                {
                    bool blankScreen = true;

                    while (blankScreen)
                    {
                        yield return null;
                        if (!nightlyBlank.activeSelf)
                        {
                            blankScreen = false;
                        }
                        else if (!UIController.instance.blankIdle)
                        {
                            nightlyBlank.SetActive(false);
                            blankScreen = false;
                        }
                    }
                }
                if (showSpeech)
                {
                    if (sleepParticles)
                    {
                        sleepParticles.gameObject.SetActive(true);
                    }

                    if (robotController)
                    {
                        robotController.gameObject.SetActive(true);
                    }

                    originalString = LocalizationManager.instance.GetText(sleepTextKeys[index]);

                    // Never plays two animations in a row: after an idle pass, r up to 0.2 idles
                    // again, above 0.2 and below 0.5 talks, from 0.5 to below 0.75 waves,
                    // otherwise jumps; any animation clears robotIdled so the next pass idles.
                    // Example: r = 0.6 waves, then the next line starts with Idle.
                    if (robotIdled)
                    {
                        float r = Random.value;
                        if (r > 0.2f)
                        {
                            if (r < 0.5f)
                            {
                                if (robotController)
                                {
                                    robotController.Talk();
                                }
                            }
                            else if (r < 0.75f)
                            {
                                if (robotController)
                                {
                                    robotController.Wave();
                                }
                            }
                            else
                            {
                                if (robotController)
                                {
                                    robotController.Jump();
                                }
                            }
                            robotIdled = false;
                        }
                        else
                        {
                            if (robotController)
                            {
                                robotController.Idle();
                            }
                            robotIdled = true;
                        }
                    }
                    else
                    {
                        if (robotController)
                        {
                            robotController.Idle();
                        }
                        robotIdled = true;
                    }

                    // The shown prefix grows by one character every 0.025 s while the rest stays
                    // in the string inside a transparent colour tag, so the layout does not shift.
                    // Spaces are passed over without a step: "Hi there" shows "H", "Hi", then "Hi
                    // t". The inner loop stops before the last character, so the prefix never
                    // passes the string's end.
                    int numCharsRevealed = 0;
                    while (numCharsRevealed < originalString.Length)
                    {
                        while (numCharsRevealed < originalString.Length - 1 && originalString[numCharsRevealed] == ' ')
                        {
                            numCharsRevealed++;
                        }

                        numCharsRevealed++;
                        greenText.text = string.Format(
                            "{0}{1}{2}{3}",
                            originalString.Substring(0, numCharsRevealed),
                            "<color=#00000000>",
                            originalString.Substring(numCharsRevealed, originalString.Length - numCharsRevealed),
                            "</color>");

                        yield return new WaitForSeconds(0.025f);
                    }

                    // After the last of the four sleep lines the index wraps to 0 and the next
                    // pass runs the slideshow.
                    index = (index + 1) % sleepTextKeys.Length;
                    if (index == 0)
                    {
                        showSpeech = false; // Produce Idle screen after time delay
                    }

                    yield return wait;
                }
                else
                {
                    // Slideshow phase: music is muted and the green text hidden; each panel below
                    // appears after a fade and is held for a set real-time duration.
                    if (sleepParticles)
                    {
                        sleepParticles.gameObject.SetActive(false);
                    }

                    AudioController.instance.MuteMusic();
                    greenText.enabled = false;

                    // The top-ten display needs no loaded exercises, a hidden camera setup panel
                    // and showScores set; it lasts 10 s with the robot hidden.
                    if (MibevikData.Instance.exercises == null && !cameraSetup.activeSelf)
                    {
                        UIController.instance.TransitionFade();
                        yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);

                        if (MibevikData.Instance.showScores)
                        {
                            robotController?.gameObject.SetActive(false);
                            foreach (GameObject particle in scoreListParticles)
                            {
                                particle.SetActive(true);
                            }

                            UIScoreCanvas scoreCanvas = UIController.instance.GetScoreCanvas();

                            scoreCanvas.EnableCanvas();
                            scoreCanvas.scoreList.ShowTopTenScores();
                            scoreCanvas.AlignScoreListToCenter();
                            scoreCanvas.HideBackground();
                            scoreCanvas.HideCloseButton();

                            yield return new WaitForSecondsRealtime(10f);
                            UIController.instance.TransitionFade();
                            yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);
                            scoreCanvas.DisableCanvas();
                            robotController?.gameObject.SetActive(true);

                            foreach (GameObject particle in scoreListParticles)
                            {
                                particle.SetActive(false);
                            }
                        }

                    }

                    robotController?.gameObject.SetActive(false);
                    // The ad screen is switched on even when neither branch below fills it.
                    adScreen.SetActive(true);

                    if (MibevikData.Instance.exercises == null)
                    {
                        if (UIController.instance.loadedAds != null && UIController.instance.loadedAds.Count > 0)
                        {
                            // Each loaded ad gets its title, body and own wait; the logo is only
                            // replaced when the ad has one, so an ad without a logo keeps the
                            // previous ad's logo.
                            for(int i = 0; i < UIController.instance.loadedAds.Count; i++)
                            {
                                if (UIController.instance.loadedAds[i].logo != null)
                                {
                                    uiAdScreen.SetLogo(UIController.instance.loadedAds[i].logoSprite);
                                }
                                uiAdScreen.SetTitle(UIController.instance.loadedAds[i].title);
                                uiAdScreen.SetBody(UIController.instance.loadedAds[i].body);
                                yield return new WaitForSecondsRealtime(UIController.instance.loadedAds[i].duration);
                            }
                        }
                        else
                        {
                            var body = LocalizationManager.instance.GetText("UI_IDLE_PLACEHOLDER_BODY");
                            // Double spaces in the localized placeholder body become paragraph
                            // breaks.
                            body = body.Replace("  ", "\n\n");

                            uiAdScreen.SetTitle(LocalizationManager.instance.GetText("UI_IDLE_PLACEHOLDER_TITLE"));
                            uiAdScreen.SetBody(body);
                            yield return new WaitForSecondsRealtime(10f);
                        }
                    }
                    else if (MibevikData.Instance.programString != null)
                    {
                        // Split at the first newline: "Title\nLine A\nLine B" gives title "Title"
                        // and body "Line A\nLine B".
                        uiAdScreen.SetTitle(MibevikData.Instance.programString.Substring(0, MibevikData.Instance.programString.IndexOf('\n')));
                        uiAdScreen.SetBody(MibevikData.Instance.programString.Substring(MibevikData.Instance.programString.IndexOf('\n') + 1));
                        yield return new WaitForSecondsRealtime(8f);
                    }

                    // Special promotions replace the ad screen only when ShowNow is true and at
                    // least one is loaded; each is held for its own duration, and the panel stays
                    // on until the final fade.
                    if (uiSpecialPromotion != null && uiSpecialPromotion.ShowNow() && 
                        UIController.instance.loadedSpecialAds != null && UIController.instance.loadedSpecialAds.Count > 0)
                    {
                        adScreen.SetActive(false);
                        specialPromotion.SetActive(true);
                        for (int i = 0; i < UIController.instance.loadedSpecialAds.Count; i++)
                        {
                            uiSpecialPromotion.titleText.text = UIController.instance.loadedSpecialAds[i].title;
                            uiSpecialPromotion.bodyText.text = UIController.instance.loadedSpecialAds[i].body;
                            yield return new WaitForSecondsRealtime(UIController.instance.loadedSpecialAds[i].duration);
                        }
                    }

                    UIIdleVideo vid = videoPlayer.GetComponent<UIIdleVideo>();
                    // Only ads whose window passes DisplayAdNow are shown; an image is used before
                    // a video, and an ad with neither an image nor a video file on disk is skipped
                    // without any wait.
                    if (UIController.instance.loadedFullScreenAds != null && UIController.instance.loadedFullScreenAds.Count > 0)
                    {
                        for (int i = 0; i < UIController.instance.loadedFullScreenAds.Count; i++)
                        {
                            if (DisplayAdNow(new System.DateTime(UIController.instance.loadedFullScreenAds[i].startYear, UIController.instance.loadedFullScreenAds[i].startMonth, UIController.instance.loadedFullScreenAds[i].startDay, UIController.instance.loadedFullScreenAds[i].startHour, UIController.instance.loadedFullScreenAds[i].startMinute, 0),
                                new System.DateTime(UIController.instance.loadedFullScreenAds[i].endYear, UIController.instance.loadedFullScreenAds[i].endMonth, UIController.instance.loadedFullScreenAds[i].endDay, UIController.instance.loadedFullScreenAds[i].endHour, UIController.instance.loadedFullScreenAds[i].endMinute, 0), UIController.instance.loadedFullScreenAds[i].trackTime))
                            {
                                if (UIController.instance.loadedFullScreenAds[i].imageSprite != null)
                                {
                                    UIController.instance.TransitionFade();
                                    yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);
                                    videoPlayer?.SetActive(false);
                                    adScreen.SetActive(false);
                                    fullScreenImageObject.SetActive(true);
                                    fullScreenImage.sprite = UIController.instance.loadedFullScreenAds[i].imageSprite;
                                    // Zero, negative or over 30 s becomes 30 s: 0 or 45 give 30,
                                    // while 12 stays 12.
                                    var t = UIController.instance.loadedFullScreenAds[i].duration;
                                    if (t <= 0f || t > 30f)
                                    {
                                        t = 30f;
                                    }
                                    yield return new WaitForSecondsRealtime(t);
                                }
                                else if (File.Exists(UIController.instance.loadedFullScreenAds[i].videoPath))
                                {
                                    // The video is preloaded and given 0.5 s before the fade
                                    // begins.
                                    vid.PreloadVideo(UIController.instance.loadedFullScreenAds[i].videoPath);
                                    yield return new WaitForSecondsRealtime(0.5f);
                                    UIController.instance.TransitionFade();
                                    yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);
                                    fullScreenImageObject.SetActive(false);
                                    adScreen.SetActive(false);
                                    vid.EnableAndPlay();
                                    var t = UIController.instance.loadedFullScreenAds[i].duration;
                                    if (t <= 0f || t > 30f)
                                    {
                                        t = 30f;
                                    }
                                    yield return new WaitForSecondsRealtime(t);
                                }
                            }
                        }
                    }

                    if (JSONHandler.instance.currentConfig.AdditionalSettings.showNameDays || JSONHandler.instance.currentConfig.AdditionalSettings.showDateAndTime)
                    {
                        UINameDays uiNameDays = nameDays.GetComponent<UINameDays>();
                        // Name days are only shown when language ID 1 is active; other languages
                        // show just the date, if enabled.
                        if (LocalizationManager.instance.currentLanguageID == 1)
                        {
                            uiNameDays.showDate = JSONHandler.instance.currentConfig.AdditionalSettings.showDateAndTime;
                            uiNameDays.showNameDay = JSONHandler.instance.currentConfig.AdditionalSettings.showNameDays;
                        }
                        else
                        {
                            uiNameDays.showDate = JSONHandler.instance.currentConfig.AdditionalSettings.showDateAndTime;
                            uiNameDays.showNameDay = false;
                        }

                        UIController.instance.TransitionFade();
                        yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);
                        adScreen.SetActive(false);
                        fullScreenImageObject.SetActive(false);
                        videoPlayer?.SetActive(false);
                        nameDays.SetActive(true);

                        // Held 20 s when both date and name day are shown, otherwise 10 s.
                        if (uiNameDays.showDate && uiNameDays.showNameDay)
                        {
                            yield return new WaitForSecondsRealtime(20);
                        }
                        else
                        {
                            yield return new WaitForSecondsRealtime(10);
                        }
                    }

                    // Weather is shown for 10 s only when a current reading is available;
                    // otherwise the step is skipped with a log message.
                    if (JSONHandler.instance.currentConfig.AdditionalSettings.showWeather && WeatherReader.instance != null)
                    {
                        var weather = WeatherReader.instance.GetCurrentWeatherOws();
                        if (weather != null)
                        {
                            nameDays.SetActive(false);
                            adScreen.SetActive(false);
                            videoPlayer?.SetActive(false);
                            fullScreenImageObject.SetActive(false);
                            uiWeather.SetWeatherOws(weather);
                            weatherObject.SetActive(true);
                            yield return new WaitForSecondsRealtime(10);
                        }
                        else
                        {
                            Debug.Log("Could not load current weather");
                        }
                    }

                    // Refreshes the remote score list at the end of every slideshow, without the
                    // throttle LoadScoresDelayed uses.
                    if (RestNetwork.instance)
                    {
                        var scoreCanvas = UIController.instance.GetScoreCanvas();
                        StartCoroutine(RestNetwork.instance.GetScores(MibevikData.leaderboardId, scoreCanvas.scoreList.PopulateScoreListWithQuery));
                    }

                    // The closing fade hides every slideshow panel and restores the robot and
                    // green text, then showRobotSpeech is re-read so a config change applies on
                    // the next pass.
                    UIController.instance.TransitionFade();
                    yield return new WaitForSecondsRealtime(UIController.instance.screenTransitionDuration);
                    adScreen.SetActive(false);
                    specialPromotion?.SetActive(false);
                    fullScreenImageObject.SetActive(false);
                    videoPlayer?.SetActive(false);
                    nameDays.SetActive(false);
                    weatherObject.SetActive(false);
                    if (JSONHandler.instance.currentConfig.AdditionalSettings.showRobotSpeech)
                    {
                        robotController?.gameObject.SetActive(true);
                    }
                    greenText.enabled = true;

                    showSpeech = JSONHandler.instance.currentConfig.AdditionalSettings.showRobotSpeech;
                }
            }
        }

        /// <summary>
        /// Clears user calibration, waits 0.5 s and unmutes music; unless recentlyPlayed, each
        /// intro line is shown for 3 s while the robot talks. The wave prompt then shows 3 s in the
        /// current language and 3 s in language 1.
        /// </summary>
        IEnumerator UserTextChanger(bool recentlyPlayed)
        {
            GenericPoseManager.instance.UserCalibrated = false;
            userRunning = true;
            int index = 0;
            WaitForSeconds wait = new WaitForSeconds(3);
            WaitForSeconds transition = new WaitForSeconds(0.5f);
            yield return transition;
            AudioController.instance.UnMuteMusic();

            if (!recentlyPlayed)
            {
                robotController?.Talk();

                while (index < introTextKeys.Length)
                {
                    normalText.text = LocalizationManager.instance.GetText(introTextKeys[index]);
                    index++;
                    normalTextBounce.Animate();
                    yield return wait;
                }

                robotController?.StopTalkingFace();
            }

            robotController?.FaceToFrame(3);
            
            normalText.text = LocalizationManager.instance.GetText("I_WAVE");
            normalTextBounce.Animate();
            yield return wait;

            normalText.text = LocalizationManager.instance.GetTextForLanguage("I_WAVE", 1);
            normalTextBounce.Animate();
            yield return wait;
        }

        /// <summary>
        /// Delegates to the scene's IdleScreenController; nothing happens if none exists.
        /// </summary>
        public void ChangeToGame()
        {
            FindObjectOfType<IdleScreenController>()?.ChangeToGame();
        }

        /// <summary>
        /// Shows the child named LowerHand from 0.2 s to delay seconds of real time, then changes
        /// to the game: delay 2 shows it for 1.8 s.
        /// </summary>
        IEnumerator ChangeToGameDelayed(float delay)
        {
            yield return new WaitForSecondsRealtime(0.2f);

            Transform lh = TransformExtension.FindChildByRecursive(transform, "LowerHand");
            lh.gameObject.SetActive(true);

            yield return new WaitForSecondsRealtime(delay - 0.2f);
            lh.gameObject.SetActive(false);

            FindObjectOfType<IdleScreenController>()?.ChangeToGame();
        }

        /// <summary>
        /// Whole days strictly between the start and end dates always qualify; trackTime adds clock
        /// times, so on the start day only moments after the start count and on the end day only
        /// moments before the end. Example with trackTime, window day 1 10:00 to day 3 18:00: day 1
        /// 09:00 false, day 2 true, day 3 17:00 true. An end before the start is logged and
        /// rejected.
        /// </summary>
        bool DisplayAdNow(System.DateTime startDate, System.DateTime endDate, bool trackTime)
        {
            if (endDate < startDate)
            {
                Debug.LogError("Full screen display end time is earlier than start time");
                return false;
            }
            System.DateTime currDate = System.DateTime.Now;
            if (currDate.Date < startDate.Date || currDate.Date > endDate.Date)
            {
                return false;
            }
            // For a single-day window with trackTime the current time must be strictly between
            // start and end; without it the whole day qualifies.
            if (startDate.Date == endDate.Date)
            {
                if (trackTime)
                {
                    if (currDate > startDate && currDate < endDate)
                    {
                        return true;
                    }
                    else
                    { 
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                if (trackTime)
                {
                    if (currDate.Date == startDate.Date)
                    {
                        if (currDate > startDate)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (currDate.Date == endDate.Date)
                    {
                        if (currDate < endDate)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
