/*
 * A text popup that drifts in a fixed direction, stays fully opaque for _showTime seconds, then
 * fades out. Setup writes to the legacy Text if one is assigned, otherwise to the TextMeshPro
 * field, and restarts the motion from the position recorded in Awake. Disabling the object always
 * stops the motion and destroys the object, whatever _destroyWhenFinished is set to.
 */
using NaughtyAttributes;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class FloatingText : MonoBehaviour
    {
        [Header("物件參考")]

        [SerializeField]
        [Label("文字")]
        private Text _text;
        [SerializeField]
        [Label("TMP 文字")]
        private TextMeshProUGUI _textMeshPro;
        [SerializeField]
        [Label("畫布")]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        [Label("結束後刪除")]
        private bool _destroyWhenFinished;
        [SerializeField]
        [Label("顯示時間")]
        private float _showTime = 1f;
        [SerializeField]
        [Label("淡出速度")]
        private float _fadeoutSpeed = 3f;
        [SerializeField]
        [Label("移動方向")]
        private Vector3 _moveDirection = Vector3.zero;
        [SerializeField]
        [Label("移動速度")]
        private float _moveSpeed = 5f;

        /// <summary>
        /// World position captured in Awake; each Setup or Test call moves the object back here
        /// before it starts moving.
        /// </summary>
        private Vector3 _originPosition = default;

        [Button("測試")]
        private void Test()
        {
            _canvasGroup.alpha = 1f;
            transform.position = _originPosition;
            StartCoroutine(StartMove());
        }

        private void Awake()
        {
            _originPosition = transform.position;
            _canvasGroup.alpha = 0f;
        }

        private void OnDisable()
        {
            StopAllCoroutines();
            Destroy(gameObject);
        }

        public void Setup(string display)
        {
            if (_text)
            {
                _text.text = display;
            }
            else
            {
                _textMeshPro.text = display;
            }
            _canvasGroup.alpha = 1f;
            transform.position = _originPosition;
            StartCoroutine(StartMove());
        }

        /// <summary>
        /// Loops until alpha reaches 0, moving the object every frame. Example: _showTime 1 and
        /// _fadeoutSpeed 3 give about one second at full opacity, then about a third of a second of
        /// fading.
        /// </summary>
        private IEnumerator StartMove()
        {
            float currentShowTime = _showTime;
            while (_canvasGroup.alpha > 0f)
            {
                float deltaTime = Time.deltaTime;
                currentShowTime -= deltaTime;
                transform.position += _moveDirection * deltaTime * _moveSpeed;
                if (currentShowTime < 0f)
                {
                    _canvasGroup.alpha -= _fadeoutSpeed * deltaTime;
                }
                yield return null;
            }

            if (_destroyWhenFinished)
            {
                Destroy(gameObject);
            }
        }
    }
}
