// Stand-in for Unity's ParticleSystem (no registry serves UnityEngine): a small simulation of point particles flying straight out, stopping on the floor when they collide, and dying of age.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float remainingLifetime;
            public uint randomSeed;
        }

        // Settings (serialized, so Instantiate copies them). Defaults are Unity's.
        public float duration = 5f;
        public float startLifetime = 5f;
        public float startSpeed = 5f;
        public bool loop = true;
        // Particles emitted at the start of each cycle (Unity's burst at time 0).
        public int burst;
        // Unity's collision module with one world plane, y = 0 (the scene's floor): a particle that reaches it stops there.
        public bool collision;

        // Unity's default limit of live particles.
        const int MaxParticles = 1000;
        // Particles draw from their own generator, as in Unity, leaving UnityEngine.Random's sequence to the game.
        static readonly System.Random directions = new System.Random(1);
        static uint nextSeed = 1;
        readonly List<Particle> particles = new List<Particle>();
        // Run state: not serialized, so a clone starts afresh.
        [NonSerialized] bool playing;
        [NonSerialized] bool paused;
        [NonSerialized] float playTime;

        public bool isPlaying => playing;
        public int particleCount => particles.Count;
        public float time => playTime;

        public void Emit(int count)
        {
            Vector3 origin = transform.position;
            for (int i = 0; i < count && particles.Count < MaxParticles; i++)
            {
                // Uniform direction on the unit sphere.
                float z = (float)directions.NextDouble() * 2f - 1f;
                float phi = (float)directions.NextDouble() * 2f * Mathf.PI;
                float r = Mathf.Sqrt(Math.Max(0f, 1f - z * z));
                Vector3 dir = new Vector3(r * Mathf.Cos(phi), r * Mathf.Sin(phi), z);
                particles.Add(new Particle
                {
                    position = origin,
                    velocity = dir * startSpeed,
                    remainingLifetime = startLifetime,
                    randomSeed = nextSeed++
                });
            }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (!ps.playing)
                {
                    if (!ps.paused)
                    {
                        ps.playTime = 0f;
                        ps.Emit(ps.burst);
                    }
                    ps.paused = false;
                    ps.playing = true;
                }
            }
        }

        // Stops emitting; the particles already out live on.
        public void Stop(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.playing = false;
                ps.paused = false;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.particles.Clear();
            }
        }

        // Fast-forwards by t seconds (from the start when restart) and leaves the system paused until Play.
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (restart)
                {
                    ps.particles.Clear();
                    ps.playTime = 0f;
                    ps.Emit(ps.burst);
                }
                ps.playing = true;
                ps.Step(t);
                ps.playing = false;
                ps.paused = true;
            }
        }

        // Playing, or particles still alive.
        public bool IsAlive(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                if (ps.playing || ps.particles.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public int GetParticles(Particle[] into)
        {
            int n = Math.Min(into.Length, particles.Count);
            particles.CopyTo(0, into, 0, n);
            return n;
        }

        public void SetParticles(Particle[] from, int size)
        {
            particles.Clear();
            for (int i = 0; i < size && i < from.Length && i < MaxParticles; i++)
            {
                particles.Add(from[i]);
            }
        }

        // Plays on awake, as Unity's default.
        internal override void OnEngineAwake()
        {
            Play(false);
        }

        internal override void OnEngineFrame()
        {
            if (!paused)
            {
                Step(Time.deltaTime);
            }
        }

        void Step(float dt)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                {
                    particles.RemoveAt(i);
                    continue;
                }
                p.position += p.velocity * dt;
                if (collision && p.position.y <= 0f)
                {
                    p.position.y = 0f;
                    p.velocity = Vector3.zero;
                }
                particles[i] = p;
            }
            if (!playing)
            {
                return;
            }
            playTime += dt;
            if (playTime >= duration)
            {
                if (loop && duration > 0f)
                {
                    while (playTime >= duration)
                    {
                        playTime -= duration;
                        Emit(burst);
                    }
                }
                else
                {
                    // Like Unity, a finished one-shot system counts as playing until its last particle dies.
                    playTime = duration;
                    playing = particles.Count > 0;
                }
            }
        }

        IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
