// Stand-in for Master Audio (Dark Tonic plugin): keeps a log of the sound groups played; no sound output.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public static class MasterAudio
    {
        public static readonly List<string> PlayedSounds = new List<string>();

        // An empty group name gives no sound and a null result, as a missing group does in Master Audio.
        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            if (string.IsNullOrEmpty(sType))
            {
                return null;
            }
            PlayedSounds.Add(sType);
            return new PlaySoundResult { SoundPlayed = true, ActingVariation = new SoundGroupVariation { name = sType } };
        }

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return PlaySound(sType, volumePercentage, pitch, delaySoundTime, variationName) != null;
        }

        public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return PlaySound(sType, volumePercentage, pitch, delaySoundTime, variationName);
        }

        public static bool PlaySound3DAndForget(string sType, Transform sourceTrans, bool attachToSource = false, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null)
        {
            return PlaySound(sType, volumePercentage, pitch, delaySoundTime, variationName) != null;
        }
    }
}
