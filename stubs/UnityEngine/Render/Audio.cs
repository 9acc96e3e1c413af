// Stand-in for UnityEngine's audio (no sound device here): sources keep their settings and "play" for the clip's length,
// timed by the engine loop's frames (real time, not scaled time); clips are blank placeholders.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float len = 1f;
        public float length { get { return len; } }
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public int channels { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, len = frequency > 0 ? (float)lengthSamples / frequency : 0 };
        }
    }

    public sealed class AudioListener : Behaviour
    {
        static float vol = 1f;
        public static float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        static float Now { get { return EngineLoop.Frame * EngineLoop.Step; } }
        float vol = 1f, start, until, pausedAt = -1, shotsUntil;
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }

        float Span(AudioClip c) { return c == null ? 0 : c.length / Mathf.Max(Mathf.Abs(pitch), 0.01f); }
        public bool isPlaying
        {
            get { return isActiveAndEnabled && pausedAt < 0 && ((playing && (loop || Now < until)) || Now < shotsUntil); }
        }
        public float time
        {
            get { float e = (pausedAt >= 0 ? pausedAt : Now) - start; return playing && clip != null ? (loop ? e * pitch % clip.length : Mathf.Min(e * pitch, clip.length)) : 0; }
            set { start = Now - value / Mathf.Max(Mathf.Abs(pitch), 0.01f); until = start + Span(clip); }
        }
        public void Play()
        {
            if (!isActiveAndEnabled || clip == null) return;
            playing = true; pausedAt = -1; start = Now; until = start + Span(clip);
        }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// volumeScale is ignored, and only the end time of the longest pending shot is kept. In
        /// Unity, volumeScale scales the shot's loudness.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (isActiveAndEnabled && clip != null) shotsUntil = Mathf.Max(shotsUntil, Now + Span(clip));
        }
        public void Stop() { playing = false; pausedAt = -1; shotsUntil = 0; }
        public void Pause() { if (isPlaying) pausedAt = Now; }
        public void UnPause()
        {
            if (pausedAt < 0) return;
            float d = Now - pausedAt; start += d; until += d; if (shotsUntil > pausedAt) shotsUntil += d; pausedAt = -1;
        }

        // As Unity: a temporary "One shot audio" object plays the clip and is destroyed after its length.
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { PlayClipAtPoint(clip, position, 1f); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip == null) return;
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip; s.spatialBlend = 1f; s.volume = volume;
            s.Play();
            Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
        }
    }
}
