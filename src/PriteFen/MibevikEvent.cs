/*
 * Event codes with explicit integer values, grouped in blocks: game events from 0, gameplay from
 * 10, obstacle results from 20, minigames from 40, main-track segments from 50, exercises from
 * 100, stars from 200, and info and configuration events from 300 and 320. Because every value is
 * written out, reordering members leaves each code unchanged. The gaps between blocks let a block
 * gain members without renumbering the next block.
 */
namespace PriteFen
{
    public enum MibevikEvent
    {
        //Game Events
        GameStart = 0,
        GameEndComplete = 1,
        GameEndUserLeft = 2,

        //Gameplay Events
        PlayerContinueGame = 10,
        PlayerEndGame = 11,
        PlayerReachGoal = 12,
        PlayerDoneMinigames = 13,

        /// <summary>
        /// Each obstacle kind has a hit and a passed pair: hit is even and passed is odd, from 20
        /// to 27.
        /// </summary>
        PlayerHitObstacle = 20,
        PlayerPassedObstacle = 21,
        PlayerHitSquatObstacle = 22,
        PlayerPassedSquatObstacle = 23,
        PlayerHitRiverObstacle = 24,
        PlayerPassedRiverObstacle = 25,
        PlayerHitBombObstacle = 26,
        PlayerPassedBombObstacle = 27,

        //MiniGames Events
        MinigameStart = 40,
        MinigameEnd = 41,
        MinigameSkipped = 42,
        MinigameScore = 43,

        //MainTrack Events
        MainTrackShortWalkSegment = 50,
        MainTrackWalkSegment = 51,
        MainTrackBendSegment = 52,
        MainTrackSquatSegment = 53,
        MainTrackClimbSegment = 54,

        // Exercise Events
        ExerciseSquat = 100,
        ExerciseBend = 101,
        ExerciseStep = 102,
        ExerciseJump = 103,
        /// <summary>
        /// Sided exercises come in Left and Right pairs from 104 to 115; Left is always even and
        /// Right always odd.
        /// </summary>
        ExerciseHandRaiseLeft = 104,
        ExerciseHandRaiseRight = 105,
        ExerciseHighThrowLeft = 106,
        ExerciseHighThrowRight = 107,
        ExerciseLowThrowLeft = 108,
        ExerciseLowThrowRight = 109,
        ExerciseBoxingHookLeft = 110,
        ExerciseBoxingHookRight = 111,
        ExerciseOutwardSwingLeft = 112,
        ExerciseOutwardSwingRight = 113,
        ExerciseArmExtendSideLeft = 114,
        ExerciseArmExtendSideRight = 115,

        /// <summary>
        /// Taking and missing a star form their own block at 200.
        /// </summary>
        PlayerTakeStar = 200,
        PlayerMissStar = 201,

        GamePlatformInfo = 300,
        GameVersionInfo = 301,
        GameDeviceInfo = 302,
        GameOSInfo = 303,
        GameLanguageInfo = 304,

        /// <summary>
        /// The configuration block starts at 320; it includes separate codes for playing sitting
        /// down and standing up.
        /// </summary>
        GameConfigInfo = 320,
        GamePlayingSittingDown = 321,
        GamePlayingStandingUp = 322,

    }
}
