// Stand-in for the Unity engine: every frame is one fixed step long, so that nothing waits on the clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        const float kStep = 0.05f;
        static readonly Stopwatch s_sinceStartup = Stopwatch.StartNew();
        static int s_framesSinceLoad;

        public static float deltaTime
        {
            get { return kStep; }
        }

        public static float timeSinceLevelLoad
        {
            get { return s_framesSinceLoad * kStep; }
        }

        public static float realtimeSinceStartup
        {
            get { return (float)s_sinceStartup.Elapsed.TotalSeconds; }
        }

        internal static void EndFrame()
        {
            s_framesSinceLoad += 1;
        }

        internal static void Reset()
        {
            s_framesSinceLoad = 0;
        }
    }
}
