/*
 * Extends ParticleEmitter to drive every ParticleSystem on this GameObject and its children,
 * collected once in Start. Each override loops over that array and returns early while it is still
 * null, so calls made before Start do nothing. The inherited EmitParticlesForSeconds and
 * EmitForSeconds call these overrides through virtual dispatch, so they act on all collected
 * systems.
 */
using UnityEngine;

namespace Mibelia
{
    public class ParticleEmitterMulti : ParticleEmitter
    {
        ParticleSystem[] partSystems;

        // Start is called before the first frame update
        void Start()
        {
            partSystems = GetComponentsInChildren<ParticleSystem>();
        }

        public override void EmitParticles(int min = 6, int max = 8)
        {
            if (partSystems == null)
                return;

            foreach (ParticleSystem part in partSystems)
            {
                // Each system draws its own count, so with the defaults one system may get 6 while
                // another gets 8.
                part.Emit(Random.Range(min, max + 1));
            }
        }

        public override void EmitParticle()
        {
            if (partSystems == null)
                return;

            foreach (ParticleSystem part in partSystems)
            {
                part.Emit(1);
            }
        }

        public override void StartEmission()
        {
            if (partSystems == null)
                return;

            foreach (ParticleSystem part in partSystems)
            {
                // A running system is stopped and cleared first so that Play restarts it from an
                // empty state.
                if (part.isStopped == false)
                {
                    part.Stop();
                    part.Clear();
                }

                part.Play();
            }
        }

        public override void StopEmission()
        {
            if (partSystems == null)
                return;

            foreach (ParticleSystem part in partSystems)
            {
                if (part.isStopped == false)
                {
                    // Only halts new emission on each system; particles already alive finish their
                    // lifetime.
                    part.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
            }
        }

        public override void ClearEmission()
        {
            if (partSystems == null)
                return;

            foreach (ParticleSystem part in partSystems)
            {
                if (part.isStopped == false)
                {
                    part.Stop();
                }
                part.Clear();
            }
        }
    }
}
