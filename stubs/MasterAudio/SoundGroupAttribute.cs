// Stand-in for Master Audio's [SoundGroup] (Dark Tonic plugin): marks a string field that names a sound group (an inspector drop-down).
namespace DarkTonic.MasterAudio
{
    public class SoundGroupAttribute : UnityEngine.PropertyAttribute
    {
    }
}
