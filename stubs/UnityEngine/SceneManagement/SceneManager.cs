// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity's engine API): records the scene asked for and, at the end of
// the frame (as Unity loads it then), tells the host, which builds it and names it the active scene.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static bool _loadPending;

        public static string RequestedScene { get; private set; }

        // The scene the host has built (Unity's active scene): the host names it as it builds one.
        public static string ActiveScene = "";

        // The host builds the scene: it clears the old one (Engine.Clear) and makes the new one's objects.
        public static Action<string> SceneLoadRequested;

        public static void LoadScene(string sceneName)
        {
            RequestedScene = sceneName;
            _loadPending = true;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = ActiveScene };
        }

        internal static void EndFrame()
        {
            if (_loadPending)
            {
                _loadPending = false;
                if (SceneLoadRequested != null)
                {
                    SceneLoadRequested(RequestedScene);
                }
            }
        }
    }
}
