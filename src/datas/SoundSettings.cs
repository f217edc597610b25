/*
 * Serializable sound preferences: music and effect volumes plus separate mute flags. New instances
 * start at full volume, 1, with nothing muted.
 */
using System;
using UnityEngine;

namespace datas
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////////
    /// SoundSettings
    [Serializable]
    public class SoundSettings
    {
        public float mscVolume = 1f;
        public float sfxVolume = 1f;

        public bool isSoundMuted = false;
        public bool isMusicMuted = false;

        public SoundSettings()
        {

        }
    }
    ////////////////////////////////////////////////////////////////////////////////////////////////////
}
