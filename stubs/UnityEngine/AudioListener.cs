// Stand-in for UnityEngine.AudioListener (Unity's engine API): the master volume, held; no sound output.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
