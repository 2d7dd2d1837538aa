/*
 * Thin wrapper over the Wwise sound engine, reached through a static instance. Playback posts
 * events named by putting Sound_, Music_ or Env_ in front of the given name. Volume fades and the
 * music low-pass are set as RTPC values, each with a duration in milliseconds. It remembers the
 * current music and ambience names so a repeated request does not post its event again, and
 * StopMusic clears both names.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// Only the first SoundManager to run Awake claims Instance; later ones leave it unchanged.
        /// </summary>
        public static SoundManager Instance { get; private set; }

        [SerializeField] private bool _debug;

        private readonly string _rtpcBackgroundMusic = "BackgroundMusic";

        private readonly string _rtpcEnvSound = "EnvSound";

        private readonly string _rtpcMusicLowpass = "MusicLowPassValue";

        private readonly string _eventStopAll = "Stop_All";

        private readonly string _eventPauseMusic = "Pause_Music";

        private readonly string _eventResumeMusic = "Resume_Music";

        /// <summary>
        /// Name of the last music posted; PlayMusic compares against it to avoid posting the same
        /// track again.
        /// </summary>
        private string _currentMusic = "";

        private string _currentEnvSound = "";

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        /// <summary>
        /// 播放音效
        /// </summary>
        /// <param name="name"></param>
        public void PlaySound(string name)
        {
            AkSoundEngine.PostEvent("Sound_" + name, Instance.gameObject);
            LogMessage("Play sound " + name);
        }
        /// <summary>
        /// 播放音樂
        /// </summary>
        /// <param name="name"></param>
        public void PlayMusic(string name)
        {
            // Sets the volume back to 100 at once on every call, even when the same track keeps
            // playing, which undoes an earlier fade-out.
            FadeInMusic(100, 0);
            // For example, calling PlayMusic("A") twice posts Music_A once; after StopMusic the
            // same call posts it again.
            if (name != _currentMusic)
            {
                _currentMusic = name;
                AkSoundEngine.PostEvent("Music_" + name, Instance.gameObject);
                LogMessage("Play music " + name);
            }
        }

        public void PlayEnvSound(string name)
        {
            FadeInEnvSound(100, 0);
            if (name != _currentEnvSound)
            {
                _currentEnvSound = name;
                AkSoundEngine.PostEvent("Env_" + name, Instance.gameObject);
                LogMessage("Play Env Sound " + name);
            }
        }

        public void ResetMusic()
        {
            AkSoundEngine.SetRTPCValue(_rtpcBackgroundMusic, 100);
        }


        public void FadeOutMusic(int value, int durationMs)
        {
            int valueType = 1;
            // Reads the current RTPC value and fades only when that value is above the target, so
            // a fade-out never raises the volume. With a current value of 100 and a target of 30,
            // it ramps to 30 over durationMs; with a current value of 20, nothing happens.
            AkSoundEngine.GetRTPCValue(_rtpcBackgroundMusic, null, 0, out float currentValue, ref valueType);
            if (currentValue > value)
            {
                AkSoundEngine.SetRTPCValue(_rtpcBackgroundMusic, value, null, durationMs);
                LogMessage("Set RPTC " + _rtpcBackgroundMusic);
            }
        }

        public void FadeOutEnvSound(int value, int durationMs)
        {
            int valueType = 1;
            // Applies the same rule as FadeOutMusic to the ambience RTPC.
            AkSoundEngine.GetRTPCValue(_rtpcEnvSound, null, 0, out float currentValue, ref valueType);
            if (currentValue > value)
            {
                AkSoundEngine.SetRTPCValue(_rtpcEnvSound, value, null, durationMs);
                LogMessage("Set RPTC " + _rtpcEnvSound);
            }
        }

        public void FadeInMusic(int value, int durationMs)
        {
            // Sets the value whatever the current level is, so this can also lower the volume.
            AkSoundEngine.SetRTPCValue(_rtpcBackgroundMusic, value, null, durationMs);
            LogMessage("Set RPTC " + _rtpcBackgroundMusic);
        }

        public void FadeInEnvSound(int value, int durationMs)
        {
            AkSoundEngine.SetRTPCValue(_rtpcEnvSound, value, null, durationMs);
            LogMessage("Set RPTC " + _rtpcEnvSound);
        }


        public void FadeMusicLowPass(int value, int durationMs)
        {
            AkSoundEngine.SetRTPCValue(_rtpcMusicLowpass, value, null, durationMs);
        }

        /// <summary>
        /// 停止音樂
        /// </summary>
        public void StopMusic()
        {
            // Clears both remembered names so the next PlayMusic or PlayEnvSound posts its event
            // even when the name is the same.
            AkSoundEngine.PostEvent(_eventStopAll, Instance.gameObject);
            _currentMusic = "";
            _currentEnvSound = "";
            LogMessage("Stop music");
        }

        public void PauseMusic()
        {
            // Pause and resume only post events and leave the remembered track names as they are.
            AkSoundEngine.PostEvent(_eventPauseMusic, Instance.gameObject);
        }

        public void ResumeMusic()
        {
            AkSoundEngine.PostEvent(_eventResumeMusic, Instance.gameObject);
        }

        private void LogMessage(string message)
        {
            if (_debug)
            {
                Debug.Log("[SoundManager]" + message);
            }
        }
    }
}
