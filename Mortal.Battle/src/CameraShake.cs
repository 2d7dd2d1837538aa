/*
 * Shakes a Cinemachine virtual camera by driving its noise gains from a countdown. Shake sets the
 * timer and the strength, Update writes the gains each frame while the timer is positive and
 * zeroes them otherwise, and StopShake ends the shake. The static ShakeActive sends a request to
 * the event camera's shake while BattleCameraDirector is focusing, and otherwise to Instance, the
 * first CameraShake to wake.
 */
using Cinemachine;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 相機震動
    /// </summary>
    public class CameraShake : MonoBehaviour
    {
        [SerializeField]
        private float _amplitudeGain = 1;

        [SerializeField]
        private float _frequencyGain = 1;

        private CinemachineVirtualCamera _camera;
        private CinemachineBasicMultiChannelPerlin _channelPerlin;
        private float _currentShakeTime;
        private float _currentAmplitude;
        private float _currentFrequency;
        public static CameraShake Instance { get; private set; }

        /// <summary>
        /// 使用指定的相機抖動，沒有鏡頭事件則使用當前的抖動
        /// </summary>
        public static void ShakeActive(float duration, float amplitude, float frequency)
        {
            CameraShake shake = BattleCameraDirector.FocusingShake;
            if (shake == null)
            {
                shake = Instance;
            }
            if (shake != null)
            {
                shake.Shake(duration, amplitude, frequency);
            }
        }

        private void Awake()
        {
            // Only the first instance claims Instance; later ones, such as the one on the event
            // camera, leave it in place.
            if (Instance == null)
            {
                Instance = this;
            }
            _camera = GetComponent<CinemachineVirtualCamera>();
            // Looked up only once; if the camera has no noise stage, Update does nothing.
            _channelPerlin = _camera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void Update()
        {
            if (_channelPerlin == null)
            {
                return;
            }

            if (_currentShakeTime > 0)
            {
                _channelPerlin.m_AmplitudeGain = _currentAmplitude;
                _channelPerlin.m_FrequencyGain = _currentFrequency;
                _currentShakeTime -= Time.deltaTime;
            }
            else
            {
                _channelPerlin.m_AmplitudeGain = 0;
                _channelPerlin.m_FrequencyGain = 0;
            }
        }

        public void Shake(float duration)
        {
            Shake(duration, _amplitudeGain, _frequencyGain);
        }

        /// <summary>
        /// 設定震動
        /// </summary>
        public void Shake(float duration, float amplitude, float frequency)
        {
            bool isShaking = _currentShakeTime > 0;
            // A stronger or equal shake replaces a running one, while a weaker one keeps the
            // current strength but can extend the time. With amplitude 2 and 0.3 s left, Shake(1,
            // 1, 5) keeps amplitude 2 and its frequency and runs for 1 s.
            if (!isShaking || amplitude >= _currentAmplitude)
            {
                _currentAmplitude = amplitude;
                _currentFrequency = frequency;
            }
            // The remaining time never gets shorter while a shake is running.
            _currentShakeTime = isShaking ? Mathf.Max(_currentShakeTime, duration) : duration;
        }

        /// <summary>
        /// 停止鏡頭震動
        /// </summary>
        public void StopShake()
        {
            // Update zeroes the gains on its next frame.
            _currentShakeTime = 0;
        }
    }
}
