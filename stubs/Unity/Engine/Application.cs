// Stand-in for Unity (UnityEngine.Application, Debug, GUIUtility): paths from a setting, logs printed, exceptions handed to logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Func<bool> wantsToQuit;

        // CARDGAME_DATA names the folder; the default is ~/.cardgame.
        public static string persistentDataPath
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("CARDGAME_DATA");
                if (string.IsNullOrEmpty(d)) d = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cardgame");
                Directory.CreateDirectory(d);
                return d;
            }
        }

        /// <summary>
        /// Returns the folder the running program was loaded from, unlike Unity, where this is the
        /// game's data folder (the Assets folder in the Editor).
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string companyName { get { return "CardGame"; } }
        public static string productName { get { return "CardGame"; } }
        /// <summary>
        /// Always reports a local-network connection in this stub, while Unity reports the device's
        /// actual reachability.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static bool runInBackground { get; set; } = true;
        /// <summary>
        /// The value is only stored: EngineLoop paces frames at a fixed 60 a second without reading
        /// it, unlike Unity, where it sets the target frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); Console.Out.Flush(); }

        // Handlers run on the loop thread, like Unity's main thread; a log from another thread reaches them at the next frame.
        internal static void Log(string condition, string stackTrace, LogType type)
        {
            if (EngineLoop.OnLoopThread) logMessageReceived?.Invoke(condition, stackTrace, type);
            else EngineLoop.Post(() => logMessageReceived?.Invoke(condition, stackTrace, type));
        }

        // Every handler is asked; quitting goes ahead unless one says no.
        internal static bool AskQuit()
        {
            bool ok = true;
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) ok = false;
            return ok;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            string s = message?.ToString() ?? "Null";
            Console.Out.WriteLine(s);
            Console.Out.Flush();
            Application.Log(s, "", LogType.Log);
        }

        public static void LogError(object message)
        {
            string s = message?.ToString() ?? "Null";
            Console.Error.WriteLine("Error: " + s);
            Application.Log(s, "", LogType.Error);
        }

        public static void LogException(Exception e)
        {
            Console.Error.WriteLine("Exception: " + e);
            Application.Log(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);
        }
    }

    public static class GUIUtility
    {
        static string copied = "";
        /// <summary>The clipboard; what is copied is printed, as the player would see it when pasting.</summary>
        public static string systemCopyBuffer { get { return copied; } set { copied = value ?? ""; Console.Out.WriteLine("Clipboard: " + copied.Replace("\n", "\\n")); Console.Out.Flush(); } }
    }
}

namespace UnityEngine.Device
{
    public static class Application
    {
        public static string persistentDataPath { get { return UnityEngine.Application.persistentDataPath; } }
        public static string dataPath { get { return UnityEngine.Application.dataPath; } }
        public static void OpenURL(string url) { UnityEngine.Application.OpenURL(url); }
    }
}
