using UnityEngine;

namespace EvteLio.SpaceHulk.Audio
{
    /// <summary>
    /// Optional play settings read by AudioHandler's PlayAudio overload that takes an
    /// AudioProperties.
    /// </summary>
    public class AudioProperties
    {
        private AudioPriority priority = AudioPriority.Standard;
        private AudioClipType clipType;
        /// <summary>
        /// Zero means the channel plays at pitch 1 instead of picking a random pitch.
        /// </summary>
        private Vector2 minMaxPitch = Vector2.zero;
        private GameObject attachAudioToObject;

        /// <summary>
        /// This is read when the object is constructed, so SystemSettings.Instance must exist
        /// before any AudioProperties is created.
        /// </summary>
        private float volume = SystemSettings.Instance.SfxVolume;

        public AudioPriority Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public AudioClipType ClipType
        {
            get { return clipType; }
            set { clipType = value; }
        }

        public Vector2 MinMaxPitch
        {
            get { return minMaxPitch; }
            set { minMaxPitch = value; }
        }

        public float Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        public GameObject AttachAudioToObject
        {
            get { return attachAudioToObject; }
            set { attachAudioToObject = value; }
        }
    }
}
