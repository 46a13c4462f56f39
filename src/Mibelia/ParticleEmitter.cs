/*
 * Wraps the ParticleSystem found on the same GameObject in Start and offers one-shot bursts, timed
 * trickles and play, stop and clear controls. The timed helpers run as coroutines that call the
 * virtual emit, start and stop methods, so a subclass that overrides those also changes what the
 * timers drive.
 */
using UnityEngine;
using System.Collections;

namespace Mibelia
{
    public class ParticleEmitter : MonoBehaviour
    {
        ParticleSystem partSystem;

        // Start is called before the first frame update
        void Start()
        {
            partSystem = GetComponent<ParticleSystem>();
        }

        public virtual void EmitParticles(int min = 6, int max = 8)
        {
            // Random.Range with ints excludes its upper bound, so max+1 makes max reachable; the
            // defaults give 6, 7 or 8 particles.
            partSystem.Emit(Random.Range(min, max+1));
        }

        public virtual void EmitParticle()
        {
            partSystem.Emit(1);
        }

        public virtual void EmitParticlesForSeconds(int particles, float duration)
        {
            StartCoroutine(EmitParticlesRoutine(particles, duration));
        }

        public virtual void EmitForSeconds(float emitTime)
        {
            // Cancels every coroutine on this component, including trickles started by
            // EmitParticlesForSeconds, so only the newest timed emission can stop the system.
            StopAllCoroutines();
            StartCoroutine(EmitForSecondsRoutine(emitTime));
        }

        public virtual void StartEmission()
        {
            if(partSystem.isStopped == false)
            {
                partSystem.Stop();
                partSystem.Clear();
            }

            partSystem.Play();
        }

        public virtual void StopEmission()
        {
            if (partSystem.isStopped == false)
            {
                // StopEmitting only halts new emission, so live particles finish their lifetime,
                // unlike ClearEmission, which removes them at once.
                partSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        public virtual void ClearEmission()
        {
            if (partSystem.isStopped == false)
            {
                partSystem.Stop();
            }
            partSystem.Clear();
        }

        IEnumerator EmitForSecondsRoutine(float seconds)
        {
            StartEmission();

            yield return new WaitForSeconds(seconds);

            StopEmission();
        }

        IEnumerator EmitParticlesRoutine(int particles, float duration)
        {
            // Spreads emissions evenly: 10 particles over 2 seconds waits 0.2 s after each one.
            // With zero particles the loop does not run.
            float waitTime = duration / particles; 
            for (int i = 0; i < particles; i++)
            {
                EmitParticle();

                yield return new WaitForSeconds(waitTime);
            }
        }
    }
}
