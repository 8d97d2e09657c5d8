/*
 * Plays this object's audio clip once for each particle that comes nearly to rest. Each frame the
 * live particles are copied out and tracked by random seed, so any one particle triggers the sound
 * only once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class scriptPhysicalEffects : MonoBehaviour
{
    List<uint> soundedParticles;
    ParticleSystem partSys;
    protected AudioSource audioSrc;

    public virtual void Awake()
    {
        partSys = GetComponent<ParticleSystem>();
        audioSrc = GetComponent<AudioSource>();
        soundedParticles = new List<uint>();
    }

    // Update is called once per frame
    public virtual void Update()
    {
        if(partSys.isPlaying) {
            // Sized to the current count; GetParticles returns how many entries it actually
            // filled, and only those are read.
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[partSys.particleCount];
            int numParticlesAlive = partSys.GetParticles(particles);

            for (int i = 0; i < numParticlesAlive; i++) {
                uint pSeed = particles[i].randomSeed;
                // A speed below 0.05 counts as settled. The seed stays in the list afterwards, so
                // a particle that moves and stops again stays silent.
                if(!soundedParticles.Contains(pSeed) && (particles[i].velocity.magnitude < 0.05f)) {
                    soundedParticles.Add(pSeed);
                    audioSrc.Play();
                }
            }
        }
    }
}
