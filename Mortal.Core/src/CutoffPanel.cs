/*
 * Wipes in the Image on the same GameObject by tweening fillAmount from 0 to 1 over _duration
 * seconds. SetFillAmount sets the fill directly. When _useUnscaleTime is set, the tween ignores
 * Time.timeScale.
 */
using DG.Tweening;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class CutoffPanel : MonoBehaviour
    {
        [SerializeField]
        private float _duration = 1f;

        [SerializeField]
        private bool _useUnscaleTime;

        private bool _reveal;
        private Image _image;

        [Button("測試")]
        private void TestTransition()
        {
            // The inspector test flips _reveal on each press and passes it to StartTransition.
            _reveal = !_reveal;
            StartCoroutine(StartTransition(_reveal));
        }

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        public void SetFillAmount(float value)
        {
            _image.fillAmount = value;
        }

        public IEnumerator StartTransition(bool reveal)
        {
            _image.fillAmount = 0;
            yield return _image.DOFillAmount(1, _duration).SetUpdate(_useUnscaleTime).WaitForCompletion();
        }
    }
}
