/*
 * Declares plain serializable records for game events, leaderboard scores, random wins, license
 * checks, game sessions and idle text ads. A QueryResponse wraps one reply: its data block holds
 * the result fields, errors describes failures, and rawResponse keeps the text as received. Two
 * classes add constructors so a new instance is ready to use: LocalScores creates one array entry
 * per Mibelia.Program name, and ScoreArray starts with an empty list.
 */
using System;
using System.Collections.Generic;

namespace PriteFen
{
    [Serializable]
    public class GameEvent
    {
        public int type;
        public string message;
        public long time;
    }

    [Serializable]
    public class QueryResponse
    {
        public QueryData data;
        public QueryError[] errors;
        public string rawResponse;
    }


    /// <summary>
    /// Gathers every result field a query can return into one type, so each reply can use the same
    /// class whichever fields it fills.
    /// </summary>
    [Serializable]
    public class QueryData
    {
        public LocationScore[] topScores;
        public LocationScore[] scores;
        public RandomWin[] randomWinChances;
        public NewScore newScore;
        public NewGuestScore newGuestScore;
        public LocationScore claimedScore;
        public ValidateLicense validateLicense;
        public TokenAuth tokenAuth;
        public User me;
        public bool isGuestScoreClaimed;

        public GameSession startNewGame;
        public FinishSession finishGame;
    }

    /// <summary>
    /// Each error carries its message, any line and column locations, and a path of string
    /// segments.
    /// </summary>
    [Serializable]
    public class QueryError
    {
        public string message;
        public ErrorLocation[] locations;
        public string[] path;
    }

    [Serializable]
    public class ErrorLocation
    {
        public int line;
        public int column;
    }

    [Serializable]
    public class NewScore
    {
        public LocationScore score;
    }

    [Serializable]
    public class NewGuestScore
    {
        public string callbackURL;
        public string guestScoreID;
    }

    [Serializable]
    public class ValidateLicense
    {
        public Location location;
        public Totem totem;
        public License license;
    }

    [Serializable]
    public class License
    {
        public string expiresOn;
        public string idleText;
        public int subscriptions;
        public int subscriptionLimit;
    }


    /// <summary>
    /// Identity fields sit next to the nested User, Location and Totem records, so a score carries
    /// both its owner's ids and the place and totem where it was made.
    /// </summary>
    [Serializable]
    public class LocationScore
    {
        public string id;
        public string userId;
        public string userName;
        public string anonymousAvatar;   
        public int score;
        public User user;
        public Location location;
        public Totem totem;
        public DateTime createdOn;
    }

    [Serializable]
    public class RandomWin
    {
        public DateTime createdOn;
        public User user;
        public Location location;
        public Totem totem;
        public string competitionName;
        public string prize;
    }

    [Serializable]
    public class User
    {
        public string displayName;
        public string picture;
        public string identifier;
    }

    [Serializable]
    public class Totem
    {
        public int id;
        public string name;
    }

    [Serializable]
    public class Location
    {
        public int id;
        public string name;
    }


    [Serializable]
    public class LocalScores
    {
        public ScoreArray[] scoreArrays;
        public int latestScore;

        public LocalScores()
        {
            // The array length is the number of names in Mibelia.Program, so three names give
            // length 3, but every entry is null until a ScoreArray is assigned.
            scoreArrays = new ScoreArray[System.Enum.GetNames(typeof(Mibelia.Program)).Length];
        }
    }

    [Serializable]
    public class ScoreArray
    {
        public List<LocationScore> scores;

        public ScoreArray()
        {
            // Starts with an empty list so scores can be added without a null check.
            scores = new List<LocationScore>();
        }
    }

    [Serializable]
    public class TokenAuth
    {
        public string token;
    }

    [Serializable]
    public class GameSession
    {
        public string gameSessionId;
    }

    [Serializable]
    public class FinishSession
    {
        public string callbackURL;
        public string guestScoreID;
        public int result;
    }

    [Serializable]
    public class IdleRotationAds
    {
        /// <summary>
        /// Holds the list of text ads, each with a title, a body and an int duration.
        /// </summary>
        public IdleRotationTextAd[] ads;
    }

    [Serializable]
    public class IdleRotationTextAd
    {
        public string title;
        public string body;
        public int duration;
    }
}
