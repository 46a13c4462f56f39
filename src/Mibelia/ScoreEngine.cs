/*
 * Keeps one persistent scoring service across scenes and forwards score queries and start, end and
 * reset calls to a swappable Scoring strategy, which Start sets to ScoringMeters. Until Start has
 * run the strategy is null, and the forwarding methods then return -1 or "NONE" or do nothing. The
 * strategies compute a game's score from a PlayData record, and none of them reports that a live
 * score can be calculated.
 */
using UnityEngine;

namespace Mibelia
{
    public class ScoreEngine : MonoBehaviour
    {
        public static ScoreEngine instance;

        Scoring scoring;

        public bool scoringActive = false;

        /// <summary>
        /// The first instance survives scene loads; any later copy destroys its whole GameObject,
        /// so the static reference keeps pointing at a single engine.
        /// </summary>
        void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }

            else
            {
                if(instance != this)
                {
                    Destroy(gameObject);
                }
            }
        }

        void Start()
        {
            if (scoring == null)
            {
                scoring = new ScoringMeters();
            }
        }

        public int GetScoreForGame(PlayData game)
        {
            // -1 marks "no strategy yet", distinct from the 0 a strategy returns for a game with
            // no playtime.
            if (scoring == null)
                return -1;

            else
                return scoring.GetScoreForGame(game);
        }

        public int GetScoreForCurrentGame()
        {
            if (scoring == null)
                return -1;
            else
                return scoring.GetScoreForCurrentGame();
        }

        public void ScoringStart()
        {
            if (scoring != null)
            {
                scoring.ScoringStart();
            }

            // The flag flips even without a strategy, so it tracks whether a scoring session is
            // open, not whether a score is being computed.
            scoringActive = true;
        }

        public void ScoringEnd()
        {
            if (scoring != null)
            {
                scoring.ScoringEnd();
            }

            scoringActive = false;
        }

        public void ResetScore()
        {
            if (scoring != null)
            {
                scoring.ResetScore();
            }
        }

        public bool CanCalculateCurrentScore()
        {
            return scoring.CanCalculateCurrentScore();
        }

        public string GetCurrentScoreType()
        {
            if (scoring == null)
                return "NONE";
            else
                return scoring.GetType().ToString();
        }
    }

    /// <summary>
    /// Base strategy whose methods default to zero scores, empty lifecycle hooks and no live
    /// calculation; subclasses override only what they need.
    /// </summary>
    public abstract class Scoring
    {
        virtual public int GetScoreForGame(PlayData game)
        {
            return 0;
        }

        virtual public int GetScoreForCurrentGame()
        {
            return 0;
        }

        virtual public void ScoringStart()
        {
            
        }

        virtual public void ScoringEnd()
        {
            
        }

        virtual public void ResetScore()
        {
            
        }

        virtual public bool CanCalculateCurrentScore()
        {
            return false;
        }
    }

    public class ScoringBasic: Scoring
    {
        override public int GetScoreForGame(PlayData game)
        {
            int score;
            float timeBonus = game.completeGame ? game.parTime - game.playtime : 0;

            Debug.Log ("Time bonus: " + timeBonus);
            // Sum of the three exercise counts times currency plus one: 10 squats, 5 paddles, 20
            // steps and 2 currency give 35 × 3 = 105.
            score = (game.squats + game.paddles + game.steps) * (game.currency + 1);

            return score;
        }

        override public bool CanCalculateCurrentScore()
        {
            return false;
        }
    }

    public class ScoringMeters : Scoring
    {
        override public int GetScoreForGame(PlayData game)
        {
            int score;

            // A game with no positive playtime scores 0; otherwise the score is meters plus
            // currency, so 340 meters and 15 currency give 355.
            if (game.playtime <= 0)
            {
                score = 0;
                return score;
            }

            score = game.meters + game.currency;

            return score;
        }

        override public bool CanCalculateCurrentScore()
        {
            return false;
        }
    }

    public class ScoringStars : Scoring
    {
        override public int GetScoreForGame(PlayData game)
        {
            int score;

            if (game.playtime <= 0)
            {
                score = 0;
                return score;
            }

            // Past the playtime check, the score is the currency count alone.
            score = game.currency;

            return score;
        }

        override public bool CanCalculateCurrentScore()
        {
            return false;
        }
    }
}
