/*
 * Plays step dust and the step sound for each foot. Start looks up a ParticleEmitter on each foot
 * object and the PlayerController above this object. Each step callback then emits from its foot's
 * emitter and plays the step sound.
 */
using UnityEngine;

namespace Mibelia
{
    public class StepDustEmitter : MonoBehaviour
    {
        public GameObject leftFoot;
        public GameObject rightFoot;
        ParticleEmitter leftParticles;
        ParticleEmitter rightParticles;
        PlayerController player;
        
        // Use this for initialization
        void Start()
        {
            // Returning early when a foot is unset leaves the emitters and player null, so both
            // step callbacks then do nothing.
            if (!leftFoot || !rightFoot)
                return;

            leftParticles = leftFoot.GetComponent<ParticleEmitter>();
            rightParticles = rightFoot.GetComponent<ParticleEmitter>();
            player = GetComponentInParent<PlayerController>();
        }

        public void StepLeftEvent()
        {
            if (leftParticles)
                leftParticles.EmitParticles(6, 8);
            if (player)
                player.PlayStepSound();
        }

        public void StepRightEvent()
        {
            if (rightParticles)
                rightParticles.EmitParticles(6, 8);
            if (player)
                player.PlayStepSound();
        }
    }
}
