// Stand-in for UnityEngine's Animation, Animator and AnimationCurve (no clips here): states advance with Time.time;
// missing clips are 1-second blank placeholders; Animator keeps its parameters and the state last played.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public sealed class AnimationState
    {
        float t, stamp, sp = 1;
        bool on;
        internal AnimationState(string name) { this.name = name; }
        public string name { get; set; }
        // Placeholder clip length: 1 s unless set.
        public float length { get; set; } = 1f;
        public float weight { get; set; }
        public float speed { get { return sp; } set { Tick(); sp = value; } }
        public bool enabled { get { Tick(); return on; } set { Tick(); on = value; } }
        public float time { get { Tick(); return t; } set { Tick(); t = value; } }
        public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
        // Plays once: at the clip's end the state stops and rewinds, as with Unity's default wrap mode.
        void Tick()
        {
            float now = Time.time;
            if (on)
            {
                t += (now - stamp) * sp;
                if (sp >= 0 ? t >= length : t <= 0) { on = false; t = 0; }
            }
            stamp = now;
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();

        // A name without a clip gets a 1 s blank placeholder state (Unity would return null / fail).
        public AnimationState this[string name]
        {
            get
            {
                foreach (AnimationState s in states) if (s.name == name) return s;
                AnimationState n = new AnimationState(name);
                states.Add(n);
                return n;
            }
        }
        public bool isPlaying { get { foreach (AnimationState s in states) if (s.enabled) return true; return false; } }
        public bool IsPlaying(string name) { return this[name].enabled; }
        /// <summary>
        /// Unity plays the component's default clip. This stub has no default clip, so it plays the
        /// first state created, or a new placeholder named "Default Take".
        /// </summary>
        public bool Play() { return Play(states.Count > 0 ? states[0].name : "Default Take"); }
        // Stops the other states; a state already playing goes on without rewinding.
        public bool Play(string animation)
        {
            AnimationState p = this[animation];
            foreach (AnimationState s in states) if (s != p && s.enabled) { s.enabled = false; s.time = 0; }
            p.enabled = true;
            p.weight = 1;
            return true;
        }
        public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0; } }
        public void Stop(string name) { AnimationState s = this[name]; s.enabled = false; s.time = 0; }
        public void Rewind() { foreach (AnimationState s in states) s.time = 0; }
        public void Rewind(string name) { this[name].time = 0; }
        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
    }

    public struct AnimatorStateInfo
    {
        string state;
        internal AnimatorStateInfo(string state, float normalizedTime) { this.state = state; this.normalizedTime = normalizedTime; }
        public float normalizedTime { get; private set; }
        // Placeholder clip length.
        public float length { get { return 1f; } }
        public bool IsName(string name) { return state != null && (name == state || name == "Base Layer." + state); }
    }

    public class Animator : Behaviour
    {
        Dictionary<string, object> p = new Dictionary<string, object>();
        string state;
        float since;
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        T Get<T>(string n) { object o; return p.TryGetValue(n, out o) && o is T ? (T)o : default(T); }
        // No state machine here: a trigger stays set until ResetTrigger (GetBool reads it).
        public void SetTrigger(string name) { p[name] = true; }
        public void ResetTrigger(string name) { p[name] = false; }
        public void SetBool(string name, bool value) { p[name] = value; }
        public bool GetBool(string name) { return Get<bool>(name); }
        public void SetFloat(string name, float value) { p[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetInteger(string name, int value) { p[name] = value; }
        public int GetInteger(string name) { return Get<int>(name); }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        /// <summary>
        /// layer is ignored, and one state is tracked for the whole Animator. The switch shows at
        /// once in GetCurrentAnimatorStateInfo, whereas Unity applies it on the next update.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; since = Time.time - normalizedTime; }
        /// <summary>
        /// Unity blends into the new state over the duration. Here the duration is ignored and the
        /// state switches at once.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName); }
        public void Rebind() { p.Clear(); state = null; }
        /// <summary>
        /// Elapsed time is multiplied by the current speed rather than summed frame by frame.
        /// Changing speed therefore rescales the time already played: 2 s at speed 1, then speed
        /// set to 2, reports 4. Before any Play the state is null and IsName is always false.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(state, (Time.time - since) * speed); }
    }

    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    // Hermite interpolation between keys by their tangents; clamped to the end values outside the keys.
    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] k;
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public Keyframe[] keys
        {
            get { return (Keyframe[])k.Clone(); }
            set { k = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(k, (a, b) => a.time.CompareTo(b.time)); }
        }
        public int length { get { return k.Length; } }
        /// <summary>
        /// Unity's AddKey returns -1 and adds nothing when a key already sits at that time. Here a
        /// duplicate key is added, and the index of the first key with that time is returned.
        /// </summary>
        public int AddKey(float time, float value) { var l = new List<Keyframe>(k) { new Keyframe(time, value) }; keys = l.ToArray(); return Array.FindIndex(k, x => x.time == time); }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, s), new Keyframe(timeEnd, valueEnd, s, 0));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        public float Evaluate(float time)
        {
            int n = k.Length;
            if (n == 0) return 0;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[n - 1].time) return k[n - 1].value;
            int i = 0;
            while (k[i + 1].time < time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0 || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float u = (time - a.time) / dt, u2 = u * u, u3 = u2 * u;
            return (2 * u3 - 3 * u2 + 1) * a.value + (u3 - 2 * u2 + u) * a.outTangent * dt
                + (-2 * u3 + 3 * u2) * b.value + (u3 - u2) * b.inTangent * dt;
        }
    }
}
