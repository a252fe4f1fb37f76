// Stand-in for UnityEngine.Application (Unity's engine API): in play mode unless the host says it is the editor out of play; a data folder on disk.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying { get; set; } = true;

        // The host can listen for the game asking to quit (Unity's Application.quitting).
        public static event Action quitting;

        // GOLF_DATA_DIR if set, else a folder under the system temp folder.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GOLF_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "golf-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Raises quitting but ends nothing, unlike a Unity player build.
        /// </summary>
        public static void Quit()
        {
            quitting?.Invoke();
        }

        // No browser here: the URL is written to the log.
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }
}
