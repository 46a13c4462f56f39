/*
 * Turns a flat JSON array of name/value settings into game difficulty profiles, each holding
 * exercise permissions, feature switches and scaled difficulty numbers. Each setting is found by
 * scanning the array for the first entry whose "name" matches a path-like key, and a fixed default
 * is used when no entry matches or its value is null. The array constructor fills one profile by
 * substring matching. The static loader fills a first profile by exact matching and, only when a
 * non-empty "2 / General settings / Name" exists, a second profile from the same keys prefixed
 * with "2 / ". ToString, IsDefault and Equals then read these public fields back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Mibelia
{
/// <summary>
/// Marked serializable so Unity can store and show its public fields. The initializers below are
/// the values kept by the parameterless constructor; the loaders overwrite most of them with their
/// own fallbacks, which can differ from these, such as canRun and enableBenches.
/// </summary>
[System.Serializable]
public class DifficultyData
{
    /// <summary>
    /// "undefined" is one of the values IsDefault checks for. The array constructor never assigns
    /// name, so objects built by it keep this value.
    /// </summary>
    public string name = "undefined";
    /// <summary>
    /// Both loaders set this to true only when the fixed-length entry exists and is explicitly
    /// false.
    /// </summary>
    public bool infiniteTrack;
    public bool useHearts;
    /// <summary>
    /// Neither loader assigns this field, so it keeps false unless set elsewhere. Equals still
    /// compares it.
    /// </summary>
    public bool increasingSpeed;
    /// <summary>
    /// Loaders store the configured percentage times 0.01, so a setting of 80 gives 0.8 and a
    /// missing one gives 1.0.
    /// </summary>
    public float speed = 1f;
    /// <summary>
    /// Loaders set this equal to trackLengthMax, and the static loader raises it to 2 when
    /// cognitiveDifficulty is at most 0.4.
    /// </summary>
    public int trackLengthMin = 1;
    public int trackLengthMax = 2;

    /// <summary>
    /// Loaders store the configured level times 0.2, so level 5, which is also the fallback, gives
    /// 1.0 and level 2 gives 0.4.
    /// </summary>
    public float cognitiveDifficulty = 0.2f;

    public bool canRaiseLeftHand = true;

    public bool canRaiseRightHand = true;

    public bool canExtendLeftHand = true;

    public bool canExtendRightHand = true;

    public bool canStand = true;

    /// <summary>
    /// Defaults to false here, but both loaders fall back to true when the config has no entry.
    /// </summary>
    public bool canRun;
    public bool canJump;
    public bool enableBombs;
    /// <summary>
    /// Defaults to true here, but both loaders fall back to false when the config has no entry.
    /// </summary>
    public bool enableBenches = true;
    public bool enableVoiceInstructions = true;
    public bool askSittingOrStanding = false;
    /// <summary>
    /// Like increasingSpeed, no loader assigns this field; only Equals reads it.
    /// </summary>
    public bool dynamicObstacleDifficulty = false;
    
    /// <summary>
    /// Loaders leave 0 only when squats are turned off or the configured level is 0; otherwise the
    /// value is level times 0.2.
    /// </summary>
    public float squatDifficulty = 0f;
    /// <summary>
    /// The static loader never stores 0 for an enabled bend, because it raises 0 to 0.1. The array
    /// constructor has no such floor.
    /// </summary>
    public float bendDifficulty = 0f;
    
    public bool cognitiveExercies = true;
    public bool enableAchievements;
    
    /// <summary>
    /// Keeps every field initializer. The static loader starts each profile from this state before
    /// overwriting fields.
    /// </summary>
    public DifficultyData() { }

    /// <summary>
    /// Each lookup takes the first array entry whose name contains the key text, in array order. A
    /// longer name that contains the key also matches, for example the key "Allowed exercises /
    /// Squat" also matches "Allowed exercises / Squat / Squat difficulty", so entry order decides
    /// which value is read. Every entry needs a string "name", since Contains is called on it.
    /// </summary>
    public DifficultyData(JArray configValues)
    {
        // FirstOrDefault yields null when nothing matches, ?. carries that null through, and ??
        // then supplies the fallback. A present entry with a null value also takes the fallback.
        enableVoiceInstructions = configValues
            .Where(i => (i.Value<string>("name").Contains("General settings / Voice instructions")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? false;
        
        askSittingOrStanding = configValues
            .Where(i => (i.Value<string>("name").Contains("General settings / Ask sitting or standing")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? false;
        
        enableAchievements = configValues
            .Where(i => (i.Value<string>("name").Contains("General settings / Achievements")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? true;
        
        enableBenches = configValues
            .Where(i => (i.Value<string>("name").Contains("General settings / Benches")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? false;
        
        // Comparing the nullable result with false gives true only for an explicit false. A
        // missing entry or a null value leaves the track finite.
        infiniteTrack = configValues
            .Where(i => (i.Value<string>("name").Contains("General settings / Fixed track length")))
            .FirstOrDefault()?.Value<bool?>("value") == false;
        
        // With no track length entry, both trackLengthMax and trackLengthMin below end up as 3.
        trackLengthMax = configValues.Where(i => (i.Value<string>("name").Contains("General settings / Fixed track length / Track length"))).FirstOrDefault()?
            .Value<int?>("value") ?? 3;
        
        // Min and max are always equal after this constructor, so the track length is fixed,
        // unlike the static loader, which can raise the minimum.
        trackLengthMin = trackLengthMax;
        
        enableBombs = configValues.Where(i => (i.Value<string>("name").Contains("General settings / Bombs"))).FirstOrDefault()?
            .Value<bool?>("value") ?? true;
        
        useHearts = configValues.Where(i => (i.Value<string>("name").Contains("General settings / Hearts"))).FirstOrDefault()?
            .Value<bool?>("value") ?? true;
        
        // The bare key "Cognitive exercises" also matches names that merely contain it, so the
        // first such entry in array order supplies the value.
        cognitiveExercies = configValues
            .Where(i => (i.Value<string>("name").Contains("Cognitive exercises")))
            .FirstOrDefault()?.Value<bool?>("value") ?? false;
        
        // Level is an integer and the product is a float. For example, a level of 3 gives 0.6 and
        // a missing entry gives 5 * 0.2 = 1.0.
        cognitiveDifficulty =           (0.2f) * (configValues.Where(i => (i.Value<string>("name").Contains("General settings / Cognitive difficulty"))).FirstOrDefault()?
            .Value<int?>("value") ?? 5);
        // A speed of 120 gives 1.2, and a missing entry gives 100 * 0.01 = 1.0.
        speed = (0.01f) * (configValues
            .Where(i => (i.Value<string>("name").Contains("General settings / Speed"))).FirstOrDefault()?
            .Value<int?>("value") ?? 100);

        canRaiseLeftHand = configValues
                           .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Hand raise left")))
                           .FirstOrDefault()?
                           .Value<bool?>("value") ?? true;
        
        canRaiseRightHand = configValues
                            .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Hand raise right")))
                            .FirstOrDefault()?
                            .Value<bool?>("value") ?? true;
        
        canExtendLeftHand = configValues
                              .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Hand sideways extension left")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;
        
        canExtendRightHand = configValues
                              .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Hand sideways extension right")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;
        
        canStand = configValues
                              .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Stand")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;
        
        canRun = configValues
                              .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Run")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;
        
        canJump = configValues
                              .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Jump")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;

        // The squat switch falls back to true, so squats count as enabled unless the config
        // explicitly turns them off. When they are off, the difficulty entry is not read at all.
        if (configValues
            .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Squat")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? true)
        {
            // Level 4 gives 0.8 and a missing level gives 1.0. An explicit level of 0 yields 0,
            // the same value as a disabled squat.
            squatDifficulty = (0.2f) * (configValues
                                              .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Squat / Squat difficulty")))
                                              .FirstOrDefault()?
                                              .Value<int?>("value") ?? 5);
        }
        else
            squatDifficulty = 0f;
        
        // Same pattern as squats: enabled by default, and the level is only read when the switch
        // is not false.
        if (configValues
            .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Upper body bend")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? true)
        {
            // Unlike the static loader, a level of 0 here stays 0.
            bendDifficulty = (0.2f) * (configValues
                                         .Where(i => (i.Value<string>("name").Contains("Allowed exercises / Upper body bend / Bend difficulty")))
                                         .FirstOrDefault()?
                                         .Value<int?>("value") ?? 5);
        }
        else
            bendDifficulty = 0f;
    }
    
    // list of different difficulties
    public static List<DifficultyData> DifficultyDataListFromConfig(JArray configValues)
    {
        // The list always receives the first profile, so it holds one entry, or two when a second
        // profile name is found.
        List<DifficultyData> difficultyDataList = new List<DifficultyData>();
        // Starts from the field initializers. Any field not assigned below, such as
        // increasingSpeed, keeps its initializer value.
        DifficultyData difficultyData = new DifficultyData();
        
        // From here on, keys must equal the entry name exactly, so longer names that only contain
        // the key no longer match it.
        difficultyData.enableVoiceInstructions = configValues
            .Where(i => (i.Value<string>("name").Equals("General settings / Voice instructions")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? false;
        
        difficultyData.askSittingOrStanding = configValues
            .Where(i => (i.Value<string>("name").Equals("General settings / Ask sitting or standing")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? false;
        
        
        difficultyData.enableAchievements = configValues
            .Where(i => (i.Value<string>("name").Equals("General settings / Achievements")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? true;
        
        difficultyData.enableBenches = configValues
            .Where(i => (i.Value<string>("name").Equals("General settings / Benches")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? false;
        
        // True only when the entry exists and its value is explicitly false; a missing entry means
        // a finite track.
        difficultyData.infiniteTrack = configValues
            .Where(i => (i.Value<string>("name").Equals("General settings / Fixed track length")))
            .FirstOrDefault()?.Value<bool?>("value") == false;
        
        difficultyData.trackLengthMax = configValues.Where(i => (i.Value<string>("name").Equals("General settings / Fixed track length / Track length"))).FirstOrDefault()?
            .Value<int?>("value") ?? 3;

        // Min starts equal to max and may be raised to 2 just below, depending on cognitive
        // difficulty.
        difficultyData.trackLengthMin = difficultyData.trackLengthMax;
        
        difficultyData.enableBombs = configValues.Where(i => (i.Value<string>("name").Equals("General settings / Bombs"))).FirstOrDefault()?
            .Value<bool?>("value") ?? true;
        
        difficultyData.useHearts = configValues.Where(i => (i.Value<string>("name").Equals("General settings / Hearts"))).FirstOrDefault()?
            .Value<bool?>("value") ?? true;
        
        difficultyData.cognitiveExercies = configValues
            .Where(i => (i.Value<string>("name").Equals("Cognitive exercises")))
            .FirstOrDefault()?.Value<bool?>("value") ?? false;
        
        // Level times 0.2, with a fallback of 5, which gives 1.0.
        difficultyData.cognitiveDifficulty =           (0.2f) * (configValues.Where(i => (i.Value<string>("name").Equals("General settings / Cognitive difficulty"))).FirstOrDefault()?
            .Value<int?>("value") ?? 5);
        
        // Levels 0, 1 and 2 give 0, 0.2 and 0.4, and each of them sets the minimum track length to
        // 2. Level 3 gives about 0.6 and leaves min equal to max. Level 2 still passes, because
        // 0.2f * 2 is exactly 0.4f.
        if (difficultyData.cognitiveDifficulty <= 0.4f)
            difficultyData.trackLengthMin = 2;
        
        // Configured percent times 0.01; 100 when absent, giving 1.0.
        difficultyData.speed = (0.01f) * (configValues
            .Where(i => (i.Value<string>("name").Equals("General settings / Speed"))).FirstOrDefault()?
            .Value<int?>("value") ?? 100);

        difficultyData.canRaiseLeftHand = configValues
                           .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Hand raise left")))
                           .FirstOrDefault()?
                           .Value<bool?>("value") ?? true;
        
        difficultyData.canRaiseRightHand = configValues
                            .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Hand raise right")))
                            .FirstOrDefault()?
                            .Value<bool?>("value") ?? true;
        
        difficultyData.canExtendLeftHand = configValues
                              .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Hand sideways extension left")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;
        
        difficultyData.canExtendRightHand = configValues
                              .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Hand sideways extension right")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;
        
        difficultyData.canStand = configValues
                              .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Stand")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;
        
        difficultyData.canRun = configValues
                              .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Run")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;
        
        difficultyData.canJump = configValues
                              .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Jump")))
                              .FirstOrDefault()?
                              .Value<bool?>("value") ?? true;

        // A missing or null squat switch counts as enabled, so squatDifficulty is then read from
        // its own level entry, with a fallback of 5.
        if (configValues
            .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Squat")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? true)
        {
            // No floor is applied here, so level 0 gives 0, the same value a disabled squat
            // stores.
            difficultyData.squatDifficulty = (0.2f) * (configValues
                                                .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Squat / Squat difficulty")))
                                                .FirstOrDefault()?
                                                .Value<int?>("value") ?? 5);
        }
        else
            difficultyData.squatDifficulty = 0f;
        
        // Bend follows the same enable-then-level pattern as squat.
        if (configValues
            .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Upper body bend")))
            .FirstOrDefault()?
            .Value<bool?>("value") ?? true)
        {
            difficultyData.bendDifficulty = (0.2f) * (configValues
                                           .Where(i => (i.Value<string>("name").Equals("Allowed exercises / Upper body bend / Bend difficulty")))
                                           .FirstOrDefault()?
                                           .Value<int?>("value") ?? 5);
            // With level 0, the bend stays enabled but gets 0.1, so for bends a 0 means disabled
            // and nothing else.
            if (difficultyData.bendDifficulty == 0f)
                difficultyData.bendDifficulty = 0.1f;
        }
        else
            difficultyData.bendDifficulty = 0f;
        
        
        // Falls back to "First" when the entry is missing or null. An empty string from the config
        // is kept as is.
        difficultyData.name = configValues
                   .Where(i => (i.Value<string>("name").Equals("General settings / Name")))
                   .FirstOrDefault()?
                   .Value<string>("value") ?? "First";
        
        // feed first difficulty to list
        difficultyDataList.Add(difficultyData);
        
        // check for second difficulty
        string difficulty2Name = configValues
            .Where(i => (i.Value<string>("name").Equals("2 / General settings / Name")))
            .FirstOrDefault()?
            .Value<string>("value");
        
        // A null or empty name means there is no second profile, and the list returns with one
        // entry.
        if (difficulty2Name != null && difficulty2Name.Length > 0)
        {
            Debug.Log("Second config found: " + difficulty2Name);
            // The second profile starts again from the field initializers. Its missing entries
            // take the same fixed fallbacks as the first profile, not the first profile's values.
            DifficultyData difficultyData2 = new DifficultyData();
            
                // Every key in this block is the first profile's key with the prefix "2 / ",
                // matched exactly.
                difficultyData2.enableVoiceInstructions = configValues
                                                     .Where(i => (i.Value<string>("name").Equals("2 / General settings / Voice instructions")))
                                                     .FirstOrDefault()?
                                                     .Value<bool?>("value") ?? false;
        
                difficultyData2.askSittingOrStanding = configValues
                                                  .Where(i => (i.Value<string>("name").Equals("2 / General settings / Ask sitting or standing")))
                                                  .FirstOrDefault()?
                                                  .Value<bool?>("value") ?? false;
        
                difficultyData2.enableAchievements = configValues
                                               .Where(i => (i.Value<string>("name").Equals("2 / General settings / Achievements")))
                                               .FirstOrDefault()?
                                               .Value<bool?>("value") ?? true;
        
                difficultyData2.enableBenches = configValues
                                           .Where(i => (i.Value<string>("name").Equals("2 / General settings / Benches")))
                                           .FirstOrDefault()?
                                           .Value<bool?>("value") ?? false;
        
                // Same rule as the first profile: true only for an explicit false under the
                // prefixed key.
                difficultyData2.infiniteTrack = configValues
                                           .Where(i => (i.Value<string>("name").Equals("2 / General settings / Fixed track length")))
                                           .FirstOrDefault()?.Value<bool?>("value") == false;
        
                difficultyData2.trackLengthMax = configValues.Where(i => (i.Value<string>("name").Equals("2 / General settings / Fixed track length / Track length"))).FirstOrDefault()?
                                       .Value<int?>("value") ?? 3;
                
                // Min is set to max first, so the cognitive rule below can raise it to 2.
                difficultyData2.trackLengthMin = difficultyData2.trackLengthMax;
        
                difficultyData2.enableBombs = configValues.Where(i => (i.Value<string>("name").Equals("2 / General settings / Bombs"))).FirstOrDefault()?
                                        .Value<bool?>("value") ?? true;
        
                difficultyData2.useHearts = configValues.Where(i => (i.Value<string>("name").Equals("2 / General settings / Hearts"))).FirstOrDefault()?
                                          .Value<bool?>("value") ?? true;
        
                // The prefixed key "2 / Cognitive exercises" has no "General settings" segment,
                // matching the first profile's key layout.
                difficultyData2.cognitiveExercies = configValues
                                            .Where(i => (i.Value<string>("name").Equals("2 / Cognitive exercises")))
                                            .FirstOrDefault()?.Value<bool?>("value") ?? false;
        
                difficultyData2.cognitiveDifficulty =           (0.2f) * (configValues.Where(i => (i.Value<string>("name").Equals("2 / General settings / Cognitive difficulty"))).FirstOrDefault()?
                                                 .Value<int?>("value") ?? 5);
        
                // Same threshold as the first profile: levels 2 and below set the minimum track
                // length to 2.
                if (difficultyData2.cognitiveDifficulty <= 0.4f)
                    difficultyData2.trackLengthMin = 2;
                
                difficultyData2.speed = (0.01f) * (configValues
                                                .Where(i => (i.Value<string>("name").Equals("2 / General settings / Speed"))).FirstOrDefault()?
                                                .Value<int?>("value") ?? 100);
        
                difficultyData2.canRaiseLeftHand = configValues
                                              .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Hand raise left")))
                                              .FirstOrDefault()?
                                              .Value<bool?>("value") ?? true;
                
                difficultyData2.canRaiseRightHand = configValues
                                               .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Hand raise right")))
                                               .FirstOrDefault()?
                                               .Value<bool?>("value") ?? true;
                
                difficultyData2.canExtendLeftHand = configValues
                                                 .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Hand sideways extension left")))
                                                 .FirstOrDefault()?
                                                 .Value<bool?>("value") ?? true;
                
                difficultyData2.canExtendRightHand = configValues
                                                  .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Hand sideways extension right")))
                                                  .FirstOrDefault()?
                                                  .Value<bool?>("value") ?? true;
                
                difficultyData2.canStand = configValues
                                      .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Stand")))
                                      .FirstOrDefault()?
                                      .Value<bool?>("value") ?? true;
                
                difficultyData2.canRun = configValues
                                    .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Run")))
                                    .FirstOrDefault()?
                                    .Value<bool?>("value") ?? true;
                
                difficultyData2.canJump = configValues
                                     .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Jump")))
                                     .FirstOrDefault()?
                                     .Value<bool?>("value") ?? true;

                // A missing or null switch means enabled, so the squat level is read with a
                // fallback of 5.
                if (configValues
                    .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Squat")))
                    .FirstOrDefault()?
                    .Value<bool?>("value") ?? true)
                {
                    difficultyData2.squatDifficulty = (0.2f) * (configValues
                                                    .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Squat / Squat difficulty")))
                                                    .FirstOrDefault()?
                                                    .Value<int?>("value") ?? 5);
                }
                else
                    difficultyData2.squatDifficulty = 0f;
                
                // The bend switch falls back to enabled, and when it is explicitly false the level
                // entry is not read.
                if (configValues
                    .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Upper body bend")))
                    .FirstOrDefault()?
                    .Value<bool?>("value") ?? true)
                {
                    difficultyData2.bendDifficulty = (0.2f) * (configValues
                                               .Where(i => (i.Value<string>("name").Equals("2 / Allowed exercises / Upper body bend / Bend difficulty")))
                                               .FirstOrDefault()?
                                               .Value<int?>("value") ?? 5);
                    // Same floor as the first profile, so an enabled bend at level 0 gets 0.1.
                    if (difficultyData2.bendDifficulty == 0f)
                        difficultyData2.bendDifficulty = 0.1f;
                }
                else
                    difficultyData2.bendDifficulty = 0f;
                
                
                // The name comes from the earlier lookup, which already guaranteed it is
                // non-empty; there is no "First"-style fallback here.
                difficultyData2.name = difficulty2Name;
                
                difficultyDataList.Add(difficultyData2);
        }

        // Logs each resulting profile through ToString, one entry per profile in list order.
        foreach (var v in difficultyDataList)
        {
            Debug.Log(v.ToString());
        }
        
        return difficultyDataList;

    }

    /// <summary>
    /// Builds a multi-line summary, one "Label: value" line per field, each ending in a newline.
    /// Only trackLengthMax is shown as the track length, and increasingSpeed, trackLengthMin and
    /// dynamicObstacleDifficulty do not appear.
    /// </summary>
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        // A null name prints as the text "null" instead of throwing.
        sb.AppendFormat("Name: {0}\n", name ?? "null");
        sb.AppendFormat("InfiniteTrack: {0}\n", infiniteTrack);
        sb.AppendFormat("UseHearts: {0}\n", useHearts);
        sb.AppendFormat("Speed: {0}\n", speed);
        sb.AppendFormat("Track Length: {0}\n", trackLengthMax);
        sb.AppendFormat("Cognitive exercises: {0}\n", cognitiveExercies);
        sb.AppendFormat("Cognitive difficulty: {0}\n", cognitiveDifficulty);
        sb.AppendFormat("Can raise left hand: {0}\n", canRaiseLeftHand);
        sb.AppendFormat("Can raise right hand: {0}\n", canRaiseRightHand);
        sb.AppendFormat("Can extend left hand: {0}\n", canExtendLeftHand);
        sb.AppendFormat("Can extend right hand: {0}\n", canExtendRightHand);
        sb.AppendFormat("Can stand: {0}\n", canStand);
        sb.AppendFormat("Can run: {0}\n", canRun);
        sb.AppendFormat("Can jump: {0}\n", canJump);
        sb.AppendFormat("Bombs enabled: {0}\n", enableBombs);
        sb.AppendFormat("Benches enabled: {0}\n", enableBenches);
        sb.AppendFormat("Voice instructions: {0}\n", enableVoiceInstructions);
        sb.AppendFormat("Ask sitting or standing: {0}\n", askSittingOrStanding);
        sb.AppendFormat("Squat difficulty: {0}\n", squatDifficulty);
        sb.AppendFormat("Bend difficulty: {0}\n", bendDifficulty);
        sb.AppendFormat("Achievements: {0}\n", enableAchievements);
        return sb.ToString();
    }
    
    /// <summary>
    /// Checks only name, infiniteTrack, useHearts, speed and the two track lengths against the
    /// field initializers; the other fields are ignored. Objects from either loader never pass,
    /// because those loaders leave trackLengthMin equal to trackLengthMax or set it to 2, so the
    /// pair 1 and 2 cannot occur. A null name would throw here.
    /// </summary>
    public bool IsDefault()
    {
        if (name.Equals("undefined") 
            && !infiniteTrack 
            && !useHearts 
            && speed == 1f 
            && trackLengthMin == 1 
            && trackLengthMax == 2
            )
            return true;
        else
            return false;
    }
    
    /// <summary>
    /// Profiles count as equal only when both have the same runtime type and every field listed
    /// matches. Floats are compared with ==, so 0.6000001 and 0.6 differ.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
            return false;
        
        DifficultyData other = (DifficultyData)obj;
        
        // Calls Equals on this object's name, so a null name throws here, while a null name on the
        // other object just compares as unequal.
        return name.Equals(other.name) &&
               infiniteTrack == other.infiniteTrack &&
               useHearts == other.useHearts &&
               increasingSpeed == other.increasingSpeed &&
               speed == other.speed &&
               trackLengthMin == other.trackLengthMin &&
               trackLengthMax == other.trackLengthMax &&
               cognitiveDifficulty == other.cognitiveDifficulty &&
               canRaiseLeftHand == other.canRaiseLeftHand &&
               canRaiseRightHand == other.canRaiseRightHand &&
               canExtendLeftHand == other.canExtendLeftHand &&
               canExtendRightHand == other.canExtendRightHand &&
               canStand == other.canStand &&
               canRun == other.canRun &&
               canJump == other.canJump &&
               enableBombs == other.enableBombs &&
               enableBenches == other.enableBenches &&
               enableVoiceInstructions == other.enableVoiceInstructions &&
               askSittingOrStanding == other.askSittingOrStanding &&
               dynamicObstacleDifficulty == other.dynamicObstacleDifficulty &&
               squatDifficulty == other.squatDifficulty &&
               bendDifficulty == other.bendDifficulty &&
               cognitiveExercies == other.cognitiveExercies &&
               enableAchievements == other.enableAchievements;
    }
    
    public override int GetHashCode()
    {
        return base.GetHashCode();
    }
}
}
