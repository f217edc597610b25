/*
 * Pairs an audio clip with an AudioSource and a tag. HasEnded reports true once that source is no
 * longer playing, so source must be assigned before it is called.
 */
using UnityEngine;

namespace datas
{
    public class AudioData
    {
        #region Properties
        public AudioSource source;
        public AudioClip clip;
        public string tag;
        #endregion

        #region Initialize
        public AudioData(AudioClip clip)
        {
            this.clip = clip;
        }
        #endregion

        #region Events
        public bool HasEnded()
        {
            return !source.isPlaying;
        }
        #endregion
    }
}
