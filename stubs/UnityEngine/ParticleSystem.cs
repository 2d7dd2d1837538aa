// Stands in for UnityEngine.ParticleSystem and ParticleSystemRenderer: play state and the module settings, which
// write through to their particle system as the engine's module views do. No particles are simulated or drawn: a
// playing system is alive for its duration (or for good while looping) and holds no particles.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public sealed class ParticleSystem : Component
    {
        bool playing;
        float playedAt;
        internal float duration = 5f, shapeRadius = 1f;
        internal bool loop = true, emissionEnabled = true;
        internal int maxParticles = 1000;
        internal ParticleSystemSimulationSpace simulationSpace;
        internal MinMaxCurve startLifetime = 5f, startSize = 1f;
        internal readonly List<ParticleSystem> subEmitterList = new List<ParticleSystem>();

        public bool isPlaying => playing && IsAlive(false);
        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public SubEmittersModule subEmitters => new SubEmittersModule(this);

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            playing = true;
            playedAt = Time.time;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Play(false);
        }
        public void Stop() => Stop(true);
        void Stop(bool withChildren)
        {
            playing = false;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Stop(false);
        }
        public void Simulate(float t, bool withChildren, bool restart)
        {
            // This only stops playback. Unity's Simulate fast-forwards the system by t seconds and
            // then leaves it paused.
            playing = false;
            if (withChildren) foreach (ParticleSystem p in Children()) p.Simulate(t, false, restart);
        }
        public bool IsAlive(bool withChildren)
        {
            bool alive = playing && (loop || Time.time - playedAt < duration + startLifetime.constantMax);
            if (!alive && withChildren) foreach (ParticleSystem p in Children()) if (p.IsAlive(false)) return true;
            return alive;
        }
        /// <summary>
        /// This always returns 0 and leaves the array untouched. Unity copies the live particles
        /// into the array and returns how many it copied.
        /// </summary>
        public int GetParticles(Particle[] particles) => 0;
        IEnumerable<ParticleSystem> Children()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) yield return p;
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { constantMax = constant; }
            public float constantMax { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration => ps.duration;
            public int maxParticles => ps.maxParticles;
            public ParticleSystemSimulationSpace simulationSpace => ps.simulationSpace;
            public MinMaxCurve startLifetime => ps.startLifetime;
            public MinMaxCurve startSize { get => ps.startSize; set => ps.startSize = value; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get => ps.shapeRadius; set => ps.shapeRadius = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
        }
        public struct SubEmittersModule
        {
            readonly ParticleSystem ps;
            internal SubEmittersModule(ParticleSystem ps) { this.ps = ps; }
            public void RemoveSubEmitter(int index) { if (index >= 0 && index < ps.subEmitterList.Count) ps.subEmitterList.RemoveAt(index); }
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public Vector3 flip { get; set; }
    }
}
