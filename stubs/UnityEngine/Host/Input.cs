// Stand-in for UnityEngine's Input and KeyCode (no keyboard here): nothing is pressed unless SetKey presses it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Space = 32, RightArrow = 275, LeftArrow = 276 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> fresh = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static Input() { EngineLoop.FrameStarted += () => { down = fresh; fresh = new HashSet<KeyCode>(); }; }

        // Presses or releases a key; a press shows in GetKeyDown during the next frame.
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) { if (held.Add(key)) fresh.Add(key); }
            else { held.Remove(key); fresh.Remove(key); }
        }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
    }
}
