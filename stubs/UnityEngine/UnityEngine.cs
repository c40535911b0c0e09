// Stand-in for the Unity engine, which is not rebuilt here: only the members that the library
// calls, so that it builds and runs outside the engine.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Time
    {
        private static readonly Stopwatch m_Clock = Stopwatch.StartNew();
        private static double m_fLastRead;

        /// <summary>
        /// The real time in seconds since the previous read, which is the previous frame when
        /// it is read once a frame.
        /// </summary>
        public static float smoothDeltaTime
        {
            get
            {
                lock (m_Clock)
                {
                    double now = m_Clock.Elapsed.TotalSeconds;
                    float delta = (float)(now - m_fLastRead);
                    m_fLastRead = now;
                    return delta;
                }
            }
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public class Transform
    {
        public Vector3 localPosition;
        public Quaternion localRotation;
    }
}
