// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity's engine API): records the scene asked for and tells the host, which builds it.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static string RequestedScene { get; private set; }

        // The host builds the scene: it clears the old one (Engine.Clear) and makes the new one's objects.
        public static Action<string> SceneLoadRequested;

        public static void LoadScene(string sceneName)
        {
            RequestedScene = sceneName;
            if (SceneLoadRequested != null)
            {
                SceneLoadRequested(sceneName);
            }
        }
    }
}
