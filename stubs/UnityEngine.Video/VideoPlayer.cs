// Stands in for UnityEngine.Video (VideoPlayer, VideoClip): nothing is decoded or shown; a playing player advances its
// time with the frames (HostLoop) and raises loopPointReached when it reaches the end of its clip.
using System;

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; set; }
        public double frameRate { get; set; } = 30.0;
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public long frame
        {
            get => clip == null ? -1 : (long)(time * clip.frameRate);
            set => time = clip == null ? 0.0 : value / clip.frameRate;
        }

        public void Play()
        {
            if (isPlaying) return;
            isPlaying = true;
            HostLoop.Updating += Advance;
        }
        void Pause()
        {
            isPlaying = false;
            HostLoop.Updating -= Advance;
        }
        public void Stop()
        {
            Pause();
            time = 0.0;
        }

        void Advance()
        {
            if (destroyed) { Pause(); return; }
            if (!isActiveAndEnabled || clip == null) return;
            time += Time.deltaTime;
            if (time < clip.length) return;
            Pause();
            loopPointReached?.Invoke(this);
        }
    }
}
