/*
 * Spawns stars, optional bomb pickups and voice-instruction trigger objects at evenly spaced
 * points along the SplineComputer found in this object's parents, and computes the same points for
 * previews. CreateGems builds everything in one call. CreateGemsDelayed does the same work as a
 * coroutine that waits briefly after each filled spot, and it can limit offsets to the trained
 * body side. Both read the slot layout from GetPattern, and both warn and return if run a second
 * time until ResetGems or ResetGemsDelayed clear gemsCreated, return or destroy the old pickups
 * and rebuild. Each run of filled slots shares one randomly chosen track-local offset, which is
 * changed on the empty slot just before the run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dreamteck.Splines;

namespace Mibelia{
	public class GemTrackCreator : MonoBehaviour {
        public bool createOnStart = true;
        /// <summary>
        /// Number of evenly spaced slots along the spline, not the number of stars; slots whose
        /// pattern value is 0 stay empty, so the default pattern {1,1,0} with 9 slots yields 6
        /// stars.
        /// </summary>
        public int numberOfGems;
        /// <summary>
        /// Spline percent of slot 0; slots are placed at startPercent + i * (endPercent -
        /// startPercent) / numberOfGems, so endPercent itself is never reached.
        /// </summary>
        public float startPercent;
        public float endPercent=1;
        /// <summary>
        /// Track-local offsets from the spline point, applied in the spline's rotation; an empty or
        /// null array is treated as a single zero offset when spawning, but makes both Calculate
        /// methods return null.
        /// </summary>
        public Vector3[] gemsOffsets;
        /// <summary>
        /// Only used when no GemController is found; a random entry is instantiated for each star
        /// slot.
        /// </summary>
        public GameObject[] gemPrefabs;
        /// <summary>
        /// Instantiated at slots whose pattern value is 2, if bombs are enabled in the difficulty
        /// settings.
        /// </summary>
        public GameObject[] harmPrefabs;
        [Tooltip("Gem offset will follow a sine wave")]
        public bool sineWave;
        /// <summary>
        /// Custom pattern is used only when this is set, customPattern is non-empty, and no
        /// exercise is named "Flexion".
        /// </summary>
        public bool useCustomPattern;
        [Tooltip("Offset will change after empty spot")]
        public int[] customPattern;
        /// <summary>
        /// Multiplies the spline percent before the sine, so larger values give more waves over the
        /// same stretch of track.
        /// </summary>
        public float sineSpeed=10;
        public float sineHeight=0.5f;

        /// <summary>
        /// Number of samples per preview polyline in CalculateOffsetTrackPoints, spaced from
        /// percent 0 to 1 inclusive.
        /// </summary>
        private const int MAX_OFFSET_LINE_RESOLUTION = 64;

        /// <summary>
        /// Stars spawned by the last build; ResetGems hands them back to the GemController stack or
        /// destroys them.
        /// </summary>
        private List<GameObject> gems;
        private List<GameObject> harms;
        private GemController gemController;

        /// <summary>
        /// Guards against building twice; set at the start of a build and cleared only by the reset
        /// methods.
        /// </summary>
        private bool gemsCreated = false;
        /// <summary>
        /// While true, bomb slots are skipped in both build methods.
        /// </summary>
        private bool noHarms = false;
        // Use this for initialization
        void Start () {
            gems = new List<GameObject>();
            harms = new List<GameObject>();
            // If this is still null when a build runs, the build falls back to
            // FindObjectOfType<GemController>().
            gemController = GemController.instance;
            if (createOnStart)
            {
                CreateGems();
            }
		}

        /// <summary>
        /// Vertical wave added to an offset's y; with the defaults (speed 10, height 0.5), percent
        /// 0.157 gives sin(1.57) * 0.5 ≈ 0.5.
        /// </summary>
        float CalculateSineOffset(double percentage)
        {
            return Mathf.Sin((float)percentage*sineSpeed) * sineHeight;
        }

        /// <summary>
        /// Builds all pickups and triggers synchronously; the side filtering done by
        /// CreateGemsDelayed is not applied here.
        /// </summary>
        public void CreateGems()
        {
            if (gemsCreated)
            {
                Debug.LogWarning("Attempted to create double stars!");
                return;
            }
            // Surf tracks at very low bend difficulty shift the trigger hand index by 2 further
            // down.
            bool isSurf = false;
            if (MibevikData.Difficulty.bendDifficulty<=0.1f&&name.Contains("Surf"))
            {
                isSurf = true;
            }
            if (gems == null)
            {
                gems = new List<GameObject>();
            }
            if (harms==null)
            {
                harms = new List<GameObject>();
            }
            // Unity's bool conversion treats a destroyed controller as missing too, so it is
            // looked up again.
            if (!gemController)
            {
                gemController = FindObjectOfType<GemController>();
            }
            // Set before any work so that a second call, even from the coroutine version, only
            // logs a warning.
            gemsCreated = true;
            int attempts = 0;
            int childLimit = transform.childCount;
            // Trigger cleanup is capped at the starting child count so the loop always ends, even
            // if the destroys do not remove the objects.
            while (transform.Find("StarNotificationTrigger")!=null)
            {
                DestroyImmediate(transform.Find("StarNotificationTrigger").gameObject);
                attempts++;
                if (attempts>=childLimit)
                {
                    break;
                }
            }
            attempts = 0;
            while (transform.Find("StarNotificationEndTrigger") != null)
            {
                DestroyImmediate(transform.Find("StarNotificationEndTrigger").gameObject);
                attempts++;
                if (attempts >= childLimit)
                {
                    break;
                }
            }
            // Guarantees at least one offset, so the Random.Range and modulo calls below never see
            // a zero length.
            Vector3[] offsets = gemsOffsets;
            if (offsets == null || offsets.Length == 0)
            {
                offsets = new Vector3[] { Vector3.zero };
            }
            int[] pattern = GetPattern();
            // Side management only exists in CreateGemsDelayed, so this path only warns and uses
            // the unfiltered offsets.
            if (MibevikData.Instance.managePickupSide)
            {
                Debug.LogWarning("Cannot manage pickup side on non-coroutine CreateGems");
            }
            // The spline is looked up on this object and its parents, so this object must sit
            // under a SplineComputer.
            SplineComputer spline = ((Transform)transform).GetComponentInParent<SplineComputer>();
            int spots = numberOfGems;//fill up the whole thing with gems hard coded
            // Example: startPercent 0.2, endPercent 0.8 and 6 slots give a gap of 0.1 and slots at
            // 0.2 to 0.7.
            float gemGap = (endPercent-startPercent) / (spots);//percentage gap between gems
            // The first run of stars uses a random offset; later runs change it on empty slots.
            int currentOffsetIndex = UnityEngine.Random.Range(0, offsets.Length);
            Vector3 currentOffset = offsets[currentOffsetIndex];
            // Starts true so the first filled slot gets notification triggers.
            bool offsetSwitched = true;
            for (int i=0; i<spots;i++){
                // An empty slot only matters when the next slot is filled; there it picks a new
                // offset for the coming run.
                if (pattern[i % pattern.Length]==0)
                {
                    // The next index wraps, so on the last slot of the pattern it checks the
                    // pattern's first entry.
                    if (pattern[(i + 1) % pattern.Length] != 0)
                    {
                        // Picks an index different from the current one by stepping forward on a
                        // repeat; with 3 offsets, current 1 and a roll of 1 it becomes 2, and with
                        // a single offset it stays 0.
                        int newRand = UnityEngine.Random.Range(0, offsets.Length);
                        if (newRand == currentOffsetIndex)
                        {
                            currentOffsetIndex = (newRand + 1) % offsets.Length;
                        }
                        else
                        {
                            currentOffsetIndex = newRand;
                        }
                        currentOffset = offsets[currentOffsetIndex];
                        offsetSwitched = true;
                    }

                }
                else
                {
                    // Computed in double from the float gap, then passed to spline.Evaluate.
                    double percentPosition = startPercent + i * gemGap;
                    SplineResult gemSplineResult = spline.Evaluate(percentPosition);
                    Vector3 spawnPosition  = gemSplineResult.position;
                    // Only the first filled slot after an offset change creates a start and end
                    // trigger pair.
                    if (offsetSwitched)
                    {
                        offsetSwitched = false;
                        if (MibevikData.Difficulty.enableVoiceInstructions && MibevikData.Difficulty.cognitiveDifficulty < 0.5f)
                        {
                            GameObject notificationTrigger = new GameObject("StarNotificationTrigger");
                            notificationTrigger.transform.SetParent(transform, true);
                            notificationTrigger.transform.position = spawnPosition;
                            SphereCollider col = notificationTrigger.AddComponent<SphereCollider>();
                            // Start trigger radius 5 on the spline point itself, without the
                            // offset.
                            col.radius = 5;
                            col.isTrigger = true;
                            StarNotificationTrigger notifier= notificationTrigger.AddComponent<StarNotificationTrigger>();
                            if (isSurf)
                            {
                                // For surf tracks the hand index is the offset index plus 2;
                                // otherwise it is the offset index.
                                notifier.handIndex = currentOffsetIndex + 2;
                            }
                            else
                            {
                                notifier.handIndex = currentOffsetIndex;
                            }
                            // End trigger sits a quarter of the spline's percent range further
                            // along.
                            double endTriggerPatenctage = percentPosition + 0.25;
                            Vector3 endTriggerPosition = spline.Evaluate(endTriggerPatenctage).position;
                            GameObject endNotificationTrigger = new GameObject("StarNotificationEndTrigger");
                            endNotificationTrigger.transform.SetParent(transform, true);
                            endNotificationTrigger.transform.position = endTriggerPosition;
                            SphereCollider eCol = endNotificationTrigger.AddComponent<SphereCollider>();
                            eCol.radius = 3;
                            eCol.isTrigger = true;
                            // A hand index of -1 marks the end trigger of the pair.
                            endNotificationTrigger.AddComponent<StarNotificationTrigger>().handIndex=-1;
                        }
                    }
                    // A vertical question layout forces a centred offset of (0, 2.1, 0) for this
                    // slot and every later one; it comes after trigger creation, so the trigger's
                    // hand index still uses the randomly chosen offset.
                    if (UIController.instance.GetComponentInChildren<UIQuestionFlexible>(true).vertical)
                    {
                        currentOffset = new Vector3(0,2.1f,0);
                    }
                    // Pattern value 1 spawns a star; values other than 0, 1 and 2 fill a slot with
                    // nothing but still take part in trigger creation.
                    if (pattern[i % pattern.Length]==1)
                    {
                        GameObject star = null;
                        // With a controller the star comes from CreatePickupOfType; otherwise a
                        // random gemPrefabs entry is instantiated.
                        if (gemController)
                        {
                            star = gemController.CreatePickupOfType(Gem.Pickup.Star);
                        }
                        else
                        {
                            star = Instantiate<GameObject>(gemPrefabs[UnityEngine.Random.Range(0,gemPrefabs.Length)]);
                        }
                        // Stored as a Vector2, so the offset's z is dropped when the sine wave is
                        // on.
                        Vector2 sineOffset = Vector2.zero;
                        if (sineWave)
                        {
                            sineOffset = new Vector2(currentOffset.x, currentOffset.y+CalculateSineOffset(percentPosition));
                        }
                        star.transform.position = spawnPosition;
                        // The spline rotation is set first so that Translate in Space.Self moves
                        // along the track's local axes; the final rotation is set afterwards.
                        star.transform.rotation = gemSplineResult.rotation;
                        star.SetActive(true);
                        if (sineWave)
                        {
                            star.transform.Translate(sineOffset, Space.Self);
                        }
                        else
                        {
                            star.transform.Translate(currentOffset, Space.Self);
                        }
                        // Pickups of type Gem get a 45° tilt and a random yaw; other types get
                        // identity rotation plus particles and visual staggering.
                        if (star.GetComponent<Gem>().pickup==Gem.Pickup.Gem)
                        {
                            star.transform.rotation = Quaternion.Euler(45, UnityEngine.Random.Range(0, 359), 45);
                        }
                        else
                        {
                            star.transform.rotation = Quaternion.identity;
                            star.GetComponent<Gem>().CreateObjectParticles(currentOffset);
                            Star star_o = star.GetComponent<Star>();
                            if (star_o)
                            {
                                star_o.RandomColor();
                                Orbit orbit = star_o.GetComponentInChildren<Orbit>();
                                Float floatScript = star_o.GetComponentInChildren<Float>();
                                if (floatScript)
                                {
                                    // Float phase of 0.5 × slot index, so slots 0, 1 and 2 get
                                    // phases 0, 0.5 and 1.
                                    floatScript.phase = 0.5f * i;
                                }
                                GlowRotator gr = star_o.GetComponentInChildren<GlowRotator>();
                                if (gr)
                                {
                                    // Glow is turned 35° per slot index, so neighbouring stars
                                    // show different glow angles.
                                    gr.transform.Rotate(new Vector3(0, 0, 35 * i), Space.Self);
                                }
                            }
                        }
                        // Parented after positioning; the parent setter keeps the world position
                        // already set.
                        star.transform.parent = transform;
                        gems.Add(star);
                    }
                    // A bomb slot is skipped when bombs are disabled or there are no harm prefabs.
                    if (pattern[i % pattern.Length] == 2)//bombs
                    {
                        if (noHarms || !MibevikData.Difficulty.enableBombs)
                        {
                            continue;
                        }
                        if (harmPrefabs == null || harmPrefabs.Length == 0)
                        {
                            continue;
                        }
                        GameObject harmful = Instantiate<GameObject>(harmPrefabs[UnityEngine.Random.Range(0, harmPrefabs.Length)]);
                        harmful.transform.position = spawnPosition;
                        harmful.transform.rotation = gemSplineResult.rotation;
                        harmful.SetActive(true);
                        harmful.transform.Translate(currentOffset, Space.Self);
                        harmful.transform.rotation = Quaternion.identity;
                        harmful.transform.parent = transform;
                        harms.Add(harmful);
                    }
                }
            }
            // Every bomb from this build receives the same array of all their HarmfulPickup
            // components, so collecting one removes the rest.
            List<HarmfulPickup> hpickups = new List<HarmfulPickup>();
            foreach (GameObject hpickup in harms)
            {
                hpickups.Add(hpickup.GetComponent<HarmfulPickup>());
            }
            foreach (GameObject hpickup in harms)
            {
                HarmfulPickup harmfulPickup = hpickup.GetComponent<HarmfulPickup>();
                if (harmfulPickup != null)
                {
                    harmfulPickup.SetLinked(hpickups.ToArray());
                }
            }
        }

        /// <summary>
        /// Coroutine form of CreateGems: it waits 0.005 s after each removed trigger and each
        /// filled slot. It also decides voice triggers per track name, and it can narrow offsets to
        /// the trained side.
        /// </summary>
        public IEnumerator CreateGemsDelayed()
        {
            if (gemsCreated)
            {
                Debug.LogWarning("Attempted to create double stars!");
                yield break;
            }
            bool isSurf = false;
            if (MibevikData.Difficulty.bendDifficulty <= 0.1f && name.Contains("Surf"))
            {
                isSurf = true;
            }
            // Surf with low bend, or a name containing "Walk", gives voice triggers; tracks whose
            // parent is named Railway or Bridge, and all others, get none. This needs the enabled
            // voice and low cognitive settings.
            bool voiceNotify = false;
            if (MibevikData.Difficulty.enableVoiceInstructions && MibevikData.Difficulty.cognitiveDifficulty < 0.5f)
            {
                if (name.Contains("Surf")&&MibevikData.Difficulty.bendDifficulty <= 0.1f)
                {
                    voiceNotify = true;
                }
                else if (transform.parent.name.Contains("Railway"))
                {
                    voiceNotify = false;
                }
                else if (transform.parent.name.Contains("Bridge"))
                {
                    voiceNotify = false;
                }
                else if (name.Contains("Walk"))
                {
                    voiceNotify= true;
                }
            }
            if (gems == null)
            {
                gems = new List<GameObject>();
            }
            if (harms == null)
            {
                harms = new List<GameObject>();
            }
            if (!gemController)
            {
                gemController = FindObjectOfType<GemController>();
            }
            gemsCreated = true;
            int attempts = 0;
            int childLimit = transform.childCount;
            //Find trigger gameobject and remove it too
            while (transform.Find("StarNotificationTrigger")!=null)
            {
                
                DestroyImmediate(transform.Find("StarNotificationTrigger").gameObject);
                // Each removal is followed by a short wait.
                yield return new WaitForSeconds(0.005f);
                attempts++;
                if (attempts >= childLimit)
                {
                    break;
                }
            }

            attempts = 0;
            while (transform.Find("StarNotificationEndTrigger")!=null)
            {
                
                DestroyImmediate(transform.Find("StarNotificationEndTrigger").gameObject);
                yield return new WaitForSeconds(0.005f);
                attempts++;
                if (attempts >= childLimit)
                {
                    break;
                }
            }

            Vector3[] offsets = gemsOffsets;
            if (offsets == null || offsets.Length == 0)
            {
                offsets = new Vector3[] { Vector3.zero };
            }
            // When side management is on, offsets are limited to the trained side and their
            // heights can be scaled to the Flexion exercise range.
            if (MibevikData.Instance.managePickupSide)
            {
                float height = 0;
                if (MibevikData.Instance.exercises != null && MibevikData.Instance.exercises.Length > 0)
                {
                    //find flexion exercise height
                    for (int i = 0; i < MibevikData.Instance.exercises.Length; i++)
                    {
                        if (MibevikData.Instance.exercises[i].name.Equals("Flexion"))
                        {
                            float lowLimit = MibevikData.Instance.exercises[i].lowLimit;
                            float dif = (MibevikData.Instance.exercises[i].highLimit - lowLimit);
                            // Maps levelHigh into 1.2 to 2.0 across the exercise range: lowLimit
                            // 0, highLimit 100 and levelHigh 50 give 0.5 × 0.8 + 1.2 = 1.6.
                            height = (MibevikData.Instance.exercises[i].levelHigh - lowLimit) / dif*0.8f+1.2f;
                            Debug.Log("Flexion height: "+height);
                            break;
                        }
                    }
                }
                // Left-side training keeps offsets with x < 0; right-side training keeps x ≥ 0, so
                // a centred offset counts as right.
                List<Vector3> filteredList = new List<Vector3>();
                for (int i = 0; i < offsets.Length; i++)
                {
                    if (MibevikData.Instance.trainLeftSide)
                    {
                        if (offsets[i].x<0)
                        {
                            filteredList.Add(offsets[i]);
                        }
                    }
                    else
                    {
                        if (offsets[i].x >= 0)
                        {
                            filteredList.Add(offsets[i]);
                        }
                    }
                }
                if (filteredList.Count>0)
                {
                    if (height>0)
                    {
                        for (int i = 0; i < filteredList.Count; i++)
                        {
                            // With a Flexion height, every kept offset keeps its x but takes that
                            // height and z = 0.
                            filteredList[i] = new Vector3(filteredList[i].x, height, 0);
                        }
                    }
                    
                    offsets = filteredList.ToArray();
                }
                else
                {
                    //no gems on correct side were found, so create gems for training side
                    Vector3 offs = Vector3.zero;
                    // With no matching offset, one is made at x = ±0.4 and the Flexion height, or
                    // 1.7 when there is none.
                    float h= height > 0 ? height : 1.7f;
                    if (MibevikData.Instance.trainLeftSide)
                    {
                        offs = new Vector3(-0.4f, h, 0);
                    }
                    else
                    {
                        offs = new Vector3(0.4f, h, 0);
                    }
                    offsets = new Vector3[1] { offs };
                }
            }
            else
            {
                if (MibevikData.Instance.exercises != null)
                {
                    bool hasHandRaise = MibevikData.Instance.exercises.Any(cus=>cus.name== "Hand raise");
                }
            }
            // Same layout maths as CreateGems from here on, run with the possibly filtered
            // offsets.
            SplineComputer spline = ((Transform)transform).GetComponentInParent<SplineComputer>();
            int[] pattern = GetPattern();
            int spots = numberOfGems;//fill up the whole thing with gems hard coded
            float gemGap = (endPercent - startPercent) / (spots);//percentage gap between gems
            int currentOffsetIndex = UnityEngine.Random.Range(0, offsets.Length);
            Vector3 currentOffset = offsets[currentOffsetIndex];
            bool offsetSwitched = true;
            for (int i = 0; i < spots; i++)
            {
                if (pattern[i % pattern.Length] == 0)
                {
                    if (pattern[(i + 1) % pattern.Length] != 0)
                    {
                        int newRand = UnityEngine.Random.Range(0, offsets.Length);
                        if (newRand == currentOffsetIndex)
                        {
                            currentOffsetIndex = (newRand + 1) % offsets.Length;
                        }
                        else
                        {
                            currentOffsetIndex = newRand;
                        }
                        currentOffset = offsets[currentOffsetIndex];
                        offsetSwitched = true;
                    }
                }
                else
                {
                    double percentPosition = startPercent + i * gemGap;
                    SplineResult gemSplineResult = spline.Evaluate(percentPosition);
                    Vector3 spawnPosition = gemSplineResult.position;
                    // Both flags must be set; when voiceNotify is false, offsetSwitched is never
                    // cleared and no triggers are made.
                    if (offsetSwitched & voiceNotify)
                    {
                        offsetSwitched = false;
                        if (MibevikData.Difficulty.enableVoiceInstructions && MibevikData.Difficulty.cognitiveDifficulty < 0.5f)
                        {
                            GameObject notificationTrigger = new GameObject("StarNotificationTrigger");
                            notificationTrigger.transform.SetParent(transform, true);
                            notificationTrigger.transform.position = spawnPosition;
                            SphereCollider col = notificationTrigger.AddComponent<SphereCollider>();
                            col.radius = 5;
                            col.isTrigger = true;
                            StarNotificationTrigger notifier = notificationTrigger.AddComponent<StarNotificationTrigger>();
                            if (isSurf)
                            {
                                notifier.handIndex = currentOffsetIndex + 2;
                            }
                            else
                            {
                                notifier.handIndex = currentOffsetIndex;
                            }

                            double endTriggerPatenctage = percentPosition + 0.25;
                            Vector3 endTriggerPosition = spline.Evaluate(endTriggerPatenctage).position;
                            GameObject endNotificationTrigger = new GameObject("StarNotificationEndTrigger");
                            endNotificationTrigger.transform.SetParent(transform, true);
                            endNotificationTrigger.transform.position = endTriggerPosition;
                            SphereCollider eCol = endNotificationTrigger.AddComponent<SphereCollider>();
                            eCol.radius = 3;
                            eCol.isTrigger = true;
                            endNotificationTrigger.AddComponent<StarNotificationTrigger>().handIndex = -1;
                        }
                    }
                    if (UIController.instance.GetComponentInChildren<UIQuestionFlexible>(true).vertical)
                    {
                        currentOffset = new Vector3(0, 2.1f, 0);
                    }

                    if (pattern[i % pattern.Length] == 1)
                    {
                        GameObject star = null;
                        if (gemController)
                        {
                            star = gemController.CreatePickupOfType(Gem.Pickup.Star);
                        }
                        else
                        {
                            star = Instantiate<GameObject>(gemPrefabs[UnityEngine.Random.Range(0, gemPrefabs.Length)]);
                        }
                        Vector2 sineOffset = Vector2.zero;
                        if (sineWave)
                        {
                            sineOffset = new Vector2(currentOffset.x, currentOffset.y + CalculateSineOffset(percentPosition));
                        }
                        star.transform.position = spawnPosition;
                        star.transform.rotation = gemSplineResult.rotation;
                        star.SetActive(true);
                        if (sineWave)
                        {
                            star.transform.Translate(sineOffset, Space.Self);
                        }
                        else
                        {
                            star.transform.Translate(currentOffset, Space.Self);
                        }
                        if (star.GetComponent<Gem>().pickup == Gem.Pickup.Gem)
                        {
                            star.transform.rotation = Quaternion.Euler(45, UnityEngine.Random.Range(0, 359), 45);
                        }
                        else
                        {
                            // Unlike CreateGems, stars keep the spline rotation and gain a 90°
                            // yaw.
                            star.transform.Rotate(0, 90, 0);
                            star.GetComponent<Gem>().CreateObjectParticles(currentOffset);
                            Star star_o = star.GetComponent<Star>();
                            if (star_o)
                            {
                                star_o.RandomColor();
                                Orbit orbit = star_o.GetComponentInChildren<Orbit>();
                                Float floatScript = star_o.GetComponentInChildren<Float>();
                                if (floatScript)
                                {
                                    floatScript.phase = 0.5f * i;
                                }
                                GlowRotator gr = star_o.GetComponentInChildren<GlowRotator>();
                                if (gr)
                                {
                                    gr.transform.Rotate(new Vector3(0, 0, 35 * i), Space.Self);
                                }
                            }
                        }
                        star.transform.parent = transform;
                        gems.Add(star);
                    }
                    // Bomb conditions are folded into the test here, so disabled bombs fall
                    // through to the wait below.
                    if (pattern[i % pattern.Length] == 2 && !noHarms && MibevikData.Difficulty.enableBombs)//bombs
                    {
                        if (harmPrefabs == null || harmPrefabs.Length == 0)
                        {
                            // Skipping here also skips the per-slot wait.
                            continue;
                        }
                        GameObject harmful = Instantiate<GameObject>(harmPrefabs[UnityEngine.Random.Range(0, harmPrefabs.Length)]);
                        harmful.transform.position = spawnPosition;
                        harmful.transform.rotation = gemSplineResult.rotation;
                        harmful.SetActive(true);
                        harmful.transform.Translate(currentOffset, Space.Self);
                        harmful.transform.rotation = Quaternion.identity;
                        harmful.transform.parent = transform;
                        Float floatScript = harmful.GetComponentInChildren<Float>();
                        if (floatScript)
                        {
                            floatScript.phase = 0.5f * i;
                        }
                        harms.Add(harmful);
                    }
                    // Spreads building over time, with one wait per filled slot.
                    yield return new WaitForSeconds(0.005f);
                }
            }
            // Entries are null-checked because bombs can be destroyed during the waits, for
            // example when they overlap an obstacle.
            List<HarmfulPickup> hpickups = new List<HarmfulPickup>();
            foreach (GameObject hpickup in harms)
            {
                if (hpickup != null)
                {
                    hpickups.Add(hpickup.GetComponent<HarmfulPickup>());
                }
            }
            foreach (GameObject hpickup in harms)
            {
                if (hpickup != null)
                {
                    HarmfulPickup harmfulPickup = hpickup.GetComponent<HarmfulPickup>();
                    if (harmfulPickup != null)
                    {
                        harmfulPickup.SetLinked(hpickups.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Clears the last build and rebuilds synchronously through CreateGems.
        /// </summary>
        public void ResetGems()
        {
            if (gems==null)
            {
                gems = new List<GameObject>();
            }
            if (harms==null)
            {
                harms = new List<GameObject>();
            }
            // The controller's static maximum count is zeroed before the old stars are released.
            GemController.gemMaxCount = 0;
            for (int i = 0; i < gems.Count; i++)
            {
                if (gems[i] != null)
                {
                    gems[i].SetActive(false);
                    // Stars made from prefabs without a controller are destroyed instead.
                    if (gemController)
                    {
                        // Stars go back to the controller's stack; without a controller they are
                        // destroyed.
                        gemController.AddStarToStack(gems[i]);
                    }
                    else
                    {
                        Destroy(gems[i]);
                    }
                }
            }
            for (int i = 0; i < harms.Count; i++)
            {
                if (harms[i] != null)
                {
                    Destroy(harms[i]);
                }
            }
            // Must be cleared before CreateGems, which otherwise only logs a warning.
            gemsCreated = false;
            gems.Clear();
            harms.Clear();
            CreateGems();
        }

        /// <summary>
        /// Coroutine reset: waits one real-time second, releases one star per frame, then starts
        /// CreateGemsDelayed.
        /// </summary>
        public IEnumerator ResetGemsDelayed()
        {
            yield return new WaitForSecondsRealtime(1);//Need to allow for switch track method to adjust track distances in previous frame
            if (gems == null)
            {
                gems = new List<GameObject>();
            }
            if (harms == null)
            {
                harms = new List<GameObject>();
            }
            GemController.gemMaxCount = 0;
            for (int i = 0; i < gems.Count; i++)
            {
                if (gems[i] != null)
                {
                    gems[i].SetActive(false);
                    if (gemController)
                    {
                        gemController.AddStarToStack(gems[i]);
                    }
                    else
                    {
                        Destroy(gems[i]);
                    }
                }
                // One frame per list slot, including null slots.
                yield return new WaitForEndOfFrame();
            }
            for (int i = 0; i < harms.Count; i++)
            {
                if (harms[i] != null)
                {
                    Destroy(harms[i]);
                }
            }
            gemsCreated = false;
            gems.Clear();
            harms.Clear();
            // The rebuild runs as its own coroutine, so this one ends without waiting for it.
            StartCoroutine(CreateGemsDelayed());
            yield return null;
        }

        /**
         * <summary>
         * Returns Vector3 array array containing all pickups/bomb spawn/tracking points
         * </summary>
         * <returns>Vector3[][] array of Vector3 points</returns>
         */
        public Vector3[][] CalculateOffsetTrackPoints()
        {
            // Returns one polyline per offset, sampled over the whole spline from 0 to 1 with no
            // pattern or start/end range; null without offsets or a parent spline.
            if (gemsOffsets == null || gemsOffsets.Length == 0)
            {
                return null;
            }
            SplineComputer spline = ((Transform)transform).GetComponentInParent<SplineComputer>();
            if(spline == null)
            {
                return null;
            }
            // 1/63 gives 64 samples whose last one lands exactly on percent 1.
            float gemGap = 1 / ((float)(MAX_OFFSET_LINE_RESOLUTION-1));
            Vector3[][] points = new Vector3[gemsOffsets.Length][];
            for (int i = 0; i < points.Length; i++)
            {
                points[i] = new Vector3[MAX_OFFSET_LINE_RESOLUTION];
            }
            for (int i = 0; i < MAX_OFFSET_LINE_RESOLUTION; i++)
            {
                SplineResult gemSplineResult = spline.Evaluate(gemGap * i);
                Vector3 worldPosition = gemSplineResult.position;
                Quaternion rotation = gemSplineResult.rotation;
                for (int j = 0; j < points.Length; j++)
                {
                    if (sineWave)
                    {
                        // The sine height uses the sample percent, and z is kept here, unlike star
                        // spawning with the sine wave on.
                        points[j][i] = worldPosition + rotation * new Vector3(gemsOffsets[j].x, gemsOffsets[j].y + CalculateSineOffset(gemGap * i), gemsOffsets[j].z);
                    }
                    else
                    {
                        points[j][i] = worldPosition + rotation * gemsOffsets[j];
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Returns, for each offset, its world point at every slot position used by the builds,
        /// including empty slots; null without offsets or with no slots.
        /// </summary>
        public Vector3[][] CalculateSpawnPoints()
        {
            if (gemsOffsets == null||gemsOffsets.Length==0||numberOfGems<=0)
            {
                return null;
            }
            int[] pattern = GetPattern();
            SplineComputer spline = ((Transform)transform).GetComponentInParent<SplineComputer>();
            int spots = numberOfGems;//fill up the whole thing with gems hard coded
            float gemGap = (endPercent - startPercent) / (spots);//percentage gap between gems
            Vector3[][] gemPoints = new Vector3[gemsOffsets.Length][];
            for(int i = 0; i < gemPoints.Length; i++)
            {
                // Every slot gets a point, so index i matches slot i in CreateGems.
                gemPoints[i] = new Vector3[numberOfGems];
            }
            for (int i=0; i<spots;i++){
                double percentPosition = startPercent + i * gemGap;
                SplineResult gemSplineResult = spline.Evaluate(percentPosition);
                Vector3 worldPosition = gemSplineResult.position;
                Quaternion rotation = gemSplineResult.rotation;
                for (int j = 0; j < gemPoints.Length; j++)
                {
                    if (sineWave)
                    {
                        gemPoints[j][i] = worldPosition + rotation * new Vector3(gemsOffsets[j].x, gemsOffsets[j].y + CalculateSineOffset(percentPosition), gemsOffsets[j].z);
                    }
                    else
                    {
                        gemPoints[j][i] = worldPosition + rotation * gemsOffsets[j];
                    }
                }
            }
            return gemPoints;
        }

        /// <summary>
        /// Returns the slot layout; a Flexion exercise overrides both the default and the custom
        /// pattern.
        /// </summary>
        public int[] GetPattern()
        {
            int flexionCount = 0;
            if (MibevikData.Instance.exercises != null && MibevikData.Instance.exercises.Length > 0)
            {
                //find flexion exercise
                for (int i = 0; i < MibevikData.Instance.exercises.Length; i++)
                {
                    if (MibevikData.Instance.exercises[i].name.Equals("Flexion"))
                    {
                        // Flexion gives a fixed 30-slot pattern of 15 stars followed by 15 empty
                        // slots.
                        flexionCount = 15;
                        break;
                    }
                }
            }
            if (flexionCount == 0)
            {
                // Default layout of two stars and one gap, repeating.
                int[] p = new int[] { 1, 1, 0 };
                if(useCustomPattern&&customPattern != null && customPattern.Length > 0)
                {
                    // The custom pattern is copied, so later edits to customPattern do not change
                    // the returned array.
                    p = new int[customPattern.Length];
                    for(int i = 0; i < customPattern.Length; i++)
                    {
                        p[i] = customPattern[i];
                    }
                }
                return p;
            }
            //gems spawn at only flexion count amount
            int[] pattern = new int[flexionCount*2];
            // Only the first half is set to 1; the second half keeps the default 0, which leaves
            // those slots empty.
            for(int i = 0; i < flexionCount; i++)
            {
                pattern[i] = 1;
            }
            return pattern;
        }
    }
}
