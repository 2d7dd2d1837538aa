/*
 * Serializable hit-reaction settings embedded in another component. Play sounds the hit and
 * optionally shakes the camera. It skips any call that comes sooner than _minInterval after the
 * last one that played.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle
{
    [Serializable]
    public class WeaponHitFeedback
    {
        [SerializeField, AllowNesting, Label("擊中音效")]
        private SoundData _hitSound;

        [SerializeField, AllowNesting, Label("畫面震動")]
        private bool _shake;

        [SerializeField, ShowIf("_shake"), AllowNesting, Label("震動秒數")]
        private float _shakeDuration = 0.15f;

        [SerializeField, ShowIf("_shake"), AllowNesting, Label("震動強度")]
        private float _shakeAmplitude = 1f;

        [SerializeField, ShowIf("_shake"), AllowNesting, Label("震動頻率")]
        private float _shakeFrequency = 1f;


        [SerializeField, AllowNesting, Label("最短間隔秒數")]
        private float _minInterval = 0.1f;

        [NonSerialized]
        private float _lastPlayTime = float.NegativeInfinity;
        public void Play()
        {
            // Skipped calls do not reset the timer: with 0.1 s, hits at 1.00, 1.05 and 1.12 s play
            // the first and the third.
            if (Time.time - _lastPlayTime < _minInterval)
            {
                return;
            }
            _lastPlayTime = Time.time;

            //音效
            if (_hitSound != null)
            {
                SoundManager.Instance?.PlaySound(_hitSound.Key);
            }
            //畫面震動
            if (_shake)
            {
                CameraShake.ShakeActive(
                    _shakeDuration,
                    _shakeAmplitude,
                    _shakeFrequency
                );
            }
        }
    }
}
