// Part of the plain stand-in for Unity used to build and run the project without Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Fixed here at 1/Host.frameRate each frame, not measured from real time as in Unity.
        /// </summary>
        public static float deltaTime { get; internal set; } = 1f / 60f;

        public static int frameCount { get; internal set; }
    }

    // What Host fed since the last frame is held in next* and becomes the frame's input at its start.
    public static class Input
    {
        private static readonly HashSet<int> nextButtons = new HashSet<int>();
        private static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> nextHeld = new HashSet<KeyCode>();
        private static float nextWheel;
        private static Touch[] nextTouches = new Touch[0];

        private static readonly HashSet<int> buttons = new HashSet<int>();
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static float wheel;
        private static Touch[] touchList = new Touch[0];

        /// <summary>
        /// Every axis but "Mouse ScrollWheel" reads 0 here, whereas Unity reads configured axes
        /// such as "Horizontal" and throws for names that are not set up.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return axisName == "Mouse ScrollWheel" ? wheel : 0f;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return buttons.Contains(button);
        }

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key) || keysDown.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static int touchCount
        {
            get { return touchList.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])touchList.Clone(); }
        }

        internal static void FeedMouseDown(int button)
        {
            nextButtons.Add(button);
        }

        internal static void FeedKeyDown(KeyCode key)
        {
            nextKeys.Add(key);
        }

        // A key that goes down is also "down" for one frame.
        internal static void FeedKeyHold(KeyCode key, bool isHeld)
        {
            if (!isHeld)
            {
                nextHeld.Remove(key);
            }
            else if (nextHeld.Add(key))
            {
                nextKeys.Add(key);
            }
        }

        internal static void FeedWheel(float delta)
        {
            nextWheel += delta;
        }

        internal static void FeedTouches(Touch[] list)
        {
            nextTouches = list == null ? new Touch[0] : (Touch[])list.Clone();
        }

        internal static void BeginFrame()
        {
            buttons.UnionWith(nextButtons);
            keysDown.UnionWith(nextKeys);
            held.Clear();
            held.UnionWith(nextHeld);
            wheel = nextWheel;
            touchList = nextTouches;
            nextButtons.Clear();
            nextKeys.Clear();
            nextWheel = 0f;
        }

        // Touches stay; the one-frame flags go.
        internal static void EndFrame()
        {
            buttons.Clear();
            keysDown.Clear();
            wheel = 0f;
        }

        internal static void Clear()
        {
            EndFrame();
            nextButtons.Clear();
            nextKeys.Clear();
            nextHeld.Clear();
            held.Clear();
            nextWheel = 0f;
            nextTouches = new Touch[0];
            touchList = new Touch[0];
        }
    }

    // Plain fields so the host can build touches.
    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 deltaPosition;
        public float deltaTime;
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    // The keys the reader uses, with Unity's values.
    public enum KeyCode
    {
        A = 97,
        C = 99,
        F = 102,
        H = 104,
        L = 108,
        S = 115,
        RightShift = 303,
        LeftShift = 304
    }
}
