// Stand-in for UnityEngine.SceneManagement.Scene (Unity's engine API): a loaded scene, by its name.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }
}
