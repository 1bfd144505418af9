// Stand-in of the Unity engine: Application, Screen, Time, Input, KeyCode, Debug (settable by the host).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string sDataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
        static string sStreamingAssetsPath;

        public static string dataPath { get => sDataPath; set => sDataPath = value; }

        // Par défaut dataPath + "/StreamingAssets"
        public static string streamingAssetsPath { get => sStreamingAssetsPath ?? sDataPath + "/StreamingAssets"; set => sStreamingAssetsPath = value; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;

        // Pas de fenêtre : seules les dimensions changent
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Time
    {
        static double sTime;

        /// <summary>
        /// Unity measures deltaTime each frame and exposes it read-only; here it is a settable
        /// fixed step, 1/30 s unless the host changes it, and NextFrame adds it to time.
        /// </summary>
        public static float deltaTime { get; set; } = 1f / 30f;
        public static float time => (float)sTime;
        public static int frameCount { get; private set; }

        internal static void NextFrame()
        {
            frameCount++;
            sTime += deltaTime;
        }

        internal static void Reset()
        {
            frameCount = 0;
            sTime = 0;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        Home = 278, End, PageUp, PageDown
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> sReleased = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> sCurrent = new HashSet<KeyCode>();

        /// <summary>
        /// Unity reads the real keyboard; here the only keys that count are those passed to
        /// ReleaseKey, and they count for the frame after BeginFrame.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => sCurrent.Contains(key);

        // Hôte : la touche est relâchée pendant la prochaine image
        public static void ReleaseKey(KeyCode key) => sReleased.Add(key);

        internal static void BeginFrame()
        {
            sCurrent.Clear();
            sCurrent.UnionWith(sReleased);
            sReleased.Clear();
        }

        internal static void EndFrame() => sCurrent.Clear();

        internal static void Reset()
        {
            sCurrent.Clear();
            sReleased.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write("[Log] ", message);
        public static void Log(object message, Object context) => Write("[Log] ", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogWarning(object message, Object context) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogError(object message, Object context) => Write("[Error] ", message);
        public static void LogException(Exception exception) => Write("[Error] ", exception);
        /// <summary>
        /// Unity pauses the editor on Break; this stub only writes a log line.
        /// </summary>
        public static void Break() => Write("[Log] ", "Debug.Break : le jeu serait mis en pause");

        static void Write(string pPrefix, object pMessage)
        {
            Console.Out.WriteLine(pPrefix + (pMessage ?? "Null"));
        }
    }
}
