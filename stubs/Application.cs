// Part of the plain stand-in for Unity used to build and run the project without Unity.
using System;

namespace UnityEngine
{
    // In Unity these are get-only; here the setters are the host's way to set them.
    public static class Application
    {
        private static string streamingPath;

        public static string dataPath { get; set; }

        // dataPath + "/StreamingAssets" unless set.
        public static string streamingAssetsPath
        {
            get { return streamingPath ?? (dataPath == null ? null : dataPath + "/StreamingAssets"); }
            set { streamingPath = value; }
        }

        public static string persistentDataPath { get; set; }

        public static bool isEditor { get; set; }

        public static bool isWebPlayer { get; set; }

        public static bool isMobilePlatform { get; set; }
    }

    public static class Debug
    {
        // Goes to stderr so stdout stays the host's.
        public static void Log(object message)
        {
            Console.Error.WriteLine(message == null ? "Null" : message.ToString());
        }
    }
}
