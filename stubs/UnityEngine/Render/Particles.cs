// Stand-in for UnityEngine's ParticleSystem (nothing is drawn here): a play/stop clock; main is a struct view onto its settings.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        float duration = 5f, startLifetime = 5f, started;
        bool loop = true, playing, stopped;

        public struct MainModule
        {
            ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public float startLifetimeMultiplier { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
        }
        public MainModule main { get { return new MainModule(this); } }

        public float time { get { return playing ? (loop ? (Time.time - started) % duration : Mathf.Min(Time.time - started, duration)) : 0; } }
        // A non-looping system stops on its own after its duration.
        public bool isPlaying { get { return playing && (loop || Time.time - started < duration); } }
        public bool isStopped { get { return !IsAlive(false); } }
        /// <summary>
        /// withChildren is ignored in this stub; in Unity, IsAlive(true) also counts alive child
        /// systems.
        /// </summary>
        public bool IsAlive(bool withChildren = true)
        {
            float t = Time.time - started;
            return playing && (loop || t < duration + startLifetime) || stopped && t < startLifetime;
        }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren))
                if (!p.isPlaying) { p.playing = true; p.stopped = false; p.started = Time.time; }
        }
        public void Stop() { Stop(true); }
        // Emission stops; particles already out live on for their lifetime (IsAlive) unless cleared.
        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem p in Family(withChildren))
                if (p.playing) { p.playing = false; p.stopped = true; p.started = Time.time; }
        }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Family(withChildren)) p.stopped = false; }

        ParticleSystem[] Family(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }; }
    }
}
