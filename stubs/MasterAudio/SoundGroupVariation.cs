// Stand-in for Master Audio's SoundGroupVariation (Dark Tonic plugin): a sound of a group (its name) that plays until stopped.
namespace DarkTonic.MasterAudio
{
    public class SoundGroupVariation : UnityEngine.Object
    {
        public bool IsPlaying { get; private set; } = true;

        public void Stop(bool stopEndDetection = false, bool skipLinked = false)
        {
            IsPlaying = false;
        }
    }
}
