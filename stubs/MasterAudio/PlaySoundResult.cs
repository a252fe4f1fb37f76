// Stand-in for Master Audio's PlaySoundResult (Dark Tonic plugin): what a PlaySound call started.
namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult
    {
        public bool SoundPlayed;
        public SoundGroupVariation ActingVariation;
    }
}
