/*
 * Holds references to canvas particle effects, grouped by screen, for other UI code to switch on.
 * For example, UICampaign takes questGlow and questSparkles from here when its own are unassigned.
 */
using UnityEngine;

namespace Mibelia
{
	public class UICanvasParticles : MonoBehaviour
	{
        /// <summary>
        /// Each floating plus or minus object is paired with its own ParticleEmitter.
        /// </summary>
        public GameObject playerPlus5;
        public ParticleEmitter playerPlus5Emitter;
        public GameObject playerPlus8;
        public ParticleEmitter playerPlus8Emitter;
        public GameObject playerMinus5;
        public ParticleEmitter playerMinus5Emitter;

        [Header("Score screen")]
        public GameObject scoreGlow;
        public GameObject scoreConfetti;
        public GameObject[] scoreSparkles;
        public GameObject[] scoreFireworks;
        public GameObject[] scorePluses;

        [Header("Gameplay")]
        public GameObject gameAchievementGlow;
        public GameObject gameQuestGlow;
        public GameObject gameQuestRewardGlow;

        [Header("Game Over")]
        public GameObject[] gameOverParticles;

        [Header("Campaign Quest")]
        public GameObject questGlow;
        public GameObject[] questSparkles;

        [Header("Idle screen")]
        public GameObject idleGlow1;
        public GameObject idleGlow2;

        [Header("QR screen")]
        public GameObject qrGlow1;
        public GameObject qrGlow2;
    }
}
