// Part of the plain stand-in for Unity used to build and run the project without Unity.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip(string name, int samples, int channels, int frequency)
        {
            this.name = name;
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
        }

        /// <summary>
        /// stream is ignored here, while in Unity it makes a streamed clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(name, lengthSamples, channels, frequency);
        }

        // The samples are not kept: nothing is heard here.
        public bool SetData(float[] data, int offsetSamples)
        {
            return true;
        }

        public int frequency { get; private set; }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public float length
        {
            get { return frequency > 0 ? (float)samples / frequency : 0f; }
        }
    }

    // Plays nothing: Host.Frame only moves timeSamples on.
    public class AudioSource : Behaviour
    {
        private AudioClip currentClip;
        private bool playing;
        private bool paused;
        private float currentVolume = 1f;

        // A new clip starts stopped at its beginning.
        public AudioClip clip
        {
            get { return currentClip; }
            set
            {
                if (!ReferenceEquals(value, currentClip))
                {
                    playing = false;
                    paused = false;
                    timeSamples = 0;
                }
                currentClip = value;
            }
        }

        public bool loop { get; set; }

        public bool isPlaying
        {
            get { return playing && currentClip != null; }
        }

        internal bool isPaused
        {
            get { return paused; }
        }

        public int timeSamples { get; set; }

        public float volume
        {
            get { return currentVolume; }
            set { currentVolume = Math.Max(0f, Math.Min(1f, value)); }
        }

        // Plays on from timeSamples as it is.
        public void Play()
        {
            playing = true;
            paused = false;
        }

        public void Pause()
        {
            if (playing)
            {
                playing = false;
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                playing = true;
                paused = false;
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            timeSamples = 0;
        }

        // One frame of playback: wraps when looping, else stops at the end.
        internal void Advance(float deltaTime)
        {
            if (!isPlaying)
            {
                return;
            }
            int samples = currentClip.samples;
            int position = timeSamples + (int)Math.Round(currentClip.frequency * deltaTime);
            if (position < samples)
            {
                timeSamples = position;
            }
            else if (loop && samples > 0)
            {
                timeSamples = position % samples;
            }
            else
            {
                Stop();
            }
        }
    }
}
