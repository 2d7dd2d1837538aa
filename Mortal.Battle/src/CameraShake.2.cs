/*
 * Shakes a Cinemachine virtual camera through its Perlin noise component. Shake sets a countdown.
 * Update applies the configured gains while the countdown is positive, and sets both gains to zero
 * otherwise. The last instance to Awake becomes the static Instance.
 */
using Cinemachine;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 震動相機
    /// </summary>
    public class CameraShake : MonoBehaviour
    {
        /// <summary>
        /// 震動幅度
        /// </summary>
        [SerializeField] private float _amplitudeGain = 1;

        /// <summary>
        /// 震動頻率
        /// </summary>
        [SerializeField] private float _frequencyGain = 1;


        /// <summary>
        /// 單例
        /// </summary>
        public static CameraShake Instance { get; private set; }

        /// <summary>
        /// 震動相機
        /// </summary>
        private CinemachineVirtualCamera _camera;

        /// <summary>
        /// 搖晃通道
        /// </summary>
        private CinemachineBasicMultiChannelPerlin _channelPerlin;

        /// <summary>
        /// 目前搖晃時間
        /// </summary>
        private float _currentShakeTime;

        private void Awake()
        {
            Instance = this;
            _camera = GetComponent<CinemachineVirtualCamera>();
            // Needs a CinemachineBasicMultiChannelPerlin noise component on the camera.
            // GetCinemachineComponent returns null otherwise.
            _channelPerlin = _camera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        }

        private void Update()
        {
            if (_currentShakeTime > 0)
            {
                _channelPerlin.m_AmplitudeGain = _amplitudeGain;
                _channelPerlin.m_FrequencyGain = _frequencyGain;
                // Example: Shake(0.5) at 60 frames per second keeps the gains on for about 30
                // frames.
                _currentShakeTime -= Time.deltaTime;
            }
            else
            {
                _channelPerlin.m_AmplitudeGain = 0;
                _channelPerlin.m_FrequencyGain = 0;
            }
        }

        /// <summary>
        /// 搖晃
        /// </summary>
        /// <param name="duration">時間</param>
        public void Shake(float duration)
        {
            // Replaces the remaining time instead of adding to it, so a shorter call cuts a longer
            // shake short.
            _currentShakeTime = duration;
        }
    }
}
