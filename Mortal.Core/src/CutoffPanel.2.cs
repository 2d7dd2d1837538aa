/*
 * A wipe transition that tweens the fill amount of the Image on the same GameObject from 0 to 1.
 * The caller can yield on it or set the fill directly. An inspector button toggles a stored flag
 * and runs the transition for testing.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;

namespace Mortal.Core
{
    public class CutoffPanel : MonoBehaviour
    {
        [SerializeField] private float _duration = 1f;
        /// <summary>
        /// When true, the tween runs on unscaled time, so it still plays while Time.timeScale is 0.
        /// </summary>
        [SerializeField] private bool _useUnscaleTime;
        private bool _reveal;
        private Image _image;

        [Button("測試", EButtonEnableMode.Always)]
        private void TestTransition() {
            _reveal = !_reveal;
            StartCoroutine(StartTransition(_reveal));
        }

        private void Awake() {
            _image = GetComponent<Image>();
        }

        public void SetFillAmount(float value) {
            _image.fillAmount = value;
        }

        public IEnumerator StartTransition(bool reveal) {
            // The fill is reset to 0 before the tween, so every run covers the full 0 to 1 range
            // over _duration seconds, whatever the previous fill was.
            _image.fillAmount = 0f;
            yield return _image.DOFillAmount(1f, _duration).SetUpdate(_useUnscaleTime).WaitForCompletion();
        }
    }

}
